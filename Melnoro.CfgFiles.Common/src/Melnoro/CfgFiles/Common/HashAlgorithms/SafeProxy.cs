using System;
using System.Linq;

namespace Melnoro.CfgFiles.Common.HashAlgorithms
{
    /// <summary>
    /// Класс, использующийся при подсчете CRC32 с различной маской
    /// </summary>
    class SafeProxy
    {
        private const UInt32 Poly = 0xedb88320;

        private readonly UInt32[] _table = new UInt32[256];

        /// <summary>
        /// Конструктор базового типа
        /// </summary>
        internal SafeProxy()
        {
            Init(Poly);
        }

        /// <summary>
        /// Инициализация полей класса
        /// </summary>
        /// <param name="poly">Мзначение полинома</param>
        protected void Init(UInt32 poly)
        {
            var table = _table;
            for (UInt32 i = 0; i < 256; i++)
            {
                var res = i;
                for (var j = 0; j < 8; j++)
                {
                    res = ((res & 1) == 1) ? poly ^ (res >> 1) : (res >> 1);
                }
                table[i] = res;
            }
        }

        /// <summary>
        /// Обсчет контрольной суммы
        /// </summary>
        /// <param name="crc">Начальное или промежуточное значение контрольной суммы</param>
        /// <param name="input">Массив данных для расчета</param>
        /// <param name="offset">Начальная позиция в массиве данных</param>
        /// <param name="length">Количество байт для расчета</param>
        /// <returns>Значение контрольной суммы</returns>
        public UInt32 Append(UInt32 crc, byte[] input, Int32 offset, Int32 length)
        {
            var crcLocal = uint.MaxValue ^ crc;
            var table = _table;
            var inputCount = input.Count();

            while (--length >= 0 && offset < inputCount)
            {
                crcLocal = table[(byte)(crcLocal ^ input[offset++]) & 0xFF] ^ (crcLocal >> 8);
            }

            return crcLocal ^ uint.MaxValue;
        }
    }

    /// <summary>
    /// Класс, инициализирующий таблицу CRC32 Castagnoli
    /// </summary>
    class SafeProxyC : SafeProxy
    {
        private const UInt32 Poly = 0x82f63b78;

        /// <summary>
        /// Конструктор
        /// </summary>
        internal SafeProxyC()
        {
            Init(Poly);
        }
    }

    /// <summary>
    /// Класс, инициализирующий таблицу CRC32 IEEE
    /// </summary>
    class SafeProxyIEEE : SafeProxy
    {
        private const UInt32 Poly = 0xedb88320;

        /// <summary>
        /// Конструктор
        /// </summary>
        internal SafeProxyIEEE()
        {
            Init(Poly);
        }
    }
}
