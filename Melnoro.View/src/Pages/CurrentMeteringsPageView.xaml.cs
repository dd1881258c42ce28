using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for CurrentMeteringsPageView.xaml
    /// </summary>
    public partial class CurrentMeteringsPageView : UserControl
    {
        #region .ctor

        /// <summary>
        /// .ctor
        /// </summary>
        public CurrentMeteringsPageView()
        { InitializeComponent(); }

        #endregion .ctor
    }
}
