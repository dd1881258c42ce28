/*
 * Abstracts a dialog window so that the host can show it modally or modelessly and read its
 * result.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dialogs
{
	public interface IDialogView
	{
		void ShowDialog();
		void Show();

		object DataContext { get; set; }
		ContentControl DialogContent { get; }
		bool? DialogResult { get; }
		ContentControl Owner { get; set; }
		string Title { get; set; }
	}
}
