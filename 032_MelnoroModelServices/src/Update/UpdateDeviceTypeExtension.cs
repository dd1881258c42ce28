using System;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.Services.Update
{
    /// <summary>
    /// Helpers for matching firmware update package types to telemetry controllers.
    /// </summary>
    public static class UpdateDeviceTypeExtension
    {
        /// <summary>
        /// Any name that does not parse, upper-cased, as an enum member yields Undefined; a null
        /// name throws on ToUpper.
        /// </summary>
        public static UpdateDeviceType GetType(string nameType)
        {
            var result = UpdateDeviceType.Undefined;
            UpdateDeviceType updateDevice;
            if (Enum.TryParse(nameType.ToUpper(), out updateDevice))
            {
                result = updateDevice;
            }
            return result;
        }

        /// <summary>
        /// Only RP software controllers support any update; a type not listed in the switch keeps
        /// that result and is accepted.
        /// </summary>
        public static bool IsSupportUpdateType(this Melnoro.Model.KP.Controller kp, UpdateDeviceType type)
        {
            var result = kp.SoftwareType == KP_Software.RP;
            if (!result)
            {
                return result;
            }
            switch (type)
            {
                case UpdateDeviceType.MP_I486:
                    result = kp.ModificationType == KP_Modif._400 || kp.ModificationType == KP_Modif._401 || kp.ModificationType == KP_Modif._402 || kp.ModificationType == KP_Modif._403;
                    break;
                case UpdateDeviceType.KPR_ARMV5:
                    // Modification 105 is split by the GSM capability, so a given controller
                    // matches exactly one of the two ARMv5 types.
                    result = kp.ModificationType == KP_Modif._105 && !kp.IsSupportCapability(KP_Capabilities.CapSIM_GSM1);
                    break;
                case UpdateDeviceType.KPR_ARMV5_GSM:
                    result = kp.ModificationType == KP_Modif._105 && kp.IsSupportCapability(KP_Capabilities.CapSIM_GSM1);
                    break;
                case UpdateDeviceType.KPR_ARMV7:
                    result = kp.ModificationType == KP_Modif._107;
                    break;
                default: break;
            }
            return result;
        }
    }
}
