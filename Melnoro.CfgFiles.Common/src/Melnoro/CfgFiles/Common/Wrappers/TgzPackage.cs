/*
 * Holds a set of files in memory together with optional Unix permission modes per name, and
 * converts that set to and from a gzip-compressed tar archive using SharpZipLib. Files and modes
 * live in two dictionaries keyed by entry name; modes are only consulted when an archive is
 * written with saveExistTarChmod or when the set is split into smaller packages. LoadPackage fills
 * the dictionaries from a .tgz on disk, ToStream and GetPackageAsBytes build the archive in
 * memory, and SaveFilesTo writes the files as loose files under an output folder. Size helpers
 * report raw content size, archive size and greedy splits by size.
 */
namespace Melnoro.CfgFiles.Common.Wrappers
{
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;

  using ICSharpCode.SharpZipLib.GZip;
  using ICSharpCode.SharpZipLib.Tar;
  using ICSharpCode.SharpZipLib.Zip.Compression;
  using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

  using NLog;

  using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
  using Melnoro.Strings;

  public class TgzPackage : IPackage
  {
    /// <summary>
    /// Entry contents keyed by archive entry name; AddFile replaces an existing entry with the same
    /// name.
    /// </summary>
    private readonly Dictionary<string, byte[]> _files;

    /// <summary>
    /// Permission modes keyed by entry name; a key here may differ from a _files key by a leading
    /// "./", which GetChmod allows for.
    /// </summary>
    private readonly Dictionary<string, int> _chmods;

    public TgzPackage(string filename)
    {
      this.Filename = filename;

      this._files = new Dictionary<string, byte[]>();
      this._chmods = new Dictionary<string, int>();
    }

    public string Filename { get; }

    public int CountFiles()
    {
      return this._files.Count;
    }

    public void Clear()
    {
      this._files.Clear();
      this._chmods.Clear();
    }

    public void AddFile(string filename, byte[] fileData)
    {
      this._files[filename] = fileData;
    }

    public void AddFile(string filename, byte[] fileData, int chmod)
    {
      this._files[filename] = fileData;
      // A negative chmod means no explicit mode, so nothing is stored and the archive falls back
      // to the extension-based default.
      if (chmod >= 0)
      {
        this._chmods[filename] = chmod;
      }
    }

    /// <summary>
    /// Проверка наличия в пакете файла с именем <paramref name="filename"/> 
    /// </summary>
    public bool CheckFile(string filename)
    {
      return this._files.TryGetValue(filename, out _);
    }

    /// <summary>
    /// Получает содержание файла с именем <paramref name="filename"/> в пакете
    /// </summary>
    public byte[] GetFile(string filename)
    {
      return this._files.TryGetValue(filename, out var data) ? data : null;
    }

    public IDictionary<string, int> GetFileSizes()
    {
      var sizes = new Dictionary<string, int>();
      foreach (var pair in this._files)
      {
        // Sizes are raw content lengths in bytes, not compressed sizes.
        sizes.Add(pair.Key, pair.Value.Length);
      }

      return sizes;
    }

    public int GetChmod(string filename)
    {
      // для корректности получения информации о правильности имени файла
      // нужно учитывать возможность наличия префикса "./" и отсутствия "./" в начале имени файла
      var chmod = -1;
      // Tries the name as given, then with "./" toggled: "run.sh" also matches "./run.sh", and
      // "./run.sh" also matches "run.sh"; -1 means neither form is known.
      var variantWithPrefix = filename;
      var variantWithoutPrefix = filename.StartsWith("./") ? filename.Substring(2) : "./" + filename;
      if (!this._chmods.TryGetValue(variantWithPrefix, out chmod)
          && !this._chmods.TryGetValue(variantWithoutPrefix, out chmod))
      {
        chmod = -1;
      }
      return chmod;
    }

    public void SetChmodFiles(IDictionary<string, int> chmods)
    {
      // Replaces all stored modes; a null argument leaves the map empty.
      this._chmods.Clear();
      if (chmods == null)
      {
        return;
      }
      foreach (var pairs in chmods)
      {
        this._chmods.Add(pairs.Key, pairs.Value);
      }
    }

    public IDictionary<string, int> GetChmodFiles(string filename)
    {
      // Reads only modes, not contents, from the archive file named by filename and replaces the
      // stored modes. Read errors are swallowed, so a missing or corrupt archive returns whatever
      // was collected up to that point, possibly nothing. The returned dictionary is the internal
      // one.
      this._chmods.Clear();
      try
      {
        using (var gZipStream = new GZipInputStream(File.OpenRead(filename)))
        {
          using (var tarIn = new TarInputStream(gZipStream))
          {
            TarEntry tarEntry;
            while ((tarEntry = tarIn.GetNextEntry()) != null)
            {
              if (!tarEntry.IsDirectory)
              {
                this._chmods[tarEntry.Name] = tarEntry.TarHeader.Mode;
              }
            }
          }
        }
      }
      catch
      {
        // ignored
      }

      return this._chmods;
    }

