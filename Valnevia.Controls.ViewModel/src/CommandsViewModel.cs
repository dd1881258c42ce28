/*
 * Holds a list of CommandViewModel items, watches each wrapped command's Completed event, and sets
 * NeedClose once every command has succeeded, so a bound view can react by closing. Disposing asks
 * the ICommandManager to cancel any command that has not completed, while the finalizer path does
 * nothing. Items must go through Add so the completion handler is attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Grid.Commands;
using GalaSoft.MvvmLight;

namespace Valnevia.Controls.ViewModel
{
    public class CommandsViewModel : ViewModelBase, IDisposable
    {
        private readonly ObservableCollection<CommandViewModel> _commands;
        private ICommandManager _commandManager;
        private Boolean _needClose;
        private Boolean _disposed;

        public CommandsViewModel()
        {
            _commands = new ObservableCollection<CommandViewModel>();

            // Add in DesignTime
            if (IsInDesignMode)
            {
                // Fills three sample rows so the designer shows a populated list.
                for (var i = 0; i < 3; i++)
                {
                    Add(new CommandViewModel());
                }
            }
        }

        public CommandsViewModel(ICommandManager commandManager)
        {
            _commands = new ObservableCollection<CommandViewModel>();
            _commandManager = commandManager;
        }

        /// <summary>
        /// Calls Dispose(false), which returns at once, so finalization never cancels commands.
        /// </summary>
        ~CommandsViewModel()
        {
            Dispose(false);
        }

        public void Add(CommandViewModel command)
        {
            _commands.Add(command);
            command.Command.Completed += OnCommandCompleted;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public IEnumerable<CommandViewModel> Commands { get { return _commands; } }


        public Boolean NeedClose
        {
            get { return _needClose; }
            set
            {
                // Skips assignment and notification when the value is unchanged, so repeated
                // completions raise NeedClose only once.
                if (_needClose == value) return;
                _needClose = value;
                RaisePropertyChanged( () => NeedClose );
            }
        }

        private void Dispose(bool disposing)
        {
            // Only an explicit Dispose call reaches the cancellation logic.
            if (!disposing)
                return;

            if (_disposed) return;

            // Set before the null check, so an instance without a manager still counts as disposed
            // and a second call returns early.
            _disposed = true;
            var cmdMgr = _commandManager;

            if (cmdMgr == null) return;

            foreach (var commandViewModel in _commands)
            {
                if (!commandViewModel.Command.IsCompleted())
                {
                    cmdMgr.CancelCommand(commandViewModel.Command);
                }
            }


        }

        private void OnCommandCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            // Checks every item, not just the sender; one failed or still-running command keeps
            // NeedClose false.
            if (_commands.All( cmd => cmd.Command.Result == CommandResult.Successed))
            {
                NeedClose = true;
            }
        }
    }

}
