/*
 * Reads time-correction records from a CSV file. The first row is skipped as the header, and each
 * further row yields a TimeCsvRecord holding the times after and before, their summer flags, the
 * time source and the time zone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.TdiffTbl;
using Melnoro.CfgFiles.Common.Wrappers.Csv;
using Melnoro.CfgFiles.Common.Wrappers;

namespace Melnoro.CfgFiles.TimeCsv
{
    public class TimeCsv
    {
        /// <summary>
        /// A trailing s or w in either case is stripped before parsing, and a missing value gives
        /// DateTime.MinValue.
        /// </summary>
        private DateTime ParseDateTime(string dateTime)
        {
            if (dateTime == null) return DateTime.MinValue;
            return ExtensionsTime.ParseDateTime(dateTime.TrimEnd('s', 'w', 'S', 'W'));
        }

        public IEnumerable<TimeCsvRecord> GetRecords(string filename)
        {
            // A missing file yields an empty sequence rather than an exception.
            if (!File.Exists(filename))
                return Enumerable.Empty<TimeCsvRecord>();
            // The stream is opened on enumeration and closed when enumeration ends.
            return global::Melnoro.CfgFiles.Common.Extensions.ReadRecordsFromFile(filename, GetRecords);
        }

        public IEnumerable<TimeCsvRecord> GetRecords(Stream stream)
        {
            var csvReader = new CsvReader();
            csvReader.ReadCsv(stream);
            //Headers
            csvReader.GetNextRecord();

            var result = new TimeCsvRecord();

            Dictionary<string, string> pairs;
            while ((pairs = csvReader.GetNextPairRecord()) != null)
            {
                // Index is incremented once per data row.
                result.Index++;

                var timeAfter = PairValues.GetValue(pairs, "TimeMark", default(string));
                result.TimeAfter = ParseDateTime(timeAfter);
                // Only an s or S suffix sets the summer flag. A w suffix is stripped by
                // ParseDateTime but leaves the flag false.
                result.TimeAfterSummer = timeAfter != null && (timeAfter.EndsWith("s") || timeAfter.EndsWith("S"));

                var timeBefore = PairValues.GetValue(pairs, "TimeBefore", default(string));
                result.TimeBefore = ParseDateTime(timeBefore);
                result.TimeBeforeSummer = timeBefore != null && (timeBefore.EndsWith("s") || timeBefore.EndsWith("S"));

                string sourceTime = PairValues.GetValue(pairs, "Source", "0");

                // Source accepts three forms: "0x1A" and "1Ah" are hex and both give 26, while
                // "12" is decimal. A missing column reads as 0.
                if (sourceTime.StartsWith("0x"))
                    result.SourceTime = (TimeSources)ushort.Parse(sourceTime.Substring(2), NumberStyles.HexNumber);
                else
                    result.SourceTime = (TimeSources)(sourceTime.EndsWith("h")
                               ? ushort.Parse(sourceTime.TrimEnd('h'), NumberStyles.HexNumber)
                               : ushort.Parse(sourceTime));

                // A missing TZ column gives 0.
                result.TimeZone = PairValues.GetValue(pairs, "TZ", default(short));

                yield return result;
            }
        }
    }
}
