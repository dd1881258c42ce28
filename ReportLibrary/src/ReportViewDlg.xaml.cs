/*
 * Code-behind for the report dialog: it shows the hosting window in the taskbar, closes the ribbon
 * backstage, passes check-all and uncheck-all on to RootTree, and can hide the Parameters and
 * Objects panels.
 */
using System.Windows;
using System.Windows.Controls;
using ReportLibrary.ViewModel;
using Telerik.Windows.Controls;

namespace ReportLibrary
{
    public partial class ReportViewDlg
    {
        public bool ForcedInvisibility = false;

        public ReportViewDlg()
        {
            InitializeComponent();
        }

        private void ReportViewDlg_OnLoaded(object sender, RoutedEventArgs e)
        {
            Window window = Parent as Window;
            if (window == null) return;

            window.ShowInTaskbar = true;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            RibbonView.IsBackstageOpen = false;
        }

        public void ShowWithoutTabs()
        {
            // Takes effect only when Parameters next changes visibility, so call it before the
            // dialog is shown; the flag is not reset here.
            ForcedInvisibility = true;
        }

        private void Parameters_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ForcedInvisibility)
            {
                Parameters.Visibility = Visibility.Collapsed;
                Objects.Visibility = Visibility.Collapsed;
            }
        }

        private void UncheckButtonClick(object sender, RoutedEventArgs e)
        {
            RootTree.UncheckAll();
        }

        private void CheckAllButtonClick(object sender, RoutedEventArgs e)
        {
            RootTree.CheckAll();
        }
    }
}
