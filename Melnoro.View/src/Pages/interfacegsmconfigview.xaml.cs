namespace Melnoro.View.Pages
{
    using System.Windows.Controls;

    /// <summary>
    /// Логика взаимодействия для InterfaceGSMConfigView.xaml
    /// </summary>
    public partial class InterfaceGSMConfigView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; all behaviour comes from bindings.
        /// </summary>
        public InterfaceGSMConfigView() { InitializeComponent(); }
    }
}
