/*
 * Defines binary layouts for three kinds of per-channel settings, each a fixed-size record of
 * little-endian fields read and written in declaration order: SETS_CH_TS takes 6 bytes,
 * SETS_CH_TIT 20 and SETS_CH_TU 4. Read and ToStream work at the stream's current position and
 * advance it, so records must be handled in file order. ReadArray reads consecutive records from
 * the current position, taking as many as both the remaining bytes and the requested count allow.
 * Read with a null stream leaves the fields unchanged, and ReadArray with a null stream returns
 * null rather than an empty array.
 */
using System;
using System.IO;
using System.Linq;

namespace Melnoro.CfgFiles.Common.TM_МП_Setsmp02uf
{
    /// <summary>
    /// Six-byte record made of three UInt16 fields.
    /// </summary>
    public struct SETS_CH_TS
    {
        public UInt16 DI_Mode;
        public UInt16 DI_SwitchTime;
        public UInt16 DI_HoldTime;

        public void Read(Stream stream)
        {
            if (stream == null)
                return;

            // The reader is not disposed, so the caller's stream stays open for the next record.
            var reader = new BinaryReader(stream);
            DI_Mode = reader.ReadUInt16();
            DI_SwitchTime = reader.ReadUInt16();
            DI_HoldTime = reader.ReadUInt16();
        }
        public void ToStream(Stream stream)
        {
            if (stream == null)
                return;

            var writer = new BinaryWriter(stream);
            writer.Write(DI_Mode);
            writer.Write(DI_SwitchTime);
            writer.Write(DI_HoldTime);
        }

        public static SETS_CH_TS[] ReadArray(Stream stream, Int32 countInputs)
        {
            if (stream == null)
                return null;

            // The count is the smaller of whole 6-byte records left and countInputs; 50 bytes left
            // with countInputs 16 gives 8 elements and leaves 2 bytes unread. A trailing partial
            // record is never read.
            var array = new SETS_CH_TS[Math.Min((stream.Length - stream.Position) / 6,
                countInputs)];
            for (Int32 i = 0; i < array.Count(); i++)
            {
                var tmp = new SETS_CH_TS();
                tmp.Read(stream);
                array[i] = tmp;
            }
            return array;
        }
    }

    /// <summary>
    /// Twenty-byte record: two bytes, one UInt16, four signed Int16 thresholds, then four UInt16
    /// times. It has no access modifier, so it is internal, unlike the other two structs.
    /// </summary>
    struct SETS_CH_TIT
    {
        public Byte AI_AlgAction;
        public Byte AI_RelativeDevVal;
        public UInt16 AI_FilterTime;
        public Int16 AI_Threshold1;
        public Int16 AI_Threshold2;
        public Int16 AI_Threshold3;
        public Int16 AI_Threshold4;
        public UInt16 AI_ThresholdSupTime;
        public UInt16 AI_RelativeDevSupTime;
        public UInt16 AI_PeriodicSampleTime;
        public UInt16 AI_PeriodAverageTime;

        public void Read(Stream stream)
        {
            if (stream == null)
                return;

            var reader = new BinaryReader(stream);
            AI_AlgAction = reader.ReadByte();
            AI_RelativeDevVal = reader.ReadByte();
            AI_FilterTime = reader.ReadUInt16();
            AI_Threshold1 = reader.ReadInt16();
            AI_Threshold2 = reader.ReadInt16();
            AI_Threshold3 = reader.ReadInt16();
            AI_Threshold4 = reader.ReadInt16();
            AI_ThresholdSupTime = reader.ReadUInt16();
            AI_RelativeDevSupTime = reader.ReadUInt16();
            AI_PeriodicSampleTime = reader.ReadUInt16();
            AI_PeriodAverageTime = reader.ReadUInt16();
        }
        public void ToStream(Stream stream)
        {
            if (stream == null)
                return;

            // Writes the fields in the same order and widths that Read uses, so a written record
            // reads back to the same values.
            var writer = new BinaryWriter(stream);
            writer.Write(AI_AlgAction);
            writer.Write(AI_RelativeDevVal);
            writer.Write(AI_FilterTime);
            writer.Write(AI_Threshold1);
            writer.Write(AI_Threshold2);
            writer.Write(AI_Threshold3);
            writer.Write(AI_Threshold4);
            writer.Write(AI_ThresholdSupTime);
            writer.Write(AI_RelativeDevSupTime);
            writer.Write(AI_PeriodicSampleTime);
            writer.Write(AI_PeriodAverageTime);
        }

        public static SETS_CH_TIT[] ReadArray(Stream stream, Int32 countInputs)
        {
            if (stream == null)
                return null;

            // Divides the remaining bytes by the 20-byte record size, so 45 bytes left yields at
            // most 2 elements.
            var array = new SETS_CH_TIT[Math.Min((stream.Length - stream.Position) / 20,
                countInputs)];
            for (Int32 i = 0; i < array.Count(); i++)
            {
                var tmp = new SETS_CH_TIT();
                tmp.Read(stream);
                array[i] = tmp;
            }
            return array;
        }
    }

    /// <summary>
    /// Four-byte record: a UInt16 hold time followed by two single bytes.
    /// </summary>
    public struct SETS_CH_TU
    {
        public UInt16 DO_HoldTime;
        public Byte DO_Mode;
        public Byte Reserve;

        public void Read(Stream stream)
        {
            if (stream == null)
                return;

            var reader = new BinaryReader(stream);
            DO_HoldTime = reader.ReadUInt16();
            DO_Mode = reader.ReadByte();
            Reserve = reader.ReadByte();
        }

        public void ToStream(Stream stream)
        {
            if (stream == null)
                return;

            var writer = new BinaryWriter(stream);
            writer.Write(DO_HoldTime);
            writer.Write(DO_Mode);
            // Reserve is written back as it was read, which keeps the record at four bytes.
            writer.Write(Reserve);
        }

        public static SETS_CH_TU[] ReadArray(Stream stream, Int32 countInputs)
        {
            if (stream == null)
                return null;

            // Same sizing rule with a 4-byte record; a countInputs of 0 returns an empty array
            // without reading the stream.
            var array = new SETS_CH_TU[Math.Min((stream.Length - stream.Position) / 4,
                countInputs)];
            for (Int32 i = 0; i < array.Count(); i++)
            {
                var tmp = new SETS_CH_TU();
                tmp.Read(stream);
                array[i] = tmp;
            }
            return array;
        }
    }
}
