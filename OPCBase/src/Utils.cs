/*
 * Helpers for the data layer: choosing a database provider and connection string, converting
 * property values between stored text and typed CLR values, counting rows in the OPC tables and
 * checking a SQL Server database for them. Values travel as text: GetTypedValue parses by
 * PropertyValueType, EncodedValue writes back, and byte arrays use two characters per byte through
 * EncodeArrayData and DecodeArrayData. The provider is chosen by file extension: .sdf means SQL
 * Server Compact, .mdb goes through OLE DB, and anything else is SQL Server (LocalDB when built
 * from a path). Everything is static, and the only state is the fixed tables below.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using OPCBase.Properties;
using static System.StringComparison;

namespace OPCBase
{
    public static class Utils
    {
        /// <summary>
        /// Number and date parsing use this culture, so results don't depend on the thread's
        /// culture.
        /// </summary>
        private static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;
        /// <summary>
        /// Patterns tried by TryParseExact in the Date case. They use day-month-year order and
        /// accept either '.' or ',' before fractional seconds. Time-only patterns leave the date at
        /// 0001-01-01, which the Date case then moves to the OLE base date.
        /// </summary>
        private static readonly string[] DateFormats = { "dd.MM.yy HH:mm:ss.fff", "dd.MM.yyyy HH:mm:ss.fff", "dd.MM.yy HH:mm:ss,fff", "dd.MM.yyyy HH:mm:ss,fff", "d.MM.yy H:mm:ss,fff", "HH:mm:ss", "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy H:mm:ss", "dd.MM.yy HH:mm:ss", "dd.MM.yy H:mm:ss", "d.MM.yy HH:mm:ss", "HH:mm:ss,fff", "HH:mm:ss.fff", "dd.MM.yy", "dd.MM.yyyy", "d.MM.yyyy", "HH:mm", "H:mm", "H:mm:ss" };
        /// <summary>
        /// Tables counted by GetTotalRowCount. Order matters: the first six, DicEnums through
        /// RelObjects, make up dicsRowCount, and Object and Property are added only to the total.
        /// </summary>
        private static readonly string[] TableNames =
        {
            "DicEnums",
            "Enums",
            "DicProperty",
            "DicObject",
            "RelPropertyObject",
            "RelObjects",
            "Object",
            "Property"
        };
        /// <summary>
        /// Limit on encoded text in EncodedValue's default case; longer strings are cut to their
        /// first 140 characters.
        /// </summary>
        public const int MaxValueLength = 140;

        /// <summary>
        /// Searches the whole connection string for an extension, so '.sdf' anywhere takes
        /// precedence over '.mdb', and a string with neither is treated as SQL Server. A null
        /// string throws on Contains.
        /// </summary>
        public static DbConnection CreateConnection(string connectionString)
        {
            if (connectionString.Contains(".sdf"))
            {
                return new SqlCeConnection(connectionString);
            }
            if (connectionString.Contains(".mdb"))
            {
                return new OleDbConnection(connectionString);
            }
            return new SqlConnection(connectionString);
        }

        /// <summary>
        /// Unlike CreateConnection, this tests only the ending, and the test is case-sensitive, so
        /// 'DB.SDF' falls through to LocalDB. Compact files get a 4091 MB size limit and a 10000 KB
        /// buffer.
        /// </summary>
        public static string CreateConnectionString(string dbPath)
        {
            if (dbPath.EndsWith(".sdf"))
            {
                return
                    new SqlCeConnectionStringBuilder
                    {
                        DataSource = dbPath,
                        MaxDatabaseSize = 4091,
                        MaxBufferSize = 10000
                    }.ToString();
            }
            if (dbPath.EndsWith(".mdb"))
            {
                // Appends the path to the stored OLE DB prefix, whose default ends with 'Data
                // Source='.
                return Settings.Default.AccessConnectionString + dbPath;
            }
            return CreateLocalDbConnectionString(dbPath);
        }

        /// <summary>
        /// Attaches the file to the per-user LocalDB instance with Windows authentication and
        /// allows 90 seconds to connect.
        /// </summary>
        private static string CreateLocalDbConnectionString(string dbPath)
        {
            return
                new SqlConnectionStringBuilder
                {
                    IntegratedSecurity = true,
                    DataSource = @"(LocalDB)\MSSQLLocalDB",
                    AttachDBFilename = dbPath,
                    ConnectTimeout = 90
                }.ConnectionString;
        }

        // https://docs.microsoft.com/en-us/dotnet/api/system.data.sqlclient.sqlconnectionstringbuilder
        public static string CreateSqlConnectionString(string host, string user = null, string password = null, string database = null)
        {
            var builder = new SqlConnectionStringBuilder
            {
                // Specifies the amount of time to wait for a connection to the server before terminating the attempt and
                // generating an error
                ConnectTimeout = 60 // if 0 - a thread will hang until an error occurs
            };
            builder.DataSource = host; // connection string server (DNS name/IP address)
            // A null or empty user selects Windows authentication and the password is ignored;
            // otherwise a SQL login is used with the given user and password.
            if (string.IsNullOrEmpty(user))
            {
                builder.IntegratedSecurity = true; // if false, then you need to set User ID and Password
            }
            else
            {
                builder.IntegratedSecurity = false;
                builder.UserID = user;
                builder.Password = password;
            }
            // Without a database name no InitialCatalog is set, so the login's default database is
            // used.
            if (!string.IsNullOrEmpty(database))
            {
                builder.InitialCatalog = database; // db name
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Uses the same extension tests as CreateConnectionString, so the connection type always
        /// matches the string that method builds.
        /// </summary>
        public static DbConnection CreateConnectionByDbPath(string dbPath)
        {
            if (dbPath.EndsWith(".sdf"))
            {
                return new SqlCeConnection(CreateConnectionString(dbPath));
            }
            if (dbPath.EndsWith(".mdb"))
            {
                return new OleDbConnection(CreateConnectionString(dbPath));
            }
            return new SqlConnection(CreateConnectionString(dbPath));
        }

        /// <summary>
        /// Returns the value of the first 'data source' key, or an empty string when there is none.
        /// Example: 'Provider=X; Data Source = "C:\db.mdb"' splits on ';', the second piece trims
        /// to 'Data Source = "C:\db.mdb"', and splitting on '=' and then trimming spaces and quotes
        /// gives C:\db.mdb.
        /// </summary>
        public static string GetDatabasePath(string _connectionString)
        {
            if (string.IsNullOrWhiteSpace(_connectionString))
            {
                return string.Empty;
            }

            string result = _connectionString.Split(';')
                                             .Select(s => s.Trim())
                                             .FirstOrDefault(s => s.ToLower().StartsWith("data source"));
            if (string.IsNullOrEmpty(result))
            {
                return string.Empty;
            }

            // Only the text between the first and second '=' is returned, so a value that itself
            // contains '=' is cut there.
            string[] splitted = result.Split('=');
            if (splitted.Length < 2)
            {
                return string.Empty;
            }

            return splitted[1].Trim(' ', '"', '\'');
        }

        /// <summary>
        /// Reverses EncodeArrayData: each pair of characters gives one byte, high nibble first,
        /// each character read as its offset from '0'. For example "3?" gives (3&lt;&lt;4)|15 =
        /// 0x3F. Empty, whitespace-only or odd-length input yields an empty array, not an error.
        /// </summary>
        public static byte[] DecodeArrayData(string EncodedArrayData)
        {
            if (string.IsNullOrWhiteSpace(EncodedArrayData) || EncodedArrayData.Length % 2 != 0)
            {
                return new byte[0];
            }
            var retVal = new byte[EncodedArrayData.Length / 2];
            int stringIndex = 0;
            for (int index = 0; index < EncodedArrayData.Length / 2; index++)
            {
                retVal[index] = (byte) (((EncodedArrayData[stringIndex] - '0') << 4) | (EncodedArrayData[stringIndex + 1] - '0'));
                stringIndex += 2;
            }
            return retVal;
        }

        /// <summary>
        /// Writes each byte as two characters, '0' plus the high nibble and then '0' plus the low
        /// nibble, so nibbles 10 to 15 become ':' to '?' instead of hex letters. Example: 0x3F
        /// becomes "3?" and 0xA0 becomes ":0". Null or empty input gives an empty string.
        /// </summary>
        public static string EncodeArrayData(byte[] SourceArray)
        {
            if (SourceArray == null || SourceArray.Length == 0)
            {
                return string.Empty;
            }
            // The output is exactly twice the input length, which matches DecodeArrayData's
            // even-length check.
            var retVal = new char[SourceArray.Length << 1];
            for (int index = 0; index < SourceArray.Length; index++)
            {
                retVal[index << 1] = (char)((SourceArray[index] >> 4) + '0');
                retVal[(index << 1) + 1] = (char)((SourceArray[index] & 0x0F) + '0');
            }
            return new string(retVal);
        }

        /// <summary>
        /// Any parse or overflow exception from GetTypedValue becomes null, so callers must treat
        /// null as text that could not be converted.
        /// </summary>
        public static object GetTypedValueSafe(string Value, PropertyValueType Type)
        {
            try
            {
                return GetTypedValue(Value, Type);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Parses trimmed text into the CLR type that GetValueType gives for the same member. Null
        /// or blank text gives that type's zero: an empty string for String, the OLE base date for
        /// Date and an empty array for Array. Invalid numeric text throws FormatException or
        /// OverflowException.
        /// </summary>
        public static object GetTypedValue(string Value, PropertyValueType Type)
        {
            Value = Value?.Trim();
            switch (Type)
            {
                case PropertyValueType.I1:
                    return string.IsNullOrWhiteSpace(Value) ? (sbyte)0 : Convert.ToSByte(Value);
                case PropertyValueType.I2:
                    return string.IsNullOrWhiteSpace(Value) ? (short)0 : Convert.ToInt16(Value);
                case PropertyValueType.I4:
                    return string.IsNullOrWhiteSpace(Value) ? 0 : Convert.ToInt32(Value);
                case PropertyValueType.R4:
                    // PrepareFloat turns commas into dots before parsing with the invariant
                    // culture, so '1,5' and '1.5' both give 1.5.
                    return string.IsNullOrWhiteSpace(Value) ? 0f : Convert.ToSingle(PrepareFloat(Value), InvariantCulture);
                case PropertyValueType.R8:
                    return string.IsNullOrWhiteSpace(Value) ? 0d : Convert.ToDouble(PrepareFloat(Value), InvariantCulture);
                case PropertyValueType.String:
                    return Value ?? string.Empty;
                case PropertyValueType.UI1:
                    // UI1 takes the absolute value of an int before narrowing, so '-5' gives 5,
                    // and a value above 255 keeps only its low eight bits: '300' gives 44.
                    return string.IsNullOrWhiteSpace(Value) ? (byte)0 : (byte)Math.Abs(Convert.ToInt32(Value));
                case PropertyValueType.UI2:
                    // For UI2 and UI4, any text starting with '-' becomes 0 instead of throwing.
                    return string.IsNullOrWhiteSpace(Value) || Value.StartsWith("-") ? (ushort)0 : Convert.ToUInt16(Value);
                case PropertyValueType.UI4:
                    return string.IsNullOrWhiteSpace(Value) || Value.StartsWith("-") ? 0U : Convert.ToUInt32(Value);
                case PropertyValueType.Date:
                    if (string.IsNullOrWhiteSpace(Value))
                    {
                        return DateTime.FromOADate(0);
                    }
                    if (Value == "0")     // заглушка для 61850 сигналов
                    {
                        return DateTime.FromOADate(0);
                    }
                    DateTime parsedDate;
                    // NoCurrentDateDefault makes a time-only pattern such as 'HH:mm' yield
                    // 0001-01-01 instead of today. Text that matches no pattern gives the OLE base
                    // date instead of an exception.
                    if (!DateTime.TryParseExact(Value, DateFormats, InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out parsedDate))
                    {
                        return DateTime.FromOADate(0);
                    }
                    // A date of 0001-01-01 is moved to 1899-12-30 and keeps its time, so '14:30'
                    // becomes 1899-12-30 14:30, which is DateTime.FromOADate(0) plus the time.
                    if ((parsedDate.Year == 1) && (parsedDate.Month == 1) && (parsedDate.Day == 1))
                    {
                        parsedDate = new DateTime(1899, 12, 30) + (parsedDate - parsedDate.Date);
                    }
                    return parsedDate;
                case PropertyValueType.Currency:
                    // Currency is parsed with the invariant culture and without PrepareFloat, so
                    // only '.' acts as a decimal separator.
                    return string.IsNullOrWhiteSpace(Value) ? Decimal.Zero : Convert.ToDecimal(Value, InvariantCulture);
                // Bool accepts 'true' or 'false' in any letter case, then integer text, where any
                // non-zero value means true. This covers the '0' and '1' that EncodedValue writes.
                // Blank text is false, and other text throws from Convert.ToInt32.
                case PropertyValueType.Bool:
                    var result = false;
                    if (Boolean.TryParse(Value, out result))
                    {
                        return result;
                    }
                    if (!string.IsNullOrWhiteSpace(Value) && Convert.ToInt32(Value) != 0)
                    {
                        return true;
                    }
                    return false;
                case PropertyValueType.Array:
                    return DecodeArrayData(Value);
                // An undefined PropertyValueType returns null here, whereas GetValueType throws
                // for it.
                default:
                    return null;
            }
        }

        /// <summary>
        /// With the invariant culture's '.' separator, this turns every ',' into '.', so '3,14'
        /// becomes '3.14'.
        /// </summary>
        private static string PrepareFloat(string Value)
        {
            return InvariantCulture.NumberFormat.NumberDecimalSeparator == "." ? Value.Replace(',', '.') : Value.Replace('.', ',');
        }

        /// <summary>
        /// Turns a typed value into its stored text form. Bool becomes '0' or '1' through
        /// Convert.ToInt64, so true gives '1' and null gives '0'. Array expects a byte[]. Date
        /// accepts an OLE double, a DateTime or text, and writes 'dd.MM.yyyy HH:mm:ss.fff', one of
        /// the DateFormats patterns.
        /// </summary>
        public static string EncodedValue(object Value, PropertyValueType Type)
        {
            switch (Type)
            {
                case PropertyValueType.Bool:
                    return Convert.ToInt64(Value) == 0 ? "0" : "1";
                case PropertyValueType.Array:
                    return EncodeArrayData((byte[])Value);
                case PropertyValueType.Date:
                    try
                    {
                        DateTime dateValue;
                        if (Value is double)
                        {
                            dateValue = DateTime.FromOADate((double) Value);
                        }
                        else
                        {
                            // Text goes back through GetTypedValue, so text that matches no
                            // pattern becomes the OLE base date. A null value throws inside the
                            // try and gives an empty string.
                            dateValue = Value is DateTime ? (DateTime) Value : (DateTime) GetTypedValue(Value.ToString(), PropertyValueType.Date);
                        }
                        return dateValue.ToString("dd.MM.yyyy HH:mm:ss.fff");
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                default:
                    // Other types are written with the invariant culture, trailing NUL characters
                    // are removed, and the result is cut to MaxValueLength. For example, 1.5 as R8
                    // gives '1.5', and a 200-character string keeps its first 140 characters.
                    string retVal = Convert.ToString(Value, InvariantCulture).TrimEnd('\0');
                    if (retVal.Length > MaxValueLength)
                    {
                        retVal = retVal.Substring(0, MaxValueLength);
                    }
                    return retVal;
            }
        }

        /// <summary>
        /// Maps each PropertyValueType to the CLR type that GetTypedValue produces for it; an
        /// undefined value throws NotSupportedException.
        /// </summary>
        public static Type GetValueType(PropertyValueType propertyValueType)
        {
            switch (propertyValueType)
            {
                case PropertyValueType.I1:
                    return typeof (sbyte);
                case PropertyValueType.I2:
                    return typeof (short);
                case PropertyValueType.I4:
                    return typeof (int);
                case PropertyValueType.R4:
                    return typeof (float);
                case PropertyValueType.R8:
                    return typeof (double);
                case PropertyValueType.String:
                    return typeof (string);
                case PropertyValueType.UI1:
                    return typeof (byte);
                case PropertyValueType.UI2:
                    return typeof (ushort);
                case PropertyValueType.UI4:
                    return typeof (uint);
                case PropertyValueType.Date:
                    return typeof (DateTime);
                case PropertyValueType.Currency:
                    return typeof (decimal);
                case PropertyValueType.Bool:
                    return typeof (bool);
                case PropertyValueType.Array:
                    return typeof (byte[]);
                default:
                    throw new NotSupportedException($"Тип значения {propertyValueType} не поддерживается");
            }
        }

        /// <summary>
        /// Counts the rows of one table, with the name in brackets. Any exception, such as a
        /// missing table or a closed connection, makes the count 0.
        /// </summary>
        private static int GetRowCount(string tableName, IDbConnection connection)
        {
            var result = 0;
            string commandText = @"SELECT Count(*) FROM [" + tableName + "]";
            using (IDbCommand sqlCommand = connection.CreateCommand())
            {
                sqlCommand.CommandText = commandText;
                try
                {
                    using (IDataReader reader = sqlCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            result = Convert.ToInt32(reader.GetValue(0));
                        }
                    }
                }
                catch (Exception)
                {
                    return 0;
                }
                return result;
            }
        }

        // dicsRowCount - кол-во записей в справочниках
        public static int GetTotalRowCount(IDbConnection connection, out int dicsRowCount)
        {
            // Sums the row counts over TableNames in order. After the sixth table is added, the
            // running total is copied to dicsRowCount. Example: counts 1 to 8 give dicsRowCount 21
            // and a total of 36.
            var total = 0;
            dicsRowCount = 0;
            for (int index = 0; index < TableNames.Length; index++)
            {
                total += GetRowCount(TableNames[index], connection);
                // Index Length - 3 depends on the table order above; adding or moving tables
                // changes which tables count toward dicsRowCount.
                if (index == TableNames.Length - 3)
                {
                    dicsRowCount = total;
                }
            }
            return total;
        }

        /// <summary>
        /// Renumbers a name ending in '_' plus digits, keeping the digit width. Example: 'Pump_003'
        /// with oldNumber 3 and newNumber 12 gives 'Pump_012'. The name comes back unchanged when
        /// the numbers are equal, when there is no '_', when the suffix is not a valid short, or
        /// when the suffix differs from a given oldNumber. A null oldNumber skips that last check.
        /// </summary>
        public static string GetNewObjectName(string oldName, int? oldNumber, int newNumber)
        {
            if (oldNumber.HasValue && oldNumber.Value == newNumber)
            {
                return oldName;
            }
            int separatorIndex = oldName.LastIndexOf('_');
            if (separatorIndex == -1)
            {
                return oldName;
            }
            string oldNumberStr = oldName.Substring(separatorIndex + 1);
            int intOldNumber;
            try
            {
                intOldNumber = Convert.ToInt16(oldNumberStr);
            }
            catch (Exception)
            {
                return oldName;
            }
            if (oldNumber.HasValue)
            {
                if (intOldNumber != oldNumber.Value)
                {
                    return oldName;
                }
            }
            // The D format only pads and never cuts, so 'A_03' renumbered to 123 becomes 'A_123'.
            string numberFormat = $"D{oldNumberStr.Length}";
            return oldName.Substring(0, separatorIndex) +
                $"_{newNumber.ToString(numberFormat)}";
        }

        /// <summary>
        /// Opens the connection, which this method never closes, and reports whether the database
        /// named in InitialCatalog exists and has a dbo.DicProperty user table. If the connection
        /// is already open, Open throws and the result is false. Exceptions from the queries
        /// themselves propagate, except those raised while reading the table check. On success it
        /// also tries to switch the database to simple recovery.
        /// </summary>
        public static bool CheckSqlOpcTables(SqlConnection connection)
        {
            try
            {
                connection.Open();
            }
            catch (Exception)
            {
                return false;
            }
            var builder = new SqlConnectionStringBuilder(connection.ConnectionString);
            bool result = true;
            using (SqlCommand command = connection.CreateCommand())
            {
                // The lookup uses a parameter; an empty InitialCatalog matches no database and
                // returns false.
                command.CommandText = @"SELECT name FROM sys.databases WHERE name = @name";
                command.Parameters.AddWithValue("@name", builder.InitialCatalog);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return false;
                    }
                }

                command.Parameters.Clear();
                // OBJECT_ID with type N'U' returns NULL unless a user table of that name exists in
                // the database the connection opened into.
                command.CommandText = @"SELECT OBJECT_ID(N'dbo.DicProperty', N'U')";
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    try
                    {
                        // If reading here throws, result keeps its earlier value of true.
                        if (!reader.Read() || reader.GetValue(0) == DBNull.Value)
                        {
                            result = false;
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
            if (result)
            {
                SetSqlRecoveryModel(builder.InitialCatalog, connection);
            }
            return result;
        }

        /// <summary>
        /// Runs ALTER DATABASE ... SET RECOVERY SIMPLE on an already open connection. Each ']' in
        /// the name is doubled so the name stays one bracketed identifier: 'a]b' becomes [a]]b]. A
        /// null name gives an empty identifier, and any error is ignored.
        /// </summary>
        public static void SetSqlRecoveryModel(string dbName, SqlConnection connection)
        {
            // Для установки recovery model на БД требуются права на обновление БД, поэтому эта операция может не выполниться
            using (var setRecoveryModelCommand = new SqlCommand(@"ALTER DATABASE [" + (dbName ?? string.Empty).Replace("]", "]]") + @"] SET RECOVERY SIMPLE", connection))
            {
                try
                {
                    setRecoveryModelCommand.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }
    }
}
