/*
 * Works out the controller software generation, either from the operating system and device type
 * or from a number stored directly in a project file.
 */
using System;
using Melnoro.IKPBasis;

namespace Melnoro.IKPBasis.KP
{
    // Версии ПО
    public static class KP_SoftwareVersionExtensions
    {
        // получение версии ПО по информации об устройстве
        public static KP_Software GetSoftwareVersionFromDeviceInfo(this KP_System systemDevice, KP_Modif typeDevice)
        {
            // Any system other than QNX425 is taken as 2xx/3xx/15xx software, whatever the device.
            if (systemDevice != KP_System.QNX425) return KP_Software.Version_2xx_3xx_15xx;
            
            // On QNX425 a KPR device means the 07xx-09xx generation.
            if (typeDevice == KP_Modif.KPR) return KP_Software.Version_07xx_09xx;

            // On QNX425 an MP-group device means 14xx.
            if (typeDevice.Group() == KP_Group.MP) return KP_Software.Version_14xx;
            
            // Every other QNX425 device is Unknown.
            return KP_Software.Unknown;
        }

        // получение версии ПО по номеру ПО (который мы хранили в "прямом" виде в mpx)
        public static KP_Software GetSoftwareVersionFromNumberDirectly(this int Version)
        {
            // An integer that is not a defined member is replaced by Unknown before the cast, and
            // a defined member without a case below also ends up as Unknown.
            var actualValue = Enum.IsDefined(typeof(KP_SoftwareDirectly), Version) ? Version : (int)KP_SoftwareDirectly.Unknown;
            
            var softDirectly = (KP_SoftwareDirectly)actualValue;
            switch (softDirectly)
            {
                case KP_SoftwareDirectly.Version_14xx:          return KP_Software.Version_14xx;
                case KP_SoftwareDirectly.Version_2xx_3xx_15xx:  return KP_Software.Version_2xx_3xx_15xx;
                default:                                        return KP_Software.Unknown;
            }
        }
    }
}
