using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Melnoro.Model.Services.Oscillograms;
using Xunit;

namespace Melnoro.Tests.Services
{
    /// <summary>
    /// A KPR's oscillogram converted to COMTRADE (OscillogramToComtradeKPR, as the oscillograms page converts what it
    /// reads from the controller): the .cfg and the .dat must describe the same channels and values.
    /// </summary>
    public class OscillogramComtradeTests
    {
        const uint Rate = 1000;

        /// <summary> The 116-byte header of a sampled oscillogram, the channel coefficients (Kf 1, skew 0) and the records. </summary>
        static byte[] Oscillogram(byte version, byte typeVal, byte numA, ushort mask, int samples, IEnumerable<byte> records)
        {
            var data = new List<byte>();
            var name = new byte[52];
            Encoding.ASCII.GetBytes("Bay 1").CopyTo(name, 0);
            data.AddRange(name);
            data.AddRange(new byte[] { version, 0, 0, 0 });                   // version, source, cause, CAN address
            data.AddRange(new byte[8]);                                     // Ku, Ki
            uint seconds = (uint)(new DateTime(2026, 3, 1, 10, 0, 0) - new DateTime(1970, 1, 1)).TotalSeconds;
            foreach (var t in new[] { seconds, seconds, seconds + 1 })       // start, trigger, end
            {
                data.AddRange(BitConverter.GetBytes(t));
                data.AddRange(BitConverter.GetBytes(0u));
            }
            data.AddRange(BitConverter.GetBytes(Rate));
            data.AddRange(BitConverter.GetBytes((uint)samples));
            data.AddRange(new byte[] { 0, numA, typeVal, 0 });              // SMP, analog channels, value type, discrete channels
            data.AddRange(new byte[] { 0, 0, 0, 0 });                       // discrete records, Ku 10^n, scheme
            data.AddRange(BitConverter.GetBytes(mask));
            data.AddRange(new byte[8 + 2]);                                 // reserve, CRC
            Assert.Equal(116, data.Count);
            for (int i = 0; i < numA; i++)
            {
                data.AddRange(BitConverter.GetBytes(1f));
                data.AddRange(BitConverter.GetBytes(0f));
            }
            data.AddRange(records);
            return data.ToArray();
        }

        static void Convert(byte[] oscillogram, out string[] cfgLines, out byte[] dat)
        {
            var time = DateTime.MinValue;
            new OscillogramToComtradeKPR().ToComtrade(oscillogram, out var cfg, out dat, "KP1", "test", ref time);
            cfgLines = Encoding.ASCII.GetString(cfg).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        }

        /// <summary> The analog values of the .dat's records (ASCII: number, time, values) in physical units (value * a + b of the .cfg). </summary>
        static double[][] AnalogValues(string[] cfgLines, byte[] dat, int numA)
        {
            var ab = Enumerable.Range(0, numA).Select(i => cfgLines[2 + i].Split(','))
                .Select(f => new[] { double.Parse(f[5], CultureInfo.InvariantCulture), double.Parse(f[6], CultureInfo.InvariantCulture) }).ToArray();
            var records = Encoding.ASCII.GetString(dat).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(',')).ToArray();
            Assert.All(records, r => Assert.Equal(2 + numA, r.Length));
            return records.Select(r => Enumerable.Range(0, numA).Select(i => int.Parse(r[2 + i]) * ab[i][0] + ab[i][1]).ToArray()).ToArray();
        }

