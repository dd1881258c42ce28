using GalaSoft.MvvmLight;
using Melnoro.IKPBasis.CEE;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.DialogViewModels
{
    /// <summary>
    /// Carries the profile reset depth chosen in a dialog, starting at ResetWithBackup, plus
    /// whether the target runs on Linux.
    /// </summary>
    public class SelectProfileResetTypeViewModel : ViewModelBase
    {
        #region Fields

        private readonly bool _onLinux;

        #endregion

        #region Constructors

        public SelectProfileResetTypeViewModel(bool onLinux)
        {
            ResetType = ProfileResetType.ResetWithBackup;
            _onLinux = onLinux;
        }

        #endregion

        #region Properties

        public string Title
        {
            get
            {
                return Resources.ChooseProfileResetDeep;
            }
        }

        /// <summary>
        /// Plain auto-property: changes raise no notification.
        /// </summary>
        public ProfileResetType ResetType { get; set; }

        public bool OnLinux
        {
            get { return _onLinux; }
        }

        #endregion
    }
}
