/*
 * Shows no settings of its own and supports no function but the null tag; callers reach the module
 * only through the Module property.
 */
using Grid;
using Melnoro.Model.KP;
using Melnoro.ViewModel.PageViewModels.Service;

namespace Melnoro.ViewModel.PageViewModels.Communication
{
    /// <summary>
    /// Fallback page for modules with no dedicated communication settings; it only holds the
    /// module.
    /// </summary>
    public class CommonCommunicationConfigViewModel : PageViewModel
    {
        public CommonCommunicationConfigViewModel(Base module)
        {
            Module = module;
        }
        internal override PageID ID { get { return PageID.CommonCommunicationConfig; } }
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }
        public override bool FunctionSupported(TagID tagID = TagID.NULL)
        {
            // Function is always TagID.NULL, so this is true only for a call with no argument or
            // with TagID.NULL.
            return tagID == Function;
        }
        public override TagID Function { get { return TagID.NULL; } }
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public Base Module { get; private set; }
    }
}
