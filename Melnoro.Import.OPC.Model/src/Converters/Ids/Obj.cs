using Grid;

namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Определения объектов конфигурации, которые ищет конвертер шаблонов.
    /// </summary>
    internal static class Obj
    {
        /// <summary>Резерв: объект, который ссылается на зарезервированное устройство.</summary>
        public const int Rezerv = (int)ObjectConsts.MelnoroHotReserve;
        /// <summary>Группа ДТС.</summary>
        public const int GroupDTS = (int)ObjectConsts.MelnoroDTSModule;
    }
}
