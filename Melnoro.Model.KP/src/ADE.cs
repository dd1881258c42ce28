namespace Melnoro.Model.KP
{
    /// <summary>
    /// Коды типа модуля ADE, как их дает CapabilitiesController.TypeModuleADE() (0 - модуля нет).
    /// </summary>
    public static class ADE
    {
        public const int UNDEFINED = 0;
    }
}
