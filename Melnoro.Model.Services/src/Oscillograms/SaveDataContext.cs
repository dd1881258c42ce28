/*
 * Carries the running state of one data-file write: the output bytes, the sample number starting
 * at 1, and the time starting at 0 that advances by SampleDuration on each next(). It also holds
 * per-channel value bounds taken from the analog channels at construction.
 * ComtradeFile.save_dat_sample reads the counters, appends to the list from GetData and calls
 * next() once per sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.Model.Services.Oscillograms
{
    public class SaveDataContext
    {
        private uint m_iTime { get; set; }
        private uint m_iSample { get; set; }

        public uint NumA { get; set; }
        public uint NumD { get; set; }
        public uint SizeD { get; set; }

        public SaveDataContext(IEnumerable<ChannelA> ChannelsA, uint _NumD, is_binary Binary, uint _SampleDuration)
        {
            NumA = (uint)ChannelsA.Count();
            NumD = _NumD;
            // Bytes per binary record for the digital bits, sized by comtrade_binary_sample.
            SizeD = comtrade_binary_sample.d_channels_size(_NumD);
            m_iTime = 0;
            m_iSample = 1;
            _data = new List<byte>();
            StrmBinary = Binary;
            SampleDuration = _SampleDuration;

            MinValues = new List<value_a>();
            MaxValues = new List<value_a>();
            for (int i = 0; i < ChannelsA.Count(); ++i)
            {
                MinValues.Add(ChannelsA.ElementAt(i).get_min(Binary));
                MaxValues.Add(ChannelsA.ElementAt(i).get_max(Binary));
            }
        }

        public uint iTime()
        {
            return m_iTime;
        }

        public uint iSample()
        {
            return m_iSample;
        }

        public List<byte> GetData()
        {
            return _data;
        }

        public void next()
        {
            m_iTime += SampleDuration;
            m_iSample++;
        }

        /// <summary>
        /// Applies GetConstraint with channel i's stored bounds; i must be below NumA.
        /// </summary>
        public int get_constraint(uint i, int x)
        {
            return OscillogramExtensions.GetConstraint(x, (int)MinValues.ElementAt((int)i), (int)MaxValues.ElementAt((int)i));
        }

        private List<byte> _data { get; set; }
        private is_binary StrmBinary { get; set; }
        private uint SampleDuration { get; set; }
        private List<value_a> MinValues { get; set; }
        private List<value_a> MaxValues { get; set; }
    }
}
