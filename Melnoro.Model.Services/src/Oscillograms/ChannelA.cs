/*
 * Describes one analog channel of an oscillogram as it goes into a COMTRADE configuration line:
 * name, phase, circuit, units, the a, b and skew values, min and max limits, and primary and
 * secondary ratios with their PS flag. Both constructors and any later refill go through Init.
 * get_min and get_max fit the stored limits to the binary or ASCII data format when the cfg line
 * is written or a data context is built.
 */
namespace Melnoro.Model.Services.Oscillograms
{
    public class ChannelA
    {
        /// <summary>
        /// Leaves all text fields empty; ComtradeFile.SetNumSamples creates channels this way and
        /// fills them later through Init.
        /// </summary>
        public ChannelA(float ka = 1.0f, float kb = 0.0f, float skew = 0.0f,
            value_a min = value_a.value_a_min_ascii, value_a max = value_a.value_a_max_ascii,
            uint prim = 0, uint sec = 0, prim_sec pS = prim_sec.psUndefined)
        {
            Init(string.Empty, string.Empty, string.Empty, string.Empty,
                ka, kb, skew,
                min, max, prim, sec, pS);
        }

        public ChannelA(string name, string phase, string circuit, string units,
            float ka = 1.0f, float kb = 0.0f, float skew = 0.0f,
            value_a min = value_a.value_a_min_ascii, value_a max = value_a.value_a_max_ascii,
            uint prim = 0, uint sec = 0, prim_sec pS = prim_sec.psUndefined)
        {
            Init(name, phase, circuit, units, ka, kb, skew, min, max, prim, sec, pS);
        }

        /// <summary>
        /// Overwrites every field, so a refill must pass again anything meant to survive;
        /// ComtradeFile sets Prim and Sec only after calling it.
        /// </summary>
        public void Init(string name, string phase, string circuit, string units,
            float ka = 1.0f, float kb = 0.0f, float skew = 0.0f,
            value_a min = value_a.value_a_min_ascii, value_a max = value_a.value_a_max_ascii,
            uint prim = 0, uint sec = 0, prim_sec pS = prim_sec.psUndefined)
        {
            Name = name;
            Phase = phase;
            Circuit = circuit;
            Units = units;
            Ka = ka;
            Kb = kb;
            Skew = skew;
            Min = min;
            Max = max;
            Prim = prim;
            Sec = sec;
            PS = pS;
        }

        /// <summary>
        /// Название аналогового канала
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Обозначение фазы аналогового канала.
        /// </summary>
        public string Phase { get; set; }

        /// <summary>
        /// Обозначение измерительной, контролируемой или регулируемой цепи.
        /// </summary>
        public string Circuit { get; set; }

        /// <summary>
        /// Единицы измерения для ai (аналоговый канал номер i).
        /// </summary>
        public string Units { get; set; }

        /// <summary>
        /// Written to the a, b and skew fields of the cfg line with six fixed decimals.
        /// </summary>
        public float Ka { get; set; }
        public float Kb { get; set; }
        public float Skew { get; set; }

        /// <summary>
        /// Stored as given; only get_min and get_max adapt them to the data format.
        /// </summary>
        public value_a Min { get; set; }
        public value_a Max { get; set; }

        /// <summary>
        /// Значения коэффициентов трансформации.
        /// </summary>
        public uint Prim { get; set; }
        public uint Sec { get; set; }

        /// <summary>
        /// Признак 'в первичных единицах ⟨p⟩' или 'во вторичных единицах ⟨s⟩' для всех каналов.
        /// </summary>
        public prim_sec PS { get; set; }

        /// <summary>
        /// A 0 in either ratio counts as unset, and SaveCfg then writes default ratios chosen by
        /// the channel name.
        /// </summary>
        public bool is_undefined_prim_sec()
        {
            return (Prim == 0 || Sec == 0);
        }

        /// <summary>
        /// Passes Min to GetConstraint together with the lower and upper value limits that
        /// OscillogramExtensions gives for format b, then casts the result back; get_max does the
        /// same for Max.
        /// </summary>
        public value_a get_min(is_binary b)
        {
            return (value_a)Melnoro.Model.Services.Oscillograms.OscillogramExtensions.GetConstraint(
                (int)Min,
                (int)Melnoro.Model.Services.Oscillograms.OscillogramExtensions.min_value_a(b),
                (int)Melnoro.Model.Services.Oscillograms.OscillogramExtensions.max_value_a(b));
        }

        public value_a get_max(is_binary b)
        {
            return (value_a)Melnoro.Model.Services.Oscillograms.OscillogramExtensions.GetConstraint(
                (int)Max,
                (int)Melnoro.Model.Services.Oscillograms.OscillogramExtensions.min_value_a(b),
                (int)Melnoro.Model.Services.Oscillograms.OscillogramExtensions.max_value_a(b));
        }
    }
}
