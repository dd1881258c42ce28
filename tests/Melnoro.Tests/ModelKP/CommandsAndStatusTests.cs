using System;
using Melnoro.Logic.KP.Commands;
using Melnoro.Logic.KP.Identification;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Objects;
using Xunit;

namespace Melnoro.Tests.ModelKP
{
    public class CommandsAndStatusTests
    {
        [Fact]
        public void LinuxFirmwareVersionIsUnpackedFromItsRegisters()
        {
            var version = new KP_LinuxFirmwareVersion(0x00012345, 7, new DateTime(2024, 3, 5)).GetVersion();
            Assert.Equal(new Version(0x34, 0x120 + 5, 7, 20240305), version);

            // Minor versions below 2 keep a two-digit year in the revision.
            var old = new KP_LinuxFirmwareVersion(0x00000010, 3, new DateTime(2019, 11, 30)).GetVersion();
            Assert.Equal(new Version(1, 0, 3, 191130), old);
        }

        [Fact]
        public void UtilityCommandLinesQuoteFreeText()
        {
            Assert.Equal("(cd /TM;/TM/spvis -i12 -p3)", ControllerUtilsCommands.SPVISResetProfile(12, 3));
            Assert.Equal("(cd /TM;/TM/spvis -i4 -j1)", ControllerUtilsCommands.SPVISResetEventLog(4));
            Assert.Equal("/TM/melnoro -uname'it'\\''s me' -pc:'KP 1' -cmd_tu'TU.5'=1",
                ControllerUtilsCommands.MelnoroTUExecute("it's me", "KP 1", "TU.5", true));
            Assert.Equal("/TM/melnoro -changed_data -channel2 -group7", ControllerUtilsCommands.MelnoroCollectCurrentData(true, 2, 7));
            Assert.Equal("/TM/melnoro -all_data", ControllerUtilsCommands.MelnoroCollectCurrentData(false));
        }

        [Fact]
        public void HotStandbyStatusWordKeepsReceivedBitsAndLocalConnections()
        {
            var status = new HotStandbyCommonStatus();
            Assert.False(status.ThereIsConnectByLAN);

            ValueEventArg last = null;
            status.CommonStatusChanged += (s, e) => last = e;
            status.SetData((1u << 2) | (1u << 6));
            Assert.True(status.SyncedSoftware);
            Assert.True(status.CorruptedFiles);
            Assert.False(status.SyncedConfig);
            Assert.Equal((1u << 2) | (1u << 6), (uint)last.NewValue);

            status.SetStateInfo(true, null, true, false);
            Assert.True(status.HotStandbyEnabled);
            Assert.False(status.ServiceModeEnabled);
            Assert.True(status.ThereIsConnectByRS232);
            Assert.False(status.ThereIsConnectByLAN);
            Assert.Equal((1u << 0) | (1u << 2) | (1u << 6), status.CommonStatus);
        }
    }
}
