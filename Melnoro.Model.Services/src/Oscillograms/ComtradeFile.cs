/*
 * Builds COMTRADE output for an oscillogram: the configuration text as bytes in SaveCfg, and data
 * records one sample at a time. SetNumSamples must run first to size ChannelsA and ChannelsD.
 * FillComtradeChannels then overwrites those channels from the names in Traits.NamesA and
 * Traits.NamesD, using Coeffs and Skews where a name gives no value, and drops entries whose name
 * yields no tokens. SaveCfg writes the header, the channel lines and the rate and time lines,
 * adding fields according to rev_year. For the data file, SaveDatBegin returns a SaveDataContext
 * holding bounds, counters and the output buffer, and each save_dat_sample call appends one record
 * to it.
 */
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.Model.Services.CommonFeatures;
using Melnoro.Model.Services.Oscillograms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Melnoro.Model.Services.Oscillograms
{
    public class ComtradeFile
    {
        private const string COMTRADE_ASCII = "ASCII";
        private const string COMTRADE_BINARY = "BINARY";
        /// <summary>
        /// Zero-pads the sample number and timestamp of an ASCII record to ten digits, e.g. 42 →
        /// "0000000042".
        /// </summary>
        private const string TenDigitsDelimeter = "{0:0000000000}"; // 10 цифр
        /// <summary>
        /// Six-digit pad for ASCII analog values; a negative value keeps its sign, so -5 →
        /// "-000005".
        /// </summary>
        private const string SixDigitsDelimeter = "{0:000000}"; // 6 цифр
        /// <summary>
        /// Fixed six decimals for a, b and skew, e.g. 1 → "1.000000".
        /// </summary>
        private const string FractionalStringFormat = "0.000000";
        /// <summary>
        /// Up to six decimals with trailing zeros dropped, used for timemult: 1.0 → "1", 0.25 →
        /// "0.25".
        /// </summary>
        private const string FractionalWithTrimZeroStringFormat = "0.######";
        private const string EndlNix = "\n";
        private const string EndlWin = "\r\n";

        private const char UnitChannelsA = 'A';
        private const char UnitChannelsD = 'D';
        /// <summary>
        /// Written as both station and device name when both are blank.
        /// </summary>
        private const char DefaultEmptyValue = '-'; //используется для пустых полей
        /// <summary>
        /// Commas in station or device names are swapped for ';' because ',' separates the fields
        /// of a cfg line.
        /// </summary>
        private const char ParametersDelimeter = ',';
        private const char ParametersCfgDelimeter = ';';
        private const char PATH_DELIMETER_NIX = '/';
        private const char PATH_DELIMETER_WIN = '\\';
        /// <summary>
        /// Substituted by GetPrimSecValues for a primary or secondary value of 0.
        /// </summary>
        private const uint DefaultPrimaryOrSecondary = 1;

        public ComtradeFile()
        {
            // Lines end with CR LF; EndOfLine is set only here, before Init.
            EndOfLine = EndlWin;
            Init();
        }

        /// <summary>
        /// Restores the defaults: 50 Hz, one rate, 1000 Hz sampling, binary format with Windows
        /// encoding, revision 1999, transformation defaults of 1 and secondary units. An existing
        /// Samples list is cleared rather than replaced.
        /// </summary>
        private void Init()
        {
            line_freq = 50;
            nrates = 1;
            Traits = new ComtradeTraits();
            Traits.IsBinary = is_binary.Yes;
            Traits.Encoding = comtrade_encoding.encWin; //кодировка файла имени, по умолчанию 1251
            // uint.MaxValue marks the duration as not set, so SaveDatBegin derives it from samp.
            SampleDuration = uint.MaxValue;
            DefaultKuPrim = 1;
            DefaultKuSec = 1;
            DefaultKiPrim = 1;
            DefaultKiSec = 1;
            DefaultPS = prim_sec.psSec;

            rev_year = comtrade_rev_year.v1999;
            samp = 1000;

            timemult = 1.0;
            time_code = "0";
            local_code = "0";
            tmq_code = "0";
            leapsec = "0";
            NumberSamples = 0;
            if (Samples == null)
            {
                Samples = new List<Melnoro.Model.Services.Oscillograms.sample>();
            }
            else
            {
                Samples.Clear();
            }
        }

        #region Properties

        public ComtradeTraits Traits { get; set; }
        public comtrade_rev_year rev_year { get; set; }

        /// <summary>
        /// 1st Field (m = 0) Station name, or “substation and bay name”.
        /// Обязательное поле.
        /// </summary>
        public string station_name { get; set; }
        /// <summary>
        /// 2nd Field (m = 1) User device identification, or “Recording device (relay) id”.
        /// Обязательное поле.
        /// </summary>
        public string rec_dev_id { get; set; }

        /// <summary>
        /// Частота сети (Гц).
        /// </summary>
        public uint line_freq { get; set; }

        /// <summary>
        /// Количество различных сэмплированных частот.
        /// </summary>
        public uint nrates { get; set; }

        /// <summary>
        /// Скорость дискретизации, Гц.
        /// </summary>
        public uint samp { get; set; }

        /// <summary>
        /// Скпольки микросекунд идет одна выборка
        /// </summary>
        public uint SampleDuration { get; set; }

        /// <summary>
        /// Дата и время первой выборки в файле данных.
        /// </summary>
        public DateTime start_time { get; set; }

        /// <summary>
        /// Дата и время срабатывания.
        /// </summary>
        public DateTime trigger_time { get; set; }

        public IEnumerable<ChannelA> ChannelsA { get; set; }
        public IEnumerable<ChannelD> ChannelsD { get; set; }

        /// <summary>
        /// Тип файла осциллограммы: "ASCII" или "BINARY".
        /// </summary>
        public string file_type()
        {
            // Any value other than is_binary.Yes, including an unset one, reports ASCII.
            if (Traits.IsBinary != Melnoro.Model.Services.Oscillograms.is_binary.Yes)
            {
                return COMTRADE_ASCII;
            }
            else
            {
                return COMTRADE_BINARY;
            }
        }

        /// <summary>
        /// Коэффициенты трансформации по умолчанию для измерительных цепей 'U', по умолчанию 1.
        /// В новом формате comtrade определить к какоой цепи относится канал можно только по их именам!
        /// </summary>
        public uint DefaultKuPrim { get; set; }
        public uint DefaultKuSec { get; set; }

        /// <summary>
        /// Коэффициенты трансформации по умолчанию для измерительных цепей 'И', по умолчанию 1.
        /// В новом формате comtrade определить к какоой цепи относится канал можно только по их именам!
        /// </summary>
        public uint DefaultKiPrim { get; set; }
        public uint DefaultKiSec { get; set; }

        /// <summary>
        /// Признак 'в первичных единицах ⟨p⟩' или во 'вторичных единицах ⟨s⟩', по умолчанию psSec(s).
        /// </summary>
        public prim_sec DefaultPS { get; set; }

        /// <summary>
        /// Множитель для меток времени, записанных во втором файле.
        /// </summary>
        public double timemult { get; set; }

        public string time_code { get; set; }
        public string local_code { get; set; }
        public string tmq_code { get; set; }
        public string leapsec { get; set; }

        #endregion

        /// <summary>
        /// Must precede FillComtradeChannels, SaveCfg and SaveDatBegin. It replaces ChannelsA and
        /// ChannelsD with NumA and NumD fresh channels, and the fill methods then overwrite those
        /// channels by index. Analog channels start with a=1, b=0, skew 0 and both ratios 0.
        /// SaveCfg treats those ratios as undefined and writes defaults instead. numSamples becomes
        /// the count on the cfg rate line.
        /// </summary>
        public void SetNumSamples(uint numSamples, uint NumA, uint NumD)
        {
            NumberSamples = numSamples;

            var Channels = new List<ChannelA>((int)NumA);
            var Dchannels = new List<ChannelD>((int)NumD);

            for (int i = 0; i < NumA; i++)
            {
                Channels.Add(
                        new ChannelA
                        ( //a
                          //b
                          //skew
                          //min
                          //max
                          //prim
                          //sec
                          //ps
                            1, 0, 0,
                            value_a.value_a_min_ascii, value_a.value_a_max_ascii,
                            0, 0, prim_sec.psUndefined
                        )
                    );
            }
            for (int i = 0; i < NumD; i++)
            {
                Dchannels.Add(
                        new ChannelD());
            }
            ChannelsA = Channels;
            ChannelsD = Dchannels;
        }

        #region helpers

        public bool IsPathDelimeter(char c)
        {
            return (c == PATH_DELIMETER_NIX) || (c == PATH_DELIMETER_WIN);
        }

        /// <summary>
        /// Returns the prefix ahead of the first character func accepts, or the whole string when
        /// none does; for "6000/100" with IsPathDelimeter it gives "6000".
        /// </summary>
        public string Before(string source, Func<char, bool> func)
        {
            int index;
            for (index = 0; index < source.Length; index++) if (func(source.ElementAt(index))) break;
            return source.Substring(0, index);
        }

        /// <summary>
        /// Returns the suffix after the last character func accepts. With no match the loop ends at
        /// -1 and the whole string comes back, so "110" gives "110" here and in Before alike.
        /// </summary>
        public string After(string source, Func<char, bool> func)
        {
            int index;
            for (index = source.Length - 1; index >= 0; index--) if (func(source.ElementAt(index))) break;
            return source.Substring(index + 1);
        }

        /// <summary>
        /// Picks the value limits of the binary or ASCII data format; min_analog_value and
        /// max_analog_value apply it to the current Traits.IsBinary.
        /// </summary>
        public value_a min_value_a(is_binary b)
        {
            return b == is_binary.Yes ? value_a.value_a_min_bin : value_a.value_a_min_ascii;
        }

        public value_a max_value_a(is_binary b)
        {
            return b == is_binary.Yes ? value_a.value_a_max_bin : value_a.value_a_max_ascii;
        }

        public value_a min_analog_value()
        {
            return min_value_a(Traits.IsBinary);
        }

        public value_a max_analog_value()
        {
            return max_value_a(Traits.IsBinary);
        }

        #endregion

        #region file

        /// <summary>
        /// NumberSamples is set only by SetNumSamples and is reported on the cfg rate line and by
        /// NumSamples; Samples is only created or cleared in Init.
        /// </summary>
        private uint NumberSamples { get; set; }
        private List<sample> Samples { get; set; }
        private string EndOfLine { get; set; }

        /// <summary>
        /// Определя коэффициенты трансформации аналоговых каналов
        /// </summary>
        /// <param name="Coeffs"></param>
        /// <param name="Skews"></param>
        public void FillComtradeAnalogChannels(IEnumerable<float> Coeffs, IEnumerable<float> Skews)
        {
            // Each NamesA entry, keyed by channel index, rewrites the channel at that position of
            // ChannelsA, so SetNumSamples must have created at least that many channels. Keys
            // whose name gives no ';' tokens are collected here and removed after the loop,
            // because a Dictionary cannot be changed while it is being enumerated.
            var indexToRemove = new HashSet<uint>();
            foreach (var element in Traits.NamesA)
            {
                uint index = element.Key;
                var tokenizer = new Tokenizer(element.Value.Name, ";", keep_empty.Yes, quoted_tokens.begin);
                if (tokenizer.Empty())
                {
                    indexToRemove.Add(index);
                    continue;
                }
                // A name with exactly twelve commas is read as a full COMTRADE 1999 analog line of
                // thirteen fields. Field 0 (the index) is skipped, fields 1–4 give name, phase,
                // circuit and units, 5–7 give a, b and skew, and 10 and 11 give primary and
                // secondary. Fields 8, 9 and 12 are not read, so min, max and PS keep their
                // defaults.
                if (element.Value.Name.Count(c => c == ',') == 12) // повезло
                {
                    var ps = new Tokenizer(element.Value.Name, ','.ToString(), keep_empty.Yes, quoted_tokens.begin);
                    var channelComtrade = ChannelsA.ElementAt((int)index);
                    if (channelComtrade != null)
                    {
                        channelComtrade.Init(ps[1], ps[2], ps[3], ps[4],
                            (float)ps.ToFloat(5),
                            (float)ps.ToFloat(6),
                            (float)ps.ToFloat(7),
                            value_a.value_a_min_ascii, value_a.value_a_max_ascii,
                            0, 0, prim_sec.psUndefined);
                        // Set after Init, which was given 0 for both; the values pass through
                        // GetConstraint with 1 and 100500 as its bounds.
                        channelComtrade.Prim = OscillogramExtensions.GetConstraint(ps.ToUint(10), 1u, 100500u);
                        channelComtrade.Sec = OscillogramExtensions.GetConstraint(ps.ToUint(11), 1u, 100500u);
                    }
                    // The channel is finished; the ';' form below is not tried for this entry.
                    continue;
                }
                // Otherwise the name is read as 'name;units;a;primary/secondary', and only indexes
                // that also have an element in Coeffs are filled.
                if (!tokenizer.Empty() && Coeffs.Count() > index)
                {
                    var name = tokenizer[0];
                    // Without a units token the unit follows the name: 'I…' or '3I…' gives "А",
                    // 'U…' or '3U…' gives "В", and anything else gives "hz". For example "3U0" →
                    // "В". "3I" needs its own test because it does not start with "I".
                    var unit = tokenizer.Size() > 1 && !string.IsNullOrWhiteSpace(tokenizer[1]) ? tokenizer[1]
                        : name.StartsWith("I") || name.StartsWith("3I") ? "А"
                        : name.StartsWith("U") || name.StartsWith("3U") ? "В"
                        : "hz";
                    // a comes from the third token when present, otherwise from Coeffs at this
                    // index. Skew always comes from Skews at the same index, so Skews needs an
                    // element at every index filled here.
                    var ka = tokenizer.Size() > 2 && !string.IsNullOrWhiteSpace(tokenizer[2]) ? (float)tokenizer.ToFloat(2) : Coeffs.ElementAt((int)index);
                    var channelComtrade = ChannelsA.ElementAt((int)index);
                    // Phase, circuit and b are cleared. Primary and secondary start at 0 and stay
                    // there, which SaveCfg treats as undefined, unless the fourth token parses.
                    channelComtrade.Init(name, "", "", unit,
                        ka,
                        0, Skews.ElementAt((int)index),
                        value_a.value_a_min_ascii, value_a.value_a_max_ascii,
                        0, 0, prim_sec.psUndefined);
                    // The fourth token holds primary and secondary split on '/' or '\\':
                    // "6000/100" → Prim 6000, Sec 100. A single number such as "110" sets both,
                    // because Before and After each return the whole string. A part that does not
                    // parse as uint leaves its field at 0.
                    var primSecText = tokenizer.Size() <= 3 ? string.Empty : tokenizer[3];
                    if (!string.IsNullOrWhiteSpace(primSecText))
                    {
                        uint primValue;
                        if (uint.TryParse(Before(primSecText, IsPathDelimeter), out primValue))
                        {
                            channelComtrade.Prim = OscillogramExtensions.GetConstraint(primValue, 1u, 100500u);
                        }
                        uint secValue;
                        if (uint.TryParse(After(primSecText, IsPathDelimeter), out secValue))
                        {
                            channelComtrade.Sec = OscillogramExtensions.GetConstraint(secValue, 1u, 100500u);
                        }
                    }
                }
            }
            foreach (var item in indexToRemove)
            {
                Traits.NamesA.Remove(item);
            }
        }

        /// <summary>
        /// SaveCfg matches channel names exactly and case-sensitively against these to pick the
        /// voltage or current default ratios; names such as "3U0" or "UA" fall through to 1/1.
        /// </summary>
        static readonly string[] UNames = new[] { "Ua", "Ub", "Uc" };
        static readonly string[] INames = new[] { "Ia", "Ib", "Ic" };

        /// <summary>
        /// Определя параметры дискретных каналов
        /// </summary>
        public void FillComtradeDiscreteChannels()
        {
            // Each NamesD entry sets only the digital channel at its index, taking the name from
            // the first ';' token; phase and circuit are cleared and the normal state is set to
            // false. Indexes beyond ChannelsD are skipped, and entries with no tokens are removed
            // after the loop.
            var indexToRemove = new HashSet<uint>();
            foreach (var element in Traits.NamesD)
            {
                uint index = element.Key;
                var tokenizer = new Tokenizer(element.Value.Name, ";", keep_empty.begin, quoted_tokens.begin);
                if (tokenizer.Empty())
                {
                    indexToRemove.Add(index);
                    continue;
                }
                //заполнение входных каналов
                if (ChannelsD.Count() > index)
                {
                    ChannelsD.ElementAt((int)index).Init(tokenizer[0], string.Empty, string.Empty, false);
                }
            }
            foreach (var item in indexToRemove)
            {
                Traits.NamesD.Remove(item);
            }
        }

        /// <summary>
        /// Определяет каналы (А и D) - имя (для определения коэффициентов трансформации аналоговых канлов), частоту квантования
        /// </summary>
        /// <param name="CoeffsData">Коэффициенты трансформации аналоговых каналов</param>
        /// <param name="SkewsData"></param>
        public void FillComtradeChannels(IEnumerable<float> CoeffsData, IEnumerable<float> SkewsData)
        {
            // Analog before discrete; each call prunes its own name dictionary in Traits.
            FillComtradeAnalogChannels(CoeffsData, SkewsData);
            FillComtradeDiscreteChannels();
        }

        /// <summary>
        /// Формирует содержимое файла конфигурации.
        /// </summary>
        /// <param name="data"></param>
        public void SaveCfg(out byte[] data)
        {
            data = null;
            List<byte> data2 = new List<byte>();
            // Station and device name each fall back to the other when blank, and to "-" when both
            // are blank: station "" with device "R1" gives "R1,R1".
            var st = (string.IsNullOrWhiteSpace(station_name)) ? (string.IsNullOrWhiteSpace(rec_dev_id) ? DefaultEmptyValue.ToString() : rec_dev_id) : station_name;
            var rd = (string.IsNullOrWhiteSpace(rec_dev_id)) ? (string.IsNullOrWhiteSpace(station_name) ? DefaultEmptyValue.ToString() : station_name) : rec_dev_id;
            st = st.Replace(ParametersDelimeter, ParametersCfgDelimeter); //comtrade не позволяет пользоваться запятыми
            rd = rd.Replace(ParametersDelimeter, ParametersCfgDelimeter); //comtrade не позволяет пользоваться запятыми
            string s = string.Empty;
            s += st;
            s += ParametersDelimeter;
            s += rd;
            // The 1991 revision line has no revision-year field; other revisions write the numeric
            // value of the enum.
            if (rev_year != comtrade_rev_year.v1991)
            {
                s += ParametersDelimeter;
                s += ((int)rev_year).ToString();
            }
            s += EndOfLine;

            data2.AddRange(StrEncode(s));
            s = string.Empty;

            // The second line totals the channels, e.g. 3 analog and 2 digital → "5,3A,2D".
            uint numSignals = (uint)(ChannelsA.Count() + ChannelsD.Count());
            s += numSignals.ToString();
            s += ParametersDelimeter;
            s += ChannelsA.Count().ToString();
            s += UnitChannelsA;
            s += ParametersDelimeter;
            s += ChannelsD.Count().ToString();
            s += UnitChannelsD;
            s += EndOfLine;

            data2.AddRange(StrEncode(s));
            s = string.Empty;

            // Every analog channel gets its line, a channel without a name too (an empty ch_id), as
            // the header counts them all and the data file holds a value of each.
            for (uint iA = 1; iA <= ChannelsA.Count(); iA++)
            {
                var channelComtrade = ChannelsA.ElementAt((int)iA - 1);
                s += iA;
                s += ParametersDelimeter;
                s += channelComtrade.Name;
                s += ParametersDelimeter;
                s += channelComtrade.Phase;
                s += ParametersDelimeter;
                s += channelComtrade.Circuit;
                s += ParametersDelimeter;
                s += channelComtrade.Units;
                s += ParametersDelimeter;
                // a, b and skew use six fixed decimals in the invariant culture, so the decimal
                // separator is always '.'.
                s += ToString(channelComtrade.Ka);
                s += ParametersDelimeter;
                s += ToString(channelComtrade.Kb);
                s += ParametersDelimeter;
                s += ToString(channelComtrade.Skew);
                s += ParametersDelimeter;
                // min and max are the channel's stored limits as returned by get_min and get_max
                // for the current data format.
                s += channelComtrade.get_min(Traits.IsBinary).ToString();
                s += ParametersDelimeter;
                s += channelComtrade.get_max(Traits.IsBinary).ToString();


                // Relies on the numeric order of the comtrade_rev_year values; revision 1999 and
                // later add primary, secondary and PS.
                if ((uint)rev_year >= (uint)comtrade_rev_year.v1999)
                {
                    // A channel with a primary or secondary of 0 takes defaults chosen by exact
                    // name: Ua/Ub/Uc get the voltage pair, Ia/Ib/Ic get the current pair, and any
                    // other name gets 1/1.
                    if (channelComtrade.is_undefined_prim_sec())
                    {
                        if (UNames.Contains(channelComtrade.Name))
                        {
                            s += GetPrimSecValues(DefaultKuPrim, DefaultKuSec, channelComtrade.PS);
                        }
                        else if (INames.Contains(channelComtrade.Name))
                        {
                            s += GetPrimSecValues(DefaultKiPrim, DefaultKiSec, channelComtrade.PS);
                        }
                        else
                        {
                            s += GetPrimSecValues(1, 1, channelComtrade.PS);
                        }
                    }
                    else
                    {
                        s += GetPrimSecValues(channelComtrade.Prim, channelComtrade.Sec, channelComtrade.PS);
                    }
                }
                s += EndOfLine;

                data2.AddRange(StrEncode(s));
                s = string.Empty;
            }

            // Digital lines are 'index,name,normal' before 1999 and
            // 'index,name,phase,circuit,normal' from 1999 on, with the normal state written as 1
            // or 0.
            for (uint iD = 1; iD <= ChannelsD.Count(); iD++)
            {
                var channelComtrade = ChannelsD.ElementAt((int)iD - 1);

                s += iD;
                s += ParametersDelimeter;
                s += channelComtrade.Name;
                if ((uint)rev_year >= (uint)comtrade_rev_year.v1999)
                {
                    s += ParametersDelimeter;
                    s += channelComtrade.Phase;
                    s += ParametersDelimeter;
                    s += channelComtrade.Circuit;
                }
                s += ParametersDelimeter;
                s += channelComtrade.NormalState ? "1" : "0";
                s += EndOfLine;

                data2.AddRange(StrEncode(s));
                s = string.Empty;
            }
            //==================Компоненты, относящиеся к аналоговым каналам=================        
            s += line_freq;
            s += EndOfLine;
            data2.AddRange(StrEncode(s));

            s = string.Empty;
            s += nrates;
            s += EndOfLine;
            data2.AddRange(StrEncode(s));

            s = string.Empty;
            // A single rate line is written, holding samp and NumberSamples, e.g. "1000,500";
            // nrates is written as it is set, on the line above.
            s += samp + "," + NumberSamples;

            //Последняя строка блока tt (nrates строка) задает общее количество выборок для всего файла данных, NumberSamples - количество выборок.
            s += EndOfLine;
            data2.AddRange(StrEncode(s));

            s = string.Empty;
            // Start and trigger times use the extended DateFormat layout.
            s += DateFormat.ToString(start_time, DateFormat.Type.Extended);
            s += EndOfLine;
            data2.AddRange(StrEncode(s));

            s = string.Empty;
            s += DateFormat.ToString(trigger_time, DateFormat.Type.Extended);
            s += EndOfLine;
            data2.AddRange(StrEncode(s));

            s = string.Empty;
            s += file_type();
            s += EndOfLine;
            data2.AddRange(StrEncode(s));
            
            s = string.Empty;
            // From 1999 on timemult is written with trailing zeros trimmed (1.0 → "1"); 2013 adds
            // the time code/local code line and the time quality/leap second line.
            if ((uint)rev_year >= (uint)comtrade_rev_year.v1999)
            {
                s += ToString(timemult, true);
                s += EndOfLine;
                data2.AddRange(StrEncode(s));
                s = string.Empty;
            }
            if ((uint)rev_year >= (uint)comtrade_rev_year.v2013)
            {
                s += time_code + "," + local_code;
                s += EndOfLine;
                data2.AddRange(StrEncode(s));
                s = string.Empty;
                s += tmq_code + "," + leapsec;
                s += EndOfLine;
                data2.AddRange(StrEncode(s));
                s = string.Empty;
            }
            // The whole configuration, encoded line by line through StrEncode, is handed out only
            // here.
            data = data2.ToArray();
        }

        /// <summary>
        /// Appends one data record for Sample to the context buffer and then advances the context,
        /// so records are numbered from 1 and their times step by SampleDuration. The context must
        /// come from SaveDatBegin for the current channels, because the analog count and bounds
        /// were captured there.
        /// </summary>
        public void save_dat_sample(SaveDataContext Context, Melnoro.Model.Services.Oscillograms.sample Sample)
        {
            var data2 = Context.GetData();
            if (Traits.IsBinary == is_binary.Yes)
            {
                // Binary record: sample number and time as 4-byte unsigned values in
                // BitConverter's machine byte order, then each analog value as a 16-bit integer
                // after the channel bounds, then SizeD bytes of digital bits. Zero bytes pad the
                // digital part when the sample holds fewer bytes; sample bytes beyond SizeD are
                // not written.
                data2.AddRange(BitConverter.GetBytes(Context.iSample()));
                data2.AddRange(BitConverter.GetBytes(Context.iTime()));
                for (uint i = 0; i != Context.NumA; i++)
                {
                    short data = (short)Context.get_constraint(i, Sample.get_analog(i));
                    data2.AddRange(BitConverter.GetBytes(data));
                }
                var discretSize = Context.SizeD;
                var discretEnumerable = Sample.get_discrete_data();
                for (int i = 0; i < discretSize; i++)
                {
                    byte data = 0x00;
                    if (i < discretEnumerable.Count())
                    {
                        data = discretEnumerable.ElementAt(i);
                    }
                    data2.Add(data);
                }
            }
            else
            {
                // ASCII record: sample 1 at time 0 with one analog value 12 and digital bits 1 and
                // 0 gives "0000000001,0000000000,000012,1,0".
                var s = string.Format(TenDigitsDelimeter, Context.iSample());
                s += ",";
                s += string.Format(TenDigitsDelimeter, Context.iTime());
                for (uint i = 0; i != Context.NumA; i++)
                {
                    s += ",";
                    s += String.Format(SixDigitsDelimeter, Context.get_constraint(i, Sample.get_analog(i)));
                }
                for (uint i = 0; i != Context.NumD; i++)
                {
                    s += ",";
                    s += Sample.get_discrete(i) ? "1" : "0";
                }
                s += EndOfLine;

                data2.AddRange(StrEncode(s));
            }
            Context.next();
        }

        public Melnoro.Model.Services.Oscillograms.SaveDataContext SaveDatBegin()
        {
            // Returns null when samp is 0, which also keeps the division below from running.
            if (samp == 0)
            {
                return null;
            }
            if (SampleDuration == uint.MaxValue)
            {
                // Derives the step once, in whole microseconds: samp 1000 → 1000 µs, samp 3000 →
                // 333. Once it is set, later changes to samp do not recompute it.
                SampleDuration = (uint)1000000 / samp;
            }
            // The context takes the channel count and bounds now; channels changed afterwards are
            // not seen by it.
            return new SaveDataContext(ChannelsA,
                (uint)ChannelsD.Count(),
                Traits.IsBinary,
                SampleDuration);
        }

        public uint NumSamples()
        {
            return NumberSamples;
        }

        #endregion

        #region string functions

        private string GetPrimSecValues(uint prim, uint sec, prim_sec PS)
        {
            // Builds ',primary,secondary,PS', with 0 becoming 1 and psUndefined becoming
            // DefaultPS, so (0, 100, psUndefined) yields ",1,100," followed by the DefaultPS
            // letter. The letter is the enum value cast to char, so each prim_sec member's
            // underlying value is the character written.
            uint lcPrim =  (prim > 0) ? prim : DefaultPrimaryOrSecondary;
            uint lcSec = (sec > 0) ? sec : DefaultPrimaryOrSecondary;
            prim_sec lcPS = (PS == prim_sec.psUndefined) ? DefaultPS : PS;
            return string.Concat(ParametersDelimeter, lcPrim, ParametersDelimeter, lcSec, ParametersDelimeter, (char)lcPS);
        }

        private static readonly System.Globalization.CultureInfo FractionalCultureInfo = System.Globalization.CultureInfo.InvariantCulture;

        private string ToString(float value, bool trimZeros = false)
        {
            // The invariant culture keeps '.' as the decimal separator whatever the machine's
            // locale.
            var format = trimZeros ? FractionalWithTrimZeroStringFormat : FractionalStringFormat;
            return value.ToString(format, FractionalCultureInfo);
        }

        private string ToString(double value, bool trimZeros = false)
        {
            var format = trimZeros ? FractionalWithTrimZeroStringFormat : FractionalStringFormat;
            return value.ToString(format, FractionalCultureInfo);
        }

        /// <summary>
        /// DOS uses code page 866, UTF8 uses UTF-8, anything else the system default ANSI code
        /// page.
        /// </summary>
        private byte[] StrEncode(string str)
        {
            byte[] result;
            if (Traits.Encoding == comtrade_encoding.encDOS)
            {
                result = System.Text.Encoding.GetEncoding(866).GetBytes(str);
            }
            else if (Traits.Encoding == comtrade_encoding.encUTF8)
            {
                result = System.Text.Encoding.UTF8.GetBytes(str);
            }
            else
            {
                result = System.Text.Encoding.Default.GetBytes(str);
            }
            return result;
        }

        #endregion

    }
}
