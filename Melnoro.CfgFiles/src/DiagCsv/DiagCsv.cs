/*
 * Reads a diagnostic CSV, from a path or a stream, into a lazy sequence of DiagCsvRecord values.
 * The path overload checks that the file exists and passes the opened stream to the stream
 * overload. Each row's Time text goes through ParseDateTime, which borrows the date of the last
 * parsed timestamp when the text holds only a time of day.
 */
namespace Melnoro.CfgFiles.DiagCsv
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Melnoro.CfgFiles.Common;
    using Melnoro.CfgFiles.Common.Wrappers;
    using Melnoro.CfgFiles.Common.Wrappers.Csv;

    public class DiagCsv
    {
        /// <summary>
        /// Fallback formats tried in order: 24-hour time with a one- or two-digit hour, with or
        /// without milliseconds.
        /// </summary>
        private static readonly string[] TimestampFormats = new[] { "H:mm:ss.fff", "H:mm:ss" };

        public IEnumerable<DiagCsvRecord> GetRecords(string filename)
        {
            if (!File.Exists(filename))
            {
                return Enumerable.Empty<DiagCsvRecord>();
            }

            // The stream is opened on enumeration and closed when enumeration ends.
            return global::Melnoro.CfgFiles.Common.Extensions.ReadRecordsFromFile(filename, GetRecords);
        }

        public IEnumerable<DiagCsvRecord> GetRecords(Stream stream)
        {
            var csvReader = new CsvReader();
            csvReader.ReadCsv(stream);
            // The first record read here is discarded before pair records are taken.
            csvReader.GetNextRecord();

            // This one instance is refilled and yielded for every row, so an item kept past the
            // next step is overwritten.
            DiagCsvRecord lr = new DiagCsvRecord();
            DateTime lastDateTime = DateTime.MinValue;

            while (true)
            {
                Dictionary<string, string> items = csvReader.GetNextPairRecord();
                if (items == null)
                {
                    break;
                }

                lr.Index++;
                var timeString = PairValues.GetValue(items, "Time");
                lr.TimeStamp = this.ParseDateTime(timeString, lastDateTime);
                if (lr.TimeStamp != DateTime.MinValue)
                {
                    // A failed parse leaves the carried date unchanged, so a bad row doesn't reset
                    // later time-only rows.
                    lastDateTime = lr.TimeStamp;
                }

                // Set from the raw text, so a trailing w or W is trimmed before parsing but leaves
                // this false.
                lr.TimeStampSummer = timeString != null && (timeString.EndsWith("s") || timeString.EndsWith("S"));
                lr.Code = PairValues.GetValue(items, "Code", DiagCode.None);
                lr.ObjectName = PairValues.GetValue(items, "Object", String.Empty);
                lr.Velocity1 = PairValues.GetValue(items, "Vel1", 0);
                lr.Velocity2 = PairValues.GetValue(items, "Vel2", 0);

                yield return lr;
            }
        }

        private DateTime ParseDateTime(string dateTime, DateTime lastDate)
        {
            if (dateTime == null)
            {
                return DateTime.MinValue;
            }

            DateTime result = ExtensionsTime.ParseDateTime(dateTime.TrimEnd('s', 'w', 'S', 'W'));

            // The time-only fallback is tried on the same stripped string.
            if (result == DateTime.MinValue && DateTime.TryParseExact(dateTime.TrimEnd('s', 'w', 'S', 'W'), TimestampFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                // TryParseExact fills in the current date, so only TimeOfDay is kept: with
                // lastDate on day D, "10:15:02.500" gives D at 10:15:02.5; on failure result stays
                // MinValue.
                result = lastDate.Date + result.TimeOfDay;
            }

            return result;
        }
    }
}
