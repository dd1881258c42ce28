/*
 * Applies a merge plan in the background and exposes its state, progress and errors as bindable
 * properties. The constructor starts a task that first saves the plan's OPC tree as an XML backup.
 * It then runs a MergePlanProcessor with this object as its listener. The processor reports
 * through the IListener methods, which set State, ObjectsCount and ObjectsProcessed and queue
 * errors onto the dispatcher. Done becomes true only when the processor's ApplyPlan returns true.
 * Cleanup cancels the token that the task and the processor share.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Resources;
using System.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using OPCBase;
using Melnoro.Import.OPC.Model.Merging;
using Melnoro.Import.OPC.Properties;
using Resources = Melnoro.Import.OPC.Model.Properties.Resources;

namespace Melnoro.Import.OPC.ViewModel.Dialogs
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    internal class ExecuteMergePlanViewModel : ViewModelBase, MergePlanProcessor.IListener
    {
        /// <summary>
        /// Its value matches the name of the Done property, so a view can watch for that property
        /// change.
        /// </summary>
        public const string AutoClosePropertyName = "Done";
        private readonly MergePlan _mergePlan;
        /// <summary>
        /// The same token is passed to the background task and to the processor; Cleanup cancels
        /// it.
        /// </summary>
        private readonly CancellationTokenSource _cancelation;
        private bool _done;
        private string _state;
        private int _objectsProcessed;
        private int _objectsCount;
        private readonly string _channelItemId;
        private readonly ObservableCollection<ErrorViewModel> _errors; 

        /// <summary>
        /// Designer-only constructor. It fills State and the counts with sample values, so Progress
        /// shows 789 of 3432, about 22.99 percent.
        /// </summary>
        public ExecuteMergePlanViewModel()
        {
            if (!IsInDesignMode)
            {
                throw new InvalidOperationException("Этот контруктор только для дизайна");
            }

            _state = string.Format(Resources.ObjectProcessing, @"КП_05.Группа_ИУ.КПР_011.Измерения.Ia");
            _objectsCount = 3432;
            _objectsProcessed = 789;
        }

        public ExecuteMergePlanViewModel(MergePlan mergePlan, string channelItemId)
        {
            _mergePlan = mergePlan;
            _channelItemId = channelItemId;
            _cancelation = new CancellationTokenSource();
            _errors = new ObservableCollection<ErrorViewModel>();
            // The task starts at once, so processing begins as soon as the view model is
            // constructed, not when a view binds to it.
            System.Threading.Tasks.Task.Factory.StartNew(() => ApplyPlan(_cancelation.Token));
        }

        /// <summary>
        /// Any exception from the backup or from processing is caught at the end and sent to
        /// OnError with the MergePlanApplyFail message, so a failure appears in Errors instead of
        /// escaping the task.
        /// </summary>
        private void ApplyPlan(CancellationToken cancelation)
        {
            try
            {
                // If Cleanup ran before the task started, nothing is written and no processing
                // happens.
                if (cancelation.IsCancellationRequested)
                {
                    return;
                }

                State = global::Common.Strings.Properties.Resources.CreatingBackup;
                // Для идентификации имени резервной копии используем идентификатор элемента в НСИ и
                // имя импортируемой иерархии. Ничего лучше пока не придумали.
                var backupFileNameWithPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                                          Settings.Default.OPCBackupPath,
                                                          string.Format("{0}.{1}.lib.xml", _channelItemId, _mergePlan.OpcTree.Name));
                // Creates any missing folders of the backup path; an existing folder is left as
                // is.
                Directory.CreateDirectory(Path.GetDirectoryName(backupFileNameWithPath));
                // FileMode.Create overwrites an earlier backup with the same channel id and tree
                // name, for example "42.Plant.lib.xml".
                using (var backupFile = new FileStream(backupFileNameWithPath, FileMode.Create, FileAccess.ReadWrite))
                {
                    new OpcXml().Save(backupFile, _mergePlan.OpcTree);
                }
                // The processor gets the same token and this object as listener, so its callbacks
                // drive the properties below.
                var mergePlanProcessor = new MergePlanProcessor(cancelation, this);
                if (mergePlanProcessor.ApplyPlan(_mergePlan, _channelItemId))
                {
                    // A false result from ApplyPlan leaves Done unchanged.
                    Done = true;
                }
            }
            catch (Exception e)
            {
                ((MergePlanProcessor.IListener) this).OnError(Resources.MergePlanApplyFail, e);
            }
        }

        /// <summary>
        /// Cancels the shared token so the running task and processor can stop; the task itself is
        /// not waited for.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            _cancelation.Cancel();
        }

        /// <summary>
        /// Like the other setters, it returns early on an equal value, so no change notification is
        /// raised for it.
        /// </summary>
        public bool Done
        {
            get { return _done; }

            set
            {
                if (_done == value)
                {
                    return;
                }

                _done = value;
                RaisePropertyChanged(() => Done);
            }
        }

        public string State
        {
            get { return _state; }

            set
            {
                if (_state == value)
                {
                    return;
                }

                _state = value;
                RaisePropertyChanged("State");
            }
        }

        public int ObjectsProcessed
        {
            get { return _objectsProcessed; }

            set
            {
                if (_objectsProcessed == value)
                {
                    return;
                }

                _objectsProcessed = value;
                RaisePropertyChanged("ObjectsProcessed");
            }
        }

        public int ObjectsCount
        {
            get { return _objectsCount; }

            set
            {
                if (_objectsCount == value)
                {
                    return;
                }

                _objectsCount = value;
                RaisePropertyChanged("ObjectsCount");
            }
        }

        /// <summary>
        /// Read-only percentage with no backing field, so OnProgressChanged raises its change
        /// itself. A zero count returns 0 instead of dividing, which would give NaN for 0/0.
        /// </summary>
        public double Progress
        {
            get { return _objectsCount == 0 ? 0 : ((double) _objectsProcessed/_objectsCount)*100; }
        }

        public System.Collections.Generic.IEnumerable<ErrorViewModel> Errors
        {
            get { return _errors; }
        }

        /// <summary>
        /// Derived from the error count; its change is raised only when the first error is added.
        /// </summary>
        public bool ErrorsVisible
        {
            get { return _errors.Count != 0; }
        }
        #region Implementation of MergePlanProcessor.IListener
        void MergePlanProcessor.IListener.OnStateChanged(string state)
        {
            State = state;
        }

        void MergePlanProcessor.IListener.OnProgressChanged(int objectsProcessed, int objectsCount)
        {
            // Both counts are updated before the single Progress notification, so a view reading
            // Progress sees the new pair.
            ObjectsCount = objectsCount;
            ObjectsProcessed = objectsProcessed;
            RaisePropertyChanged("Progress");
        }

        void MergePlanProcessor.IListener.OnError(string message, Exception e)
        {
            // The add runs through the dispatcher, so the observable collection changes on the UI
            // thread, even when OnError is called from the background task.
            DispatcherHelper.RunAsync(() =>
                {
                    _errors.Add(new ErrorViewModel(message, e));
                    // Errors are never removed here, so the first add is the only point where
                    // ErrorsVisible turns from false to true.
                    if (_errors.Count == 1)
                    {
                        RaisePropertyChanged(() => ErrorsVisible);
                    }
                });
        }
        #endregion
    }
}
