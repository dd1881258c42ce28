/*
 * Encodes and decodes one input record. The record is an index byte, then a settings byte: bit 0
 * is active, bits 1 and 2 flag a following time, priority starts at bit 3, and bit 7 is break-loop
 * control. Each flagged time then follows as a 16-bit sample count.
 */
using System;
using System.IO;
using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.CfgFiles.udcp2uf
{
    public class CP_TS3_Input
    {
        public byte Index; //Номер входа
        public bool Active; //0-вход не обрабатывается контроллером,1-обрабатывается контроллером
        public bool ControlBreakLoop; //Контроль обрыва шлейфа
        public byte Priority; //Приоритет входа
        public int DoTimeMs; //Орган «Зоны» в мсек./5
        public int HoldTimeMs; //Орган «НЕ УПРАВЛЕНИЕ» в мсек./5	

        public byte[] GetBytes()
        {
            var memstream = new MemoryStream();
            var writer = new BinaryWriter(memstream);
            writer.Write(Index);
            byte settings = (byte)Active.ToInt();
            settings |= (byte)(Priority << 3);
            // A time is written only when it is positive and differs from its default of 120 or
            // 200 ms. Read restores that default when the flag is clear.
            if ((DoTimeMs > 0) && (DoTimeMs != 120)) settings |= 1 << 1;
            if ((HoldTimeMs > 0) && (HoldTimeMs != 200)) settings |= 1 << 2;
            if (ControlBreakLoop) settings |= 1 << 7;
            writer.Write(settings);
            if ((settings & 2) != 0) writer.Write(MsToSample(DoTimeMs));
            if ((settings & 4) != 0) writer.Write(MsToSample(HoldTimeMs));
            return memstream.ToArray();
        }

        public void Read(Stream stream)
        {
            if (stream == null) return;
            var reader = new BinaryReader(stream);
            Index = reader.ReadByte();
            byte settings = reader.ReadByte();
            Active = (settings & 1) > 0;
            // Only two priority bits are read back.
            Priority = (byte)((settings >> 3) & 0x3);
            ControlBreakLoop = (settings & (1 << 7)) > 0;
            DoTimeMs = (settings & (1 << 1)) > 0 ? SampleToMs(reader.ReadUInt16()) : 120;
            HoldTimeMs = (settings & (1 << 2)) > 0 ? SampleToMs(reader.ReadUInt16()) : 200;
        }

        /// <summary>
        /// Integer scaling by 512/5000, so 500 ms gives 51.
        /// </summary>
        private ushort MsToSample(int ms)
        {
            return (ushort)((ms * 512) / 5000);
        }

        /// <summary>
        /// Converts back and rounds to the nearest 10. For example, 51 gives 498, whose last digit
        /// 8 rounds up to 500.
        /// </summary>
        private int SampleToMs(ushort sample)
        {
            var us = ((sample * 5000) / (512));
            var ustail = us % 10;
            if (ustail >= 5)
                us += (10 - ustail);
            else 
                us -= ustail;

            return us;
        }
    }
}
