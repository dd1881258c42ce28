namespace Melnoro.CfgFiles.Common.Wrappers.Uf
{
    /// <summary>
    /// Типы исполнения пакетного устройства конфигурации модулей и сублоков УСО.
    /// </summary>
    public enum TypeUf
    {
        /// <summary>
        /// Тип не определён
        /// </summary>
        Invalid = 0,
        /// <summary>
        /// Конфигурация сублока ТС2
        /// </summary>
        SB_TS = 0x10,
        /// <summary>
        /// Конфигурация сублока ТИ
        /// </summary>
        SB_TI = 0x20,
        /// <summary>
        /// Конфигурация субола ТУ
        /// </summary>
        SB_TU = 0x40,
        /// <summary>
        /// Конфигурация сублока ТИТ
        /// </summary>
        SB_TIT = 0x50,
        /// <summary>
        /// Конфигурация сублока ТС3
        /// </summary>
        SB_TS3 = 0x70,
        /// <summary>
        /// Конфигурация сублока ТИ4
        /// </summary>
        SB_TII2 = 0x80,
        /// <summary>
        /// Конфигурация модуля типа 04
        /// </summary>
        TM_MP04 = 0x90,
        /// <summary>
        /// 21012
        /// </summary>
        ASUTP = 0x91,
        /// <summary>
        /// 21012-01
        /// </summary>
        ACCOUNT = 0x92,
        /// <summary>
        /// Теплоконтроллер
        /// </summary>
        TELPO = 0x93,
        /// <summary>
        /// 23228-02
        /// </summary>
        TM_CP2 = 0x98
    }
}
