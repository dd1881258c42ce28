/*
 * Keeps at most one of the Expanders wired to Expander_OnExpanded open: when one expands, the
 * previously expanded one is collapsed.
 */
using System.Windows;
using System.Windows.Controls;
using Melnoro.ViewModel.DialogViewModels;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для ControllerSearchWindow.xaml
    /// </summary>
    public partial class ControllerSearchWindow : UserControl
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "DataContext is saved for future use")]
        public ControllerSearchWindow() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the Expander that expanded most recently; collapsing it by hand does not clear
        /// this field.
        /// </summary>
        private Expander _lastExpanded;

        private void Expander_OnExpanded(object sender, RoutedEventArgs e)
        {
            Expander responder = sender as Expander;
            if (_lastExpanded != null)
            if (responder != _lastExpanded) _lastExpanded.IsExpanded = false;
            _lastExpanded = responder;
        }
    }
}
