using System;

namespace Melnoro.Channel.Direct.IEC
{
    /// <summary>
    /// Состояние операции с устройством: идентификатор операции, состояние, доля выполненного (0..1) и результат.
    /// </summary>
    public class OperationStateChangedArgs : EventArgs
    {
        public OperationStateChangedArgs(int operationId, OperationState state)
            : this(operationId, state, 0)
        {
        }

        public OperationStateChangedArgs(int operationId, OperationState state, double progress)
        {
            OperationId = operationId;
            State = state;
            Progress = progress;
        }

        /// <summary>
        /// Идентификатор операции, заданный при асинхронном вызове
        /// </summary>
        public int OperationId { get; private set; }

        public OperationState State { get; set; }

        public double Progress { get; set; }

        /// <summary>
        /// Результат операции: порт подключения, содержимое файла, код результата, значение параметра
        /// </summary>
        public object ResultData { get; set; }
    }
}
