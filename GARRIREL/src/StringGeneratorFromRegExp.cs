/*
 * Builds sample strings from a regular expression and uses them to test whether a given text can
 * be the start of a match. MakeSections rewrites the pattern in passes. Bracket classes become one
 * sample character, anchors and escapes are replaced, and quantifiers are dropped or expanded to
 * their minimum count. The result is then split into sections, each holding the alternatives of
 * one group or a literal run. GenerateStrings joins one value from every section in every
 * combination into _TmpStr. IsAnyMatch overlays the tested text on each candidate and runs
 * Regex.IsMatch with the original pattern. Every IsAnyMatch call rebuilds sect and _TmpStr from
 * scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GARRIREL
{
    public class StringGeneratorFromRegExp
    {
        /// <summary>
        /// One position of the generated string; good_vals lists the alternatives that may appear
        /// there.
        /// </summary>
        class Section
        {
            public List<string> good_vals;
            public Section()
            {
                good_vals = new List<string>();
            }
        }
        /// <summary>
        /// Pairs a letter that can follow a backslash with the text that replaces the two-character
        /// escape.
        /// </summary>
        class EscSymbols
        {
            public string esc;
            public string sym;

            public EscSymbols()
            {
            }
            /// <summary>
            /// Copies both fields so the table builder can reuse a single scratch instance.
            /// </summary>
            public EscSymbols(EscSymbols e)
            {
                this.esc = e.esc;
                this.sym = e.sym;
            }
        }

        /// <summary>
        /// Lookup table for the escape pass of MakeSections. The esc and sym arrays are paired by
        /// index, so both must keep the same length and order.
        /// </summary>
        class _EscSymbols
        {
            public List<EscSymbols> esc_sym;

            public _EscSymbols()
            {
                esc_sym = new List<EscSymbols>();

                EscSymbols e = new EscSymbols();
                string[] esc = { "a","b","t","r","v","f","n","e","x","c","u","d","s","W" };
                string[] sym = { "\a", "\b", "\t", "\r", "\v", "\f", "\n", "\x1B", "", "", "", "0", " ", " " };
                // e is scratch; the copy constructor gives each list entry its own object, so
                // later assignments to e don't change entries already added.
                for (int i = 0; i < esc.Count(); i++)
                {
                    e.esc = esc[i];e.sym = sym[i];
                    esc_sym.Add(new EscSymbols(e));
                }
            }
        }
 
        /// <summary>
        /// Candidates from the last GenerateStrings run, in enumeration order.
        /// </summary>
        private List<string> _TmpStr;
        /// <summary>
        /// Pattern of the current IsAnyMatch call, read by GenerateStrings and by the final
        /// Regex.IsMatch.
        /// </summary>
        private string _RegExp;

        /// <summary>
        /// Sections in pattern order, filled by MakeSections and consumed by GenerateStrings.
        /// </summary>
        private List<Section> sect;

        /// <summary>
        /// Reduces a bracketed class such as "[abc]" to one sample value. A range "[a-f]" keeps the
        /// text before the dash, "a". A class beginning with "^" and a digit takes the next byte
        /// value not listed, e.g. "[^12]" gives "3"; another "^" class takes the first character
        /// from "0" on that is not listed; otherwise the first character is used.
        /// </summary>
        void GetValFromRegExp(ref string str)
        {
            str = str.Remove(0, 1);
            str = str.Remove(str.Length - 1, 1);

            int pos = str.IndexOf("-", StringComparison.Ordinal);
            // A dash at index 0 is not treated as a range, so "[-a]" falls to the character branch
            // and gives "-".
            if (pos > -1 && pos > 0)
            {
                str = str.Remove(pos);
            }
            else
            {
                List<string> sym_curr = new List<string>();

                for (int j = 0; j < str.Count(); j++)
                {
                    sym_curr.Add(str[j].ToString());
                }

                if (sym_curr[0] == "^")
                {
                    // List.Remove drops only the first "^", so any later "^" remains among the
                    // excluded characters.
                    sym_curr.Remove("^");
                    byte hValue;
                    
                    
                    // Only the first listed character seeds the search, and values count up until
                    // one isn't listed. For "[^0123456789]" the seed is 0, every value from 1 to 9
                    // is listed, and the result is "10". At 255 the value steps down instead,
                    // keeping it within byte range.
                    if (byte.TryParse(sym_curr[0], out hValue))
                    {
                        bool selectNewValue = true;

                        while (selectNewValue)
                            {
                                if (hValue < 255)
                                    hValue++;
                                else hValue--;

                                selectNewValue = false;

                                for (int j = 0; j < sym_curr.Count; j++)
                                {
                                    if (hValue.ToString().Equals(sym_curr[j]))
                                        selectNewValue = true;
                                
                               }
                            }

                        str = hValue.ToString();
                    }
                    else
                    {
                        // Reached when the first excluded character isn't a digit. Characters are
                        // tried in code order from '0', so "[^a0]" skips '0' and gives "1".
                        char cValue = '0';
                        while (sym_curr.Contains(cValue.ToString()))
                            cValue++;
                        str = cValue.ToString();
                    }
                }
                else
                {
                    str = sym_curr[0];
                }
            }
            
        }


        /// <summary>
        /// Rewrites modreg in place in four passes whose order matters. Bracket classes go first so
        /// their contents aren't read as escapes, quantifiers or groups. Anchors and escapes come
        /// next, then quantifiers. Last, the remaining text of literals, parentheses and "|" is
        /// split into sect.
        /// </summary>
        void MakeSections(ref string modreg)
        {
            bool exitLoop = false;

            //из RegExp выбирает значения в квадратных скобках
            do
            {
                int pos = modreg.IndexOf('[');
                if (pos > -1)
                {
                    // Searches for "]" from the "[" on, so the first class is replaced each pass
                    // until none remains; a "[" with no "]" after it is kept as text.
                    int len = modreg.IndexOf(']', pos);
                    if (len > -1)
                    {
                        len = 1 + len - pos;
                        string _curr = modreg.Substring(pos, len);
                        GetValFromRegExp(ref _curr);

                        modreg = modreg.Remove(pos, len);
                        modreg = modreg.Insert(pos, _curr);
                    }
                    else
                        exitLoop = true;
                }
                else
                {
                    exitLoop = true;
                }
            } while (!exitLoop);

            //не захватывающие  скобки
            modreg = modreg.Replace("(?:", "(");

            // A leading "^" and a trailing "$" are dropped so they don't appear as literal text in
            // the candidates.
            if (modreg[0] == '^')
                modreg = modreg.Remove(0, 1);
            if (modreg[modreg.Length - 1] == '$')
                modreg = modreg.Remove(modreg.Length - 1, 1);

                _EscSymbols escsym = new _EscSymbols();

                int p = -1;
                // from moves past each replacement, so inserted text isn't scanned again as the
                // start of another escape.
                int from = 0;

                do 
                {
                    p = modreg.IndexOf("\\", from, StringComparison.Ordinal);
                    if (p > - 1)
                    {
                        bool exit_3 = false;

                        for (int j = 0; j < escsym.esc_sym.Count; j++)
                        {
                           // An escape found in the table is replaced by its sym, e.g. "\d"
                           // becomes "0" and "\s" a space.
                           if (modreg[p+1].ToString() == escsym.esc_sym[j].esc)
                           {
                              exit_3 = true;
                              modreg = modreg.Remove(p, 1 + escsym.esc_sym[j].esc.Length);
                              modreg = modreg.Insert(p, escsym.esc_sym[j].sym);
                              from = p + escsym.esc_sym[j].sym.Length;
                              break;
                           }
                        }

                        // Any other escape, such as "\.", only loses its backslash. Because from
                        // skips the kept character, an escaped backslash keeps its second
                        // backslash.
                        if (!exit_3)
                        {
                            modreg = modreg.Remove(p, 1);
                            from = p + 1;
                        }                 
                    }


                }while (p > -1);



              //удаляет + * ?  {} после символов

                string[] symbol = { "*", "+", "?", "}", ",}", "}?", "*?", "+?", "??" };

                // Each token of symbol is searched in turn. After one is handled, p stays
                // non-negative and the same token is searched again from q; i advances only once
                // that token is no longer found.
                p = -1;
                do
                {
                    int i = 0;
                    int q = 0;
                    while (i < symbol.Count())
                    {
                        p = modreg.IndexOf(symbol[i], q, StringComparison.Ordinal);
                        if (p > -1)
                        {
                            // Brace forms repeat the preceding atom. Plain tokens are simply
                            // deleted, so "a*", "a+" and "a?" all leave a single "a".
                            if (symbol[i] == "}" || symbol[i] == "}?" || symbol[i] == ",}")
                            {
                              // A "}" with no "{" before it is left in place, and q moves past it
                              // so it isn't found again.
                              if (modreg.LastIndexOf('{', p) < 0)
                                  q = p + 1;
                              for (int j = p; j > -1; j--)
                              {
                                if (modreg[j].ToString() == "{")
                                {
                                    // Strips the braces and the closing token, leaving the count
                                    // text, e.g. "{3}" gives "3".
                                    string have_to_remove = modreg.Substring(j, 1 + p - j);
                                    have_to_remove = have_to_remove.Replace("{", "");
                                    have_to_remove = have_to_remove.Replace(symbol[i], "");
                                    int x = have_to_remove.IndexOf(",", StringComparison.Ordinal);
                                    // For "{m,n}" and "{m,}" this keeps the minimum m.
                                    if(x > -1)
                                        have_to_remove = have_to_remove.Substring(0, x);

                                    int Skob2 = 0;
                                    int c = 0;
                                    string have_to_insert = "";
                                    int k;

                                    // Walks left from the "{" to find the atom. c counts unclosed
                                    // ")" so that a whole group "(...)" is taken, parentheses
                                    // included; otherwise only the single character before "{" is
                                    // taken. Either way the atom and its quantifier are cut out
                                    // and k marks the cut. For "ab{3}c", k is 1 and modreg becomes
                                    // "ac".
                                    for (k = j - 1; k > -1; k--)
                                    {
                                        if (modreg[k].ToString() == ")")
                                        {
                                            c++;
                                            if (c == 1)
                                                Skob2 = j;
                                        }
                                        
                                        if(modreg[k].ToString() == "(")
                                        {
                                            c--;
                                            if (c == 0)
                                            {
                                                have_to_insert = modreg.Substring(k, Skob2 - k);
                                                modreg = modreg.Remove(k, 1 + p - k);
                                            break;
                                            }

                                        }
                                        if (c == 0)
                                        {

                                          have_to_insert = modreg.Substring(j - 1, 1);
                                          modreg = modreg.Remove(k,1 + p - k);
                                            break;
                                        }

                                    }

                                    // A brace with no atom before it is kept as text and
                                    // skipped.
                                    if (k < 0)
                                    {
                                        q = p + 1;
                                        break;
                                    }

                                    int _iteration = 0;
                                    string add = "";

                                    // A count that doesn't parse, or zero, leaves add empty, so
                                    // "b{0}" removes the atom entirely.
                                    if (int.TryParse(have_to_remove, out _iteration))
                                    {
                                        while (_iteration > 0)
                                        {
                                            add += have_to_insert;
                                            _iteration--;
                                        }
                                    }

                                    // The condition fails only when the atom began at index 0;
                                    // then k is 0 and the repeats are prepended. Continuing
                                    // "ab{3}c", "bbb" goes in at 1, giving "abbbc", and q becomes
                                    // 4.
                                    if (j > have_to_insert.Length)
                                    {
                                        if (k < modreg.Length)
                                        {
                                            modreg = modreg.Insert(k, add); 
                                        }
                                        else
                                            modreg = modreg + add;
                                    }
                                    else
                                        modreg = add + modreg;

                                    // The search goes on after the repeated text.
                                    q = k + add.Length;
                                    break;
                                }
                              }
                            }
                            else
                             modreg = modreg.Remove(p, symbol[i].Length);
                        }
                        if (p > -1) continue;
                       q = 0;
                       i++;
                     }
                }while (p > -1);

            // Repeatedly takes the first ")" and the nearest "(" before it. The text between them
            // becomes a Section with one value per "|" alternative, and the group is then removed.
            // For "ab(c|d)e" the sections are ["ab"], ["c","d"] and ["e"].
            bool _ismodreg = false;
            int at = 0;
            int pos1, pos2;
            do
            {
                pos1 = 0;
                pos2 = 0;
                for (int i = 0; i < modreg.Length; i++)
                {
                    if (modreg[i] == ')')
                    {
                        pos2 = i;
                        for (int j = i; j > -1; j--)
                        {
                            if (modreg[j] == '(')
                            {
                                pos1 = j;
                                break;
                            }
                        }
                        break;
                    }
                }

                // Both positions are zero when no ")" was found, which also ends the loop.
                if (pos1 != 0 || pos2 != 0)
                {
                    string current = modreg.Substring(pos1, 1 + pos2 - pos1);
                    current = current.Remove(0, 1);
                    current = current.Remove(current.Length - 1, 1);

                    if (current != "")
                    {
                        string[] currsym = current.Split(new char[] { '|' });

                        Section vsect = new Section();

                        for (int i = 0; i < currsym.Count(); i++)
                            vsect.good_vals.Add(currsym[i]);

                        // When the previous pass removed an inner group, the new section goes
                        // before that group's section so its position follows the pattern.
                        if (!_ismodreg)
                        {
                            sect.Add(vsect);
                            at = sect.Count - 1;
                        }
                        else
                            sect.Insert(at, vsect);
                    }


                    // A literal run before an outermost group becomes its own section, inserted at
                    // at so that it comes before that group.
                    if (pos1 > 0)
                    {
                        if (modreg[pos1 - 1].ToString() != "(")
                        {
                            bool is_Skob1 = false;

                            for (int i = pos1 - 1; i > -1; i--)
                            {
                                if (modreg[i].ToString() == "(")
                                {
                                    is_Skob1 = true;
                                    break;
                                }
                            }

                            if (!is_Skob1)
                            {
                                string notskob = modreg.Substring(0, pos1);
                                modreg = modreg.Remove(0, 1 + pos2);

                                Section notsect = new Section();
                                notsect.good_vals.Add(notskob);
                                sect.Insert(at, notsect);
                                _ismodreg = false;
                            }
                            else
                            {
                                // For a nested group the inner group is replaced by ")(", and
                                // _ismodreg puts the outer group's section before the inner one.
                                // "x(a(b|c))" goes to "x(a)()" and yields ["x"], ["a"], ["b","c"].
                                _ismodreg = true;
                                modreg = modreg.Remove(pos1, 1 + pos2 - pos1).Insert(pos1, ")(");
                            }
                        }
                        else
                        {
                            // A group opened directly after another "(" is removed without adding
                            // a literal section.
                            _ismodreg = false;
                            modreg = modreg.Remove(pos1, 1 + pos2 - pos1);
                        }
                    }
                    else
                    {
                        _ismodreg = false;
                        modreg = modreg.Remove(pos1, 1 + pos2 - pos1);
                    }
                }
                else
                {
                    // Text left after the last group becomes the final section.
                    if (modreg != "")
                    {
                        Section notsect = new Section();
                        notsect.good_vals.Add(modreg);
                        sect.Add(notsect);
                    }
                }


            } while (pos1 != 0 || pos2 != 0);
    }

        /// <summary>
        /// Enumerates every choice of one value per section like an odometer. Counters start at
        /// each section's last index. The last section counts down, and when it wraps below zero it
        /// borrows from earlier sections. count is the product of the section sizes. For ["ab"],
        /// ["c","d"], ["e"] it yields "abde" and then "abce". With no sections, count stays 1 and
        /// one empty string is produced.
        /// </summary>
        private void GenerateStrings()
        {
            sect = new List<Section>();
            _TmpStr = new List<string>();

            string _modreg = _RegExp;

            MakeSections(ref _modreg);
            int count = 1;
            string[] substr = new string[sect.Count];
            int[] counters = new int[sect.Count];

            for (int i = 0; i < sect.Count; i++)
            {
                if (sect[i].good_vals.Count > 0)
                {
                    count *= sect[i].good_vals.Count;
                    counters[i] = sect[i].good_vals.Count - 1;
                }
            }

            for (int i = 0; i < count; i++)
            {
                string tempstr = "";
                for (int j = 0; j < sect.Count; j++)
                {
                    substr[j] = sect[j].good_vals[counters[j]];

                    if (j == sect.Count - 1)
                    {
                        if ((--counters[j]) == -1)
                        {
                            counters[j] = sect[j].good_vals.Count - 1;

                            int h = j - 1;
                            while (h > -1)
                            {
                                if ((--counters[h]) != -1)
                                    break;
                                counters[h] = sect[h].good_vals.Count - 1;
                                h--;
                            }
                        }
                    }
                }
                
                for (int k = 0; k < sect.Count; k++)
                {
                    tempstr += substr[k];
                }

                _TmpStr.Add(tempstr);
            }
        }


        /// <summary>
        /// Returns true when str can begin some match. Each candidate has its first str.Length
        /// characters replaced by str, or is replaced by str outright when it isn't longer, and the
        /// result is tested against the full pattern. With "ab(c|d)e", the text "abd" turns
        /// candidate "abde" into "abd"+"e", which matches. An empty pattern returns true without
        /// generating anything.
        /// </summary>
        public bool IsAnyMatch(string str, string RegExp)
        {
            bool ret = false;
  
            _RegExp = RegExp;

            if (_RegExp.Length > 0)
            {             
                GenerateStrings();         

                if (_TmpStr != null)
                {
                    for (int i = 0; i < _TmpStr.Count(); i++)
                    {
                        string tstr = _TmpStr[i];

                        if (tstr.Length > str.Length)
                        {
                            tstr = tstr.Remove(0, str.Length);
                        }
                        else
                        {
                            tstr = tstr.Remove(0, tstr.Length);
                        }

                         tstr = str + tstr;

                        if (Regex.IsMatch(tstr, _RegExp))
                        {
                            ret = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                ret = true; 
            }

            return ret;
        }




    }
}
