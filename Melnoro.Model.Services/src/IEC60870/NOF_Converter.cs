namespace Melnoro.Model.Services.IEC60870
{
    /// <summary>
    /// Номер файла (NOF) по имени файла устройства из карты filesrv.ini; 0 - у файла нет номера.
    /// </summary>
    public static class NOF_Converter
    {
        public static int ToNOF(string fileName)
        {
            return FileSrv.HaveNumber(fileName) ? FileSrv.FileNumber(fileName) : 0;
        }
    }
}
