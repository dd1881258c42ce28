/*
 * Diagnostics page for the controller that owns the first selected object. It offers a list of
 * diagnostics types and shows the content of the selected type. Each Refresh while the page is
 * selected resolves that controller. If the controller has changed, the old types are cleaned up
 * and a new list with one data-exchange type is built and selected. Content follows SelectedType
 * and falls back to an empty page prompting the user to choose a type. Show, Hide and Cleanup are
 * forwarded to the selected type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Grid.Commands;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Messages;
using Melnoro.Model.KP;

namespace Melnoro.ViewModel.PageViewModels.Diagnostics
{
	public class DiagnosticsPageViewModel : PageViewModel
	{
		private List<ContentViewModel> _types;
		private PageViewModel _content;
		private readonly EmptyPageViewModel _emptyContent;
		private Controller _controller;
		private readonly ViewModelState _viewState;
		private readonly Workspace _workspace;
		private ContentViewModel _selectedType;
		private readonly ICommandManager _commandManager;
		private readonly IAddressSpace _addressSpace;

		/// <summary>
		/// Designer-only constructor; it throws at run time, and the services stay null.
		/// </summary>
		public DiagnosticsPageViewModel()
		{
			if (!IsInDesignMode)
				throw new InvalidOperationException();

			_types = new List<ContentViewModel>();
			_emptyContent = new EmptyPageViewModel(Resources.ChooseDiagnosticsType);
			_content = _emptyContent;
		}

		public DiagnosticsPageViewModel(IServiceLocator locator, IMessenger messenger)
			: base(locator, messenger)
		{
			_types = new List<ContentViewModel>();
			_emptyContent = new EmptyPageViewModel(Resources.ChooseDiagnosticsType);
			_content = _emptyContent;

			// The handler is empty; the controller is picked up in Refresh rather than on this
			// message.
			messenger.Register<SelectionChangedMessage>(this, OnControllerSelected);

			_viewState = Service.GetInstance<ViewModelState>();
			_workspace = Service.GetInstance<Workspace>();
			_commandManager = Service.GetInstance<ICommandManager>();
			_addressSpace = Service.GetInstance<IAddressSpace>();
		}

		public override void Cleanup()
		{
			if (SelectedType != null)
				SelectedType.Cleanup();

			base.Cleanup();
		}

		internal override PageID ID
		{
			get { return PageID.DiagnosticsPage; }
		}

		#region IPage members

		public override void Show()
		{
			base.Show();
			Refresh();
		}

		public override void Refresh()
		{
			// Skipped in design mode, where the services are null.
			if (IsInDesignMode) return;
			base.Refresh();

			// The controller is only tracked while this page is selected.
			if (!IsSelected)
				return;

			ComponentConfigViewModel component = _viewState.SelectedObjectsEx.FirstOrDefault();
			if (component == null)
				return;

			var controller = _workspace.ControllerByObject(component.BaseObject.Object);
			// For the same controller, or an object with no controller, the current types are kept
			// and the selected one is shown again.
			if (controller == null || _controller == controller)
			{
				if (SelectedType != null)
					SelectedType.Show();
				return;
			}

			_controller = controller;
			UpdateTypesList();
		}

		public override void Hide()
		{
			base.Hide();

			if (SelectedType != null)
				SelectedType.Hide();
		}

		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
		{
		}

		public override bool FunctionSupported(TagID tagID = TagID.None)
		{
			return tagID == Function;
		}

		public override TagID Function
		{
			get { return TagID.FunctionDiagnostics; }
		}
		#endregion

		public IEnumerable<ContentViewModel> Types
		{
			get { return _types; }
		}

		public ContentViewModel SelectedType
		{
			get { return _selectedType; }
			set
			{
				if (_selectedType == value)
					return;

				if (_selectedType != null)
					_selectedType.IsSelected = false;

				_selectedType = value;

				if (_selectedType != null)
					_selectedType.IsSelected = true;

				RaisePropertyChanged(() => SelectedType);

				// Content is copied from the type when the type is selected; later changes to the
				// type's own Content are not followed here.
				if (_selectedType == null)
				{
					Content = _emptyContent;
				}
				else
				{
					Content = _selectedType.Content;
				}
			}
		}

		public PageViewModel Content
		{
			get { return _content; }
			private set
			{
				if (_content == value)
					return;

				_content = value;
				RaisePropertyChanged(() => Content);
			}
		}

		void OnControllerSelected(SelectionChangedMessage msg)
		{
		}

		/// <summary>
		/// The old types are cleaned up before being replaced. The new list always holds exactly
		/// one entry, so First cannot throw. Selecting that entry switches Content to it.
		/// </summary>
		private void UpdateTypesList()
		{
			foreach (ContentViewModel type in _types)
			{
				type.Cleanup();
			}

			_types = new List<ContentViewModel>
						{
							new PageViewModels.Diagnostics.DataMonitoring.CentersDataMonitorViewModel(MessengerInstance, _controller, _commandManager, _addressSpace, _workspace)						};

			RaisePropertyChanged(() => Types);

			SelectedType = Types.First();
		}
	}
}
