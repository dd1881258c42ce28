/*
 * Converts the settings of a TIT subblock's analog inputs between the KP model and the binary
 * block carried in a UfPartCP2. ToModel decodes module.FileData with Read into ModeSendData,
 * PeriodSec and Inputs, then pushes them into the matching SubblocTIT and its inputs. VersionPO is
 * not read back. FromModel fills VersionPO and the same fields from the model and serializes them
 * with GetBytes. These fields are shared between the steps, so an instance holds whatever the last
 * conversion left. Threshold values pass through the SensorXRangeTit12 row picked by each input's
 * sensor output range, and timeouts are scaled by 200 in both directions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grid;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.Wrappers.Uf;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Subblocks;
using KP = Melnoro.Model.KP;

namespace Melnoro.CfgFiles.udcp2uf
{
    public class CP_TIT_UData
    {
        private readonly Logger _logger;
        internal byte VersionPO;
        internal byte ModeSendData;
        internal uint PeriodSec;
        internal CP_TIT_Input[] Inputs;
        /// <summary>
        /// Ten rows, indexed by the integer value of an input's OutputRangeOfSensor. Both
        /// directions pick the row the same way and hand it to SensorXRange's EU conversions.
        /// </summary>
        internal static readonly SensorXRange[] SensorXRangeTit12 = new[]
        {
            new SensorXRange {xmax = 1706, xmin = 00000, xnull = 00000, xrmax = 2047, xrmin = 00000, },
            new SensorXRange {xmax = 1706, xmin = 00341, xnull = 00341, xrmax = 2047, xrmin = 00341, },
            new SensorXRange {xmax = 1706, xmin = 00000, xnull = 00000, xrmax = 2047, xrmin = 00000, },
            new SensorXRange {xmax = 0853, xmin = 00000, xnull = 00000, xrmax = 2047, xrmin = 00000, },
            new SensorXRange {xmax = 1706, xmin = 00000, xnull = 00000, xrmax = 2047, xrmin = -02047,},
            new SensorXRange {xmax = 1706, xmin = 00000, xnull = 00853, xrmax = 2047, xrmin = 00000, },
            new SensorXRange {xmax = 1706, xmin = 00341, xnull = 01024, xrmax = 2047, xrmin = 00341, },
            new SensorXRange {xmax = 1706, xmin = 00000, xnull = 00000, xrmax = 2047, xrmin = -02047,},
            new SensorXRange {xmax = 1706, xmin = -1706, xnull = -1706, xrmax = 2047, xrmin = -02047,},
            new SensorXRange {xmax = 1706, xmin = -1706, xnull = -1706, xrmax = 2047, xrmin = -02047,}
        };

        public CP_TIT_UData()
        {
            _logger = LogManager.GetCurrentClassLogger();
        }

        public bool ToModel(UfPartCP2 module, KP.Task.TM.Subblocks.TaskSubTM tm,
                            IList<KP.Task.TM.Sensor> sensors)
        {
            // The subblock is found by the part's address. If there is no TIT, the blob is not
            // parsed and false is returned.
            var tit = tm.SubblocTITbyAdr(module.Address);
            if (tit == null) return false;

            Read(new MemoryStream(module.FileData));

            // Настройки
            tit.ModeSend.Set(ModeSendData);
            // The blob holds seconds and the model holds minutes, using integer division: 90
            // seconds become 1. FromModel multiplies by 60 again.
            tit.PeriodMeasure = PeriodSec/60;
            // True when any decoded input is not in the 5 mA range. It drives the modification
            // choice at the end and is also applied to inputs missing from the blob.
            bool trend500_20 = Inputs.Any(t => !t.Range5mA);
            foreach (var input in tit.Children.OfType<KP.Task.TM.Subblocks.SubInputTIT>())
            {
                var idx = input.Number - 1;
                var sensor = KP.Task.TM.Sensor.FindSensor(sensors, tit.Devnum, EOType.Analog, idx);
                // Model inputs numbered 0 or less, or numbered beyond the decoded list, are
                // switched off but still get their sensor input set.
                if (idx < 0 || idx >= Inputs.Length)
                {
                    input.Activity = false;
                    input.SetSensorInput(trend500_20, sensor);
                    continue;
                }
                var inp = Inputs[idx];

                input.Activity = inp.Activity;
                input.Properties.Deviation.SetValueController(inp.Deviation.ToString());
                input.SetSensorInput(!inp.Range5mA, sensor);


                sensor?.ExistThresholds();
                var sensorTit = SensorXRangeTit12[(int)input.OutputRangeOfSensor];
                for (int threslholdNum = 0; threslholdNum < 4; threslholdNum++)
                {
                    var pThreshold = ThresholdByNum(input, threslholdNum);
                    var pTimeout = TimeoutByNum(input, threslholdNum);
                    var pArrowHigh = ArrowHighByNum(input, threslholdNum);

                    // Slots past the thresholds the blob holds for this input are cleared, so each
                    // of the four model slots is written on every call.
                    if (threslholdNum >= inp.Thresholds.Count())
                    {
                        pThreshold.Set(null);
                        pTimeout.Set(0);
                        pArrowHigh.Set(false);
                        continue;
                    }

                    var thr = inp.Thresholds[threslholdNum];
                    var threshold = (SensorXRange.ConversionToEU(sensorTit, thr.Value, input.MaximumInput, input.MinimumInput, input.Coefficient));
                    pThreshold.Set(threshold);
                    // Blob timeout units are multiplied by 200, so a stored 3 becomes 600.
                    // SetInputThreshold divides by 200 on the way back.
                    pTimeout.Set(thr.Timeout * 200);
                    pArrowHigh.Set(thr.ArrowHigh);
                }
            }

            // If any input is not 5 mA, a TIT2_5 subblock becomes TIT2_20. If none are, any other
            // modification becomes TIT2_5. ModificationChange is called only when the modification
            // is left as it was.
            if (trend500_20)
            {
                if (tit.Modification == TITModification.TIT2_5)
                    tit.Modification = TITModification.TIT2_20;
                else
                    tit.ModificationChange();
            }
            else
            {
                if (tit.Modification != TITModification.TIT2_5)
                    tit.Modification = TITModification.TIT2_5;
                else
                    tit.ModificationChange();
            }

            return true;
        }

        /// <summary>
        /// Returns null for a non-TIT subblock or when the address is 0 or less, as the other
        /// subblocks do.
        /// </summary>
        public UfPartCP2 FromModel(KP.Task.TM.Subblocks.SubblocBase sblk)
        {
            _logger.Trace("Начало обработки: Устройства {0}", sblk.NameView);
            int devAddr = sblk.DeviceAddress;

            var tit = sblk as KP.Task.TM.Subblocks.SubblocTIT;
            if (tit != null && devAddr > 0)
            {
                VersionPO = tit.Version;
                ModeSendData = tit.ModeSend.Get<byte>(0);
                PeriodSec = tit.PeriodMeasure*60;

                var inputs = tit.InputOutputs<KP.Task.TM.Subblocks.SubInputTIT>().ToArray();
                // At most 48 inputs are considered, looked up by Number 1..colInputs. An input
                // whose Number exceeds that count is skipped even when fewer than 48 exist.
                var colInputs = Math.Min(48, inputs.Length);
                // removeInputs collects inactive inputs and is cleared at each active one, so
                // after the loop it holds only the trailing run of inactive inputs. Those are
                // dropped, while inactive ones between active inputs stay. For example, active,
                // inactive, active, inactive, inactive keeps the first three.
                var removeInputs = new List<CP_TIT_Input>();
                var readInputs = new List<CP_TIT_Input>();
                for (int index = 0; index < colInputs; index++)
                {
                    var inp = inputs.FirstOrDefault(i => i.Number == index + 1);
                    if (inp != null)
                    {
                        var item = new CP_TIT_Input {Activity = inp.Activity, Range5mA = inp.OutputRange5mA()};

                        //Отмечаем вход неактивным
                        if (inp.Activity) removeInputs.Clear();
                        else removeInputs.Add(item);
                        readInputs.Add(item);
                        if (item.Activity == false) continue;
                        // int.Parse throws on non-numeric text. The cast to byte keeps only the
                        // low 8 bits, so 300 becomes 44.
                        item.Deviation = (byte)int.Parse(inp.Properties.Deviation.GetValueController());

                        SetInputThreshold(item, SensorXRangeTit12[(int)inp.OutputRangeOfSensor], inp);
                    }
                }
                //Отмечаем вход неактивным
                foreach (var ri in removeInputs)
                    readInputs.Remove(ri);

                Inputs = readInputs.ToArray();
            }
            else
            {
                return null;
            }
            _logger.Trace("Завершение обработки");
            return new UfPartCP2
            {
                Address = (byte)devAddr,
                Type = SubblokType.TIT,
                FileData = GetBytes()
            };
        }

        private byte[] GetBytes()
        {
            var memstream = new MemoryStream();
            var writer = new BinaryWriter(memstream);

            var thresholdsByte = new Dictionary<CP_TIT_Input, CP_TIT_Threshold[]>();

            // Sets the number of delayed thresholds per input that get a timeout byte: VersionPO
            // below 50 gives 0, 50 to 72 gives 2, and 73 or above gives 4. For example, VersionPO
            // 60 gives 2.
            int version = VersionPO < 73 ? (VersionPO > 49 ? 2 : 0) : 4;
            // The status byte is 0 when version is 0. Otherwise it is 0x02 for VersionPO 72 or
            // later with a nonzero send mode, else 0x01. Read maps low bits equal to 2 back to
            // mode 1.
            byte settings1 =
                (byte) (version > 0
                            ? VersionPO >= 72 && ModeSendData > 0 ? 0x02 : (0x01)
                            : 0x00);
            if (VersionPO >= 71)
            {
                settings1 |= 1 << 4;
                settings1 |= 1 << 5;
            }
            writer.Write(settings1);
            // The next byte is the timestamp block length that Read checks: 0x05 with no period,
            // or 0x09 when a 4-byte period follows the time. PeriodSec is unsigned, so this branch
            // only matches 0.
            if (PeriodSec <= 0)
            {
                writer.Write((byte) (0x04|0x01));
                writer.Write(DateTime.Now.ToUnixTime());
            }
            else
            {
                writer.Write((byte) (8|1));
                writer.Write(DateTime.Now.ToUnixTime());
                writer.Write(PeriodSec);
            }

            int colInputs = Inputs.Length;
            // The count byte is one more than the number of inputs and Read subtracts one, so 3
            // inputs are written as 4.
            writer.Write((byte)(colInputs + 1));

            //Булева маска конфигурации уставок
            for (int i = 0; i < colInputs; i++)
            {
                writer.Write(Inputs[i].GetByte(version > 0));
            }

            //Список уставок 12-тибитных параметров
            var buildList = new BitArray(0);
            // Per input, thresholds with a nonzero timeout are packed before those with timeout 0.
            // Only the former are kept in thresholdsByte for the timeout section.
            foreach (var input in Inputs)
            {
                if (input.Thresholds.Any())
                {
                    var ths1 = input.Thresholds.Where(o => o.Timeout != 0).ToArray();
                    if (ths1.Any())
                    {
                        thresholdsByte[input] = ths1;
                        input.AddThresholds12Bit(buildList, ths1);
                    }
                    var ths2 = input.Thresholds.Where(o => o.Timeout == 0).ToArray();
                    if (ths2.Any())
                        input.AddThresholds12Bit(buildList, ths2);
                }
            }
            //Добавляем список
            if (buildList.Count > 0)
            {
                // Bits are rounded up to whole bytes: 36 bits give 36/8 = 4, and since 4*8 < 36
                // one more is added, for 5 bytes.
                var copyBuildSize = buildList.Count/8;
                if (copyBuildSize*8 < buildList.Count)
                    copyBuildSize++;
                var copyBuild = new byte[copyBuildSize];
                buildList.CopyTo(copyBuild, 0);
                writer.Write(copyBuild);
            }
            //Уставки с задержкой записываем побайтно
            if (version > 0)
            {
                // For each input with delayed thresholds, at most version of them get a timeout
                // byte. The last one written is marked by passing i + 1 >= pcount.
                foreach (var inp in thresholdsByte)
                {
                    var pcount = Math.Min(version, inp.Value.Count());
                    for (int i = 0; i < pcount; i++)
                        writer.Write(inp.Value[i].TimeoutGetBytes(i + 1 >= pcount));
                }
            }
            return memstream.ToArray();
        }

        /// <summary>
        /// Mirrors GetBytes in order: status, timestamp length and data, input count, per-input
        /// records, then one threshold bit stream shared by all inputs, then per-input timeouts.
        /// </summary>
        private void Read(Stream stream)
        {
            if (stream == null) return;
            var reader = new BinaryReader(stream);

            byte status = reader.ReadByte();
            ModeSendData = (byte)((status & 3) == 2 ? 1 : 0);

            var timestampLen = reader.ReadByte();

            if (timestampLen >= 5)
            {
                // The timestamp is consumed only to advance the stream; its converted value is not
                // stored.
                var time = reader.ReadInt32();
                time.FromUnixTime();
            }
            PeriodSec = timestampLen >= 5 + 4 ? reader.ReadUInt32() : 0;
            byte inputNum = reader.ReadByte();

            // The count byte is one more than the input count, so 0 or 1 gives an empty array. The
            // post-decrement leaves the real count in inputNum for the else branch.
            if (inputNum-- <= 0)
            {
                Inputs = new CP_TIT_Input[0];
            }
            else
            {
                Inputs = new CP_TIT_Input[inputNum];
                for (int index = 0; index < inputNum; index++)
                {
                    Inputs[index] = new CP_TIT_Input();
                    Inputs[index].Read(stream);
                }
                // indexBit carries the bit position across all inputs, because the thresholds are
                // packed back to back in one bit stream.
                int indexBit = 0;
                foreach (var inp in Inputs)
                    foreach (var thr in inp.Thresholds)
                        thr.Read(stream, ref indexBit);

                foreach (var inp in Inputs.Where(o =>
                    o.HaveTimeouts && o.Thresholds.Any()))
                {
                    foreach (var thr in inp.Thresholds)
                    {
                        // An input's timeouts are read in order until one call returns false,
                        // which ends that input's list.
                        if (!thr.ReadTimeout(stream))
                            break;
                    }
                }
            }
            // A mismatch between bytes consumed and stream length is only logged, and the decoded
            // values are kept.
            if (stream.Position != stream.Length)
            {
                _logger.Error("Конец уставок {0} не совпадает с текущим смещением {1}", stream.Length, stream.Position);
            }
        }

        /// <summary>
        /// Uses only assigned slots. Values go through ConversionFromEU with the input's limits and
        /// coefficient. Timeouts are divided by 200 with truncation, so 1000 gives 5 and 250 gives
        /// 1. A slot equal in value, timeout and arrow flag to one already added is skipped.
        /// </summary>
        private static void SetInputThreshold(CP_TIT_Input input, SensorXRange sensor, KP.Task.TM.Subblocks.SubInputTIT source)
        {
            for (var threshold = 0; threshold < 4; threshold++)
            {
                var pLoop = ThresholdByNum(source, threshold);
                if (pLoop != null && pLoop.Assigned)
                {
                    var thr = new CP_TIT_Threshold();
                    thr.Value = SensorXRange.ConversionFromEU(sensor,
                                    pLoop.Get(0.0),
                                    source.MaximumInput, source.MinimumInput, source.Coefficient);
                    thr.Timeout = (byte)(TimeoutByNum(source, threshold).Get(0) / 200);
                    thr.ArrowHigh = ArrowHighByNum(source, threshold).Get(false);
                    if (input.Thresholds.Any(t => t.Value == thr.Value && t.Timeout == thr.Timeout
                                                  && t.ArrowHigh == thr.ArrowHigh)) continue;

                    input.Thresholds.Add(thr);
                }
            }
        }

        /// <summary>
        /// Maps slots 0..3 to Timeout1Threshold..Timeout4Threshold, which both directions use as
        /// the arrow-high flag. Any other number gives null.
        /// </summary>
        private static Grid.IPropertyBase ArrowHighByNum(KP.Task.TM.Subblocks.SubInputTIT input, int number)
        {
            switch (number)
            {
                case 0:
                    return input.Properties.Timeout1Threshold;
                case 1:
                    return input.Properties.Timeout2Threshold;
                case 2:
                    return input.Properties.Timeout3Threshold;
                case 3:
                    return input.Properties.Timeout4Threshold;
                default:
                    return null;
            }
        }

        private static Grid.IPropertyBase TimeoutByNum(KP.Task.TM.Subblocks.SubInputTIT input, int number)
        {
            switch (number)
            {
                case 0:
                    return input.Properties.Timeout1;
                case 1:
                    return input.Properties.Timeout2;
                case 2:
                    return input.Properties.Timeout3;
                case 3:
                    return input.Properties.Timeout4;
                default:
                    return null;
            }
        }

        private static Grid.IPropertyBase ThresholdByNum(KP.Task.TM.Subblocks.SubInputTIT input, int number)
        {
            switch (number)
            {
                case 0:
                    return input.Properties.Threshold1;
                case 1:
                    return input.Properties.Threshold2;
                case 2:
                    return input.Properties.Threshold3;
                case 3:
                    return input.Properties.Threshold4;
                default:
                    return null;
            }
        }
    }
}
