/*
 * Reads a CSV log of command events, decoded with code page 1251 (Windows Cyrillic), and turns
 * each row into a TUCsvRecord with readable Russian text. GetRecords pulls rows as dictionaries
 * keyed by column name. It passes the Timestamp, Channel, Source, KeyDu, Event and Value columns
 * through the private Parse helpers and copies Command and Object as they are. ParseSourceItem
 * reuses ParseKeyDU to name the key position when a row comes from a numbered channel.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Csv;

namespace Melnoro.CfgFiles.TUCsv
{
    public class TUCsv
    {
        public IEnumerable<TUCsvRecord> GetRecords(string filename)
        {
            // A missing file yields an empty sequence instead of an exception. An existing one
            // goes to the shared helper, which is given the stream overload below as a method
            // group.
            if (!File.Exists(filename)) return Enumerable.Empty<TUCsvRecord>();
            return global::Melnoro.CfgFiles.Common.Extensions.ReadRecordsFromFile(filename, GetRecords);
        }

        public IEnumerable<TUCsvRecord> GetRecords(Stream stream)
        {
            var preader = new CsvReader();
            if (stream != null) preader.ReadCsv(stream, Encoding.GetEncoding(1251));
            // One record is read and discarded before the column-keyed loop starts, so that record
            // never becomes a TUCsvRecord.
            preader.GetNextRecord();

            // A single record object is created once and changed on each pass, so every yield
            // hands out the same instance and a caller that keeps it sees the latest row. Index
            // starts at -1 so the first row gets 0.
            var record = new TUCsvRecord {Index = -1};
            Dictionary<string, string> rec;
            while ((rec = preader.GetNextPairRecord()) != null)
            {
                record.Index++;

                var time = rec.GetValue("Timestamp");
                record.Time = ParseDateTime(time);
                var chan = rec.GetValue("Channel");
                var src = rec.GetValue("Source");
                record.SourceItem = ParseSourceItem(chan, src);
                var keydu = rec.GetValue("KeyDu");
                record.KeyDU = ParseKeyDU(keydu);
                var eventItem = rec.GetValue("Event");
                record.Event = ParseEvent(eventItem);
                var command = rec.GetValue("Command");
                record.Command = command;
                var objectItem = rec.GetValue("Object");
                record.ObjectItem = objectItem;
                var value = rec.GetValue("Value");
                record.Value = ParseValue(value);

                yield return record;
            }
        }
        /// <summary>
        /// Returns an empty string when the text is not an integer. Otherwise it returns the
        /// original text, with an on/off marker for 1 and 0: "1" gives "1 (ВКЛ)" and "7" stays "7".
        /// </summary>
        private string ParseValue(string valStr)
        {
            var val = string.Empty;
            int rState;
            if (!int.TryParse(valStr, out rState)) return val;
            val = valStr;
            switch (rState)
            {
                case 1:
                    val += " (ВКЛ)";
                    break;
                case 0:
                    val += " (ВЫКЛ)";
                    break;
            }
            return val;
        }
        /// <summary>
        /// Non-numeric input gives an empty string. Any integer is cast to the enum without a range
        /// check, so values outside the listed cases reach the default branch: 99 gives
        /// "Неизвестно[99]".
        /// </summary>
        private string ParseEvent(string eventStr)
        {
            var eventInfo = string.Empty;
            int evI;
            if (!int.TryParse(eventStr, out evI)) return eventInfo;
            var eventItem = (ERemoteControlEvents) evI;
            switch (eventItem)
            {
                case ERemoteControlEvents.kCommandSuccessful:
                    eventInfo = "Команда ТУ выполнена успешно";
                    break;
                case ERemoteControlEvents.kCommandFailed:
                    eventInfo = "Команда ТУ не выполнена";
                    break;
                case ERemoteControlEvents.kCommandFailedDueUnknownReason:
                    eventInfo = "Команда ТУ не выполнена по неизвестной причине";
                    break;
                case ERemoteControlEvents.kCommandFailedDueBadCmd:
                    eventInfo = "Команда ТУ не выполнена из-за неверного значения команды";
                    break;
                case ERemoteControlEvents.kActionPermit:
                    eventInfo = "Отсутствует разрешение на выполнение команды";
                    break;
                case ERemoteControlEvents.kCommandLockSuccessful:
                    eventInfo = "Команда захвата выполнена";
                    break;
                case ERemoteControlEvents.kCommandLockFailed:
                    eventInfo = "Команда захвата не выполнена";
                    break;
                case ERemoteControlEvents.kCommandUnlockSuccessful:
                    eventInfo = "Команда освобождения выполнена";
                    break;
                case ERemoteControlEvents.kCommandUnlockFailed:
                    eventInfo = "Команда освобождения не выполнена";
                    break;
                case ERemoteControlEvents.kLostConnection:
                    eventInfo = "Пропадание канала связи ИВК";
                    break;
                case ERemoteControlEvents.kUnknownPinnum:
                    eventInfo = "Неизвестный номер выхода";
                    break;
                case ERemoteControlEvents.kChannelRoleChanged:
                    eventInfo = "Роль канала изменилась";
                    break;
                case ERemoteControlEvents.kRemoteControlKeyEnabled:
                    eventInfo = "Контроль ключа ДУ включен";
                    break;
                case ERemoteControlEvents.kRemoteControlKeyDisabled:
                    eventInfo = "Контроль ключа ДУ выключен";
                    break;
                default:
                    eventInfo = string.Format("Неизвестно[{0}]", evI);
                    break;
            }
            return eventInfo;
        }
        /// <summary>
        /// Maps key position codes 0 to 5 to names. Non-numeric text and numbers outside 0..5 both
        /// return the initial "Неизвестно", so the result is never empty.
        /// </summary>
        private string ParseKeyDU(string sourceVal)
        {
            var keyDu = "Неизвестно";
            int kD;
            if (!int.TryParse(sourceVal, out kD)) return keyDu;
            switch (kD)
            {
                case 2:
                    keyDu = "АРМ ПС";
                    break;
                case 3:
                    keyDu = "ПТК ЦУС";
                    break;
                case 4:
                    keyDu = "ОИК РДУ";
                    break;
                case 5:
                    keyDu = "ОИК ОДУ";
                    break;
                case 1:
                    keyDu = "Освобождено";
                    break;
                case 0:
                    keyDu = "Выключено";
                    break;
            }
            return keyDu;
        }
        private string ParseSourceItem(string channelVal, string sourceVal)
        {
            var src = "Контроллер";
            var chSrcVal = string.Empty;

            // The two letter codes name the source directly and take precedence over the channel.
            // ToUpper lets lower-case letters match too.
            switch (sourceVal.ToUpper())
            {
                case "K":
                    chSrcVal = "Конфигуратор";
                    break;
                case "C":
                    chSrcVal = "Контроллер";
                    break;
            }

            if (!string.IsNullOrWhiteSpace(chSrcVal))
            {
                src = chSrcVal;
                return src;
            }

            int channel;

            // A channel from 0 to 7 is shown one-based with the key position appended: channel "2"
            // and source "3" give "#К 3 ПТК ЦУС". Because ParseKeyDU never returns empty, a source
            // such as "x" appends "Неизвестно". Any other channel keeps the "Контроллер" default.
            if (int.TryParse(channelVal, out channel))
            {
                if (channel >= 0 && channel < 8)
                {
                    src = string.Format("#К {0}", channel + 1);
                    if (string.IsNullOrWhiteSpace(chSrcVal))
                    {
                        chSrcVal = ParseKeyDU(sourceVal);
                        if (!string.IsNullOrWhiteSpace(chSrcVal))
                        {
                            src += " " + chSrcVal;
                        }
                    }
                }
            }

            return src;
        }
        private System.DateTime ParseDateTime(string dateTime)
        {
            // A null timestamp becomes DateTime.MinValue. Otherwise trailing characters from the
            // listed set are stripped in any order before the shared ParseDateTime extension runs,
            // so "12:00:00(w)" becomes "12:00:00".
            return dateTime == null
                       ? System.DateTime.MinValue
                       : dateTime.TrimEnd('(', '?', ')', 's', 'w', 'S', 'W').ParseDateTime();
        }
    }
}
