/*
 * Declares Encode overloads for string or byte data with a string or byte key, each taking an
 * isParallel flag that defaults to false.
 */
namespace Melnoro.CfgFiles.Common.CryptoAlgorithms
{
    public interface IEncryptable
    {
        string Encode(string data, string key, bool isParallel=false);
        byte[] Encode(byte[] data, string key, bool isParallel = false);
        byte[] Encode(byte[] data, byte[] key, bool isParallel = false);
    }

}
