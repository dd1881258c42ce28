using Melnoro.Common.Maths;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Controllers;
using Xunit;

namespace Melnoro.Tests
{
    public class CommonMathsTests
    {
        [Fact]
        public void StatusWordBitsAreReadAndSetByIndex()
        {
            int status = 0;
            BitOperations.UpdateMaskByValue(ref status, 3, true);
            BitOperations.UpdateMaskByValue(ref status, 31, true);
            Assert.True(BitOperations.GetBitValueByIndex(status, 3));
            Assert.True(BitOperations.GetBitValueByIndex(status, 31));
            Assert.False(BitOperations.GetBitValueByIndex(status, 2));
            Assert.False(BitOperations.GetBitValueByIndex(status, -1));
            Assert.Equal(status, BitOperations.UpdatedMaskByValue(status, 40, false));
        }

        [Fact]
        public void ControllerStatusWordIsDecodedFromItsBitFields()
        {
            var status = new ControllerCommonStatus();
            // bits 8..11 = 1 (at work), bits 0..2 = 2 (from KP), bit 17 data transfer, bit 26 fault
            status.SetData((1u << 8) | 2u | (1u << 17) | (1u << 26));
            Assert.Equal(KP_CommonStatus_ControllerStatus.AtWork, status.Status);
            Assert.Equal(KP_CommonStatus_TimeSynchronization.FromKP, status.TimeSynchronization);
            Assert.True(status.IsDataTransferAllowed);
            Assert.True(status.HasFaultController);
            Assert.True(status.HasAnyFault);
            Assert.True(status.IsMainRole);

            // The role bit is inverted: standby sets bit 15, the rest of the word stays.
            status.SetStateInfo(false);
            Assert.False(status.IsMainRole);
            Assert.Equal((1u << 8) | 2u | (1u << 17) | (1u << 26) | (1u << 15), status.CommonStatus);
        }
    }
}
