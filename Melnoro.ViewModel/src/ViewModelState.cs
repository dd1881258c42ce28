/*
 * Holds the selection and current function shared by several pages, and switches the main window
 * between the controller list and the controller content view. Selection is kept in two parallel
 * collections: component view models and their underlying objects, which AddSelection and
 * RemoveSelection keep in step. Each change to the object collection raises a SelectedObjects
 * property change and sends a SelectionChangedMessage through the messenger. Changing Function
 * raises FunctionChanged, which drives page switching elsewhere. Cleanup leaves both collections
 * null, so Init must run again before any selection method is used.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;


using Grid;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melnoro.Model.KP;
using GalaSoft.MvvmLight.Messaging;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.PageViewModels.Main;
using System.Collections.Specialized;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Thread.Utils;

namespace Melnoro.ViewModel
{
	/// <summary> 
	/// Данные и сообщения, применяемые на нескольких страницах 
	/// </summary>
	public class ViewModelState : ViewModelBase
	{
		/// <summary>
		/// Underlying objects of the entries in _selectedObjectsEx; only this collection is
		/// watched, so its CollectionChanged is what announces selection changes.
		/// </summary>
		private ObservableCollection<IObjectBase> _selectedObjects;
		/// <summary>
		/// Has a public setter; assigning a new collection here does not touch _selectedObjects or
		/// any change notification.
		/// </summary>
		public ObservableCollection<ComponentConfigViewModel> _selectedObjectsEx {get; set;}
		/// <summary>
		/// Reset to 0 by Init and Cleanup.
		/// </summary>
		private TagID _function;

		public event EventHandler FunctionChanged;
		public event EventHandler ControllersListOpen;
		public event EventHandler ControllersListClose;
		public event EventHandler ControllersListEditName;
		public event EventHandler ContenControllerOpen;
		/// <summary>
		/// Raised only for components whose BaseObject is an AgentController, once per select or
		/// deselect.
		/// </summary>
		public event EventHandler<ChangesSelectedControllerEventArg> SelectedControllerChanged;

		/// <summary>
		/// Null until an open method runs: OpenContentController sets it to MainDetail,
		/// OpenControllersList to Main.
		/// </summary>
		private NavigatedViewModel _selectedWindowViewModel;

		public ViewModelState() : base()
		{
			Init();
		}

		/// <summary>
		/// Creates fresh collections and subscribes to the object collection; this is also how
		/// state is rebuilt after Cleanup.
		/// </summary>
		public void Init()
		{
			_selectedObjects = new ObservableCollection<IObjectBase>();
			_selectedObjectsEx = new ObservableCollection<ComponentConfigViewModel>();
			_selectedObjects.CollectionChanged += SelectedObjectsChanged;
			_function = 0;
		}

		/// <summary>
		/// Physical controller of the first AgentController in SelectedObjectsEx order, or null
		/// when none is selected.
		/// </summary>
		public Controller SelectedController
		{ get {
				AgentController agentController = GetFirstSelectedAgentController();
				return agentController != null ? agentController.Physical : null;
		}}

		public AgentController GetFirstSelectedAgentController()
		{
			// Guard is needed because FirstOrDefault returns null when nothing matches, and
			// .BaseObject on it would throw.
			if (!SelectedObjectsEx.Any(so => so.BaseObject is AgentController)) { return null; }
			return SelectedObjectsEx.FirstOrDefault(so => so.BaseObject is AgentController).BaseObject as AgentController;
		}

		void SelectedObjectsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			SelectedObjectsChanged();
		}

		void SelectedObjectsChanged()
		{
			// Carries no details of what changed; every add, remove or clear gives the same
			// notification.
			RaisePropertyChanged(() => SelectedObjects); 
			MessengerInstance.Send(new SelectionChangedMessage());
		}

		public ObservableCollection<IObjectBase> SelectedObjects
		{ get { return _selectedObjects; } }

		public ObservableCollection<ComponentConfigViewModel> SelectedObjectsEx
		{ get { return _selectedObjectsEx; } }

		public TagID Function 
		{ 
			get
			{
				return _function;
			}
			set
			{
				// Assigning the same value raises neither the property change nor FunctionChanged.
				if(_function == value)
					return;
				_function = value;
				RaisePropertyChanged(() => Function);
				if (FunctionChanged != null)
				{
					EventArgs.Empty.Raise(this, ref FunctionChanged);
				}
			}
		}

		/// <summary>
		/// The collections are cleared before the handler is detached, so listeners still receive
		/// one last selection notification.
		/// </summary>
		public override void Cleanup()
		{
			if(_selectedObjects != null)
			{
				_selectedObjects.Clear();
				_selectedObjects.CollectionChanged -= SelectedObjectsChanged;
				_selectedObjects = null;
			}
			if (_selectedObjectsEx != null)
			{
				_selectedObjectsEx.Clear();
				_selectedObjectsEx = null;
			}
			_function = 0;
		}

		#region selected items

		/// <summary>
		/// Adding a component already present does nothing. For a controller, earlier entries with
		/// the same AgentController and an equal Childs sequence are removed first, each raising a
		/// deselect event, so the new view model replaces them rather than duplicating the
		/// selection.
		/// </summary>
		internal void AddSelection(ComponentConfigViewModel component)
		{
			if (_selectedObjectsEx.Contains(component))
			{
				return;
			}
			AgentController agentController = component.BaseObject as AgentController;
			if (agentController != null)
			{
				foreach (ComponentConfigViewModel s in _selectedObjectsEx.Where(s => (s.BaseObject as AgentController) == agentController && s.Childs.SequenceEqual(component.Childs)).ToList())
				{
					RemoveSelection(s);
				}
			}
			_selectedObjectsEx.Add(component);
			// Adding here, after the view-model list, fires the selection notification with both
			// collections already updated.
			_selectedObjects.Add(component.BaseObject.Object);
			OnChangeSelectionComponentConfig(component, true);
		}

		internal void RemoveSelection(ComponentConfigViewModel component)
		{
			// The notification fires here while the component is still in SelectedObjectsEx, since
			// it is removed there only afterwards.
			_selectedObjects.Remove(component.BaseObject.Object);
			_selectedObjectsEx.Remove(component);
			OnChangeSelectionComponentConfig(component, false);
		}

		/// <summary>
		/// Deselect events go out for every component before the clears; the two Clear calls then
		/// produce a Reset notification on the object collection.
		/// </summary>
		internal void ClearSelection()
		{
			if (!_selectedObjectsEx.IsNullOrEmpty())
			{
				foreach (ComponentConfigViewModel c in _selectedObjectsEx)
				{
					OnChangeSelectionComponentConfig(c, false);
				}
			}
			_selectedObjects.Clear();
			_selectedObjectsEx.Clear();
			if (SelectedControllerChanged != null)
			{
				RaisePropertyChanged(() => SelectedController);
			}
		}

		#endregion

		/// <summary>
		/// Осуществление действий при смене выделенного объекта на странице "Конфигурация"
		/// </summary>
		/// <param name="component">Объект для отображения и редактирования его свойств</param>
		/// <param name="isSelected">Флаг указывающей является ли объект выдленным <value>true</value> или сняялто выделение <value>false</value></param>
		private void OnChangeSelectionComponentConfig(ComponentConfigViewModel component, bool isSelected)
		{
			// Nothing happens without a SelectedControllerChanged subscriber, including the
			// SelectedController property change.
			if (SelectedControllerChanged != null)
			{
				AgentController agentController = component.BaseObject as AgentController;
				if (agentController != null)
				{
					SelectedControllerChanged(this, new ChangesSelectedControllerEventArg(agentController, isSelected));
					RaisePropertyChanged(() => SelectedController);
				}
			}
		}

		public void StartEditNameSelectedController()
		{
			// Only acts when no window has been chosen yet or the main list is current.
			if (_selectedWindowViewModel != null && _selectedWindowViewModel != ViewModelLocator.Instance.Main) { return; }

			if (ControllersListEditName != null)
			{
				// Sender is the first selected component, or null when nothing is selected.
				ControllersListEditName(_selectedObjectsEx.FirstOrDefault(), null);
			}
		}

		public void CloseControllersList()
		{
			// Same gate as StartEditNameSelectedController; the sender here is the current window
			// view model.
			if (_selectedWindowViewModel != null && _selectedWindowViewModel != ViewModelLocator.Instance.Main) { return; }

			if (ControllersListClose != null)
			{
				ControllersListClose(_selectedWindowViewModel, null);
			}
		}

		public void StopBackgroundOperations()
		{
			// Stops collection on the current meterings page through its own command, if it has
			// one.
			CurrentMeteringsMainViewModel model = ViewModelLocator.Instance.IoC.GetInstance<CurrentMeteringsMainViewModel>();
			if (model != null && model.StopCollectingCommand != null)
			{
				model.StopCollectingCommand.Execute(null);
			}
		}

		public void OpenControllersList()
		{
			// Returns when no window has been chosen yet or Main is already current, so this only
			// switches away from another window such as MainDetail.
			if (_selectedWindowViewModel == null || _selectedWindowViewModel == ViewModelLocator.Instance.Main) { return; }

			StopBackgroundOperations();
			
			_selectedWindowViewModel = ViewModelLocator.Instance.Main;
			// Re-announces the selection so the newly shown window picks it up.
			SelectedObjectsChanged();

			if (ControllersListOpen != null)
			{
				ControllersListOpen(_selectedObjectsEx.FirstOrDefault(), null);
			}
			MessengerInstance.Send(new SelectedMainWindowChangedMessage());
		}

		public void OpenContentController()
		{
			// Unlike OpenControllersList, this also works when no window has been chosen yet.
			if(_selectedWindowViewModel == ViewModelLocator.Instance.MainDetail) { return; }
			
			_selectedWindowViewModel = ViewModelLocator.Instance.MainDetail;
			SelectedObjectsChanged();
			
			if (ContenControllerOpen != null)
			{
				ContenControllerOpen(_selectedObjectsEx.FirstOrDefault(),null);
			}
			MessengerInstance.Send(new SelectedMainWindowChangedMessage());
		}

		public void RefreshSelectedContentModule(AgentController agent)
		{
			ViewModelLocator.Instance.ComponentsConfigVM.UpdateCurrentSelectionFor(agent);
		}

		public NavigatedViewModel SelectedMainVM
		{ get { return _selectedWindowViewModel; } }
	}
}
