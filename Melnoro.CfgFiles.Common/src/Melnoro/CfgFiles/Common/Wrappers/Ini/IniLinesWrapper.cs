using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.CfgFiles.Common.Wrappers.Ini
{
	public class IniLinesWrapper
	{
		#region Fields

		/// <summary>
		/// Key lookup in GetField ignores case, but adding and replacing keys here do not, so keys
		/// differing only in case are kept as separate entries.
		/// </summary>
		private readonly Dictionary<string, string> _records = new Dictionary<string, string>();

		#endregion

		/// <summary>
		/// Загрузить ini из файла в память
		/// </summary>
		/// <param name="filename">Полный путь к файлу</param>
		/// <returns>Успех</returns>
		public bool LoadFile(string filename)
		{
			try
			{
				return ReadIniFile(filename);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Сохранить целиком из памяти в файл
		/// </summary>
		/// <param name="filename">Полный путь к файлу</param>
		public void SaveFile(string filename)
		{
			try
			{
				// Добавил для случаев попадания в него при сборки в МО 
				if (!File.Exists(filename))
				{
					var dir = Path.GetDirectoryName(filename);
					if (dir != null && !Directory.Exists(dir))
						Directory.CreateDirectory(dir);
				}

				var sb = new StringBuilder();
				foreach (var record in _records)
				{
					if (string.IsNullOrWhiteSpace(record.Key))
						continue;

					// A key with an empty value is written alone, without "=". A key containing
					// "#" writes only its value, which lets a comment line be stored under a
					// placeholder key.
					if (string.IsNullOrEmpty(record.Value))
						sb.AppendLine(record.Key);
					else if (record.Key.Contains("#"))
						sb.AppendLine(record.Value);
					else
						sb.AppendLine(record.Key + "=" + record.Value);
				}
				// Добавил кодировку Encode, для Русских Букв
				File.WriteAllBytes(filename, Encoding.GetEncoding(1251).GetBytes(sb.ToString().Replace("\r", string.Empty)));
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Прочитать строковое значение из памяти, если нет - вернуть значение по умолчанию
		/// </summary>
		/// <param name="fieldName">Ключ</param>
		/// <param name="defaultValue">Значение по умолчанию</param>
		/// <returns></returns>
		public string ReadValue(string fieldName, string defaultValue)
		{
			try
			{
				var result = defaultValue;
				var value = GetField(fieldName);
				if (value != null) result = value;
				return result;
			}
			catch (Exception)
			{
				throw;
			}
		}

		public T ReadValue<T>(string fieldName, T defValue)
		{
			var stringVal = ReadValue(fieldName, string.Empty);
			if (string.IsNullOrEmpty(stringVal))
				return defValue;

			var t = typeof(T);
			if(t.IsEnum)
            {
				// Enums are stored as numbers, so a text name here throws a FormatException.
				var enumValue = Convert.ToInt64(stringVal);
				return (T) Enum.ToObject(t, enumValue);
            }
			if (t == typeof(bool))
			{
				if(bool.TryParse(stringVal, out bool outVal))
					return (T)Convert.ChangeType(outVal, t);
				// A boolean is accepted as "true"/"false" or as a number, where any nonzero value
				// is true.
				return (T)Convert.ChangeType(Convert.ToInt64(stringVal) != 0, t);

			}
			return (T)Convert.ChangeType(stringVal, typeof(T));
		}

		/// <summary>
		/// Записать значение в память и только если оно изменилось перезаписать в файл
		/// </summary>
		/// <typeparam name="T">Тип значения</typeparam>
		/// <param name="fieldName">Ключ</param>
		/// <param name="value">Новое значение</param>
		/// <param name="defValue">Предыдущее значение</param>
		public void WriteValue<T>(string fieldName, T value, T defValue)
		{
			// Values are compared as text, and the value is stored only when it differs from the
			// default.
			if (value.ToString() != defValue.ToString())
			{
				WriteValue(fieldName, value);
			}
		}
		/// <summary>
		/// Записать значение в память и только если оно изменилось перезаписать в файл
		/// </summary>
		/// <typeparam name="T">Тип значения</typeparam>
		/// <param name="fieldName">Ключ</param>
		/// <param name="value">Новое значение</param>
		public void WriteValue<T>(string fieldName, T value)
		{
			if (value is Enum)
			{
				WriteValue(fieldName, Convert.ToInt64(value).ToString());
				return;
			}
			WriteValue(fieldName, value.ToString());
		}
		/// <summary>
		/// Записать bool-значение в память и только если оно изменилось перезаписать в файл
		/// </summary>
		/// <param name="fieldName">Ключ</param>
		/// <param name="value">Новое значение</param>
		public void WriteValue(string fieldName, bool value)
		{
			// Booleans are stored as numbers through ToInt, matching the numeric form ReadValue
			// accepts.
			WriteValue(fieldName, value.ToInt());
		}
		/// <summary>
		/// Записать bool-значение в память и только если оно изменилось перезаписать в файл
		/// </summary>
		/// <param name="fieldName">Ключ</param>
		/// <param name="value">Новое значение</param>
		/// <param name="defValue">Предыдущее значение</param>
		public void WriteValue(string fieldName, bool value, bool defValue)
		{
			if (value != defValue)
			{
				WriteValue(fieldName, value.ToInt());
			}
		}
		/// <summary>
		/// Записать строковое значение в память
		/// </summary>
		/// <param name="fieldName">Ключ</param>
		/// <param name="value">Новое значение</param>
		public void WriteValue(string fieldName, string value)
		{
			try
			{
				if (_records.ContainsKey(fieldName))
				{
					_records[fieldName] = value;
				}
				else
				{
					_records.Add(fieldName, value);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Прочитать файл параметров в память
		/// </summary>
		/// <param name="filename">Поле файла</param>
		/// <returns></returns>
		private bool ReadIniFile(string filename)
		{
			try
			{
				var parName = string.Empty;
				var parValue = string.Empty;
				if (!File.Exists(filename))
					return false;

				// The old records are cleared only after the file is known to exist, so a missing
				// file keeps the current contents.
				_records.Clear();

				using (var reader = new StreamReader(filename, Encoding.GetEncoding(1251)))
				{
					string lines;
					while ((lines = reader.ReadLine()) != null)
					{
						if (!TryParseParametr(lines, ref parName, ref parValue))
							continue;
						_records[parName] = parValue;
					}
					reader.Close();
				}
			}
			catch (Exception)
			{
				throw;
			}

			// A file with no valid key=value lines counts as a failure, even though the records
			// were cleared.
			return _records.Count > 0;
		}
		/// <summary>
		/// Вернуть значение по ключу
		/// </summary>
		/// <param name="fieldName">Ключ</param>
		/// <returns></returns>
		private string GetField(string fieldName)
		{
			foreach (var record in _records)
			{
				// The match ignores case, and the first matching entry in dictionary order wins.
				if (record.Key.ToUpper() == fieldName.ToUpper())
				{
					return record.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Интерпретатор строки параметров из файла 
		/// </summary>
		private bool TryParseParametr(string line, ref string parName, ref string parValue, string setCommentMarkers = "#;")
		{
			bool bResult = false;
			var sName = string.Empty;
			var sValue = string.Empty;
			while (line != null)
			{
				line = line.Trim();
				if(string.IsNullOrEmpty(line))
					break;
				var i = line.IndexOf('=');
				// A line without "=", or one starting with it, is skipped. Comment lines are
				// dropped here as well.
				if(i<=0)
					break;
				sName = line.Substring(0, i).TrimEnd();
				if (string.IsNullOrEmpty(sName))
					break;
				line = line.Substring(i + 1).TrimStart();
				if (string.IsNullOrEmpty(line))
					break;
				// Коментарии
				int j = -1;
				if(setCommentMarkers != null)
				{
					foreach(char marker in setCommentMarkers)
					{
						var index = line.IndexOf(marker);
						if(index >= 0)
						{
							if(index < j || j<0)
								j = index;
						}
					}
				}
				if (j == 0)
					break;
				if(j > 0)
					line = line.Substring(0, j);
				// Surrounding quotes and spaces are removed only when the value both starts and
				// ends with a quote.
				if (line.StartsWith("\"") && line.EndsWith("\""))
				{
					sValue = line.Trim(' ', '\"');
				}
				else
					sValue = line.TrimEnd();
				if (string.IsNullOrEmpty(sValue))
					break;
				// Норм данных нашли.
				bResult = true;
				break;
			}

			if (bResult)
			{
				parName = sName;
				parValue = sValue;
			}

			return bResult;
		}
	}
}
