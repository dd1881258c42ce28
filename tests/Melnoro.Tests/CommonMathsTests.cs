using Melnoro.Common.Maths;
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
    }
}
