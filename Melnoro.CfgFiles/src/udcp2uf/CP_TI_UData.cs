/*
 * Converts a TI subblock between the model and its UF part, carrying per-input activity, up to six
 * threshold bytes per input and the subblock polling period. Read parses the bytes into Activity,
 * Thresholds and PeriodSec, which ToModel then copies onto inputs. FromModel fills the same
 * fields, which GetBytes writes. Thresholds are stored as raw bytes and converted to and from
 * engineering units through one fixed SensorXRange, so both directions use the same scale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.CfgFiles.Common;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.CfgFiles.Common.Wrappers.Uf;
using Melnoro.Model.KP.Task.TM;
using System.Linq;
using ObjId = Melnoro.IKPBasis.ObjId;

namespace Melnoro.CfgFiles.udcp2uf {

	public class CP_TI_UData {

		/// <summary>
		/// Bit i, like Thresholds entry i, refers to the input numbered i + 1.
		/// </summary>
		internal BitArray Activity;
		internal byte[][] Thresholds;
		/// <summary>
		/// Polling period in seconds; 0 means the header carries no period.
		/// </summary>
		internal uint PeriodSec;
		private readonly SensorXRange _sensor;

		public CP_TI_UData() {
            _sensor = new SensorXRange { xmax = 170, xmin = 0, xnull = 0, xrmax = 255, xrmin = 0 };
		}

		/// <summary>
		/// Заполнить данные в модели из UF из цп.
		/// </summary>
		/// <returns>Результат заполнения.
		/// <para>
		/// Истина - модель дополнена новыми данными.</para>
		/// Ложь - ошибка при записи данных в модель.
		/// </returns>
		public bool ToModel(UfPartCP2 module, TaskSubTM tm, IList<Sensor> sensors) {
            var subTi = tm.SubblocTIbyAdr((int) module.Address);
            if (subTi == null) return false;

            //----- перенос активности входов, пороговых данных и период опроса
            var input = Read(new MemoryStream(module.FileData));
            // Seconds become minutes, truncated: 300 gives 5 and 90 gives 1.
            subTi.PeriodMeasure = (PeriodSec / 60);
            foreach (var inp in subTi.InputOutputs<SubInputTI>()) {
                var id = inp.Number - 1;

                // The sensor is attached before the range check, so inputs beyond the UF data
                // still get their sensor.
                var sensor = Sensor.FindSensor(sensors, subTi.Devnum, ObjId.EOType.TI, id);
                inp.SetSensorInput(sensor);

                if (id < 0 || id >= input) { inp.Activity = false; continue; }

                inp.Activity = Activity.Get(id);
                // установить пороги из UF, если они не установлены из датчиков
                if (sensor != null && sensor.ExistThresholds()) continue;

                byte[] ts = Thresholds[id];
                var count = ts != null ? ts.Length : 0;
                // Slot k of the byte array goes to Threshold k+1, and slots past the stored count
                // clear the property, so an input with no bytes has all six cleared.
                SetThresholdEU(inp.Properties.Threshold1, count < 1 ? (byte?)null : ts[0], inp);
                SetThresholdEU(inp.Properties.Threshold2, count < 2 ? (byte?)null : ts[1], inp);
                SetThresholdEU(inp.Properties.Threshold3, count < 3 ? (byte?)null : ts[2], inp);
                SetThresholdEU(inp.Properties.Threshold4, count < 4 ? (byte?)null : ts[3], inp);
                SetThresholdEU(inp.Properties.Threshold5, count < 5 ? (byte?)null : ts[4], inp);
                SetThresholdEU(inp.Properties.Threshold6, count < 6 ? (byte?)null : ts[5], inp);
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
            int address = sblk.DeviceAddress;
			if (address <= 0) return null;

			Activity = new BitArray(0);
			Thresholds = new byte[0][];
			PeriodSec = 0;

			var ti = sblk as SubblocTI;
			if (ti != null) {
				var tis = ti.InputOutputs<SubInputTI>().ToArray();
				// At most 64 inputs are written; inputs numbered above 64 are left out.
				var len = Math.Min(64, tis.Length);
				Thresholds = new byte[len][];

				Activity = new BitArray(len);
				PeriodSec = ti.PeriodMeasure*60;

				for (int i = 0; i < len; i++) {
					var curTi = tis.FirstOrDefault(The => The.Number == i + 1);
					// A missing number leaves the activity bit false and the threshold entry null;
					// GetBytes reads thresholds only for active inputs and skips null entries.
					if (curTi == null) continue;

					Activity[i] = curTi.Activity;
					if (!Activity[i]) {
						Thresholds[i] = new byte[0];
						continue;
					}

					var count = 0;
					// When all six thresholds are equal, count stays 0 and the input is encoded as
					// active with no thresholds; otherwise count is the number of assigned
					// thresholds.
					if (curTi.Threshold1 != curTi.Threshold2 ||
					    curTi.Threshold3 != curTi.Threshold4 ||
					    curTi.Threshold5 != curTi.Threshold6 || curTi.Threshold1 != curTi.Threshold3 ||
					    curTi.Threshold3 != curTi.Threshold5) {
						if (curTi.Properties.Threshold1.Assigned) count++;
						if (curTi.Properties.Threshold2.Assigned) count++;
						if (curTi.Properties.Threshold3.Assigned) count++;
						if (curTi.Properties.Threshold4.Assigned) count++;
						if (curTi.Properties.Threshold5.Assigned) count++;
						if (curTi.Properties.Threshold6.Assigned) count++;
					}

					var ts = Thresholds[i] = new byte[count];
					if (count <= 0) continue;

					var id = 0;
					// Assigned values are packed from slot 0 in order, so with Threshold2
					// unassigned, Threshold3 lands in slot 1.
					SetThresholdFromEU(curTi.Properties.Threshold1, ts, ref id, count, curTi);
					SetThresholdFromEU(curTi.Properties.Threshold2, ts, ref id, count, curTi);
					SetThresholdFromEU(curTi.Properties.Threshold3, ts, ref id, count, curTi);
					SetThresholdFromEU(curTi.Properties.Threshold4, ts, ref id, count, curTi);
					SetThresholdFromEU(curTi.Properties.Threshold5, ts, ref id, count, curTi);
					SetThresholdFromEU(curTi.Properties.Threshold6, ts, ref id, count, curTi);
				}
			}
			return new UfPartCP2 { Address = (byte)address, Type = SubblokType.TI, FileData = GetBytes() };
		}

		private void SetThresholdFromEU(Grid.IPropertyBase property, byte[] thresholds,
			ref int index, int countThreshold, SubInputTI inp) {
			if (index < countThreshold && property.Assigned) {
				// The engineering value is scaled by the input's maximum, minimum and coefficient
				// into the raw range, then cast to a byte.
				thresholds[index++] = (byte)SensorXRange.ConversionFromEU(_sensor, property.Get(0.0),
					inp.MaximumInput, inp.MinimumInput, inp.Coefficient);
			}
		}

		private void SetThresholdEU(Grid.IPropertyBase property, byte? threshold, SubInputTI inp) {
			if (!threshold.HasValue) {
				property.Set(null);
				return;
			}

			var eu = SensorXRange.ConversionToEU(_sensor, threshold.Value, inp.MaximumInput,
				inp.MinimumInput, inp.Coefficient);
			property.Set(eu);
		}


        /// <summary>
        /// Reads a header length byte (5 when a uint period in seconds follows), then a byte giving
        /// the nibble table length plus one, then the table with two inputs per byte (low nibble
        /// first), then each input's threshold bytes in order. Returns the number of input slots,
        /// two per table byte.
        /// </summary>
        private int Read(Stream stream) {
            if (stream == null) return 0;

            var ver = new BinaryReader(stream);
            var rs = ver.ReadByte();
            PeriodSec = rs < 5 ? 0 : ver.ReadUInt32();
            var rsTi = ver.ReadByte();
            var bytes = ver.ReadBytes(rsTi - 1);
            var newlen = bytes.Length*2;
            var tss = new int[newlen];
            var bee = new BitArray(bytes);

            // Only the low three bits of each nibble form the count; for example, table byte 0x73
            // gives input 0 a count of 3 and input 1 a count of 7.
            for (int i = 0; i < bee.Length; i += 4)
                tss[i/4] = (bee[i + 2] ? 4 : 0) + (bee[i + 1] ? 2 : 0) +
                           ((bee[i]) ? 1 : 0);

            Activity = new BitArray(newlen, false);
            Thresholds = new byte[newlen][];
            for (int i = 0; i < newlen; i++) {
                var count = tss[i];

                Activity.Set(i, count != 0);
                // Count 0 means inactive, 1 to 6 means that many threshold bytes follow, and 7
                // marks an active input without thresholds, which reads nothing and leaves the
                // entry null.
                if (!(count >= 1 && count <= 6)) continue;

                Thresholds[i] = ver.ReadBytes(count);
            }
            return newlen;
        }

		private byte[] GetBytes() {
			var stream = new MemoryStream();
            var bw = new BinaryWriter(stream);

            if (PeriodSec <= 0) bw.Write((byte)1);
			else {
				bw.Write((byte)5);
				bw.Write(PeriodSec);
			}

			var tee = Activity.Length;

			// Table bytes, rounded up: 5 inputs need 3 bytes, so 4 is written.
			var lenBits1 = tee / 2;
			if (lenBits1 * 2 < tee) lenBits1++;
			bw.Write((byte)(lenBits1 + 1));
            for (int i = 0; i < tee; i++) {
                byte lv = 0x00;
                if (Activity[i]) {
                    var lenTr = Thresholds[i].Length;
                    // Active inputs with no thresholds get 7, which keeps them distinct from
                    // inactive ones (0).
                    lv |= (byte)(lenTr == 0 ? 7 : lenTr & 7);
                }
                // Moves i to the second input of the pair; with an odd count the last byte holds
                // only a low nibble.
                if (++i >= tee) { bw.Write(lv); break; }

                if (Activity[i]) {
                    var lenTr = Thresholds[i].Length;
                    lv |= (byte)(((lenTr == 0 ? 7 : lenTr & 7) << 4));
                }
                bw.Write(lv);
            }
			for (int i = 0; i < tee; i++) {
				var qwe = Thresholds[i];
                if (qwe != null && qwe.Any()) {
                    var len = Math.Min(6, qwe.Length);
                    for (int j = 0; j < len; j++) bw.Write(qwe[j]);
                }
			}
			return stream.ToArray();
		}
	}
}
