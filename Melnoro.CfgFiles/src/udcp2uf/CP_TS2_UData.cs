/*
 * Converts a TS2 subblock between the model and its UF part: a bitmap of active inputs, then
 * three-byte records holding hold time and priority for inputs that differ from the defaults. Read
 * fills Activity and Inputs, which ToModel copies onto model inputs by number minus one. FromModel
 * fills the same fields, which GetBytes writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Melnoro.Function.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.CfgFiles.Common.Wrappers.Uf;
using System.Linq;

namespace Melnoro.CfgFiles.udcp2uf {

	public class CP_TS2_UData {

		/// <summary>
		/// Bit i holds the activity of the input numbered i + 1.
		/// </summary>
		internal BitArray Activity;
		internal CP_TS2_Input[] Inputs;

		/// <summary>
		/// Заполнить данные в модели из UF из цп.
		/// </summary>
		/// <returns>Результат заполнения.
		/// <para>
		/// Истина - модель дополнена новыми данными.</para>
		/// Ложь - ошибка при записи данных в модель.
		/// </returns>
		public bool ToModel(UfPartCP2 module, TaskSubTM tm) {
            var subTS2 = tm.SubblocTS2byAdr((int)module.Address);
            if (subTS2 == null) return false;

            Read(new MemoryStream(module.FileData));
            var subInputs = subTS2.InputOutputs<SubInputTS2>();
            foreach (var input in subInputs) {
                var index = input.Number - 1;

                // Inputs past the end of the bitmap are set inactive.
                if (index < 0 || index >= Activity.Count) { input.Activity = false; continue; }

                input.Activity = Activity[index];

                var ups = Inputs.FirstOrDefault(inp => inp.Index == index);
                // Without a record, the input's hold time and priority keep their current values.
                if (ups == null) continue;

                input.TimeSwitching = ups.HoldTime;
                input.PrioritySignal = ups.PrioHigh ? DicPriority31.High : DicPriority31.Low;
            }
            return true;
		}

        /// <summary>
        /// Заполнить данные в UF из model.
        /// </summary>
        /// <returns>
        /// Часть UF с данными подблока или null, если адрес устройства не задан.
        /// </returns>
        public UfPartCP2 FromModel(SubblocBase sblk) {
            var adrus = sblk.DeviceAddress;
            if (adrus <= 0) return null;

            var input = sblk.InputOutputs<SubInputTS2>().ToArray();
            // At most 64 inputs are carried.
            var len = Math.Min(64, input.Length);
            Activity = new BitArray(len);
            foreach (var The in input) {
                var index = The.Number - 1;
                if (index >= 0 && index < len) Activity[index] = The.Activity;
            }
            Inputs = new CP_TS2_Input[len];
            for (var i = 0; i < len; i++) {
                var inp = input.FirstOrDefault(The => The.Number == (i + 1));
                // Inactive or missing inputs get a null record, which GetBytes skips.
                if (inp == null || !inp.Activity) continue;

                Inputs[i] = new CP_TS2_Input {
                    Index = (byte)i,
                    HoldTime = inp.TimeSwitching,
                    PrioHigh = inp.PrioritySignal == DicPriority31.High
                };
            }

            return new UfPartCP2 { Address = (byte)adrus, Type = SubblokType.TS2, FileData = GetBytes() };
        }

        private byte[] GetBytes() {

            var stream = new MemoryStream();
            var bw = new BinaryWriter(stream);
            // Bitmap length in bytes, rounded up: 10 inputs give 2 bytes, written as 3 (length
            // plus one).
            byte co = (byte)(Activity.Count / 8);
            if ((co * 8) < (Activity.Count)) co += 1;
            bw.Write((byte)(co + 1));
            var np = new byte[co];
            // BitArray.CopyTo puts bit 0 in the lowest bit of the first byte, the same order Read
            // restores with the BitArray constructor.
            if (co >= 1) Activity.CopyTo(np, 0);
            bw.Write(np);

            // Only records with a nonzero hold time or high priority are written; the length byte
            // counts three bytes per record plus one.
            var qwe = Inputs.Where(i => (i != null) && ((i.HoldTime != 0) || i.PrioHigh)).ToArray();
            bw.Write((byte)(qwe.Length * 3 + 1));
            foreach (var inp in qwe)
                bw.Write(inp.GetBytes());

            return stream.ToArray();
        }

        private void Read(Stream stream) {
            if (stream == null) return;

            var input = 0;
            var dbr = new BinaryReader(stream);

            CP_TS2_Input currBlk;

            var countUs2 = dbr.ReadByte();
            if (countUs2 <= 1) Activity = new BitArray(0);
            else {
                var vs = dbr.ReadBytes(countUs2 - 1);
                Activity = new BitArray(vs);
            }
            input = dbr.ReadByte();

            // A length byte of 3 or less means no records; otherwise (length - 1) / 3 records
            // follow, so 7 gives 2.
            if (input <= 3) Inputs = new CP_TS2_Input[0];
            else {
                input--;
                int countb = input / 3;
                Inputs = new CP_TS2_Input[countb];

                for (int i = 0; i < countb; i++) {
                    currBlk = new CP_TS2_Input();
                    currBlk.Read(stream);
                    // A record forces its input active even if its bitmap bit was clear.
                    Activity[currBlk.Index] = true;
                    Inputs[i] = currBlk;
                }
            }

        }


    }
}
