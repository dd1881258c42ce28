/*
 * Maps the catalogue's fixed column names to positions and lets cells be read and written by
 * column name and by row name, a row's name being its first column. Row 0 holds a header line
 * starting with '#', which SetHeader rebuilds from the column map before every named write.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.CfgFiles.InfoCsv
{
	public class InfoCsvParser : MemCSVFile
	{
		public const string ColumnFilename = "PROGRAMM";
		public const string ColumnFileMode = "TYPE";
		public const string ColumnLinkOn = "LINK";
		public const string ColumnPath = "PATH";
		public const string ColumnLength = "LENGTH";
		public const string ColumnMd5 = "MD5";
		public const string ColumnDate = "DATE";
		public const string ColumnVersion = "VERSION";
		public const string ColumnIdent = "IDENT";
		public const string ColumnControllers = "KP";
		public const string ColumnFiles = "CONTENT";
		public const string ColumnFilesDepends = "DEPENDS";
		public const string ColumnNote = "NOTE";

		/// <summary>
		/// Column name to zero-based position; the defaults cover all 13 names, and LoadFile1 may
		/// reorder them after the file's own header.
		/// </summary>
		private readonly Dictionary<string, int> _headers;

		public InfoCsvParser ()
		{
			_headers = new Dictionary<string, int>
					{
						         {ColumnFilename, 0},
						         {ColumnFileMode, 1},
						         {ColumnLinkOn, 2},
						         {ColumnPath, 3},
						         {ColumnLength, 4},
						         {ColumnMd5, 5},
						         {ColumnDate, 6},
						         {ColumnVersion, 7},
						         {ColumnIdent, 8},
						         {ColumnControllers, 9},
						         {ColumnFiles, 10},
						         {ColumnFilesDepends, 11},
						         {ColumnNote, 12}
					};
		}

		/// <summary>
		/// Loads the file and, when the first line starts with '#', takes the column positions from
		/// it and drops that line from Rows. Row 0 then holds the header SetHeader writes and the
		/// data rows follow it. Returns false for an empty result.
		/// </summary>
		public bool LoadFile1 (string filename)
		{
			var success = LoadFile (filename);
			if (success)
			{
				var headerRow = Rows[0];
				if (headerRow[0] == '#')
				{
					var headers = headerRow.Split (';');
					var posCol = 0;
					var defaults = _headers.Keys.ToList ();
					_headers.Clear ();
					foreach (var header in headers)
					{
						var head = header;
						if (head.Length > 0 && head[0] == '#')
						{
							head = head.Substring (1);
						}
						_headers[head.ToUpper ()] = posCol++;
					}
					// Default columns the header does not list go after its own.
					foreach (var name in defaults.Where (n => !_headers.ContainsKey (n)))
					{
						_headers[name] = posCol++;
					}
					var rows = Rows.ToList ();
					rows.RemoveAt (0);
					Rows = rows.ToArray ();
				}
				success = Rows.Any ();
				if (success)
				{
					// The header that SetCellValue keeps at row 0 goes there now, so data rows are read
					// from 1 (as after LoadFile) and setting a cell moves none of them.
					SetHeader ();
				}
			}
			return success;
		}

		/// <summary>
		/// Returns the index of the first row whose first column equals rowname (case-sensitive),
		/// or Rows.Length when none does, which SetCellValue takes as a new row.
		/// </summary>
		private int GetRowByName (string rowname)
		{
			var row = 0;
			foreach (var tempRow in Rows)
			{
				var cols = Columns (tempRow);
				if (cols.Any () && cols[0].Equals (rowname))
				{
					break;
				}
				row++;
			}
			return row;
		}

		public string GetCellValue (int row, string colname, string def = "")
		{
			// Column names are matched upper-cased; a name not in the map throws
			// KeyNotFoundException.
			var col = _headers[colname.ToUpper ()];
			return GetCellValue (row, col, def);
		}

		public string GetCellValue (string rowname, int col, string def = "")
		{
			var row = GetRowByName (rowname);
			return GetCellValue (row, col, def);
		}

		public string GetCellValue (string rowname, string colname, string def = "")
		{
			var row = GetRowByName (rowname);
			var col = _headers[colname.ToUpper ()];
			return GetCellValue (row, col, def);
		}

		public string GetRow (string rowname)
		{
			var row = GetRowByName (rowname);
			return GetRow (row);
		}

		public string GetCol (string colname)
		{
			var col = _headers[colname.ToUpper ()];
			return GetCol (col);
		}

		public bool SetCellValue (string rowname, string colname, string val)
		{
			SetHeader ();

			var row = GetRowByName (rowname);
			var col = _headers[colname.ToUpper ()];
			// A new row gets its name written to column 0 first, so later lookups by name find it.
			if (row == Rows.Length && col != 0)
			{
				SetCellValue (row, 0, rowname);
			}
			return SetCellValue (row, col, val);
		}

		/// <summary>
		/// Example: with the default map the line is "#PROGRAMM;TYPE;…;NOTE"; a position that no
		/// name holds gives an empty field.
		/// </summary>
		private void SetHeader ()
		{
			var firstLine = "#";
			for (int i = 0; i < _headers.Count; i++)
			{
				var pairs = _headers.FirstOrDefault (h => h.Value == i);
				firstLine += (string.IsNullOrWhiteSpace (pairs.Key)) ? ";" : pairs.Key + ";";
			}
			firstLine = firstLine.TrimEnd (ColumnDelimeter);
			if (!Rows.Any ())
			{
				Rows = new [] { firstLine };
				return;

			}
			// A row 0 that already starts with "#PROGRAMM" is replaced in place; otherwise the
			// header is inserted in front, shifting every row down by one.
			if (Rows[0].Split (ColumnDelimeter)[0] == "#" + ColumnFilename)
			{
				Rows[0] = firstLine;
				return;
			}
			var list = Rows.ToList ();
			list.Insert (0, firstLine);
			Rows = list.ToArray ();
		}
	}
}
