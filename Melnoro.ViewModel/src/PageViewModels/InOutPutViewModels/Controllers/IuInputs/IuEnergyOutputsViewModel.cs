/*
 * Lists the IU energy outputs that belong to the agent devices among the selected modules. Each
 * output is wrapped in a view model that exposes its address and parameter type to the grid. Every
 * read of Input queries the modules again, builds new wrappers, logs how long this took and how
 * many wrappers were built, and stores the result in _input.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NLog;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.IU;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.IuInputs
{
    public class IuEnergyOutputsViewModel : BaseInputsViewModel<IuEnergyOutput>
    {
        /// <summary>
        /// Only the Input getter writes this field; it holds the most recently built list.
        /// </summary>
        private IEnumerable<IuEnergyOutputViewModel> _input;

        private readonly CurrentMeteringsMainViewModel _currentMeterings;

        public IuEnergyOutputsViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings) : base(component)
        {
            Title = Strings.Properties.Resources.IuEnergyOutput;
            _currentMeterings = currentMeterings;
        }

        /// <summary>Входа</summary>
        public IEnumerable<IuEnergyOutputViewModel> Input
        {
            get
            {
                var sw = new Stopwatch();
                sw.Start();
                // Only AgentDevice modules are kept, and Distinct drops repeated modules before
                // their inputs are gathered, so a module listed twice yields its outputs once.
                var inputs = GetInputs(LogicGetModule.GetModule(Component.SelectedModules)
                                           .Where(ag => ag is AgentDevice)
                                           .Distinct())
                                           .Select(input => new IuEnergyOutputViewModel(input, _currentMeterings))
                                           .ToList()
                ;
                sw.Stop();
                // The elapsed time covers gathering the inputs and building the wrappers. The
                // count is the number of wrappers returned.
                LogManager.GetCurrentClassLogger().Info("Входа Энергия ИУ обработаны за {0} мс, {1} шт.", sw.ElapsedMilliseconds, inputs.Count);
                _input = inputs;
                return _input;
            }
        }
    }

    public sealed class IuEnergyOutputViewModel : BaseInputWithCenterAOIViewModel
    {
        private readonly IuEnergyOutput _input;
        public IuEnergyOutputViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings) : base(input, currentMeterings)
        {
            // _input is null when the base Input is not an IuEnergyOutput.
            _input = Input as IuEnergyOutput;
        }

        public Grid.IPropertyBase AdrHiadr { get { return Input.Properties.AdrHiadr; } }
        public Grid.IPropertyBase TypeValue { get { return Input.Properties.TypeParameter; } }
    }
}
