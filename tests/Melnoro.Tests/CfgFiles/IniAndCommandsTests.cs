using System.Linq;
using System.Text;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.Logic.KP;
using Xunit;

namespace Melnoro.Tests.CfgFiles
{
    public class IniAndCommandsTests
    {
        [Fact]
        public void IniValuesAndCommentsSurviveTheFileBytes()
        {
            var ini = new IniWrapper(IniWrapper.TypeSort.ByParamNumber);
            ini.WriteValue("LINK", "10", 7);
            ini.WriteValue("LINK", "2", 3);
            ini.WriteValueAndComment("LINK", "Name", "Канал 1", "ввод");
            ini.WriteValue("MAIN", "Enabled", true);
            var bytes = ini.GetFileData();

            var text = Encoding.GetEncoding(1251).GetString(bytes);
            // Numeric keys come in number order; a key that is not a number counts as 0.
            Assert.True(text.IndexOf("Name=") < text.IndexOf("2=3") && text.IndexOf("2=3") < text.IndexOf("10=7"));

            var read = new IniWrapper(bytes);
            Assert.Equal(7, read.ReadValue("LINK", "10", 0));
            Assert.Equal("Канал 1", read.ReadValue("LINK", "Name", ""));
            Assert.True(read.ReadValue("MAIN", "Enabled", false));
            Assert.Equal(42, read.ReadValue("MAIN", "Missing", 42));
            Assert.Equal(new[] { "LINK", "MAIN" }, read.Sections());
        }

        /// <summary>
        /// A commented-out key of a controller's ini file is not read as a key: written back, it left a bare value line.
        /// </summary>
        [Fact]
        public void ACommentedOutKeyIsNotWrittenBackAsABareValue()
        {
            var read = new IniWrapper(Encoding.GetEncoding(1251).GetBytes("[MAIN]\n#Port=5\nEnabled=1\n"));

            var text = Encoding.GetEncoding(1251).GetString(read.GetFileData());
            Assert.DoesNotContain("5", text);
            Assert.Contains("Enabled=1", text);
        }

        /// <summary>
        /// uchet.xml's long lines are split at attribute ends (XmlNormalizer, 100 characters); text or a closing tag
        /// after the last attribute stays in the file.
        /// </summary>
        [Fact]
        public void ALongXmlLineKeepsItsTextAfterTheLastAttribute()
        {
            var line = "<meter name=\"" + new string('a', 60) + "\" address=\"" + new string('1', 40) + "\">text</meter>";

            var text = Encoding.UTF8.GetString(Melnoro.CfgFiles.Common.Wrappers.Xml.XmlNormalizer.ToNormalizedXmlData(Encoding.UTF8.GetBytes("<meters>\n" + line + "\n</meters>"), Encoding.UTF8, 100));

            Assert.Contains("text</meter>", text);
            Assert.NotNull(System.Xml.Linq.XDocument.Parse(text));
        }

        /// <summary>
        /// A ring device's TIMESTAMP (RingTreeXmlParser): the time-zone name in the brackets, as in the documented
        /// example, sets no flag; the flag letters "[us]" set both.
        /// </summary>
        [Fact]
        public void RingTimestampFlagsComeFromTheFlagLettersOnly()
        {
            var xml = "<RING ID_RING=\"3\"><DEV ADR=\"1\" TYPE=\"m\" TIMESTAMP=\"2016-03-16T08:36:33.000+03:00[US/Eastern]\"/>"
                + "<DEV ADR=\"2\" TYPE=\"s\" TIMESTAMP=\"2016-03-16 08:36:33[us]\"/></RING>";

            var ring = Melnoro.CfgFiles.RAY.Ring.RingTreeXmlParser.LoadRingInfo(Encoding.UTF8.GetBytes(xml), out _).ToArray();

            Assert.Equal(new[] { false, false, true, true }, new[] { ring[0].IsUTC, ring[0].IsSummer, ring[1].IsUTC, ring[1].IsSummer });
        }

        [Fact]
        public void DiskInfoAndFreeSpaceAreFoundInDfOutput()
        {
            var df = new[]
            {
                "Filesystem 1k-blocks Used Available Use% Mounted on",
                "/dev/hd0t77   2000   1500   400   100   75",
                "/dev/hd0t78   8000   3000   4000  5000   40"
            };
            bool withPartitions;
            Assert.True(DecodingCommands.FindedDiskInfo(df, out withPartitions));
            Assert.True(withPartitions);

            bool additional;
            Assert.Equal(5000, DecodingCommands.FindFreeSpaceKBInCommandResults(df, out additional));
            Assert.True(additional);

            Assert.Equal(100, DecodingCommands.FindFreeSpaceKBInCommandResults(new[] { df[1] }, out additional));
            Assert.False(additional);
            Assert.Equal(-1, DecodingCommands.FindFreeSpaceKBInCommandResults(new string[0], out additional));
            Assert.False(DecodingCommands.FindedDiskInfo(null, out withPartitions));
        }
    }
}
