namespace Melnoro.Model.Services.Update
{
    public enum FirmwareType
    {
        /// <summary>
        /// -1 keeps Undefined apart from Old, which is the default value 0.
        /// </summary>
        Undefined = -1,

        /// <summary>
        /// Старый. Включает в себя ВСЮ ФС. KPR5.11 и ранее
        /// </summary>
        Old = 0,
        
        /// <summary>
        /// Новый. Только: ИУ, ПО и DDS. свои версии, config и конец
        /// </summary>
        New,
        
        /// <summary>
        /// Новый. Распакованный из "New" обновления
        /// </summary>
        PartsLinux
    }

    /// <summary>
    /// Kinds of preparatory step; ServiceModeEnable and ServiceModeDisable bracket a service
    /// session.
    /// </summary>
    public enum PrepareType
    {
        PrepareMelnoroService = 0,
        IdentificationKP,
        StatusPollKP,

        HotStandbyStatusKP,
        HotStandbySetMainRoleKP,
        HotStandbySetReserveRole,

        ServiceModeEnable , // режим обновления: запретить опрос и диагностику.
        ServiceModeDisable
    }


    /// <summary>
    /// TypeUpdate описывает тип включаемый в комаду длярежима обновления
    /// </summary>
    public enum TypeUpdate
    {
        /// <summary>
        /// CMD_UPGRADE_MAIN_CPU команда обновляющая ФС полностью 
        /// </summary>
        QNX_ZROOT = 0,
        /// <summary>
        /// CMD_UPGRADE_MAIN_CPU команда обновляющая ФС (кроме zroot)
        /// </summary>
        QNX_PARTS = 1,

        /// <summary>
        /// Numbers are explicit because they go into the update command.
        /// </summary>
        LINUX_IEC = 2,
        LINUX_IEC_PARTS = 3,
        /// <summary>
        ///  сравнивать с выгружаемыми 
        /// </summary>
        LINUX_IEC_PARTS_OPTION_CHECK = 4,
    }
    
    /// <summary>
    /// Undefined is -1 so that the default 0 means KPR_ARMV5.
    /// </summary>
    public enum UpdateDeviceType
    {
        /// <summary>
        /// Неопределено
        /// </summary>
        Undefined = -1,
        /// <summary>
        /// Обычный КП ПО для КПР (под процессором ARMv5).
        /// </summary>
        KPR_ARMV5 = 0,
        /// <summary>
        /// КП с GSM MODEM'ом (под процессором ARMv5).
        /// </summary>
        KPR_ARMV5_GSM = 1,
        /// <summary>
        /// Обычный КП ПО для КПР (под процессором ARMv7).
        /// </summary>
        KPR_ARMV7 = 2,
        /// <summary>
        /// Вычислитель 486 (МП)
        /// </summary>
        MP_I486 = 3,
    }
}
