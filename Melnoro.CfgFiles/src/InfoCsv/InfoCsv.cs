/*
 * Reads and writes a CSV catalogue of software groups and their files through InfoCsvParser, where
 * each data row carries a TYPE code. GetListPO sorts the rows by that code: "0" are kept here, "1"
 * and "2" go to the caller's filesLink and filesConfig lists, and "3" become group descriptors. It
 * then attaches the TYPE 0 files to the groups whose CONTENT or DEPENDS cells name them, and fills
 * in missing group versions and dates from those files. SaveListPO goes the other way: it writes
 * the group rows first, then a row for each distinct file name.
 */
using Grid;
using Melnoro.IKPBasis.KP;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Melnoro.CfgFiles.InfoCsv
{
	public class InfoCsv
	{
		public class InfoVersion : IInfoVersion
		{
			public string Name { get; set; }
			public string Note { get; set; }
			public Version VersionSource { get; set; }
			public DateTime? DateSource { get; set; }
		}
		/// <summary>
		/// Group descriptor built from a TYPE 3 row. FilesName and FilesDependsName hold the bare
		/// names from the row, while Files and FilesDepends start empty and are filled by GetListPO
		/// with the matching descriptors.
		/// </summary>
		public class PODescriptor : IPODescriptor, IInfoVersion
		{
			public List<string> SupportedControllerCsv { get; set; }
			public List<string> FilesName { get; private set; }
			public List<string> FilesDependsName;

			public PODescriptor (int ident, string name, string note, DateTime? date, Version version,
								 IEnumerable<KP_Group> controllers,
								 IEnumerable<string> files,
								 IEnumerable<string> filesDepends, string fileMain)
			{
				Ident = ident;
				Name = name;
				Note = note;
				DateSource = date;
				VersionSource = version;
				// ToList copies each input sequence, so later changes to the caller's sequences do
				// not reach the descriptor; a null argument throws here.
				SupportedController = controllers.ToList ();
				FilesName = files.ToList ();
				FilesDependsName = filesDepends.ToList ();
				Files = new List<IFileDescriptor> ();
				FilesDepends = new List<IFileDescriptor> ();
				FileMain = fileMain;
			}

			public List<KP_Group> SupportedController { get; set; }

			public int Ident { get; set; }
			public string Name { get; set; }
			public string Note { get; set; }
			public Version VersionSource { get; set; }
			public DateTime? DateSource { get; set; }
			public string FileMain { get; private set; }

			public List<IFileDescriptor> Files { get; set; }
			public List<IFileDescriptor> FilesDepends { get; set; }

			/// <summary>
			/// Returns a new list of Files followed by FilesDepends, so adding to it changes
			/// neither list; a null list counts as empty, and a file in both lists appears twice.
			/// </summary>
			public List<IFileDescriptor> TotalFiles
			{
				get
				{
					var list = new List<IFileDescriptor> ();
					if (Files != null)
					{
						list = Files.ToList();
					}
					if (FilesDepends != null)
					{
						list.AddRange (FilesDepends);
					}
					return list;
				}
			}

			public override string ToString()
			{
				// Example: group "A" at version 1.2 with 3 own files and 2 dependencies shows "A:
				// 1.2 (файлов 3 из 5)".
				return Name + ": " + (VersionSource?.ToString()) + " (файлов " + Files.Count + " из " + TotalFiles.Count + ")";
			}
		}

		public class FileDescriptor : IFileDescriptor, IInfoVersion
		{
			public FileDescriptor (string fileMode, string name, DateTime? date, Version version, string linkFile,
								   string path, int length, string md5, IEnumerable<KP_Group> controllers, string note)
			{
				// Only the file-name part is kept, e.g. "bin/app.exe" becomes "app.exe", so every
				// later match by name compares bare names.
				Name = System.IO.Path.GetFileName (name);
				DateSource = date;
				VersionSource = version;
				FileMode = fileMode;
				LinkFile = linkFile;
				Path = path;
				Length = length;
				MD5 = md5;
				SupportedController = controllers.ToList();
				Note = note;
			}

			public string FileMode { get; private set; }
			public string LinkFile { get; private set; }

			public string Name { get; set; }
			public string Note { get; set; }
			public DateTime? DateSource { get; set; }
			public Version VersionSource { get; set; }
			public string MD5 { get; set; }
			public string Path { get; set; }
			public int Length { get; set; }
			public List<KP_Group> SupportedController { get; set; }

			public override string ToString ()
			{
				return Name + ": " + this.Version();
			}
		}

		/// <summary>
		/// Files are keyed by Name, so a later descriptor with the same name replaces an earlier
		/// one: group files override filesOther, and among groups the last one wins. Only each
		/// group's Files become file rows; FilesDepends appear only as names in the DEPENDS cell.
		/// </summary>
		public void SaveListPO (string filename, IList<IPODescriptor> listPO, IList<IFileDescriptor> filesOther)
		{
			var list = new Dictionary<string, IFileDescriptor> ();
			if (filesOther != null)
			{
				foreach (var file in filesOther)
				{
					list[file.Name] = file;
				}
			}

			// The parser addresses rows by their first column, so each SetCellValue with a new
			// name appends a row and later calls with the same name update it.
			var result = new InfoCsvParser ();
			foreach (var po in listPO)
			{
	            foreach (var file in po.Files)
	            {
		            list[file.Name] = file;
	            }
	            result.SetCellValue (po.Name, InfoCsvParser.ColumnFilename, po.Name);
	            result.SetCellValue (po.Name, InfoCsvParser.ColumnFileMode, "3");
	            // A null DateSource gives an empty cell; otherwise the text uses the current
	            // culture's default format.
	            result.SetCellValue (po.Name, InfoCsvParser.ColumnDate, po.DateSource.ToString ());
	            result.SetCellValue (po.Name, InfoCsvParser.ColumnVersion, po.VersionSource != null ? po.VersionSource.ToString () : string.Empty);
	            result.SetCellValue (po.Name, InfoCsvParser.ColumnIdent, po.Ident.ToString(CultureInfo.InvariantCulture));
		        // Example: [MODBUS_KITS, Base, MNEMOFDR] maps to "1", "", "4"; the fold builds
		        // ",1,,4", and trimming leaves "1,,4", which SupportControllers reads back as the
		        // same three groups.
		        result.SetCellValue (po.Name, InfoCsvParser.ColumnControllers,
			        po.SupportedController.Select (GroupController)
			          .Aggregate (string.Empty, (current, g) => current + "," + g).TrimEnd (',').TrimStart (','));
	            result.SetCellValue (po.Name, InfoCsvParser.ColumnFiles,
		            po.Files.Aggregate(string.Empty,  (current, f) => current + "," + f.Name).TrimEnd (',').TrimStart(','));
	            result.SetCellValue (po.Name, InfoCsvParser.ColumnFilesDepends,
		            po.FilesDepends.Aggregate (string.Empty, (current, f) => current + "," + f.Name).TrimEnd (',').TrimStart (','));
	            result.SetCellValue (po.Name, InfoCsvParser.ColumnNote, po.Note);
            }
			// Only FileDescriptor instances are written; any other IFileDescriptor in the
			// dictionary is skipped.
			foreach (var file in list)
			{
				var fileDesc = file.Value as FileDescriptor;
				if (fileDesc != null)
				{
					result.SetCellValue (file.Key, InfoCsvParser.ColumnFilename, fileDesc.Name);
					result.SetCellValue (file.Key, InfoCsvParser.ColumnFileMode, fileDesc.FileMode);
					result.SetCellValue (file.Key, InfoCsvParser.ColumnLinkOn, fileDesc.LinkFile);
					result.SetCellValue (file.Key, InfoCsvParser.ColumnPath, fileDesc.Path);
					result.SetCellValue (file.Key, InfoCsvParser.ColumnLength, fileDesc.Length.ToString (CultureInfo.InvariantCulture));
					result.SetCellValue(file.Key, InfoCsvParser.ColumnMd5, fileDesc.MD5);
					result.SetCellValue(file.Key, InfoCsvParser.ColumnDate, fileDesc.Date());
	                result.SetCellValue (file.Key, InfoCsvParser.ColumnVersion, fileDesc.Version());
	                result.SetCellValue (file.Key, InfoCsvParser.ColumnNote, fileDesc.Note);
				}
			}
			result.SaveFile (filename);
		}

		/// <summary>
		/// Columns are read at the parser's default positions, because LoadFile1 is not called
		/// here. If loading fails, an empty list comes back and the caller's lists stay untouched;
		/// otherwise they must be non-null whenever TYPE 1 or 2 rows occur.
		/// </summary>
		public List<PODescriptor> GetListPO (string filename,
											 List<FileDescriptor> filesConfig,  List<FileDescriptor> filesLink)
		{
			var list = new List<PODescriptor> ();
			var info = new InfoCsvParser ();
			if (!info.LoadFile (filename))
			{
				return list;
			}

			var files = new List<FileDescriptor> ();
			var rows = info.CountRows ();
			// Row 0 is taken as the header line, so data starts at row 1.
			for (int i = 1; i < rows; i++)
			{
				// Rows with any other TYPE, including an empty one, are ignored.
				var stMode = info.GetCellValue (i, InfoCsvParser.ColumnFileMode, "");
				if (stMode == "0")
				{
					files.Add (ParseFile (info, i, stMode));
				}
				else if (stMode == "1")
				{
					filesLink.Add (ParseFile (info, i, stMode));
				}
				else if (stMode == "2")
				{
					filesConfig.Add (ParseFile (info, i, stMode));
				}
				else if (stMode == "3")
				{
					list.Add (ParseSoftGroup (info, i));
				}
			}

			var filesMissing = new List<string> ();
			foreach (var file in files)
			{
				var contain = false;
				var shortName = Path.GetFileName (file.Name);
				// Matching uses the bare file name against every group, so one file can join
				// several groups, and both the Files and the FilesDepends of one group.
				foreach (var po in list)
				{
					if (ContainsFilename (po.FilesName, shortName))
					{
						contain = true;
						po.Files.Add (file);
					}
					if (ContainsFilename (po.FilesDependsName, shortName))
					{
						contain = true;
						po.FilesDepends.Add (file);
					}
				}
				if (!contain)
				{
					filesMissing.Add (file.Name);
				}
			}
			foreach (var po in list)
		    {
				// The main file is looked up only among TYPE 0 files. When it is found, its
				// version replaces the row's own version, even when it is null, and the next step
				// then falls back.
				var file = po.FileMain != null ? files.FirstOrDefault(f => f.Name == Path.GetFileName (po.FileMain)) : null;
				if (file != null)
                {
                    po.VersionSource = ParseVersion(file.Version());
                }
                // With no usable version, the highest file version is taken; Version compares
                // parts numerically, so 1.10 beats 1.2.
                if (po.VersionSource == null || po.VersionSource == new Version(0,0,0))
                {
                    po.VersionSource = FindMaxVersion(po.Files);
                }
				// A readable row date is kept; only a missing one is replaced by the latest file
				// date.
				if (po.DateSource == null)
				{
                    po.DateSource = FindMaxDate(po.Files);
                }
			}
			return list;
		}

		private Version FindMaxVersion(IEnumerable<IFileDescriptor> files)
		{
			Version result = null;
			foreach (var file in files)
			{
				var version = ParseVersion(file.Version());
				if (version != null)
				{
					if (result == null || version > result)
					{
						result = version;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Keeps the latest readable date; an equal later date leaves the first one, and the result
		/// is null when none parse.
		/// </summary>
		private DateTime? FindMaxDate(IEnumerable<IFileDescriptor> files)
		{
			DateTime? result = null;
			foreach (var file in files)
            {
                var date = ParseDateTime(file.Date());
                if (date != null)
                {
					if (result != null && date <= result)
                        continue;
                    result = date;
                }
			}
			return result;
		}

		private bool ContainsFilename (IEnumerable<string> filesName, string filename)
		{
			return filesName.Any (f => Path.GetFileName (f) == filename);
		}

		/// <summary>
		/// TYPE 1 and 2 rows are still parsed into local lists that are then dropped, so only the
		/// groups come back.
		/// </summary>
		public List<PODescriptor> GetListPO (string filename)
		{
			var filesConfig = new List<FileDescriptor>();
		    var filesLink = new List<FileDescriptor>();
		    return GetListPO(filename, filesConfig, filesLink);
		}

		private static DateTime? ParseDateTime (string date)
		{
			DateTime dateTemp;
			// Formats are tried in order: exact "dd.MM.yyyy HH:mm", then with seconds, then date
			// only, then a culture-dependent parse.
			if (DateTime.TryParseExact (date, "dd.MM.yyyy HH:mm", null, DateTimeStyles.None, out dateTemp))
			{
				return dateTemp;
			}
			if (DateTime.TryParseExact (date, "dd.MM.yyyy HH:mm:ss", null, DateTimeStyles.None, out dateTemp))
			{
				return dateTemp;
			}
			if (DateTime.TryParseExact (date, "dd.MM.yyyy", null, DateTimeStyles.None, out dateTemp))
			{
				return dateTemp;
			}
			if (DateTime.TryParse (date, out dateTemp))
			{
				return dateTemp;
			}
			return null;
		}

		/// <summary>
		/// Version.TryParse needs two to four numeric parts, so "7" gives null. Exactly 0.0.0 also
		/// maps to null so callers treat it as missing, while "0.0" is a different Version and is
		/// returned.
		/// </summary>
		private static Version ParseVersion (string version)
		{
			Version v;
			if (string.IsNullOrWhiteSpace (version) || !System.Version.TryParse (version, out v))
			{
				return null;
			}
			if (v != new Version (0, 0, 0))
			{
				return v;
			}
			return null;
		}

		public PODescriptor ParseSoftGroup (InfoCsvParser info, int row)
		{
			var filename = info.GetCellValue (row, InfoCsvParser.ColumnFilename, "");
			var date = info.GetCellValue (row, InfoCsvParser.ColumnDate, "");
			var version = info.GetCellValue (row, InfoCsvParser.ColumnVersion, "");
			var stId = info.GetCellValue (row, InfoCsvParser.ColumnIdent, "");
			var strControllersCsv = info.GetCellValue (row, InfoCsvParser.ColumnControllers, "");
			var files = info.GetCellValue (row, InfoCsvParser.ColumnFiles, "").Split (',');
			string fileMain = null;
			for (var i = 0; i < files.Count (); i++)
			{
				var file = files[i];
				// A '*' marks the group's main file: fileMain keeps its path without the mark, and
				// the list entry is cut to the bare name, e.g. "*bin/app.exe" gives "bin/app.exe"
				// and "app.exe". With several marks the last one wins, and an empty CONTENT cell
				// yields one empty name.
				if (file.Contains ("*"))
				{
					fileMain = file.Replace ("*", string.Empty);
				}
				files[i] = Path.GetFileName (file.Replace ("*", string.Empty));
			}
			var filesDepends = info.GetCellValue (row, InfoCsvParser.ColumnFilesDepends, "").Split (',');
			for (var i = 0; i < filesDepends.Count (); i++)
			{
				filesDepends[i] = Path.GetFileName (filesDepends[i]);
			}
			var note = info.GetCellValue (row, InfoCsvParser.ColumnNote, "");
			int id;
			// A missing or non-numeric IDENT becomes -1.
			if (!int.TryParse (stId, out id))
			{
				id = -1;
			}
			var po = new PODescriptor (id, filename, note, ParseDateTime (date),
			                          ParseVersion (version), SupportControllers (strControllersCsv),
			                          files, filesDepends, fileMain);
			return po;
		}

		/// <summary>
		/// "" maps to Base; codes 1, 2 and 4 map to their groups and any other number to Base,
		/// while non-numeric text makes int.Parse throw.
		/// </summary>
		private static KP_Group GroupController (string strCsv)
		{
			if (strCsv == string.Empty)
			{
				return KP_Group.Base;
			}
			switch (int.Parse (strCsv))
			{
				case 1:
					return KP_Group.MODBUS_KITS;
				case 2:
					return KP_Group.MODBUS_SKSN;
				case 4:
					return KP_Group.MNEMOFDR;
				default:
					return KP_Group.Base;
			}
		}

	    /// <summary>
	    /// Inverse of the string overload: Base and any other group give an empty string, which
	    /// reads back as Base.
	    /// </summary>
	    private static string GroupController (KP_Group groupKP)
		{
			switch (groupKP)
			{
				case KP_Group.MODBUS_KITS:
					return "1";
				case KP_Group.MODBUS_SKSN:
					return "2";
				case KP_Group.MNEMOFDR:
					return "4";
			}
			return string.Empty;
		}

		public FileDescriptor ParseFile (InfoCsvParser info, int row, string fileMode)
		{
			var name = info.GetCellValue (row, InfoCsvParser.ColumnFilename, "");
			var link = info.GetCellValue (row, InfoCsvParser.ColumnLinkOn, "");
			var path = info.GetCellValue (row, InfoCsvParser.ColumnPath, "");
			var strLength = info.GetCellValue (row, InfoCsvParser.ColumnLength, "");
			var md5 = info.GetCellValue (row, InfoCsvParser.ColumnMd5, "");
			var date = info.GetCellValue (row, InfoCsvParser.ColumnDate, "");
			var version = info.GetCellValue (row, InfoCsvParser.ColumnVersion, "");
			var note = info.GetCellValue (row, InfoCsvParser.ColumnNote, "");
			var controllersInfo = info.GetCellValue (row, InfoCsvParser.ColumnControllers, "");
			int length;
			// A missing or non-numeric LENGTH becomes 0.
			if (!int.TryParse (strLength, out length))
			{
				length = 0;
			}

			var file = new FileDescriptor (fileMode, name, ParseDateTime (date), ParseVersion (version), link, path, length, md5, SupportControllers (controllersInfo), note);
			return file;
		}

		/// <summary>
		/// A blank cell, or one whose first entry is blank, gives no groups; otherwise each entry
		/// is mapped. The mapping is lazy, so a bad entry throws only when the constructors
		/// enumerate it with ToList.
		/// </summary>
		private static IEnumerable<KP_Group> SupportControllers (string info)
		{
			if (!string.IsNullOrWhiteSpace (info))
			{
				var controllers = info.Split (',');
				if (controllers.Any () && !string.IsNullOrWhiteSpace (controllers[0]))
				{
					return controllers.Select (GroupController);
				}
			}
			return new List<KP_Group> ();
		}
	}
}
