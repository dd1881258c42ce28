/*
 * Maps device type names to UpdateDeviceType and decides whether a controller can take a given
 * update type. That decision checks the software type first, then the modification and, for ARMv5,
 * the GSM capability.
 */
using System;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.Services.Update
{
    public static class UpdateDeviceTypeExtension
    {
        public static UpdateDeviceType GetType(string nameType)
        {
            // Names are upper-cased before the case-sensitive Enum.TryParse, so "kpr_armv7"
            // matches KPR_ARMV7, and anything that fails to parse gives Undefined. A numeric
            // string parses as that enum value even when no member has it, and a null name throws
            // on ToUpper.
            var result = UpdateDeviceType.Undefined;
            UpdateDeviceType updateDevice;
            if (Enum.TryParse(nameType.ToUpper(), out updateDevice))
            {
                result = updateDevice;
            }
            return result;
        }

        /// <summary>
        /// Only controllers with the V2.x/V3.x/V15.x software (all Linux ones) support any update; a type not listed in the switch keeps
        /// that result and is accepted.
        /// </summary>
        public static bool IsSupportUpdateType(this Melnoro.Model.KP.Controller kp, UpdateDeviceType type)
        {
            var result = kp.SoftwareType == KP_Software.Version_2xx_3xx_15xx;
            if (!result)
            {
                return result;
            }
            switch (type)
            {
                case UpdateDeviceType.MP_I486:
                    // MP_I486 needs one of the four MP_04 modifications.
                    result = kp.ModificationType == KP_Modif.MP_04_00 || kp.ModificationType == KP_Modif.MP_04_01 || kp.ModificationType == KP_Modif.MP_04_02 || kp.ModificationType == KP_Modif.MP_04_03;
                    break;
                case UpdateDeviceType.KPR_ARMV5:
                    // Both ARMv5 types need KPR_01M_v5 and are told apart by the GSM SIM
                    // capability, so exactly one of them matches such a controller.
                    result = kp.ModificationType == KP_Modif.KPR_01M_v5 && !kp.IsSupportCapability(KP_Capabilities.CapSIM_GSM1);
                    break;
                case UpdateDeviceType.KPR_ARMV5_GSM:
                    result = kp.ModificationType == KP_Modif.KPR_01M_v5 && kp.IsSupportCapability(KP_Capabilities.CapSIM_GSM1);
                    break;
                case UpdateDeviceType.KPR_ARMV7:
                    result = kp.ModificationType == KP_Modif.KPR_01M_v7;
                    break;
                default: break;
            }
            return result;
        }
    }
}
