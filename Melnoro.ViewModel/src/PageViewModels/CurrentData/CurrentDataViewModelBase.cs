/*
 * Base for pages on the Current Data tab: each instance reports PageID.CurrentData, supports only
 * the tag equal to its Function, and ignores navigation requests.
 */
using GalaSoft.MvvmLight.Messaging;
using Grid;
using CommonServiceLocator;

namespace Melnoro.ViewModel.PageViewModels.CurrentData
{
    public class CurrentDataViewModelBase : PageViewModel
    {
        public CurrentDataViewModelBase() : base()
        {
        }

        public CurrentDataViewModelBase(IServiceLocator services, IMessenger messenger) : base(services, messenger)
        {
        }

        internal override PageID ID { get { return PageID.CurrentData; } }

        public override bool FunctionSupported(TagID tagID = TagID.DefaultBase)
        {
            return tagID == Function;
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {

        }
    }
}
