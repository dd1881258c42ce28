using lib60870.CS101;
using lib60870.Exceptions;
using ErrorCode60870 = lib60870.ErrorCode;

namespace Melnoro.IecLibrary
{
    /// <summary>
    /// Расширения для ErrorCode
    /// </summary>
    public static class ErrorCodeExtensions
    {
        /// <summary>
        /// Сообщение ошибки протокола
        /// </summary>
        private const string ProtocolMessage = "Ошибка на уровне протокола";

        /// <summary>
        /// Сообщение соединения
        /// </summary>
        private const string ConnectionMessage = "Ошибка соединения";

        /// <summary>
        /// Сообщение соединения, разорванный входящей стороной
        /// </summary>
        private const string ConnectionTerminatedByServerMessage = "Соединение разорвано по инициативе сервера";


        /// <summary>
        /// Сообщение тайм-аута T0
        /// </summary>
        private const string TimeoutT0Message = "Соединение не удалось установить. Истек Тайм-аут Т0";

        /// <summary>
        /// Сообщение тайм-аута T1
        /// </summary>
        private const string TimeoutT1Message = "Соединение разорвано по истечении Тайм-аута Т1";

        /// <summary>
        /// Сообщение тайм-аута T2
        /// </summary>
        private const string TimeoutT2Message = "Соединение разорвано по истечении Тайм-аута Т2";

        /// <summary>
        /// Сообщение тайм-аута T3
        /// </summary>
        private const string TimeoutT3Message = "Соединение разорвано по истечении Тайм-аута Т3";

        /// <summary>
        /// Сообщение тайм-аута простоя
        /// </summary>
        private const string TimeoutIdleMessage = "Соединение разорвано по истечении Тайм-аута простоя";

        /// <summary>
        /// Преобразовать к <see cref="ErrorCode"/>
        /// </summary>
        /// <param name="code">Код ошибки библиотеки</param>
        /// <returns>Код ошибки <see cref="ErrorCode"/></returns>
        public static ErrorCode ToErrorCode(this ErrorCode60870 code)
        {
            // Values with no matching ErrorCode member come back as None, so a lib60870 code that
            // this enum lacks produces no message instead of an undefined enum value. Matching is
            // by numeric value, so both enums must keep the same numbers for the same meaning.
            return !System.Enum.IsDefined(typeof(ErrorCode), (int)code) ? ErrorCode.None : (ErrorCode)code;
        }

        /// <summary>
        /// Преобразовать к сообщению
        /// </summary>
        /// <param name="code">Код ошибки</param>
        /// <returns>Сообщение</returns>
        public static string ToMessage(this ErrorCode code)
        {
            // Every code without a message of its own, None included, maps to an empty string,
            // which callers can test instead of null.
            switch (code)
            {
                case ErrorCode.TimeoutT0:
                    return TimeoutT0Message;
                case ErrorCode.TimeoutT1:
                    return TimeoutT1Message;
                case ErrorCode.TimeoutT2:
                    return TimeoutT2Message;
                case ErrorCode.TimeoutT3:
                    return TimeoutT3Message;
                case ErrorCode.IdleTimeout:
                    return TimeoutIdleMessage;
                case ErrorCode.Protocol:
                    return ProtocolMessage;
                case ErrorCode.Connection:
                    return ConnectionMessage;
                case ErrorCode.ConnectionTerminatedByServer:
                    return ConnectionTerminatedByServerMessage;
                case ErrorCode.None:
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Получить сообщение об ошибке
        /// </summary>
        /// <param name="iec">Клиент или сервер МЭК</param>
        /// <returns>Сообщение</returns>
        public static string ErrorMessage(this IIec10X iec)
        {
            // A null client or server yields an empty string, the same as "no error", so callers
            // cannot tell the two cases apart.
            return iec == null ? string.Empty : iec.ErrorCode().ToMessage();
        }
    }
}
