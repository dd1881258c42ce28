using System.ComponentModel;

namespace Melnoro.IKPBasis.ObjId
{
    /// <summary> Типы данных контакта </summary>
    public enum EDType
    {
        /// <summary> Любой </summary>
        [Description("Любой тип")]
        Any = 31,

        /// <summary> Нет данных </summary>
        [Description("none")]
        None = 0,

        /// <summary> Двоичный, 1 бит </summary>
        [Description("bool")]
        Bool = 1,

        /// <summary> Двоичный, 2 бит </summary>
        [Description("2bits")]
        Bit2,

        /// <summary> Целое, 8 бит </summary>
        [Description("uint8")]
        Byte = 5,

        /// <summary> Целое, 16 бит </summary>
        [Description("uint16")]
        Byte2 = 7,

        /// <summary> Целое, 32 бита </summary>
        [Description("uint32")]
        Byte4 = 9,

        /// <summary> С плавающей точкой, одинарной точности </summary>
        [Description("float")]
        Float = 10,

        /// <summary> С плавающей точкой, двойной точности </summary>
        [Description("double")]
        Double = 11,

        /// <summary> Строка </summary>
        [Description("string")]
        String = 12,

        /// <summary>
        /// Members are declared out of numeric order, so numbers must be checked explicitly;
        /// implicit members take the previous value + 1, for example Bit2 is 2, SByte2 is 33 and
        /// QFloat is 23.
        /// </summary>
        [Description("id136")]
        Id136 = 28,

        /// <summary> Целое, 8 бит </summary>
        [Description("int8")]
        SByte = 32,

        /// <summary> Целое, 16 бит </summary>
        [Description("int16")]
        SByte2,

        
        /// <summary> Целое, 32 бит </summary>
        [Description("int32")]
        SByte4 = 35,

        /// <summary> Целое, 64 бит </summary>
        [Description("uint64")]
        Byte8 = 4,

        /// <summary> Дата время </summary>
        [Description("datetime")]
        Datetime = 15,

        /// <summary> 32 бита </summary>
        [Description("32bits")]
        Bit32Str = 27,

        /// <summary> Целое, 64 бита   STS_TYPE_INT64 pin_type_int64_t </summary>
        [Description("int64")]
        SByte8 = 34,

        /// <summary> Целое, 8 бита  Listed in numeric order </summary>
        [Description("8bit")]
        Bit8 = 3,

        /// <summary>  Целое, 12 бит</summary>
        [Description("uint12")]
        Bit12 = 6,

        /// <summary> Целое, 24 бит </summary>
        [Description("uint24")]
        Byte3 = 8,

        /// <summary> Массив одномерный</summary>
        [Description("array1")]
        Dim1 = 13,

        /// <summary> Двоичный с качеством, 2 бит</summary>
        [Description("2bit_qual")]
        QBit2 = 18,

        /// <summary> Целое с качеством, 8 бит</summary>
        [Description("uint8_qual")]
        QByte = 19,

        /// <summary> Целое с качеством, 16 бит</summary>
        [Description("uint16_qual")]
        QByte2 = 20,

        /// <summary> Целое с качеством, 32 бит</summary>
        [Description("uint32_qual")]
        QByte4 = 22,

        /// <summary> С плавающей точкой одинарной точности с качеством</summary>
        [Description("float_qual")]
        QFloat,

        /// <summary> С плавающей точкой двойной точности с качеством</summary>
        [Description("double_qual")]
        QDouble,

        /// <summary> Контакт команды телеуправления</summary>
        [Description("cmd_TU")]
        CmdBool = 26,

        /// <summary>
        /// Id139 is 29, so Id145 is 30; QDouble is 24 and sits just before 25.
        /// </summary>
        [Description("id139")]
        Id139 = 29,

        [Description("id145")]
        Id145,

        /// <summary>
        /// SQByte is 36 and SQByte2 is 37; SQByte3 is 38 and SQByte4 is 39.
        /// </summary>
        [Description("int8_qual")]
        SQByte = 36,

        [Description("int16_qual")]
        SQByte2,

        [Description("int32_qual")]
        SQByte4 = 39,

        /// <summary> Массив двумерный </summary>
        [Description("array2")]
        Dim2 = 14,

        /// <summary> Двоичный с качеством, 1 бит</summary>
        [Description("bool_qual")]
        QBool = 17,

        /// <summary> Целое с качеством, 24 бит </summary>
        [Description("uint24_qual")]
        QByte3 = 21,

        [Description("int24_qual")]
        SQByte3 = 38,

        /// <summary>
        /// EndEnum is 40, one past the largest type code 39, while Any is 31, inside the code
        /// range.
        /// </summary>
        EndEnum = 40,
    }
}
