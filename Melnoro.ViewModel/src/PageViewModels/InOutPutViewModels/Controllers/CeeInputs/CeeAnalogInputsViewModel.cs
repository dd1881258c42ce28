/*
 * Builds the rows of the CEE analog inputs grid from the inputs of ASCUE-type meters. Each read of
 * Input rebuilds every row view model, logs how long that took and how many rows resulted, and
 * returns the rows sorted by Toi.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Strings.Properties;
using System.Linq;
using Grid;
using NLog;
using Melnoro.IKPBasis;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.CeeInputs
{
    public class CeeAnalogInputsViewModel : BaseInputsViewModel<IuAnalogInput>
    {
        #region Поля

        private ObservableCollection<CeeAnalogInputViewModel> _input;

        #endregion


        public CeeAnalogInputsViewModel(ComponentsConfigViewModel component) : base(component)
        {
            Title = Resources.CeeAnalogInput;
        }

        /// <summary> Входы ТИТ СЭЭ </summary>
        public ObservableCollection<CeeAnalogInputViewModel> Input
        {
            get
            {
                var sw = new System.Diagnostics.Stopwatch();
                sw.Start();

                var list = new List<CeeAnalogInputViewModel>();
                // Only meters of station type ASCUE contribute analog inputs.
                var inputs = GetInputs(GetMeterByTypeStation(TypeStation.ASCUE));

                if (!inputs.IsNullOrEmpty())
                {
                    // Inputs whose PinnumUchet converts to -1 are left out, and every other input
                    // becomes a row.
                    var inputsbyPinnum = inputs.Where(i => (int)i.PinnumUchet != -1);

                    if (!inputsbyPinnum.IsNullOrEmpty())
                        list.AddRange(inputsbyPinnum.Select(i => new CeeAnalogInputViewModel(i)));
                }

                sw.Stop();

                LogManager.GetCurrentClassLogger().Info("Входа ТИТ СЭЭ обработаны за {0} мс, {1} шт.", sw.ElapsedMilliseconds, list.Count);
                // A fresh collection replaces the field on every read, so a caller holding an
                // earlier collection keeps the old rows.
                _input = new ObservableCollection<CeeAnalogInputViewModel>();
                // Rows are added in ascending Toi order; for example, Toi values 5, 2, 9 give rows
                // in the order 2, 5, 9.
                foreach (var elem in list.OrderBy(i => i.Toi))
                {
                    _input.Add(elem);
                }
                return _input;
            }
        }

        /// <summary>
        /// Период опроса для СЭЭ на QNX не отображаем!
        /// </summary>
        public override bool PeriodMeasureIsHidden { get { return OnQNX; } }
    }
}