    public bool SavePackage(string filename)
    {
      return this.SavePackage(filename, false);
    }

    /// <summary>
    /// Creates the target folder if needed, then writes the whole archive built in memory,
    /// overwriting any existing file.
    /// </summary>
    public bool SavePackage(string filename, bool saveExistTarChmod = false)
    {
      var directory = Path.GetDirectoryName(filename);
      if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
      {
        Directory.CreateDirectory(directory);
      }

      var bytes = GetPackageAsBytes(saveExistTarChmod);
      if (bytes == null)
      {
        return false;
      }

      File.WriteAllBytes(filename, bytes);
      return true;
    }

    public IEnumerable<string> SaveFilesTo(string dirOutput, string pathController)
    {
      // Unlike CsvPackage, entry names may contain subfolders, which are created, and the returned
      // list holds full disk paths.
      dirOutput = dirOutput.CombineWin(pathController);
      if (!Directory.Exists(dirOutput))
      {
        Directory.CreateDirectory(dirOutput);
      }

      var files = new List<string>(this._files.Count);
      var baseDir = GetBaseDirectory(dirOutput);
      foreach (var pair in this._files)
      {
        // Leading slashes are trimmed and the path is made absolute; an entry that resolves
        // outside the base folder, such as "../x" under "/out/ctrl/" giving "/out/x", is skipped
        // and left out of the result.
        var filePath = Path.GetFullPath(Path.Combine(baseDir, pair.Key.TrimStart('/', '\\')));
        if (!filePath.StartsWith(baseDir, System.StringComparison.OrdinalIgnoreCase))
        {
          continue;
        }
        var directory = Path.GetDirectoryName(filePath);
        if (!Directory.Exists(directory))
        {
          Directory.CreateDirectory(directory);
        }
        File.WriteAllBytes(filePath, pair.Value);
        files.Add(filePath);
      }

      return files;
    }

