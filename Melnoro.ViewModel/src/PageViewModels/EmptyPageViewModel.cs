/*
 * Placeholder page that only carries a prompt string, and navigating to it does nothing.
 */
using Grid;


namespace Melnoro.ViewModel.PageViewModels
{
	public class EmptyPageViewModel : PageViewModel
	{
		public EmptyPageViewModel()
		{
			Prompt = string.Empty;
		}


		public EmptyPageViewModel(string prompt)
		{
			Prompt = prompt;
		}


		internal override PageID ID { get { return PageID.EmptyPage; } }


		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
		{
		}


		public override bool FunctionSupported(TagID tagID = TagID.None)
		{
			// Function is TagID.None, so only None, which is also the default argument, counts as
			// supported.
			return tagID == Function;
		}


		public override TagID Function { get { return TagID.None; } }
		public string Prompt { get; private set; }
	}
}
