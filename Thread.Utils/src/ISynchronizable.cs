namespace Thread.Utils
{
    /// <summary>
    /// Объект, обеспечивающий многоприточный доступ к данным.
    /// </summary>
    public interface ISynchronizable
    {
        /// <summary>
        /// Начать блокирование для чтения.
        /// </summary>
        void BeginRead();

        /// <summary>
        /// Окончить блокирование для чтения.
        /// </summary>
        void EndRead();

        /// <summary>
        /// начать блокирование для обновляемого чтения.
        /// </summary>
        void BeginUpgradeableRead();

        /// <summary>
        /// окончить блокирование для обновляемого чтения.
        /// </summary>
        void EndUpgradeableRead();

        /// <summary>
        /// Начать блокирование для записи.
        /// </summary>
        void BeginWrite();

        /// <summary>
        /// Окончить блокирование для записи.
        /// </summary>
        void EndWrite();
    }


}
