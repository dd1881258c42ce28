/*
 * Converts a TII2 subblock between the model and its binary UF part. ToModel parses the bytes into
 * Tasks and turns each task's bit mask into active inputs with a measuring period. FromModel
 * builds one task per distinct input period and serializes it. Tasks is the state shared between
 * the steps, so Read must run before the mask loop, and FromModel must fill Tasks before GetBytes.
 * Periods are minutes in the model and seconds in the tasks.
 */
using System;
using System.Collections;
using System.IO;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.CfgFiles.Common.Wrappers.Uf;
using System.Linq;

namespace Melnoro.CfgFiles.udcp2uf {
	public class CP_TII2_UData {

		/// <summary>
		/// Polling tasks, each with an interval in seconds and a bit mask whose bit n selects the
		/// input numbered n.
		/// </summary>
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
            var subTii2 = tm.SubblocTII2byAdr((int)module.Address);
            if (subTii2 == null) return false;

            Read(new MemoryStream(module.FileData));
            var subInputs = subTii2.InputOutputs<SubInputTII>().ToArray();

            //---------- отключить все входы -----------
            foreach (var subInput in subInputs) subInput.Activity = false;

            //---------- по запросам в мпку разрешить нужные -----------
            foreach (var words in Tasks) {
                // Inputs that no active task marks stay inactive; an input marked by several tasks
                // takes the period of the last one.
                var mask = new BitArray(words.MaskTII);
                // Bit 0 is never read, which matches FromModel sizing masks as input count plus
                // one.
                for (var idx = 1; idx < mask.Length; idx++) {
                    var input = subInputs.FirstOrDefault(i => i.Number == idx);
                    if (input == null) continue;

                    if (!words.Active || !mask[idx]) continue;
                    input.Activity = true;
                    // Seconds become whole minutes, never less than 1: 300 s gives 5, 90 s gives
                    // 1, 30 s gives 1.
                    input.PeriodMeasure = (words.TimeInterval >= 60) ? words.TimeInterval / 60 : 1;
                }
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

            //------- заполнение задач по интервалам опроса ТИИ -------
            var inputs = ((Device)sblk).InputOutputs<SubInputTII>().ToArray();
            // One bit more than there are inputs, so bit n can stand for input number n, capped at
            // 32; for example, 10 inputs give 11 bits.
            var len = Math.Min(32, inputs.Length + 1);
            //заполнение списка уникальных интервалов опроса
            var interv = inputs.Select(i => i.PeriodMeasure).Distinct().ToArray();
            //количество задач, не больше 6.
            var dqwc = Math.Min(6, interv.Length);
            // At most six tasks, so periods past the first six distinct ones get no task and their
            // inputs appear in no mask.
            Tasks = new CP_TimeTask[dqwc];
            for (var i = 0; i < dqwc; i++) {
                var now = DateTime.Now;
                Tasks[i] = new CP_TimeTask {
                    Index = (byte)i,
                    Active = true,
                    CountBuffers = 0,
                    TimeEndQuery = now,
                    TimeQuery = now,
                    TimeInterval = interv[i] * 60,
                    Priority = 2,
                    MaskTII = new BitArray(len)
                    
                };
                for (var index = 0; index < len; index++) {
                    var currInput = inputs.FirstOrDefault(l => l.Number == index);
                    // A bit is set only for inputs whose period matches this task's interval, and
                    // it carries that input's activity.
                    if (currInput != null && Tasks[i].TimeInterval == (currInput.PeriodMeasure * 60))
                        Tasks[i].MaskTII[index] = currInput.Activity;
                }
            }

            return new UfPartCP2 { Address = (byte)adrus, Type = SubblokType.TII2, FileData = GetBytes() };
		}

        /// <summary>
        /// The layout is a zero address byte, a task count byte, then each task's bytes in order,
        /// which is what Read expects.
        /// </summary>
        public byte[] GetBytes() {

            var stream = new MemoryStream();
            var br = new BinaryWriter(stream);
            br.Write((byte)0); //адрес устройства
            br.Write((byte)Tasks.Length);
            for (var i = 0; i < Tasks.Length; i++) br.Write(Tasks[i].GetBytes());
            return stream.ToArray();
        }

        public void Read(Stream stream) {
            if (stream == null) return;

            var tt = new BinaryReader(stream);
            tt.ReadByte();
            int rr = tt.ReadByte();
            Tasks = new CP_TimeTask[rr];
            for (var i = 0; i < rr; i++) {
                var currBlk = new CP_TimeTask();
                currBlk.Read(stream);
                Tasks[i] = currBlk;
            }

        }
	}
}
