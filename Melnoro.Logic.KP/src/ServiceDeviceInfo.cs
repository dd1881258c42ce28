/*
 * Reads a remote device's identification data through an IEC 60870 client facade, decodes it into
 * a DeviceInfo value and writes that value into a Controller. The main path has three steps.
 * ReadDeviceInfo polls every address in DeviceInfoIECAddresses into a dictionary keyed by address.
 * LoadDeviceInfoFrom decodes that dictionary. GetDeviceInfo runs "uname -a" over the console when
 * the decoded type stays unknown. ApplyDeviceParameters and ApplyDeviceInfo copy the result into
 * the controller's configuration, hot standby settings and stored capabilities. A second path,
 * LoadDeviceInfo with the Read* methods, reads the same addresses one by one through the client.
 * The static address table is the one source of addresses for both paths.
 */
using lib60870;
using lib60870.CS101;
using NLog;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.Identification;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP.Identification;
using Melnoro.Model.Iec870;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Grid;

namespace Melnoro.Logic.KP
{
    public class ServiceDeviceInfo
    {
        /// <summary>
        /// Used by every instance method for register reads and console commands; the static
        /// decoding helpers never touch it.
        /// </summary>
        private readonly IIec870Facade _iecClient;
        /// <summary>
        /// Only CTS_ETH64 changes behaviour: ReadDeviceInfo then skips the addresses for which
        /// IsQNXAddress holds.
        /// </summary>
        private readonly KP_EthernetConnectionType _connectionType;

        /// <summary>
        /// The connection type defaults to LAN_KDU, which ReadDeviceInfo treats like any other type
        /// that is not CTS_ETH64.
        /// </summary>
        public ServiceDeviceInfo(IIec870Facade iecClient, KP_EthernetConnectionType connectionType = KP_EthernetConnectionType.LAN_KDU)
        {
            _iecClient = iecClient;
            _connectionType = connectionType;
        }

        #region structures

        /// <summary>
        /// A value type, so each assignment or argument is a copy; the console fallback in
        /// GetDeviceInfo edits its own copy and returns it. In default(DeviceInfo) the strings are
        /// null, the numbers are zero and CodeResult is its first member.
        /// </summary>
        public struct DeviceInfo
        {
            public KP_Modif TypeDevice;
            public KP_System System;
            public ESWFunctions SWFunctions;
            /// <summary>
            /// Stays at UnsuportedAddressMode, the first enum member and therefore the default,
            /// unless the full decode or the console fallback sets it.
            /// </summary>
            public Result CodeResult;
            public string NameDevice;
            public string SerialNumber;
            public Version VerSoftware;
            public string DateSystem;
            public string MacAddress;
            public string MacAddress2;
            public string MacAddress3;
            public bool ActivityHotReserve;
            public KitNumber NumberInHotReserve;
            public string ConnectionFirstHostname;
            public string ConnectionSecondHostname;
            /// <summary>
            /// Both disk fields come from uint registers cast to int, so a raw value above
            /// int.MaxValue wraps to a negative number in the default unchecked context.
            /// </summary>
            public int DiskFullBytes;
            public int DiskFreeBytes;

            /// <summary>
            /// FullyInformation is set after the register-based decode; ConsoleInformation is set
            /// when the type was found only through "uname -a".
            /// </summary>
            public enum Result
            {
                UnsuportedAddressMode,
                ConsoleInformation,
                FullyInformation
            }

            /// <summary>
            /// GetDeviceInfo uses this to decide whether to try the console fallback.
            /// </summary>
            public bool IsUnknownDevice
            {
                get { return TypeDevice == KP_Modif.Unknown; }
            }

            /// <summary>
            /// Keys of DeviceInfoIECAddresses. ReadInfoValueTo has a case for every member and
            /// picks the read width by member.
            /// </summary>
            public enum DeviceInfoValueType
            {
                CommonTypeDevice,
                VersionSoftwareUSPD,
                TypeDeviceControllerKPR,
                FirmwareFunctionsKPR,
                TypeDeviceControllerUSPD,
                FirmwareFunctionsUSPD,
                FactoryNumHiKPR,
                FactoryNumLoKPR,
                FirmwareVersionKPR,
                FirmwareDateKPR,
                FirmwareBuildKPR,
                SystemDateKPR,
                MacAddrHiKPR,
                MacAddrLoKPR,
                MacAddr2HiKPR,
                MacAddr2LoKPR,
                MacAddr3HiKPR,
                MacAddr3LoKPR,
                SubTypeDeviceKPR,
                HS_EnableKPR,
                HS_NumberMpKPR,
                HS_LinkIpMp1KPR,
                HS_LinkIpMp2KPR,
                DiskFreeKPR,
                DiskFullKPR
            }
        }

        #endregion structures

        #region fields

        /// <summary>
        /// Maps each value type to its information object address. CommonTypeDevice and
        /// TypeDeviceControllerUSPD share one address, so ReadDeviceInfo reads it twice, once
        /// plainly and once through interrogation group 16, and the later write replaces the
        /// earlier one in the result dictionary.
        /// </summary>
        public static Dictionary<DeviceInfo.DeviceInfoValueType, uint> DeviceInfoIECAddresses = new Dictionary<DeviceInfo.DeviceInfoValueType, uint>
        {
            {DeviceInfo.DeviceInfoValueType.CommonTypeDevice, 9984},
            {DeviceInfo.DeviceInfoValueType.VersionSoftwareUSPD, 7},
            {DeviceInfo.DeviceInfoValueType.TypeDeviceControllerKPR, 0x586},
            {DeviceInfo.DeviceInfoValueType.FirmwareFunctionsKPR, 0x585},
            {DeviceInfo.DeviceInfoValueType.TypeDeviceControllerUSPD, 9984},
            {DeviceInfo.DeviceInfoValueType.FirmwareFunctionsUSPD, 319},
            {DeviceInfo.DeviceInfoValueType.FactoryNumHiKPR, 0x591},
            {DeviceInfo.DeviceInfoValueType.FactoryNumLoKPR, 0x580},
            {DeviceInfo.DeviceInfoValueType.FirmwareVersionKPR, 0x581},
            {DeviceInfo.DeviceInfoValueType.FirmwareDateKPR, 0x582},
            {DeviceInfo.DeviceInfoValueType.FirmwareBuildKPR, 0x583},
            {DeviceInfo.DeviceInfoValueType.SystemDateKPR, 0x584},
            {DeviceInfo.DeviceInfoValueType.MacAddrHiKPR, 0x599},
            {DeviceInfo.DeviceInfoValueType.MacAddrLoKPR, 0x59A},
            {DeviceInfo.DeviceInfoValueType.MacAddr2HiKPR, 0x5BA},
            {DeviceInfo.DeviceInfoValueType.MacAddr2LoKPR, 0x5BB},
            {DeviceInfo.DeviceInfoValueType.MacAddr3HiKPR, 0x5BC},
            {DeviceInfo.DeviceInfoValueType.MacAddr3LoKPR, 0x5BD},
            {DeviceInfo.DeviceInfoValueType.SubTypeDeviceKPR, 0x57D},
            {DeviceInfo.DeviceInfoValueType.HS_EnableKPR, 0xF79},
            {DeviceInfo.DeviceInfoValueType.HS_NumberMpKPR, 0xF78},
            {DeviceInfo.DeviceInfoValueType.HS_LinkIpMp1KPR, 0xF83},
            {DeviceInfo.DeviceInfoValueType.HS_LinkIpMp2KPR, 0xF84},
            {DeviceInfo.DeviceInfoValueType.DiskFreeKPR, 0x597},
            {DeviceInfo.DeviceInfoValueType.DiskFullKPR, 0x596}
        };

