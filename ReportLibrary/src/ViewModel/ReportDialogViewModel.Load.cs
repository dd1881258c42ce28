using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.TextBased.Csv;

namespace ReportLibrary.ViewModel
{
    public partial class ReportDialogViewModel
    {
        /// <summary>
        /// Открывает сохраненный отчет (xlsx или csv) для просмотра; обратная операция к ExportReport;
        /// </summary>
        private void LoadReport()
        {
            WorkbookFormatProvidersManager.RegisterFormatProvider(new XlsxFormatProvider());
            WorkbookFormatProvidersManager.RegisterFormatProvider(new CsvFormatProvider());

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = "xlsx";
            dialog.Filter = String.Format("{1}-файл (*.{0})|*.{0}|{3}-файл (*.{2})|*.{2}", "xlsx", "Excel", "csv", "CSV");
            dialog.FilterIndex = 1;

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    using (var stream = dialog.OpenFile())
                    {
                        // The sheets come back unprotected; ReportSource protects them again when read.
                        ReportSource = WorkbookFormatProvidersManager.Import(Path.GetExtension(dialog.FileName), stream);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ошибка: \"" + ex.Message + "\"", "АРМ ПК ЗАРЯ", MessageBoxButton.OK);
                }
            }
        }
    }
}
