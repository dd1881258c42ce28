/*
 * Range checks and name-based mappings for the data-type enums. Each IsValid accepts only values
 * strictly between that enum's Invalid and Max, so undefined casts, Invalid, Max and members after
 * Max all fail. GetType maps analog or discrete types onto IU_TData by matching names, since the
 * numbers differ; inputs without a match fall back to Bool or Float.
 */
using System;

namespace Melnoro.IKPBasis.ASUTP
{
    public static class TypeDataDiscreteConvertion
    {
        public static bool IsValid(IU_Discrete_TData tData)
        {
            // Example: Bool2b (11) passes because 11 < 12, while IU_DISCRETE_TDATA_TS (13) fails.
            return (int) tData > (int) IU_Discrete_TData.Invalid &&
                   (int) tData < (int) IU_Discrete_TData.Max;
        }
    }

    public static class TypeDataAnalogConvertion
    {
        public static bool IsValid(IU_Analog_TData tData)
        {
            return (int) tData > (int)IU_Analog_TData.Invalid &&
                   (int)tData < (int)IU_Analog_TData.Max;
        }
    }

    public static class TypeDataConvertion
    {
        public static bool IsValid(IU_TData tData)
        {
            // DTS (18) and every later member fail here because they sit above Max (17).
            return (int)tData > (int)IU_TData.Invalid &&
                   (int)tData < (int)IU_TData.Max;
        }

        public static IU_TData GetType(IU_Discrete_TData tData)
        {
            switch (tData)
            {
                case IU_Discrete_TData.Bool:
                    return IU_TData.Bool;
                case IU_Discrete_TData.Bool2b:
                    return IU_TData.Bool2b;
                // Invalid, Max and the TS members also map to Bool, so invalid discrete input
                // never yields IU_TData.Invalid.
                default:
                    return IU_TData.Bool;
            }
        }
        public static IU_TData GetType(IU_Analog_TData tData)
        {
            switch (tData)
            {
                case IU_Analog_TData.Char:
                    return IU_TData.Char;
                case IU_Analog_TData.Double:
                    return IU_TData.Double;
                case IU_Analog_TData.Float:
                    return IU_TData.Float;
                case IU_Analog_TData.Int16:
                    return IU_TData.Int16;
                case IU_Analog_TData.Int32:
                    return IU_TData.Int32;
                // Invalid stays Invalid here, unlike in the discrete overload.
                case IU_Analog_TData.Invalid:
                    return IU_TData.Invalid;
                case IU_Analog_TData.String:
                    return IU_TData.String;
                case IU_Analog_TData.UChar:
                    return IU_TData.UChar;
                case IU_Analog_TData.UInt16:
                    return IU_TData.UInt16;
                case IU_Analog_TData.UInt32:
                    return IU_TData.UInt32;
                // Long is the one case whose target name differs: it becomes Int64.
                case IU_Analog_TData.Long:
                    return IU_TData.Int64;
                // Max, IU_ANALOG_TDATA_F16NUM and undefined numbers become Float.
                default:
                    return IU_TData.Float;
            }
        }
    }

    /// <summary>
    /// Capability bits are held in a 64-bit long because Signaling is bit 31 (2147483648), beyond a
    /// positive int; ASKUE and AdrITKSN fill bits 5 and 6, and bits 10, 11, 19, 21 and 27 are
    /// unused.
    /// </summary>
    [Flags]
    public enum IU_Capabilities : long
    {
        None = 0,
        OscillogramsIU = 1 << 0,
        Energy = 1 << 1,
        Asutp = 1 << 2,
        Accounting = 1 << 3,
        JournalsIU = 1 << 4,
        OriginAdrHiadr = 1 << 7,
        SPARK = 1 << 8,
        IEC61850 = 1 << 9,
        ASKUE = 32,
        AdrITKSN = 64,
        DATA_CHART = 4096,
        IEC104 = 8192,
        IU_Common = 16384,
        IU_CyclicEvents = 32768,
        IU_Input = 65536,
        IU_OscList = 131072,
        IU_Supports_Channel_Configuration = 262144,
        IU_Supports_DFC = 1048576,
        IU_Supports_OPC_Configuration = 4194304,
        IU_Supports_TimeTag = 8388608,
        IU_Supports_TimeTransformations = 16777216,
        Measuring = 33554432,
        Metering = 67108864,
        PeriodicRequest = 268435456,
        RelayProtection = 536870912,
        Request = 1073741824,
        Signaling = 2147483648,
    }
}
