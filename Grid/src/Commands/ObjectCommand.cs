/*
 * ObjectCommand holds the live status of a command run on an object: the target, the command and
 * result data, the period, the result, a state text and the progress. The public setters of
 * Result, State and Progress raise PropertyChanged only when the value really changes. The
 * IObjectCommandInternals methods call those setters and then raise StateChanged every time, even
 * when nothing changed. Complete raises Completed once for a one-shot command, but on every call
 * when IsPeriodic() reports true.
 */
using System;
using System.ComponentModel;
using Thread.Utils;
using System.Threading;

namespace Grid.Commands
{
    /// <summary>
    /// Представляет базовую реализацию команды, выполняемой на объекте.
    /// </summary>
    public class ObjectCommand : INotifyPropertyChanged, IObjectCommand, IObjectCommandInternals
    {
        /// <summary>
        /// Представляет значение, указывающее свойство <see cref="Id"/> как не назначенное.
        /// Это поле констатнты.
        /// </summary>
        public const int UnassignedId = -1;

        #region Private fields

        private CommandResult _result;
        private string _state;
        private double _progress;
        private int _id;
        /// <summary>
        /// Starts at 0. The first Complete on a non-periodic command flips it to 1 atomically, and
        /// no member resets it.
        /// </summary>
        private int _completed;
        #endregion

        #region Properies

        /// <inheritdoc/>
        public int Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        /// <inheritdoc/>
        public IObjectBase Object { get; private set; }

        /// <inheritdoc/>
        public IObjectBase CommandData { get; private set; }

        /// <inheritdoc/>
        public CommandResult Result
        {
            get
            {
                return _result;
            }

            set
            {
                // Repeating the current result skips both the progress adjustment and the
                // notification.
                if (_result == value)
                    return;

                _result = value;

                // Only these four results count as finished; Queued and any other value leave
                // Progress untouched.
                if (value == CommandResult.Canceled
                    || value == CommandResult.Failed
                    || value == CommandResult.Successed
                    || value == CommandResult.Unsupported)
                {
                    // Progress is moved before Result is stored and announced, so listeners get
                    // "Progress" first. For example, with Progress at 0.4, assigning Failed raises
                    // "Progress" (now 1) and then "Result".
                    if (Progress != 1d)
                        Progress = 1d;
                }

                NotifyChanges(ResultPropertyName);
            }
        }

        /// <inheritdoc/>
        public IObjectBase ResultData { get; private set; }

        /// <inheritdoc/>
        public string State
        {
            get
            {
                return _state;
            }

            set
            {
                if (_state == value)
                    return;

                _state = value;
                NotifyChanges(StatePropertyName);
            }
        }

	    /// <summary>
	    /// Возвращает тип команды.
	    /// </summary>
	    public CommandType Type { get { return (CommandType) CommandData.Definition.ID; } }

	    /// <inheritdoc/>
        public int Period { get; set; }

        /// <inheritdoc/>
        public double Progress
        {
            get
            {
                return _progress;
            }

            set
            {
                // This is an exact double comparison, so assigning 0.5 twice raises a single
                // notification.
                if (_progress == value)
                    return;

                _progress = value;
                NotifyChanges(ProgressPropertyName);
            }
        }
        #endregion

        /// <summary>
        /// Создает новый экземпляр типа <see cref="ObjectCommand"/>.
        /// </summary>
        /// <param name="object">Ссылка на объект.</param>
        /// <param name="commandData">Ссылка на команду.</param>
        /// <param name="resultData">Ссылка на результат.</param>
        /// <param name="period">Период в миллисекундах или 0 если
        /// команда не цикличная.</param>
        public ObjectCommand(IObjectBase @object, IObjectBase commandData, IObjectBase resultData, int period)
        {
            // Only the target and the command data are required; resultData may be null.
            if (@object == null || commandData == null)
            {
                throw new NullReferenceException("Один из аргуметов равен null");
            }

            Object = @object;
            CommandData = commandData;
            // Id starts as the command data's Handle rather than UnassignedId; SetId can replace
            // it later.
            _id = CommandData.Handle;
            ResultData = resultData;
            Period = period;
            // The field is set directly, so no PropertyChanged is raised and Progress stays 0.
            _result = CommandResult.Queued;
        }

        #region INotifyPropertyChanged impl

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region IObjectCommandInternals

        /// <inheritdoc/>
        public void SetId(int id)
        {
            Id = id;
        }

        /// <inheritdoc/>
        public void SetResult(CommandResult result)
        {
            Result = result;
            // StateChanged is raised even when the setter returned early on an equal value.
            NotifyStateChanged();
        }

        /// <inheritdoc/>
        public void SetState(string state)
        {
            State = state;
            NotifyStateChanged();
        }

        /// <inheritdoc/>
        public void SetPeriod(int period)
        {
            Period = period;
        }

        /// <inheritdoc/>
        public void SetProgress(double progress)
        {
            Progress = progress;
            NotifyStateChanged();
        }

        /// <inheritdoc/>
        public void SetState(CommandResult result, string state, double progress)
        {
            Result = result;
            State = state;
            Progress = progress;
            // These three assignments raise at most four PropertyChanged events but only one
            // StateChanged. A terminal result bumps Progress to 1 before the explicit progress is
            // applied. For example, SetState(Successed, "done", 0.8) leaves Progress at 0.8.
            NotifyStateChanged();
        }

        /// <inheritdoc/>
        public void Complete()
        {
            // Because of the short-circuit, periodic commands never touch _completed and notify on
            // every call. For others, only the caller that swaps 0 to 1 notifies, even under
            // concurrent calls.
            if (this.IsPeriodic() || (Interlocked.CompareExchange(ref _completed, 1, 0)) == 0)
            {
                NotifyCompleted();
            }
        }

        /// <inheritdoc/>
        public event EventHandler<ObjectCommandStateChangedEventArgs> StateChanged;

        /// <inheritdoc/>
        public event EventHandler<ObjectCommandCompleteEventArgs> Completed;

        #endregion

        #region Private

        private void NotifyChanges(string propertyName)
        {
            // The early return avoids allocating event args when nobody is subscribed.
            if (PropertyChanged == null)
                return;

            new PropertyChangedEventArgs(propertyName).Raise(this, ref PropertyChanged);
        }

        private void NotifyStateChanged()
        {
            if (StateChanged == null)
                return;

            new ObjectCommandStateChangedEventArgs(this).Raise(this, ref StateChanged);
        }

        private void NotifyCompleted()
        {
            if (Completed == null)
                return;

            new ObjectCommandCompleteEventArgs(this).Raise(this, ref Completed);
        }
        #endregion
        #region Constants

        /// <summary>
        /// These strings are sent in PropertyChanged and must match the property names for bindings
        /// to update.
        /// </summary>
        private const string StatePropertyName = "State";
        private const string ProgressPropertyName = "Progress";
        private const string ResultPropertyName = "Result";
        #endregion
    }
}
