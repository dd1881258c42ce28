/*
 * Code-behind for a dialog window that exposes its content host, title, owner, data context and
 * result through IDialogView. Every path that closes the window sets DialogResult first: OK,
 * Return and collapsing the window give true, No gives false, and Cancel and Escape give null.
 * Once loaded, the window drops any fixed width and sizes itself to its content.
 */
namespace Dialogs.TelerikHost
{
    using System.Windows.Controls;
    using System.Windows.Input;
    using Telerik.Windows.Controls;

    public partial class DialogView : IDialogView
    {
        public DialogView()
        {
            InitializeComponent();
            // Turning sizing-to-content off and then on again leaves the window sized by its
            // content after InitializeComponent.
            SizeToContent = false;
            SizeToContent = true;
        }

        public ContentControl DialogContent
        {
            get
            {
                return DialogContentInternal;
            }
        }

        public string Title
        {
            get
            {
                // Header can hold any object, so the title is read back as its string form.
                return Header.ToString(); 
            }

            set
            {
                Header = value;
            }
        }

        private void DialogWindow_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Collapsing the window counts as acceptance, the same as pressing OK.
            if (Visibility == System.Windows.Visibility.Collapsed)
            {
                DialogResult = true;
                Close();
            }
        }

        private void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void No_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = null;
            Close();
        }

        private void DialogWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Other keys are ignored here.
            switch (e.Key)
            {
                case Key.Return:
                    { DialogResult = true; Close(); break; }
                case Key.Escape:
                    { DialogResult = null; Close(); break; }
            }
        }

        private void DialogWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Width != double.NaN)
            {
                // Width is cleared to NaN while sizing-to-content is off, so the final true
                // assignment sizes the window by its content instead of by a fixed width.
                SizeToContent = false;
                Width = double.NaN;
                SizeToContent = true;
            }
        }

        #region IDialogView Members

        object IDialogView.DataContext
        {
            get
            {
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }

        /// <summary>
        /// Callers read this after ShowDialog returns to tell OK (true), No (false) and Cancel
        /// (null) apart.
        /// </summary>
        bool? IDialogView.DialogResult
        {
            get
            {
                return this.DialogResult;
            }
        }

        ContentControl IDialogView.Owner
        {
            get
            {
                return this.Owner;
            }
            set
            {
                this.Owner = value;
            }
        }

        void IDialogView.ShowDialog()
        {
            // Each explicit member forwards to the window's own member, so callers that hold only
            // IDialogView can drive the window.
            this.ShowDialog();
        }

        void IDialogView.Show()
        {
            this.Show();
        }

        #endregion
    }
}
