/*
 * Holds, as shared static state, a table that maps each ModemType value to a list of "key=value"
 * modem setup lines. The static constructor fills this table once, on first use of the class. It
 * creates one list per enum value and passes each list to createListModem. Callers read
 * SelectModem, and they can rewrite the UserSet entry in place through ToListForUserSet from a
 * dictionary of entries. SetList is a separate helper that splits text into lines on '\n'.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Melnoro.IKPBasis;

namespace Melnoro.CfgFiles
{
    public class ModemCommandFile
    {
        /// <summary>
        /// The private setter lets only this class assign the table, but the lists inside it stay
        /// mutable, and ToListForUserSet changes one of them in place.
        /// </summary>
        public static Dictionary<ModemType, List<string>> SelectModem { get; private set; }

        static ModemCommandFile()
        {
            SelectModem = new Dictionary<ModemType, List<string>>();

            // Enum.GetValues yields every declared value, so each one gets a key, even the types
            // whose list stays empty.
            foreach (ModemType key in Enum.GetValues(typeof(ModemType)))
            {
                SelectModem[key] = new List<string>();
                createListModem(key, SelectModem[key]);
            }
        }

        /// <summary>
        /// Appends to the caller's list rather than returning a new one, and adds the numbered
        /// entries in order L0, L1 and so on.
        /// </summary>
        private static void createListModem(ModemType modemType, List<string> list)
        {
            switch (modemType)
            {
                // No modem, the modems of their own .mdm files, RG500, ELFU and Gsm deliberately get no initialisation lines.
                case ModemType.NoModem:
                case ModemType.RadioLine:
                case ModemType.DedicatedLine:
                case ModemType.DialupLine:
                case ModemType.ZyXEL_U_336E:
                case ModemType.GSP_Qualcomm1620:
                case ModemType.GPRS_FargoMaestro100:
                case ModemType.GPRS_Wavecom:
                case ModemType.TransparentMode:
                case ModemType.RG500:
                    break;

                case ModemType.ELFU:
                    break;

                case ModemType.Gsm:
                    break;

                case ModemType.TrimtabTT_56000:
                    {
                        list.Add("L0=ATZ");
                        list.Add("L1=ATV0E0X0");
                        list.Add("L2=ATL1M1");
                        list.Add("L3=AT&C1&D2&S0");
                        list.Add("L4=ATS0=1");
                        list.Add("L5=ATH0S9=8S10=10S25=1");
                        break;
                    }
                case ModemType.TrimtabTT_56000_v34:
                    {
                        list.Add("L0=ATZ");
                        list.Add("L1=ATV0E0X0");
                        list.Add("L2=ATL1M1");
                        list.Add("L3=AT&C1&D2&S0");
                        list.Add("L4=ATS0=0S7=30");
                        list.Add("L5=ATH0S9=8S10=10S25=1");
                        break;
                    }
                case ModemType.USR_5610:
                    {
                        list.Add("L0=ATZ");
                        list.Add("L1=ATV0E0X0");
                        list.Add("L2=ATL1M1");
                        list.Add("L3=AT&B1&C1&D3&H3&R1&S0");
                        list.Add("L4=ATS0=1");
                        list.Add("L5=ATS9=8S10=10S25=1");
                        break;
                    }
                case ModemType.Simple:
                    {
                        list.Add("L0=ATZ");
                        list.Add("L1=ATV0E0X0L1M1S0=1");
                        break;
                    }
                case ModemType.USR_904:
                    {
                        list.Add("L0=atz");
                        list.Add("L1=atv0");
                        list.Add("L2=at+wind=4");
                        list.Add("L3=at&c1");
                        list.Add("L4=at+crc=0");
                        list.Add("L5=at+clip=0");
                        list.Add("L6=ats0=1");
                        // Besides the numbered Ln commands, this type adds two entries under other
                        // keys, in the same key=value form.
                        list.Add("TOWaitCarrier=15000");
                        list.Add("Allow2BytedAnswer=1");
                        break;
                    }
                case ModemType.TrimtabTT_56000_v92:
                    {
                        list.Add("L0=ATZ");
                        list.Add("L1=ATV0E0X0");
                        list.Add("L2=ATL1M1");
                        list.Add("L3=AT&C1&D2&S0");
                        list.Add("L4=ATS0=0S7=30");
                        list.Add("L5=ATH0S9=8S10=10S25=1");
                        break;
                    }
                case ModemType.UserSet:
                    {
                        list.Add("L0=ATZ");
                        list.Add("L1=ATV0E0X0");
                        list.Add("L2=ATL1M1");
                        list.Add("L3=AT&C1&D2&S0");
                        list.Add("L4=ATS0=0S7=30");
                        list.Add("L5=ATH0S9=8S10=10S25=1");
                        break;
                    }
                // Reached by any enum value with no case above; because the call runs inside the
                // static constructor, the first use of the class then fails with a
                // TypeInitializationException.
                default:
                    throw new ArgumentOutOfRangeException(modemType.ToString());
            }
        }

        /// <summary>
        /// Splits only on '\n', so "a\r\nb" gives "a\r" and "b". Two newlines in a row yield an
        /// empty entry, so "a\n\nb" gives "a", "" and "b". Empty input returns an empty list.
        /// </summary>
        public static List<string> SetList(string str)
        {
            List<string> list = new List<string>();
            string text = string.Empty;
            foreach (char c in str)
            {
                if (c != '\n')
                {
                    text += c.ToString();
                }
                else
                {
                    list.Add(text);
                    text = string.Empty;
                }
            }
            // Keeps the last segment when the text does not end in '\n'; a trailing newline adds
            // no empty entry.
            if (text != string.Empty)
            {
                list.Add(text);
            }
            return list;
        }
        /// <summary>
        /// Throws KeyNotFoundException if the UserSet key is missing; SelectModem always has that
        /// key. Clearing and refilling the same list object means any holder of the reference sees
        /// the new lines.
        /// </summary>
        public static void ToListForUserSet(Dictionary<ModemType, List<string>> selectModem, Dictionary<string, string> dic)
        {
            var list = selectModem[ModemType.UserSet];
            list.Clear();
            setListFromSectionList(list, dic);
        }

        private static void setListFromSectionList(List<string> list, Dictionary<string, string> dic)
        {
            // Each pair becomes one line, for example key "L0" with value "ATZ" gives "L0=ATZ", in
            // the dictionary's enumeration order.
            list.AddRange(dic.Select(d => d.Key + "=" + d.Value));
        }
    }
}
