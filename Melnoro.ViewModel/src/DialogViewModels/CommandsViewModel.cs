/*
 * Wraps object commands in per-command view models that share one command manager and workspace,
 * and on Run pushes each collected command to that manager in list order. When the manager is the
 * concrete CommandManager, the hot-reserve type given at construction is set on it before any
 * command is pushed.
 */
using System.Dynamic;
using Grid.Commands;
using Valnevia.Controls.ViewModel;
using System.Windows;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Commands;
using Melnoro.IKPBasis.KP;
using Grid;
using NLog;
using Valnevia.Controls.Smart.ViewModel;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class CommandsViewModel : Valnevia.Controls.ViewModel.CommandsViewModel
    {
        private readonly ICommandManager _commandManager;
        private readonly Workspace _workspace;
        private readonly KP_HotReserveType _hotReserveType;

        public CommandsViewModel(ICommandManager commandManager, Workspace workspace,
            KP_HotReserveType hotReserveType)
        {
            _commandManager = commandManager;
            _workspace = workspace;
            _hotReserveType = hotReserveType;
        }

        public void Add(IObjectCommand command, bool isProgressIndeterminate = false)
        {
            var commandVm = new CommandViewModel(_commandManager, command, _workspace, isProgressIndeterminate);

            base.Add(commandVm);
        }

        /// <summary>
        /// Declared with new, so it hides the base Run: a call through a base-class reference runs
        /// the base method instead.
        /// </summary>
        public new void Run()
        {
            // Set before the loop so the type is in place for every pushed command; other
            // ICommandManager implementations get no hot-reserve type.
            if (_commandManager is CommandManager)
            {
                ((CommandManager)_commandManager).SetHotReserveType(_hotReserveType);
            }
            
            foreach (var commandVm in Commands)
            {
                _commandManager.PushCommand(commandVm.Command);
            }
        }
    }
}
