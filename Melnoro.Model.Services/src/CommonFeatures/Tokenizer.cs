/*
 * Splits a string into tokens at any character of a delimiter set. Each token is stored as a start
 * position and a length in the input character array rather than as a substring. The constructor
 * runs Rebuild once; after that the indexer and the To* converters read tokens by index and fall
 * back to an empty string or a default. Trailing '\n' and '\r' are dropped before scanning, and
 * empty tokens are kept only with keep_empty.Yes. With quoted_tokens.Yes, delimiters inside double
 * quotes do not split and a leading quote is stripped.
 */
using Grid;

using System.Collections.Generic;
using System.Linq;
namespace Melnoro.Model.Services.CommonFeatures
{
    /// <summary>
    /// Разбиения строки по разделителю
    /// </summary>
    public class Tokenizer
    {
        public Tokenizer(string str, string tokens, keep_empty _KeepEmptyTokens = keep_empty.begin, quoted_tokens _QuotedTokens = quoted_tokens.begin)
        {
            mInputStr = str;
            pInputStr = str.ToArray();
            Rebuild(tokens, _KeepEmptyTokens, _QuotedTokens);
        }

        /// <summary>
        /// Reuses the lists when they exist and creates them otherwise, so each rebuild starts from
        /// empty lists.
        /// </summary>
        private void Clear()
        {
            if (Positions != null) Positions.Clear();
            if (Sizes != null) Sizes.Clear();
            if (FoundDelimeters != null) FoundDelimeters.Clear();
            if (Positions == null) Positions = new List<uint>();
            if (Sizes == null) Sizes = new List<uint>();
            if (FoundDelimeters == null)
                FoundDelimeters = new List<char>();
        }

        private bool IsTrimmedChar(char c)
        {
            return c == TrimmedCharN1 || c == TrimmedCharN2;
        }
        
        /// <summary>
        /// iPos is the index just past the token, so its start is iPos - TokenSize. With quoting
        /// on, a token that opens with a quote starts one later and loses two characters, taken as
        /// the opening and closing quotes. Example: "\"a,b\"" ends at 5 with size 5, giving start
        /// 1, size 3, "a,b".
        /// </summary>
        private void AddToken(uint iPos, uint TokenSize)
        {
            uint newPos = (iPos - TokenSize);
            if (QuotedTokens == quoted_tokens.Yes)
            {
                if (TokenSize > 0 && pInputStr[newPos] == QuoteChar)
                {
                    newPos++;
                    if (TokenSize > 0) TokenSize--; //съели кавычку
                    if (TokenSize > 0) TokenSize--; // съели самый последний символ т.к. там кавычка только открывается
                }
            }
            Positions.Add(newPos);
            Sizes.Add(TokenSize);
        }

        private const char TrimmedCharN1 = '\n';
        private const char TrimmedCharN2 = '\r';
        private const char QuoteChar = '\"';

        public List<char> FoundDelimeters { get; set; }
        private string Tokens { get; set; }
        private keep_empty KeepEmptyTokens { get; set; }
        private quoted_tokens QuotedTokens { get; set; }
        private List<uint> Positions { get; set; }
        private List<uint> Sizes { get; set; }
        private string mInputStr { get; set; }
        private char[] pInputStr { get; set; }




        private void Rebuild(string _Tokens, keep_empty _KeepEmptyTokens, quoted_tokens _QuotedTokens)
        {
            Tokens = _Tokens;
            KeepEmptyTokens = _KeepEmptyTokens;
            QuotedTokens = _QuotedTokens;

            Rebuild();
        }

        private void Rebuild()
        {
            Clear();

            bool lastTokenIsEmpty = false;
            uint TokenSize = 0;
            uint i = 0;
            bool insideQuotes = false;

            // Trailing newlines and carriage returns are cut from the scan range only; the array
            // keeps them. Example: "a;b\r\n" scans just "a;b".
            uint end = (uint)pInputStr.Length;
            while (end > 0)
            {
                if (!IsTrimmedChar(pInputStr[end - 1]))
                    break;
                --end;
            }

            while (i != end)
            {
                if (QuotedTokens == quoted_tokens.Yes)
                {
                    if (pInputStr[i] == QuoteChar)
                    {
                        // Each quote toggles the state, so an unmatched quote leaves the rest of
                        // the input as one unsplit token.
                        insideQuotes = !insideQuotes;
                    }
                }

                if (!insideQuotes && Tokens.Contains(pInputStr[i]))
                {
                    // Consecutive delimiters give an empty token only with keep_empty.Yes;
                    // otherwise the delimiter is skipped and not added to FoundDelimeters.
                    if ((TokenSize > 0 || KeepEmptyTokens == keep_empty.Yes))
                    {
                        AddToken(i, TokenSize);
                        FoundDelimeters.Add(pInputStr[i]);
                    }
                    TokenSize = 0;
                    // Records that the scan ended on a delimiter, so a trailing empty token can be
                    // added after the loop.
                    lastTokenIsEmpty = true;
                }
                else
                {
                    ++TokenSize;
                    lastTokenIsEmpty = false;
                }

                ++i;
            }

            // Adds the final token, which has no delimiter after it, so FoundDelimeters is one
            // shorter than the token count. Example: "a;b" split on ";" gives "a", "b" and one
            // delimiter.
            if ((TokenSize > 0 || (KeepEmptyTokens == keep_empty.Yes && lastTokenIsEmpty)))
            {
                AddToken(i, TokenSize);
            }
        }









        public uint Size()
        {
            return (uint)Positions.Count;
        }

        public bool Empty()
        {
            return Positions.IsNullOrEmpty(); ;
        }

        /// <summary>
        /// Out-of-range indexes and zero-length tokens both return an empty string instead of
        /// throwing.
        /// </summary>
        public string this[uint Index]
        {
            get
            {
                if (Index < Size() && Sizes.ElementAt((int)Index) > 0)
                {
                    return new string(pInputStr, (int)Positions.ElementAt((int)Index), (int)Sizes.ElementAt((int)Index));
                }
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Whitespace is trimmed before parsing; any parse failure, including an empty or
        /// out-of-range token, returns Default.
        /// </summary>
        public int ToInt(uint Index, int Default)
        {
            int ret;
            if (int.TryParse(this[Index].Trim(), out ret))
            {
                return ret;
            }
            return Default;
        }

        public uint ToUint(uint Index, uint Default = 0)
        {
            uint ret;
            if (uint.TryParse(this[Index].Trim(), out ret))
            {
                return ret;
            }
            return Default;
        }

        /// <summary>
        /// double.TryParse and float.TryParse here use the current culture, so the accepted decimal
        /// separator depends on it.
        /// </summary>
        public double ToDouble(uint Index, double Default = 0)
        {
            double ret;
            if (double.TryParse(this[Index].Trim(), out ret))
            {
                return ret;
            }
            return Default;
        }

        public float ToFloat(uint Index, float Default = 0)
        {
            float ret;
            if (float.TryParse(this[Index].Trim(), out ret))
            {
                return ret;
            }
            return Default;
        }

        /// <summary>
        /// Any non-zero unsigned number is true; text that does not parse as uint, such as "true"
        /// or "-1", gives false.
        /// </summary>
        public bool ToBool(uint Index)
        {
            uint res = ToUint(Index);
            return res != 0;
        }
    }
}
