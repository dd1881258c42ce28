namespace Kaitai
{
    /// <summary>
    /// Defines an interface for custom decoders for user-defined types in KSY
    /// </summary>
    public interface CustomDecoder
    {
        /// <summary>
        /// Custom decoder function
        /// </summary>
        /// <param name="src">Encoded source byte array at input </param>
        /// <returns>The decoded byte array</returns>
        byte[] Decode(byte[] src);
    }
}
