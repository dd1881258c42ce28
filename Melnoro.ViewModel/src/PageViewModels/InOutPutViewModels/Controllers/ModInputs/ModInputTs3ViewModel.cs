/*
 * Wraps one ModInputDTS input as an editable grid row. It exposes the input's candidate sources,
 * the two chosen sources (off and on), its period and priority properties, and a group bit mask
 * with a readable summary. Each selection setter writes straight to the wrapped model, raises its
 * own notification and then calls OnUpdateProperties. The constructor also subscribes to the
 * model's PropertyChanged, so a change made anywhere on the model refreshes the mask and its
 * summary.
 */
using System.ComponentModel;
using Grid;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.Services;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.ModInputs
{
    public sealed class ModInputTs3ViewModel : BaseInputWithCenterAOIViewModel
    {
        private ICommand _clearSelectedInputCommand;
        private ICommand _clearSelectedInput2Command;

        /// <summary>
        /// The base Input cast to ModInputDTS. Source, the two selections and PeriodMeasure read
        /// through it, so the input passed in must be of that type.
        /// </summary>
        private readonly ModInputDTS _input;

        public ModInputTs3ViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
            : base(input, currentMeterings)
        {
            _input = Input as ModInputDTS;
            // Every property change on the model re-raises MaskGroups and SelectedMaskGroups,
            // whichever property actually changed.
            Input.PropertyChanged += _input_PropertyChanged;
        }

        public OIDNumeric OidNumeric
        {
            // Rebuilt from Toi on each read, so it follows Toi without needing its own change
            // notification.
            get { return OIDNumeric.FromToi(Toi); }
        }

        public IEnumerable<ModInputTS> Source
        {
            get { return  _input.Source; }
        }

        public ModInputTS SelectedInputOff
        {
            get { return _input.SourceOff; }
            set
            {
                // Passing null clears the off-source, which is what ClearSelectedInputCommand does
                // through this setter.
                _input.SourceOff = value;
                RaisePropertyChanged(() => SelectedInputOff);
                OnUpdateProperties();
            }
        }

        public ModInputTS SelectedInputOn
        {
            get { return _input.SourceOn; }
            set
            {
                _input.SourceOn = value;
                RaisePropertyChanged(() => SelectedInputOn);
                OnUpdateProperties();
            }
        }

        /// <summary>
        /// Created on first read and cached, so bindings always get the same command instance.
        /// </summary>
        public ICommand ClearSelectedInputCommand
        {
            get { return _clearSelectedInputCommand ?? (_clearSelectedInputCommand = new MelnoroCommand(ClearSelectedInput)); }
        }

        public ICommand ClearSelectedInput2Command
        {
            get { return _clearSelectedInput2Command ?? (_clearSelectedInput2Command = new MelnoroCommand(ClearSelectedInput2)); }
        }

        public IPropertyBase PeriodMeasure
        {
            get { return _input.Properties.PeriodMeasure; }
        }

        public IPropertyBase PriorityQueue
        {
            get { return Input.Properties.PriorityQueue; }
        }

        public UInt32 MaskGroups
        {
            get
            {
                return Input.MaskGroups;
            }
            set
            {
                Input.MaskGroups = value;
                RaisePropertyChanged(() => MaskGroups);
                // SelectedMaskGroups is derived from the mask, so it has to be re-announced
                // together with it.
                RaisePropertyChanged(() => SelectedMaskGroups);
                OnUpdateProperties();
            }
        }

        /// <summary>
        /// Lists the indices of the true entries from ArrayToMaskGroups, joined by ", ". For
        /// example, if entries 0 and 2 are true, the result is "0, 2".
        /// </summary>
        public string SelectedMaskGroups
        {
            get
            {
                var result = string.Empty;
                var allCenters = MasksCenters.ArrayToMaskGroups(MaskGroups);

                for (var i = 0; i < allCenters.Count(); i++)
                {
                    if (allCenters.ElementAt(i))
                    {
                        result = string.IsNullOrEmpty(result)
                                     ? i.ToString()
                                     : string.Format(result + ", " + i);
                    }
                }

                // Only the low eight bits decide the empty case: a mask of 256 casts to byte 0, so
                // the no-centers text is returned even if the list is not empty.
                return (byte)MaskGroups == 0 ? Resources.CentersDoesNotSelected : result;
            }
        }

        private void ClearSelectedInput()
        {
            // Goes through the property setter rather than the field, so the notification and
            // OnUpdateProperties still run.
            SelectedInputOff = null;
        }

        private void ClearSelectedInput2()
        {
            SelectedInputOn = null;
        }

        private void _input_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => MaskGroups);
            RaisePropertyChanged(() => SelectedMaskGroups);
        }
    }
}
