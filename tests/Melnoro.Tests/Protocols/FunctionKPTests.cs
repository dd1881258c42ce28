using Melnoro.Function.KP;
using Melnoro.Strings.Properties;
using Xunit;

namespace Melnoro.Tests.Protocols
{
    /// <summary>
    /// The Melnoro.Function.KP helpers the model calls: meter event texts and network addresses.
    /// </summary>
    public class FunctionKPTests
    {
        [Fact]
        public void MeterEventTextsTakeTheTypeFromTheLowByteAndTheParameterAbove()
        {
            int corr = (-3 << 8) | (int)EventsCEE.ceJrnCorrTime_SEC;
            Assert.Equal(string.Format(Resources.EventsCEEJrnCorrTime_SEC, -3), corr.GetCEEEventTextByEvent());
            // a type without a parameter matches only with nothing above its byte
            Assert.Equal(Resources.EventsCEEErrTime, ((int)EventsCEE.ceErrTime).GetCEEEventTextByEvent());
            Assert.Equal(string.Empty, ((1 << 8) | (int)EventsCEE.ceErrTime).GetCEEEventTextByEvent());
            Assert.Equal(Resources.EventsCEEErrComPort, ((int)EventsCEE.ceErrComPort).GetCEEStatusTextByEvent());
            Assert.Equal(Resources.EventsCEEOk, 0.GetCEEStatusTextByEvent());
            Assert.Equal(45, ExtensionsDiffTime.GetDiffTimeMinutes(EventsDiffTimeMinutes.Min45));
        }

        [Fact]
        public void AddressesWithMasksAreBuiltAndTakenApart()
        {
            Assert.Equal("192.168.1.5/24", FunctionNetwork.CreateFullIpAddress("192.168.1.5", "255.255.255.0"));
            Assert.Equal("192.168.1.5/16", FunctionNetwork.CreateFullIpAddress("192.168.1.5/8", "/16"));
            Assert.Equal("10.1.0.10/24", FunctionNetwork.CreateFullIpAddress("10.1.0.10", "", "/24"));
            Assert.Equal(string.Empty, FunctionNetwork.ToShortNetmask("255.0.255.0", string.Empty));
            Assert.Equal("255.255.240.0", FunctionNetwork.LongNetmaskFromFullIpAddress("10.0.0.1/20", ""));
            Assert.Equal(20, FunctionNetwork.ShortNetmaskValueFromFullIpAddress("10.0.0.1/20"));
            Assert.Equal("10.0.0.1", FunctionNetwork.GetOnlyIpAddress("10.0.0.1/20"));
            Assert.False(FunctionNetwork.IsValidIPAddress("256.1.1.1"));
            Assert.True(FunctionNetwork.IsSkipIp("0.0.0.0/0"));
            Assert.True(FunctionNetwork.HasHostName("kpr-01"));
            Assert.True(FunctionNetwork.CanIpFor(RouteType.Default, FunctionNetwork.GetRoute(RouteType.Default)));
            Assert.False(FunctionNetwork.CanIpFor(RouteType.Gateway, FunctionNetwork.GetRoute(RouteType.Default)));
            Assert.Equal(new[] { "10.0.0.10", "192.168.1.1" }, FunctionNetwork.OrderedIp(new[] { "192.168.1.1", "10.0.0.10" }));
        }
    }
}
