/*
 * Builds this UserControl from its XAML markup; the constructor only calls InitializeComponent,
 * and the class adds no other behavior.
 */
using System.Windows;
using System.Windows.Controls;
using Melnoro.ViewModel.DialogViewModels;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для ConfigWritingView.xaml
    /// </summary>
    public partial class ConfigWritingView : UserControl
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "DataContext is saved for future use")]
        public ConfigWritingView() : base()
        {
            InitializeComponent();
        }
    }
}
