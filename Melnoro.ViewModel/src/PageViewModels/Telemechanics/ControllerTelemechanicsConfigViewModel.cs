/*
 * Chooses the telemechanics settings page for one controller, once, in the constructor, and
 * exposes it through Content. Controller kinds are tested in a fixed order (KPR01M, MP04, CP2,
 * USPD) and the first match wins; anything else gets an EmptyPageViewModel. The first two depend
 * on Linux support: a KPR01M always needs SupportEventsIVKEOnLinux, while an MP04 needs it only
 * when the controller runs on Linux.
 */
using Grid;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Main;

namespace Melnoro.ViewModel.PageViewModels.Telemechanics
{
    public class ControllerTelemechanicsConfigViewModel : PageViewModel
    {
        #region Constructor
        public ControllerTelemechanicsConfigViewModel(Controller controller)
        {
            Content = SelectContentFor(controller);
        }
        #endregion

        #region Overrided

        internal override PageID ID
        {
            get { return PageID.ControllerTelemechanicsConfig; }
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        public override bool FunctionSupported(TagID tagID = TagID.TCP__INVALID_TCP_CODE)
        {
            // Function is TCP__INVALID_TCP_CODE here, so a call with the default argument returns
            // true and any other tag returns false.
            return tagID == Function;
        }

        public override TagID Function
        {
            get
            {
                return Grid.TagID.TCP__INVALID_TCP_CODE;
            }
            
        }
        #endregion

        #region Properties

        public PageViewModel Content { get; private set; }
		
		public bool IsEmpty
		{
			// True for the placeholder that SelectContentFor returns when no controller kind
			// matched.
			get { return Content == null || (Content is EmptyPageViewModel); }
		}


        #endregion

        #region Methods

        
        private PageViewModel SelectContentFor(Controller controller)
        {
            // Computed once and used only by the MP04 branch; the KPR01M branch checks IVKE
            // support even when the controller is not on Linux.
            var onLinux = controller.OnLinux();

            ControllerKPR01M ke;
            if (controller.IsKPRControllerType(out ke) && ke.SupportEventsIVKEOnLinux())
            {
				return new KPR01TelemechanicsConfigViewModel(ke);
            }

            ControllerMP04 mp;
            if (controller.IsMPControllerType(out mp))
            {
                // An MP04 that fails this check does not return here; it falls through to the CP2
                // and USPD tests and then to the empty page.
                if(!onLinux || mp.SupportEventsIVKEOnLinux())
                   return new MP04TelemechanicsConfigViewModel(mp);
            }

            if (controller is ControllerCP2)
            {
              return new CP2TelemechanicsConfigViewModel((ControllerCP2) controller);
            }

            if (controller is ControllerUSPD)
            {
                return new USPDTelemechanicsConfigViewModel((ControllerUSPD)controller);
            }

            return new EmptyPageViewModel();

        }
        #endregion
    }
}
