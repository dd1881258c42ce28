/*
 * Groups five independent permission switches into one value type.
 */
namespace Melnoro.Logic.KP
{
    public struct AllowFunction
    {
        public bool UpdateSoftware;
        public bool UpdateSystem;
        public bool Configuration;
        public bool DataOutput;
        public bool QueryDataCurrent;
    }
}
