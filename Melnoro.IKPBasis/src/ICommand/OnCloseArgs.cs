using System;

namespace Melnoro.IKPBasis.ICommand
{
    /// <summary>
    /// аргументы события завершения взаимодействия с устройством по бинарному коммуникационному порту на клиенте
    /// </summary>
    public class OnCloseArgs: EventArgs
    {
        /// <summary>
        /// Handle of the communication port that was closed, so the receiver knows which port
        /// ended.
        /// </summary>
        public int handle { get; private set; }

        /// <summary>
        /// конструктор аргументов события
        /// </summary>
        /// <param name="h">хэндл бинарного коммуникационного порта</param>
        public OnCloseArgs(int h)
        {
            // Only the constructor sets the value, so the args cannot change after the event is
            // raised.
            handle = h;
        }
    }
}
