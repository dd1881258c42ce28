using System;

namespace Melnoro.CfgFiles.DiagCsv
{
    public enum DiagCode
    {
        /// <summary>
        /// Codes are grouped by high nibble: 0x0 for file checks, 0x1 for program state, 0x2 to 0x3
        /// for I/O and role events.
        /// </summary>
        None = 0,
        MD5Diff = 0x1,
        Restored = 0x2,
        NoRestored = 0x3,
        NotExist = 0x4,
        FailInfo = 0x5,

        /// <summary>
        /// ПО не запускалось
        /// </summary>
        NoStartedPO = 0x10,
        /// <summary>
        /// ПО зависло
        /// </summary>
        LockupsPO = 0x11,
        /// <summary>
        /// ПО работает
        /// </summary>
        OkPO = 0x12,
        /// <summary>
        /// Неправильный PID
        /// </summary>
        PidChangedPO = 0x13,
        /// <summary>
        /// Обнаружен зомби
        /// </summary>
        ZombiePO = 0x14,

        /// <summary>
        /// Ошибка данных ввода-вывода
        /// </summary>
        ErrIO = 0x20,
        SwitchToMainRole = 0x21,
        SwitchToReserveRole = 0x22,
        ConnectedLAN = 0x23,
        LostLAN = 0x24,
        ConnectedRS232 = 0x25,
        LostRS232 = 0x26,
        SyncedSoftware = 0x27,
        DifferenceSoftware = 0x28,
        DetectedNewMP = 0x29,
        ActivatedNewMP = 0x2A,
        Work = 0x2B,
        Failure = 0x2C,
        Service = 0x2D,
        PUCmdMainRole = 0x2E,
        PUCmdReserveRole = 0x2F,
        PUCmdToWork = 0x30,
        PUCmdToService = 0x31,
        EqualsNumberMP = 0x32,
        ReplaceMP = 0x33,

        /// <summary>
        /// Остановка hotserver
        /// </summary>
        EndHotserver = 0x3B
    }
}
