namespace Melnoro.IKPBasis.Channels
{
    /// <summary>
    /// Типы каналов передачи данных
    /// </summary>
    public enum CH_Types
    {
        //Неопределен
        Unknown = 0,
        //Направленный
        Direct  = 1,
        //ОРС соединение (утаревший)
        OPC3    = 2,
        //OPC5
        OPC5    = 3,
    }
}
