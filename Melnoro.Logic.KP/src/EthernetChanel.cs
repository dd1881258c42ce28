namespace Melnoro.Logic.KP
{
    /// <summary>
    /// Выбор канала Ethernet контроллера при чтении по МЭК-104
    /// </summary>
    public static class EthernetChanel
    {
        /// <summary>
        /// Канал не выбран: чтение идёт по текущему соединению
        /// </summary>
        public const int UNDEFINED = -1;
    }
}
