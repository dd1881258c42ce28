using System;

namespace Melnoro.Model.Models
{
    /// <summary>
    /// Функции программы, доступ к которым задаётся пользователю (набор флагов).
    /// </summary>
    [Flags]
    public enum FuncAccessUser : long
    {
        None = 0,
        User = 1L << 0,
        ResetPassword = 1L << 1,
        ReadController = 1L << 2,
        WriteController = 1L << 3,
        SetTimeRange = 1L << 4,
        Console = 1L << 5,
        UpdateSoftControllers = 1L << 6,
        OffController = 1L << 7,
        FactoryController = 1L << 8,
        ConfUsers = 1L << 9,
        ConfPassword = 1L << 10,
        ConfAudit = 1L << 11,
        Import = 1L << 12,
        ConfSpaceChange = 1L << 13,
        ConfTemplatesIU = 1L << 14,
        ConfFunction = 1L << 15,
        AddingDeletingObject = 1L << 16,
        Admin = 1L << 17,
        ChangeConstants = 1L << 19,
        ChangePassMeter = 1L << 20,
        ControllerPasswordReset = 1L << 21,
        DLMSChannelPasswordChange = 1L << 22,
        NetworkConfigRead = 1L << 27,
        NetworkConfigWrite = 1L << 28,
        Service = 1L << 29,
        Xml = 1L << 31,
        /// <summary>
        /// Все функции.
        /// </summary>
        Unlimited = -1L
    }
}
