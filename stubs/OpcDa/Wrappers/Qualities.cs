// Stand-in for the OPC quality helpers of the OPC DA client library (OPC.Wrappers.Qualities).
namespace OPC.Wrappers
{
    public static class Qualities
    {
        /// <summary>The quality bits (0xC0) say good.</summary>
        public static bool IsGood(short quality)
        {
            return (quality & 0xC0) == 0xC0;
        }
    }
}
