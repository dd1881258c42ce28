/*
 * Top-level traffic page. It sets its title and reports a fixed page ID and the UPRG_DEV_STAT
 * function tag. Server agents go to ServerTrafficConfigViewModel, and every other module, null
 * included, gets an EmptyPageViewModel.
 */
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.Traffic
{
    public class TrafficConfigViewModel : ContentViewModel
    {
        #region Constructor

        public TrafficConfigViewModel(Base module)
            : base(module)
        {
            Title = Resources.Traffic;
        }

        #endregion

        #region Overrided

        internal override PageID ID
        {
            get { return PageID.TrafficConfig; }
        }

        public override void NavigateTo(Grid.IObjectBase @object, Grid.PropertyType? propertyType = null)
        {
        }

        public override bool FunctionSupported(Grid.TagID tagID = Grid.TagID.TCP__INVALID_TCP_CODE)
        {
            return tagID == Function;
        }

        public override Grid.TagID Function
        {
          get { return Grid.TagID.UPRG_DEV_STAT; }
        }
        protected override PageViewModel SelectContentFor(Base module)
        {
            // `is` is false for null, so a null module never reaches the server page constructor,
            // which throws on null.
            if (module is AgentServer)
                return  new ServerTrafficConfigViewModel(module as AgentServer);

            return new EmptyPageViewModel();
        }

        #endregion
    }
}
