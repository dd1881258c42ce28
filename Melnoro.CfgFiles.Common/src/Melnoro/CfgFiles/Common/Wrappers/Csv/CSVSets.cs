/*
 * Wraps a semicolon-separated CsvWrapper table whose first LinesHead lines are reserved, with the
 * line at index LinesHead holding a default value for each column. Callers use 1-based data row
 * numbers, which NumberRow shifts past the reserved lines; CountRows subtracts those lines in the
 * same way. LoadFile and FromArray fill the wrapper and then take a snapshot of the defaults line,
 * and GetValue uses that snapshot whenever a cell holds "=". Typed reads go through
 * GetCellValue<T>, which turns stored text into enums, bools, numbers or fractions. It falls back
 * to the caller's default when a cell is empty or can't be converted. Writes go through
 * SetCellValue, and ToArray or SaveFile serialize the table back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.IKPBasis.TM;

namespace Melnoro.CfgFiles.Common.Wrappers.Csv
{
    public class CsvSets
    {
        /// <summary>
        /// Column header names used as lookup keys in the wrapper. Several are numeric strings and
        /// are used exactly as written.
        /// </summary>
        public const string ColumnIndex          = "Index";
        public const string ColumnUsername       = "Username";
        public const string ColumnObject         = "Object";
        public const string ColumnText           = "Text";
        public const string ColumnTimestamp      = "Timestamp";
        
        public const string ColumnNumber         = "Number";
        public const string ColumnMaskCenters    = "MaskCenters";  
        public const string ColumnMaskGroup      = "MaskGroup";    
        public const string ColumnIzmPeriod      = "IzmPeriod";    
        public const string ColumnPollPeriod     = "PollPeriod";
        public const string ColumnTypePin        = "TypePin";
        public const string ColumnNumType        = "NumType";      
        public const string ColumnCKf            = "CKf";          
        public const string ColumnKf             = "Kf";
        public const string ColumnKf7541         = "7541";        
        public const string ColumnValueMin       = "ValueMin";     
        public const string ColumnValueMax       = "ValueMax";     
        public const string ColumnTypeRange      = "TypeRange";
        public const string ColumnSensor         = "Sensor";
        public const string ColumnInverse        = "Inverse";
        public const string ColumnCInverse       = "CInverse";     
        public const string ColumnApertVal       = "ApertVal";     
        public const string ColumnTH1            = "TH1";          
        public const string ColumnTH2            = "TH2";          
        public const string ColumnTH3            = "TH3";          
        public const string ColumnTH4            = "TH4";         
        public const string ColumnCTH1           = "CTH1";         
        public const string ColumnCTH2           = "CTH2";
        public const string ColumnCTH3           = "CTH3";
        public const string ColumnCTH4           = "CTH4";
        public const string ColumnCTH5           = "CTH5";
        public const string ColumnCTH6           = "CTH6";
        public const string ColumnPrio           = "Prio";
        public const string ColumnCT1            = "CT1";
        public const string ColumnCT2            = "CT2";
        public const string ColumnCT3            = "CT3";
        public const string ColumnCT4            = "CT4";
        public const string ColumnInaccuracy     = "Inaccuracy";
        public const string ColumnXNull          = "XNull";
        public const string ColumnTemplate6010   = "6010";
        public const string ColumnVirtual        = "Virtual";
        
        public const string ColumnDevID          = "DevID";
        public const string ColumnCeeID          = "CeeID";          
        public const string ColumnDevType        = "DevType";        
        public const string ColumnDevFileParam   = "DevFileParam";   
        public const string ColumnMaskTII        = "MaskTII";        
        public const string ColumnDevReserve     = "DevReserve";     
        public const string ColumnSpec           = "Spec";           
        
        public const string ColumnCenterID       = "CenterID";       
        public const string ColumnDest           = "Dest";           
        public const string ColumnAction         = "Action";         
        public const string ColumnData1          = "Data1";          
        public const string ColumnData2          = "Data2";          

        public const string ColumnArchive        = "Archive";

        public const string ColumnName           = "Name";
        public const string ColumnMemo           = "Memo";
        public const string ColumnKu862          = "862";
        public const string ColumnKi863          = "863";

        public const string ColumnTitle          = "Title"; 
        public const string ColumnDescription    = "Description"; 
        public const string ColumnDenominator    = "Denominator"; 
        public const string ColumnCotSubst       = "CotSubst"; 

        public const string ColumnExpElement     = "ExpElement"; 
        public const string ColumnExpression     = "Expression";

        public const string ColumnChange         = "Change";
        public const string ColumnType           = "Type";
        public const string ColumnHiAdr          = "HiAdr";
        public const string ColumnAdr            = "Adr";
        public const string ColumnRef850         = "Ref850";
        public const string ColumnTimeHoldTU     = "7001";
        public const string ColumnTimeWaitTU     = "7002";

        public const string ColumnActive         = "Active";           
        public const string ColumnDevAdr         = "DevAdr";           
        public const string ColumnDevMod         = "DevMod";           
        public const string ColumnDevPollPeriod  = "DevPollPeriod";    
        public const string ColumnTimeSet        = "TimeSet";          
        public const string ColumnTxRxDelay      = "TxRxDelay";        
        public const string ColumnEventPollPeriod= "EventPollPeriod";  
        public const string ColumnBroadcastTimePeriod= "BroadcastTimePeriod"; 
        public const string ColumnDevOptions     = "DevOptions";       
        public const string ColumnDevPass        = "DevPass";          

        public const string ColumnComID          = "ComID";            
        public const string ColumnComType        = "ComType";          
        public const string ColumnComNum         = "ComNum";           
        public const string ColumnComBaud        = "ComBaud";          
        public const string ColumnComTypeRes     = "ComTypeRes";       
        public const string ColumnComNumRes      = "ComNumRes";        
        public const string ColumnComSet         = "ComSet";           
        public const string ColumnDevAnsPeriod   = "DevAnsPeriod";     
        public const string ColumnDevIzmPeriod   = "DevIzmPeriod";     
        public const string ColumnDevRetries     = "DevRetries";       
        public const string ColumnMoxaIP         = "MoxaIP";
        public const string ColumnMoxaIPRes      = "MoxaIPRes";         
        public const string ColumnUseLock        = "UseLock";          
        public const string ColumnSecondPortKind = "SecondPortKind";

        public const string ColumnMeasUnit       = "MeasUnit";

        public const string ColumnUserID         = "UserID";
        public const string ColumnScript         = "Script";

        /// <summary>
        /// The shared table that every read and write in this class targets, with ';' as the
        /// separator.
        /// </summary>
        private readonly CsvWrapper _csv = new CsvWrapper(';');
        /// <summary>
        /// Snapshot of the defaults line, keyed by column name, rebuilt on each successful load.
        /// </summary>
        private readonly Dictionary<string, string> _defaults = new Dictionary<string, string>();
        /// <summary>
        /// Number of reserved lines ahead of the first data row. It is also the index of the
        /// defaults line.
        /// </summary>
        private const int LinesHead = 3;
        #region Methods public

        /// <summary>
        /// True when the TypeRange column is absent, or when neither ValueMin nor ValueMax is
        /// present. A header with TypeRange and at least one of the two limits yields false.
        /// </summary>
        public bool OldestOpcServer()
        {
            var titles = HeaderColumns();
            return !titles.Contains(ColumnTypeRange) || ( !titles.Contains(ColumnValueMin) && !titles.Contains(ColumnValueMax) ); 
        }

        public int TypeChannel(KP_Interface interfaceKP)
        {
            // Maps the interface's group to a channel type. Groups that aren't listed give
            // ETmType.None.
            switch (interfaceKP.Group())
            {
                case KP_InterfaceGroup.CAN: return (int)ETmType.Opc;
                case KP_InterfaceGroup.RS232: return (int)ETmType.Ts;
                case KP_InterfaceGroup.RS485: return (int)ETmType.WaiT;
                case KP_InterfaceGroup.LAN: return (int)ETmType.Tit;
                default: return (int)ETmType.None;
            }
        }

        public KP_Interface GetInterface(int type, int comNum)
        {
            // comNum is clamped into a per-type range: anything at or below zero, or above the
            // type's limit, becomes 1. The result is then offset into a numeric KP_Interface
            // block. Example: Ts with comNum 5 exceeds its limit of 3, becomes 1 and gives the
            // value 201. Any type other than Opc, Ts or WaiT lands in the 500 block with a limit
            // of 4.
            if(comNum <= 0) comNum = 1;
            switch (type)
            {
                case (int)ETmType.Opc:
                    if(comNum > 2) comNum = 1;
                    return (KP_Interface)(100 + comNum);
                case (int)ETmType.Ts:
                    if (comNum > 3) comNum = 1;
                    return (KP_Interface)(200 + comNum);
                case (int)ETmType.WaiT:
                    if (comNum > 10) comNum = 1;
                    return (KP_Interface)(400 + comNum);
                default:
                    if (comNum > 4) comNum = 1;
                    return (KP_Interface)(500 + comNum);
            }
        }

        public void Clear()
        {
            _csv.Clear();
        }

        public int CountRows()
        {
            // Raw wrapper row count minus the reserved lines, which is the number of data rows
            // addressable as 1 through CountRows().
            return _csv.CountRows() - LinesHead;
        }

        public int CountRows(string column)
        {
            return _csv.CountRows(column) - LinesHead;
        } 
         
        public string[] HeaderColumns()
        {
            return _csv.HeaderColumns();
        }

        public T GetCellValue<T>(int row, string column, T defaultValue = default(T), 
            bool toUpperColumn = false)
        {
            // The default is turned into text so the wrapper can return it for a missing cell.
            // Enum defaults are written as their integer value, which matches how enum cells are
            // stored.
            string strDefValue = null;
            var sensorType = typeof (T);
            if (defaultValue != null)
                strDefValue = sensorType.IsEnum ? Convert.ToInt32(defaultValue).ToString() 
                    : defaultValue.ToString();
            // The wrapper read uses the shifted row number, and a "=" cell is then replaced by the
            // column's stored default.
            string strValue = GetValue(column, _csv.GetCellValue(NumberRow(row), column, strDefValue, toUpperColumn));
            if(string.IsNullOrEmpty(strValue))
            {
                // With toUpperColumn set, an empty value triggers one retry on the upper-cased
                // column name, for example "CKf" becomes "CKF". The retry passes toUpperColumn as
                // false, so it cannot recurse further.
                if (toUpperColumn)
                    return GetCellValue(row, column.ToUpper(), defaultValue);
                return defaultValue;
            }                
            try
            {
                // Enum cells hold integers and are converted through Int64, so any underlying enum
                // type fits.
                if (sensorType.IsEnum)
                    return (T)Enum.ToObject(sensorType, Convert.ToInt64(strValue));
                if (sensorType == typeof (bool))
                {
                    bool result;
                    // "true" and "false" are tried first. Otherwise the text is read as an
                    // integer, where any non-zero value means true: "2" gives true and "0" gives
                    // false.
                    if( !bool.TryParse(strValue, out result))
                        result = (int)Convert.ChangeType(strValue, typeof (int)) != 0;
                    return (T) Convert.ChangeType(result, typeof (T));
                }
                if (sensorType == typeof (double) || sensorType == typeof (float))
                {
                    // A value such as "1/4" is treated as a fraction: both sides are converted
                    // separately and divided, giving 0.25. That result is turned back into text
                    // and converted to T.
                    if(strValue.IndexOf('/') != -1)
                    {
                        var pos = strValue.IndexOf('/');
                        var numerator = strValue.Substring(0, pos);
                        var denominator = strValue.Substring(pos + 1);
                        if(sensorType == typeof(double))
                        {
                            // Dots are swapped for commas before conversion, so "1.5" reaches
                            // Convert.ChangeType as "1,5". That call parses using the current
                            // culture's number format.
                            var x = (double)Convert.ChangeType(numerator.Replace('.', ','), typeof(double));
                            var y = (double)Convert.ChangeType(denominator.Replace('.', ','), typeof(double));
                            return (T)Convert.ChangeType((x/y).ToString().Replace('.', ','), typeof (T));
                        }
                        if(sensorType == typeof(float))
                        {
                            var x = (float)Convert.ChangeType(numerator.Replace('.', ','), typeof(float));
                            var y = (float)Convert.ChangeType(denominator.Replace('.', ','), typeof(float));
                            return (T)Convert.ChangeType((x / y).ToString().Replace('.', ','), typeof(T));
                        }
                    }
                    return (T)Convert.ChangeType(strValue.Replace('.', ','), typeof(T));
                }
                return (T)Convert.ChangeType(strValue, typeof (T));
            }
            catch (Exception)
            {
                // Every conversion failure ends here. The upper-cased column is tried once when
                // toUpperColumn was requested; otherwise the caller's default is returned.
                return toUpperColumn ? GetCellValue(row, column.ToUpper(), defaultValue) : defaultValue;
            }
        }

        public string GetCellValue(int row, string column, string defaultValue = null)
        {
            // Untyped read with the same "=" substitution. An empty or missing cell gives
            // defaultValue.
            string strValue = GetValue(column, _csv.GetCellValue(NumberRow(row), column, defaultValue ));
            return string.IsNullOrEmpty(strValue) ? defaultValue : strValue;
        }

        public void SetCellValue(int row, string column, string val)
        {
            // Row numbers are shifted past the reserved lines. Row 1 writes the first data row,
            // and row 0 writes the reserved line just before the defaults line.
            _csv.SetCellValue(NumberRow(row), column, val);
        }

        public void SetCellValue(int row, string column, int val)
        {
            SetCellValue(row, column, val.ToString());
        }

        public void SetCellValue(int row, string column, uint val)
        {
            SetCellValue(row, column, val.ToString() );
        }

        public void SetCellValue(int row, string column, bool val)
        {
            // Booleans are stored as "1" or "0", which the typed bool reader accepts through its
            // integer path.
            SetCellValue(row, column, val ? "1" : "0");
        }

        public bool SaveFile(string filename)
        {            
            var content = ToArray();
            return CsvWrapper.ToFile(filename, content);
        }

        /// <summary>
        /// Clears the first column's cell on the defaults line before serializing, and that cell
        /// stays cleared in memory afterwards. The wrapper is given a line predicate based on
        /// LinesHead together with the empty-file flag.
        /// </summary>
        public byte[] ToArray( bool maybeEmptyCsv = false)
        {
            var firstColumn= _csv.HeaderColumns().FirstOrDefault();
            _csv.SetCellValue(LinesHead, firstColumn, string.Empty);
            return _csv.ToArray( line => line > LinesHead, maybeEmptyCsv);
        }

        public bool LoadFile(string filename)
        {
            _defaults.Clear();
            // Defaults are cleared before loading, so a failed load leaves none behind.
            var result = _csv.LoadFile(filename);
            if (!result) return false;
            // Reads the defaults line for every header column, so "=" cells resolve against the
            // loaded file's own defaults.
            foreach (var column in HeaderColumns())
            {
                _defaults[column] = _csv.GetCellValue(LinesHead, column);
            }
            return true;
        }

        public bool FromArray(byte[] bytes)
        {
            // Null or empty input returns false before the defaults are touched.
            if(bytes == null || bytes.Length == 0) return false;
            _defaults.Clear();
            var result = _csv.FromStream(new MemoryStream(bytes));
            if (!result) return false;
            foreach (var column in HeaderColumns())
            {
                _defaults[column] = _csv.GetCellValue(LinesHead, column);
            }
            return true;
        }

        public byte GetMaskCenters(int row, uint maskCenters = 1)
        {
            // The default mask is passed as hex text, so it goes through the same hex parsing as
            // stored values. Example: a cell "1F" gives 31, and an empty cell falls back to the
            // default 1 written as "1".
            return StrToHex1(GetCellValue(row, ColumnMaskCenters, maskCenters.ToString("X")));
        }

        public uint GetMaskGroups(int row, uint maskGroup = 1)
        {
            GetCellValue(row, ColumnMaskGroup, string.Empty);
            // The cell is parsed as a hex number of up to 32 bits. An empty cell falls back to the
            // given default, formatted as hex.
            return StrToHex4(GetCellValue(row, ColumnMaskGroup, maskGroup.ToString("X")));
        }
        #endregion

        #region Methods non public

        private byte StrToHex1(string hexValue)
        {
            // Null, empty or whitespace text gives 0; anything else is parsed as hex. "FF" gives
            // 255, and any value above FF throws OverflowException.
            var result = !string.IsNullOrWhiteSpace(hexValue) ? byte.Parse(hexValue, NumberStyles.HexNumber) : 0;
            return (byte)result;
        }

        private uint StrToHex4(string hexValue)
        {
            return !string.IsNullOrWhiteSpace(hexValue) ? uint.Parse(hexValue, NumberStyles.HexNumber) : 0;
        }

        private string GetValue(string column, string cell)
        {
            // "=" marks a cell that takes its column's default. A column missing from the defaults
            // snapshot yields null, which callers treat as empty.
            if (cell == "=")
                cell = _defaults.ContainsKey(column) ? _defaults[column] : null;
            return cell;
        }

        private static int NumberRow(int row)
        {
            // Example with LinesHead 3: data row 1 maps to wrapper row 4 and row 5 to row 8. Row
            // 0, or any negative row, maps to wrapper row 2.
            return row > 0 ? row + LinesHead : LinesHead -1;
        }
        #endregion
    }
}
