/*
 * Code-behind for the current data page; the constructor only loads the XAML-defined content, and
 * nothing else is done in code here.
 */
namespace Melnoro.View.Pages
{
    using System.Windows;
    using System.Windows.Controls;

    using Grid;

    using Melnoro.IKPBasis;


    using Syncfusion.UI.Xaml.Grid;

    using Syncfusion.Windows.Controls.Input;

    using Telerik.Windows.Controls;

    /// <summary>
    /// Логика взаимодействия для CurrentDataPageView.xaml
    /// </summary>
    public partial class CurrentDataPageView
    {
        public CurrentDataPageView()
        {
            InitializeComponent();
        }
       
    }
}
