/*
 * Keeps every unresolved problem reported by the fast diagnostics service, keyed by controller,
 * and shows the grouped problems of the currently selected controller. When the service detects
 * problems, counters on the affected and linked objects and properties are raised and each problem
 * is stored. Resolved problems lower those counters and are removed, whether the service reports
 * them or a displayed problem raises ProblemChanged. Selection and read-completed messages
 * recompute the current controller, mapping a selected controller to its device, then rebuild the
 * view-model list through Group. One lock guards the dictionary, the current controller and the
 * list rebuild. The constructor subscribes outside design mode, and Dispose must be called to
 * detach.
 */
using CommonServiceLocator;

using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Diagnostics;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Melnoro.ViewModel.Diagnostics
{
	public class DiagnosticsViewModel : GalaSoft.MvvmLight.ViewModelBase, IDisposable
	{
		#region Private Fields

		/// <summary>
		/// Keys for resolving a DiagnosticsService from the locator; this class resolves its
		/// service only with FastDiagnosticsKey.
		/// </summary>
		public const string FastDiagnosticsKey = "Fast";
		public const string SlowDiagnosticsKey = "Slow";

		/// <summary>
		/// Shared lock for _problems, _currentController and the replacement of _currentProblems,
		/// since service events and UI messages both reach them.
		/// </summary>
		private readonly object _guard;

		private readonly DiagnosticsService _diagnosticsService;

		/// <summary>
		/// Grouped view models for the current controller. The list is replaced wholesale by
		/// UpdateCurrentProblems and never edited in place.
		/// </summary>
		private List<ProblemViewModel> _currentProblems;

		/// <summary>
		/// Holds the device, not the controller, when a controller is selected. It is compared by
		/// reference with the previous value to skip rebuilds.
		/// </summary>
		private Grid.IObjectBase _currentController;

		private ICommand _closeDiagnosticInfoCommand;

		private String _messageView;

		/// <summary>
		/// Lists are created on a controller's first detected problem and are not removed when they
		/// empty, so ContainsKey means "ever had problems", not "has problems now".
		/// </summary>
		private readonly Dictionary<Grid.IObjectBase, List<Problem>> _problems;

		private readonly ViewModelState _viewState;

		private readonly Workspace _workspace;

		#endregion Private Fields

		#region Public Constructors

		public DiagnosticsViewModel()
		{
			_guard = new object();

			_currentProblems = new List<ProblemViewModel>();
			// Must follow the list's creation because UpdateMessage reads its Count.
			UpdateMessage();
			_problems = new Dictionary<Grid.IObjectBase, List<Problem>>();

			_viewState = Locator().GetInstance<ViewModelState>();

			_workspace = Locator().GetInstance<Workspace>();

			_diagnosticsService = Locator().GetInstance<DiagnosticsService>(FastDiagnosticsKey);
			// The designer gets the resolved services but no selection read and no subscriptions.
			if (IsInDesignMode)
				return;

			Init();
		}

		#endregion Public Constructors

		#region Public Properties

		public IEnumerable<ProblemViewModel> CurrentProblems { get { return _currentProblems; } }

		/// <summary>
		/// True for a null or empty list; the count is of grouped rows, not raw problems.
		/// </summary>
		public Boolean NoProblems
		{
			get
			{
				return _currentProblems == null || _currentProblems.Count == 0;
			}

			set
			{
			}
		}

		public String MessageView { get { return _messageView; } }

		public ICommand CloseDiagnosticInfoCommand
		{
			get
			{
				// Created on first access and cached, so bindings always receive the same command
				// instance.
				return _closeDiagnosticInfoCommand ?? (_closeDiagnosticInfoCommand = new MelnoroCommand(CloseDiagnosticInfo));
			}
		}

		#endregion Public Properties

		#region Command Execute Methods

		private void CloseDiagnosticInfo()
		{
			_diagnosticsService?.Stop(false);
		}

		#endregion Command Execute Methods

		#region Private Methods

		private void Init()
		{
			// Seeds _currentController from the existing selection before any event can arrive.
			UpdateCurrentController();
			Subscribe();
		}

		public void Dispose()
		{
			// Undoes every subscription made in Subscribe; without it the service, workspace and
			// messenger handlers keep calling into this instance.
			Unsubscribe();
		}

		private void Subscribe()
		{
			MessengerInstance.Register<SelectionChangedMessage>(this, OnSelectionChanged);
			MessengerInstance.Register<ShutdownNotifyMessage>(this, OnShutdownNotify);
			MessengerInstance.Register<ReadCompletedMessage>(this, OnReadCompleted);

			// Locator results may be null, so each source is hooked only when present; Unsubscribe
			// applies the same checks.
			if (_diagnosticsService != null)
			{
				_diagnosticsService.ProblemsDetected += OnProblemsDetected;
				_diagnosticsService.ProblemsResolved += OnProblemsResolved;
				_diagnosticsService.Stopped += OnDiagnosticStopped;
			}
			if (_workspace != null)
			{
				_workspace.ObjectAdded += OnModelObjectAdded;
				_workspace.ObjectRemoved += OnModelObjectRemoved;
				_workspace.ControllerRefreshed += Workspace_ControllerRefreshed;
			}
		}

		private void Unsubscribe()
		{
			MessengerInstance.Unregister<SelectionChangedMessage>(this);
			MessengerInstance.Unregister<ShutdownNotifyMessage>(this);
			MessengerInstance.Unregister<ReadCompletedMessage>(this);
			if (_diagnosticsService != null)
			{
				_diagnosticsService.ProblemsDetected -= OnProblemsDetected;
				_diagnosticsService.ProblemsResolved -= OnProblemsResolved;
				_diagnosticsService.Stopped -= OnDiagnosticStopped;
			}
			if (_workspace != null)
			{
				_workspace.ObjectAdded -= OnModelObjectAdded;
				_workspace.ObjectRemoved -= OnModelObjectRemoved;
				_workspace.ControllerRefreshed -= Workspace_ControllerRefreshed;
			}
		}

		private void NotifyChanges()
		{
			// All three properties are raised together because NoProblems and MessageView both
			// derive from the current list.
			RaisePropertyChanged(() => CurrentProblems);
			RaisePropertyChanged(() => NoProblems);
			RaisePropertyChanged(() => MessageView);
		}


		private IServiceLocator Locator()
		{
			return ServiceLocator.Current;
		}

		private IEnumerable<Fix> FixesFor(Problem problem)
		{
			// Materialised so each ProblemViewModel receives a fixed list of fixes rather than a
			// lazy query.
			return _diagnosticsService.FixesFor(problem).ToList();

		}

		private void UpdateMessage()
		{
			// Counts grouped rows: five raw problems merged by Group into two rows give a message
			// with 2.
			_messageView = _currentProblems.Count == 0 ? String.Empty : $"Обнаружено {_currentProblems.Count} проблем";
		}

		private void UpdateCurrentController()
		{
			lock (_guard)
			{
				var prevController = _currentController;
				_currentController = _viewState.SelectedObjects.FirstOrDefault();

				if (_currentController == null)
				{
					// Clears and notifies only when something is shown, so repeated empty
					// selections raise no change events.
					if (_currentProblems.Any())
					{
						UpdateCurrentProblems(new List<ProblemViewModel>());
						NotifyChanges();
					}
					return;
				}

				if (Grid.ObjectBaseExtentions.IsController(_currentController))
					_currentController = Grid.ObjectBaseExtentions.GetDevice(_currentController);//если выбран контроллер, нужно преобразовать его в базовый блок

				// Same device as before means the shown list is already current; this check
				// follows the controller-to-device mapping so both sides compare devices.
				if (prevController == _currentController)
					return;

				if (!_problems.ContainsKey(_currentController))
				{
					if (_currentProblems.Any())
						UpdateCurrentProblems(new List<ProblemViewModel>());
					// Notifies even when the list was already empty, so bindings pick up the new
					// selection's state.
					NotifyChanges();
					return;
				}

				// Every stored problem of the device gets a fresh view model with its fixes, then
				// merging rows are collapsed by Group.
				UpdateCurrentProblems(Group(_problems[_currentController].Select(p => new ProblemViewModel(p, FixesFor(p))).ToList()));
				NotifyChanges();
			}
		}

		/// <summary>
		/// Old items are unhooked and cleaned up before the swap so discarded view models stop
		/// reaching Problem_ProblemChanged. PropertyChanged is not raised here; callers follow with
		/// NotifyChanges.
		/// </summary>
		private void UpdateCurrentProblems(List<ProblemViewModel> list)
		{
			if (_currentProblems != null)
			{
				foreach (var problem in _currentProblems)
				{
					problem.ProblemChanged -= Problem_ProblemChanged;
					problem.Cleanup();
				}
			}

			_currentProblems = list;

			foreach (var problem in _currentProblems)
			{
				problem.ProblemChanged += Problem_ProblemChanged;
			}

			UpdateMessage();
		}

		private void DeleteResolvedProblem(Problem problem)
		{
			if (problem == null)
				return;

			// Counters are lowered before and outside the lock; the list removal only happens when
			// the controller has an entry, and List.Remove does nothing if the problem is absent.
			DecreaseProblemsCount(problem);

			lock (_guard)
			{
				if (!_problems.ContainsKey(problem.Controller))
					return;

				_problems[problem.Controller].Remove(problem);
			}
		}

		/// <summary>
		/// Greedy single pass that keeps first-occurrence order. For example, [A on handle 1, B, A
		/// on handle 1, A on handle 2] with A groupable becomes [A1 (with the second A1 linked), B,
		/// A2]. Linked items never appear as rows of their own, so the result is never longer than
		/// the input.
		/// </summary>
		private List<ProblemViewModel> Group(List<ProblemViewModel> list)
		{
			var result = new List<ProblemViewModel>(list.Count);

			// Marks items already emitted as a row or absorbed into an earlier one.
			var taken = new bool[list.Count];
			for (var i = 0; i < list.Count; ++i)
			{
				if (taken[i])
					continue;

				var current = list[i];
				result.Add(current);
				taken[i] = true;
				// Only a groupable head scans forward; a non-groupable item is emitted alone.
				if (current.Problem.IsGroupable())
				{
					for (var j = i + 1; j < list.Count; ++j)
					{
						if (taken[j])
							continue;

						var next = list[j];
						if (current.Problem.IsGroupableWith(next.Problem))
						{
							taken[j] = true;
							current.AddLinkedProblem(next);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Only rebuilds when the problem belongs to the displayed controller and _problems has an
		/// entry for it (a problem found before this view model subscribed has none).
		/// </summary>
		private void UpdateCurrentProblemsFor(Problem problem)
		{
			if (problem == null)
				return;

			lock (_guard)
			{
				if (problem.Controller != _currentController || !_problems.ContainsKey(_currentController))
					return;

				UpdateCurrentProblems(Group(_problems[_currentController].Select(p => new ProblemViewModel(p, FixesFor(p))).ToList()));
			}
			// Reached only after a rebuild, because the early return leaves the method;
			// notification happens once the lock is released.
			NotifyChanges();
		}

		/// <summary>
		/// Увеличивает счетчик проблем выделенного объекта
		/// </summary>
		/// <param name="problem">Проблема</param>
		private void IncreaseProblemsCount(Problem problem)
		{
			// Both the affected and the linked object are counted, and the same AffectedProperty
			// is looked up on each. The objects must be MelnoroObject, or the cast throws, while
			// properties of other types are skipped.
			if (problem.AffectedObject != null)
			{
				((MelnoroObject)problem.AffectedObject).IncProblemsCount();
				if (problem.AffectedProperty != null)
				{
					var property = problem.AffectedObject[problem.AffectedProperty.Value] as MelnoroProperty;
					property?.IncProblemsCount();
				}
			}
			if (problem.LinkedObject != null)
			{
				((MelnoroObject)problem.LinkedObject).IncProblemsCount();

				if (problem.AffectedProperty != null)
				{
					var property = problem.LinkedObject[problem.AffectedProperty.Value] as MelnoroProperty;
					property?.IncProblemsCount();
				}
			}
		}

		/// <summary>
		/// Уменьшает счетчик проблем выделенного объекта
		/// </summary>
		/// <param name="problem">Проблема</param>
		private void DecreaseProblemsCount(Problem problem)
		{
			// Mirrors IncreaseProblemsCount step for step, so a problem counted once and removed
			// once returns every counter to where it was.
			if (problem.AffectedObject != null)
			{
				((MelnoroObject)problem.AffectedObject).DecProblemsCount();
				if (problem.AffectedProperty != null)
				{
					var property = problem.AffectedObject[problem.AffectedProperty.Value] as MelnoroProperty;
					property?.DecProblemsCount();
				}
			}
			if (problem.LinkedObject != null)
			{
				((MelnoroObject)problem.LinkedObject).DecProblemsCount();

				if (problem.AffectedProperty != null)
				{
					var property = problem.LinkedObject[problem.AffectedProperty.Value] as MelnoroProperty;
					property?.DecProblemsCount();
				}
			}
		}

		#region Event Handlers

		private void OnSelectionChanged(SelectionChangedMessage obj)
		{
			UpdateCurrentController();
		}

		private void OnShutdownNotify(ShutdownNotifyMessage obj)
		{
			_diagnosticsService?.Stop(false);
		}

		private void OnReadCompleted(ReadCompletedMessage obj)
		{
			UpdateCurrentController();
		}

		private void OnModelObjectAdded(object sender, ObjectAddRemoveEventArgs e)
		{
			// A newly added object is rescanned so its problems are reported.
			_diagnosticsService.ForceScan(e.Object.Object);
		}

		private void OnModelObjectRemoved(object sender, ObjectAddRemoveEventArgs e)
		{
			// The parent is rescanned because the removed object itself no longer needs checking.
			_diagnosticsService.ForceScan(e.Object.Parent.Object);
		}

		private void Workspace_ControllerRefreshed(object sender, ControllerRefreshedEventArgs e)
		{
			// Each null-conditional step skips the refresh when the list view model, event args or
			// controller is missing.
			Locator().GetInstance<ControllersListViewModel>()?.RefreshController(e?.Controller?.Agent);
		}

		private void OnProblemsResolved(object sender, ResolvedProblemsEventArgs e)
		{
			foreach (var problem in e.Problems)
			{
				DeleteResolvedProblem(problem);
			}

			// Null when none of the resolved problems belongs to the current controller, so
			// UpdateCurrentProblemsFor returns at its null check without a rebuild.
			var problems = e.Problems.FirstOrDefault(p => p.Controller == _currentController);
			UpdateCurrentProblemsFor(problems);
		}

		private void OnDiagnosticStopped(object sender, EventArgs e)
		{
			// The list itself is unchanged; only the bindings are refreshed.
			NotifyChanges();
		}

		private void OnProblemsDetected(object sender, NewProblemsEventArgs e)
		{
			var isChanged = false;

			foreach (var problem in e.Problems)
			{
				// Counters rise per reported problem, so a problem reported twice is stored and
				// counted twice.
				IncreaseProblemsCount(problem);

				lock (_guard)
				{
					if (!_problems.ContainsKey(problem.Controller))
					{
						_problems[problem.Controller] = new List<Problem>();
					}
					_problems[problem.Controller].Add(problem);
				}
			}

			lock (_guard)
			{
				// Rebuilds only when a reported problem belongs to the shown device; the
				// dictionary entry surely exists because it was just filled.
				if (_currentController != null && e.Problems.FirstOrDefault(p => p.Controller == _currentController) != null)
				{
					UpdateCurrentProblems(
						Group(_problems[_currentController].Select(p => new ProblemViewModel(p, FixesFor(p))).ToList()));
					isChanged = true;
				}
			}

			// The flag carries the decision out of the lock so notification runs after release.
			if (isChanged)
				NotifyChanges();
		}

		private void Problem_ProblemChanged(object sender, EventArgs e)
		{
			// Only view models in the current list are hooked, so the sender is normally one of
			// them. ProblemChanged is treated as the problem being resolved.
			var problemViewModel = sender as ProblemViewModel;

			if (problemViewModel == null)
				return;
			DeleteResolvedProblem(problemViewModel.Problem);
			UpdateCurrentProblemsFor(problemViewModel.Problem);
		}

		#endregion Event Handlers

		#endregion Private Methods
	}
}
