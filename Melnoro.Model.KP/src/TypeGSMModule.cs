namespace Melnoro.Model.KP
{
    /// <summary>
    /// Коды типа модуля GSM, как их дает CapabilitiesController.TypeModuleGSM() (0 - модуля нет).
    /// </summary>
    public static class TypeGSMModule
    {
        public const int NoModule = 0;
    }
}
