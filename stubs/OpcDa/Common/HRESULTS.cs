// Stand-in for the HRESULT helpers of the OPC DA client wrapper (OPC.Common), with the codes the
// stand-in server gives.
namespace OPC.Common
{
    public static class HRESULTS
    {
        public const int S_OK = 0;
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int OPC_E_INVALIDHANDLE = unchecked((int)0xC0040001);
        public const int OPC_E_BADTYPE = unchecked((int)0xC0040004);
        public const int OPC_E_UNKNOWNITEMID = unchecked((int)0xC0040007);
        public const int OPC_E_INVALID_PID = unchecked((int)0xC0040203);

        public static bool Succeeded(int hr)
        {
            return hr >= 0;
        }

        public static bool Failed(int hr)
        {
            return hr < 0;
        }
    }
}
