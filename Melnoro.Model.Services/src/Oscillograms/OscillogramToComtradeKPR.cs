/*
 * Converts a raw device oscillogram buffer into a COMTRADE configuration and data pair. ToComtrade
 * reads the header, then per-channel scale and skew pairs, builds channel names (defaults, then
 * trimmed to the counts the header reports), and has the header parse the analog and then the
 * discrete sample streams from one running offset. It then steps a time cursor at the COMTRADE
 * sample rate, latching for each channel the latest stored sample reached, and writes one data row
 * per step, inverting the discrete channels marked in TsInversion.
 */
namespace Melnoro.Model.Services.Oscillograms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Common.Maths;
    using Grid;
    using Melnoro.Common.Maths;

    public class OscillogramToComtradeKPR : OscillogramToComtradeBase
    {
        private const int BitsInByte = 8;
        /// <summary>
        /// Name for a channel that passes the mask in FixedChannelsSize but has no name yet; index
        /// 20 gives "Канал 20".
        /// </summary>
        private const string DefaultChannelNameFormat = "Канал {0}";

        public OscillogramToComtradeKPR()
        {
            TsInversion = new Dictionary<int, bool>();
        }

        /// <summary>
        /// Both outputs stay null for a null, empty or shorter-than-4-byte buffer. OscTime is
        /// overwritten with the trigger time.
        /// </summary>
        public void ToComtrade(byte[] from, out byte[] cfgComtrade, out byte[] dataComtrade, string StationID, string StartCause, ref DateTime OscTime)
        {
            cfgComtrade = null;
            dataComtrade = null;

            if (from.IsNullOrEmpty() || from.Count() < 4)
                return;

            // GetOscHeader moves offset past the header, and every later read continues from it,
            // so the read order below must follow the buffer layout.
            int offset = 0;
            OscillogramHeader oscHeader = from.GetOscHeader(ref offset);

            ComtradeFile comtradeFile = new ComtradeFile();
            comtradeFile.station_name = oscHeader.BayName;
            comtradeFile.rec_dev_id = StationID;

            // RMS records use a fixed 50 samples per second over whole seconds: 2.7 s gives 2700 /
            // 1000 = 2.7, truncated to 2, times 50 = 100 samples.
            if (oscHeader.OscType == osc_types.RMS)
            {
                comtradeFile.samp = 50;
                TimeSpan OscDuration = oscHeader.TimeEnd - oscHeader.TimeStart;
                uint NumberOfSamplesRMS = Convert.ToUInt32((long)(OscDuration.TotalMilliseconds / 1000) *
                                                           50);
                comtradeFile.SetNumSamples(NumberOfSamplesRMS, oscHeader.NumChannelsA, oscHeader.NumChannelsD);
            }
            else
            {
                comtradeFile.samp = oscHeader.SampleRate();
                comtradeFile.SetNumSamples(oscHeader.num_samples_a(), oscHeader.NumChannelsA, oscHeader.NumChannelsD);
            }
           
            comtradeFile.start_time = oscHeader.TimeStart;
            comtradeFile.trigger_time = oscHeader.TimeTrigger;

            OscTime = comtradeFile.trigger_time;

            // Ratios exist only from header version 2; from version 3 the primary voltage ratio is
            // multiplied by ten KuPrim10n times, so KuPrimary 10 with KuPrim10n 3 gives 10000.
            if (oscHeader.Version >= 2)
            {
                comtradeFile.DefaultKuPrim = oscHeader.KuPrimary;
                if (oscHeader.Version >= 3)
                    for (int i = 0; i < oscHeader.KuPrim10n; i++)
                        comtradeFile.DefaultKuPrim *= 10;

                comtradeFile.DefaultKuSec = oscHeader.KuSecondary;
                comtradeFile.DefaultKiPrim = oscHeader.KiPrimary;
                comtradeFile.DefaultKiSec = oscHeader.KiSecondary;
                comtradeFile.DefaultPS = prim_sec.psSec;

                if (oscHeader.OscType == osc_types.RMS)
                    comtradeFile.DefaultPS = prim_sec.psPrim;
            }

            var kfs = new List<float>();
            var skews = new List<float>();

            // Each analog channel has two 4-byte floats in host byte order, Kf then Skew. If the
            // first channel's Kf is zero, 20 bytes are skipped and the pair is read again, so that
            // channel takes 36 bytes.
            for (uint i = 0; i < oscHeader.NumChannelsA; ++i)
            {
                OSCIL_COEFF coeff = new OSCIL_COEFF();
                coeff.Kf = BitConverter.ToSingle(from, offset);
                offset += 4;
                coeff.Skew = BitConverter.ToSingle(from, offset);
                offset += 4;

                if (coeff.Kf == 0 && i == 0)
                {
                    offset += 20;
                    coeff.Kf = BitConverter.ToSingle(from, offset);
                    offset += 4;
                    coeff.Skew = BitConverter.ToSingle(from, offset);
                    offset += 4;
                }

                kfs.Add(coeff.Kf);
                skews.Add(coeff.Skew);
            }

            // ComtradeTraits is replaced on every conversion, so anything set on it beforehand is
            // lost.
            ComtradeTraits = new ComtradeTraitsExtended();

            FillChannelNames(oscHeader.IsConnectionSchemeTriangle());

            // Before version 4 all mask bits are set, so analog channels are taken in index order
            // until NumChannelsA is used up; discrete names are trimmed without a mask.
            uint oscChannelsMask = oscHeader.Version >= 4 ? (uint)oscHeader.OscChannelsMask : uint.MaxValue;
            FixedChannelsSize(ComtradeTraits.NamesA, oscHeader.NumChannelsA, oscChannelsMask);
            FixedChannelsSize(ComtradeTraits.NamesD, oscHeader.NumChannelsD);

            comtradeFile.Traits = ComtradeTraits;
            comtradeFile.FillComtradeChannels(kfs, skews);

            // cfg & dat
            int analogs_count = ComtradeTraits.NamesA.Count;

            int discretes_count = ComtradeTraits.NamesD.Count;

            // One empty sample list per remaining name is created for the header's parser to fill;
            // the dictionaries hold each channel's latched value.
            Dictionary<uint, float> currentAnalogs = new Dictionary<uint, float>();
            List<ChannelSamples<TimedValueFloat>> analogsSamples = new List<ChannelSamples<TimedValueFloat>>();
            for (int i = 0; i < analogs_count; i++)
            {
                var analogSamples = new ChannelSamples<TimedValueFloat>();
                analogsSamples.Add(analogSamples);
            }

            // Analog data must be parsed before discrete data because both continue from the same
            // offset.
            oscHeader.AnalogDataProcessing(from, ref offset, ref comtradeFile, ComtradeTraits.NamesA, ref analogsSamples,
                ref currentAnalogs);
            
            Dictionary<uint, bool> currentDiscretes = new Dictionary<uint, bool>();
            List<ChannelSamples<TimedValueBool>> discretesSamples = new List<ChannelSamples<TimedValueBool>>();
            for (int i = 0; i < discretes_count; i++)
            {
                var discreteSamples = new ChannelSamples<TimedValueBool>();
                discretesSamples.Add(discreteSamples);
            }

            oscHeader.DiscreteDataProcessing(from, ref offset, ref comtradeFile, ComtradeTraits.NamesD, ref discretesSamples,
                ref currentDiscretes);

            comtradeFile.SaveCfg(out cfgComtrade);
            var saveDataContext = comtradeFile.SaveDatBegin();

            DateTime currenTimedValue = oscHeader.TimeStart;

            Dictionary<uint, uint> analogSampleIndexes = new Dictionary<uint, uint>();
            for (uint i = 0; i < analogsSamples.Count; i++)
                analogSampleIndexes.Add(i, 0);
            
            Dictionary<uint, uint> discreteSampleIndexes = new Dictionary<uint, uint>();
            for (uint i = 0; i < discretesSamples.Count; i++)
                discreteSampleIndexes.Add(i, 0);
            

            sample current_sample = new sample();
            // Each step latches values reached at the current cursor before advancing it, so row 0
            // uses the values at TimeStart.
            for (uint i = 0; i != comtradeFile.NumSamples(); ++i)
            {
                UpdateCursor(oscHeader.TimeStart, currenTimedValue, currentAnalogs, analogsSamples, analogSampleIndexes);
                UpdateCursor(oscHeader.TimeStart, currenTimedValue, currentDiscretes, discretesSamples, discreteSampleIndexes);

                // A step is 1000000 / samp microseconds in integer division, times 10 ticks per
                // microsecond: samp 50 gives 200000 ticks (20 ms); samp 3000 gives 333 µs, or 3330
                // ticks, with the remainder dropped.
                currenTimedValue = currenTimedValue.AddTicks(10L*(1000000/comtradeFile.samp));

                current_sample.clear();
                for (uint j = 0; j != analogs_count; ++j)
                {
                    current_sample.set_analog(j, currentAnalogs[j]);
                }

                // Discrete columns stop once j reaches the number of latched discrete values; a
                // channel with a true TsInversion entry is written negated.
                for (uint j = 0; j != discretes_count; ++j)
                {
                    if (currentDiscretes.Count <= j)
                        break;

                    bool needInverisonValue;
                    if (TsInversion.TryGetValue((int) j, out needInverisonValue) && needInverisonValue)
                        current_sample.set_discrete(j, !currentDiscretes[j]);
                    else
                        current_sample.set_discrete(j, currentDiscretes[j]);
                }

                comtradeFile.save_dat_sample(saveDataContext, current_sample);
            }

            dataComtrade = saveDataContext.GetData().ToArray();
        }

        /// <summary>
        /// For each channel that has a read position and unread samples, the next sample is latched
        /// into DataCursor if its time from GetTime is not after the cursor, and the position moves
        /// on by one. A channel advances at most one stored sample per step and otherwise keeps its
        /// last value; channels without a position entry are skipped.
        /// </summary>
        private void UpdateCursor(DateTime TimeStart, DateTime TimeCursor,
            Dictionary<uint, float> DataCursor,
            List<ChannelSamples<TimedValueFloat>> DataSamples,
            Dictionary<uint, uint> SampleIndexes)
        {
            for (int i = 0; i < DataSamples.Count; i++)
            {
                uint sampleIndex;
                if (!SampleIndexes.TryGetValue((uint) i, out sampleIndex))
                    continue;

                var dataSample = DataSamples.ElementAt(i);

                if (sampleIndex >= dataSample.Count)
                    continue;

                TimedValueFloat timedValue = dataSample.ElementAt((int) sampleIndex);

                if (timedValue.GetTime(TimeStart) > TimeCursor)
                    continue;

                DataCursor[(uint) i] = timedValue.Value;
                sampleIndex++;

                SampleIndexes[(uint) i] = sampleIndex;
            }
        }

        /// <summary>
        /// Latches like the analog overload, but first adds zero positions for channels not yet
        /// tracked, with keys continuing from the current count, so every index can be looked up
        /// directly.
        /// </summary>
        private void UpdateCursor(DateTime TimeStart,
                                  DateTime TimeCursor,
                                  Dictionary<uint, bool> DataCursor,
                                  List<ChannelSamples<TimedValueBool>> DataSamples,
                                  Dictionary<uint, uint> SampleIndexes)
        {
            uint indexSampleCounter = (uint) SampleIndexes.Count;
            
            while (SampleIndexes.Count < DataSamples.Count)
                SampleIndexes.Add(indexSampleCounter++, 0);
            
            for (int i = 0; i < DataSamples.Count; i++)
            {
                uint sampleIndex = SampleIndexes[(uint)i];
                var dataSample = DataSamples.ElementAt(i);

                if (sampleIndex >= dataSample.Count)
                    continue;

                TimedValueBool timedValue = dataSample.ElementAt((int)sampleIndex);

                if (timedValue.GetTime(TimeStart) > TimeCursor)
                    continue;

                DataCursor[(uint)i] = timedValue.Value;
                sampleIndex++;

                SampleIndexes[(uint)i] = sampleIndex;
            }
        }

        /// <summary>
        /// Walks bit indices 0 to 31 while unplaced names remain. An index with its mask bit clear,
        /// or any index once numberChannels is used up, loses its name; every other index uses one
        /// channel and keeps its name or gets a default one. With 15 names, 4 channels and a full
        /// mask, indices 0 to 3 stay and 4 to 14 are removed. The return value is the number of
        /// channels left unplaced.
        /// </summary>
        private byte FixedChannelsSize (
            Dictionary<uint, OscillogramChannelName> names, 
            byte numberChannels, 
            uint oscillogramChannelMask = uint.MaxValue)
        {
            byte ch = numberChannels;

            int count = names.Count;

            for (uint i = 0; count > 0 && i < 32; i++)
            {
                if (!BitOperations.GetBitValueByIndex(oscillogramChannelMask, (int)i, 32) ||
                    ch == 0)
                {
                    if (names.ContainsKey(i))
                        names.Remove(i);
                    continue;
                }
                ch--;
                count--;

                if (!names.ContainsKey(i))
                    names.Add(i, new OscillogramChannelName (String.Format(DefaultChannelNameFormat, i)));
            }
            return ch;
        }
        
        /// <summary>
        /// Sizes the maps to 15 analog and 32 discrete entries, then names any unnamed entry.
        /// Indices 1, 3 and 5 get line-to-line voltage names under a triangle connection scheme and
        /// phase voltage names otherwise; discrete index i gets "TC" plus i + 1, so index 0 is TC1.
        /// </summary>
        private void FillChannelNames(bool ConnectionSchemeTriangle)
        {
            ComtradeTraits.SetSizeNamesA(15);
            ComtradeTraits.SetSizeNamesD(32);

            OscillogramChannelName AkaNames;
            if (ComtradeTraits.NamesA.TryGetValue(0, out AkaNames))
                SetDefault("Ia;A", ref AkaNames);

            OscillogramChannelName UaorUabNames;
            if (ComtradeTraits.NamesA.TryGetValue(1, out UaorUabNames))
                SetDefault(ConnectionSchemeTriangle ? "Uab;V" : "Ua;V", ref UaorUabNames);

            OscillogramChannelName BkaNames;
            if (ComtradeTraits.NamesA.TryGetValue(2, out BkaNames))
                SetDefault("Ib;A", ref BkaNames);

            OscillogramChannelName UborUbcNames;
            if (ComtradeTraits.NamesA.TryGetValue(3, out UborUbcNames))
                SetDefault(ConnectionSchemeTriangle ? "Ubc;V" : "Ub;V", ref UborUbcNames);

            OscillogramChannelName CkaNames;
            if (ComtradeTraits.NamesA.TryGetValue(4, out CkaNames))
                SetDefault("Ic;A", ref CkaNames);

            OscillogramChannelName UcorUcaNames;
            if (ComtradeTraits.NamesA.TryGetValue(5, out UcorUcaNames))
                SetDefault(ConnectionSchemeTriangle ? "Uca;V" : "Uc;V", ref UcorUcaNames);

            OscillogramChannelName UabNames;
            if (ComtradeTraits.NamesA.TryGetValue(6, out UabNames))
                SetDefault("Uab;V", ref UabNames);

            OscillogramChannelName UbcNames;
            if (ComtradeTraits.NamesA.TryGetValue(7, out UbcNames))
                SetDefault("Ubc;V", ref UbcNames);

            OscillogramChannelName UcaNames;
            if (ComtradeTraits.NamesA.TryGetValue(8, out UcaNames))
                SetDefault("Uca;V", ref UcaNames);

            OscillogramChannelName I1Names;
            if (ComtradeTraits.NamesA.TryGetValue(9, out I1Names))
                SetDefault("I1;A", ref I1Names);

            OscillogramChannelName I2Names;
            if (ComtradeTraits.NamesA.TryGetValue(10, out I2Names))
                SetDefault("I2;A", ref I2Names);

            OscillogramChannelName I0Names;
            if (ComtradeTraits.NamesA.TryGetValue(11, out I0Names))
                SetDefault("I0;A", ref I0Names);

            OscillogramChannelName U1Names;
            if (ComtradeTraits.NamesA.TryGetValue(12, out U1Names))
                SetDefault("U1;V", ref U1Names);

            OscillogramChannelName U2Names;
            if (ComtradeTraits.NamesA.TryGetValue(13, out U2Names))
                SetDefault("U2;V", ref U2Names);

            OscillogramChannelName U0Names;
            if (ComtradeTraits.NamesA.TryGetValue(14, out U0Names))
                SetDefault("U0;V", ref U0Names);

            for (uint i = 0; i < 32; i++)
            {
                OscillogramChannelName DNames;
                if (ComtradeTraits.NamesD.TryGetValue(i, out DNames))
                    SetDefault("TC" + (i + 1), ref DNames);
            }
        }
        
        /// <summary>
        /// Keyed by discrete channel index; a true entry inverts that channel in every data row. It
        /// must be set before ToComtrade runs.
        /// </summary>
        public Dictionary<int, bool> TsInversion { get; set; }
    }
}