        /// <summary>
        /// Channels of a version 4 recording chosen by its channel mask (channels 0 and 2): the .cfg declares as many
        /// analog channels as it has definition lines, and each .dat record holds a value of each.
        /// </summary>
        [Fact]
        public void AMaskedRecordingGivesACfgThatMatchesItsData()
        {
            var samples = new[] { new[] { 1f, 10f }, new[] { 2f, 20f }, new[] { 3f, 30f } };
            var records = samples.SelectMany(s => new byte[] { 0 }.Concat(s.SelectMany(BitConverter.GetBytes)));
            Convert(Oscillogram(4, 1, 2, 0x5, samples.Length, records), out var cfgLines, out var dat);

            var counts = cfgLines[1].Split(',');
            int numA = int.Parse(counts[1].TrimEnd('A'));
            Assert.Equal("0D", counts[2]);
            Assert.Equal(int.Parse(counts[0]), numA);
            // The analog definition lines, then the line frequency.
            Assert.Equal(Enumerable.Range(1, numA).Select(i => i.ToString()), cfgLines.Skip(2).Take(numA).Select(l => l.Split(',')[0]));
            Assert.Equal("50", cfgLines[2 + numA]);
            var values = AnalogValues(cfgLines, dat, numA);
            Assert.Equal(samples.Length, values.Length);
            for (int r = 0; r < samples.Length; r++)
                for (int i = 0; i < 2; i++)
                    Assert.InRange(values[r][i], samples[r][i] * 0.99 - 0.01, samples[r][i] * 1.01 + 0.01);
        }

        /// <summary>
        /// Negative samples (a float recording of values below zero): each .dat value keeps its sign, and is not read
        /// back as a 24-bit number near 16.7 million (held at the .cfg's maximum).
        /// </summary>
        [Fact]
        public void NegativeSamplesKeepTheirSign()
        {
            var samples = new[] { new[] { -1f, -10f }, new[] { -2f, 20f }, new[] { 3f, -30f } };
            var records = samples.SelectMany(s => new byte[] { 0 }.Concat(s.SelectMany(BitConverter.GetBytes)));
            Convert(Oscillogram(4, 1, 2, 0x3, samples.Length, records), out var cfgLines, out var dat);

            var values = AnalogValues(cfgLines, dat, 2);
            Assert.Equal(samples.Length, values.Length);
            for (int r = 0; r < samples.Length; r++)
                for (int i = 0; i < 2; i++)
                    Assert.InRange(values[r][i], samples[r][i] - Math.Abs(samples[r][i]) * 0.01 - 0.01, samples[r][i] + Math.Abs(samples[r][i]) * 0.01 + 0.01);
        }

        /// <summary>
        /// A .cfg saved in the DOS encoding: the station's and the channels' Cyrillic names and units are written in the
        /// Cyrillic DOS page (866), not as question marks.
        /// </summary>
        [Fact]
        public void DosCfgKeepsCyrillicNames()
        {
            var file = new ComtradeFile { station_name = "ПС Северная", rec_dev_id = "КП1" };
            file.Traits.Encoding = comtrade_encoding.encDOS;
            file.Traits.NamesA.Add(0, new OscillogramChannelName { Name = "Ia" });
            file.SetNumSamples(0, 1, 0);
            file.FillComtradeChannels(new[] { 1f }, new[] { 0f });
            file.SaveCfg(out var cfg);

            var lines = Encoding.GetEncoding(866).GetString(cfg).Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.StartsWith("ПС Северная,КП1,", lines[0]);
            Assert.StartsWith("1,Ia,,,А,", lines[2]);
        }

        /// <summary>
        /// A recording of packed 12-bit values (a main byte per channel, then the channels' low nibbles two to a byte):
        /// every record is read whole, so each sample keeps its value and its low bits.
        /// </summary>
        [Fact]
        public void TwelveBitRecordsAreReadWhole()
        {
            var samples = new[] { new[] { 0x123, 0x0F5 }, new[] { 0x7F1, 0x40E }, new[] { 0x2A5, 0x0A7 } };
            var records = samples.SelectMany(s => new byte[]
            {
                0, (byte)(s[0] >> 4), (byte)(s[1] >> 4), (byte)((s[0] & 0xF) | ((s[1] & 0xF) << 4))
            });
            Convert(Oscillogram(1, 2, 2, 0, samples.Length, records), out var cfgLines, out var dat);

            Assert.StartsWith("2,2A,0D", cfgLines[1]);
            var values = AnalogValues(cfgLines, dat, 2);
            Assert.Equal(samples.Length, values.Length);
            for (int r = 0; r < samples.Length; r++)
                for (int i = 0; i < 2; i++)
                    Assert.InRange(values[r][i], samples[r][i] * 0.99 - 0.5, samples[r][i] * 1.01 + 0.5);
        }
    }
}
