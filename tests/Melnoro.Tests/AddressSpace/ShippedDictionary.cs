using System;
using System.IO;

namespace Melnoro.Tests.Dictionaries
{
    /// <summary>
    /// The shipped dictionary (dictionary/MelnoroDic.sql) copied beside a MelnoroDic.sdf name in a
    /// fresh folder, the way the program finds it under %ProgramData%\VALNEVIA\Melnoro.
    /// </summary>
    internal sealed class ShippedDictionary : IDisposable
    {
        public ShippedDictionary()
        {
            Folder = Path.Combine(Path.GetTempPath(), "melnoro-dic-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File.Copy(FindSql(), Path.Combine(Folder, "MelnoroDic.sql"));
            SdfPath = Path.Combine(Folder, "MelnoroDic.sdf");
        }

        public string Folder { get; }

        public string SdfPath { get; }

        public string ConnectionString => OPCBase.Utils.CreateConnectionString(SdfPath);

        public static string FindSql()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null)
            {
                var sql = Path.Combine(dir.FullName, "dictionary", "MelnoroDic.sql");
                if (File.Exists(sql))
                    return sql;
                dir = dir.Parent;
            }
            throw new FileNotFoundException("dictionary/MelnoroDic.sql");
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
