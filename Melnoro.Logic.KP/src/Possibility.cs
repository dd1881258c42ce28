/*
 * Reports what a controller supports, based on its system, controller type and interfaces. The
 * default IEC addressing comes from the controller type. The connection modes come from the
 * system. The allowed functions combine the system, the chosen connection mode and the addressing.
 * System lookup and naming by serial number are delegated to the identification layer, and the
 * interface totals count the controller's interfaces by type.
 */
using System;
using System.Collections.Generic;
using Melnoro.Function.KP;
using Melnoro.IKPBasis.Identification;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;

namespace Melnoro.Logic.KP
{
    public class Possibility
    {
        /// <summary>
        /// The CP check runs first, so a controller that is both CP and MP gets Cp2.
        /// </summary>
        public static DefaultProtoAddresing DefaultAddressingIec(Controller kp)
        {
            if (kp.IsCPControllerType())
                return DefaultProtoAddresing.Cp2;
            else if (kp.IsMPControllerType() || kp.IsUSPDControllerType())
                return DefaultProtoAddresing.Mp;
            else
                return DefaultProtoAddresing.Kpr;
        }
        
        /// <summary>
        /// This is an iterator, so an unknown system raises ArgumentOutOfRangeException only when
        /// the result is enumerated, not when the method is called.
        /// </summary>
        public static IEnumerable<KP_Connect> GetAllowConnection(Controller kp)
        {
            switch (kp.System)
            {
                case KP_System.KP:
                    yield return KP_Connect.Normal;
                    yield return KP_Connect.Test;
                    yield return KP_Connect.Cp56;
                    yield return KP_Connect.Service;
                    break;
                case KP_System.KP2:  
                    yield return KP_Connect.Normal;
                    yield return KP_Connect.Test;
                    yield return KP_Connect.LongPause;
                    yield return KP_Connect.Cp56;
                    break;
                case KP_System.KP3:  
                    yield return KP_Connect.Normal;
                    yield return KP_Connect.Test;
                    yield return KP_Connect.LongPause;
                    yield return KP_Connect.Direct;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Software and system updates are allowed in every case. A KP system also gets
        /// configuration, data output and current queries whatever the connection mode. KP2 and KP3
        /// get output and queries only with Test or Normal connections, and configuration only when
        /// addressing is also Kpr; for example, KP3 with LongPause allows only the updates. Unlike
        /// GetAllowConnection, an unknown system throws at once.
        /// </summary>
        public static AllowFunction GetAllowFunction(Controller kp, KP_Connect connect, DefaultProtoAddresing addressing)
        {
            var result = new AllowFunction() {UpdateSoftware = true, UpdateSystem = true};
            switch (kp.System)
            {
                case KP_System.KP:
                    result.Configuration = true;
                    result.DataOutput = true;
                    result.QueryDataCurrent = true;
                    break;
                case KP_System.KP2:
                case KP_System.KP3:
                    if (connect == KP_Connect.Test || connect == KP_Connect.Normal)
                    {
                        result.QueryDataCurrent = true;
                        result.DataOutput = true;

                        if(addressing== DefaultProtoAddresing.Kpr)
                            result.Configuration = true;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return result;
        }

        public static KP_System GetSystem(Controller kp)
        {
            return Melnoro.IKPBasis.Identification.Possibility.GetSystem(kp.ModificationType, kp.SoftwareType);
        }

        /// <summary>
        /// Система контроллера по одной модификации (прошивка еще не прочитана)
        /// </summary>
        public static KP_System GetSystem(KP_Modif modification)
        {
            return Melnoro.IKPBasis.Identification.Possibility.GetSystem(modification, KP_Software.UNDEF);
        }

        public static string NameController(string serial)
        {
            return KPR01M_Versions.GetTypeBySerial(serial);

        }
        /// <summary>
        /// Подсчет числа интерфейсов CAN
        /// </summary>
        public static int TotalCAN(Controller kp)
        {
            // Counts only CAN interfaces; the other totals work the same way for their own
            // interface type.
            return kp.Interfaces<InterfaceCAN>().Length;
        }

        /// <summary>
        /// Подсчет числа интерфейсов RS485
        /// </summary>
        public static int TotalRS485(Controller kp)
        {
            return kp.Interfaces<InterfaceRS485>().Length;
        }

        /// <summary>
        /// Подсчет числа интерфейсов RS232
        /// </summary>
        public static int TotalRS232(Controller kp)
        {
            return kp.Interfaces<InterfaceRS232>().Length;
        }

        /// <summary>
        /// Подсчет числа интерфейсов LAN
        /// </summary>
        public static int TotalLAN(Controller kp)
        {
            return kp.InterfacesLan().Length;
        }
    }
}
