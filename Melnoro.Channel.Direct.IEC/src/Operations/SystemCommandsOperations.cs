using OPCBase;
using Melnoro.Channel.Direct.IEC.Consts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Melnoro.Channel.Direct.IEC.Operations
{
    internal class SystemCommandsOperations : OperationsBase
    {
        
        public SystemCommandsOperations(BaseValneviaDrvChannel channel, int operationId, IObject device, Action<OperationStateChangedArgs> callback) : 
            base (channel, operationId, device, callback)
        {
            
        }

        public override void Cancel()
        {

        }

        /// <summary>
        /// Sends the command text through file 250, then polls file 251 about once a second until
        /// it holds more than one byte or the time budget runs out. Time spent on each step is
        /// taken off the budget. For example, 10000 ms with 1200 ms spent sending leaves 8800 ms
        /// for polling.
        /// </summary>
        public string ExecuteSystemCommand(string command, int waitResultTimeout)
        {
            long longWaitResultTimeout = waitResultTimeout;
            string sc = command;
            byte[] systemCommand = Encoding.ASCII.GetBytes(sc);
            // Расчет времени выполнения команды
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // A one-off FileOperations object with no callback is used, so only the blocking
            // return value matters.
            bool res = new FileOperations(_channel, _operationId, _device, (int)FileNumbers.SystemCommandFileNumber, null)
                .SendFile(systemCommand, null, (int)longWaitResultTimeout);

            if (!res)
            {
                sw.Stop();
                throw new IOException("Ошибка при передаче команды на устройство");
            }
                
            longWaitResultTimeout -= sw.ElapsedMilliseconds;

            byte[] fileContent = null;
            // A result of one byte or less is treated as not ready yet, and polling goes on.
            while ((fileContent == null || fileContent.Length <= 1) && longWaitResultTimeout > 0)
            {
                sw.Restart();
                System.Threading.Thread.Sleep(1000);

                fileContent = new FileOperations(_channel, _operationId, _device, (int)FileNumbers.SystemCommandResultFileNumber, null)
                    .ReceiveFile(null, (int)longWaitResultTimeout);

                longWaitResultTimeout -= sw.ElapsedMilliseconds;
            }
            sw.Stop();

            // Анализ результата
            if (longWaitResultTimeout < 0)
            {
                throw new TimeoutException("Время ожидания результата истекло");
            }

            if (fileContent == null || fileContent.Length <= 1)
            {
                throw new IOException("Ошибка при получении результата команды");
            }

            // The result is ASCII text. Any literal backslash-n sequences in the text are replaced
            // by the backslash-r-backslash-n sequence.
            return Encoding.ASCII.GetString(fileContent).Replace(@"\n", @"\r\n");
        }

        /// <summary>
        /// Sends the command only. The result is whether the device accepted the command file, not
        /// the output of the command.
        /// </summary>
        public bool ExecuteSystemCommandSilent(string command, int waitResultTimeout)
        {
            string sc = command;
            byte[] systemCommand = Encoding.ASCII.GetBytes(sc);
            bool res = new FileOperations(_channel, _operationId, _device, (int)FileNumbers.SystemCommandFileNumber, null)
                    .SendFile(systemCommand, null, waitResultTimeout);

            return res;

        }

    }
}
