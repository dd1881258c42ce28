namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// Источник конфигурирования
    /// </summary>
    public enum KP_ConfigurationSource : uint
    {
        /// <summary> Конфигурация Melnoro </summary>        
        Melnoro,

        /// <summary> Конфигурация PluginTM </summary>        
        PluginTM,
        ASTP_CSV = 2,
    }
}
