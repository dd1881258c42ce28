using Grid.Commands;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.Services.Commands
{
    /// <summary>
    /// Менеджер команд с заданием типа горячего резерва и времени ожидания выполнения команды
    /// </summary>
    public interface ICommandManagerTimeout : ICommandManager
    {
        void SetHotReserveType(KP_HotReserveType hotReserveType);

        bool PushCommandWithTimeout(IObjectCommand command, long timeoutMs);
    }
}
