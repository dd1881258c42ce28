namespace Melnoro.IKPBasis.Journals.Pke
{
    /// <summary>
    /// Задачи, которые при первом запуске на выполнение (после старта ПО) могут выдать сообщение о совместимости с данными ПКЭ на плате питания
    /// </summary>
    public enum PKE_Tasks_Compatibility
    {
        /// <summary>
        /// Implicit values 0..7 in declaration order; appending keeps existing task numbers stable.
        /// </summary>
        Frequency = 0,
        DiffV,
        UniSin,
        UnSymmetry,
        ShortFlicker,
        LongFlicker,
        V_Rms,
        Protocol,
        PKE_Type_Compatibility_FU = 8,
        PKE_Type_Compatibility_KU = 9,
        PKE_Type_Compatibility_KU2 = 10,
        PKE_Type_Compatibility_UrmsV1 = 11,
        PKE_Type_Compatibility_dU = 12,
    }
}
