/*
 * Modal name prompt whose OK and Cancel buttons set DialogResult to true or false before closing,
 * and whose ReportName reads the entered text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace ReportLibrary
{
    /// <summary>
    /// Логика взаимодействия для NamePrompt.xaml
    /// </summary>
    public partial class NamePrompt : RadWindow
    {
        public NamePrompt()
        {
            InitializeComponent();
        }

        public String ReportName
        {
            get
            {
                // Read live from the text box, so it holds whatever the box contains at the moment
                // of the call, even after Cancel.
                return NameBlock.Text;
            }
        }

        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
