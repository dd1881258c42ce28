namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// Таблица адресации МЭК по умолчанию, по которой вычисляются адреса объектов.
    /// KP101, KP104 и KP107 идут подряд: вызывающие перебирают их циклом.
    /// </summary>
    public enum DefaultProtoAddresing
    {
        Unknown = 0,
        Common,
        Uspd,
        Cp2,
        Kpr,
        Mp,
        KP101,
        KP104,
        KP107,
        WithoutDef,
        All,
        Standart,
        Iec870,
        IEC60870Std101,
        UspdIec104,
        Widen,
        Main,
        AdditionalDSA,
        CT_Based_30xxx,
        QueryRemite,
        VIC,
    }
}
