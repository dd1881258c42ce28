/*
 * Exposes a merge plan as a tree of MergePlanItemViewModel items with a single root built from an
 * OpcObject. Items report selection through a callback, and the selected item determines the
 * Properties list shown beside the tree. ErrorViewModel pairs a message with an optional exception
 * and joins both for display.
 */
using System;
using System.Collections.Generic;
using Melnoro.Import.OPC.Model;

namespace Melnoro.Import.OPC.ViewModel.Dialogs
{
    class MergePlanViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private readonly MergePlanItemViewModel[] _mergePlan;
        private MergePlanItemViewModel _selectedItem;
        /// <summary>
        /// Shared empty array returned when nothing is selected, so a binding to Properties never
        /// gets null.
        /// </summary>
        private readonly PropertyMergePlanViewModel[] NoProperties = new PropertyMergePlanViewModel[0];

        /// <summary>
        /// Designer-only constructor with three expanded sample roots, each holding three children
        /// with mixed import actions. No selection callback is passed, so SelectedItem stays null
        /// and Properties is empty.
        /// </summary>
        public MergePlanViewModel()
        {
            if (!IsInDesignMode)
            {
                throw new InvalidOperationException("Этот конструктор только для дизайна");
            }

            _mergePlan = new[]
                {
                    new MergePlanItemViewModel("КП_05", ImportAction.Replace, new []
                        {
                            new MergePlanItemViewModel("IU_01", ImportAction.None, null),
                            new MergePlanItemViewModel("CEE_02", ImportAction.Replace, null),
                            new MergePlanItemViewModel("IU_03", ImportAction.Add, null),
                        }) {IsExpanded = true},
                        new MergePlanItemViewModel("КП_13", ImportAction.None, new []
                        {
                            new MergePlanItemViewModel("IU_01", ImportAction.None, null),
                            new MergePlanItemViewModel("CEE_02", ImportAction.None, null),
                            new MergePlanItemViewModel("IU_03", ImportAction.None, null),
                        }) {IsExpanded = true},
                    new MergePlanItemViewModel("КП_66", ImportAction.Add, new []
                        {
                            new MergePlanItemViewModel("IU_01", ImportAction.Disable, null),
                            new MergePlanItemViewModel("CEE_02", ImportAction.Disable, null),
                            new MergePlanItemViewModel("IU_03", ImportAction.Disable, null),
                        }) {IsExpanded = true}
                };
        }

        public MergePlanViewModel(OpcObject mergePlanSource)
        {
            // The root is expanded and made the initial selection by setting the field directly,
            // so no change notification is raised in the constructor.
            var firstItemViewModel = new MergePlanItemViewModel(mergePlanSource, OnSelectionChanged) { IsExpanded = true };
            _selectedItem = firstItemViewModel;

            _mergePlan = new[]
                {
                    firstItemViewModel
                };
        }

        private void OnSelectionChanged(MergePlanItemViewModel obj)
        {
            // Only an item that is now selected changes SelectedItem; a call for an item that is
            // not selected is ignored, so the previous selection stays.
            if (obj.IsSelected) SelectedItem = obj;
        }

        public IEnumerable<MergePlanItemViewModel> MergePlan { get { return _mergePlan; } }
        public MergePlanItemViewModel SelectedItem { get { return _selectedItem; }
                                                     set {
                                                                 if (_selectedItem == value)
                                                                     return;
                                                                 _selectedItem = value;
                                                                 RaisePropertyChanged(() => SelectedItem);
                                                                 // Properties is derived from the selected item, so
                                                                 // its change is raised together with the selection.
                                                                 RaisePropertyChanged(() => Properties);
                                                         }
        } 
        public IEnumerable<PropertyMergePlanViewModel> Properties
        {
            get
            {
                if (_selectedItem == null)
                    return NoProperties;
                else
                    return _selectedItem.Properties;
            }
        }

    }

    /// <summary>
    /// Holds one error entry for display: a message and an exception that may be null.
    /// </summary>
    class ErrorViewModel
    {
        public Exception Exception;

        public ErrorViewModel(string msg, Exception exception)
        {
            Message = msg;
            Exception = exception;
        }

        public string Message { get; private set; }
        public string FullMessage
        {
            get
            {
                // With an exception the message and exception text are joined, for example
                // "Failed: disk full"; without one only the message is returned.
                if (Exception != null)
                    return string.Format("{0}: {1}", Message, Exception.Message);
                return Message;
            }
        }
    }
}
