/*
 * Reads or writes an object's byte data by id, returning ints.
 */
using System.ServiceModel;

namespace Valnevia.OPC.Plugin.Om.ObroTia
{
    public interface IHostUtils
    {
        int ReadObjectData(int id, out byte[] data);
        int WriteObjectData(int id, byte[] data);
    }
}
