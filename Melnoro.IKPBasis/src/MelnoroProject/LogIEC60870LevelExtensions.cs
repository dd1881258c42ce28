namespace Melnoro.IKPBasis.MelnoroProject
{
    /// <summary>
    /// Расширение для элементов перечисляемого типа 
    /// "<see cref="LogIEC60870Level"/>",
    /// предназначено для того-чтобы иметь возможность заключить в Resources текст 
    /// и разместить в соответствующем файле ресурса
    /// </summary>
    public static class LogIEC60870LevelExtensions
    {
        /// <summary>
        /// Отключить с заводским именем
        /// </summary>
        private const string LogLevelOff = "Отключить";
        
        /// <summary>
        /// Минимальная с заводским именем
        /// </summary>
        private const string LogLevelMinimum = "Минимальная";
        
        /// <summary>
        /// Сообщения с заводским именем
        /// </summary>
        private const string LogLevelMessages = "Сообщения";
        
        /// <summary>
        /// Полная с заводским именем
        /// </summary>
        private const string LogLevelFull = "Полная";

        /// <summary>
        /// Расширение метода для перечисляемого типа  <see cref="LogIEC60870Level"/>
        /// Получает уровень отладочной информации при работе по МЭК-60870-5-104
        /// </summary>
        /// <param name="value">Уровень логирования</param>
        /// <returns>Уровень логирования</returns>
        public static LogIEC60870Level ToEnumValue(int value)
        {
            // The cast accepts any int; the switch then sends values outside the four levels to
            // Off.
            var level = (LogIEC60870Level) value;
            switch (level)
            {
                case LogIEC60870Level.Off:
                case LogIEC60870Level.Minimum:
                case LogIEC60870Level.Messages:
                case LogIEC60870Level.Full:
                    return level;
                default:
                    return LogIEC60870Level.Off;
            }
        }

        /// <summary>
        /// Расширение метода для перечисляемого типа <see cref="LogIEC60870Level"/>
        /// Получает пользовательское имя конкретного уровня.
        /// </summary>
        /// <param name="level">Уровень</param>
        /// <returns>Название уровня</returns>
        public static string Name(this LogIEC60870Level level)
        {
            switch (level)
            {
                case LogIEC60870Level.Minimum:
                    return LogIEC60870LevelExtensions.LogLevelMinimum;
                case LogIEC60870Level.Messages:
                    return LogIEC60870LevelExtensions.LogLevelMessages;
                case LogIEC60870Level.Full:
                    return LogIEC60870LevelExtensions.LogLevelFull;
                // Off and any undefined value share the Off title.
                case LogIEC60870Level.Off:
                default:
                    return LogLevelOff;
            }
        }
    }
}
