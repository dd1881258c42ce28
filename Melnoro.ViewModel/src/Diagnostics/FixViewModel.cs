/*
 * Wraps one diagnostic fix for the UI by exposing its title and a command that runs the fix
 * handler on the owning problem's data. The handler's boolean result sets Enabled to the opposite
 * value, so a handler that returns true switches the command off and one that returns false keeps
 * it on. Every change to Enabled raises a property-changed notification and then the
 * EnabledChanged event.
 */
namespace Melnoro.ViewModel.Diagnostics
{
	using GalaSoft.MvvmLight;
	using NLog;
	using System;
	using System.Linq.Expressions;
	using System.Windows.Input;
	using Melnoro.Model.Services.Diagnostics;
	using Melnoro.Model.Services;
	using Thread.Utils;

	public class FixViewModel : ViewModelBase
	{
		/// <summary>
		/// Shared instance built in the static constructor with no owning problem and Fix.Stub as
		/// its fix.
		/// </summary>
		public static readonly FixViewModel Stub;

		static FixViewModel()
		{
			Stub = new FixViewModel(null, Fix.Stub);
		}

		private readonly Fix _fix;
		private readonly ProblemViewModel _problem;
		private ICommand _fixCommand;
		private bool _enabled;

		public FixViewModel(ProblemViewModel problem, Fix fix)
		{
			_problem = problem;
			_fix = fix;
			_enabled = true;
		}

		/// <summary>
		/// Заголовок
		/// </summary>
		public string Title => _fix.Title;

		/// <summary>
		/// Команда "Исправить"
		/// </summary>
		public ICommand FixCommand => _fixCommand ?? (_fixCommand =
			new MelnoroCommand(() =>
			{
				// An exception from the handler, or from reading the problem, is logged and leaves
				// Enabled unchanged. The command therefore stays in the state it had before the
				// failed call.
				try
				{
					Enabled = !_fix.Handler.Invoke(_problem.Problem);
				}
				catch (Exception ex)
				{
					LogManager.GetCurrentClassLogger().Error(ex, "Сбой при вызове фиксера");
				}
			}));

		/// <summary>
		/// Признак разрешенности исправления
		/// </summary>
		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				// Setting the same value returns early, so neither notification fires for a no-op
				// assignment.
				if (_enabled == value)
					return;
				_enabled = value;

				RaisePropertyChanged(() => Enabled);
				// The null check skips raising when there are no subscribers. Raise receives the
				// event field by reference.
				if (EnabledChanged != null)
					EventArgs.Empty.Raise(this, ref EnabledChanged);
			}
		}

		/// <summary>
		/// Событие по изменению EnabledProperty
		/// </summary>
		public event EventHandler EnabledChanged;
	}
}
