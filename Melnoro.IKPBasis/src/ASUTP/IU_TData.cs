/*
 * Three data-type enums: a general one plus analog and discrete ones numbered differently from it,
 * so conversion goes by name through TypeDataConvertion.GetType, not by cast. In each, Invalid is
 * -1 and Max is the exclusive upper bound of the IsValid checks, so members numbered above Max
 * exist but count as invalid.
 */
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

        /// <summary>
        /// Implicit numbering runs Float 0 to i136 16, so Max 17 follows the last implicit member;
        /// a new implicit member before Max would also get 17.
        /// </summary>
        Max = 17,
        DTS = 18,
        DirectCMD_DTS = 19,
        IU_TDATA_F16FLOAT = 20,
        IU_TDATA_F16INT = 21,
        IU_TDATA_F16LIST = 22,
        IU_TData_A = 23,
        IU_TData_F = 24,
        IU_TData_I = 25,
        IU_TData_MA = 26,
        IU_TData_V = 27,
        IU_TData_none = 28,
        QueueCMD_DTS = 29,
        SetPoint = 30,
        TC_Invalid = 31,
        TI_Float = 32,
        TI_Normalized = 33,
        TI_Scaled = 34,
        TS_and_QF = 35,
        TS_and_UutUitQF = 36,
        TS_cp24_and_QF = 37,
        TS_cp56_and_QF = 38,
        Unknown = 39,
        WithWaitingTime_TC = 40,
        WithoutCode4_TC = 41,
        integervalue = 42,
        with_QF = 43,
        without_Flags = 44,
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
        IU_ANALOG_TDATA_F16NUM = 11,
    }


    /// <summary>
    /// Тип данных параметра
    /// </summary>
    public enum IU_Discrete_TData
    {
        Invalid = -1,

        Bool,

        /// <summary>
        /// Bool2b is 11 here as in IU_TData, but Bool is 0 here and 10 there.
        /// </summary>
        Bool2b = 11,

        Max = 12,
        IU_DISCRETE_TDATA_TS = 13,
        IU_DISCRETE_TDATA_TSCONTROL = 14,
    }
}
