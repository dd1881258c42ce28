namespace Melnoro.IKPBasis.KP
{
    /// <summary> Протоколы </summary>    
    public enum KP_AddresingTable
    {
        /// <summary> Начало диапазона </summary>        
        StartDefault = 0,
        /// <summary> КПР без УСПД </summary>        
        KPR = 0,
        /// <summary> УСПД </summary>        
        USPD = 1,
        /// <summary> Пирамида </summary>        
        Pyramid = 2,
        /// <summary> Энергосфера </summary>        
        Energosphere = 3,
        /// <summary> Конец диапазона </summary>        
        LastDefault = 3,

        /// <summary>Конец диапазона</summary>
        EndDefault = 99,
        /// <summary> Начало пользовательской таблицы </summary>        
        StartUser = 100,
        /// <summary>Конец диапазона</summary>
        EndUser = 254,
        AdditionalDSA = 255,
        Common = 256,
        Iec870 = 257,
        KPDefaultAddresing = 258,
        UspdIec104 = 263,
    }
}
