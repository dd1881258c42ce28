using System;
using Melnoro.IKPBasis;
using ICommand = Melnoro.IKPBasis.ICommand;

namespace Melnoro.Model.Services.Commands.Channel
{
    /// <summary>
    /// Операция канала обмена, как её видит исполнитель команды.
    /// </summary>
    public interface IOperation
    {
        ICommand.OperationState State { get; }

        string StateMessage { get; }

        double Progress { get; }

        object ResultData { get; }

        event EventHandler<OperationStateChangedArgs> StateChanged;
    }

    /// <summary>
    /// Установка состояния операции самим каналом.
    /// </summary>
    public interface IOperationInternals
    {
        ICommand.OperationState State { get; set; }

        string StateMessage { get; set; }

        double Progress { get; set; }

        object ResultData { get; set; }
    }
}
