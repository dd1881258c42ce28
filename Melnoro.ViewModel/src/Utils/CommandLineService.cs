/*
 * Runs shell command lines on controllers chosen in the UI and shows their progress in a modal
 * commands dialog. Every member resolves its view models and services through the locator stored
 * by SetServiceLocator, so that call must come first. The convenience overloads read the current
 * selection to choose the target controllers and whether the main or the reserve controller of a
 * hot-reserve pair is addressed. They then delegate to overloads that build commands through
 * CommandFactory, run them in a CommandsViewModel and inspect the results once the dialog closes.
 * The reboot and time-setting helpers are built on these.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dialogs;
using Grid;
using Grid.Commands;
using CommonServiceLocator;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Commands;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels;

namespace Melnoro.ViewModel.Utils
{
    public static class CommandLineService
    {
        /// <summary>
        /// Null until SetServiceLocator runs; every member dereferences it, so an earlier call
        /// throws NullReferenceException.
        /// </summary>
        private static IServiceLocator _serviceLocator;

        /// <summary>
        /// The hotReserveType argument is kept only when no Controller module is selected;
        /// otherwise it is replaced by what the controllers list reports for the first selected
        /// controller's agent.
        /// </summary>
        internal static bool ExecuteCommandLinesWithoutResults(Controller kp, KP_HotReserveType hotReserveType, string title, bool failIsFine, params string[] commandLines)
        {
            var modelState = _serviceLocator.GetInstance<ViewModelState>();
            var oldControllerListViewModel = _serviceLocator.GetInstance<ControllersListViewModel>();
            var agentControllerPage = _serviceLocator.GetInstance<ComponentsConfigViewModel>();
            // A lazy query over the agents of the selected Controller modules, so Count and
            // FirstOrDefault below each run it again.
            IEnumerable<AgentController> agentControllerSelected = agentControllerPage
                                                        .SelectedModules
                                                        .Where(ag => ag is Controller)
                                                        .Select(ag => (ag as Controller).Agent)
                                                        .Distinct();
            // определения резервный контроллер или нет
            if (agentControllerSelected.Count() > 0)
            {
                AgentController ar = agentControllerSelected.FirstOrDefault();
                // Only the first agent decides the reserve type, even when several selected
                // controllers belong to different agents.
                hotReserveType = oldControllerListViewModel.IsSelectedReserveController(ar)
                                    ? KP_HotReserveType.Reserve
                                    : KP_HotReserveType.MainController;
            }
            // Every selected object that is a controller is targeted, independently of the module
            // selection that chose the reserve type.
            return ExecuteCommandLinesWithoutResults(modelState.SelectedObjects.Where(o => o.IsController()), title, failIsFine, hotReserveType, commandLines);
        }

        /// <summary>
        /// Behaves like the overload above but starts from the main controller, which stays the
        /// target when no Controller module is selected.
        /// </summary>
        internal static bool ExecuteCommandLinesWithoutResults(string title, bool failIsFine, params string[] commandLines)
        {
            var modelState = _serviceLocator.GetInstance<ViewModelState>();
            // Получение Hotreserve из browser
            var oldControllerListViewModel = _serviceLocator.GetInstance<ControllersListViewModel>();
            var agentControllerPage = _serviceLocator.GetInstance<ComponentsConfigViewModel>();
            var hotReserveType = KP_HotReserveType.MainController;
            IEnumerable<AgentController> agentControllerSelected = agentControllerPage
                                                        .SelectedModules
                                                        .Where(ag => ag is Controller)
                                                        .Select(ag => (ag as Controller).Agent)
                                                        .Distinct();

            if (agentControllerSelected.Count() > 0)
            {
                AgentController ar = agentControllerSelected.FirstOrDefault();
                hotReserveType = oldControllerListViewModel.IsSelectedReserveController(ar)
                                    ? KP_HotReserveType.Reserve
                                    : KP_HotReserveType.MainController;
            }
            return ExecuteCommandLinesWithoutResults(modelState.SelectedObjects.Where(o => o.IsController()), title, failIsFine, hotReserveType, commandLines);
        }

        /// <summary>
        /// Builds one command per controller and runs them all in a single modal dialog. Returns
        /// true only when every command ends Successed, so both Failed and unfinished commands give
        /// false. Null inputs raise ArgumentException.
        /// </summary>
        internal static bool ExecuteCommandLinesWithoutResults(IEnumerable<IObjectBase> controllers, string title, bool failIsFine, KP_HotReserveType hotReserveType, params string[] commandLines)
        {
            if (controllers == null)
                throw new ArgumentException("controllers is null");
            if (commandLines == null)
                throw new ArgumentException("commandLines is null");

            var commandManager = _serviceLocator.GetInstance<ICommandManager>();

            var addressSpace = _serviceLocator.GetInstance<IAddressSpace>();
            // ToArray fixes the command instances, so the same objects are added, run and
            // inspected afterwards; enumerating the lazy Select again would create new commands.
            var commands = controllers.Select(
                controllerAgent => CommandFactory.CreateCommandLineCommand(
                    addressSpace, controllerAgent, false, failIsFine, commandLines)).ToArray();
            // With no controllers there is nothing to run, and success is returned without showing
            // a dialog.
            if (!commands.Any())
                return true;
            bool failed = false;
            using (CommandsViewModel commandsVM = new CommandsViewModel(commandManager, _serviceLocator.GetInstance<Workspace>(), hotReserveType))
            {
                foreach (var command in commands)
                    commandsVM.Add(command, true);
                // Run starts the commands before ShowModal blocks; the dialog closes through its
                // NeedClose property or the Close button.
                commandsVM.Run();
                Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, commandsVM, title, System.Windows.MessageBoxButton.OK, new Config { AutoClosePropertyName = "NeedClose", ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Close });
                // After the dialog closes, a command that is neither Successed nor Failed counts
                // as a failure and, if not completed, is cancelled through the command manager.
                // For example, results Successed, Failed and Successed return false.
                foreach (var command in commands)
                    if (command.Result == CommandResult.Successed || command.Result == CommandResult.Failed)
                    {
                        if (command.Result == CommandResult.Failed)
                            failed = true;
                    }
                    else
                    {
                        failed = true;
                        if (!command.IsCompleted())
                            commandManager.CancelCommand(command);
                    }
                return !failed;
            }
        }

        /// <summary>
        /// Unlike the batch overloads, this one finds AgentController modules through GetModule for
        /// the reserve type and runs only the first selected controller. With no controller
        /// selected, the null target makes the next overload throw ArgumentException.
        /// </summary>
        internal static string ExecuteCommandLine(string title, string commandLine)
        {
            var modelState = _serviceLocator.GetInstance<ViewModelState>();
            var controllerListVm = _serviceLocator.GetInstance<ControllersListViewModel>();
            var agentControllerPage = _serviceLocator.GetInstance<ComponentsConfigViewModel>();
            var hotReserveType = KP_HotReserveType.MainController;
            IEnumerable<AgentController> agentControllerSelected = agentControllerPage
                                                            .SelectedModules
                                                            .GetModule()
                                                            .Where(ag => ag is AgentController)
                                                            .Select(ag => ag as AgentController)
                                                            .Distinct();
            if (agentControllerSelected.Count() > 0)
            {
                AgentController ar = agentControllerSelected.FirstOrDefault();
                hotReserveType = controllerListVm.IsSelectedReserveController(ar)
                                    ? KP_HotReserveType.Reserve
                                    : KP_HotReserveType.MainController;
            }
            return ExecuteCommandLine(modelState.SelectedObjects.FirstOrDefault(o => o.IsController()), title, commandLine, hotReserveType);
        }

        /// <summary>
        /// Runs a single command, created with true as its third factory argument and false for the
        /// failure flag, and returns the CMD_STR_STDOUT entry of its result data, or an empty
        /// string when that entry is absent.
        /// </summary>
        internal static string ExecuteCommandLine(IObjectBase controllerAgent, string title, string commandLine, KP_HotReserveType hotReserveType)
        {
            if (controllerAgent == null)
                throw new ArgumentException("controllerAgent is null");
            // Blank or whitespace-only command lines are rejected as well, although the message
            // mentions only null.
            if (string.IsNullOrWhiteSpace(commandLine))
                throw new ArgumentException("commandLine is null");

            var commandManager = _serviceLocator.GetInstance<ICommandManager>();

            var command = CommandFactory.CreateCommandLineCommand(
                _serviceLocator.GetInstance<IAddressSpace>(), controllerAgent, true, false, commandLine);
            using (CommandsViewModel commandsVM = new CommandsViewModel(commandManager, _serviceLocator.GetInstance<Workspace>(), hotReserveType))
            {
                commandsVM.Add(command, true);
                commandsVM.Run();
                Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, commandsVM, title, System.Windows.MessageBoxButton.OK, new Config { AutoClosePropertyName = "NeedClose", ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Close });
                // Any result other than Successed, Failed included, ends in an exception carrying
                // the CommandLineFailed text, and an unfinished command is cancelled first.
                if (command.Result == CommandResult.Successed)
                    return command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT, string.Empty);
                if (!command.IsCompleted())
                    commandManager.CancelCommand(command);
                throw new Exception(Resources.CommandLineFailed);
            }
        }

        /// <summary>
        /// Reboots every selected controller. The selection only decides between the Linux and the
        /// non-Linux command here, because the overload called derives the reserve type again on
        /// its own.
        /// </summary>
        internal static bool Shutdown()
        {
            KP_HotReserveType hotReserveType;
            // When no agent is selected, the non-Linux reboot command is used.
            AgentController selAg = GetSelectedAgentController(out hotReserveType);
            var onLinux = selAg != null && selAg.OnLinux();
            return ExecuteCommandLinesWithoutResults(Resources.RestartCommandTitle, true,
                ControllerCommands.Reboot(onLinux));
        }

        /// <summary>
        /// Reboots the given controllers, but takes the reserve type and the OS choice from the
        /// current selection rather than from those controllers. An empty argument list returns
        /// true without a dialog.
        /// </summary>
        internal static bool Shutdown(params IObjectBase[] controllers)
        {
            KP_HotReserveType hotReserveType;
            AgentController selAg = GetSelectedAgentController(out hotReserveType);
            var onLinux = selAg != null && selAg.OnLinux();
            return ExecuteCommandLinesWithoutResults(controllers, Resources.RestartCommandTitle, true, hotReserveType,
                ControllerCommands.Reboot(onLinux));
        }

        /// <summary>
        /// Targets only one object of kp's agent, Object2 when type denotes the reserve controller
        /// and Object otherwise, and uses the reboot command that matches that agent's OS.
        /// </summary>
        internal static bool ShutdownFor(Controller kp, KP_HotReserveType type)
        {
            var ag = kp.Agent;
            var onLinux = ag.OnLinux();

            return ExecuteCommandLinesWithoutResults(new IObjectBase[] { type.IsReserveController() ? ag.Object2 : ((Base)ag).Object }, Resources.RestartCommandTitle, true, type,
                ControllerCommands.Reboot(onLinux));
        }

        /// <summary>
        /// Looks first for AgentController modules through GetModule, then falls back to the agent
        /// of the first selected Controller. When neither is found it returns null and leaves the
        /// type as MainController.
        /// </summary>
        internal static AgentController GetSelectedAgentController(out KP_HotReserveType hotReserveType)
        {
            // Получения резервного параметра контроллера из browser
            var controllerListVm = _serviceLocator.GetInstance<ControllersListViewModel>();
            var agentControllerPage = _serviceLocator.GetInstance<ComponentsConfigViewModel>();
            AgentController agentResult = null;
            hotReserveType = KP_HotReserveType.MainController;
            IEnumerable<AgentController> agentControllerSelected = agentControllerPage
                                                        .SelectedModules.GetModule()
                                                        .Where(ag => ag is AgentController)
                                                        .Select(ag => ag as AgentController)
                                                        .Distinct();
            if (agentControllerSelected.Count() > 0)
            {
                agentResult = agentControllerSelected.FirstOrDefault();
                hotReserveType = controllerListVm.IsSelectedReserveController(agentResult)
                                    ? KP_HotReserveType.Reserve
                                    : KP_HotReserveType.MainController;
            }
            if (agentResult == null)
            {
                IEnumerable<Controller> controllerSelected = agentControllerPage
                                                        .SelectedModules
                                                        .Where(ag => ag is Controller)
                                                        .Select(ag => ag as Controller)
                                                        .Distinct();
                if (controllerSelected.Count() > 0)
                {
                    Controller cr = controllerSelected.FirstOrDefault();
                    if (cr != null)
                    {
                        agentResult = cr.Agent;
                        // The reserve type is derived from the fallback agent in the same way as
                        // from a directly selected agent.
                        hotReserveType = controllerListVm.IsSelectedReserveController(agentResult)
                            ? KP_HotReserveType.Reserve
                            : KP_HotReserveType.MainController;
                    }
                }
            }

            return agentResult;
        }

        internal static bool SetTime()
        {
            // Local time is formatted as the date, a literal T, the time to the second and the UTC
            // offset such as +03:00; it is read once, when the string is built, before the dialog
            // opens.
            var cmd =
                string.Format(
                    "/TM/melnoro -set_time {0:yyyyMMdd'T'HHmmsszzz}",
                    DateTime.Now);
            // The failure flag is passed as false here, while the reboot helpers pass true.
            return ExecuteCommandLinesWithoutResults(Resources.SetTimeCommandTitle, false, cmd);
        }

        /// <summary>
        /// Must be called before any other member, since every other member reads the stored
        /// locator.
        /// </summary>
        public static void SetServiceLocator(IServiceLocator serviceLocator)
        {
            _serviceLocator = serviceLocator;
        }
    }
}
