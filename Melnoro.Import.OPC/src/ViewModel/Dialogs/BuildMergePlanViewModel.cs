/*
 * Builds a merge plan for one new configuration on a background task while a dialog shows
 * progress. State texts from the MergePlan's StateChanged events are copied into State for
 * binding. NeedClose is set when building ends, whether it succeeded or threw. The caller shows
 * this view model modally, passing AutoClosePropertyName so the dialog is tied to NeedClose, and
 * then reads Plan.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using NLog;
using Melnoro.Import.OPC.Model.Client;
using Melnoro.Import.OPC.Model.Merging;
using Melnoro.Import.OPC.Model.Properties;

namespace Melnoro.Import.OPC.ViewModel.Dialogs
{
    using Grid;

    /// <summary>
    /// Вью-модель диалога формирования плана слияния
    /// </summary>
    internal class BuildMergePlanViewModel : ViewModelBase
    {
        private string _state;
        private readonly MergePlan _mergePlan;
        private bool _needClose;

        public BuildMergePlanViewModel(NewConfigDescriptor configDescriptor, IDictionary dictionary, IAddressSpace addressSpace)
        {
            _mergePlan = new MergePlan(configDescriptor, dictionary, addressSpace);
            _mergePlan.StateChanged += OnStateChanged;
            // Building starts inside the constructor, so the StateChanged handler is attached
            // first and no state text is missed.
            Task.Factory.StartNew(() =>
                                      {
                                          try
                                          {
                                              _mergePlan.BuildMergePlan();
                                          }
                                          catch (Exception e)
                                          {
                                              // Exceptions are only logged. Plan is left as
                                              // BuildMergePlan left it, and callers check its Plan
                                              // and Errors.
                                              LogManager.GetCurrentClassLogger().Error(e);
                                          }
                                          // Set after both success and failure, so the waiting
                                          // dialog is released either way.
                                          NeedClose = true;
                                      });
        }

        /// <summary>
        /// текущее состояние(что происходит сейчас)
        /// </summary>
        public string State
        {
            get { return _state;}
            set
            {
                if (_state == value)
                    return;

                _state = value;
                RaisePropertyChanged("State");
            }
        }

        /// <summary>
        /// Признак необходимости закрыть окно
        /// </summary>
        public bool NeedClose
        {
            get { return _needClose; }
            // Unlike State there is no equality check, so every assignment raises a notification
            // under the name from AutoClosePropertyName.
            set
            {
                _needClose = value;
                RaisePropertyChanged(AutoClosePropertyName);
            }
        }

        /// <summary>
        /// созданный план слияния
        /// </summary>
        public MergePlan Plan
        {
            get { return _mergePlan; }
        }

        /// <summary>
        /// Заголовок окна
        /// </summary>
        public string Title
        {
            get { return Resources.MergePlanBuilding; }
        }

        /// <summary>
        /// Must match the NeedClose property name, because the NeedClose setter raises its
        /// notification with this string.
        /// </summary>
        public string AutoClosePropertyName
        {
            get { return "NeedClose"; }
        }

        private void OnStateChanged(object sender, MergePlanStateChangedEventArgs e)
        {
            State = e.StateText;
        }
    }
}
