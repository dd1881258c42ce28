using System.IO;
using NLog;

namespace Melnoro.CfgFiles.Common.Wrappers.Arc
{
    /// <summary>
    /// Fixed 54-byte archive header read little-endian by BinaryReader: five uint fields, three
    /// MarkBuf uints, MaxNum and CurrentNum, 12 reserved bytes and a ushort, 4*10 + 12 + 2 = 54.
    /// </summary>
    public class HeadArc
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public const int Size = 54;                                            // Размер заголовка
        private const int ReservePathSize = 12;                                // Резерв для заголовка: каталог с файлом
        private const int ReserveMarkBufSize = 3;
        private const int DefaultArchSize = 80;                                // Если ArchSize = 0, то по умолчанию ArchSize = 0x50

        private uint StartBuf;                                                 // Начало буфера архива
        private uint Ver;                                                      // Версия описания данных в архиве
        public uint ArchSize { get; private set; }                             // Размер одной записи в архиве
        private uint Index;                                                    // Индекс следующей свободной записи архива
        private uint EndBuf;                                                   // Конец буфера архива
        private uint[] MarkBuf = new uint[ReserveMarkBufSize];                 // Адреса для переключения записи в разные части буфера
        private uint MaxNum;                                                   // Общее количество записей, в данный момент не используется
        public uint CurrentNum { get; private set; }                           // Количество записей в архиве
        private char[] Path = new char[ReservePathSize];                       // Резерв
        private ushort PointCRC;                                               // Поле для контрольной суммы или CRC

        internal bool FromStream(Stream stream, byte szRecord)
        {
            var success = false;

            // A stream shorter than Size is rejected before any read, so a truncated header never
            // throws from BinaryReader; the caller gets false and only the log line.
            if (stream.Length < Size)
            {
                _logger.Error("[ARC] szFile={0} szRecord={1}", stream.Length, szRecord);
            }
            else
            {
                // The reader is not disposed, because disposing a BinaryReader also closes the
                // caller's stream.
                var reader = new BinaryReader(stream);

                StartBuf = reader.ReadUInt32();
                Ver = reader.ReadUInt32();
                ArchSize = reader.ReadUInt32();
                Index = reader.ReadUInt32();
                EndBuf = reader.ReadUInt32();

                for (int i = 0; i < ReserveMarkBufSize; i++)
                {
                    MarkBuf[i] = reader.ReadUInt32();
                }

                MaxNum = reader.ReadUInt32();
                CurrentNum = reader.ReadUInt32();
                // The reserved path bytes are skipped, not copied into Path, but they must still
                // be consumed to keep PointCRC at offset 52.
                reader.ReadBytes(ReservePathSize);
                PointCRC = reader.ReadUInt16();

                // A zero record size is replaced by 80 so that later size-based arithmetic never
                // works with zero.
                if (ArchSize == 0)
                {
                    ArchSize = DefaultArchSize;
                }

                success = true;
            }

            return success;
        }
    }
}
