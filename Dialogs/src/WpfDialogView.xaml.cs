using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace Dialogs
{
    /// <summary>Реализация диалогового окна как простого WPF окна.</summary>
    public partial class WpfDialogView : Window, IDialogView
    {
        public WpfDialogView()
        {
            InitializeComponent();

            // Setting Manual first and then WidthAndHeight makes the assignment a real change, so
            // the window measures its content again.
            SizeToContent = SizeToContent.Manual;
            SizeToContent = SizeToContent.WidthAndHeight;

            // по центру
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // установка языка для данного окна
            this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.Name);
        }

        // Gets the content.
        public System.Windows.Controls.ContentControl DialogContent
        {
            get
            {
                return DialogContentInternal;
            }
        }

        #region IDialogView members

        // Gets or sets the owner.
        System.Windows.Controls.ContentControl IDialogView.Owner
        {
            get
            {
                return Owner;
            }

            set
            {
                Owner = (Window)value;
            }
        }

        // Shows view.
        void IDialogView.ShowDialog()
        {
            this.ShowDialog();
        }
        #endregion

        #region Window handlers

        // Window IsVisibleChanged handler.
        private void DialogWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the content grid counts as confirmation, so a dialog whose view collapses it
            // closes with a true result even without buttons.
            if (ContentHost.Visibility == Visibility.Collapsed)
            {
                // Setting DialogResult throws when the window was opened with Show rather than
                // ShowDialog; the error is swallowed so Close still runs.
                try 
                {
                    // Скрыли главный Grid -> запоминть результат и закрываем.
                    // Сделано на тот слачай, если убрали кнопки.
                    this.DialogResult = true; 
                }
                catch (System.Exception) 
                {
                }

                // Close runs whether or not DialogResult could be set, so modeless windows close
                // too.
                this.Close();
            }
        }

        // Button Click handler.
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Confirm maps to true, No to false and Cancel to null; the host view model reads
            // these three values as the result.
            try
            {
                this.DialogResult = true;
            }
            catch (System.Exception)
            {
            }

            this.Close();
        }

        // Button Click handler.
        private void No_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Запоминаем результат.
                this.DialogResult = false;
            }
            catch (System.Exception)
            {
            }

            this.Close();
        }

        // Button Click handler.
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Запоминаем результат.
                this.DialogResult = null;
            }
            catch (System.Exception)
            {
            }

            this.Close();
        }

        // Window KeyDown handler.
        private void DialogWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys are ignored unless the data context is a HostViewModel, because the Enter
            // setting is read from it.
            HostViewModel host_vm = this.DataContext as HostViewModel;
            if (host_vm == null)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Return:
                    {
                        // Enter confirms only when UseEnterAsOk is set; otherwise the key is left
                        // to the focused control, for example as a line break.
                        if (true == host_vm.UseEnterAsOk)
                        {
                            // В данный момент в фокусе находится контрол с переносом строки.
                            // При нажатии на Enter перенос строки не сработает.
                            // Подтверждаем диалоговое окно.

                            try
                            {
                                this.DialogResult = true;
                            }
                            catch (System.Exception)
                            {
                            }

                            this.Close();
                        }

                        break;
                    }

                // Escape always cancels with a null result, whatever the Enter setting is.
                case Key.Escape:
                    {
                        // Запоминаем результат и закрываем окно.
                        try
                        {
                            this.DialogResult = null;
                        }
                        catch (System.Exception)
                        {
                        }

                        this.Close();

                        break;
                    }
            }
        }

        // Обработчик загрузки.
        private void DialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Для того, чтобы определить нужный размер окна,
            // нужно отключить автоматическое изменение размера окна.
            this.SizeToContent = SizeToContent.Manual;

            // вычислить и установить желаемые размеры окна
            this.Width = double.NaN;

            // Теперь включаем автоматическое определение размера окна.
            this.SizeToContent = SizeToContent.WidthAndHeight;
        }

        // Обработчик закрытия окна. 
        private void DialogWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The host view model may veto closing; only an explicit false cancels it, while true
            // or null let the window close.
            try
            {
                var host_vm = this.DataContext as HostViewModel;
                if (host_vm == null)
                {
                    return;
                }

                // Every close path, including buttons and keys, passes through this check, so a
                // refusal keeps the window open after DialogResult was set.
                bool? res = host_vm.TryClose();
                if (res == false)
                {
                    e.Cancel = true;
                }
            }
            catch (System.Exception)
            {
            }
        }

        #endregion
    }
}
