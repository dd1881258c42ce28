/*
 * Drives an interactive terminal dialog for one controller. Text typed into CommandLine is echoed
 * into the CommandLineText transcript, recorded in a most-recent-first history, wrapped in a
 * command-line object command and pushed to the command manager. When that command completes,
 * OnCommandExecuted takes its standard output or failure state under the same lock. It then hands
 * the UI-bound updates to the dispatcher, where the output is appended to the transcript and
 * ErrorText is set or cleared. _guard serialises the transcript, history and current-command state
 * shared by ExecuteCommandLine and the completion handler.
 */
namespace Melnoro.ViewModel.DialogViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using GalaSoft.MvvmLight.Messaging;
    using Grid.Commands;
    using Grid;
    using GalaSoft.MvvmLight.Threading;
    using Grid.Logic;
    using CommonServiceLocator;
    using Melnoro.Model.KP;
    using Melnoro.Model.Services;
    using Melnoro.Model.Services.Commands;
    using Melnoro.Strings.Properties;
    using Melnoro.IKPBasis.KP;

    public class ControllerTerminalViewModel : AutoCloseOperationViewModel
    {
        #region Fields

        private readonly Controller _controller;

        private readonly bool _needClose;
        private readonly ObservableCollection<string> _lines;
        /// <summary>
        /// Whole terminal transcript: each sent line plus the output appended on completion.
        /// </summary>
        private string _commandLineText;
        private string _errorText;
        private IObjectCommand _currentCommand;
        private ICommand _sendCommandLineCommand;
        private ICommand _clearErrorCommand;
        private readonly ICommandManager _commandManager;
        private readonly IAddressSpace _addressSpace;
        private readonly Workspace _workspace;
        /// <summary>
        /// Lock object taken by ExecuteCommandLine and OnCommandExecuted around shared state.
        /// </summary>
        private readonly object _guard;
        /// <summary>
        /// Text currently in the input box; emptied as soon as it is sent.
        /// </summary>
        private string _commandLine;
        /// <summary>
        /// Command history with the newest entry first and no duplicates; replaced by a new
        /// collection on each change rather than edited in place.
        /// </summary>
        private ObservableCollection<string> _prevCommands;
        private readonly KP_HotReserveType _hotReserveType;
        #endregion Fields

        #region Constructors

        public ControllerTerminalViewModel(Controller controller, IServiceLocator services, IMessenger messenger,
            KP_HotReserveType hotReserveType)
            : base(messenger)
        {
            _controller = controller;
            _lines = new ObservableCollection<string>();
            _prevCommands = new ObservableCollection<string>();
            _commandLine = string.Empty;

            _commandManager = services.GetInstance<Grid.Commands.ICommandManager>();
            _addressSpace = services.GetInstance<IAddressSpace>();
            _workspace = services.GetInstance<Workspace>();
            _guard = new object();
            _hotReserveType = hotReserveType;
        }

        #endregion Constructors

        #region Properties

        public ICommand SendCommandLineCommand
        {
            get
            {
                // Created once on first access and reused, so bindings always see the same command
                // instance.
                return _sendCommandLineCommand ?? (_sendCommandLineCommand = new MelnoroCommand(ExecuteCommandLine));
            }
        }

        public ICommand ClearErrorCommand
        {
            get { return _clearErrorCommand ?? (_clearErrorCommand = new MelnoroCommand(ClearError)); }
        }

        public IEnumerable<string> PrevCommands
        {
            get { return _prevCommands; }
        }

        public string CommandLine
        {
            get { return _commandLine; }
            set
            {
                if (_commandLine == value)
                {
                    return;
                }

                _commandLine = value;
                RaisePropertyChanged(() => CommandLine);
            }
        }

        public string CommandLineText
        {
            get
            {
                return _commandLineText;
            }
            set
            {
                _commandLineText = value;
                RaisePropertyChanged(() => CommandLineText);
            }
        }

        public bool HasError
        {
            // Whitespace-only error text counts as no error, so setting ErrorText to empty hides
            // the error view.
            get { return !string.IsNullOrWhiteSpace(_errorText); }
        }

        public string ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                _errorText = value;
                RaisePropertyChanged(() => ErrorText);
                RaisePropertyChanged(() => HasError);
            }
        }

        public IEnumerable<string> Lines
        {
            get { return _lines; }
        }

        public string Title
        {
            get
            {
                // Formats the title resource with the controller's display name.
                return string.Format(Resources.TerminalTitle, FnController.GetName(_controller.Object));
            }
        }

        #endregion Properties

        #region Methods

        private void ClearError()
        {
            ErrorText = string.Empty;
        }

        /// <summary>
        /// Sends the current input line. It echoes the line into the transcript, clears the input,
        /// updates the history, builds a command for the controller's agent object and queues it.
        /// Queuing happens outside the lock.
        /// </summary>
        private void ExecuteCommandLine()
        {
            IObjectCommand commandLineCommand;
            lock (_guard)
            {
                var newLine = _commandLine;
                CommandLineText = CommandLineText + newLine + "\n\r";
                CommandLine = string.Empty;

                if (!string.IsNullOrWhiteSpace(newLine))
                {
                    // Moves the line to the front of the history: with history [b, a], sending "a"
                    // gives [a, b]; sending "c" gives [c, b, a].
                    var previousCommands = new List<string> { newLine };
                    _prevCommands.Remove(newLine);
                    previousCommands.AddRange(_prevCommands);

                    _prevCommands = new ObservableCollection<string>(previousCommands);
                    // A new collection instance replaced the old one, so the property itself must
                    // be re-announced for bindings to pick it up.
                    RaisePropertyChanged(() => PrevCommands);
                }

                 // Built even for a blank line, so an empty Enter is still sent to the controller,
                 // though it is not stored in the history.
                 commandLineCommand = CommandFactory.CreateCommandLineCommand(_addressSpace, _controller.Agent.Object, true,
                    false, newLine);
                // Subscribed before the command is pushed, so a fast completion still reaches
                // OnCommandExecuted.
                commandLineCommand.Completed += OnCommandExecuted;
                _currentCommand = commandLineCommand;

            }

            // Only the concrete CommandManager receives the hot-reserve type; any other
            // ICommandManager implementation gets the command without it.
            var cmdMangager = _commandManager as Melnoro.Model.Services.Commands.CommandManager;
            if (cmdMangager != null)
            {
                cmdMangager.SetHotReserveType(_hotReserveType);
            }
            _commandManager.PushCommand(commandLineCommand);

        }

        /// <summary>
        /// On success it clears the error and takes stdout, defaulting to empty. On failure with a
        /// non-blank State, that state becomes the error. Any other result leaves both empty, which
        /// clears the error on the UI side.
        /// </summary>
        private void OnCommandExecuted(object sender, ObjectCommandCompleteEventArgs e)
        {
            var newLines = string.Empty;
            var errorLine = string.Empty;
            lock (_guard)
            {
                if (e.Command.Result == CommandResult.Successed)
                {
                    ErrorText = string.Empty;
                    newLines = e.Command.ResultData.Get(Grid.PropertyType.CMD_STR_STDOUT, string.Empty);
                }
                else if (e.Command.Result == CommandResult.Failed && !string.IsNullOrWhiteSpace(e.Command.State))
                {
                    errorLine = e.Command.State;
                }

                _currentCommand = null;
            }

            // Transcript and error updates run through the MvvmLight dispatcher helper so bound
            // properties change on the UI thread.
            DispatcherHelper.RunAsync(() =>
                {
                    CommandLineText += newLines;
                    ErrorText = errorLine;
                });
        }
        #endregion Methods


    }
}
