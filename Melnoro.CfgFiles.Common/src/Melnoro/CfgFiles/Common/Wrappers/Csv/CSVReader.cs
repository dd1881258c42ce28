/*
 * Reads a semicolon-delimited text source into memory in one pass through TextFieldParser, then
 * hands the rows out one at a time. Each ReadCsv overload clears the stored rows and funnels into
 * ParseItem, which keeps the first line both as the header names and as the first stored record.
 * GetNextRecord and GetNextPairRecord share one cursor, so a read has to happen before iteration
 * starts.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace Melnoro.CfgFiles.Common.Wrappers.Csv
{
    public class CsvReader
    {
        #region Fields
        /// <summary>
        /// Index of the next record that GetNextRecord returns. The stream overloads reset it to
        /// zero.
        /// </summary>
        private int _row;
        private readonly List<string[]> _cells;
        private string[] _headerColumns;

        #endregion


        #region Public methods
        public CsvReader() { _headerColumns = new string[0]; _cells = new List<string[]>(); }

        public bool ReadCsv(string filename)
        {
		    _cells.Clear();
		    // A missing file short-circuits to false without opening anything. Otherwise the
		    // stream overload does the parsing.
		    return File.Exists(filename)
		           && ReadCsv(new FileStream(filename, FileMode.Open ));
        }

	    public bool ReadCsv(string filename, Encoding selectedEncoding)
	    {
		    _cells.Clear();
		    return File.Exists(filename)
		           && ReadCsv(new FileStream(filename, FileMode.Open), selectedEncoding);
	    }

	    public bool ReadCsv(Stream stream, Encoding selectedEncoding)
	    {
		    if (stream == null) return false;
		    _row = 0;
		    _cells.Clear();
		    using (var parser = new TextFieldParser(stream, selectedEncoding))
		    {
			    ParseItem(parser);
		    }
		    return true;
	    }

        public bool ReadCsv(Stream stream)
        {
            if (stream == null) return false;
            _row = 0;
            _cells.Clear();
            using (var parser = new TextFieldParser(stream))
            {
                ParseItem(parser);
            }
            return true;
        }

	    /// <summary>
	    /// Lines starting with '#' are skipped, and fields are split on ';' and may be quoted.
	    /// Because the header line is also added to _cells, the first GetNextRecord call after a
	    /// read returns the header names themselves.
	    /// </summary>
	    public void ParseItem(TextFieldParser parser)
	    {
		    parser.CommentTokens = new[] {"#"};
		    parser.SetDelimiters(";");
		    parser.HasFieldsEnclosedInQuotes = true;
		    var first = parser.ReadFields();
		    _cells.Add(first);
		    _headerColumns = first;
		    while (!parser.EndOfData)
		    {
				_cells.Add(parser.ReadFields());
		    }    
	    }

	    public string[] GetFieldHeaders()
        {
            return _headerColumns;
        }

        public string[] GetNextRecord()
        {
            // Returns null once the cursor passes the last row. The cursor advances only when a
            // row is returned.
            return _row < _cells.Count ? _cells[_row++] : null;
        }

        public Dictionary<string, string> GetNextPairRecord()
        {
            var record = GetNextRecord();
            if (record == null) return null;
            var pairs = new Dictionary<string, string>();
            // Values beyond the header length are dropped, and if two headers share a name the
            // later column's value wins. For the header record itself, each name maps to itself.
            for (var column = 0; column < record.Length; column++)
            {
                if(column < _headerColumns.Length )
                    pairs[_headerColumns[column]] = record[column];
            }
            return pairs;
        }
        #endregion
    }
}
