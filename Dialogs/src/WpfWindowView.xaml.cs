/*
 * WPF window that implements IDialogView. The constructor centres it on its owner and applies the
 * current UI culture. Two handlers close the window: one when the content host collapses and one
 * when Escape is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Dialogs
{
	/// <summary>
	/// Interaction logic for WpfWindowView.xaml
	/// </summary>
	public partial class WpfWindowView : Window, IDialogView
	{
		public WpfWindowView()
		{
			InitializeComponent();

			Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentUICulture.Name);
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
		}

		public ContentControl DialogContent
		{
			get { return DialogContentInternal; }
		}

		/// <summary>
		/// The owner must be a Window; any other ContentControl fails the cast.
		/// </summary>
		ContentControl IDialogView.Owner { get { return Owner; } set { Owner = (Window)value; } }
		void IDialogView.ShowDialog() { ShowDialog(); }

		/// <summary>
		/// A collapsed content host counts as confirmation. DialogResult true is tried first; WPF
		/// rejects that assignment on a window not shown modally, so the failure is swallowed and
		/// Close still runs.
		/// </summary>
		void DialogWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (ContentHost.Visibility == Visibility.Collapsed)
			{
				try
				{ 
					this.DialogResult = true;
				}
				catch (Exception)
				{
				}
				this.Close();
			}
		}

		/// <summary>
		/// Escape leaves a null result, which InterpretDialogResult treats as a dismissal.
		/// </summary>
		void DialogWindow_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				try 
				{ 
					this.DialogResult = null;
				}
				catch (Exception)
				{
				}
				this.Close();
			}
		}

		#region IDialogView Members

		object IDialogView.DataContext
		{
			get { return this.DataContext; }
			set { this.DataContext = value; }
		}

		bool? IDialogView.DialogResult
		{
			get { return base.DialogResult; }
		}

		void IDialogView.Show()
		{
			base.Show();
		}
		#endregion
	}
}
