using System;

namespace Melnoro.IKPBasis.Centers
{
    /// <summary>
    /// Дополнение функционала комплекса RS_Parity (по-умолчанию определен string)
    /// </summary>
    public static class RS_ParityExtensions
    {
        /// <summary>
        /// Четность - нет
        /// </summary>
        private const string ParityNone = "N";
        /// <summary>
        /// Четность - четная
        /// </summary>
        private const string ParityEven = "E";
        /// <summary>
        /// Четность - нечетная
        /// </summary>
        private const string ParityOdd = "O";

        /// <summary>
        /// Получить перечисление четности по параметру
        /// </summary>
        /// <param name="parity">четность</param>
        /// <returns>перечисление RS_Parity</returns>
        public static RS_Parity ToRSParity(object parity)
        {
            var numParity = 0;
            return  Int32.TryParse(parity.ToString(), out numParity)
                        ? (RS_Parity) numParity
                        : ToRSParity(parity.ToString());
        }

        /// <summary>
        /// Получит строковое значение четности
        /// </summary>
        /// <param name="parity">четность</param>
        /// <returns>строковое значение четности</returns>
        public static string ToStringParity(this RS_Parity parity)
        {
            switch (parity)
            {
                case RS_Parity.Even:
                    return ParityEven;
                case RS_Parity.Odd:
                    return ParityOdd;
                default:
                    return ParityNone;
            }
        }

        /// <summary>
        /// Конвертация строкового представления четности в перечисление RS_Parity
        /// </summary>
        /// <param name="parity">строковое значение четности</param>
        /// <returns>перечисление RS_Parity</returns>
        public static RS_Parity ToRSParity(this string parity)
        {
            switch (parity)
            {
                case ParityEven:
                    return RS_Parity.Even;
                case ParityOdd:
                    return RS_Parity.Odd;
                default:
                    return RS_Parity.None;
            }
        }
    }
}
