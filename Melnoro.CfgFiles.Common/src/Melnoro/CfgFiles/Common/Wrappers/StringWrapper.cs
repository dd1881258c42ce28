/*
 * Reads a text file in code page 1251 into memory as a list of lines with '#' and ';' comments
 * removed, and writes lists of lines back in the same code page with LF endings. LoadFile must run
 * before ReadLine and ReadAll return anything; the write methods work independently of the loaded
 * lines.
 */
namespace Melnoro.CfgFiles.Common.Wrappers
{
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;

  public class StringWrapper
	{
		private readonly List<string> _records = new List<string>();

		public bool LoadFile(string filename)
		{
			try
			{
				// Cleared first, so a failed or missing load leaves the list empty or partly
				// filled rather than holding the previous file.
				this._records.Clear();

				if (!File.Exists(filename))
				{
					return false;
				}

        using (var sr = new StreamReader(filename, Encoding.GetEncoding(1251)))
        {
          string line;
          while ((line = sr.ReadLine()) != null)
          {
            // remove comments
            int startComment = -1;
            // The comment starts at whichever of '#' or ';' comes first, so "a=1 ; x # y" is cut
            // at the ';'.
            foreach (var ch in "#;")
            {
              var pos = line.IndexOf(ch);
              if (pos >= 0)
              {
                if (pos < startComment || startComment < 0)
                {
                  startComment = pos;
                }
              }
            }

            // Lines with no comment marker are kept unchanged, blank ones included; a line with
            // only whitespace before the marker is dropped, otherwise the text before the marker
            // is kept with trailing whitespace trimmed.
            if (startComment < 0)
            {
              this._records.Add(line);
            }
            else if (!string.IsNullOrWhiteSpace(line.Substring(0, startComment)))
            {
              this._records.Add(line.Substring(0, startComment).TrimEnd());
            }
          }
        }
			}
			catch (System.Exception)
			{
				return false;

			}
			return true;
		}

		public string ReadLine()
		{
			// Returns null when nothing is loaded.
			return this._records.FirstOrDefault();
		}

		public string ReadLine(int numberLine)
		{
			// An index past the end yields an empty string; a negative index is not checked here,
			// so the list indexer throws.
			if (numberLine >= this._records.Count)
			{
				return string.Empty;
			}

			return this._records[numberLine];
		}

		public List<string> ReadAll()
		{
			// Returns the live list, so changes made by the caller alter what later reads see.
			return this._records;
		}

		public void WriteLine(string value, string filename)
		{
			this.WriteAllBytes(new[] { value }, filename);
		}

		public void WriteAllBytes(IEnumerable<string> values, string filename)
		{
			var dirname = Path.GetDirectoryName(filename);
			if (!string.IsNullOrWhiteSpace(dirname) && !Directory.Exists(dirname))
			{
				Directory.CreateDirectory(dirname);
			}

			// Every value gets a trailing LF after its CR characters are removed, so ["a", "b\r"]
			// becomes "a\nb\n".
			var data = values.Select(l => l.Replace("\r", string.Empty)).Aggregate(string.Empty, (current, line) => current + (line + "\n"));
			var bytes = Encoding.GetEncoding(1251).GetBytes(data);

			File.WriteAllBytes(filename, bytes);
		}
	}
}
