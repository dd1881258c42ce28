/*
 * Builds the archiving-settings page. The constructor sets the page title and the help topic. The
 * page reports a fixed page ID and one supported function tag, and picks its inner page from the
 * module's type: a Controller gets a ControllerStorageConfigViewModel, and any other module, null
 * included, gets an EmptyPageViewModel.
 */
using System.Windows.Forms;
using System.Windows.Input;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Properties;
using System.IO;
using Grid;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace Melnoro.ViewModel.PageViewModels.Storage
{
    public class StorageConfigViewModel : ContentViewModel
    {
        /// <summary>
        /// Help topic opened on F1; its numeric value is passed to Help.ShowHelp as the TopicId
        /// string.
        /// </summary>
        private readonly HelpIndex _helpIndex;
        #region Constructor

        public StorageConfigViewModel(Base module)
            : base(module)
        {

            Title = global::Common.Strings.Properties.Resources.Archive;
            _helpIndex = HelpIndex.ConfiguringInformationArchivingSettings;
        }

        #endregion

        #region Overrided

        internal override PageID ID
        {
            get { return PageID.StorageConfig; }
        }


        /// <summary>
        /// Navigating to an object or property has no effect on this page.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        public void ShowHelp(object sender, KeyEventArgs e)
        {
            // Only F1 reacts. The help file path joins DocPath and HelpFileName from settings.
            if (e.Key == Key.F1)
                Help.ShowHelp(null, Path.Combine(Settings.Default.DocPath, Settings.Default.HelpFileName), HelpNavigator.TopicId, ((int)_helpIndex).ToString());
        }

        public override bool FunctionSupported(TagID tagID = TagID.TCP__INVALID_TCP_CODE)
        {
            // True only for AFTerminal_DISK_INFO, so a call with the default TCP__INVALID_TCP_CODE
            // argument returns false.
            return tagID == Function;
        }

        public override TagID Function
        {
            get
            {
                return TagID.AFTerminal_DISK_INFO;
            }
            
        }

        protected override PageViewModel SelectContentFor(Base module)
        {
            // `as` gives null both for a null module and for a module that is not a Controller, so
            // both reach the empty page.
            var controller = module as Controller;
            if (controller != null)
            {
                return new ControllerStorageConfigViewModel(controller);
            }


            return new EmptyPageViewModel();
        }

        #endregion
    }
}
