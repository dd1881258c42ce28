/*
 * Wraps model parameters for editing and groups them under a name. A group owns a plain collection
 * of parameter view models, and subclasses fill it through CreateParameterVM, which wraps a
 * Parameter and appends it in one step. Each ParameterViewModel writes edited values back to its
 * Parameter and re-raises the parameter's problem notifications as a HaveProblems change.
 */
using System.Collections.Generic;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects.Properties;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using Valnevia.Controls.Smart.ViewModel;

namespace Melnoro.ViewModel.BaseViewModels.Properties
{
	public class ParameterGroupBaseViewModel : ViewModelBase
	{
		public ParameterGroupBaseViewModel(string groupName)
		{
			Parameters = new Collection<ParameterViewModel>();

			GroupName = groupName;
		}

		#region Methods
		public void AddPropertyVM(ParameterViewModel vm)
		{
			Parameters.Add(vm);
		}
		#endregion // Methods

		#region Properties
		public ICollection<ParameterViewModel> Parameters { get; }
		public string GroupName { get; }
		#endregion // Properties
        
		/// <summary>
		/// Creating and adding happen together, so the collection keeps the order in which the
		/// parameters were created.
		/// </summary>
		protected ParameterViewModel CreateParameterVM(Parameter parameter)
		{
			var vm = new ParameterViewModel(parameter);
			AddPropertyVM(vm);
			return vm;
		}

        protected void Clear()
        {
            Parameters.Clear();
        }
	}

	public class ParameterGroupViewModel : ParameterGroupBaseViewModel
	{
		protected Base _device;
		public ParameterGroupViewModel(Base device, string groupName) : base(groupName)
		{
			_device = device;
		}
	}

	public class ParameterViewModel : SmartViewModel
	{
		private readonly Parameter _parameter;

		public ParameterViewModel(Parameter parameter)
			: base(parameter.Value, parameter.Definition)
		{
			_parameter = parameter;
			// Turns the model's problem-count event into a binding notification, so the view reads
			// HaveProblems again each time the count changes.
			_parameter.ProblemsCountChanged += (s, e) => RaisePropertyChanged("HaveProblems");
		}

		public bool HaveProblems
		{
			get { return _parameter.HaveProblems; }
		}

		protected override void OnUpdateValue(object value)
		{
			base.OnUpdateValue(value);
			// Value is read after the base call, so the parameter receives whatever the base
			// handler left in Value.
			_parameter.Set(Value);
		}
	}
}
