/*
 * Base class for spreadsheet reports. It holds the settings a report exposes, such as the allowed
 * app, object kinds, tags, metering and interval types, and display flags. It also has two virtual
 * GetData overloads that show a message box and return null unless a subclass overrides them.
 * Protected helpers prepare cell text and worksheet names for the workbook a subclass builds.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Grid;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Grid.Measures;
using System.Windows;
using System.Data;
using ReportLibrary.Tree;

namespace ReportLibrary
{
	/// <summary>
	/// Base for spreadsheet reports; subclasses override GetData.
	/// </summary>
	public class ReportExtended : INotifyPropertyChanged
	{
		public ReportsApp AllowedApp;
		public ReportsTypes ReportType;
		public List<ObjectConsts> AllowedObjects;
		public ObjectConsts TargetObject;
		public List<ObjectConsts> TargetObjects;
		public TagID? AllowedMeteringTagId;
		public TagID? AllowedIntervalTagId;

		public event PropertyChangedEventHandler PropertyChanged;

		void NotifyPropertyChanged(string propertyName = "")
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public string TypeName { get { return ReportType.Description(); } }

		#region report
		public virtual Workbook GetData(ReportHandler reportHandler)
		{
			MessageBox.Show("в класс отчета не переопределен метод void GetData()!");
			return null;
		}
		#endregion

		#region Properties

		/// <summary>
		/// True when an interval-type or a meter-type parameter is present; selectable objects do
		/// not count.
		/// </summary>
		public bool IsHaveParameters
		{
			get{return IsHaveIntervalTypeParameter || IsHaveMeterTypeParameter; }
		}

		public bool IsHaveSelectibleObjects { get; set; }

		public bool IsHaveMeterTypeParameter { get; set; }
		public IEnumerable<Grid.Measures.Type> AllowedMeteringTypes { get; set; }

		public IEnumerable<IntervalType> AllowedIntervalTypes { get; set; }		
		public bool IsHaveIntervalTypeParameter { get; set; }

		public bool IsIndicationCollapsed { get; set; }
		public bool IsConsumptionCollapsed { get; set; }
		public bool IsCanSaved { get; set; }
		
		ReportLibrary.Tree.IReportTreeFilter _objectFilter;
		public ReportLibrary.Tree.IReportTreeFilter ObjectFilter
		{
			get { return _objectFilter; }
			set { _objectFilter = value; }
		}

		#endregion

		#region Get Report
		/// <summary>
		/// Overload that also takes a DataTable, with the same fallback of a message box and a null
		/// workbook.
		/// </summary>
		public virtual Workbook GetData(ReportHandler currentHandler, DataTable table)
		{
			MessageBox.Show("в класс отчета не переопределен метод void GetData()!");
			return null;
		}
		#endregion
		const string DefaultSheetName = "Sheet";
		const string ContinuationSymbols = "...";
		const int SheetNameMaxSize = 31;

		/// <summary>
		/// Wraps the value as a formula that returns a string literal, so the spreadsheet keeps it
		/// as text. A null value gives an empty string.
		/// </summary>
		protected string ValidCell(object cell)
		{
			// Embedded quotes are doubled so the string literal stays closed; e.g. a"b becomes
			// ="a""b".
			return ("=\"" + ((cell != null ? cell.ToString() : null) ?? string.Empty).Replace("\"", "\"\"") + "\"");
		}

		/// <summary>
		/// Only spaces and '#' are removed. There is no length cap and no fallback, so an all-space
		/// name comes back empty, and a null name throws NullReferenceException.
		/// </summary>
		protected string ValidWorksheets(string name)
		{
			return name.Replace(" ", "").Replace("#", "");
		}

		/// <summary>
		/// Removes the characters not allowed in sheet names. An empty result becomes "Sheet".
		/// </summary>
		protected string ValidWorksheetsName(string name, bool displayContinuation = false)
		{
			// A null name throws here. E.g. "Q1: [Main]" becomes "Q1 Main" after the colon and
			// brackets are stripped.
			string result = name.Replace("\\", string.Empty)
				   .Replace("/", string.Empty)
				   .Replace("?", string.Empty)
				   .Replace("*", string.Empty)
				   .Replace("[", string.Empty)
				   .Replace("]", string.Empty)
				   .Replace(":", string.Empty)
				   .Replace("'", string.Empty);

			// The check runs after stripping, so a name such as "??" made only of removed
			// characters also gives "Sheet".
			if (string.IsNullOrEmpty(result))
			{
				return DefaultSheetName;
			}

			// Sheet names are capped at 31 characters. With continuation, 28 characters are kept
			// and "..." is added, giving 31.
			if (result.Length > SheetNameMaxSize)
			{
				if (displayContinuation)
				{
					return result.Substring(0, SheetNameMaxSize - ContinuationSymbols.Length) + ContinuationSymbols;
				}
				else
				{
					// Without continuation, the first 31 characters are kept and the rest is
					// dropped with no marker.
					return result.Substring(0, SheetNameMaxSize);
				}
			}

			return result;
		}
	}
}
