/*
 * Code-behind for the loading window. When the sender's Visibility becomes Collapsed, the window
 * closes itself. If closing fails, every exception in the inner chain is logged and a message box
 * points the user to the log.
 */
namespace Melnoro.View
{
	#region

	using System;
	using System.Windows;
	using System.Windows.Automation.Peers;
	using System.Windows.Controls;

	using NLog;

	#endregion

	/// <summary>
	///     Interaction logic for StartView.xaml
	/// </summary>
	public partial class StartView
	{
		public StartView()
		{
			this.InitializeComponent();
		}

		private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var control = sender as UserControl;

			try
			{
				if (control.Visibility == Visibility.Collapsed)
				{
					this.Close();
				}
			}
			catch (Exception ex)
			{
				var log = LogManager.GetCurrentClassLogger();
				log.Error("Сбой при закрытии окна загрузки:");
				// Walks the InnerException chain, writing one log line per level until it reaches
				// null.
				while (ex != null)
				{
					log.Error("{0}: {1}", ex.Message, ex.StackTrace);
					ex = ex.InnerException;
				}

				MessageBox.Show(
					"Сбой при закрытии окна загрузки, см. файл отладки",
					"Ошибка",
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
			}
		}
	}
}
