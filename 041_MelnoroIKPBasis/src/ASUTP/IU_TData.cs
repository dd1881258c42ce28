namespace Melnoro.IKPBasis.ASUTP
{
    /// <summary>
    /// Тип данных параметра (дополнение f3)
    /// </summary>
    public enum IU_TData
    {
        Invalid = -1,

        Float,

        Int32,

        UInt16,

        UInt32,

        Int16,

        Char,

        Time_t,

        Time_tm,

        UChar,

        Int64,

        Bool,

        Bool2b,

        Double,

        String,

        Bytes,

        Reserve1,

        i136,

        Max = 17,
    }

    /// <summary>
    /// Тип данных параметра
    /// </summary>
    public enum IU_Analog_TData
    {
        Invalid = -1,

        Float,

        Double,

        Int32,

        UInt32,

        Int16,

        UInt16,

        Char,

        UChar,

        Long,

        String,

        Max,
    }


    /// <summary>
    /// Тип данных параметра
    /// </summary>
    public enum IU_Discrete_TData
    {
        Invalid = -1,

        Bool,

        Bool2b = 11,

        Max = 12,
    }
}
