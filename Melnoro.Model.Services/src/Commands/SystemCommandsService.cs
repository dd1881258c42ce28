using System;
using System.Collections.Generic;
using Grid;
using Grid.Commands;
using CommonServiceLocator;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.IEC60870;

namespace Melnoro.Model.Services.Commands
{
    /// <summary>
    /// Базовый класс сервиса, обслуживающего подключение и выполнение последовательности одной команды IEC60870
    /// </summary>
    public class SystemCommandsService : ControllerIECServiceBase
    {
        private List<string> _commands;
        private List<string> _resultCommands;

        /// <summary>
        /// Создает новый экземпляр сервиса обслуживания выполнения команды
        /// </summary>
        /// <param name="controllerAgent">Агент Контроллера, к которому производим подключение</param>
        /// <param name="commands">Команды, которые необходимо выполнить в терминале</param>
        /// <param name="services">Локатор сервисов (IoC контэйнер)</param>
        /// <param name="hotReserveType">Тип РГК, 0-КП работает в одиночку, отсутствие КП в горячем резерве для ГК-500</param>
        public SystemCommandsService(AgentController controllerAgent, IEnumerable<string> commands, IServiceLocator services, KP_HotReserveType hotReserveType = default(KP_HotReserveType))
            : base(controllerAgent, services, 1, hotReserveType)
        {
            // An empty command list is also rejected here, not only null.
            if (commands.IsNullOrEmpty())
            {
                throw new ArgumentNullException("Команды");
            }
            _commands = new List<string>(commands);
            _resultCommands = new List<string>();
        }

        #region ControllerServiceBase Members

        /// <summary>
        /// Запускает выполнение сервиса 
        /// </summary>
        public override void Run()
        {
            // Commands run one after another; the first one that fails ends the service as failed.
            base.Run();
            foreach (string command in _commands)
            {
                if (IsStopRequestedNotify() || !RunCommand(command))
                    return;
            }
            NotifyComplete(true);
        }
        #endregion


        /// <summary>
        /// Проверяет, поддержано ли выполнение команд в устройстве, и выполняет команду
        /// </summary>
        /// <param name="command"></param>
        private bool RunCommand(string command)
        {
            // On Linux with an OPC channel no check is done at all.
            if (!Agent.OnLinuxWithOPCChannel())
            {
                if (Agent.OnLinux())
                {
                    // A device that can take terminal commands gets the command through its
                    // command file over IEC 60870.
                    if (Agent.IsSupportKPCapability(KP_Capabilities.TerminalCommandsSend))
                        return SendCommand(command);
                }
                else if (Agent.OnQNX())
                {
                    Agent.HasOPCConnection();
                }
                else
                {
                    // Reported once: the run stops at the first command that fails.
                    NotifyFail("Функционал выполнения команд не поддержан в устройстве: " + FullAgentName);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Выполняет команду в устройстве и сохраняет её ответ
        /// </summary>
        private bool SendCommand(string command)
        {
            var connection = GetConnection();
            if (connection == null)
                return false;

            var result = connection.ExecuteSystemCommand(command);
            if (result == null)
            {
                HandleErrorWithConnection("Не удалось выполнить команду '" + command + "' на устройстве " + FullAgentName);
                return false;
            }

            _resultCommands.Add(result);
            return true;
        }

        public IEnumerable<string> ResultsCommands { get { return _resultCommands; } }
    }
}
