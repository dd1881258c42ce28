/*
 * A WPF control that pairs a path text box with a file-open dialog. Typed or chosen paths reach
 * the Text dependency property only through the text box's TextChanged handler, so bindings see
 * edits from either source.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Threading;
using System.IO;
using System.Windows.Markup;
using System.Windows.Resources;


namespace GARRIREL
{
    /// <summary>
    /// Interaction logic for FilePathEdit.xaml
    /// </summary>
    public partial class FilePathEdit : UserControl
    {
        /// <summary>
        /// One dialog instance is created in the constructor and reused for every click, so a
        /// CheckFileExist setting made on it stays in effect.
        /// </summary>
        private OpenFileDialog dlg;
        /// <summary>
        /// When true, a path that doesn't exist is created as an empty file after the dialog, but
        /// only while CheckFileExist is false.
        /// </summary>
        public bool CreateIfNotExist;

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(FilePathEdit), new PropertyMetadata(""));

        public FilePathEdit()
        {
            InitializeComponent();
            dlg = new OpenFileDialog();
            CreateIfNotExist = false;
        }

        /// <summary>
        /// The getter reads the dependency property, but the setter writes the inner text box; the
        /// value reaches the property only when FilePathText_TextChanged runs.
        /// </summary>
        public string Text
        {
            get
            {
                return this.GetValue(TextProperty) as string;
            }
            set
            {
                this.FilePathText.Text = value;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return this.FilePathText.IsReadOnly;
            }
            set
            {
                this.FilePathText.IsReadOnly = value;
                // Read-only mode also collapses the browse button, so the dialog can't change the
                // path either.
                this.ShowDlgBtn.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool CheckFileExist
        {
            get
            {
                return dlg.CheckFileExists;
            }
            set
            {
                dlg.CheckFileExists = value;
            }
        }

        private void ShowDlgBtn_Click(object sender, RoutedEventArgs e)
        {
            
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                Text = dlg.FileName;
            }

            // This runs even when the dialog was cancelled, so it then acts on whatever path is
            // already in Text.
            if (CreateIfNotExist && !string.IsNullOrEmpty(Text) && !File.Exists(Text) && !CheckFileExist)
                File.Create(Text).Dispose();

        }

        private void FilePathText_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SetValue(TextProperty, this.FilePathText.Text);
        }


    }
}
