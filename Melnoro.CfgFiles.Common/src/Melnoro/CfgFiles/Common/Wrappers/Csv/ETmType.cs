namespace Melnoro.CfgFiles.Common.Wrappers.Csv
{
    /// <summary>
    /// Тип канала ТМ в CSV-уставках: номер семейства интерфейсов (код интерфейса = тип * 100 + номер порта,
    /// см. CsvSets.GetInterface).
    /// </summary>
    public enum ETmType
    {
        None = 0,
        Opc = 1,
        Ts = 2,
        WaiT = 4,
        Tit = 5
    }
}
