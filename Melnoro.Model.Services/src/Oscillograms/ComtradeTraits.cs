/*
 * Holds the data-file format, the text encoding and the channel names, keyed by channel index,
 * that ComtradeFile reads when filling channels. The fill methods remove entries whose names give
 * no tokens, so keys need not stay contiguous.
 */
using System.Collections.Generic;

namespace Melnoro.Model.Services.Oscillograms
{
    public class ComtradeTraits
    {
        public ComtradeTraits()
        {
            Encoding = comtrade_encoding.encWin;
            NamesA = new Dictionary<uint, OscillogramChannelName>();
            NamesD = new Dictionary<uint, OscillogramChannelName>();
        }

        /// <summary>
        /// Формат данных файла: 0-Ascii, 1-Binary.
        /// </summary>
        public is_binary IsBinary { get; set; }

        /// <summary>
        /// Кодировка файла имени, по умолчанию "encWin" (1251).
        /// </summary>
        public comtrade_encoding Encoding { get; set; }

        /// <summary>
        /// Наименования аналоговых каналов.
        /// </summary>
        public Dictionary<uint, OscillogramChannelName> NamesA { get; set; }

        /// <summary>
        /// Наименования дискретных каналов.
        /// </summary>
        public Dictionary<uint, OscillogramChannelName> NamesD { get; set; }

        /// <summary>
        /// Replaces NamesA with size blank names under keys 0 to size-1, and recreates the
        /// dictionary if it was set to null; a size of 0 or less leaves it empty. Any earlier names
        /// are discarded, so call this before filling names in.
        /// </summary>
        public void SetSizeNamesA(int size)
        {
            if (NamesA != null)
            {
                NamesA.Clear();
            }
            if (NamesA == null)
            {
                NamesA = new Dictionary<uint, OscillogramChannelName>();
            }
            for (uint i = 0; i < size; ++i)
            {
                var oscillogramChannelName = new OscillogramChannelName();
                NamesA.Add(i, oscillogramChannelName);
            }
        }

        /// <summary>
        /// Same as SetSizeNamesA, for the digital channel names.
        /// </summary>
        public void SetSizeNamesD(int size)
        {
            if (NamesD != null)
            {
                NamesD.Clear();
            }
            if (NamesD == null)
            {
                NamesD = new Dictionary<uint, OscillogramChannelName>();
            }
            for (uint i = 0; i < size; ++i)
            {
                var oscillogramChannelName = new OscillogramChannelName();
                NamesD.Add(i, oscillogramChannelName);
            }
        }
    }
}
