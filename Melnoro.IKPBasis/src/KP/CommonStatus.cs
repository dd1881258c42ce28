/*
 * Turns the controller status and time-synchronisation enums into Russian text comments for
 * display. Each Description switch returns the constant for a named member, and any other value,
 * such as an integer cast to the enum, gives an empty string rather than throwing.
 */
namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// Extension methods for the controller-status enum; the constants above hold the display
    /// texts.
    /// </summary>
    public static class KP_CommonStatus_ControllerStatus_Extensions
    {
        // тексты комментариев состояния контроллера
        private const string Initialization = "Инициализация";
        private const string AtWork         = "В работе";
        private const string CriticalFault  = "Критическая неисправность";
        private const string Service        = "Обслуживание";
        private const string Undefined      = "Неизвестно";
        
        /// <summary>
        /// Преобразование состояния в описание (текстовый комментарий)
        /// </summary>
        public static string Description(this KP_CommonStatus_ControllerStatus type)
        {
            // Each named status maps to exactly one constant text.
            switch (type)
            {
                case KP_CommonStatus_ControllerStatus.Initialization: return Initialization;
                case KP_CommonStatus_ControllerStatus.AtWork: return AtWork;
                case KP_CommonStatus_ControllerStatus.CriticalFault: return CriticalFault;
                case KP_CommonStatus_ControllerStatus.Service: return Service;
                case KP_CommonStatus_ControllerStatus.Undefined: return Undefined;
                // An unlisted value gives an empty string, so callers cannot tell it apart from a
                // missing description.
                default: return string.Empty;
            }
        }
    }
    
    /// <summary>
    /// Same pattern as the status extension, for the time-synchronisation source.
    /// </summary>
    public static class KP_CommonStatus_TimeSynchronization_Extensions
    {
        // тексты комментариев синхронизации времени
        private const string Absent       = "Отсутствует синхронизация";
        private const string FromClockRadio = "Синхронизация от РЧ";
        private const string FromKP = "Синхронизация от контроллера";
        private const string FromServer = "Синхронизация от ПУ";
        private const string FromNTP      = "Синхронизация от внешнего источника (NTP)";
        

        /// <summary>
        /// Преобразование состояния в описание (текстовый комментарий)
        /// </summary>
        public static string Description(this KP_CommonStatus_TimeSynchronization type)
        {
            // Each synchronisation source maps to one text, including Absent for no
            // synchronisation.
            switch (type)
            {
                case KP_CommonStatus_TimeSynchronization.FromClockRadio: return FromClockRadio;
                case KP_CommonStatus_TimeSynchronization.FromKP: return FromKP;
                case KP_CommonStatus_TimeSynchronization.FromServer: return FromServer;
                case KP_CommonStatus_TimeSynchronization.FromNTP:     return FromNTP;
                case KP_CommonStatus_TimeSynchronization.Absent:       return Absent;
                // An unlisted value gives an empty string.
                default: return string.Empty;
            }
        }
    }
}
