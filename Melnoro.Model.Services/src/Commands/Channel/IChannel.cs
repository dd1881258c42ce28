using System;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;

namespace Melnoro.Model.Services.Commands.Channel
{
    /// <summary>
    /// Канал обмена с контроллером: каждая операция начинается методом Begin* и сообщает о
    /// своём ходе и завершении через обработчик StateChanged возвращённой операции.
    /// </summary>
    public interface IChannel
    {
        IOperation BeginSendFile(string fileName, byte[] data, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType);

        IOperation BeginRecieveFile(string fileName, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType);

        IOperation BeginRemoveFile(string fileName, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType);

        IOperation BeginExecuteCmd(string commandLine, bool getOutput, bool failIsFine, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType);

        IOperation BeginExecuteCmdWithExTimeout(string commandLine, bool getOutput, bool failIsFine, long exTimeoutMs, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType);

        IOperation BeginWriteParameter(uint parameterAddress, object value, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType);

        IOperation BeginReadParameter(uint parameterAddress, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType);

        IOperation BeginReadParameter(string parameterPath, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType);

        IOperation BeginSendTuCommand(uint addressTU, int state, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType);

        void Cancel(IOperation operation);

        void Close();

        Controller Controller { get; }
    }
}