    /// <summary>
    /// Appends a trailing separator so the prefix test in SaveFilesTo cannot match a sibling folder
    /// whose name merely begins with the same text, such as "ctrl2" against "ctrl".
    /// </summary>
    private static string GetBaseDirectory(string dir)
    {
      var full = Path.GetFullPath(dir);
      if (!full.EndsWith(Path.DirectorySeparatorChar.ToString()) && !full.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
      {
        full += Path.DirectorySeparatorChar;
      }

      return full;
    }
    
    /// <summary>
    /// Treats the packaged file named filename as a nested .tgz and adds its non-directory entries
    /// to this package, prefixed with the nested file's folder and "/": for "sub/inner.tgz" an
    /// entry "a.txt" is stored as "sub/a.txt", and with no folder it becomes "/a.txt". The nested
    /// archive stays in the package. Returns false for a missing or empty entry or when no file
    /// entries were found; archive errors are not caught here.
    /// </summary>
    public bool LoadInPackage(string filename)
    {
      var success = false;
      var data = this.GetFile(filename);
      if (data == null || data.Length == 0)
      {
        return success;
      }

      string dir = Path.GetDirectoryName(filename);

      using (var gZipStream = new GZipInputStream(new MemoryStream(data)))
      {
        using (var tarIn = new TarInputStream(gZipStream))
        {
          TarEntry tarEntry;

          while ((tarEntry = tarIn.GetNextEntry()) != null)
          {
            if (!tarEntry.IsDirectory)
            {
              success = true;

              var chank = new byte[tarEntry.Size];
              tarIn.Read(chank, 0, chank.Length);

              string name = dir + "/" + tarEntry.Name;
              this._files[name] = chank;
            }
          }
        }
      }

      return success;
    }

    /// <summary>
    /// Archive size plus raw content size; GetArchSize builds and compresses the full archive on
    /// every call.
    /// </summary>
    public int GetFullSize()
    {
      return GetArchSize() + GetContentSize();
    }

    public int GetArchSize()
    {
       int size = 0;
       var data = GetPackageAsBytes(true);
       if(data != null)
        size = data.Length;

      return size;
    }

    public int GetContentSize()
    {
      var size = 0;
      foreach (var pair in this._files)
      {
        size += pair.Value != null ? pair.Value.Length : 0;
      }

      return size;
    }

    /// <summary>
    /// Greedy split in the dictionary's enumeration order: files join the current package until the
    /// running raw size would exceed maxPackageSize, then a new package starts with that file. With
    /// a limit of 100 and files of 60, 50 and 30 bytes, Filename_1 holds 60 and Filename_2 holds 50
    /// and 30. A file larger than the limit ends up alone in its package. Modes found by GetChmod
    /// are copied along.
    /// </summary>
    public IEnumerable<TgzPackage> SplitIntoPackagesBySize(int maxPackageSize)
    {
      var result = new List<TgzPackage>();
      var curSize = 0;
      var pack = new TgzPackage($"{this.Filename}_{result.Count + 1}");
      foreach (var pair in this._files)
      {
        curSize += pair.Value == null ? 0 : pair.Value.Length;
        if (curSize > maxPackageSize)
        {
          result.Add(pack);
          curSize = pair.Value == null ? 0 : pair.Value.Length;
          pack = new TgzPackage($"{this.Filename}_{result.Count + 1}");          
        }

        var chmod = GetChmod(pair.Key);

        pack.AddFile(pair.Key, pair.Value, chmod);
      }

      result.Add(pack);

      return result;
    }

    public int GetMaxFileSize()
    {
      var size = 0;
      if (this._files == null) return size;
      foreach (var pair in this._files)
      {
        if (pair.Value != null && pair.Value.Length > size) size = pair.Value.Length;
      }
      return size;
    }

    public bool LoadPackage(string filename)
    {
      return this.LoadPackage(filename, false);
    }

    public bool LoadPackage(string filename, bool withChmods, bool onlyGzip = false)
      {
          // Contents are always cleared, but modes only when withChmods is set, so otherwise modes
          // from an earlier load stay behind.
          this._files.Clear();
          if (withChmods)
          {
              this._chmods.Clear();
          }
          try
          {
              using (var gZipStream = new GZipInputStream(File.OpenRead(filename)))
              {
                  using (var tarIn = new TarInputStream(gZipStream))
                  {
                      TarEntry tarEntry;
                      while ((tarEntry = tarIn.GetNextEntry()) != null)
                      {
                          if (!tarEntry.IsDirectory)
                          {
                              if (withChmods)
                              {
                                  this._chmods[tarEntry.Name] = tarEntry.TarHeader.Mode;
                              }
                              var chank = new byte[tarEntry.Size];
                              tarIn.Read(chank, 0, chank.Length);
                              this._files[tarEntry.Name] = chank;
                          }
                      }
                  }
              }

              return true;
          }
          catch (System.Exception)
          {
              return false;
          }
      }

    /// <summary>
    /// Each entry gets mode 755 octal (493) if its name ends in .sh or .cmd and 644 octal (420)
    /// otherwise; with saveExistTarChmod a stored non-negative mode overrides that default.
    /// Modification times are set to the current time, so two builds of the same content differ
    /// byte for byte.
    /// </summary>
    private Stream ToStream(bool saveExistTarChmod = false)
    {
      var defaultIsExecute = System.Convert.ToInt32("755", 8);
      var defaultIsNotExecute = System.Convert.ToInt32("644", 8);
      var memoryStream = new MemoryStream();

      // IsStreamOwner is false so disposing the gzip and tar streams writes the gzip trailer
      // without closing memoryStream, which is rewound and returned afterwards.
      using (System.IO.Stream gzoStream = new GZipOutputStream(memoryStream) { IsStreamOwner = false })
      using (var tarArchive = new TarOutputStream(gzoStream))
      {
        foreach (var file in this._files)
        {
          var entry = TarEntry.CreateTarEntry(file.Key);
          entry.ModTime = System.DateTime.Now;
          entry.Size = file.Value.Length;

          entry.TarHeader.Mode = this.IsExecute(file.Key) ? defaultIsExecute : defaultIsNotExecute;
          if (saveExistTarChmod)
          {
            var chmod = this.GetChmod(file.Key);
            if (chmod >= 0)
            {
              entry.TarHeader.Mode = chmod;
            }
          }

          tarArchive.PutNextEntry(entry);
          tarArchive.Write(file.Value, 0, file.Value.Length);
          tarArchive.CloseEntry();
        }
      }

      memoryStream.Seek(0, SeekOrigin.Begin);
      return memoryStream;
    }


    private bool IsExecute(string filename)
    {
      return filename.EndsWith(".sh") || filename.EndsWith(".cmd");
    }

    /// <summary>
    /// Returns the compressed archive as a new array and disposes the intermediate stream.
    /// </summary>
    public byte[] GetPackageAsBytes(bool saveExistTarChmod = false)
    {
      var ms = this.ToStream(saveExistTarChmod) as MemoryStream;
      var array = ms?.ToArray();
      ms?.Dispose();
      return array;
    }
  }
}
