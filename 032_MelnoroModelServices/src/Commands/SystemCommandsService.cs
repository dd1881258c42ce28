using System;
using System.Collections.Generic;
using Grid;
using Grid.Commands;
using Grid.Logging;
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
            // Each command runs only a platform check; on a platform that is neither Linux nor
            // QNX, every command reports a failure.
            base.Run();
            foreach (string command in _commands)
            {
                RunCommand(command);
            }
        }
        #endregion


        /// <summary>
        /// Проверяет, поддержано ли выполнение команд в устройстве
        /// </summary>
        /// <param name="command"></param>
        private void RunCommand(string command)
        {
            // On Linux with an OPC channel no check is done at all.
            if (!Agent.OnLinuxWithOPCChannel())
            {
                if (Agent.OnLinux())
                {
                    // The boolean results of these capability checks are discarded.
                    Agent.IsSupportKPCapability(KP_Capabilities.TerminalCommandsSend);
                }
                else if (Agent.OnQNX())
                {
                    Agent.HasOPCConnection();
                }
                else
                {
                    // Reported once per command, so several commands give several fail
                    // notifications.
                    NotifyFail("Функционал выполнения команд не поддержан в устройстве: " + FullAgentName);
                }
            }
        }

        public IEnumerable<string> ResultsCommands { get { return _resultCommands; } }
    }
}
