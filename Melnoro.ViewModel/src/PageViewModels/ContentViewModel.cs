/*
 * Hosts a child page view model that a subclass picks from the module through SelectContentFor.
 * Show chooses the child, either on every call or only on the first call depending on the
 * selection mode, and then shows it. Refresh, Hide and Cleanup are passed on to the child.
 * Assigning Content cleans up the child being replaced.
 */
using Melnoro.Model;
using GalaSoft.MvvmLight.Messaging;
using Melnoro.Model.KP;


namespace Melnoro.ViewModel.PageViewModels
{
	public abstract class ContentViewModel : PageViewModel
	{
		#region ContentSelectionMode
		protected enum ContentSelectionMode
		{
			Always,
			OneTime
		}
		#endregion


		#region Abstract
		protected abstract PageViewModel SelectContentFor(Base module);
		#endregion


		private readonly Base _module;
		private PageViewModel _content;
		private readonly ContentSelectionMode _contentSelectionMode;
		private bool _contentSelected;


		protected ContentViewModel(IMessenger messenger, Base module, ContentSelectionMode mode)
			: base(messenger)
		{
			_module = module;
			_contentSelectionMode = mode;
		}


		protected ContentViewModel(IMessenger messenger, Base module)
			: base(messenger)
		{
			_module = module;
			_contentSelectionMode = ContentSelectionMode.Always;
		}


		protected ContentViewModel(Base module)
		{
			_module = module;
			_contentSelectionMode = ContentSelectionMode.Always;
		}


		public override void Show()
		{
			base.Show();

			// In OneTime mode the flag is set even when SelectContentFor returns null, so a null
			// choice is not retried on later calls.
			if (_contentSelectionMode == ContentSelectionMode.Always || (_contentSelectionMode == ContentSelectionMode.OneTime && !_contentSelected))
			{
				#region Choose proper content
				Content = SelectContentFor(_module);

				_contentSelected = true;
				#endregion
			}

			if (Content != null)
				Content.Show();
		}


		public override void Refresh()
		{
			base.Refresh();

			if (Content != null)
				Content.Refresh();
		}


		public override void Hide()
		{
			base.Hide();

			if (Content != null)
				Content.Hide();
		}


		public override void Cleanup()
		{
			if (Content != null)
				Content.Cleanup();

			base.Cleanup();
		}


		public virtual PageViewModel Content
		{
			get { return _content; }
			set
			{
				// Returning on the same instance keeps the current child from being cleaned up
				// while it stays assigned.
				if (_content == value)
					return;

				if (_content != null)
					_content.Cleanup();

				_content = value;
				RaisePropertyChanged(() => Content);
			}
		}


		protected Base Module { get { return _module; } }
	}
}
