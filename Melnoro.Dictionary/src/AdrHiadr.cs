/*
 * Turns address strings from measurement definitions into a normalized "hi|adr" pair of decimal
 * numbers, and caches each result under the exact input string. GetHiadrAdr3 is the core. It
 * handles 0x-prefixed values above 65535 itself and passes everything else, split on '|', to the
 * private GetHiadrAdr. That method parses the adr part with SetAddr and then the hi part with
 * SetHiAddr. Parsing runs down through SetFormatAddr, Onestr and PerevinHEx, which report back
 * through ref counters and the fields _adr, _hiadr and _stradr. InitAddr resets those fields, and
 * SetHiAddr reads what the preceding SetAddr left there, so the order reset, adr, hi must be kept.
 * GetDecimalHiAdrAdr, the public GetHiadrAdr and GetHiadrAdr3ByNumber wrap the core for
 * comma-joined pairs, plain string output and offset addresses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Grid;
using NLog;

namespace Melnoro.Dictionary
{
    /// <summary>
    /// Вычисление адресов для hiadr или adr
    /// </summary>
    public class AdrHiadr
    {
        /// <summary>
        /// кеш
        /// </summary>
        private readonly List<Tuple<string, string, string>> _cacheAdrHiAdr;

        /// <summary>
        /// adr
        /// </summary>
        private string _adr;

        /// <summary>
        /// hiadr
        /// </summary>
        private string _hiadr;

        /// <summary>
        /// Список Адресов
        /// </summary>
        private readonly List<string> _stradr;

        /// <summary>
        /// Разделители адресов
        /// </summary>
        private const string Delimiters = "SVEIOMFTDGLB";

        /// <summary>
        /// Marks the start of a linked-parameter title suffix: SetFormatAddr drops everything from
        /// it onward, and in GetHiadrAdr3 its presence in the second part turns off the wide hex
        /// path.
        /// </summary>
        private const string LinkedParamsTitleDelimeter = " + ";


        /// <summary>
        /// Конструктор
        /// </summary>
        public AdrHiadr()
        {
            // _stradr must exist before the first InitAddr call, which clears it.
            _cacheAdrHiAdr = new List<Tuple<string, string, string>>();
            _stradr = new List<string>();
            _adr = string.Empty;
            _hiadr = string.Empty;
        }

        /// <summary>
        /// Сбросить кеш
        /// </summary>
        public void ClearCache()
        {
            // Entries otherwise live as long as the instance. Lookups are keyed only by the input
            // string, so a result cached under one measurement name is returned for any other name
            // as well.
            _cacheAdrHiAdr.Clear();
        }

        /// <summary>
        /// Получить адрес на основании hiadradr
        /// </summary>
        /// <param name="adrHiadr">Адрес</param>
        /// <param name="nameMeas">Название измерения</param>
        public string GetDecimalHiAdrAdr(string adrHiadr, string nameMeas)
        {
            // Returns an empty string when nothing resolves. For a comma pair each half is
            // resolved on its own; if the first half does not resolve, its trimmed raw text stays
            // in place of the first pair.
            string melnoroHiadr = string.Empty;
            string melnoroHiadrLink = string.Empty;

            if (HiAdrIsPair(adrHiadr))
            {
                var hiadrPair = GetHiAdrFromPair(adrHiadr);

                if (!string.IsNullOrEmpty(hiadrPair.Item1))
                {
                    melnoroHiadr = hiadrPair.Item1;
                }

                var externalAdrHiadr3 = GetHiadrAdr3(melnoroHiadr, nameMeas);
                if (!string.IsNullOrEmpty(externalAdrHiadr3?.Item1) && !string.IsNullOrEmpty(externalAdrHiadr3?.Item2))
                {
                    melnoroHiadr = $"{externalAdrHiadr3.Item1}|{externalAdrHiadr3.Item2}";
                }

                if (!string.IsNullOrEmpty(hiadrPair.Item2))
                {
                    melnoroHiadrLink = hiadrPair.Item2;
                }

                // The link half is appended only when it resolves; otherwise the result keeps just
                // the first half. Example: "0|3E5, 0|3E6" gives "2|773,2|774".
                var linkedAdrHiadr3 = GetHiadrAdr3(melnoroHiadrLink, nameMeas);
                if (!string.IsNullOrEmpty(linkedAdrHiadr3?.Item1) && !string.IsNullOrEmpty(linkedAdrHiadr3?.Item2))
                {
                    melnoroHiadr = $"{melnoroHiadr},{linkedAdrHiadr3.Item1}|{linkedAdrHiadr3.Item2}";
                }
            }
            else
            {
                // A single address yields "hi|adr" or stays empty.
                var hiadrAdr3 = GetHiadrAdr3(adrHiadr, nameMeas);
                if(!string.IsNullOrEmpty(hiadrAdr3?.Item1) && !string.IsNullOrEmpty(hiadrAdr3?.Item2))
                    melnoroHiadr = $"{hiadrAdr3.Item1}|{hiadrAdr3.Item2}";
            }

            return melnoroHiadr;
        }

        public string GetHiadrAdr(string adrHiadr3, string nameMeas)
        {
            // Comma pairs are returned unchanged rather than resolved; null means the address
            // could not be resolved.
            if (HiAdrIsPair(adrHiadr3))
                return adrHiadr3;

            Tuple<string, string, string> tuple = GetHiadrAdr3(adrHiadr3, nameMeas);
            if (tuple == null)
            {
                return null;
            }

            return string.Format("{0}|{1}", tuple.Item1, tuple.Item2);
        }



        /// <summary>
        /// Проверяет что адрес в 16-ричном формате
        /// </summary>
        /// <param name="address"></param>
        public static bool IsHexAddress(string address)
        {
            // Upper-casing lets "0x" and "0X" both match, and the look-alike Cyrillic letter is
            // mapped to Latin X so Cyrillic-typed prefixes are accepted too.
            return !string.IsNullOrWhiteSpace(address) && address.ToUpper().Replace('Х', 'X').StartsWith("0X");
        }

        public static string GetPreparedHexString(string hexString)
        {
            if (!IsHexAddress(hexString))
            {
                return hexString;
            }

            // Drops the two-character prefix and maps the look-alike Cyrillic C, B and A to Latin
            // so the text parses with NumberStyles.HexNumber; other letters are left as they are.
            return hexString
                .Substring(2)
                .ToUpper()
                .Replace('С', 'C')
                .Replace('В', 'B')
                .Replace('А', 'A');
        }

        /// <summary>
        /// Получить hiadr|adr со смещением адреса на указанный номер
        /// </summary>
        /// <param name="adrHiadr3">Адрес</param>
        /// <param name="nameMeas">Название измерения</param>
        /// <param name="number">Смещение адреса</param>
        public Tuple<string, string, string> GetHiadrAdr3ByNumber(string adrHiadr3, string nameMeas, int number)
        {
            // Example: an address resolving to ("5", "10", key) with number 3 gives ("5", "13",
            // key). The shifted tuple is not cached, and an unresolved or non-numeric adr part is
            // returned as resolved, possibly null.
            var adrTosetHiadr = GetHiadrAdr3(adrHiadr3, nameMeas);

            int newAdr;
            if (int.TryParse(adrTosetHiadr?.Item2, out newAdr))
            {
                var adrTmp = newAdr + number;
                return new Tuple<string, string, string>(adrTosetHiadr.Item1, adrTmp.ToString(), adrTosetHiadr.Item3);
            }

            return adrTosetHiadr;
        }


        public Tuple<string, string, string> GetHiadrAdr3(string adrHiadr3, string nameMeas)
        {
            // Blank input is neither parsed nor cached.
            if (string.IsNullOrWhiteSpace(adrHiadr3))
            {
                return null;
            }

            // A linear scan of the cache by the original input; a hit returns the same tuple
            // instance as the earlier call.
            Tuple<string, string, string> item =
                this._cacheAdrHiAdr.FirstOrDefault(c => c.Item3 == adrHiadr3);
            if (item != null)
            {
                return item;
            }

            string[] array = adrHiadr3.Split(new char[] { '|' });
            var address1 = array.Length > 1 ? array[1] : string.Empty;
            // Only the part after the first '|' is searched for the linked-parameter delimiter.
            var linkDelimeterIndex = address1.IndexOf(LinkedParamsTitleDelimeter);
            if (linkDelimeterIndex != -1)
                address1 = address1.Substring(0, linkDelimeterIndex);

            string text = string.Empty;
            bool hex2 = array.Count() > 1 && IsHexAddress(array[1]);
            bool hex1 = array.Count() > 1 && IsHexAddress(array[0]);

            // When several parts carry a hex prefix, the first part is parsed, then the second,
            // then the whole string.
            if ((IsHexAddress(adrHiadr3) || (IsHexAddress(adrHiadr3) && array.Count() < 2) || hex2 || hex1) && linkDelimeterIndex == -1)
            {
                long value = long.Parse(GetPreparedHexString(hex1 ? array[0] : (hex2 ? array[1] : adrHiadr3))
                    , System.Globalization.NumberStyles.HexNumber);

                // Values above 65535 are split on their hex digit string, not on bit width: the
                // first four hex digits become hi and the rest adr, both in decimal. Example:
                // 0x12345 gives "12345", so hi is 0x1234 = 4660 and adr is 0x5 = 5, text "4660|5".
                string str = value > 65535 ? Convert.ToInt32(value.ToString("X").Remove(4), 16).ToString() : adrHiadr3;
                // Hex values up to 65535 leave text empty and go through the general parser.
                if (value > 65535L)
                {
                    text = text + ((str == string.Empty) ? "0" : str) + "|" + Convert.ToInt32(value.ToString("X").Remove(0, 4), 16);
                }
            }

            // The first part is parsed as hi and the second as adr, and a missing second part is
            // passed as "-1". Example: "100" becomes hi "100" and adr "-1"; SetAddr turns "-1"
            // into "0" because the '-' split leaves an empty first item, so the result is "100|0".
            string result = !string.IsNullOrEmpty(text) ? text : GetHiadrAdr(array[0], array.Length > 1 ? array[1] : "-1", nameMeas);
            if (result == null)
            {
                // Measurements whose name starts with this prefix get a fixed fallback instead of
                // null; nameMeas is only read here, after resolution failed.
                if (nameMeas.StartsWith("Телекоманды."))
                {
                    result = "65530|65527";
                }
            }
            if (result == null)
            {
                return null;
            }
            // The tuple holds hi, adr and the original input, which is the cache key; a result
            // without '|' gets adr "-1" from GetAdr.
            item = new Tuple<string, string, string>(GetHiAdr(result), GetAdr(result), adrHiadr3);

            _cacheAdrHiAdr.Add(item);

            return item;
        }

        public static bool HiAdrIsPair(string adrHiadr)
        {
            // Split is called directly, so the argument must not be null. Both of the first two
            // comma parts must be non-empty, and any further parts are ignored.
            var adrHiAdrPair = adrHiadr.Split(',');
            return adrHiAdrPair.Length > 1 && !adrHiAdrPair[0].IsNullOrEmpty() && !adrHiAdrPair[1].IsNullOrEmpty();
        }

        public Tuple<string, string> GetHiAdrFromPair(string adrHiadr)
        {
            var melnoroHiadr = string.Empty;
            var melnoroHiadrLink = string.Empty;

            var adrHiAdrPair = adrHiadr.Split(',');
            // Same test as HiAdrIsPair. Without a pair the whole string becomes the first item and
            // the link stays empty.
            if (adrHiAdrPair.Length > 1 && !adrHiAdrPair[0].IsNullOrEmpty() && !adrHiAdrPair[1].IsNullOrEmpty())
            {
                // Trimming removes spaces around the comma, so each half is resolved and cached
                // without them.
                melnoroHiadr = adrHiAdrPair[0].Trim();
                melnoroHiadrLink = adrHiAdrPair[1].Trim();
            }
            else
            {
                melnoroHiadr = adrHiadr;
            }

            return new Tuple<string, string>(melnoroHiadr, melnoroHiadrLink);
        }

        /// <summary>
        /// Получить adr из hiAdr
        /// </summary>
        public string GetAdr(string hiadrAdr)
        {
            // Example: "4660|5" gives "5"; a string without '|' has no adr part and gives "-1".
            int pos = hiadrAdr.IndexOf('|');
            if (pos < 0)
            {
                return "-1";
            }

            return hiadrAdr.Substring(pos + 1);
        }

        /// <summary>
        /// Получить hiadr из hiAdr
        /// </summary>
        public string GetHiAdr(string hiadrAdr)
        {
            // Example: "4660|5" gives "4660"; without '|' the whole string counts as the hi part.
            int pos = hiadrAdr.IndexOf('|');
            if (pos < 0)
            {
                return hiadrAdr;
            }

            return hiadrAdr.Substring(0, pos);
        }

        /// <summary>
        /// Преобразовать hiAdr|Adr адрес в один параметр
        /// </summary>
        /// <param name="hiadr3">Hi адрес</param>
        /// <param name="adr3">Адрес</param>
        /// <param name="nameMeas">Название измерения</param>
        /// <returns>адрес</returns>
        private string GetHiadrAdr(string hiadr3, string adr3, string nameMeas)
        {
            string strhi = string.Empty;
            string sadr = string.Empty;
            // Clears the state left by the previous call, since the parsers below pass results
            // through _adr, _hiadr and _stradr.
            this.InitAddr();
            try
            {
                // The adr part must be parsed first, because SetHiAddr returns any _hiadr that
                // this parse set.
                sadr = this.SetAddr(adr3);
            }
            catch (Exception)
            {
                // The failure is logged, then one retry maps Cyrillic С/с to Latin C and a
                // Cyrillic 0х prefix to 0x; a second failure reaches the caller.
                LogManager.GetCurrentClassLogger().Error("Измерение \"" + nameMeas + "\" имеет неверный адрес: " + adr3);
                try
                {
                    sadr = this.SetAddr(adr3.Replace('С', 'C').Replace('с', 'C').Replace("0х", "0x"));
                }
                catch (Exception e) { throw e; }

            }

            try
            {
                strhi = this.SetHiAddr(hiadr3);
            }
            catch (Exception)
            {
                // The hi part gets the same log-and-retry handling.
                LogManager.GetCurrentClassLogger().Error("Измерение \"" + nameMeas + "\" имеет неверный Hi адрес: " + hiadr3);
                try
                {
                    strhi = this.SetHiAddr(hiadr3.Replace('С', 'C').Replace('с', 'C').Replace("0х", "0x"));
                }
                catch (Exception e) { throw e; }

            }

            string ad = string.Empty;
            string hiad = string.Empty;
            string hiadradr = string.Empty;

            // First case: the adr part used a letter delimiter, so _adr holds the combined number
            // and the letter's index serves as hi. Example: for "0|3E5", 'E' is the third
            // delimiter, so hi is 2 and adr is 3 << 8 + 5 = 773, giving "2|773".
            if (this._adr != string.Empty)
            {
                ad = this._adr;
                hiad = (strhi == string.Empty) ? this._hiadr : strhi;
                hiadradr = ((hiad == string.Empty) ? "0" : hiad) + "|" + ad;
            }
            else if (sadr != string.Empty)
            {
                // Second case: a plain adr number, with hi defaulting to "0" when the hi part
                // produced nothing.
                hiad = (strhi == string.Empty) ? "0" : strhi;
                ad = sadr;
                var value = ((sadr.StartsWith("0x") || sadr.StartsWith("0х")) ? long.Parse(sadr.Substring(2), System.Globalization.NumberStyles.HexNumber) : Convert.ToInt64(sadr));
                // Above 65535 the same hex-digit split as in GetHiadrAdr3 replaces both parts.
                // Example: 70000 is 0x11170, so hi is 0x1117 = 4375 and adr is 0, giving "4375|0".
                if (value > 65535L)
                {
                    hiad = Convert.ToInt32(value.ToString("X").Remove(4), 16).ToString();
                    ad = Convert.ToInt32(value.ToString("X").Remove(0, 4), 16).ToString();
                }
                hiadradr = ((hiad == string.Empty) ? "0" : hiad) + "|" + ad;
            }
            else if (this._stradr != null && this._stradr.Count() > 1)
            {
                // Third case: the items collected in _stradr become a comma-joined list with one
                // hi|adr pair per item.
                string str = string.Empty;
                int num = 0;
                foreach (string item in this._stradr)
                {
                    bool flag = false;
                    // Each item must be decimal or 0x hex text at this point; any other text makes
                    // the conversion throw.
                    long value = ((item.StartsWith("0x") || item.StartsWith("0х")) ? long.Parse(item.Substring(2), System.Globalization.NumberStyles.HexNumber) : Convert.ToInt64(item));
                    string value2 = (value > 65535L) ? Convert.ToInt32(value.ToString("X").Remove(4), 16).ToString() : item;
                    if (value > 65535L)
                    {
                        flag = true;
                    }

                    if (flag)
                    {
                        // Wide items are split by the hex-digit rule and carry their own hi; small
                        // items take the hi from the hi part, or "0".
                        str = str + ((num > 0) ? "," : string.Empty) + ((value2 == string.Empty) ? "0" : value2) + "|" + Convert.ToInt32(value.ToString("X").Remove(0, 4), 16);
                    }
                    else
                    {
                        str = str + ((num > 0) ? "," : string.Empty) + ((strhi == string.Empty) ? "0" : strhi) + "|" + ((value2 == string.Empty) ? "0" : value2);
                    }

                    num++;
                }
                // If the list produced nothing, the plain hi|adr values are used instead.
                hiadradr = ((str == string.Empty) ? hiad + "|" + ad : str);
            }
            else if (sadr == string.Empty && strhi == string.Empty)
            {
                // Null comes back only when neither part produced a value; the remaining
                // combinations return the empty string.
                return null;
            }

            return hiadradr;
        }

        /// <summary>
        /// Иницализировать адреса
        /// </summary>
        private void InitAddr()
        {
            this._stradr.Clear();
            this._adr = string.Empty;
            this._hiadr = string.Empty;
        }

        /// <summary>
        /// Стандартизовать адрес
        /// </summary>
        /// <param name="strAdr">Сырой адрес</param>
        /// <returns>Стандартизированный адрес</returns>
        private string SetAddr(string strAdr)
        {
            // Blank input gives an empty string. A non-blank formatted text is returned as it is.
            // When formatting yields a blank (a letter delimiter or a comma list), the combined
            // adr counter is returned instead, which is 0 if nothing set it.
            if (string.IsNullOrWhiteSpace(strAdr))
            {
                return string.Empty;
            }

            int adr = 0;
            int hiadr = 0;
            string stadr = this.SetFormatAddr(strAdr, ref adr, ref hiadr);
            if (!string.IsNullOrWhiteSpace(stadr))
            {
                return stadr;
            }

            return adr.ToString();
        }

        /// <summary>
        /// Стандартизовать hiAddr адрес
        /// </summary>
        /// <param name="strAdr">Сырой адрес</param>
        /// <returns>Стандартизированный hiAddr адрес</returns>
        private string SetHiAddr(string strAdr)
        {
            // A hi value already found while parsing the adr part overrides the given hi text.
            if (!string.IsNullOrWhiteSpace(this._hiadr))
            {
                return this._hiadr;
            }

            if (string.IsNullOrWhiteSpace(strAdr))
            {
                return string.Empty;
            }

            int adr = 0;
            int hiadr = 0;
            string stadr = this.SetFormatAddr(strAdr, ref adr, ref hiadr);
            if (!string.IsNullOrWhiteSpace(stadr))
            {
                return stadr;
            }

            // For a letter delimiter this is the delimiter's index in Delimiters.
            return hiadr.ToString();
        }

        /// <summary>
        /// Привести адрес к числовому формату
        /// </summary>
        /// <param name="strAdr">Сырой адрес</param>
        /// <param name="adr">Адрес</param>
        /// <param name="hiadr">Hiadres</param>
        /// <returns>Очищенный адрес</returns>
        private string SetFormatAddr(string strAdr, ref int adr, ref int hiadr)
        {
            if(strAdr.Contains(LinkedParamsTitleDelimeter))
                strAdr = strAdr.Substring(0, strAdr.IndexOf(LinkedParamsTitleDelimeter));
            // Dot form "high.low": the first part becomes the high byte. Example: "1.2" gives 1 <<
            // 8 | 2 = 258. A parse error here returns an empty string instead of throwing.
            if (strAdr.Contains('.') || strAdr.Contains(',') || strAdr.Contains('-'))
            {
                string[] items = strAdr.Split('.');
                if (items.Count() > 1)
                {
                    try
                    {
                        int h = Convert.ToInt32(this.PerevinHEx(items[0], ref adr, ref hiadr)) << 8;
                        int l = Convert.ToInt32(this.PerevinHEx(items[1], ref adr, ref hiadr));
                        int t = h | l;
                        return t.ToString();
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                }

                // Comma form: each item is normalized into _stradr, and the method itself returns
                // an empty string.
                items = strAdr.Split(',');
                if (items.Count() > 1)
                {
                    this._stradr.Clear();
                    foreach (var item in items)
                    {
                        this._stradr.Add(this.Onestr(item, ref adr, ref hiadr));
                    }

                    return string.Empty;
                }
                else
                {
                    // Range form "a-b": only the text before the first '-' is kept.
                    items  = strAdr.Split('-');
                    if (items.Count() > 1)
                        return items[0];
                }
            }

            // Reached only when the text contains none of '.', ',' or '-', because each of them
            // always splits into at least two items above.
            return this.Onestr(strAdr, ref adr, ref hiadr);
        }

        /// <summary>
        /// Перевести адрес в числовой тип.
        /// </summary>
        /// <param name="strAdr">Строковое значение адреса</param>
        /// <param name="adr">Адрес</param>
        /// <param name="hiadr">Hi число</param>
        /// <returns>Очищенный адрес</returns>
        private string Onestr(string strAdr, ref int adr, ref int hiadr)
        {
            // Bracket form "low[high]": the bracketed number counts in hundreds. Example: "5[3]"
            // gives 3 * 100 + 5 = 305.
            int pos = strAdr.IndexOf("[", StringComparison.Ordinal);
            if (pos >= 0)
            {
                int pos2 = strAdr.IndexOf("]", StringComparison.Ordinal);
                string st2 = strAdr.Substring(pos + 1, pos2 - pos - 1);
                int adr2 = 0;
                string st1 = this.PerevinHEx(strAdr.Substring(0, pos), ref adr, ref hiadr);
                // An empty part on either side counts as an error, and the raw text is then
                // returned unchanged.
                bool errorConv = (st2 == string.Empty || st1 == string.Empty);
                if (!errorConv)
                {
                    int al = (st1 == string.Empty) ? 0 : Convert.ToInt32(st1);
                    adr2 = Convert.ToInt32(st2) * 100 + al;
                }

                // Only the error case falls back to the raw text; a correctly computed 0 is still
                // returned as "0".
                if (!(adr2 == 0 & errorConv))
                {
                    return adr2.ToString();
                }

                return strAdr;
            }

            return this.PerevinHEx(strAdr, ref adr, ref hiadr);
        }

        /// <summary>
        /// Перевести адрес из HEx
        /// </summary>
        /// <param name="strAdr">Сырой адрес</param>
        /// <param name="adr">Адрес</param>
        /// <param name="hiadr">Hi Число</param>
        /// <returns>Очищенный адрес</returns>
        private string PerevinHEx(string strAdr, ref int adr, ref int hiadr)
        {
            // Every call clears _adr and _hiadr, so only the latest letter-delimited parse is
            // visible to SetHiAddr and GetHiadrAdr.
            this._adr = string.Empty;
            this._hiadr = string.Empty;
            int? adress = null;
            // Hex forms return the value as a decimal string and leave the ref counters untouched.
            // They cover a Cyrillic 0х prefix, a Latin 0x prefix (which Convert.ToInt32 with base
            // 16 accepts) and a trailing 'h'.
            if (strAdr.StartsWith("0х"))
            {
                adress = int.Parse(strAdr.Substring(2), System.Globalization.NumberStyles.HexNumber);
            }
            else if (strAdr.StartsWith("0x"))
            {
                adress = Convert.ToInt32(strAdr, 16);
            }
            else if (strAdr.EndsWith("h"))
            {
                // Example: "12h" gives 0x12 = 18, returned as "18".
                adress = Convert.ToInt32("0x" + strAdr.TrimEnd('h'), 16);
            }
            else
            {
                char? delimit = null;
                hiadr = 0;
                // The delimiter is the first letter in Delimiters order that occurs anywhere in
                // the text, not the first letter in the text; hiadr counts the letters tried
                // before it.
                foreach (var dlt in Delimiters)
                {
                    if (strAdr.Contains(dlt))
                    {
                        delimit = dlt;
                        break;
                    }

                    hiadr++;
                }

                // Without any delimiter letter the text is returned unchanged.
                if (!delimit.HasValue)
                {
                    return strAdr;
                }

                // Example: "3E5" splits into 3 and 5, giving adr 3 << 8 + 5 = 773 and hiadr 2.
                // Parts after the second are ignored.
                string[] items = strAdr.Split(delimit.Value);
                adr = Convert.ToInt32(items[0]) << 8;
                int low = Convert.ToInt32(items[1]);
                adr += low;
                this._adr = adr.ToString();
                this._hiadr = hiadr.ToString();
            }

            // Null marks the letter-delimited case; SetFormatAddr passes it up, and SetAddr and
            // SetHiAddr then fall back to the ref counters.
            if (adress != null)
                return adress.ToString();
            else
                return null;
        }
    }
}
