/*
 * Base for the power-profile pages: passes the service locator and messenger to
 * CurrentDataViewModelBase, reports support only for its own Function tag, and ignores navigation
 * requests.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using Melnoro.Dictionary;

namespace Melnoro.ViewModel.PageViewModels.CurrentData.PowerProfiles
{
    public class PowerProfilesViewModelBase : CurrentDataViewModelBase
    {
        #region Constructors

        public PowerProfilesViewModelBase()
        {
        }

        public PowerProfilesViewModelBase(IServiceLocator services,
            IMessenger messenger)
            : base(services, messenger)
        {
        }

        #endregion

        #region Overrides of ViewModelBase

        public override bool FunctionSupported(TagID tagID = TagID.Unknown)
        {
            return tagID == this.Function;
        }

        #endregion

        /// <summary>
        /// Derived pages keep this empty navigation handler unless they override it.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }
    }
}
