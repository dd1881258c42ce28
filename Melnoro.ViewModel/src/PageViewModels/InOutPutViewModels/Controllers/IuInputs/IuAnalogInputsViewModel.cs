/*
 * Builds the grid rows for IU analog inputs, pairing each input with a per-meter Calculator
 * configured from its meter's settings. Each read of Input first syncs the calculator cache with
 * CurrentMeters, then wraps every input of ASDU or Unknown station meters in an
 * IuAnalogInputViewModel carrying its meter's calculator. The _calculators dictionary is the
 * shared state between the refresh step and GetCalc, so the refresh must run before rows are
 * built. NavigateTo selects one cell in the current rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Grid;
using System.Linq;
using System.Linq.Expressions;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.Common.Maths;
using Melnoro.Features;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.IU;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.IuInputs
{
    public class IuAnalogInputsViewModel : BaseInputsViewModel<IuAnalogInput>
    {
        private ObservableCollection<IuAnalogInputViewModel> _input;
        private readonly CurrentMeteringsMainViewModel _currentMeterings;
        /// <summary>
        /// Keyed by meter; holds entries only for meters present in CurrentMeters at the last
        /// refresh.
        /// </summary>
        private readonly Dictionary<Meter, Calculator> _calculators;

        public IuAnalogInputsViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings) :
            base(component)
        {
            Title = Melnoro.Strings.Properties.Resources.IuAnalogInput;
            _currentMeterings = currentMeterings;
            _calculators = new Dictionary<Meter, Calculator>();
            MessengerInstance.Register<IecAddressingTypeChangedMessage>(this, OnIecAddressingChanged);
        }


        /// <summary>
        /// Finds the row whose Input equals the model resolved for the object and selects one cell,
        /// keyed by propertyType's string form (empty when propertyType is null); if no row
        /// matches, the pair holds a null row.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            var input = Service.GetInstance<Workspace>().ModelByObject(@object);
            var modelItem = Input.FirstOrDefault(x => x.Input.Equals(input));
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>>
                                {
                                    new KeyValuePair<BaseInputViewModel, string>(modelItem, propertyType.ToString()),
                                };
            RaisePropertyChanged(() => SelectedCells);
        }

        /// <summary>
        /// Each read refreshes calculators and returns a new collection of new row view models, so
        /// previously returned instances are not updated.
        /// </summary>
        public ObservableCollection<IuAnalogInputViewModel> Input
        {
            get
            {

                var timerStopWatch = new Stopwatch();
                timerStopWatch.Start();
                // Must run before GetCalc below, or rows of meters added since the last read would
                // get a null calculator.
                CalculatorRefresh();
                var inputs = GetInputs(GetMeterByTypeStation(TypeStation.ASDU, TypeStation.Unknown))
                    .Select(input => new IuAnalogInputViewModel(input, _currentMeterings, GetCalc(input))).ToList();
                timerStopWatch.Stop();
                LogManager.GetCurrentClassLogger().Info("Входа ТИТ ИУ обработаны за {0} мс, {1} шт.", timerStopWatch.ElapsedMilliseconds, inputs.Count);
                _input = new ObservableCollection<IuAnalogInputViewModel>();
                foreach (var input in inputs)
                {
                    _input.Add(input);
                }
                return _input;
            }
        }

        private void CalculatorRefresh()
        {
            // The ToList snapshot lets stale entries be removed without changing the dictionary
            // while it is being enumerated.
            var items = _calculators.Where(calcItem => !CurrentMeters.Contains(calcItem.Key)).ToList();
            if (!items.IsNullOrEmpty())
            {
                foreach (var item in items.ToList())
                {
                    var key = item.Key;
                    if (key != null)
                        _calculators.Remove(key);
                }
            }

            if (CurrentMeters.IsNullOrEmpty())
                return;

            foreach (var meter in CurrentMeters)
            {
                if (meter != null)
                {
                    // Parameters start from the meter's configured values; same-named entries from
                    // Constants override them below.
                    var parameters = new Dictionary<String, object>
                                        {
                                            {"Ku", meter.KU_CFG},
                                            {"Ki", meter.KI_CFG}
                                        };
                    // Each meter's calculator takes that meter's own Constants.
                    var constants = meter.Constants;
                    if (!string.IsNullOrWhiteSpace(constants))
                        foreach (var parameterValue in constants.Split('|'))
                        {
                            // Example: Constants "Ku=2|X=0.5" sets Ku to 2 (replacing KU_CFG) and
                            // adds X=0.5; a piece without '=' or with an unparsable value such as
                            // "Y=abc" is skipped. Parsing uses the current culture's number
                            // format.
                            var valueArray = parameterValue.Split('=');
                            double valueConvert;
                            if (valueArray.Count() > 1 && double.TryParse(valueArray[1], out valueConvert))
                                parameters[valueArray[0]] = valueConvert;
                        }
                    Calculator calc;
                    // An existing calculator is kept and re-configured, so the same instance keeps
                    // serving that meter.
                    if (!_calculators.TryGetValue(meter, out calc))
                    {
                        var calculator = new Calculator();
                        calculator.SetMeterParameters(parameters);
                        _calculators[meter] = calculator;
                    }
                    else
                    {
                        calc.SetMeterParameters(parameters);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Returns null when the input's parent is not a Meter or that meter has no cached
        /// calculator.
        /// </summary>
        public Calculator GetCalc(InputOutput input)
        {
            var meter = input.Parent as Meter;
            if (meter != null)
            {
                return GetCalc(meter);
            }
            return null;
        }

        /// <summary>
        /// The meter must not be null, as Dictionary.TryGetValue throws on a null key; returns null
        /// for meters absent at the last refresh.
        /// </summary>
        public Calculator GetCalc(Meter meter)
        {
            Calculator calc;
            if (_calculators.TryGetValue(meter, out calc))
            {
                return calc;
            }
            return null;
        }

        private void OnIecAddressingChanged(IecAddressingTypeChangedMessage msg)
        {

        }

    }
}
