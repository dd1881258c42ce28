/*
 * Decodes fixed-size oscillogram list records from a byte buffer and maps them onto display items.
 * Each reader decodes one record at a shared position and advances that position by the record
 * size, returning null once too few bytes remain. IsValidOscillogramm filters the records, and
 * FillOscillogramItem copies a kept one into an OscillogramItemViewModel.
 */
using Melnoro.CfgFiles.Common;
using Melnoro.Model.Services.Oscillograms;
using System;

namespace Melnoro.ViewModel.PageViewModels.Oscillograms
{
    public static class OscillogramsListExtensions
    {
        /// <summary>
        /// Record sizes in bytes. V1 is ID 2, type 1, reserve 1, start seconds 4, size 4,
        /// milliseconds 2 and CRC 2. V2 inserts a 1-byte version and a 3-byte cause before the
        /// milliseconds.
        /// </summary>
        public const byte SizeOfRecordV1 = 16;
        public const byte SizeOfRecordV2 = 20;

        public const String DescriptionFormat = "{0} {1}";

        public const Int32 MaxOscFileSize = 29360128;

        /// <summary>
        /// A null record fails first, so callers can pass a reader's end-of-data null straight in.
        /// Otherwise the size must not exceed MaxOscFileSize, and the start time must pass InRange
        /// between 666 days ago and now plus ExtensionsTime.SecondsInDay seconds.
        /// </summary>
        public static bool IsValidOscillogramm(this OscillogramsListCommonRecordViewModel record)
        {
            return record != null &&
                   record.FileSize <= MaxOscFileSize &&
                   record.StartTime.InRange(DateTime.Now.AddDays(-666), DateTime.Now.AddSeconds(ExtensionsTime.SecondsInDay));
        }

        public static void FillOscillogramItem(this OscillogramItemViewModel oscItem, OscillogramsListCommonRecordViewModel record, String sourceName)
        {
            if (oscItem == null || record == null)
                return;

            oscItem.Cleanup();

            // Per-type offsets keep OscIDs apart. ID 5 gives 1005 for SMP and 100005 for RMS, and
            // the largest ushort ID gives 66535, still below the RMS base. Any type other than SMP
            // falls to RMS.
            switch (record.OscType)
            {
                case osc_types.SMP:
                    oscItem.Type = OscType.otSMP;
                    oscItem.OscID = 1000u + record.ID;
                    break;

                default:
                case osc_types.RMS:
                    oscItem.Type = OscType.otRMS;
                    oscItem.OscID = 100000u + record.ID;
                    break;
            }

            oscItem.Description = String.Format(DescriptionFormat, oscItem.Type.ToStringType(), record.ID);
            oscItem.FileSize = record.FileSize;
            oscItem.Time = record.StartTime;

            // V2 derives from V1, so this cast also matches V2 records, and both get their
            // milliseconds added.
            OscillogramsListRecordV1 v1OscRec = record as OscillogramsListRecordV1;
            if (v1OscRec != null)
                oscItem.Time = oscItem.Time.AddMilliseconds(v1OscRec.StartTime_MS);

            oscItem.SourceName = sourceName;

            OscillogramsListRecordV2 v2OscRec = record as OscillogramsListRecordV2;
            if (v2OscRec != null)
            {
                oscItem.StartCauseName = v2OscRec.SourceCause.ToString();
            }
            else
            {
                // V1 records carry no cause field, so the description is reused and StartCause
                // never shows its placeholder for these items.
                oscItem.StartCauseName = oscItem.Description;
            }
        }

        public static OscillogramsListRecordV1 GetRecordOscListV1(byte[] data, ref Int32 position)
        {
            // The length check requires a whole 16-byte record to remain, so a partial trailing
            // record ends reading with null.
            if (data == null || (data.Length - position) < SizeOfRecordV1)
                return null;

            try
            {
                OscillogramsListRecordV1 res = new OscillogramsListRecordV1();

                res.ID = BitConverter.ToUInt16(data, position);
                position += 2;
                // ToChar reads two bytes, the type byte and the reserve byte. Together with the
                // increment below, the position moves past both.
                res.OscType = (osc_types)BitConverter.ToChar(data, position++);

                position += 1;
                UInt32 startTime = BitConverter.ToUInt32(data, position);
                position += 4;
                // The start is whole seconds after the epoch built here. The millisecond part is
                // added later in FillOscillogramItem.
                res.StartTime = new DateTime(1970, 1, 1).AddSeconds(startTime);

                res.FileSize = BitConverter.ToUInt32(data, position);
                position += 4;

                res.StartTime_MS = BitConverter.ToUInt16(data, position);
                position += 2;
                res.CRC = BitConverter.ToUInt16(data, position);
                position += 2;

                return res;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public static OscillogramsListRecordV2 GetRecordOscListV2(byte[] data, ref Int32 position)
        {
            if (data == null || (data.Length - position) < SizeOfRecordV2)
                return null;

            try
            {
                OscillogramsListRecordV2 res = new OscillogramsListRecordV2();

                res.ID = BitConverter.ToUInt16(data, position);
                position += 2;
                res.OscType = (osc_types)BitConverter.ToChar(data, position);
                position += 1;

                position += 1;
                UInt32 startTime = BitConverter.ToUInt32(data, position);
                position += 4;
                res.FileSize = BitConverter.ToUInt32(data, position);
                position += 4;

                res.Version = BitConverter.ToChar(data, position);
                position += 1;
                Byte tempByte1 = data[position];
                position += 1;
                Byte tempByte2 = data[position];
                position += 1;
                Byte tempByte3 = data[position];
                position += 1;
                res.SourceCause = new SourceCause(tempByte1, tempByte2, tempByte3);

                res.StartTime_MS = BitConverter.ToUInt16(data, position);
                position += 2;
                res.CRC = BitConverter.ToUInt16(data, position);
                position += 2;

                res.StartTime = new DateTime(1970, 1, 1).AddSeconds(startTime);

                return res;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