        #endregion
        /// <summary>
        /// True only for VersionSoftwareUSPD; ReadDeviceInfo skips that address on CTS_ETH64
        /// connections.
        /// </summary>
        public static bool IsQNXAddress(DeviceInfo.DeviceInfoValueType type)
        {
            if (type == DeviceInfo.DeviceInfoValueType.VersionSoftwareUSPD)
                return true;
            return false;
        }

        /// <summary>
        ///     Получение списка адресов функционала из многоформат. версии ПО
        /// <para>Вернет адреса для определенного кросс-адресации, если он указан в Аргументе</para>
        /// </summary>
        /// <param name="intendedAddressingType">Кросс-адресация для расширения хранилища адресов</param>
        /// <returns></returns>
        public static Dictionary<int, TypeSurvey> GetFirmwareFunctionsAddresses(DefaultProtoAddresing intendedAddressingType = DefaultProtoAddresing.WithoutDef)
        {
            // With WithoutDef both firmware-function addresses are returned, so a caller can
            // survey both layouts at once.
            if (intendedAddressingType == DefaultProtoAddresing.WithoutDef)
                return new Dictionary<int, TypeSurvey>
                    {
                        { (int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.FirmwareFunctionsUSPD], TypeSurvey.RG },
                        { (int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.FirmwareFunctionsKPR], TypeSurvey.RG }
                    };

            // For a concrete addressing only one address is returned: the USPD address for KP107,
            // the KPR address for every other value.
            return new Dictionary<int, TypeSurvey>
                    {
                    {
                        (int)(intendedAddressingType == DefaultProtoAddresing.KP107
                            ? DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.FirmwareFunctionsUSPD]
                            : DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.FirmwareFunctionsKPR]), TypeSurvey.RG
                    }
                };
        }

        #region common funcs
        /// <summary>
        /// Each of the three lookups returns null on its own failure: IsNullOrEmpty holds for the
        /// dictionary, the type is missing from the address table, or no value was read at that
        /// address.
        /// </summary>
        public static bool? GetBoolFrom(Dictionary<int, ParamVariant> parameters, DeviceInfo.DeviceInfoValueType type)
        {
            bool? result = null;
            if (parameters.IsNullOrEmpty())
                return result;

            uint iecAddr;
            if (!DeviceInfoIECAddresses.TryGetValue(type, out iecAddr))
                return result;

            ParamVariant par;
            if (!parameters.TryGetValue((int)iecAddr, out par))
                return result;

            result = par.ToBool();
            return result;
        }

        /// <summary>
        /// The value goes through ParamVariant's text form, so anything that does not parse as an
        /// unsigned 32-bit integer, a bool for example, also yields null.
        /// </summary>
        public static uint? GetUInt32From(Dictionary<int, ParamVariant> parameters, DeviceInfo.DeviceInfoValueType type)
        {
            uint? result = null;
            if (parameters.IsNullOrEmpty())
                return result;

            uint iecAddr;
            if (!DeviceInfoIECAddresses.TryGetValue(type, out iecAddr))
                return result;

            ParamVariant par;
            if (!parameters.TryGetValue((int)iecAddr, out par))
                return result;

            uint value;
            // uint.TryParse rejects negative or out-of-range text, and result then stays null.
            if (uint.TryParse(par.ToString(), out value))
                result = value;

            return result;
        }

        /// <summary>
        /// Same lookup as GetUInt32From, but the parse is to ushort: a stored 70000 fails the parse
        /// and yields null instead of being truncated.
        /// </summary>
        public static ushort? GetUInt16From(Dictionary<int, ParamVariant> parameters, DeviceInfo.DeviceInfoValueType type)
        {
            ushort? result = null;
            if (parameters.IsNullOrEmpty())
                return result;

            uint iecAddr;
            if (!DeviceInfoIECAddresses.TryGetValue(type, out iecAddr))
                return result;

            ParamVariant par;
            if (!parameters.TryGetValue((int)iecAddr, out par))
                return result;

            ushort value;
            if (ushort.TryParse(par.ToString(), out value))
                result = value;

            return result;
        }

        /// <summary>
        /// Casts the raw 16-bit value at the common type address straight to ETypeDevice; a missing
        /// or unparsable value gives EMPTY.
        /// </summary>
        public static ETypeDevice GetTypeDeviceFrom(Dictionary<int, ParamVariant> parameters)
        {
            var device = GetUInt16From(parameters, DeviceInfo.DeviceInfoValueType.CommonTypeDevice);
            return device.HasValue ? (ETypeDevice)device.Value : ETypeDevice.EMPTY;
        }

        /// <summary>
        /// Passes the raw value to LoadVersionSoftwareQnx, which returns null when nothing was
        /// read.
        /// </summary>
        public static Version GetVersionSoftwareQnxFrom(Dictionary<int, ParamVariant> parameters)
        {
            var versionPD = GetUInt16From(parameters, DeviceInfo.DeviceInfoValueType.VersionSoftwareUSPD);

            return LoadVersionSoftwareQnx(versionPD);
        }

        /// <summary>
        /// KP107 reads the USPD type address, every other addressing the KPR one. Both were filled
        /// through interrogation group 16 by ReadInfoValueTo.
        /// </summary>
        public static ETypeDevice GetTypeDeviceOnLinux(Dictionary<int, ParamVariant> parameters, DefaultProtoAddresing intendedAddressingType)
        {
            var key = intendedAddressingType == DefaultProtoAddresing.KP107
                ? DeviceInfo.DeviceInfoValueType.TypeDeviceControllerUSPD
                : DeviceInfo.DeviceInfoValueType.TypeDeviceControllerKPR;
            var type = GetUInt16From(parameters, key);
            return type.HasValue ? (ETypeDevice)type.Value : ETypeDevice.EMPTY;
        }

        /// <summary>
        /// Copies any IDictionary into a Dictionary so that the overload below can use the typed
        /// helpers; an empty or null input short-circuits to Unknown.
        /// </summary>
        public static ESWFunctions GetFirmwareFunctions(IDictionary<int, ParamVariant> parameters, DefaultProtoAddresing intendedAddressingType = DefaultProtoAddresing.WithoutDef)
        {
            if (parameters.IsNullOrEmpty())
                return ESWFunctions.Unknown;

            // Both arguments are passed, so overload resolution picks the Dictionary overload
            // below, not this one again.
            return GetFirmwareFunctions(new Dictionary<int, ParamVariant>(parameters), intendedAddressingType);
        }

        /// <summary>
        /// A missing or unparsable value gives ESWFunctions.Unknown. The uint is cast through int,
        /// so the flag bits keep their pattern.
        /// </summary>
        public static ESWFunctions GetFirmwareFunctions(Dictionary<int, ParamVariant> parameters, DefaultProtoAddresing intendedAddressingType)
        {
            uint? funcPD = null;

            if (intendedAddressingType == DefaultProtoAddresing.WithoutDef)
            {
                // With no addressing known, each enum value from KP101 to KP107 is tried in order.
                // KP107 maps to the USPD address and every other value to the KPR address, so the
                // KPR value wins whenever it is present and the USPD value is the fallback.
                for (var addr = DefaultProtoAddresing.KP101; addr <= DefaultProtoAddresing.KP107; addr++)
                {
                    var key1 = addr == DefaultProtoAddresing.KP107
                        ? DeviceInfo.DeviceInfoValueType.FirmwareFunctionsUSPD
                        : DeviceInfo.DeviceInfoValueType.FirmwareFunctionsKPR;
                    funcPD = GetUInt32From(parameters, key1);
                    if (funcPD != null)
                        break;
                }
            }
            else
            {
                var key = intendedAddressingType == DefaultProtoAddresing.KP107
                    ? DeviceInfo.DeviceInfoValueType.FirmwareFunctionsUSPD
                    : DeviceInfo.DeviceInfoValueType.FirmwareFunctionsKPR;
                funcPD = GetUInt32From(parameters, key);
            }

            // When no value was found at the tried addresses, Unknown is returned and
            // LoadDeviceInfoFrom then leaves SWFunctions at its default.
            return funcPD.HasValue ? (ESWFunctions)(int)funcPD.Value : ESWFunctions.Unknown;
        }

        /// <summary>
        /// The high part is checked first, so an absent high value returns an empty string without
        /// reading the low one; an absent low value also gives empty, through the nullable
        /// overload.
        /// </summary>
        public static string GetSerialNumber(Dictionary<int, ParamVariant> parameters)
        {
            var numHi = GetUInt32From(parameters, DeviceInfo.DeviceInfoValueType.FactoryNumHiKPR);
            if (numHi == null)
                return string.Empty;

            var numLo = GetUInt32From(parameters, DeviceInfo.DeviceInfoValueType.FactoryNumLoKPR);
            return GetSerialNumber(numHi, numLo);
        }



        /// <summary>
        /// All three parts are required: a missing version, date or build makes the whole result
        /// null. Only the calendar date of the firmware timestamp is kept.
        /// </summary>
        public static Version GetVersionSoftwareLinux(Dictionary<int, ParamVariant> parameters)
        {
            var firmwareVersion = GetUInt32From(parameters, DeviceInfo.DeviceInfoValueType.FirmwareVersionKPR);
            if (firmwareVersion == null)
                return null;

            var firmwareDate = GetUInt32From(parameters, DeviceInfo.DeviceInfoValueType.FirmwareDateKPR);
            if (firmwareDate == null)
                return null;
            // The register holds a Unix timestamp; Date drops the time of day, so 1700000000
            // becomes midnight of that day.
            var date = FunctionTime.ConvertFromUnixTimestamp(firmwareDate.Value).Date;

            var firmwareBuild = GetUInt32From(parameters, DeviceInfo.DeviceInfoValueType.FirmwareBuildKPR);
            if (firmwareBuild == null)
                return null;

            var linuxVersion = new KP_LinuxFirmwareVersion(firmwareVersion.Value, firmwareBuild.Value, date);
            return linuxVersion.GetVersion();
        }

        /// <summary>
        /// Returns null, not an empty string, when the value is absent; ApplyDeviceInfo copies that
        /// null into FactoryID.
        /// </summary>
        public static string GetVersionSystem(Dictionary<int, ParamVariant> parameters)
        {
            var rawData   = GetUInt32From(parameters, DeviceInfo.DeviceInfoValueType.SystemDateKPR);
            if (rawData == null)
                return null;
            var systemDate = FunctionTime.ConvertFromUnixTimestamp(rawData.Value).Date;
            // ToShortDateString formats with the current culture, so the same device date gives
            // different text on differently configured machines.
            return systemDate.ToShortDateString();
        }

        public static string GetMacAddress1(Dictionary<int, ParamVariant> parameters)
        {
            return GetMacAddress(parameters, DeviceInfo.DeviceInfoValueType.MacAddrHiKPR, DeviceInfo.DeviceInfoValueType.MacAddrLoKPR);
        }

        public static string GetMacAddress2(Dictionary<int, ParamVariant> parameters)
        {
            return GetMacAddress(parameters, DeviceInfo.DeviceInfoValueType.MacAddr2HiKPR, DeviceInfo.DeviceInfoValueType.MacAddr2LoKPR);
        }

        public static string GetMacAddress3(Dictionary<int, ParamVariant> parameters)
        {
            return GetMacAddress(parameters, DeviceInfo.DeviceInfoValueType.MacAddr3HiKPR, DeviceInfo.DeviceInfoValueType.MacAddr3LoKPR);
        }

        /// <summary>
        /// Joins the two 32-bit halves as hex. Each half is at least two digits from "X2" and is
        /// then left-padded to four. Example: hi 0x1A gives "1A" and is padded to "001A"; lo
        /// 0x2B3C4D5E gives eight digits and is left alone; the result is "001A2B3C4D5E".
        /// </summary>
        public static string GetMacAddress(Dictionary<int, ParamVariant> parameters, DeviceInfo.DeviceInfoValueType iecHiType, DeviceInfo.DeviceInfoValueType iecLoType)
        {
            var result = string.Empty;
            var numHi  = GetUInt32From(parameters, iecHiType);
            if (!numHi.HasValue)
                return string.Empty;
            var resultHi = numHi.Value.ToString("X2");
            // resultHi does not change inside the loop, so the bound stays fixed and exactly 4 −
            // length zeros are added, for example two zeros for "1A".
            if (resultHi.Length < 4)
                for (int i = 0; i < (4 - resultHi.Length); i++)
                    result += "0";
            result += resultHi;

            var numLo  = GetUInt32From(parameters, iecLoType);
            // A missing low half discards the high half already built and returns an empty string,
            // so a half-read address is never returned.
            if (!numLo.HasValue)
                return string.Empty;

            var resultLo = numLo.Value.ToString("X2");
            if (resultLo.Length < 4)
                for (int i = 0; i < (4 - resultLo.Length); i++)
                    result += "0";
            result += resultLo;
            return result;
        }

        /// <summary>
        /// A missing value or zero gives an empty suffix. Otherwise the 16-bit value is widened to
        /// four bytes, decoded as code page 1251 and stripped of trailing NULs. Example: 0x4241
        /// gives the bytes 41 42 00 00 on a little-endian machine, which decode to "AB".
        /// </summary>
        public static string GetSubTypeDeviceName(Dictionary<int, ParamVariant> parameters)
        {
            var value = GetUInt16From(parameters, DeviceInfo.DeviceInfoValueType.SubTypeDeviceKPR);
            return value == null || value.Value == 0
                ? string.Empty
                : Encoding.GetEncoding(1251).GetString(BitConverter.GetBytes((uint)value.Value)).TrimEnd('\0');
        }

        public static bool? GetHSEnable(Dictionary<int, ParamVariant> parameters)
        {
            return GetBoolFrom(parameters, DeviceInfo.DeviceInfoValueType.HS_EnableKPR);
        }

        public static ushort? GetHSNumber(Dictionary<int, ParamVariant> parameters)
        {
            return GetUInt16From(parameters, DeviceInfo.DeviceInfoValueType.HS_NumberMpKPR);
        }

        /// <summary>
        /// SecondDevice selects the Mp2 link address and every other kit number selects Mp1. The
        /// raw 32-bit value is formatted through GetIPString; an absent value gives an empty
        /// string.
        /// </summary>
        public static string GetConnectionHostNameFor(KitNumber kit, Dictionary<int, ParamVariant> parameters)
        {
            var key = kit == KitNumber.SecondDevice
                ? DeviceInfo.DeviceInfoValueType.HS_LinkIpMp2KPR
                : DeviceInfo.DeviceInfoValueType.HS_LinkIpMp1KPR;
            var rawAddress = GetUInt32From(parameters, key);
            if (rawAddress == null)
                return string.Empty;

            return rawAddress.Value.GetIPString(true);
        }

        /// <summary>
        /// Returns 0 when the value is absent, so a zero here cannot be told apart from a device
        /// that reports zero.
        /// </summary>
        public static int GetDiskFreeBytes(Dictionary<int, ParamVariant> parameters)
        {
            var mod = GetUInt32From(parameters, DeviceInfo.DeviceInfoValueType.DiskFreeKPR);
            return mod != null ? (int)mod.Value : 0;
        }

        public static int GetDiskFullBytes(Dictionary<int, ParamVariant> parameters)
        {
            var mod = GetUInt32From(parameters, DeviceInfo.DeviceInfoValueType.DiskFullKPR);
            return mod != null ? (int)mod.Value : 0;
        }


        /// <summary>
        /// Decodes a dictionary filled by ReadDeviceInfo without further device I/O. The type comes
        /// first from the common address, then from the Linux controller address, then from the QNX
        /// version nibble. Only a type other than EMPTY or KP04 goes on to the full decode. The
        /// result can still have TypeDevice Unknown; GetDeviceInfo checks for that.
        /// </summary>
        public static DeviceInfo LoadDeviceInfoFrom(Dictionary<int, ParamVariant> parameters, DefaultProtoAddresing intendedAddressingType)
        {
            DeviceInfo retVal = default(DeviceInfo);
            var type = GetTypeDeviceFrom(parameters);
            // A KP04 answers only through the common type address. This branch keeps TypeDevice
            // unknown and fills only VerSoftware.
            retVal.TypeDevice = KP_Modif.Unknown;
            // Because TypeDevice stays Unknown in this branch, GetDeviceInfo sees IsUnknownDevice
            // and goes on to the console probe.
            if (type == ETypeDevice.KP04)
            {
                // конвейер ПК04 для определения версии
                retVal.VerSoftware = GetVersionSoftwareQnxFrom(parameters);
            }
            else
            {
                retVal.TypeDevice = ToTypeDevice(type);
                // A common type that ToTypeDevice cannot map, EMPTY among them, leads to a second
                // try through the Linux controller type read from interrogation group 16.
                if (retVal.TypeDevice == KP_Modif.Unknown)
                {
                    // type is overwritten even when the read gives EMPTY, which makes the early
                    // return below fire when both sources are missing.
                    type = GetTypeDeviceOnLinux(parameters, intendedAddressingType);
                    if (type != ETypeDevice.EMPTY)
                        retVal.TypeDevice = ToTypeDevice(type);
                }
                // Read in every branch except the first KP04 one, so function flags can be present
                // even when the type stays unknown.
                var func = GetFirmwareFunctions(parameters, intendedAddressingType);
                if (func != ESWFunctions.Unknown)
                    retVal.SWFunctions = func;
                if (retVal.TypeDevice == KP_Modif.Unknown)
                {
                    retVal.VerSoftware = GetVersionSoftwareQnxFrom(parameters);
                    // The high nibble of the QNX version, here Version.Major, is compared with 0
                    // and 14. A raw value of 0x05, for example, gives Major 0 and takes this
                    // branch.
                    if (retVal.VerSoftware != null && (retVal.VerSoftware.Major == 0 || retVal.VerSoftware.Major == 14))
                    {
                        // конвейер ПК04 на линуксе для определения версии
                        type = ETypeDevice.KP04;
                        // ToTypeDevice has no case for ETypeDevice.KP04, so TypeDevice stays
                        // Unknown; type becoming KP04 only triggers the early return below.
                        retVal.TypeDevice = ToTypeDevice(type);
                    }
                }

                // KP04 and EMPTY stop here, so no serial, MAC, hot standby or disk values are
                // filled in and CodeResult stays at its default, UnsuportedAddressMode. An unknown
                // type that read as EMPTY leaves TypeDevice Unknown, and GetDeviceInfo
                // uses that to fall back to the console.
                if (type == ETypeDevice.EMPTY || type == ETypeDevice.KP04)
                    return retVal;

                // From here on, TypeDevice can still be Unknown when the Linux type was a value
                // ToTypeDevice does not map and the QNX nibble was neither 0 nor 14.
                retVal.System = Possibility.GetSystem(retVal.TypeDevice);

                retVal.SerialNumber = GetSerialNumber(parameters);
                retVal.VerSoftware = GetVersionSoftwareLinux(parameters);
                retVal.DateSystem = GetVersionSystem(parameters);
                retVal.MacAddress = GetMacAddress1(parameters);
                retVal.MacAddress2 = GetMacAddress2(parameters);
                retVal.MacAddress3 = GetMacAddress3(parameters);

                //проверка наличия модификации по серийнику, если не будет такого серийника то бкдет установлена версия типа совместимости
                retVal.NameDevice = KPR01M_Versions.GetTypeBySerial(retVal.SerialNumber);

                // GetTypeBySerial may find nothing, for example with an empty serial, and then the
                // modification's extended description is used as the name.
                if (string.IsNullOrWhiteSpace(retVal.NameDevice))
                    retVal.NameDevice = retVal.TypeDevice.DescriptionExt();

                // Appends the decoded subtype, for example "-AB", to whichever name was chosen
                // above.
                var subName = GetSubTypeDeviceName(parameters);
                if (!string.IsNullOrWhiteSpace(subName))
                    retVal.NameDevice += "-" + subName;
                // Set before the hot standby and disk values, which are optional and leave their
                // defaults when absent.
                retVal.CodeResult = DeviceInfo.Result.FullyInformation;

                // Hot standby registers are read only for types where IsKPR is false.
                if (!type.IsKPR())
                {
                    var hsEnable = GetHSEnable(parameters);
                    if (hsEnable != null)
                        retVal.ActivityHotReserve = hsEnable.Value;

                    // The member number is read only when hot standby reads as enabled. A missing
                    // enable value leaves ActivityHotReserve false and skips this block.
                    if (retVal.ActivityHotReserve)
                    {
                        var hsNumberProtMp = GetHSNumber(parameters);
                        if (hsNumberProtMp != null)
                            retVal.NumberInHotReserve = (KitNumber)hsNumberProtMp.Value;

                        // Only the partner's link address is decoded: a device that is kit one
                        // fills ConnectionSecondHostname, a device that is kit two fills
                        // ConnectionFirstHostname.
                        if (hsNumberProtMp != null)
                        {
                            var anotherKit = retVal.NumberInHotReserve.AnotherNumber();
                            var connectionHostname = GetConnectionHostNameFor(anotherKit, parameters);
                            if (anotherKit == KitNumber.SecondDevice)
                                retVal.ConnectionSecondHostname = connectionHostname;
                            else
                                retVal.ConnectionFirstHostname = connectionHostname;
                        }
                    }
                }

                // Missing disk values give 0 through the helpers.
                retVal.DiskFreeBytes = GetDiskFreeBytes(parameters);
                retVal.DiskFullBytes = GetDiskFullBytes(parameters);
            }
            return retVal;
        }

        #endregion common funcs

        /// <summary>
        /// A null argument logs nothing. Otherwise three Info lines go out: the result code with
        /// serial and system, the device with name and version, and the function flags.
        /// </summary>
        public static void LogDeviceInfo(DeviceInfo? deviceInfo)
        {
            if (deviceInfo == null)
                return;
            var di = deviceInfo.Value;
            LogManager.GetCurrentClassLogger().Info(string.Format("DeviceInfo: {0} SN({1}) System({2} - {3})", di.CodeResult, di.SerialNumber, di.System, di.DateSystem));
            LogManager.GetCurrentClassLogger().Info(string.Format("Device({0}) \"{1}\" Soft({2})", di.TypeDevice, di.NameDevice, di.VerSoftware));
            LogManager.GetCurrentClassLogger().Info(string.Format("SWFunctions({0})", di.SWFunctions));
        }

        /// <summary>
        /// Decodes, logs and applies in that order, using the controller's own intended addressing.
        /// Unlike GetDeviceInfo there is no console fallback, so an Unknown type is applied as it
        /// is.
        /// </summary>
        public static void ApplyDeviceParameters(Controller cp, KP_HotReserveType hotReserveType, Dictionary<int, ParamVariant> parameters, bool canApplyConfiguration = true)
        {
            var device = LoadDeviceInfoFrom(parameters, cp.IntendedAddressing());

            LogDeviceInfo(device);

            ApplyDeviceInfo(cp, hotReserveType, device, canApplyConfiguration);
        }

        /// <summary>
        /// Copies a decoded DeviceInfo into the controller. KP_HotReserveType.Reserve means the
        /// info describes the partner unit, so MAC addresses, the serial and the kit number go to
        /// the reserve-side fields instead of the controller's own.
        /// </summary>
        public static void ApplyDeviceInfo(Controller cp, KP_HotReserveType hotReserveType, DeviceInfo info, bool canApplyConfiguration = true)
        {
            // метод изменения объекта
            // обновление данных в кп при получении информации от канала

            if (cp == null)
                return;

            // Decides, for the rest of the method, whether values go to the reserve-device fields
            // or the primary ones.
            var isCheckAnotherHotReserve = hotReserveType == KP_HotReserveType.Reserve;

            // Updated before the availability check below, which reads HotReserveActive, so the
            // device's reported state decides whether hot standby settings are applied.
            if (canApplyConfiguration && (cp.HotReserveActive != info.ActivityHotReserve))
                cp.HotReserveActive = info.ActivityHotReserve;

            HotReserveConfig hrConfig = null;
            // Because of the && short-circuit, HotReserveAvailable is called only when hot standby
            // is active; otherwise hrConfig stays null.
            var isHotReserveIsAvailable = cp.HotReserveActive && cp.HotReserveAvailable(out hrConfig);

            cp.Type = info.NameDevice;
            cp.Modification.Set(info.TypeDevice);

            if (info.VerSoftware != null)
                cp.Config.CodeID = info.VerSoftware.ToString();

            // DateSystem can be null when the system date was not read, and that null is written
            // through.
            cp.Config.FactoryID = info.DateSystem;

            // An Unknown software version leaves the controller's existing software setting
            // untouched.
            var sw = info.System.GetSoftwareVersionFromDeviceInfo(info.TypeDevice);
            if (sw != KP_Software.Unknown)
                cp?.Software?.Set(sw);

            // The full MAC strings are copied as they are, including empty strings when a half was
            // missing.
            if (isCheckAnotherHotReserve)
            {
                cp.Config.MACAddressReserveDevice = info.MacAddress;
                cp.Config.MACAddress2ReserveDevice = info.MacAddress2;
                cp.Config.MACAddress3ReserveDevice = info.MacAddress3;
            }
            else
            {
                cp.Config.MACAddress = info.MacAddress;
                cp.Config.MACAddress2 = info.MacAddress2;
                cp.Config.MACAddress3 = info.MacAddress3;
            }

            // The serial goes to the hot standby config's second-device field only when hot
            // standby is available, the info is for the reserve unit and a config was returned; in
            // every other case it becomes the controller's own serial.
            if ((isHotReserveIsAvailable) && isCheckAnotherHotReserve && hrConfig != null)
                hrConfig.SerialNumberSecondDevice = info.SerialNumber;
            else
                cp.SerialNumberParam.Set(info.SerialNumber);

            cp.DiskFull = info.DiskFullBytes;
            cp.DiskFree = info.DiskFreeBytes;

            // GSM and ADE support come from probing the controller, not from the firmware flags.
            CapabilitiesController capabilities = cp.ProbeCapabilities();
            cp.SetStoredCapabilities(capabilities.TypeModuleGSM() != TypeGSMModule.NoModule, KP_Capabilities.ModuleGSM);
            cp.SetStoredCapabilities(capabilities.TypeModuleADE() != ADE.UNDEFINED, KP_Capabilities.ModuleADE);

            // Each firmware function flag turns one stored capability on or off, so a flag missing
            // from SWFunctions clears a capability that may have been set before.
            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc2_MaintenanceBinary), KP_Capabilities.MaintenanceBinary);
            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc4_Scheme), KP_Capabilities.Scheme);

            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc8_Rms), KP_Capabilities.Rms);
            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc16_Siquenses), KP_Capabilities.Siquenses);
            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc32_AlgotitmList), KP_Capabilities.AlgotitmList);
            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc64_MasterDevice), KP_Capabilities.MasterDevice);

            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc128_ProtocolIEC104), KP_Capabilities.ProtocolIEC104);
            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc256_MemoryConfig), KP_Capabilities.MemoryConfig);

            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc512_BoolInputs), KP_Capabilities.BoolInputs);
            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc1024_BoolOutputs), KP_Capabilities.BoolOutputs);
            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc2048_AccessAutomatFunctions), KP_Capabilities.AccessAutomatFunctions);
            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc4096_SecurityFunctions), KP_Capabilities.SecurityFunctions);

            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc8192_FunctionProgrammableLogic), KP_Capabilities.FunctionProgrammableLogic);
            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc16384_ProtocolIEC607), KP_Capabilities.ProtocolIEC607);
            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc32768_SettingHardwareInputs), KP_Capabilities.SettingHardwareInputs);
            cp.SetStoredCapabilities(info.SWFunctions.HasFlag(ESWFunctions.SWFunc65536_DownloadPresetValuesSwitches), KP_Capabilities.DownloadPresetValuesSwitches);

            // The same gate as the HotReserveActive update: nothing here runs when
            // canApplyConfiguration is false or hot standby is not available.
            if (canApplyConfiguration && isHotReserveIsAvailable)
            {
                // For reserve info the device's own number is flipped with AnotherNumber, so the
                // stored number is this controller's kit, not the partner's.
                var kit = isCheckAnotherHotReserve ? info.NumberInHotReserve.AnotherNumber() : info.NumberInHotReserve;
                hrConfig?.Properties.HotReserveNumber.Set(kit);

                // Passes the kit the info came from, second for reserve and first otherwise, with
                // both partner host names from the info, one of which may be null.
                cp.Agent.ChangeIfNeedContentsHotStandbyPairFor(isCheckAnotherHotReserve ? KitNumber.SecondDevice : KitNumber.FirstDevice, info.ConnectionFirstHostname, info.ConnectionSecondHostname);
            }
        }

        #region get device info

        /// <summary>
        /// Runs the full read with no cancellation, so it blocks until every address has been
        /// tried.
        /// </summary>
        public DeviceInfo? GetDeviceInfo(DefaultProtoAddresing intendedAddressingType)
        {
            return GetDeviceInfo(intendedAddressingType, CancellationToken.None);
        }

        /// <summary>
        /// Polls every address in the table into a dictionary keyed by information object address,
        /// skipping QNX-only addresses on CTS_ETH64. Returns null when cancelled part-way.
        /// Addresses whose read failed or returned nothing are simply missing.
        /// </summary>
        public Dictionary<int, ParamVariant> ReadDeviceInfo(DefaultProtoAddresing intendedAddressingType, CancellationToken cancellationToken)
        {
            // The current safety-connection state is saved so the finally block can restore it
            // after the reads are forced into safety mode.
            var isSafetyConnection = _iecClient != null && _iecClient.IsSafetyConnection();
            _iecClient?.SetSafetyConnection(true);
            var dic = new Dictionary<int, ParamVariant>();
            try
            {
                foreach (KeyValuePair<DeviceInfo.DeviceInfoValueType, uint> keyValuePair in DeviceInfoIECAddresses)
                {
                    var valueType = keyValuePair.Key;
                    int iecAddr = (int)keyValuePair.Value;
                    // On CTS_ETH64 the QNX version address is not polled at all, so
                    // LoadDeviceInfoFrom sees no value for it.
                    if ((_connectionType != KP_EthernetConnectionType.CTS_ETH64) || (!IsQNXAddress(valueType)))
                    {
                        ReadInfoValueTo(dic, valueType, iecAddr);

                        // Checked after each read. CancellationToken.None is skipped explicitly,
                        // and a cancelled read returns null while the finally block still restores
                        // the connection state.
                        if (cancellationToken != CancellationToken.None && cancellationToken.IsCancellationRequested)
                            return null;
                    }
                }
                return dic;
            }
            finally
            {
                // Runs on normal return, on cancellation and on exceptions; the per-address
                // exceptions are already caught in ReadInfoValueTo.
                _iecClient?.SetSafetyConnection(isSafetyConnection);
            }
        }

        /// <summary>
        /// Reads one value with the read method its type needs and stores it under its address. A
        /// null read stores nothing. An exception is logged and swallowed, so one failing address
        /// does not stop the polling loop.
        /// </summary>
        private void ReadInfoValueTo(Dictionary<int, ParamVariant> values, DeviceInfo.DeviceInfoValueType type, int address)
        {
            ParamVariant value = null;
            try
            {
                // value stays null unless a read returned data, which keeps absent addresses out
                // of the dictionary.
                switch (type)
                {
                    case DeviceInfo.DeviceInfoValueType.HS_EnableKPR:
                        {
                            var data = _iecClient.ReadBool(address);
                            if (data != null)
                            {
                                value = new ParamVariant();
                                value.SetValue(data.Value);
                            }
                            break;
                        }

                    // 16-bit plain reads: type, QNX version, subtype and hot standby member
                    // number.
                    case DeviceInfo.DeviceInfoValueType.CommonTypeDevice:
                    case DeviceInfo.DeviceInfoValueType.VersionSoftwareUSPD:
                    case DeviceInfo.DeviceInfoValueType.SubTypeDeviceKPR:
                    case DeviceInfo.DeviceInfoValueType.HS_NumberMpKPR:
                        {
                            var data = _iecClient.ReadUInt16(address);
                            if (data != null)
                            {
                                value = new ParamVariant();
                                value.SetValue(data.Value);
                            }
                            break;
                        }
                    // 32-bit plain reads: the serial halves, firmware parts, system date, six MAC
                    // halves, two partner link addresses and two disk values.
                    case DeviceInfo.DeviceInfoValueType.FactoryNumHiKPR:
                    case DeviceInfo.DeviceInfoValueType.FactoryNumLoKPR:
                    case DeviceInfo.DeviceInfoValueType.FirmwareVersionKPR:
                    case DeviceInfo.DeviceInfoValueType.FirmwareDateKPR:
                    case DeviceInfo.DeviceInfoValueType.FirmwareBuildKPR:
                    case DeviceInfo.DeviceInfoValueType.SystemDateKPR:
                    case DeviceInfo.DeviceInfoValueType.MacAddrHiKPR:
                    case DeviceInfo.DeviceInfoValueType.MacAddrLoKPR:
                    case DeviceInfo.DeviceInfoValueType.MacAddr2HiKPR:
                    case DeviceInfo.DeviceInfoValueType.MacAddr2LoKPR:
                    case DeviceInfo.DeviceInfoValueType.MacAddr3HiKPR:
                    case DeviceInfo.DeviceInfoValueType.MacAddr3LoKPR:
                    case DeviceInfo.DeviceInfoValueType.HS_LinkIpMp1KPR:
                    case DeviceInfo.DeviceInfoValueType.HS_LinkIpMp2KPR:
                    case DeviceInfo.DeviceInfoValueType.DiskFreeKPR:
                    case DeviceInfo.DeviceInfoValueType.DiskFullKPR:
                        {
                            var data = _iecClient.ReadUInt32(address);
                            if (data != null)
                            {
                                value = new ParamVariant();
                                value.SetValue(data.Value);
                            }
                            break;
                        }

                    // Controller type and function flags are read from interrogation group 16
                    // instead of by a single read.
                    case DeviceInfo.DeviceInfoValueType.TypeDeviceControllerKPR:
                    case DeviceInfo.DeviceInfoValueType.TypeDeviceControllerUSPD:
                        {
                            var data = _iecClient.ReadUInt16FromInterrogationGroup(QualifierOfInterrogation.GROUP_16, address);
                            if (data != null)
                            {
                                value = new ParamVariant();
                                value.SetValue(data.Value);
                            }
                            break;
                        }

                    case DeviceInfo.DeviceInfoValueType.FirmwareFunctionsKPR:
                    case DeviceInfo.DeviceInfoValueType.FirmwareFunctionsUSPD:
                        {
                            var data = _iecClient.ReadUInt32FromInterrogationGroup(QualifierOfInterrogation.GROUP_16, address);
                            if (data != null)
                            {
                                value = new ParamVariant();
                                value.SetValue(data.Value);
                            }
                            break;
                        }
                }

                // The indexer replaces an earlier value at the same address, which matters for the
                // address shared by two types.
                if (value != null)
                    values[address] = value;
            }
            catch (Exception e)
            {
                // Only the address and the exception message are logged; the stack trace is not
                // kept.
                LogManager.GetCurrentClassLogger().Error("Идентификация: Не удалось прочитать значение по адресу {0} - {1}", address, e.Message);
            }
        }

        /// <summary>
        /// Reads, decodes, then tries the console when the decode leaves the type unknown. Returns
        /// null on cancellation or when even the console cannot identify the device.
        /// </summary>
        public DeviceInfo? GetDeviceInfo(DefaultProtoAddresing intendedAddressingType, CancellationToken cancellationToken)
        {
            var dic = ReadDeviceInfo(intendedAddressingType, cancellationToken);

            // Also covers ReadDeviceInfo returning null, which happens only on cancellation, so
            // LoadDeviceInfoFrom never receives a null dictionary from here.
            if (cancellationToken.IsCancellationRequested)
                return null;

            var deviceInfo = LoadDeviceInfoFrom(dic, intendedAddressingType);
            // Known devices are returned straight from the register decode with CodeResult as
            // LoadDeviceInfoFrom set it.
            return deviceInfo.IsUnknownDevice ? GetDeviceInfoFromConsole(deviceInfo) : deviceInfo;

            // Works on a copy of the decoded struct, so the register values already present, such
            // as VerSoftware or SWFunctions, are kept and only the system and type are filled in.
            DeviceInfo? GetDeviceInfoFromConsole(DeviceInfo info1)
            {
                try
                {
                    // пробуем через каналообразующий
                    if (info1.TypeDevice == KP_Modif.Unknown)
                    {
                        // Switches the client to KPR mode before the first command. The mode is
                        // not switched back, so the client stays in whichever mode was set last.
                        _iecClient.SetupMode(EIec870Mode.KPR);

                        var ret = _iecClient.ExecuteSystemCommand("uname -a");
                        // No answer from the first command ends the probe with null; the QNX
                        // attempt below is not reached.
                        if (ret == null)
                            return null;
                        // The first matching substring wins, tested in this order, and decides the
                        // system and modification; no match leaves the type Unknown for the QNX
                        // attempt.
                        if (ret.Contains("Linux KPRv7"))
                        {
                            info1.System = KP_System.Linux4_xx;
                            info1.TypeDevice = KP_Modif.KPR_01M_v7;
                        }
                        else if (ret.Contains("Linux kpr-01 2.6"))
                        {
                            info1.System = KP_System.Linux2_6;
                            info1.TypeDevice = KP_Modif.KPR_01M_v5;
                        }
                        else if (ret.Contains("Linux MP04"))
                        {
                            info1.System = KP_System.Linux4_xx;
                            info1.TypeDevice = KP_Modif.MP_04_00;
                        }
                    }

                    // Checked between the two console attempts; None is excluded the same way as
                    // in ReadDeviceInfo.
                    if (cancellationToken != CancellationToken.None && cancellationToken.IsCancellationRequested)
                        return null;

                    // Reached only when the KPR-mode output matched none of the patterns.
                    if (info1.TypeDevice == KP_Modif.Unknown)
                    {
                        // пробуем через обычный
                        _iecClient.SetupMode(EIec870Mode.QNX);

                        var ret = _iecClient.ExecuteSystemCommand("uname -a");
                        if (ret == null)
                            return null;
                        // Any output containing "QNX" is taken as MP_04_00 on QNX425.
                        if (ret.Contains("QNX"))
                        {
                            info1.System = KP_System.QNX425;
                            info1.TypeDevice = KP_Modif.MP_04_00;
                        }
                    }
                }
                catch (Exception)
                {
                    // ignored
                }

                // Any exception from the console leaves the type as it was, so a failure after a
                // successful match still returns that match.
                if (info1.TypeDevice == KP_Modif.Unknown) return null;

                info1.CodeResult = DeviceInfo.Result.ConsoleInformation;
                return info1;
            }
        }


        /// <summary>
        /// Converts with Convert.ToUInt16, which throws instead of returning null when the stored
        /// object cannot be converted or is out of range.
        /// </summary>
        private ushort? GetUInt16(Dictionary<DeviceInfo.DeviceInfoValueType, object> values, DeviceInfo.DeviceInfoValueType valueType)
        {
            if (values.IsNullOrEmpty())
                return null;

            object obj;
            // Only the presence of the key is checked; a present key with an unconvertible value
            // goes to Convert and throws.
            if (values.TryGetValue(valueType, out obj))
                return Convert.ToUInt16(obj);

            return null;
        }

        /// <summary>
        /// Only the common type and the QNX version come from the given dictionary. Everything else
        /// is read live through the client one register at a time. Only the full decode path
        /// returns a value, and it fills just the first MAC address.
        /// </summary>
        public DeviceInfo? LoadDeviceInfo(Dictionary<DeviceInfo.DeviceInfoValueType, object> values)
        {
            DeviceInfo retVal = default(DeviceInfo);

            // A missing common type gives EMPTY, which ToTypeDevice maps to Unknown and so
            // triggers the live controller type read below.
            var ret = GetUInt16(values, DeviceInfo.DeviceInfoValueType.CommonTypeDevice);
            var type = ret.HasValue ? (ETypeDevice)ret.Value : ETypeDevice.EMPTY;
            retVal.TypeDevice = KP_Modif.Unknown;
            if (type == ETypeDevice.KP04)
            {
                // конвейер ПК04 для определения версии
                var versionPD = GetUInt16(values, DeviceInfo.DeviceInfoValueType.VersionSoftwareUSPD);
                retVal.VerSoftware = LoadVersionSoftwareQnx(versionPD);
            }
            else
            {
                retVal.TypeDevice = ToTypeDevice(type);
                if (retVal.TypeDevice == KP_Modif.Unknown)
                {
                    // Reads the KPR controller type address only; there is no KP107 choice here as
                    // in GetTypeDeviceOnLinux.
                    ret = _iecClient.ReadUInt16FromInterrogationGroup(QualifierOfInterrogation.GROUP_16, (int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.TypeDeviceControllerKPR]);
                    if (ret != null)
                    {
                        type = (ETypeDevice)ret.Value;
                        retVal.TypeDevice = ToTypeDevice(type);
                    }
                }
                // The function flags are read as a 32-bit value here, like in ReadInfoValueTo.
                var funcRet = _iecClient.ReadUInt32FromInterrogationGroup(QualifierOfInterrogation.GROUP_16, (int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.FirmwareFunctionsKPR]);
                // A failed read leaves SWFunctions at the struct default.
                if (funcRet != null)
                    retVal.SWFunctions = (ESWFunctions)(int)funcRet.Value;

                if (retVal.TypeDevice == KP_Modif.Unknown)
                {
                    // Same nibble test as in LoadDeviceInfoFrom: Major 0 or 14 switches type to
                    // KP04, which sends the switch below to its empty case.
                    var versionPD = GetUInt16(values, DeviceInfo.DeviceInfoValueType.VersionSoftwareUSPD);
                    retVal.VerSoftware = LoadVersionSoftwareQnx(versionPD);
                    if (retVal.VerSoftware != null)
                    {
                        if (retVal.VerSoftware.Major == 0 || retVal.VerSoftware.Major == 14)
                        {
                            // конвейер ПК04 на линуксе для определения версии
                            type = ETypeDevice.KP04;
                        }
                    }
                }

                // EMPTY and KP04 leave the switch without a return and end in the null below;
                // every other type gets the full decode.
                switch (type)
                {
                    case ETypeDevice.EMPTY:
                    case ETypeDevice.KP04:
                        break;
                    default:
                        retVal.System = Possibility.GetSystem(retVal.TypeDevice);

                        retVal.SerialNumber = ReadSerialNumber();
                        retVal.VerSoftware = ReadVersionSoftwareLinux();
                        retVal.DateSystem = ReadVersionSystem();
                        // Uses the live ReadMacAddress; the second and third MAC addresses are not
                        // read on this path.
                        retVal.MacAddress = ReadMacAddress((int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.MacAddrHiKPR], (int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.MacAddrLoKPR]);

                        //проверка наличия модификации по серийнику, если не будет такого серийника то бкдет установлена версия типа совместимости
                        retVal.NameDevice = KPR01M_Versions.GetTypeBySerial(retVal.SerialNumber);

                        if (string.IsNullOrWhiteSpace(retVal.NameDevice))
                            retVal.NameDevice = retVal.TypeDevice.DescriptionExt();

                        // Same subtype decoding as GetSubTypeDeviceName: widened to four bytes,
                        // code page 1251, trailing NULs trimmed, and zero skipped.
                        ret = _iecClient.ReadUInt16((int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.SubTypeDeviceKPR]);
                        if (ret != null && ret.Value != 0)
                            retVal.NameDevice += "-" + Encoding.GetEncoding(1251).GetString(BitConverter.GetBytes((uint)ret.Value)).TrimEnd('\0');
                        retVal.CodeResult = DeviceInfo.Result.FullyInformation;

                        // Same hot standby rule as LoadDeviceInfoFrom: only for types where IsKPR
                        // is false, and only when the enable flag reads true.
                        if (!type.IsKPR())
                        {
                            var data = _iecClient.ReadBool((int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.HS_EnableKPR]);
                            if (data != null)
                                retVal.ActivityHotReserve = data.Value;

                            if (retVal.ActivityHotReserve)
                            {
                                ret = _iecClient.ReadUInt16((int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.HS_NumberMpKPR]);
                                if (ret != null)
                                    retVal.NumberInHotReserve = (KitNumber)ret.Value;

                                if (ret != null)
                                {
                                    // Picks the partner's link address: Mp2 when the partner is
                                    // the second kit, otherwise Mp1.
                                    var me = retVal.NumberInHotReserve.AnotherNumber() == KitNumber.SecondDevice
                                        ? DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.HS_LinkIpMp2KPR]
                                        : DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.HS_LinkIpMp1KPR];
                                    var otherDataRet = _iecClient.ReadUInt32((int)me);
                                    if (otherDataRet != null)
                                    {
                                        if (retVal.NumberInHotReserve.AnotherNumber() == KitNumber.SecondDevice)
                                            retVal.ConnectionSecondHostname = otherDataRet.Value.GetIPString(true);
                                        else
                                            retVal.ConnectionFirstHostname = otherDataRet.Value.GetIPString(true);
                                    }
                                }
                            }
                        }
                        // Each disk read is independent; a failed read leaves that field at 0.
                        var diskRet = _iecClient.ReadUInt32((int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.DiskFreeKPR]);
                        if (diskRet != null)
                            retVal.DiskFreeBytes = (int)diskRet.Value;

                        diskRet = _iecClient.ReadUInt32((int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.DiskFullKPR]);
                        if (diskRet != null)
                            retVal.DiskFullBytes = (int)diskRet.Value;

                        return retVal;
                }
            }
            // Reached for the EMPTY and KP04 outcomes of the decode.
            return null;
        }

        #region common read funcs

        /// <summary>
        /// Live equivalent of GetMacAddress: two 32-bit reads, each formatted as hex and
        /// left-padded to four digits. Either read failing gives an empty string.
        /// </summary>
        public string ReadMacAddress(int iecHiAddr, int iecLoAddr)
        {
            var result = string.Empty;
            var numHi = _iecClient.ReadUInt32(iecHiAddr);
            if (numHi == null)
                return string.Empty;
            // "X2" gives at least two digits and the loop pads to four, so 0x5 becomes "0005" and
            // 0x12345 stays "12345".
            var resultHi = numHi.Value.ToString("X2");
            if (resultHi.Length < 4)
                for (int i = 0; i < (4 - resultHi.Length); i++)
                    result += "0";
            result += resultHi;

            // The low half is read only after the high half succeeded; a failure here discards the
            // high part already built.
            var numLo = _iecClient.ReadUInt32(iecLoAddr);
            if (numLo == null)
                return string.Empty;

            var resultLo = numLo.Value.ToString("X2");
            if (resultLo.Length < 4)
                for (int i = 0; i < (4 - resultLo.Length); i++)
                    result += "0";
            result += resultLo;
            return result;
        }

        /// <summary>
        ///  заводской номер
        /// </summary>
        /// <returns></returns>
        public string ReadSerialNumber()
        {
            var numHi = _iecClient.ReadUInt32((int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.FactoryNumHiKPR]);
            if (numHi == null)
                return string.Empty;
            var numLo = _iecClient.ReadUInt32((int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.FactoryNumLoKPR]);
            return GetSerialNumber(numHi, numLo);
        }

        /// <summary>
        /// Any missing half gives an empty string.
        /// </summary>
        public static string GetSerialNumber(uint? numHi, uint? numLo)
        {
            if (numHi == null || numLo == null)
                return string.Empty;
            return GetSerialNumber(numHi.Value, numLo.Value);
        }

        /// <summary>
        /// Pads the high part to five digits and the low part to nine. Example: 12 and 345 give
        /// "00012" + "000000345" = "00012000000345". Longer numbers are not cut, so the total
        /// length can exceed 14.
        /// </summary>
        public static string GetSerialNumber(uint numHi, uint numLo)
        {
            return numHi.ToString("D5") + numLo.ToString("D9");
        }

        /// <summary>
        /// Only the lowest byte is used: bits 4–7 become Major and bits 0–3 Minor. Example: 0x2A
        /// gives 2.10 and 0x105 gives 0.5. A null input gives null.
        /// </summary>
        private static Version LoadVersionSoftwareQnx(ushort? versionData)
        {
            if (versionData == null)
                return null;
            // The mask keeps Major within 0–15, so the 0 and 14 checks in the decoders test
            // exactly this nibble.
            var subver = (versionData.Value >> 4) & 0xF;
            var ver = versionData.Value & 0xF;
            return new Version(subver, ver);
        }

        /// <summary>
        ///     Версия ПО УСПД: (0-3) младшая цифра версии ПО УСПД,
        ///     (4-7) старшая цифра версии ПО УСПД
        /// </summary>
        /// <returns></returns>
        public Version ReadVersionSoftwareQnx()
        {
            // Reads the same QNX version register that ReadDeviceInfo fills and decodes it with
            // the same nibble split.
            var pos = _iecClient.ReadUInt16((int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.VersionSoftwareUSPD]);
            return LoadVersionSoftwareQnx(pos);
        }

        /// <summary>
        ///     Версия ПО КП
        /// </summary>
        /// <returns></returns>
        public Version ReadVersionSoftwareLinux()
        {
            // Live equivalent of GetVersionSoftwareLinux. The three reads are made in sequence and
            // the first one that fails stops further reads with null.
            var firmwareVersion = _iecClient.ReadUInt32((int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.FirmwareVersionKPR]);
            if (firmwareVersion == null) return null;
            var firmwareDate = _iecClient.ReadUInt32((int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.FirmwareDateKPR]);
            if (firmwareDate == null) return null;
            // Only the date part of the timestamp goes into the version, as in the
            // dictionary-based decoder.
            var date = FunctionTime.ConvertFromUnixTimestamp(firmwareDate.Value).Date;
            var firmwareBuild = _iecClient.ReadUInt32((int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.FirmwareBuildKPR]);
            if (firmwareBuild == null) return null;
            var linuxVersion = new KP_LinuxFirmwareVersion(firmwareVersion.Value, firmwareBuild.Value, date);
            return linuxVersion.GetVersion();
        }

        /// <summary>
        ///     Дата системы
        /// </summary>
        /// <returns></returns>
        public string ReadVersionSystem()
        {
            // Live equivalent of GetVersionSystem, with the same culture-dependent short date text
            // and a null result on a failed read.
            var rawData = _iecClient.ReadUInt32((int)DeviceInfoIECAddresses[DeviceInfo.DeviceInfoValueType.SystemDateKPR]);
            if (rawData == null)
                return null;
            var systemDate = FunctionTime.ConvertFromUnixTimestamp(rawData.Value).Date;
            return systemDate.ToShortDateString();
        }

        /// <summary>
        /// selectChannel is accepted but not used in the read. A failed read and a table value that
        /// maps to WithoutDef both give null, so callers only ever see a concrete addressing.
        /// </summary>
        public DefaultProtoAddresing? ReadAddresingIec(int selectChannel = EthernetChanel.UNDEFINED)
        {
            // This address is not in DeviceInfoIECAddresses and ReadDeviceInfo does not poll it.
            const int IecAddr = 0x26FF; // ioa - 9983
            var rawAddressing = _iecClient.ReadUInt16(IecAddr);
            if (rawAddressing == null)
                return null;
            var retVal = ExtensionsIoa.ToDefaultAddressing((KP_AddresingTable)rawAddressing.Value);
            // WithoutDef is turned into null so that GetAddresing falls back to device
            // identification.
            return retVal == DefaultProtoAddresing.WithoutDef ? null : (DefaultProtoAddresing?)retVal;
        }

        #endregion common read funcs

        /// <summary>
        /// Prefers the addressing the device reports; only when that is unavailable does it run the
        /// full identification, including the console probe, and derive the addressing from the
        /// modification.
        /// </summary>
        public DefaultProtoAddresing? GetAddresing(DefaultProtoAddresing intendedAddressingType,
            int selectChannel = EthernetChanel.UNDEFINED)
        {
            // The intended addressing is not used for this first read; it only steers the fallback
            // identification.
            var addressing = ReadAddresingIec(selectChannel);
            if (addressing != null)
                return addressing;


            // GetDeviceInfo returns null for unidentified devices, so Unknown never reaches the
            // switch and null ends here.
            var type = GetDeviceInfo(intendedAddressingType)?.TypeDevice;
            if (type == null)
                return null;

            switch (type)
            {
                case KP_Modif.KPR_01M_v5:
                case KP_Modif.KPR_01M_v7:
                case KP_Modif.KPR_01MB:
                    return DefaultProtoAddresing.KP101;
                case KP_Modif.MODIF_701:
                case KP_Modif.MODIF_110202:
                case KP_Modif.MODIF_APU:
                    return DefaultProtoAddresing.KP104;
                default:
                    // Every modification not listed here, the MP-04 ones included, defaults to
                    // KP107.
                    return DefaultProtoAddresing.KP107;
            }
        }

        #endregion get device info

        /// <summary>
        /// Maps the reported hardware variants onto modifications: the three KSZ8795, KSZ9477 and
        /// PRU variants of each KPR family share one modification. Any value without a case, EMPTY
        /// and KP04 included, gives Unknown, and the decoders rely on that.
        /// </summary>
        private static KP_Modif ToTypeDevice(ETypeDevice device)
        {
            switch (device)
            {
                case ETypeDevice.KPR_01M_v5:
                    return KP_Modif.KPR_01M_v5;
                case ETypeDevice.KPR_01M_KSZ8795:
                case ETypeDevice.KPR_01M_KSZ9477:
                case ETypeDevice.KPR_01M_PRU:
                    return KP_Modif.KPR_01M_v7;
                case ETypeDevice.KPR_01MB_KSZ8795:
                case ETypeDevice.KPR_01MB_KSZ9477:
                case ETypeDevice.KPR_01MB_PRU:
                    return KP_Modif.KPR_01MB;
                case ETypeDevice.MP_04_00_x86:
                    return KP_Modif.MP_04_00;
                case ETypeDevice.MP_04_01_x86:
                    return KP_Modif.MP_04_01;
                case ETypeDevice.MP_04_02_x86:
                    return KP_Modif.MP_04_02;
                case ETypeDevice.MP_04_03_x86:
                    return KP_Modif.MP_04_03;
                default:
                    return KP_Modif.Unknown;
            }
        }
    }
}
