namespace Melnoro.IKPBasis.ObjId
{
    /// <summary>
    /// Внутренние объекты задачи ИУ, задаваемые в ieccfg.ini одним числом (ключ секции Main).
    /// </summary>
    public enum ETask_Iu_OType
    {
        /// <summary> Адрес приема ТИ счетчика (Input_MeterTI) </summary>
        br_indParams_indssv = 1,
    }
}
