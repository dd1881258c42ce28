using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.CfgFiles.Netstart {

	/// <summary>
	/// Класс для работы с форматом "EcCntr.cfg" конфигурационного файла для Ik86, Ik89
	/// </summary>
	public class ParserNetStart {

		private readonly Regex _pattern;						//шаблон распознавания параметров и комментариев

		#region <Свойства и поля>

		private readonly Dictionary<string, string> _records;			//записи считанные с файла EcCntr 
		#endregion

		#region <Конструкторы>

		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public ParserNetStart() {
			_records = new Dictionary<string, string>();
			// Only lines that have a word, '=', and then a first character other than '$' or '/'
			// pass on to TryParseParametr; "A=" with nothing after it and "A=$x" are skipped.
			_pattern = new Regex(@"\w+[=][^$/].*", RegexOptions.None);
		}
		#endregion

		#region <Функции вобщего назначения>

		/// <summary>
		/// Загрузить данные из файла
		/// </summary>
		/// <param name="filename">Имя файла</param>
		/// <returns>Результат выполнения</returns>
		public bool LoadFile(string filename) {
			try {
				return ReadIniFile(filename);
			}
			catch(Exception) {
				return false;
			}
		}
		/// <summary>
		/// Сохранить в файла
		/// </summary>
		/// <param name="filename">Имя файла</param>
		/// <param name="template">Теплейт</param>
		public void SaveFile(string filename, string[] template) {
			try {
				//если задан путь, то каталог должен существовать
				string dir = Path.GetDirectoryName(filename);
				if(!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir)) {
					Directory.CreateDirectory(dir);
				}
				foreach(var kv in _records) {
					// Each record is matched against every template line, so one key that occurs
					// several times in the template is replaced at every occurrence. Keys held in
					// the records but absent from the template are never written.
					for(int i = 0; i < template.Count(); i++) {
						string templLine = template[i];
						bool notHaveCommentMarker = true;

						// A line holding any of '$', '/' or '#' anywhere is left untouched, even
						// when the marker sits after the value.
						foreach(var commentMarker in "$/#") {
							if(notHaveCommentMarker) {
								notHaveCommentMarker = templLine.IndexOf(commentMarker) < 0;
							}
						}

						// The key goes into the pattern unescaped and the match is case-sensitive,
						// so a key with regex characters or other casing than the template may
						// miss or hit other lines. Spaces before '=' in the template also prevent
						// a match.
						if(notHaveCommentMarker && Regex.Match(templLine, @"\A" + kv.Key + "=").Success) {
							// The template array passed in is changed in place; callers that reuse
							// it will see the merged values.
							template[i] = templLine.Replace(templLine, string.Format("{0}={1}", kv.Key, kv.Value));
						}
					}

				}

				// Carriage returns are removed and every line, the last one included, ends with a
				// bare "\n". Example: {"A=1\r","B=2"} becomes "A=1\nB=2\n".
				var strFile = template.Select(l => l.Replace("\r", string.Empty)).Aggregate(string.Empty, (current, line) => current + (line + "\n"));
				// Code page 1251 matches the encoding used by ReadIniFile, so a saved file reads
				// back with the same characters.
				Byte[] bytes1 = Encoding.GetEncoding(1251).GetBytes(strFile);
				File.WriteAllBytes(filename, bytes1);
			}
			catch(Exception) {
				throw;
			}
		}
		#endregion
		#region <Методы для чтения из файла>

		/// <summary>
		/// Прочитать значение из файла
		/// </summary>
		/// <param name="fieldName">Имя записи</param>
		/// <param name="defaultValue">Значение по умолчанию</param>
		/// <returns>Полученное значение</returns>
		public string ReadValue(string fieldName, string defaultValue) {
			try {
				string result = defaultValue;
				string item = GetField(fieldName);
				if(item != null) {
					result = item;
				}
				return result;
			}
			catch(Exception) {
				throw;
			}
		}
		/// <summary>
		/// Прочитать значение из файла
		/// </summary>
		/// <typeparam name="T">Тип значения (enum, строка, int ...)</typeparam>
		/// <param name="fieldName">Имя записи</param>
		/// <param name="defValue">Значение по умолчанию</param>
		/// <returns>Полученное значение</returns>
		public T ReadValue<T>(string fieldName, T defValue) {
			String strVal = ReadValue(fieldName, string.Empty);
			// An empty stored value is treated the same as a missing one and gives defValue.
			if(String.IsNullOrEmpty(strVal)) return defValue;  // Если значение установлено не было
			var type = typeof (T);
			if(type.IsEnum)
				return (T)Enum.ToObject(type, Convert.ToInt64(strVal));
			if(type == typeof(Boolean)) {
				bool tmp;
				if(Boolean.TryParse(strVal, out tmp))
					return (T)Convert.ChangeType(tmp, type);
				// Besides "true" and "false", any integer is accepted: 0 is false and every other
				// number is true. A non-number throws.
				return (T)Convert.ChangeType(Convert.ToInt64(strVal) != 0, type);
			}
			// Parsing uses the current culture, so a decimal separator can be read differently
			// from one machine to another.
			return (T)Convert.ChangeType(strVal, typeof(T));
		}
		#endregion

		#region <Методы для записи в файл>

		/// <summary>
		/// Записать значение в файл (если значение отличается от значения по умолчанию)
		/// </summary>
		/// <typeparam name="T">Тип значения (enum, строка, int ...)</typeparam>
		/// <param name="fieldName">Наименование записи</param>
		/// <param name="value">Значение</param>
		/// <param name="defValue">Значение по умолчанию</param>
		public void WriteValue<T>(string fieldName, T value, T defValue) {
			// The comparison is on ToString text, so a value equal to its default is not stored; a
			// value already held for that name stays unchanged.
			if (value.ToString() != defValue.ToString()) WriteValue(fieldName, value);
		}
		/// <summary>
		/// Записать значение в файл
		/// </summary>
		/// <typeparam name="T">Тип значения (enum, строка, int ...)</typeparam>
		/// <param name="fieldName">Наименование записи</param>
		/// <param name="value">Значение</param>								   
		public void WriteValue<T>(string fieldName, T value) {
			WriteValue(fieldName, value.ToString());
		}
		/// <summary>
		/// Записать значение в файл
		/// </summary>
		/// <param name="fieldName">Наименование записи</param>
		/// <param name="value">Значение</param>
		public void WriteValue(string fieldName, Boolean value) {
			// A bool is written as an integer via ToInt, which ReadValue<bool> reads back through
			// its integer branch.
			WriteValue(fieldName, value.ToInt().ToString());
		}
		/// <summary>
		/// Записать значение в файл (если значение отличается от значения по умолчанию)
		/// </summary>
		/// <param name="fieldName">Наименование записи</param>
		/// <param name="value">Значение</param>
		/// <param name="defValue">Значение по умолчанию</param>
		public void WriteValue(string fieldName, Boolean value, Boolean defValue) {
			if(value != defValue) WriteValue(fieldName, value.ToInt().ToString());
		}
		/// <summary>
		/// Записать значение в файл
		/// </summary>
		/// <param name="fieldName">Наименование записи</param>
		/// <param name="value">Значение</param>		                                 
		public void WriteValue(string fieldName, string value) {
			try {
				// Keys are matched case-sensitively here, but GetField ignores case, so "Port" and
				// "PORT" can both be stored and a read returns whichever is found first.
				if(_records.ContainsKey(fieldName)) {
					_records[fieldName] = value;
				} else {
					_records.Add(fieldName, value);
				}
			}
			catch(Exception) {
				throw;
			}
		}
		#endregion

		#region <Внутренние функции>

		/// <summary>
		/// Прочитать запись
		/// </summary>
		/// <param name="fieldName">Имя записи</param>
		/// <returns>Полученное значение</returns>
		private string GetField(string fieldName) {
			foreach(KeyValuePair<string, string> record in _records) {
				// Each lookup scans every record, so the cost is linear in the number of records.
				if(record.Key.ToUpper() == fieldName.ToUpper()) {
					return record.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Прочитать все данные файла
		/// </summary>
		/// <param name="filename">Имя файла</param>
		/// <returns>Результат выполнения</returns>
		private bool ReadIniFile(string filename) {
			try {
				String parName = string.Empty, parValue = string.Empty;

				if(!File.Exists(filename)) {
					return false;
				}

				using(TextReader reader = new StreamReader(filename, Encoding.GetEncoding(1251))) {
					string line;
					while((line = reader.ReadLine()) != null) {
						// The markers here are '#' and ';', not the "$/#" set that SaveFile uses.
						// A key read twice keeps its last value.
						if(_pattern.Match(line).Success && TryParseParametr(line, ref parName, ref parValue, "#;")) {
							_records[parName] = parValue;
						}
					}
					reader.Close();
				}
			}
			catch(Exception) {
				throw;
			}
			// A file that exists but yields no records gives false, just as a missing file does.
			// Records from earlier loads are kept, so this may still be true.
			return _records.Count > 0;
		}

		#region < Тяжёлый и перегруженный >

		/// <summary>
		/// Возвращает имя параметра и его новое значение, если удачная раскодировка строки
		/// </summary>
		/// <param name="line">
		/// 'Строка с описанием параметра'
		/// </param>
		/// <param name="parName">
		/// 'Ссылка на имя параметра'
		/// </param>
		/// <param name="parValue">
		/// 'Ссылка на значение параметра'
		/// </param>
		/// <param name="setCommentMarkers">
		/// 'Строка с управляющими символами комментария'
		/// </param>
		/// <returns>
		/// Пара имя параметра и его значение
		/// </returns>
		private bool TryParseParametr(string line, ref String parName, ref String parValue, string setCommentMarkers = "#;") {
			bool Result = false;

			String nameString = String.Empty;
			String tempString = String.Empty;

			while(line != null) {
				//если пустая строка
				line = line.TrimStart("\t\n\r ".ToCharArray());
				line = line.TrimEnd("\t\n\r ".ToCharArray());
				if(string.IsNullOrEmpty(line)) {
					break;
				}

				int quotesIndex = line.IndexOf('"'), equalIndex = line.IndexOf('='), commentIndex = -1;

				if(setCommentMarkers != null) {
					//если в строке есть символ(ы) комментария
					foreach(char item in setCommentMarkers) {
						int commentMark = line.IndexOf(item);
						if(commentMark >= 0) {
							//и его(их) позиция раньше предудущего, то обновляем метку
							if(commentMark < commentIndex || commentIndex < 0) {
								commentIndex = commentMark;
							}
						}
					}
				}

				//если кавычка находится внутри комментария, то вычёркиваем метку кавычек
				if(commentIndex >= 0 && quotesIndex > commentIndex) {
					quotesIndex = -1; //вычеркиваем
				}

				//нет знака равенства или спецсимвол комментария/кавычки раньше него - обработка невозможна
				if(equalIndex < 0
					                || commentIndex == 0 
					                || commentIndex < equalIndex && commentIndex >= 0 
					                || quotesIndex >= 0 && quotesIndex < equalIndex
				                ) {
					break;
				}

				//============= Определение имени параметров ======================

				//Определение имени для значения
				nameString = line.Substring(0, equalIndex);
				// The name is trimmed only at its end; leading whitespace was already removed with
				// the line.
				nameString = nameString.TrimEnd("\t\n\r ".ToCharArray());
				if(string.IsNullOrEmpty(nameString)) {
					break;
				}

				//передаём правую часть(строку со значениями)
				line = line.Substring(equalIndex + 1);

				//Если есть комментарий, то обновление позиции комментария после прохождения
				//левой части символа "="
				if(commentIndex >= 0) commentIndex = commentIndex - (equalIndex + 1);

				//Если есть кавычка, то обновление позиции кавычки после прохождения
				//левой части символа "="
				if(quotesIndex >= 0) quotesIndex = quotesIndex - (equalIndex + 1);

				// если есть кавычки, то это строка
				if(quotesIndex >= 0) {
					int mark;
					//если нет закрывающей кавычки или она внутри комментария, то обработка не выполняется
					if((mark = line.Substring(quotesIndex + 1).IndexOf('"') + quotesIndex + 1) <= quotesIndex ||
						(mark > commentIndex && commentIndex >= 0)) break;

					tempString = commentIndex >= 0 ? line.Substring(0, commentIndex) : line;
					tempString = tempString.TrimStart("\t\n\r ".ToCharArray());
					tempString = tempString.TrimEnd("\t\n\r ".ToCharArray());

					//проверка начальных и конечных кавычек
					if(tempString[0] != '\"' || tempString[tempString.Length - 1] != '\"') {
						break;
					}
					// Only the outer quotes are removed, so x="" gives an empty string and the
					// line is rejected below.
					tempString = tempString.Substring(1, tempString.Length - 2);
				} else {
					tempString = commentIndex >= 0 ? line.Substring(0, commentIndex) : line;
					tempString = tempString.TrimStart("\t\n\r ".ToCharArray());
					tempString = tempString.TrimEnd("\t\n\r ".ToCharArray());
				}
				if(string.IsNullOrEmpty(tempString)) {
					break;
				}
				Result = true;
				break;
			}
			if(Result) {
				parName = nameString;
				parValue = tempString;
			}
			return Result;
		}
		#endregion

		#endregion
	}
}
