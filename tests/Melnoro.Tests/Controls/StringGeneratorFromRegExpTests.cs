using System.Threading.Tasks;
using GARRIREL;
using Xunit;

namespace Melnoro.Tests.Controls
{
    /// <summary>
    /// GARRIREL StringGeneratorFromRegExp: whether a partial input can still be completed to a match of the pattern.
    /// </summary>
    public class StringGeneratorFromRegExpTests
    {
        [Theory]
        [InlineData(@"^a\}$", "a")]
        [InlineData(@"^\{x\}$", "{")]
        [InlineData(@"^a\[b$", "a")]
        [InlineData(@"^\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}$", "1")]
        public void EscapedBracesAndCountRangesEndAndMatch(string pattern, string typed)
        {
            var run = Task.Run(() => new StringGeneratorFromRegExp().IsAnyMatch(typed, pattern));
            Assert.True(run.Wait(5000), "IsAnyMatch did not return");
            Assert.True(run.Result);
        }
    }
}
