namespace OPCBase
{
    /// <summary>
    /// UserID codes for input signals. The values are unsorted and sparse, up to 860. A duplicate
    /// value would compile without error, so check existing numbers before adding one.
    /// </summary>
    public static class InputUserId
    {
        public const int TI = 1;
        public const int TII = 17;
        public const int TIT = 3;
        public const int TIT2 = 15;         // Входной сигнал КП (без канала прошивки)
        public const int TS = 16;
        public const int TS3 = 18;      // Входной сигнал КП состояния (не внутренний) без канала прошивки
        public const int TU = 4;
        public const int BuiltInMP02TS = 68;
        // T1NK
        public const int TIT_KT51 = 53;
        // T1HK
        public const int TS_TII_KT51 = 52;
        // T1H
        public const int TU_KT51_MP01 = 58;
        // T1H - 2 сигнала. Оба являются одновременно изменяемыми и телеуправляемыми
        public const int TS_TII_in_TU_KT51 = 59;
        // T1H USO
        public const int TS_TII_in_USO_KT51 = 55;
        // T1H - 1 сигнал. Является одновременно изменяемым и телеуправляемым
        public const int TU_in_USO_KT51 = 57;
        // T1NK USO
        public const int TIT_in_USO_KT51 = 56;
        public const int DTS_in_USO_TS_KT51 = 859;
        public const int DTS = 860;
    }
}
