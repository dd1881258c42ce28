using System;
using System.IO;
using System.Text;

namespace Melnoro.IKPBasis.Files
{
	public static class FolderFiles
	{
		/// <summary>
		/// Абсолютный путь к папке с файлами
		/// </summary>
		public static string Path => System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files");

		/// <summary>
		/// Загрузить файл и вернуть его содержимое
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static byte[] FileBytesByName(string filename)
		{
			string fil = System.IO.Path.Combine(Path, filename);

			// Returns null when the file does not exist, not an empty array.
			return File.Exists(fil) ? File.ReadAllBytes(fil) : null;
		}

		/// <summary>
		/// Загрузить файл по полному пути и вернуть его содержимое
		/// </summary>
		/// <param name="filepath"></param>
		/// <returns></returns>
		public static string[] FileLinesByFilePath(string filepath)
		{
			// Lines are decoded as Windows-1251, the Cyrillic code page.
			return File.Exists(filepath) ? File.ReadAllLines(filepath, Encoding.GetEncoding(1251)) : null;
		}

		/// <summary>
		/// Загрузить файл, указав его имя (без пути к нему) и вернуть его содержимое
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static string[] FileLinesByName(string filename)
		{
			return FileLinesByFilePath(System.IO.Path.Combine(Path, filename));
		}
	}
}
