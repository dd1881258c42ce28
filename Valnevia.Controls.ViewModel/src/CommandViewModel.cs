/*
 * Wraps one IObjectCommand for data binding, exposing its title, state text, progress and outcome
 * flags, plus cancel and copy-error commands. It subscribes to the command's StateChanged event at
 * construction and re-raises property changes so bound views refresh. Cancellation goes through
 * the injected ICommandManager rather than the command itself. In design mode the display
 * properties return fixed text or values that flip with the current clock millisecond, so a
 * designer shows samples without a live command.
 */
using System.Windows.Input;
using Grid.Commands;
using GalaSoft.MvvmLight;
using System;
using GalaSoft.MvvmLight.Command;
using Common.Strings.Properties;
using Thread.Utils;

namespace Valnevia.Controls.ViewModel
{
    public class CommandViewModel : ViewModelBase
    {
        private string _title;
        private Boolean _isIndeterminate; 
        private ICommandManager _commandManager;
        private IObjectCommand _command;
        private bool _cancelVisible;
        private string _cancelTitle;
        private string _errorToolTip;
        private ICommand _cancelCommand;
        private ICommand _copyErrorCommand;

        /// <summary>
        /// Meant only for the designer; outside design mode it throws, because no command or
        /// manager would be set.
        /// </summary>
        public CommandViewModel()
        {
            if (!IsInDesignMode)
                throw new InvalidOperationException("Конструктор по умолчанию доступен только для Design Time");
        }

        public CommandViewModel(ICommandManager commandManager, IObjectCommand command, Boolean isIndeterminate = false)
        {
            _cancelTitle = Resources.Cancel;
            _commandManager = commandManager;
            _command = command;
            // Subscribed here so OnCommandStateChanged can push updates; the title below is read
            // once and not refreshed afterwards.
            _command.StateChanged += OnCommandStateChanged;
            _title = _command.Object.Name;
            _cancelVisible = false;
            _isIndeterminate = isIndeterminate;
            _errorToolTip = string.Empty;
        }



        public IObjectCommand Command { get { return _command; } }

        public ICommand CancelCommand
        {
            get
            {

                // Created on first access and cached, so every binding gets the same RelayCommand
                // instance.
                return _cancelCommand ??
                       (_cancelCommand = new RelayCommand(() =>
                           {
                               if (IsInDesignMode) 
                                   return;
                               
                               // The manager receives the wrapped command and performs the
                               // cancellation.
                               _commandManager.CancelCommand(_command);
                           }));

            }
        }
       
        public Boolean CancelVisible {
            // At design time even milliseconds give true and odd ones give false; the same rule
            // drives Processing, SomethingWrong and IsIndeterminate.
            get { return IsInDesignMode ? System.DateTime.Now.Millisecond%2 == 0 : _cancelVisible; }
        }

        public string CancelTitle { get { return IsInDesignMode ? Resources.Cancel : _cancelTitle; } }

        public ICommand CopyErrorCommand
        {
            get
            {
                return _copyErrorCommand ??
                       (_copyErrorCommand = new RelayCommand(() =>
                       {
                           if (IsInDesignMode)
                               return;

                           // Copies the current ErrorToolTip text, which the constructor sets to
                           // an empty string.
                           Clipboard.SetText(ErrorToolTip);
                       }));

            }
        }
        public virtual string Title { get { return IsInDesignMode ? "МИР С-04" : _title; } }

        public string State { get { return IsInDesignMode ? "Чтение серийного номера..." : _command.State; } }

        public String ErrorToolTip { get { return _errorToolTip;}}
        public Boolean ErrorsExportVisible { get { return false; } }
        public Boolean Processing { get { return IsInDesignMode ? System.DateTime.Now.Millisecond%2==0 : _command.Result == CommandResult.Processing; } }
        /// <summary>
        /// At design time the millisecond is scaled into 0 to 0.999, so 500 ms gives 0.5.
        /// </summary>
        public Double Progress { get { return IsInDesignMode ? System.DateTime.Now.Millisecond / 1000.0 : _command.Progress; } }
        public Boolean SomethingWrong { get { return IsInDesignMode ? System.DateTime.Now.Millisecond % 2 == 0 : _command.Result == CommandResult.Failed; } }
        public Boolean IsIndeterminate { get { return IsInDesignMode ? System.DateTime.Now.Millisecond % 2 == 0 : _isIndeterminate; } }

        /// <summary>
        /// Only State, Progress, SomethingWrong and Processing are re-announced; Title,
        /// IsIndeterminate and the cancel properties are not raised on a state change.
        /// </summary>
        private void OnCommandStateChanged(object sender, ObjectCommandStateChangedEventArgs e)
        {
            RaisePropertyChanged( () => State);
            RaisePropertyChanged( () => Progress);
            RaisePropertyChanged( () => SomethingWrong);
            RaisePropertyChanged( () => Processing);
        }
    }
}
