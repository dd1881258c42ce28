using lib60870.CS101;

using Melnoro.Common;

namespace Melnoro.Model.Services.IEC60870
{
    /// <summary>
    /// File numbers used for IEC 60870 file transfer; gaps are intentional groupings (50s settings,
    /// 100s oscillograms, 150s journals, 200 update, 250s command/result), so keep values
    /// unchanged.
    /// </summary>
    public enum FileNums
    {
        IEC_Sets = 50,
        IU_Sets = 55,
        CFG61850_Sets = 56,
        ASUTP_Sets = 57,
        Modbus_Sets = 58,
        DIO_Sets = 59,
        List_Osc = 100,
        Selected_Osc = 101,
        Selected_Envelop = 102,
        JRNL_Corr_Time = 150,
        JRNL_Events = 151,
        Update_Software = 200,
        /// <summary>
        /// Command and Result form a request/response pair of files.
        /// </summary>
        Command = 250,
        Result = 251
    }

    /// <summary>
    /// Возможные состояния.
    /// </summary>
    public enum HotReserveState
    {
        /// <summary>
        /// Состояние горячего резерва до запроса состояния.
        /// </summary>
        Unknown,
        /// <summary>
        /// Горячее резервирование отключено.
        /// </summary>
        Disabled,
        /// <summary>
        /// Горячее резервирование включено.
        /// </summary>
        Enabled,
        /// <summary>
        /// Не удалось получить состояние горячего резерва, т.е. отсутствует связь.
        /// </summary>
        NotAvailable
    }
}
