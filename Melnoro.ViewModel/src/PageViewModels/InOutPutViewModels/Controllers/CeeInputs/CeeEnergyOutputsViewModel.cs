/*
 * Builds the rows of the CEE energy grid from the inputs of ASCUE-type meters, keeping only inputs
 * whose pin kind is energy. Each read of Input rebuilds the rows, logs the time and the count, and
 * returns the rows in source order. OnLinux and OnQNX report the selected controller's platform.
 */
using System.Collections.Generic;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Strings.Properties;
using System.Linq;
using Grid;
using NLog;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CEE;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.CeeInputs
{
    public class CeeEnergyOutputsViewModel : BaseInputsViewModel<IuIODefCommon>
    {
        #region Поля

        private IEnumerable<CeeEnergyOutputViewModel> _input;

        #endregion


        public CeeEnergyOutputsViewModel(ComponentsConfigViewModel component)
            : base(component)
        {
            Title = Resources.CeeEnergyOutput;
        }

        /// <summary> Входы Энергия ИУ </summary>
        public IEnumerable<CeeEnergyOutputViewModel> Input
        {
            get
            {
                var sw = new System.Diagnostics.Stopwatch();
                sw.Start();

                var list = new List<CeeEnergyOutputViewModel>();
                // Energy channels come from the same ASCUE meters as the analog inputs, split by pin
                // kind.
                var inputs = GetInputs(GetMeterByTypeStation(TypeStation.ASCUE));

                if (!inputs.IsNullOrEmpty())
                {
                    // Unlike the analog grid, inputs are chosen here by IsEnergyPinnumUchet rather
                    // than by excluding -1.
                    var inputsbyPinnum = inputs.Where(i => i.PinnumUchet.IsEnergyPinnumUchet());

                    if (!inputsbyPinnum.IsNullOrEmpty())
                        list.AddRange(inputsbyPinnum.Select(i => new CeeEnergyOutputViewModel(i)));
                }
                
                sw.Stop();

                LogManager.GetCurrentClassLogger().Info("Входа Энергия ИУ обработаны за {0} мс, {1} шт.", sw.ElapsedMilliseconds, list.Count);
                // The list itself is stored and returned without sorting.
                _input = list;
                return _input;
            }
        }

        /// <summary> Проверка на операционную среду устройства - Linux </summary>
        public bool OnLinux
        {
            // This is false when there is no component or no selected controller.
            get { return Component?.SelectedController != null && Component.SelectedController.OnLinux(); }
        }

        public bool OnQNX
        {
            // Because OnQNX is the negation of OnLinux, it is also true when no controller is
            // selected.
            get { return !OnLinux; }
        }
    }
}
