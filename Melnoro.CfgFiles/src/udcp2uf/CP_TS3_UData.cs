using System;
using System.IO;
using Melnoro.Function.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.CfgFiles.Common.Wrappers.Uf;
using System.Linq;

namespace Melnoro.CfgFiles.udcp2uf {
	public class CP_TS3_UData {

		internal CP_TS3_Input[] Inputs;
		internal CP_TimeTask[] Tasks;

		/// <summary>
		/// Заполнить данные в модели из UF из цп.
		/// </summary>
		/// <returns>Результат заполнения.
		/// <para>
		/// Истина - модель дополнена новыми данными.</para>
		/// Ложь - ошибка при записи данных в модель.
		/// </returns>
		public bool ToModel(UfPartCP2 module, TaskSubTM tm) {
            var subTS3 = tm.SubblocTS3byAdr((int)module.Address);
            if (subTS3 == null) return false;

            // The stream is always non-null here, so Read never returns null on this path.
            var inps = Read(new MemoryStream(module.FileData));
            var subInputs = subTS3.InputOutputs<SubInputTS3>();
            foreach (var input in subInputs) {
                // Model input numbers are 1-based, block indices are 0-based; a number of 0 or
                // less has no block entry and is switched off.
                var index = input.Number - 1;
                if (index < 0) { input.Activity = false; continue; }

                // Inputs missing from the block are switched off rather than left with their
                // previous model values.
                var ups = inps.FirstOrDefault(i => i.Index == index);
                if (ups == null) { input.Activity = false; continue; }

                input.Activity = ups.Active;
                input.TimeSwitching = ups.DoTimeMs;
                input.TimeRetention = ups.HoldTimeMs;
                input.PrioritySignal = (DicPriority31)ups.Priority;
                input.ControlBreakLoop = ups.ControlBreakLoop;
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

            var subTs3s = sblk as Melnoro.Model.KP.Task.TM.Subblocks.SubblocTS3;
            var input = subTs3s != null ? subTs3s.InputOutputs<SubInputTS3>().ToArray() : null;
            SubInputTS3 inp = null;

            // At most 64 inputs are written; any further model inputs are dropped.
            var len = Math.Min(64, input != null ? input.Count() : 0);
            // No tasks are built here, so GetBytes never sets flag 0x02 and the task section is
            // omitted.
            Tasks = new CP_TimeTask[0];
            Inputs = new CP_TS3_Input[len];
            for (var i = 0; i < len; i++) {
                inp = input.ElementAt(i);
                if (inp == null) continue;

                Inputs[i] = new CP_TS3_Input {
                    Index = (byte)i,
                    Active = inp.Activity,
                    DoTimeMs = inp.TimeSwitching,
                    HoldTimeMs = inp.TimeRetention,
                    ControlBreakLoop = inp.ControlBreakLoop,
                    Priority = (byte)(inp.PrioritySignal)
                };
            }

            return new UfPartCP2 { Address = (byte)adrus, Type = SubblokType.TS3, FileData = GetBytes() };
		}

        /// <summary>
        /// Reads a block laid out as device address byte, flags byte, then, if flag bit 0x01 is set,
        /// an input count byte and input records, then, if flag bit 0x02 is set, a ushort task
        /// count and task records.
        /// </summary>
        private CP_TS3_Input[] Read(Stream stream) {
            if (stream == null) return null;

            var br = new BinaryReader(stream);
            br.ReadByte(); //адрес устройства
            var kp = br.ReadByte();
            var rsTS3 = (kp & 0x01) > 0 ? br.ReadByte() : 0;

            CP_TS3_Input currBlk;
            var countTS3 = 0;
            Inputs = new CP_TS3_Input[0];

            if (rsTS3 > 0) {
                Inputs = new CP_TS3_Input[rsTS3];

                for (int i = 0; i < rsTS3; i++) {
                    currBlk = new CP_TS3_Input();
                    currBlk.Read(stream);
                    Inputs[i] = currBlk;
                }
            }

            // The task section exists only when flag 0x02 is set, so the input records must be
            // consumed before the count is read.
            if ((kp & 0x02) > 0) countTS3 = br.ReadUInt16();

            if (countTS3 > 0) {
                Tasks = new CP_TimeTask[countTS3];

                for (int i = 0; i < countTS3; i++) {
                    var currTask = new CP_TimeTask();
                    currTask.Read(stream);
                    Tasks[i] = currTask;
                }
            }
            return Inputs;
        }

        private byte[] GetBytes() {
            var stream = new MemoryStream();
            var bw = new BinaryWriter(stream);
            bw.Write((byte)0); //адрес устройства

            // The flags byte starts at 48 (0x30); bit 0x01 marks an input section, bit 0x02 a task
            // section.
            var kp = 48;
            if (Inputs.Any()) kp |= 0x01;
            if (Tasks.Any()) kp |= 0x02;
            bw.Write((byte)kp);


            if ((kp & 0x01) > 0) {
                bw.Write((byte)Inputs.Count());
                foreach (var inp in Inputs) bw.Write(inp.GetBytes());
            }
            //---------------------------------------------------------------------------
            if ((kp & 0x02) > 0) {
                // The task count is a ushort, matching the ReadUInt16 in Read.
                bw.Write((ushort)(Tasks.Count()));
                foreach (var tii in Tasks) bw.Write(tii.GetBytes());
            }
            //---------------------------------------------------------------------------
            return stream.ToArray();
        }
	}
}
