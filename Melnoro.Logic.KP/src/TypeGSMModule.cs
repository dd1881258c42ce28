namespace Melnoro.Logic.KP
{
    /// <summary>
    /// Коды типа модуля GSM, как их дает CapabilitiesController.TypeModuleGSM()
    /// </summary>
    public static class TypeGSMModule
    {
        /// <summary>
        /// Модуля нет
        /// </summary>
        public const int NoModule = 0;
    }
}
