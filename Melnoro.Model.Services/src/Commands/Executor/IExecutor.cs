using System;
using Grid.Commands;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.Services.Commands.Executor
{
    /// <summary>
    /// Исполнитель команды
    /// </summary>
    public interface IExecutor
    {
        IObjectCommand Command { get; }

        event EventHandler<ExecutorCompletedArgs> Completed;

        void Run();

        void Cancel();

        void SetHotReserveType(KP_HotReserveType hotReserveType);
    }
}
