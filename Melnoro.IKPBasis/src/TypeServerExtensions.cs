namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Расширение для элементов перечисляемого типа
    /// "<see cref="TypeServer"/>",
    /// предназначено для того-чтобы иметь возможность заключить в Resources текст и разместить в соответствующем файле ресурса
    /// </summary>
    public static class TypeServerExtensions
    {
        /// <summary>
        /// Название Сервера ОМЬ (Опрос счетчиков)
        /// </summary>
        private const string ServerOMName = "Сервер ОМЬ";

        /// <summary>
        /// РДУ
        /// </summary>
        private const string RDUName = "РДУ";

        /// <summary>
        /// Самотлор
        /// </summary>
        private const string ZalmerenName = "Самотлор";

        /// <summary>
        /// Прософт
        /// </summary>
        private const string BelvevikName = "Прософт";

        /// <summary>
        /// Расширение метода для перечисляемого типа <see cref="TypeServer"/> Получает пользовательское имя конкретного сервера.
        /// </summary>
        /// <param name="type">Сервер</param>
        /// <returns>Название сервера</returns>
        public static string Name(this TypeServer type)
        {
            // Servers without a fixed title fall back to the enum member name below.
            switch (type)
            {
                case TypeServer.ServerOM:
                    return TypeServerExtensions.ServerOMName;
                case TypeServer.RDU:
                    return TypeServerExtensions.RDUName;
                case TypeServer.Zalmeren:
                    return TypeServerExtensions.ZalmerenName;
                case TypeServer.Belvevik:
                    return TypeServerExtensions.BelvevikName;
            }
            return type.ToString();
        }
    }
}
