/*
 * Defines an attached EmployeeWorkbook property. When its value changes on a RadSpreadsheet, the
 * new Workbook is assigned to that spreadsheet; on other elements the value is only stored.
 */
using Telerik.Windows.Documents.Spreadsheet.Model;
using Telerik.Windows.Controls;
using System.Windows;

namespace ReportLibrary
{
	public static class SpreadsheetAttachedProperties
	{
		public static Workbook GetEmployeeWorkbook(DependencyObject obj)
		{
			return (Workbook)obj.GetValue(EmployeeWorkbookProperty);
		}

		public static void SetEmployeeWorkbook(DependencyObject obj, Workbook value)
		{
			// Passing null leaves the stored workbook unchanged; bindings set the property
			// directly and skip this check.
			if (value == null)
			{
				return;
			}

			obj.SetValue(EmployeeWorkbookProperty, value);
		}

		public static readonly DependencyProperty EmployeeWorkbookProperty =
			DependencyProperty.RegisterAttached("EmployeeWorkbook", typeof(Workbook), typeof(SpreadsheetAttachedProperties), new PropertyMetadata(null, OnEmployeeWorkbookChanged));

		private static void OnEmployeeWorkbookChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RadSpreadsheet spreadsheet = d as RadSpreadsheet;
			if (spreadsheet != null)
			{
				spreadsheet.Workbook = (Workbook)e.NewValue;
			}
		}
	}
}
