/*
 * Base for current-meterings pages. Both constructors pass straight to CurrentDataViewModelBase,
 * function support is an exact match with Function, and navigation does nothing. State and
 * CenterNumber are virtual so derived pages can back them.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using CommonServiceLocator;
using Melnoro.IKPBasis.ObjId;
using Melnoro.ViewModel.PageViewModels.CurrentData;

namespace Melnoro.ViewModel.PageViewModels.CurrentMeterings
{
    public class MeteringsViewModelBase : CurrentDataViewModelBase
    {
        public MeteringsViewModelBase()
            : base()
        {
        }

        public MeteringsViewModelBase(IServiceLocator services, IMessenger messenger)
            : base(services, messenger)
        {
        }

        public override bool FunctionSupported(TagID tagID = 0) { return tagID == Function; }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            // do nothing
        }

        // Status string
        public virtual string State { get; set; }

        // Центр опроса контроллера
        public virtual int CenterNumber { get; set; }

        /// <summary>
        /// The default lookup finds nothing and returns null; derived pages may override it.
        /// </summary>
        internal virtual MeteringViewModel GetByToi(TOI toi)
        {
            return null;
        }
    }
}
