/*
 * Wraps one discrete (TS) input as a grid row and exposes the input's model property objects as
 * columns. Inversion and MaskGroups write through to the model and then call OnUpdateProperties.
 * Priority is stored in the ParameterPriority property, and HighPriority is a boolean view of it.
 * The constructor subscribes to ParameterPriority.Changed, so HighPriority is re-announced
 * whenever the priority changes, including from outside this view model. SelectedMaskGroups turns
 * the mask into readable text.
 */
using GalaSoft.MvvmLight.CommandWpf;
using Grid;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.Model;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System.Linq;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
    public sealed class InputTsViewModel : BaseInputWithCenterAOIViewModel
    {
        public InputTsViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
            : base(input, currentMeterings)
        {
            // UpdateColumn runs before the priority subscription, as in the other row types that
            // call it.
            UpdateColumn();
            // The subscription is made only when the input model has a priority parameter.
            if (ParameterPriority != null)
            {
                ParameterPriority.Changed += Priority_Changed;
            }
        }

        /// <summary>
        /// Инверсия
        /// </summary>
        public bool Inversion
        {
            get
            {
                // The stored value is unboxed, so Inversion.Value must hold a bool; the cast
                // throws for any other type.
                return (bool)Input.Properties.Inversion.Value;
            }
            set
            {
                Input.Properties.Inversion.Value = value;
                OnUpdateProperties();
            }
        }

        /// <summary>
        /// Период измерения
        /// </summary>
        public IPropertyBase PeriodMeasure
        {
            get
            {
                return Input.Properties.PeriodMeasure;
            }
        }

        /// <summary>
        /// Время переключения
        /// </summary>
        public IPropertyBase TimeSwitching
        {
            get
            {
                return Input.Properties.TimeSwitching;
            }
        }

        /// <summary>
        /// Время удержания
        /// </summary>
        public IPropertyBase TimeRetention
        {
            get
            {
                return Input.Properties.TimeRetention;
            }
        }

        /// <summary>
        /// Вид события
        /// </summary>
        public IPropertyBase TypeEvent
        {
            get
            {
                return Input.Properties.TypeEvent;
            }
        }

        /// <summary>
        /// Осциллограмма
        /// </summary>
        public IPropertyBase OscillogrammRecording
        {
            get
            {
                return Input.Properties.OscillogrammRecording;
            }
        }

        /// <summary>
        /// Огибающая
        /// </summary>
        public IPropertyBase EnvelopeRecording
        {
            get
            {
                return Input.Properties.EnvelopeRecording;
            }
        }

        /// <summary>
        /// Приоритет сигнала
        /// </summary>
        public IPropertyBase PrioritySignal
        {
            get
            {
                return Input.Properties.PrioritySignal;
            }
        }

        /// <summary>
        /// Параметр расчета приоритета
        /// </summary>
        public IPropertyBase ParameterPriority
        {
            get
            {
                return Input.Properties.ParameterPriority;
            }
        }

        /// <summary>
        /// Маска групп центров
        /// </summary>
        public uint MaskGroups
        {
            get
            {
                return Input.MaskGroups;
            }
            set
            {
                Input.MaskGroups = value;
                // SelectedMaskGroups is computed from MaskGroups, so both names are raised for the
                // bound cells to refresh together.
                RaisePropertyChanged(() => MaskGroups);
                RaisePropertyChanged(() => SelectedMaskGroups);
                OnUpdateProperties();
            }
        }

        /// <summary>
        /// Lists the zero-based positions of true entries in the sequence
        /// MasksCenters.ArrayToMaskGroups returns for the mask, separated by commas. For example, a
        /// sequence of false, true, false, true gives "1, 3". A mask of 0 shows the resource text
        /// instead.
        /// </summary>
        public string SelectedMaskGroups
        {
            get
            {
                var result = string.Empty;
                var selectMaskGrows = MasksCenters.ArrayToMaskGroups(MaskGroups);
                // Count and ElementAt walk the sequence by position on each pass; the index i is
                // the number that is shown.
                for (var i = 0; i < selectMaskGrows.Count(); i++)
                {
                    if (selectMaskGrows.ElementAt(i))
                    {
                        result = string.IsNullOrEmpty(result)
                                     ? i.ToString()
                                     : string.Format(result + ", " + i.ToString());
                    }
                }
                // The zero test is on the mask itself, not on the built text, so a non-zero mask
                // with no true entry shows an empty string.
                return MaskGroups != 0 ? result : Melnoro.Strings.Properties.Resources.CentersDoesNotSelected;

            }
        }

        /// <summary>
        /// Приоритет
        /// </summary>
        public int Priority
        {
            get
            {
                return ParameterPriority.Get(0);
            }
            set
            {
                // When the input has no priority parameter the write is skipped, but the Priority
                // change is still raised.
                ParameterPriority?.Set(value);
                RaisePropertyChanged(() => Priority);
            }
        }

        /// <summary>
        /// Приоритет
        /// </summary>
        public bool HighPriority
        {
            get
            {
                // Any non-zero priority counts as high, so 2 and 1 both read as true.
                return Priority != 0;
            }
            set
            {
                // The write goes through Priority, which sets ParameterPriority. That raises
                // Changed, and the handler below raises HighPriority as well as this setter.
                Priority = value.ToInt();
                RaisePropertyChanged(() => HighPriority);
            }
        }

        /// <summary>
        /// Keeps the HighPriority check box in step when ParameterPriority changes from somewhere
        /// other than this setter.
        /// </summary>
        private void Priority_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            RaisePropertyChanged(() => HighPriority);
        }
    }
}
