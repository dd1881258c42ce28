/*
 * Keeps exactly one root page selected, matching the function held in the shared ViewModelState.
 * The constructor resolves the six root pages through the service locator and subscribes to
 * FunctionChanged, so each function change reruns RefreshPage. RefreshPage deselects every page,
 * then selects the first page whose FunctionSupported accepts the current function, or the first
 * page in the list when none does.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Command;

using GalaSoft.MvvmLight.Messaging;
using System;
using Melnoro.ViewModel.PageViewModels;
using CommonServiceLocator;
using Melnoro.ViewModel.PageViewModels.CurrentData;
using Melnoro.ViewModel.PageViewModels.Main;
using Melnoro.ViewModel.PageViewModels.Oscillograms;
using Melnoro.ViewModel.PageViewModels.EventLogs;
using Melnoro.ViewModel.PageViewModels.Diagnostics;

namespace Melnoro.ViewModel
{
	public class VisibilityViewModel : ViewModelBase
	{
		private readonly ViewModelState _state;
		private readonly List<PageViewModel> _rootPages; 
		#region private members

		#endregion

		#region properties

		#endregion

		#region constructors

		/// <summary>
		/// List order matters: RefreshPage picks the first page that supports a function, and
		/// MainPageViewModel, being first, is the fallback.
		/// </summary>
		public VisibilityViewModel() : base() 
		{
			// При изменении состава страниц следует обновить метод ViewModelLocator.Cleanup
			_rootPages = new List<PageViewModel> 
			{
				Service.GetInstance<MainPageViewModel>(), 
				Service.GetInstance<ConfigViewModel>(), 
				Service.GetInstance<CurrentDataMainViewModel>(), 
				Service.GetInstance<OscillogramsViewModel>(), 
				Service.GetInstance<EventLogsViewModel>(),
				Service.GetInstance<DiagnosticsPageViewModel>(),
			};
			_state = ServiceLocator.Current.GetInstance<ViewModelState>();
			// No unsubscription exists in this class, so the shared state keeps this view model
			// referenced.
			_state.FunctionChanged += OnFunctionChanged;
		}
		#endregion

		#region commands and methods

		/// <summary>
		/// Переключиться на страницу, соответствующую выбранной функции.
		/// </summary>
		public void RefreshPage()
		{
			// Clearing every page first means only the chosen page ends up selected.
			foreach (PageViewModel page in _rootPages)
			{
				page.IsSelected = false;
			} 
			PageViewModel pageToDisplay = _rootPages.FirstOrDefault(p => p.FunctionSupported(_state.Function));
			if (pageToDisplay != null)
			{
				pageToDisplay.IsSelected = true;
				return;
			}						
			// Reached when no page supports the function, for example the value 0 set by Init,
			// unless a page accepts it.
			pageToDisplay = _rootPages.First();
			pageToDisplay.IsSelected = true;
		}

		private void OnFunctionChanged(object sender, EventArgs e)
		{
			RefreshPage();
		}

		private IServiceLocator Service
		{
			get { return ServiceLocator.Current; }
		}
		#endregion
	}
}
