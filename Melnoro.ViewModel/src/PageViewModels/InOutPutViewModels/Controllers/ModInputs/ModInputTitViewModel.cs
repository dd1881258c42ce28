/*
 * Exposes the settings of a ModInputTIT input to the view in two parts: module-wide values read
 * from Input.Properties, and per-center values for centers 0 to 7. UpdateColumn builds six
 * per-center arrays (deviation, four thresholds, coefficient) from Input.Centers through the
 * ModInputTIT indexer. The array properties build them lazily on first read, and each per-center
 * string property reads or writes one slot after its Bad* check. Setters for module settings write
 * to the model, raise their own notification and call OnUpdateProperties. Any PropertyChanged from
 * Input is also forwarded to OnUpdateProperties, from the constructor's subscription until Dispose
 * removes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using Melnoro.Function.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;


namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.ModInputs
{
    /// <summary>
    ///     Модель вида модуля ModInputTit
    /// </summary>
    public sealed class ModInputTitViewModel : BaseInputWithCenterAOIThresholdsViewModel
    {
        #region Fields

        /// <summary>
        /// Same object as Input, typed as ModInputTIT so its per-center indexer can be reached. It
        /// is null when Input is some other type, and UpdateColumn then leaves every per-center
        /// slot empty.
        /// </summary>
        private readonly ModInputTIT _input;

        #endregion

        #region Constructor

        public ModInputTitViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
            : base(input, currentMeterings)
        {
            // The as-cast never throws. A mismatched input type only yields null, which
            // UpdateColumn checks before it indexes.
            _input = Input as ModInputTIT;
            // Every property change on the wrapped input reaches OnUpdateProperties. The
            // subscription keeps a reference from Input to this view model until Dispose removes
            // it.
            Input.PropertyChanged += _input_PropertyChanged;
        }

        #endregion

        #region IDispose

        public override void Dispose()
        {
            // Base disposal runs first, then the handler added in the constructor is detached.
            // After Dispose returns, changes on Input no longer call OnUpdateProperties.
            base.Dispose();
            Input.PropertyChanged -= _input_PropertyChanged;
        }

        #endregion

        #region Public properties

        /// <summary>
        ///     Номер канала ТОИ для отображения на вкладке
        /// </summary>
        public OIDNumeric OidNumeric
        {
            // Recomputed from the base class's Toi on every read. Nothing is cached, and this
            // class raises no change notification for it.
            get { return OIDNumeric.FromToi(Toi); }
        }

        /// <summary>
        ///     Выходной диапазон датчика
        /// </summary>
        public IPropertyBase OutputRangeOfSensor
        {
            // Returns the property object itself rather than its value, so the view works on that
            // object directly and this class raises no notification for it.
            get { return Input.Properties.OutputRangeOfSensor; }
        }

        /// <summary>
        ///     Преобразование в технические единицы
        /// </summary>
        public bool TransformationEu
        {
            // Unboxes Value directly, so the underlying property must hold a boxed bool; a null or
            // any other type makes the read throw.
            get { return (bool) Input.Properties.TransformationEU.Value; }
            set
            {
                // The model is written first so that the notification and OnUpdateProperties that
                // follow see the new value.
                Input.Properties.TransformationEU.Set(value);
                RaisePropertyChanged(() => TransformationEu);
                OnUpdateProperties();
            }
        }

        /// <summary>
        ///     Измеряемая величина
        /// </summary>
        public string MeasureUnit
        {
            // The getter reads ValueDescription, the descriptive text, rather than Value. The
            // setter hands the raw text to Set, which decides how it is stored.
            get { return Input.Properties.MeasureUnit.ValueDescription; }
            set
            {
                Input.Properties.MeasureUnit.Set(value);
                RaisePropertyChanged(() => MeasureUnit);
                OnUpdateProperties();
            }
        }

        /// <summary>
        ///     Группы уставок/защит
        /// </summary>
        public override Dictionary<int, string> Groups
        {
            get
            {
                // Without a controller, a new empty dictionary is returned on each read, so
                // bindings get no groups instead of null. Otherwise the controller's own
                // dictionary instance is handed out.
                if (Input.Controller == null)
                    return new Dictionary<int, string>();
                return Input.Controller.Groups;
            }
        }

        /// <summary>
        ///     Погрешность измерений
        /// </summary>
        public IPropertyBase Inaccuracy
        {
            // A pass-through like OutputRangeOfSensor: the object from Input.Properties is
            // returned as is, with no notification from this class.
            get { return Input.Properties.Inaccuracy; }
        }

        /// <summary>
        ///     Минимальное значение входного сигнала
        /// </summary>
        public IPropertyBase MinimumInput
        {
            get { return Input.Properties.MinimumInput; }
        }

        /// <summary>
        ///     Максимальное значение входного сигнала
        /// </summary>
        public IPropertyBase MaximumInput
        {
            get { return Input.Properties.MaximumInput; }
        }

        /// <summary>
        ///     Приоритет очередности отображения аналоговых параметров на дисплее
        /// </summary>
        public IPropertyBase PriorityQueue
        {
            get { return Input.Properties.PriorityQueue; }
        }

        /// <summary>
        ///     Общая для всех центров. Маской вычислительных центров
        /// </summary>
        public uint MaskGroups
        {
            // Read straight from Input on every access; no copy is kept in this view model.
            get { return Input.MaskGroups; }
            set
            {
                Input.MaskGroups = value;
                RaisePropertyChanged(() => MaskGroups);
                // SelectedMaskGroups is derived from MaskGroups, so it must be announced here too,
                // or the summary text in the view would stay stale.
                RaisePropertyChanged(() => SelectedMaskGroups);
                OnUpdateProperties();
            }
        }

        /// <summary>
        ///     Строковое представление, выбраных центров
        /// </summary>
        public string SelectedMaskGroups
        {
            get
            {
                // The text starts empty, and an index is appended only for a set flag, with ", "
                // between entries and none before the first.
                var str = string.Empty;
                // The flags come from MasksCenters.ArrayToMaskGroups. Position i in that sequence
                // stands for center i, and the loop reads it through Count and ElementAt.
                var boolArray = MasksCenters.ArrayToMaskGroups(MaskGroups);
                // Trace: for flags true, false, true followed by false, the first pass gives "0",
                // the third pass gives "0, 2", and the rest add nothing.
                for (var i = 0; i < boolArray.Count(); i++)
                    if (boolArray.ElementAt(i))
                        str = string.IsNullOrEmpty(str) 
                            ? i.ToString() 
                            : string.Format(str + ", " + i.ToString());
                // Only the low byte of the mask decides whether the list is shown. A mask of 0x100
                // casts to 0, so the not-selected text is returned whatever the loop built.
                if ((byte)MaskGroups != 0x0)
                {
                    return str;
                }
                // Localised placeholder returned when the low byte of the mask is zero.
                return Resources.CentersDoesNotSelected;
            }
        }

        /// <summary>
        ///     Период выдачи результатов измерения
        /// </summary>
        public IPropertyBase PeriodMeasure
        {
            // Pass-through of the model property object; edits go to the model without
            // notification from this class.
            get { return Input.Properties.PeriodMeasure; }
        }

        /// <summary>
        ///     Порог подавления по времени
        /// </summary>
        public IPropertyBase TimeSuppressionThreshold
        {
            get { return Input.Properties.TimeSuppressionThreshold; }
        }

        /// <summary>
        ///     Постоянная времени фильтра для снятия низких частот на входе
        /// </summary>
        public IPropertyBase FilterTime
        {
            get { return Input.Properties.FilterTime; }
        }
       /// <summary>
       /// Adds the unit name only when the description parses as a whole Int32. "20" becomes "20",
       /// a space and the unit's name, while "1.5", an empty string or other text is returned
       /// unchanged. The parsed number is not used further.
       /// </summary>
       public string DisplayFilterTime { get
           {
               int num;
               if (!Int32.TryParse(FilterTime.ValueDescription, out num))
                   return FilterTime.ValueDescription;
               // Reaches FilterTime.Definition.Unit.Name, so a numeric description needs a
               // definition with a unit attached.
               return string.Format(@"{0} {1}", FilterTime.ValueDescription, FilterTime.Definition.Unit.Name);
           } }
       /// <summary>
       /// Returned as the property object from Input.Properties, with no formatted variant like
       /// DisplayFilterTime.
       /// </summary>
       public IPropertyBase AveragingTime
       {
           get { return Input.Properties.AveragingTime; }
       }
        /// <summary>
        /// Module-level deviation from Input.Properties. It is distinct from the per-center values
        /// in DeviationPu, which come from each center object's own Properties.
        /// </summary>
        public IPropertyBase Deviation
        {
            get { return Input.Properties.Deviation; }
        }
        /// <summary>
        /// Время подавления отбраковки
        /// </summary>
        public IPropertyBase TimeSuppressionOfRejection
        {
            // Pass-through like the others; the view edits the returned property object.
            get { return Input.Properties.TimeSuppressionOfRejection; }
        }

        /// <summary>
        ///     Погрешность каждого центра
        /// </summary>
        public IPropertyBase[] DeviationPu
        {
            get
            {
                // Built lazily: the first read with no array calls UpdateColumn, which fills all
                // six per-center arrays at once, so the other array getters then find theirs
                // already set. UpdateColumn also raises notifications for these arrays, so such a
                // read can fire PropertyChanged.
                if (_deviationPu == null)
                {
                    UpdateColumn();
                }
                return _deviationPu;
            }
        }

        /// <summary>
        ///     Порог1 каждого центра
        /// </summary>
        public IPropertyBase[] Threshold1Pu
        {
            get
            {
                // Same lazy path as DeviationPu; whichever array is read first builds all six.
                if (_threshold1Pu == null)
                {
                    UpdateColumn();
                }
                return _threshold1Pu;
            }
        }

        /// <summary>
        ///     Порог2 каждого центра
        /// </summary>
        public IPropertyBase[] Threshold2Pu
        {
            get
            {
                // Null here means UpdateColumn has not run yet, not that the center list is empty;
                // an empty list still yields an eight-slot array of nulls.
                if (_threshold2Pu == null)
                {
                    UpdateColumn();
                }
                return _threshold2Pu;
            }
        }

        /// <summary>
        ///     Порог3 каждого центра
        /// </summary>
        public IPropertyBase[] Threshold3Pu
        {
            get
            {
                if (_threshold3Pu == null)
                {
                    UpdateColumn();
                }
                return _threshold3Pu;
            }
        }

        /// <summary>
        ///     Порог4 каждого центра
        /// </summary>
        public IPropertyBase[] Threshold4Pu
        {
            get
            {
                if (_threshold4Pu == null)
                {
                    UpdateColumn();
                }
                return _threshold4Pu;
            }
        }

        /// <summary>
        ///     Коэффициент каждого центра
        /// </summary>
        public IPropertyBase[] CoefficientPu
        {
            get
            {
                // Last lazy getter; once any one of the six has been read, none of them triggers
                // UpdateColumn again until it is called directly.
                if (_coefficientPu == null)
                {
                    UpdateColumn();
                }
                return _coefficientPu;
            }
        }
        #endregion

        #region PUs

        /// <summary>
        /// Погрешность каждого центра
        /// </summary>
        private IPropertyBase[] _deviationPu;

        /// <summary>
        ///     Порог1 каждого центра
        /// </summary>
        private IPropertyBase[] _threshold1Pu;

        /// <summary>
        ///     Порог2 каждого центра
        /// </summary>
        private IPropertyBase[] _threshold2Pu;

        /// <summary>
        ///     Порог3 каждого центра
        /// </summary>
        private IPropertyBase[] _threshold3Pu;

        /// <summary>
        ///     Порог4 каждого центра
        /// </summary>
        private IPropertyBase[] _threshold4Pu;

        /// <summary>
        ///     Коэффициент каждого центра
        /// </summary>
        private IPropertyBase[] _coefficientPu;
        #region UpDate
        /// <summary>
        /// Rebuilds the six per-center lookup arrays from Input.Centers after the base rebuild,
        /// then notifies bindings. Each array has eight slots, indices 0 to 7, the same range the
        /// Bad* checks accept. Slots for centers that are absent, skipped or lacking a per-center
        /// object stay null.
        /// </summary>
        public override void UpdateColumn()
        {
            // The base rebuild runs before the arrays here are replaced.
            base.UpdateColumn();
            // Fresh arrays replace any previous ones, so a center that has disappeared since the
            // last call leaves no old property behind.
            _deviationPu = new IPropertyBase[8];
            _threshold1Pu = new IPropertyBase[8];
            _threshold2Pu = new IPropertyBase[8];
            _threshold3Pu = new IPropertyBase[8];
            _threshold4Pu = new IPropertyBase[8];
            _coefficientPu = new IPropertyBase[8];
            foreach (var center in Input.Centers)
            {
                // NumberSection is narrowed to short before the range check; a center numbered 3
                // fills slot 3 in every array.
                short centerNum = (short)center.NumberSection;
                // A slot is filled only for a non-negative number below KP.MaxChannels() and only
                // when Input is really a ModInputTIT. Any other center is skipped without an
                // error.
                if (centerNum >= 0 && centerNum < KP.MaxChannels() && _input != null)
                {
                    // The _input indexer is queried for each center number, and a null result
                    // leaves the slot null, which the Bad* checks then report as unavailable. The
                    // entries depend only on the number, so two centers sharing a number write the
                    // same values.
                    _deviationPu[centerNum] = _input[centerNum] == null ? null : _input[centerNum].Properties.Deviation;
                    _threshold1Pu[centerNum] = _input[centerNum] == null ? null : _input[centerNum].Properties.Threshold1;
                    _threshold2Pu[centerNum] = _input[centerNum] == null ? null : _input[centerNum].Properties.Threshold2;
                    _threshold3Pu[centerNum] = _input[centerNum] == null ? null : _input[centerNum].Properties.Threshold3;
                    _threshold4Pu[centerNum] = _input[centerNum] == null ? null : _input[centerNum].Properties.Threshold4;
                    _coefficientPu[centerNum] = _input[centerNum] == null ? null : _input[centerNum].Properties.Coefficient;
                }
            }
            // Notifications come after the rebuild so that bindings re-read the new arrays.
            // MeasurementID and the PeriodMeasurePu0 to Pu7 ValueUnit properties belong to the
            // base class and are refreshed at the same time.
            RaisePropertyChanged(() => MeasurementID);
            RaisePropertyChanged(() => DeviationPu);
            RaisePropertyChanged(() => Threshold1Pu);
            RaisePropertyChanged(() => Threshold2Pu);
            RaisePropertyChanged(() => Threshold3Pu);
            RaisePropertyChanged(() => Threshold4Pu);
            RaisePropertyChanged(() => CoefficientPu);
            RaisePropertyChanged(() => PeriodMeasurePu0ValueUnit);
            RaisePropertyChanged(() => PeriodMeasurePu1ValueUnit);
            RaisePropertyChanged(() => PeriodMeasurePu2ValueUnit);
            RaisePropertyChanged(() => PeriodMeasurePu3ValueUnit);
            RaisePropertyChanged(() => PeriodMeasurePu4ValueUnit);
            RaisePropertyChanged(() => PeriodMeasurePu5ValueUnit);
            RaisePropertyChanged(() => PeriodMeasurePu6ValueUnit);
            RaisePropertyChanged(() => PeriodMeasurePu7ValueUnit);
        }
        #endregion
        #region events
        /// <summary>
        /// Ignores the sender and the property name: any change on Input triggers
        /// OnUpdateProperties.
        /// </summary>
        private void _input_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnUpdateProperties();
        }


        #endregion
        #endregion
        #region PU0-PU7

        #region Threshold1 Pu0-Pu7 bad

        /// <summary>
        ///     Флаг недоступности свойство центра  Threshold1 порога измерения
        /// </summary>
        /// <param name="centerNum">Номер центра(0-7)</param>
        /// <returns>Если true - свойства не данного центра недоступны или не существуют</returns>
        public bool BadThreshold1Pu(int centerNum)
        {
            // Numbers outside 0 to 7 are rejected before any indexing. Otherwise the slot is bad
            // if the arrays are not built yet, the slot is null, or the threshold is not Assigned.
            // This check never calls UpdateColumn, so until something builds the arrays every
            // center counts as unavailable.
            if (centerNum > 7 || centerNum < 0)
                return true;
            // The length test guards the index against a short array. Arrays built by UpdateColumn
            // always have eight slots, so there it passes for every number from 0 to 7.
            return _threshold1Pu == null || _threshold1Pu.Length < (centerNum + 1) || _threshold1Pu[centerNum] == null ||
                   !_threshold1Pu[centerNum].Assigned;
        }

        #endregion

        #region ValueUnit заведомо не существующих центров

        /// <summary>
        ///     Threshold1 Пороги измерения Pu0-Pu7 измерения параметра
        /// </summary>
        public string Threshold1Pu0ValueUnit
        {
            // Reading an unavailable center gives an empty string instead of throwing, so the view
            // shows a blank for a missing center.
            get { return !BadThreshold1Pu(0x0) ? _threshold1Pu[0x0].ValueUnit : string.Empty; }
            set
            {
                // A write to an unavailable center is dropped silently; nothing is stored and no
                // error is raised.
                if (BadThreshold1Pu(0x0))
                    return;
                // The text goes to Value, not ValueUnit, so the property object interprets it.
                // This setter raises no PropertyChanged and does not call OnUpdateProperties.
                _threshold1Pu[0x0].Value = value;
            }
        }

        /// <summary>
        ///     Threshold1 Пороги измерения Pu1-Pu7 измерения параметра
        /// </summary>
        public string Threshold1Pu1ValueUnit
        {
            // Same guard-then-read pattern as center 0, bound to slot 1 of the Threshold1 array.
            get { return !BadThreshold1Pu(0x1) ? _threshold1Pu[0x1].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold1Pu(0x1))
                    return;
                _threshold1Pu[0x1].Value = value;
            }
        }

        /// <summary>
        ///     Threshold1 Пороги измерения Pu2-Pu7 измерения параметра
        /// </summary>
        public string Threshold1Pu2ValueUnit
        {
            get { return !BadThreshold1Pu(0x2) ? _threshold1Pu[0x2].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold1Pu(0x2))
                    return;
                _threshold1Pu[0x2].Value = value;
            }
        }

        /// <summary>
        ///     Пороги измерения Threshold1 Pu3-Pu7 измерения параметра
        /// </summary>
        public string Threshold1Pu3ValueUnit
        {
            get { return !BadThreshold1Pu(0x3) ? _threshold1Pu[0x3].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold1Pu(0x3))
                    return;
                _threshold1Pu[0x3].Value = value;
            }
        }

        /// <summary>
        ///     Threshold1 Пороги измерения Pu4-Pu7 измерения параметра
        /// </summary>
        public string Threshold1Pu4ValueUnit
        {
            get { return !BadThreshold1Pu(0x4) ? _threshold1Pu[0x4].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold1Pu(0x4))
                    return;
                _threshold1Pu[0x4].Value = value;
            }
        }

        /// <summary>
        ///     Threshold1 Пороги измерения Pu5-Pu7 измерения параметра
        /// </summary>
        public string Threshold1Pu5ValueUnit
        {
            get { return !BadThreshold1Pu(0x5) ? _threshold1Pu[0x5].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold1Pu(0x5))
                    return;
                _threshold1Pu[0x5].Value = value;
            }
        }

        /// <summary>
        ///     Пороги измерения Threshold1 Pu6-Pu7 измерения параметра
        /// </summary>
        public string Threshold1Pu6ValueUnit
        {
            get { return !BadThreshold1Pu(0x6) ? _threshold1Pu[0x6].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold1Pu(0x6))
                    return;
                _threshold1Pu[0x6].Value = value;
            }
        }

        /// <summary>
        ///     Пороги измерения Threshold1 Pu7 измерения параметра
        /// </summary>
        public string Threshold1Pu7ValueUnit
        {
            // Slot 7 is the last one: the upper bound of 7 in the Bad check and the eight-slot
            // arrays meet here.
            get { return !BadThreshold1Pu(0x7) ? _threshold1Pu[0x7].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold1Pu(0x7))
                    return;
                _threshold1Pu[0x7].Value = value;
            }
        }

        #endregion

        #region Threshold2 Pu0-Pu7 bad

        /// <summary>
        ///     Флаг недоступности свойство центра  Threshold2 порога измерения
        /// </summary>
        /// <param name="centerNum">Номер центра(0-7)</param>
        /// <returns>Если true - свойства не данного центра недоступны или не существуют</returns>
        public bool BadThreshold2Pu(int centerNum)
        {
            // Same rule as for Threshold1, applied to the Threshold2 array: an out-of-range
            // number, an unbuilt array, a null slot or an unassigned threshold all count as
            // unavailable.
            if (centerNum > 7 || centerNum < 0)
                return true;
            return _threshold2Pu == null || _threshold2Pu.Length < (centerNum + 1) || _threshold2Pu[centerNum] == null ||
                   !_threshold2Pu[centerNum].Assigned;
        }

        #endregion

        #region ValueUnit заведомо не существующих центров

        /// <summary>
        ///     Threshold2 Пороги измерения Pu0-Pu7 измерения параметра
        /// </summary>
        public string Threshold2Pu0ValueUnit
        {
            // Pattern for every Threshold2 entry: blank when unavailable, otherwise the ValueUnit
            // of that center's own Threshold2 property.
            get { return !BadThreshold2Pu(0x0) ? _threshold2Pu[0x0].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold2Pu(0x0))
                    return;
                // As with Threshold1, the value is written without a notification, so a second
                // binding to this property is not told of the change.
                _threshold2Pu[0x0].Value = value;
            }
        }

        /// <summary>
        ///     Threshold2 Пороги измерения Pu1-Pu7 измерения параметра
        /// </summary>
        public string Threshold2Pu1ValueUnit
        {
            get { return !BadThreshold2Pu(0x1) ? _threshold2Pu[0x1].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold2Pu(0x1))
                    return;
                _threshold2Pu[0x1].Value = value;
            }
        }

        /// <summary>
        ///     Threshold2 Пороги измерения Pu2-Pu7 измерения параметра
        /// </summary>
        public string Threshold2Pu2ValueUnit
        {
            get { return !BadThreshold2Pu(0x2) ? _threshold2Pu[0x2].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold2Pu(0x2))
                    return;
                _threshold2Pu[0x2].Value = value;
            }
        }

        /// <summary>
        ///     Пороги измерения Threshold2 Pu3-Pu7 измерения параметра
        /// </summary>
        public string Threshold2Pu3ValueUnit
        {
            get { return !BadThreshold2Pu(0x3) ? _threshold2Pu[0x3].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold2Pu(0x3))
                    return;
                _threshold2Pu[0x3].Value = value;
            }
        }

        /// <summary>
        ///     Threshold2 Пороги измерения Pu4-Pu7 измерения параметра
        /// </summary>
        public string Threshold2Pu4ValueUnit
        {
            get { return !BadThreshold2Pu(0x4) ? _threshold2Pu[0x4].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold2Pu(0x4))
                    return;
                _threshold2Pu[0x4].Value = value;
            }
        }

        /// <summary>
        ///     Threshold2 Пороги измерения Pu5-Pu7 измерения параметра
        /// </summary>
        public string Threshold2Pu5ValueUnit
        {
            get { return !BadThreshold2Pu(0x5) ? _threshold2Pu[0x5].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold2Pu(0x5))
                    return;
                _threshold2Pu[0x5].Value = value;
            }
        }

        /// <summary>
        ///     Пороги измерения Threshold2 Pu6-Pu7 измерения параметра
        /// </summary>
        public string Threshold2Pu6ValueUnit
        {
            get { return !BadThreshold2Pu(0x6) ? _threshold2Pu[0x6].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold2Pu(0x6))
                    return;
                _threshold2Pu[0x6].Value = value;
            }
        }

        /// <summary>
        ///     Пороги измерения Threshold2 Pu7 измерения параметра
        /// </summary>
        public string Threshold2Pu7ValueUnit
        {
            get { return !BadThreshold2Pu(0x7) ? _threshold2Pu[0x7].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold2Pu(0x7))
                    return;
                _threshold2Pu[0x7].Value = value;
            }
        }

        #endregion

        #region Threshold3 Pu0-Pu7 bad

        /// <summary>
        ///     Флаг недоступности свойство центра  Threshold3 порога измерения
        /// </summary>
        /// <param name="centerNum">Номер центра(0-7)</param>
        /// <returns>Если true - свойства не данного центра недоступны или не существуют</returns>
        public bool BadThreshold3Pu(int centerNum)
        {
            // Threshold3 follows the same four-part availability rule, including the Assigned
            // test.
            if (centerNum > 7 || centerNum < 0)
                return true;
            return _threshold3Pu == null || _threshold3Pu.Length < (centerNum + 1) || _threshold3Pu[centerNum] == null ||
                   !_threshold3Pu[centerNum].Assigned;
        }

        #endregion

        #region ValueUnit заведомо не существующих центров

        /// <summary>
        ///     Threshold3 Пороги измерения Pu0-Pu7 измерения параметра
        /// </summary>
        public string Threshold3Pu0ValueUnit
        {
            // Blank for center 0 until UpdateColumn has run and center 0 has an assigned
            // Threshold3.
            get { return !BadThreshold3Pu(0x0) ? _threshold3Pu[0x0].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold3Pu(0x0))
                    return;
                _threshold3Pu[0x0].Value = value;
            }
        }

        /// <summary>
        ///     Threshold3 Пороги измерения Pu1-Pu7 измерения параметра
        /// </summary>
        public string Threshold3Pu1ValueUnit
        {
            get { return !BadThreshold3Pu(0x1) ? _threshold3Pu[0x1].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold3Pu(0x1))
                    return;
                _threshold3Pu[0x1].Value = value;
            }
        }

        /// <summary>
        ///     Threshold3 Пороги измерения Pu2-Pu7 измерения параметра
        /// </summary>
        public string Threshold3Pu2ValueUnit
        {
            get { return !BadThreshold3Pu(0x2) ? _threshold3Pu[0x2].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold3Pu(0x2))
                    return;
                _threshold3Pu[0x2].Value = value;
            }
        }

        /// <summary>
        ///     Пороги измерения Threshold3 Pu3-Pu7 измерения параметра
        /// </summary>
        public string Threshold3Pu3ValueUnit
        {
            get { return !BadThreshold3Pu(0x3) ? _threshold3Pu[0x3].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold3Pu(0x3))
                    return;
                _threshold3Pu[0x3].Value = value;
            }
        }

        /// <summary>
        ///     Threshold3 Пороги измерения Pu4-Pu7 измерения параметра
        /// </summary>
        public string Threshold3Pu4ValueUnit
        {
            get { return !BadThreshold3Pu(0x4) ? _threshold3Pu[0x4].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold3Pu(0x4))
                    return;
                _threshold3Pu[0x4].Value = value;
            }
        }

        /// <summary>
        ///     Threshold3 Пороги измерения Pu5-Pu7 измерения параметра
        /// </summary>
        public string Threshold3Pu5ValueUnit
        {
            get { return !BadThreshold3Pu(0x5) ? _threshold3Pu[0x5].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold3Pu(0x5))
                    return;
                _threshold3Pu[0x5].Value = value;
            }
        }

        /// <summary>
        ///     Пороги измерения Threshold3 Pu6-Pu7 измерения параметра
        /// </summary>
        public string Threshold3Pu6ValueUnit
        {
            get { return !BadThreshold3Pu(0x6) ? _threshold3Pu[0x6].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold3Pu(0x6))
                    return;
                _threshold3Pu[0x6].Value = value;
            }
        }

        /// <summary>
        ///     Пороги измерения Threshold3 Pu7 измерения параметра
        /// </summary>
        public string Threshold3Pu7ValueUnit
        {
            get { return !BadThreshold3Pu(0x7) ? _threshold3Pu[0x7].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold3Pu(0x7))
                    return;
                _threshold3Pu[0x7].Value = value;
            }
        }

        #endregion

        #region Threshold4 Pu0-Pu7 bad

        /// <summary>
        ///     Флаг недоступности свойство центра  Threshold4 порога измерения
        /// </summary>
        /// <param name="centerNum">Номер центра(0-7)</param>
        /// <returns>Если true - свойства не данного центра недоступны или не существуют</returns>
        public bool BadThreshold4Pu(int centerNum)
        {
            // Threshold4 uses the same rule; its array is filled in the same UpdateColumn pass as
            // the other five.
            if (centerNum > 7 || centerNum < 0)
                return true;
            return _threshold4Pu == null || _threshold4Pu.Length < (centerNum + 1) || _threshold4Pu[centerNum] == null ||
                   !_threshold4Pu[centerNum].Assigned;
        }

        #endregion

        #region ValueUnit заведомо не существующих центров

        /// <summary>
        ///     Threshold4 Пороги измерения Pu0-Pu7 измерения параметра
        /// </summary>
        public string Threshold4Pu0ValueUnit
        {
            // Reads the Threshold4 of center 0 from the array; the getter never rebuilds the
            // array.
            get { return !BadThreshold4Pu(0x0) ? _threshold4Pu[0x0].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold4Pu(0x0))
                    return;
                _threshold4Pu[0x0].Value = value;
            }
        }

        /// <summary>
        ///     Threshold4 Пороги измерения Pu1-Pu7 измерения параметра
        /// </summary>
        public string Threshold4Pu1ValueUnit
        {
            get { return !BadThreshold4Pu(0x1) ? _threshold4Pu[0x1].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold4Pu(0x1))
                    return;
                _threshold4Pu[0x1].Value = value;
            }
        }

        /// <summary>
        ///     Threshold4 Пороги измерения Pu2-Pu7 измерения параметра
        /// </summary>
        public string Threshold4Pu2ValueUnit
        {
            get { return !BadThreshold4Pu(0x2) ? _threshold4Pu[0x2].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold4Pu(0x2))
                    return;
                _threshold4Pu[0x2].Value = value;
            }
        }

        /// <summary>
        ///     Пороги измерения Threshold4 Pu3-Pu7 измерения параметра
        /// </summary>
        public string Threshold4Pu3ValueUnit
        {
            get { return !BadThreshold4Pu(0x3) ? _threshold4Pu[0x3].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold4Pu(0x3))
                    return;
                _threshold4Pu[0x3].Value = value;
            }
        }

        /// <summary>
        ///     Threshold4 Пороги измерения Pu4-Pu7 измерения параметра
        /// </summary>
        public string Threshold4Pu4ValueUnit
        {
            get { return !BadThreshold4Pu(0x4) ? _threshold4Pu[0x4].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold4Pu(0x4))
                    return;
                _threshold4Pu[0x4].Value = value;
            }
        }

        /// <summary>
        ///     Threshold4 Пороги измерения Pu5-Pu7 измерения параметра
        /// </summary>
        public string Threshold4Pu5ValueUnit
        {
            get { return !BadThreshold4Pu(0x5) ? _threshold4Pu[0x5].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold4Pu(0x5))
                    return;
                _threshold4Pu[0x5].Value = value;
            }
        }

        /// <summary>
        ///     Пороги измерения Threshold4 Pu6-Pu7 измерения параметра
        /// </summary>
        public string Threshold4Pu6ValueUnit
        {
            get { return !BadThreshold4Pu(0x6) ? _threshold4Pu[0x6].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold4Pu(0x6))
                    return;
                _threshold4Pu[0x6].Value = value;
            }
        }

        /// <summary>
        ///     Пороги измерения Threshold4 Pu7 измерения параметра
        /// </summary>
        public string Threshold4Pu7ValueUnit
        {
            get { return !BadThreshold4Pu(0x7) ? _threshold4Pu[0x7].ValueUnit : string.Empty; }
            set
            {
                if (BadThreshold4Pu(0x7))
                    return;
                // Writes to the last Threshold4 slot only after the guard has confirmed the slot
                // exists and is assigned.
                _threshold4Pu[0x7].Value = value;
            }
        }

        #endregion

        #region Deviation Pu0-Pu7 bad

        /// <summary>
        ///     Флаг недоступности свойство центра  Deviation  погрешности измерений
        /// </summary>
        /// <param name="centerNum">Номер центра(0-7)</param>
        /// <returns>Если true - свойство не данного центра недоступно или не существует</returns>
        public bool BadDeviationPu(int centerNum)
        {
            // Unlike the threshold checks, there is no Assigned test here. A non-null deviation
            // slot counts as available whether or not it is assigned, so its ValueUnit is shown
            // and writes go through.
            if (centerNum > 7 || centerNum < 0)
                return true;
            
            return _deviationPu == null || _deviationPu.Length < (centerNum + 1) || _deviationPu[centerNum] == null;
        }

        #endregion

        #region ValueUnit заведомо не существующих центров

        /// <summary>
        ///     Deviation Погрешности измерений Pu0-Pu7 измерения параметра
        /// </summary>
        public string DeviationPu0ValueUnit
        {
            // Shows the deviation of center 0 taken from _input[0].Properties, not the
            // module-level Deviation property.
            get { return !BadDeviationPu(0x0) ? _deviationPu[0x0].ValueUnit : string.Empty; }
            set
            {
                if (BadDeviationPu(0x0))
                    return;
                // Stores the text in the center's own deviation property; the module-level
                // Deviation is left untouched.
                _deviationPu[0x0].Value = value;
            }
        }

        /// <summary>
        ///     Deviation Погрешности измерений Pu1-Pu7 измерения параметра
        /// </summary>
        public string DeviationPu1ValueUnit
        {
            get { return !BadDeviationPu(0x1) ? _deviationPu[0x1].ValueUnit : string.Empty; }
            set
            {
                if (BadDeviationPu(0x1))
                    return;
                _deviationPu[0x1].Value = value;
            }
        }

        /// <summary>
        ///     Deviation Погрешности измерений Pu2-Pu7 измерения параметра
        /// </summary>
        public string DeviationPu2ValueUnit
        {
            get { return !BadDeviationPu(0x2) ? _deviationPu[0x2].ValueUnit : string.Empty; }
            set
            {
                if (BadDeviationPu(0x2))
                    return;
                _deviationPu[0x2].Value = value;
            }
        }

        /// <summary>
        ///     Погрешности измерений Deviation Pu3-Pu7 измерения параметра
        /// </summary>
        public string DeviationPu3ValueUnit
        {
            get { return !BadDeviationPu(0x3) ? _deviationPu[0x3].ValueUnit : string.Empty; }
            set
            {
                if (BadDeviationPu(0x3))
                    return;
                _deviationPu[0x3].Value = value;
            }
        }

        /// <summary>
        ///     Deviation Погрешности измерений Pu4-Pu7 измерения параметра
        /// </summary>
        public string DeviationPu4ValueUnit
        {
            get { return !BadDeviationPu(0x4) ? _deviationPu[0x4].ValueUnit : string.Empty; }
            set
            {
                if (BadDeviationPu(0x4))
                    return;
                _deviationPu[0x4].Value = value;
            }
        }

        /// <summary>
        ///     Deviation Погрешности измерений Pu5-Pu7 измерения параметра
        /// </summary>
        public string DeviationPu5ValueUnit
        {
            get { return !BadDeviationPu(0x5) ? _deviationPu[0x5].ValueUnit : string.Empty; }
            set
            {
                if (BadDeviationPu(0x5))
                    return;
                _deviationPu[0x5].Value = value;
            }
        }

        /// <summary>
        ///     Погрешности измерений Deviation Pu6-Pu7 измерения параметра
        /// </summary>
        public string DeviationPu6ValueUnit
        {
            get { return !BadDeviationPu(0x6) ? _deviationPu[0x6].ValueUnit : string.Empty; }
            set
            {
                if (BadDeviationPu(0x6))
                    return;
                _deviationPu[0x6].Value = value;
            }
        }

        /// <summary>
        ///     Deviation Погрешности измерений Pu7 измерения параметра
        /// </summary>
        public string DeviationPu7ValueUnit
        {
            get { return !BadDeviationPu(0x7) ? _deviationPu[0x7].ValueUnit : string.Empty; }
            set
            {
                if (BadDeviationPu(0x7))
                    return;
                // Last deviation slot; as with the other slots here, an unassigned but present
                // property still accepts the value.
                _deviationPu[0x7].Value = value;
            }
        }

        #endregion

        #region Coefficient Pu0-Pu7 bad

        /// <summary>
        ///     Флаг недоступности свойство центра  Coefficient коэффициента
        /// </summary>
        /// <param name="centerNum">Номер центра(0-7)</param>
        /// <returns>Если true - свойство не данного центра недоступно или не существует</returns>
        public bool BadCoefficientPu(int centerNum)
        {
            // Like the deviation check, this one ignores Assigned. Only the range, a built array
            // and a non-null slot decide.
            if (centerNum > 7 || centerNum < 0)
                return true;
            return _coefficientPu == null || _coefficientPu.Length < (centerNum + 1) ||
                   _coefficientPu[centerNum] == null;
        }

        #endregion

        #region ValueUnit заведомо не существующих центров

        /// <summary>
        ///     Coefficient Коэффициенты Pu0-Pu7 измерения параметра
        /// </summary>
        public string CoefficientPu0ValueUnit
        {
            // Coefficient of center 0. If Input.Centers has no center numbered 0, the slot stays
            // null and the text is empty.
            get { return !BadCoefficientPu(0x0) ? _coefficientPu[0x0].ValueUnit : string.Empty; }
            set
            {
                if (BadCoefficientPu(0x0))
                    return;
                // Hands the text to the coefficient's Value; the property object interprets it,
                // and this setter does nothing else.
                _coefficientPu[0x0].Value = value;
            }
        }

        /// <summary>
        ///     CoefficientPu1 Коэффициенты Pu1-Pu7 измерения параметра
        /// </summary>
        public string CoefficientPu1ValueUnit
        {
            get { return !BadCoefficientPu(0x1) ? _coefficientPu[0x1].ValueUnit : string.Empty; }
            set
            {
                if (BadCoefficientPu(0x1))
                    return;
                _coefficientPu[0x1].Value = value;
            }
        }

        /// <summary>
        ///     CoefficientPu2 Коэффициенты Pu2-Pu7 измерения параметра
        /// </summary>
        public string CoefficientPu2ValueUnit
        {
            get { return !BadCoefficientPu(0x2) ? _coefficientPu[0x2].ValueUnit : string.Empty; }
            set
            {
                if (BadCoefficientPu(0x2))
                    return;
                _coefficientPu[0x2].Value = value;
            }
        }

        /// <summary>
        ///     Коэффициенты Coefficient Pu3-Pu7 измерения параметра
        /// </summary>
        public string CoefficientPu3ValueUnit
        {
            get { return !BadCoefficientPu(0x3) ? _coefficientPu[0x3].ValueUnit : string.Empty; }
            set
            {
                if (BadCoefficientPu(0x3))
                    return;
                _coefficientPu[0x3].Value = value;
            }
        }

        /// <summary>
        ///     Coefficient Коэффициенты Pu4-Pu7 измерения параметра
        /// </summary>
        public string CoefficientPu4ValueUnit
        {
            get { return !BadCoefficientPu(0x4) ? _coefficientPu[0x4].ValueUnit : string.Empty; }
            set
            {
                if (BadCoefficientPu(0x4))
                    return;
                _coefficientPu[0x4].Value = value;
            }
        }

        /// <summary>
        ///     Coefficient Коэффициенты Pu5-Pu7 измерения параметра
        /// </summary>
        public string CoefficientPu5ValueUnit
        {
            get { return !BadCoefficientPu(0x5) ? _coefficientPu[0x5].ValueUnit : string.Empty; }
            set
            {
                if (BadCoefficientPu(0x5))
                    return;
                _coefficientPu[0x5].Value = value;
            }
        }

        /// <summary>
        ///     Коэффициенты Coefficient Pu6-Pu7 измерения параметра
        /// </summary>
        public string CoefficientPu6ValueUnit
        {
            get { return !BadCoefficientPu(0x6) ? _coefficientPu[0x6].ValueUnit : string.Empty; }
            set
            {
                if (BadCoefficientPu(0x6))
                    return;
                _coefficientPu[0x6].Value = value;
            }
        }

        /// <summary>
        ///     Coefficient Коэффициенты Pu7 измерения параметра
        /// </summary>
        public string CoefficientPu7ValueUnit
        {
            // Last per-center entry. A center numbered 8 or more gets no property here, because
            // every Bad check caps the index at 7.
            get { return !BadCoefficientPu(0x7) ? _coefficientPu[0x7].ValueUnit : string.Empty; }
            set
            {
                if (BadCoefficientPu(0x7))
                    return;
                _coefficientPu[0x7].Value = value;
            }
        }

        #endregion

        #endregion
    }
}
