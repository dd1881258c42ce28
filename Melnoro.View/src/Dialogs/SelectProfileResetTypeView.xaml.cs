/*
 * Constructs the profile-reset selection UserControl from its XAML markup; InitializeComponent is
 * the only work done in this code.
 */
using Melnoro.ViewModel.DialogViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для SelectProfileResetTypeView.xaml
    /// </summary>
    public partial class SelectProfileResetTypeView : UserControl
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "DataContext is saved for future use")]
        public SelectProfileResetTypeView() : base()
        {
            InitializeComponent();
        }
    }
}
