/*
 * Parses a text log, read as code page 1251, into Record objects, one per block of lines. Parse
 * runs a state machine over the non-blank lines: each Extract method matches one line against its
 * regex, fills its out values and returns the next ParseStage, or returns IecAddress to drop the
 * partial block and start over. When the controller-time line succeeds, the stage becomes
 * CreateRecord, and Parse yields a record built from the values gathered so far. The qualities
 * line is optional, and any exception also restarts the block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.ObjId;
using ObjId = Melnoro.IKPBasis.ObjId;
using Qualities = Melnoro.IKPBasis.IEC60870.Qualities;
using DataType = Melnoro.Logic.KP.ExtensionsProtocolSpecification.DataType;

namespace Melnoro.CfgFiles.Rdulog
{
    public static class RduLog
    {
        /// <summary>
        /// Immutable snapshot of one parsed block; the debugger shows it by its TOI.
        /// </summary>
        [DebuggerDisplay("{ToStringToi()}")]
        public class Record : IEquatable<Record>
        {
            public readonly int Number;
            public readonly int IECAddress;
            public readonly Qualities Qualities;
            public readonly DataType Type;
            public readonly string Name;
            public readonly TOI Toi;
            public readonly TransferReason Reason;
            public readonly string Value;
            public readonly DateTime Timestamp;
            public readonly DateTime ControllerTime;
            
            public Record(int number, int iecAddress, Qualities qualities, DataType type, string name, TOI toi, TransferReason reason, string value, DateTime timestamp, DateTime controllerTime)
            {
                Number = number;
                IECAddress = iecAddress;
                Qualities = qualities;
                Type = type;
                Name = name;
                Toi = toi;
                Reason = reason;
                Value = value;
                Timestamp = timestamp;
                ControllerTime = controllerTime;
            }

            public string ToStringToi()
            {
                return Toi.ToString();
            }

            public override bool Equals(object obj)
            {
                return obj is Record && Equals((Record)obj);
            }

            public override int GetHashCode()
            {
                // XOR of every field, where the three reference fields count only when non-null,
                // so records that are equal field by field always get the same hash.
                var hashCode = Number.GetHashCode() ^ IECAddress.GetHashCode() ^ Type.GetHashCode() ^ Qualities.GetHashCode() ^ Reason.GetHashCode() ^ Timestamp.GetHashCode() ^ ControllerTime.GetHashCode();
                if (Name != null)
                    hashCode ^= Name.GetHashCode();
                if (Toi != null)
                    hashCode ^= Toi.GetHashCode();
                if (Value != null)
                    hashCode ^= Value.GetHashCode();
                return hashCode;
            }

            public bool Equals(Record other)
            {
                // Compares all ten fields, matching the set that GetHashCode mixes in, so the type
                // behaves consistently as a key in hash-based collections.
                return Number == other.Number && IECAddress == other.IECAddress && Qualities == other.Qualities && Type == other.Type && Name.Equals(other.Name) && Toi.Equals(other.Toi) && Reason == other.Reason && Value.Equals(other.Value) && Timestamp == other.Timestamp && ControllerTime == other.ControllerTime;
            }
        }

        /// <summary>
        /// Day first with a two-digit year and literal '/' and ':' separators, plus up to three
        /// fraction digits, e.g. "05/03/21 08:00:01.5".
        /// </summary>
        private const string DateTimeFormat = "dd'/'MM'/'yy HH':'mm':'ss.FFF";

        private static readonly Regex IecAddressRegex;
        private static readonly Regex ValueAndTimestampRegex;
        private static readonly Regex TypeRegex;
        private static readonly Regex ReasonRegex;
        private static readonly Regex NameAndObjIdRegex;
        private static readonly Regex ControllerTimeRegex;
        private static readonly Regex QualitiesRegex;

        static RduLog()
        {
            IecAddressRegex = new Regex(@"Адрес объекта информации: (\d+)");
            // The greedy prefix runs to the last ": " that still has a four-space gap after it,
            // e.g. "Label: 12.5    05/03/21 08:00:01.5" gives value "12.5" and timestamp "05/03/21
            // 08:00:01.5".
            ValueAndTimestampRegex = new Regex(@".*: (.+)    (.+)");
            // Type and reason lines share one shape: the number in parentheses just before ": ",
            // e.g. "Label (13): text" gives 13.
            TypeRegex = new Regex(@".* \((\d+)\): .+");
            ReasonRegex = new Regex(@".* \((\d+)\): .+");
            // A name followed by six dot-separated numbers in parentheses, e.g. "Feeder 1
            // (1.0.3.2.0.5)" gives name "Feeder 1" and the six parts.
            NameAndObjIdRegex = new Regex(@"(.*) \((\d+)\.(\d+)\.(\d+)\.(\d+)\.(\d+)\.(\d+)\)");
            ControllerTimeRegex = new Regex(@".*: (.+)");
            QualitiesRegex = new Regex(@"Качество\s+\(\d+\):\s+(.+)");
        }

        public static IEnumerable<Record> Parse(string fileName)
        {
            // Reads the whole file at once, but records are produced lazily as the caller
            // enumerates.
            var lines = File.ReadAllLines(fileName, Encoding.GetEncoding(1251));
            return Parse(lines);
        }

        public static IEnumerable<Record> Parse(IEnumerable<string> lines)
        {
            // These locals hold the block being built and are not cleared between records; every
            // step on the path to CreateRecord assigns its own value, so no value carries over
            // into the next record.
            var stage = ParseStage.IecAddress;
            var number = 0;
            var iecAddress = 0;
            var type = default(DataType);
            var name = string.Empty;
            var toi = new TOI();
            var reason = default(TransferReason);
            var value = string.Empty;
            var timestamp = default(DateTime);
            var controllerTime = default(DateTime);
            var qualitiesSkipped = false;
            var qualities = default(Qualities);
            foreach (var line in lines)
            {
                // Blank lines are skipped without advancing the stage, so blocks may be split or
                // separated by empty lines.
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }
                try
                {
                    switch (stage)
                    {
                        case ParseStage.IecAddress:
                            stage = ExtractIecAddress(line, out iecAddress);
                            break;
                        case ParseStage.ValueAndTimestamp:
                            stage = ExtractValueAndTimestamp(line, out value, out timestamp);
                            break;
                        case ParseStage.Qualities:
                            stage = ExtractQualities(line, out qualities, out qualitiesSkipped);
                            // With no qualities line, the current line is already the type line,
                            // so it is parsed here rather than lost; qualities then stay Ok.
                            if (qualitiesSkipped &&  stage == ParseStage.Type)
                            {
                                stage = ExtractType(line, out type);
                            }
                            break;
                        case ParseStage.Type:
                            stage = ExtractType(line, out type);
                            break;
                        case ParseStage.Reason:
                            stage = ExtractReason(line, out reason);
                            break;
                        case ParseStage.Size:
                            // The size line's content is ignored; any non-blank line here advances
                            // to the name line.
                            stage = ParseStage.NameAndObjId;
                            break;
                        case ParseStage.NameAndObjId:
                            stage = ExtractNameAndToi(line, out name, out toi);
                            break;
                        case ParseStage.ControllerTime:
                            stage = ExtractControllerTime(line, out controllerTime);
                            break;
                        default:
                            stage++;
                            break;
                    }
                }
                catch
                {
                    // Any exception, for example from TOI conversion, discards the partial block
                    // instead of ending the enumeration.
                    stage = ParseStage.IecAddress;
                }

                // Checked after the switch so that the record is yielded on the same line that
                // completed it.
                if (stage == ParseStage.CreateRecord)
                {
                    stage = ParseStage.IecAddress;
                    // Post-increment numbers records from 0 in yield order; blocks that fail are
                    // not counted.
                    yield return new Record(number++, iecAddress, qualities, type, name, toi, reason, value, timestamp, controllerTime);
                }
            }
        }

        /// <summary>
        /// Starts from Ok and ORs in one flag per marker found, e.g. "(БЛОКИРОВКА) (ЗАМЕЩЕНИЕ)"
        /// gives Ok | Ok_Blocked | Ok_Substituted. A line without the keyword is reported as
        /// skipped so that the caller can reuse it.
        /// </summary>
        private static ParseStage ExtractQualities(string line, out Qualities qualities, out bool skipped)
        {
            qualities = Qualities.Ok;
            if (!line.Contains("Качество"))
            {
                skipped = true;
                return ParseStage.Type;
            }

            skipped = false;
            var match = QualitiesRegex.Match(line);
            if (!match.Success)
            {
                return ParseStage.IecAddress;                
            }

            var qualitiesStr = match.Groups[1].Value;
            
            // The closing parenthesis keeps "(ПЕРЕПОЛНЕНИЕ)" from also matching "(ПЕРЕПОЛНЕНИЕ
            // СЧЕТЧИКА)", so the two flags stay distinct.
            if (qualitiesStr.Contains("(ПЕРЕПОЛНЕНИЕ СЧЕТЧИКА)")) qualities |= Qualities.Ok_CounterOverflowed;
            if (qualitiesStr.Contains("(БЫЛ УСТАНОВЛЕН СЧЕТЧИК)")) qualities |= Qualities.Ok_SetPulseCounted;
            if (qualitiesStr.Contains("(НАЧАЛО ВРЕМЕННОЙ ЗОНЫ)")) qualities |= Qualities.Ok_TimeZoneBegin;
            if (qualitiesStr.Contains("(ПРИОРИТЕТ)")) qualities |= Qualities.Ok_PriorityClass2;
            // Matched without parentheses and in lower case, unlike the other markers.
            if (qualitiesStr.Contains("резерв")) qualities |= Qualities.Ok_Reserved;
            if (qualitiesStr.Contains("(БЛОКИРОВКА)")) qualities |= Qualities.Ok_Blocked;
            if (qualitiesStr.Contains("(НЕДЕЙСТВИТЕЛЬНОЕ)")) qualities |= Qualities.Ok_Invalid;
            if (qualitiesStr.Contains("(НЕАКТУАЛЬНОЕ)")) qualities |= Qualities.Ok_NotCurrent;
            if (qualitiesStr.Contains("(ЗАМЕЩЕНИЕ)")) qualities |= Qualities.Ok_Substituted;
            if (qualitiesStr.Contains("(ПЕРЕПОЛНЕНИЕ)")) qualities |= Qualities.Ok_InAccurate;
            if (qualitiesStr.Contains("(ИНТЕРВАЛ ВРЕМЕНИ НЕДЕЙСТВИТЕЛЕН)")) qualities |= Qualities.Ok_TimeInvalid;

            return ParseStage.Type;
        }

        private static ParseStage ExtractControllerTime(string line, out DateTime controllerTime)
        {
            var match = ControllerTimeRegex.Match(line);
            if (!match.Success)
            {
                controllerTime = DateTime.MinValue;
                return ParseStage.IecAddress;
            }

            var timeStr = match.Groups[1].Value;
            // "Без времени" is accepted as a value and gives DateTime.MinValue instead of failing
            // the block.
            if (timeStr.Contains("Без времени"))
            {
                controllerTime = DateTime.MinValue;
            }
            else if (!DateTime.TryParseExact(timeStr, DateTimeFormat, null, System.Globalization.DateTimeStyles.AssumeLocal, out controllerTime))
            {
                return ParseStage.IecAddress;
            }

            return ParseStage.CreateRecord;
        }

        private static ParseStage ExtractNameAndToi(string line, out string name, out TOI toi)
        {
            var match = NameAndObjIdRegex.Match(line);
            if (!match.Success)
            {
                name = string.Empty;
                toi = new TOI();
                return ParseStage.IecAddress;
            }

            name = match.Groups[1].Value;
            // The six captured numbers go to ConvertToToi in their order of appearance.
            toi = TObjId.ConvertToToi(match.Groups[2].Value, match.Groups[3].Value, match.Groups[4].Value, match.Groups[5].Value, match.Groups[6].Value, match.Groups[7].Value);

            return ParseStage.ControllerTime;
        }

        private static ParseStage ExtractReason(string line, out TransferReason reason)
        {
            var match = ReasonRegex.Match(line);
            if (!match.Success)
            {
                reason = default(TransferReason);
                return ParseStage.IecAddress;                
            }

            int reasonNum;
            if (!int.TryParse(match.Groups[1].Value, out reasonNum))
            {
                reason = default(TransferReason);
                return ParseStage.IecAddress;                
            }

            // The cast is unchecked, so any parsed integer becomes a TransferReason value, even
            // one the enum does not name.
            reason = (TransferReason)reasonNum;
            return ParseStage.Size;
        }

        private static ParseStage ExtractType(string line, out DataType type)
        {
            var match = TypeRegex.Match(line);
            if (!match.Success)
            {
                type = default(DataType);
                return ParseStage.IecAddress;
            }

            int typeNum;
            if (!int.TryParse(match.Groups[1].Value, out typeNum))
            {
                type = default(DataType);
                return ParseStage.IecAddress;
            }

            // As with the reason, any integer is cast without a range check.
            type = (DataType)typeNum;
            return ParseStage.Reason;
        }

        private static ParseStage ExtractValueAndTimestamp(string line, out string value, out DateTime timestamp)
        {
            var match = ValueAndTimestampRegex.Match(line);
            if (!match.Success)
            {
                value = string.Empty;
                timestamp = DateTime.MinValue;
                return ParseStage.IecAddress;
            }

            value = match.Groups[1].Value;
            var timestampStr = match.Groups[2].Value;
            // The same "Без времени" rule as the controller time: the value is kept and the
            // timestamp becomes MinValue.
            if (timestampStr.Contains("Без времени"))
            {
                timestamp = DateTime.MinValue;
            }
            else if (!DateTime.TryParseExact(timestampStr, DateTimeFormat, null, System.Globalization.DateTimeStyles.AssumeLocal, out timestamp))
            {
                return ParseStage.IecAddress;
            }

            return ParseStage.Qualities;
        }

        private static ParseStage ExtractIecAddress(string line, out int iecAddress)
        {
            var match = IecAddressRegex.Match(line);
            if (!match.Success)
            {
                iecAddress = 0;
                // Returning IecAddress on a mismatch keeps scanning, so any text between blocks is
                // skipped until the next address line.
                return ParseStage.IecAddress;                
            }

            // Digits that overflow int fail TryParse and are treated like a non-matching line.
            if (!int.TryParse(match.Groups[1].Value, out iecAddress))
            {
                return ParseStage.IecAddress;
            }
            return ParseStage.ValueAndTimestamp;
        }

        /// <summary>
        /// The stages follow the line order of one block; CreateRecord is not a line but the signal
        /// for Parse to yield and reset.
        /// </summary>
        private enum ParseStage
        {
            IecAddress,
            ValueAndTimestamp,
            Qualities,
            Type,
            Reason,
            Size,
            NameAndObjId,
            ControllerTime,
            CreateRecord
        }
    }
}
