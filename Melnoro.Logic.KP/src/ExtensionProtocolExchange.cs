/*
 * Translates controller model settings to and from a dictionary that maps IEC 60870 information
 * object addresses (IoaKpr values cast to int) to ParamVariant values. GetDefaultIECAddrAndValues
 * fills such a dictionary from the model through the common and network loaders.
 * CreateOrUpdateDataIfNeed applies a received dictionary back to the model: it creates or removes
 * channels, sets inputs, and rewrites LAN hosts and routes. Both entry points act only on Linux
 * controllers, stop at OnlyHotStandbySettings and skip parts by filter flags. Both sides share the
 * per-channel address offsets, byte-inverted 32-bit IP values, and strings packed four bytes per
 * address.
 */
namespace Melnoro.Logic.KP
{
    using Grid;
    using lib60870;
    using Melnoro.Common.Maths;
    using Melnoro.Function.KP;
    using Melnoro.IKPBasis;
    using Melnoro.IKPBasis.CommonExtensions;
    using Melnoro.IKPBasis.IEC60870;
    using Melnoro.IKPBasis.KP;
    using Melnoro.Model;
    using Melnoro.Model.Iec870;
    using Melnoro.Model.Iec870.KP;
    using Melnoro.Model.Iec870.KPR;
    using Melnoro.Model.KP;
    using Melnoro.Model.KP.Channels;
    using Melnoro.Model.KP.Controllers.Extensions;
    using Melnoro.Model.KP.Interfaces;
    using Melnoro.Model.KP.InternalMeasurements;
    using Melnoro.Model.KP.Objects;
    using Melnoro.Strings;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;


    /// <summary>
    /// Расширение функциональности протокола обмена АРМ <-> МП (IEC60870).
    /// </summary>
    public static class ExtensionProtocolExchange
    {
        /// <summary>
        /// Символ-заполнитель для хранения в потоке строковых значений.
        /// </summary>
        public const char EndStringValueSymbol = '\0';
        /// <summary>
        /// Пустое значение входного параметра.
        /// </summary>
        public const int EmptyInputNumber = 0;

        /// <summary>
        /// Последовательно загружает данные из массива в параметры команды IEC101.
        /// </summary>
        public static void LoadArrayDataInUInt32Parameters(int startAddress, byte[] data, int sizeData, ref Dictionary<int, ParamVariant> parameters)
        {
            // Walks the first sizeData bytes four at a time and adds one UInt32 parameter per step
            // at startAddress + i / 4, so sizeData 24 gives six addresses, startAddress to
            // startAddress + 5. Data shorter than sizeData is padded with zero, and bytes beyond
            // sizeData rounded up to a multiple of four are not read. Dictionary.Add throws on a
            // key already present, so the target range must be free in a non-null dictionary.
            for (int i = 0; i < sizeData; i += 4)
            {
                ParamVariant param = new ParamVariant();

                // Four whole bytes remain at offset i, and BitConverter reads them in the
                // platform's byte order.
                if (data.Length >= i + 4)
                {
                    var val = BitConverter.ToUInt32(data, i);
                    param.SetValue(val);
                }
                else
                {
                    // Fewer than four bytes remain: they go little-endian into the low bytes and
                    // the rest stay zero. Example with a 10-byte array: i = 8 takes bytes 8 and 9
                    // (shift 2); i = 12 gives shift -2, so the inner loop does not run and the
                    // value is 0.
                    uint val = 0;
                    int shift = data.Length - i;
                    for (int j = 0; j < shift; j++)
                    {
                        val |= (uint)(data[i + j] << (j * 8));
                    }
                    param.SetValue(val);
                }

                int address = startAddress + (i / 4);
                parameters.Add(address, param);
            }
        }

        /// <summary>
        /// Получить строковое значение из цифровых параметров.
        /// </summary>
        public static string GetStringValue(IoaKpr startAddress, IoaKpr endAddress, IDictionary<int, ParamVariant> keyValuePairs, Encoding encoding)
        {
            // Reassembles a string packed by LoadArrayDataInUInt32Parameters. A missing start
            // address or an empty dictionary returns string.Empty before any decoding.
            if (keyValuePairs.IsNullOrEmpty() ||
                (!keyValuePairs.TryGetValue((int)startAddress, out ParamVariant _)))
            {
                return string.Empty;
            }

            List<byte> data = new List<byte>();

            // Both bounds are inclusive, so Hostname1 to Hostname1 + 5 reads six parameters. An
            // address absent from the dictionary adds no bytes, which closes the gap instead of
            // leaving zeros in it.
            for (int i = (int)startAddress; i <= (int)endAddress; i++)
            {
                ParamVariant value;

                byte[] _Data = null;
                if (keyValuePairs.TryGetValue(i, out value))
                {
                    _Data = value.ToBytes();
                }

                if (!_Data.IsNullOrEmpty())
                {
                    // At most the first four bytes of each parameter are taken, matching the four
                    // bytes per address used when packing; a longer ToBytes result is cut.
                    for (int j = 0; (j < 4) && (j < _Data.Length); j++)
                    {
                        data.Add(_Data[j]);
                    }
                }
            }

            // When no bytes were collected, for example because every present value gave an empty
            // ToBytes, the result is an empty string and the encoding is not called.
            var res = (data.IsNullOrEmpty() ? string.Empty : encoding.GetString(data.ToArray()));

            // Zero padding is trimmed first, then trailing whitespace; the other order would stop
            // at the zeros and leave any spaces in front of them. With a single-byte encoding, a
            // 5-byte name packed into 24 bytes comes back as its 5 characters once the 19 trailing
            // zero bytes are trimmed.
            return res.TrimEnd(EndStringValueSymbol).TrimEnd();
        }

        /// <summary>
        /// Загрузка значений по умолчанию для общих настроек.
        /// </summary>
        public static void LoadCommonDefaultIECAddrAndValues(Controller controller, Encoding encoding, ref Dictionary<int, ParamVariant> result)
        {
            // Adds the model's common settings to result without overwriting per-channel keys
            // already there. Nothing is added unless the controller is on Linux, and the agent
            // obtained here is used later for the radio watch channels.
            if (!controller.OnLinux(out AgentControllerIEC agent))
            {
                return;
            }

            // A null dictionary is replaced, and because result is passed by ref the caller
            // receives the new instance.
            if (result == null)
            {
                result = new Dictionary<int, ParamVariant>();
            }

            bool isMP = controller.IsMPControllerType(out ControllerMP04 currentMP);
            bool isKPR = controller.IsKPRControllerType(out ControllerKPR01M currentKPR);

            // Channels of type ChannelRCH are left out of the section scan; the remaining channels
            // are grouped below by NumberSection.
            ChannelKP[] allChannels = controller.Channels.ChannelsTotal.Where(ch => !(ch is ChannelRCH)).ToArray();

            // With no channel slots the method returns here, so the NTP, radio watch, event and
            // hot standby entries further down are not written either.
            int maxChannels = controller.MaxChannels();
            if (maxChannels <= 0)
            {
                return;
            }

            bool[] isActiveChannels = new bool[maxChannels];
            IEC_ChannelProtocol[] protocols = new IEC_ChannelProtocol[maxChannels];
            KP_Interface[] interfacesKpMain = new KP_Interface[maxChannels];

            // Section index i runs from 0 to maxChannels - 1. GetDefaultChannelAddress maps only
            // indexes 0 to 7; higher indexes yield IoaKpr.NotAddress.
            for (int i = 0; i < isActiveChannels.Length; i++)
            {
                var sectionChannels = allChannels?.Where(channelKp => channelKp.NumberSection == i);
                bool isExist = sectionChannels != null && sectionChannels.Count() > 0;
                isActiveChannels[i] = isExist;

                // Activity goes out as Int16 1 or 0 at the section's Active address, and a value
                // already in result for that address is kept.
                var paramValue = new ParamVariant();
                paramValue.SetValue(Convert.ToInt16(isActiveChannels[i]));
                var paramAddress = (int)GetDefaultChannelAddress(i, IoaKpr.Channel1_Active);

                if (!result.TryGetValue(paramAddress, out ParamVariant _))
                {
                    result.Add(paramAddress, paramValue);
                }
                else
                {
                    var type = paramValue.GetType();
                }

                // Only the first channel of the section is examined, and only a ChannelPU adds
                // protocol and interface entries; other channel types leave just the Active flag.
                if (isExist)
                {
                    var mainChannel = sectionChannels.First();
                    if (mainChannel is ChannelPU channelPu)
                    {
                        protocols[i] = channelPu.TypeChannel.GetChannelProtocol();
                        // A protocol that maps to Unknown drops the section's Active entry,
                        // whether it was added above or supplied by the caller, and nothing else
                        // is written for that section.
                        if (protocols[i] == IEC_ChannelProtocol.Unknown)
                        {
                            result.Remove(paramAddress);
                            continue;
                        }

                        var paramProtocol = new ParamVariant();
                        paramProtocol.SetValue((int)protocols[i]);
                        var paramAddressProtocol = (int)GetDefaultChannelAddress(i, IoaKpr.Channel1_TypeProtocol);
                        if (!result.TryGetValue(paramAddressProtocol, out ParamVariant _))
                        {
                            result.Add(paramAddressProtocol, paramProtocol);
                        }

                        // The serial interface number comes from GetNumberInterfaceInCenter: a
                        // vfrum interface gives its offset from vfrum1, a sserialm interface gives
                        // 10 plus its offset, and any other interface gives 0.
                        interfacesKpMain[i] = channelPu.SelectInterface;

                        var paramNumberInterfaceMain = new ParamVariant();
                        int numberInterfaceMain = GetNumberInterfaceInCenter(interfacesKpMain[i]);
                        paramNumberInterfaceMain.SetValue(numberInterfaceMain);
                        var paramAddressNumberInterfaceMain = (int)GetDefaultChannelAddress(i, IoaKpr.Channel1_InterfaceRS);
                        if (!result.TryGetValue(paramAddressNumberInterfaceMain, out ParamVariant _))
                        {
                            result.Add(paramAddressNumberInterfaceMain, paramNumberInterfaceMain);
                        }
                    }
                }
            }

            if (isMP)
            {
                // From here on entries go in with Add, which throws on a key already in result, so
                // a caller-filled result must not hold these addresses.
                if (currentMP.PortNTP != null)
                {
                    // The NTP port parameter is sent only when the model's port differs from 123,
                    // and then the model's value is sent.
                    if (currentMP.PortNTP.Value != 123)
                    {
                        ParamVariant paramValue = new ParamVariant();
                        paramValue.SetValue(currentMP.PortNTP.Value);
                        result.Add((int)IoaKpr.SOEV_NTP_TCP_Port, paramValue);
                    }
                }
            }

            // SOEV_RC_Enable is written as 0 only when the controller supports radio watch and has
            // no radio watch channel; with one or more such channels the key is left out. On the
            // apply side, 0 means remove all, any other value means keep exactly one, and a
            // missing key with handleMissedParams means remove all.
            var radioWatchChannels = agent?.GetRadioWatchChannels().ToArray();
            if (controller.IsSupportCapability(KP_Capabilities.RadioWatch) &&
                !radioWatchChannels.Any())
            {
                ParamVariant paramValue = new ParamVariant();
                paramValue.SetValue((short)0);
                result.Add((int)IoaKpr.SOEV_RC_Enable, paramValue);
            }

            // Reserve power and lid and door sensor inputs are written only when the controller
            // supports IVKE events on Linux, with separate branches for KPR and MP controllers.
            if (controller.SupportEventsIVKEOnLinux())
            {
                if (isKPR)
                {
                    // With a reserve module, the module, input and inversion are all written.
                    // Without one, only the input is written as 0; a dictionary built that way
                    // leaves the reserve settings unchanged when applied, because the apply side
                    // needs all three keys.
                    if (currentKPR.ReserveModule != null)
                    {
                        ParamVariant paramValue = new ParamVariant();
                        paramValue.SetValue(currentKPR.ReserveModule.Value);
                        result.Add((int)IoaKpr.TmReservePowerModule, paramValue);

                        ParamVariant paramValueReservePowerTc = new ParamVariant();
                        paramValueReservePowerTc.SetValue(currentKPR.Config.ReservePowerTC);
                        result.Add((int)IoaKpr.TmReservePowerInput, paramValueReservePowerTc);

                        ParamVariant paramValueReserveInverse = new ParamVariant();
                        paramValueReserveInverse.SetValue(currentKPR.ReserveInverse);
                        result.Add((int)IoaKpr.TmReservePowerInverse, paramValueReserveInverse);
                    }
                    else
                    {
                        ParamVariant paramValueReservePowerTc = new ParamVariant();
                        paramValueReservePowerTc.SetValue(0);
                        result.Add((int)IoaKpr.TmReservePowerInput, paramValueReservePowerTc);
                    }

                    var inputsKpr = currentKPR.InputsTS_KP().ToArray();
                    // The lid sensor is the first input with TypeEvent 1, and its Number and
                    // Inversion are written as a pair. When no input has that type, only input 0
                    // goes out, and the apply side, lacking the inversion key, marks no lid input.
                    var lid = inputsKpr.FirstOrDefault(i => i.TypeEvent == 1);
                    if (lid != null)
                    {
                        ParamVariant paramValue = new ParamVariant();
                        paramValue.SetValue(lid.Number);
                        result.Add((int)IoaKpr.TmOpenLidInput, paramValue);

                        ParamVariant paramValueInverse = new ParamVariant();
                        paramValueInverse.SetValue(lid.Inversion);
                        result.Add((int)IoaKpr.TmOpenLidInverse, paramValueInverse);
                    }
                    else
                    {
                        ParamVariant paramValue = new ParamVariant();
                        paramValue.SetValue(0);
                        result.Add((int)IoaKpr.TmOpenLidInput, paramValue);
                    }

                    // The door sensor follows the same scheme and is the first input with
                    // TypeEvent 2.
                    var doorSensor = inputsKpr.FirstOrDefault(i => i.TypeEvent == 2);
                    if (doorSensor != null)
                    {
                        ParamVariant paramValue = new ParamVariant();
                        paramValue.SetValue(doorSensor.Number);
                        result.Add((int)IoaKpr.TmOpenDoorInput, paramValue);

                        ParamVariant paramValueInverse = new ParamVariant();
                        paramValueInverse.SetValue(doorSensor.Inversion);
                        result.Add((int)IoaKpr.TmOpenDoorInverse, paramValueInverse);
                    }
                    else
                    {
                        ParamVariant paramValue = new ParamVariant();
                        paramValue.SetValue(0);
                        result.Add((int)IoaKpr.TmOpenDoorInput, paramValue);
                    }
                }

                if (isMP)
                {
                    // Mirrors the KPR branch for an MP controller, except that a missing lid
                    // sensor writes nothing instead of input 0.
                    if (currentMP.ReserveModule != null)
                    {
                        ParamVariant paramValue = new ParamVariant();
                        paramValue.SetValue(currentMP.ReserveModule.Value);
                        result.Add((int)IoaKpr.TmReservePowerModule, paramValue);

                        ParamVariant paramValueReservePowerTc = new ParamVariant();
                        paramValueReservePowerTc.SetValue(currentMP.Config.ReservePowerTC);
                        result.Add((int)IoaKpr.TmReservePowerInput, paramValueReservePowerTc);

                        ParamVariant paramValueReserveInverse = new ParamVariant();
                        paramValueReserveInverse.SetValue(currentMP.ReserveInverse);
                        result.Add((int)IoaKpr.TmReservePowerInverse, paramValueReserveInverse);
                    }
                    else
                    {
                        ParamVariant paramValueReservePowerTc = new ParamVariant();
                        paramValueReservePowerTc.SetValue(0);
                        result.Add((int)IoaKpr.TmReservePowerInput, paramValueReservePowerTc);
                    }

                    var inputsMp = currentMP.InputsTS_KP().ToArray();

                    var lid = inputsMp.FirstOrDefault(i => i.TypeEvent == 1);
                    if (lid != null)
                    {
                        ParamVariant paramValue = new ParamVariant();
                        paramValue.SetValue(lid.Number);
                        result.Add((int)IoaKpr.TmOpenLidInput, paramValue);

                        ParamVariant paramValueInverse = new ParamVariant();
                        paramValueInverse.SetValue(lid.Inversion);
                        result.Add((int)IoaKpr.TmOpenLidInverse, paramValueInverse);
                    }

                    var doorSensor = inputsMp.FirstOrDefault(i => i.TypeEvent == 2);
                    if (doorSensor != null)
                    {
                        ParamVariant paramValue = new ParamVariant();
                        paramValue.SetValue(doorSensor.Number);
                        result.Add((int)IoaKpr.TmOpenDoorInput, paramValue);

                        ParamVariant paramValueInverse = new ParamVariant();
                        paramValueInverse.SetValue(doorSensor.Inversion);
                        result.Add((int)IoaKpr.TmOpenDoorInverse, paramValueInverse);
                    }
                    else
                    {
                        ParamVariant paramValue = new ParamVariant();
                        paramValue.SetValue(0);
                        result.Add((int)IoaKpr.TmOpenDoorInput, paramValue);
                    }
                }
            }

            // With hot reserve active and an agent present, the first module's host goes to
            // HS_EthIpMp1 and the second module's host to the next address, both with inverted
            // bytes.
            if (isMP && currentMP.HotReserveActive && currentMP.Agent != null)
            {
                AddIPTo4ByteDataParam((int)IoaKpr.HS_EthIpMp1, currentMP.Agent.Host, true, ref result);

                AddIPTo4ByteDataParam((int)(IoaKpr.HS_EthIpMp1 + 1), currentMP.Agent.HostMP2, true, ref result);
            }
        }

        public static void AddIPTo4ByteDataParam(int address, string ipAddress, bool inverseBytes, ref Dictionary<int, ParamVariant> parameters)
        {
            // A null dictionary makes this a no-op instead of creating one, unlike the loaders.
            // Add throws if the address is already present.
            if (parameters == null)
            {
                return;
            }

            ParamVariant ip = new ParamVariant();
            // GetIPData packs the dotted address into one value. The inverted form (true) is the
            // one used throughout this class, and the apply side undoes it with GetIPString(true).
            ip.SetValue(ipAddress.GetIPData(inverseBytes));

            parameters.Add(address, ip);
        }

        /// <summary>
        /// Указанный номер интерфейса соответствует LAN интерфейсу.
        /// </summary>
        public static KP_Interface GetLANInterfaceByNumber(int number)
        {
            // Number 0 gives LAN1 and n gives the member n places after it. The number is not
            // range-checked, so the result may lie outside the LAN members.
            return (KP_Interface)((int)KP_Interface.LAN1 + number);
        }

        /// <summary>
        /// Указанный номер интерфейса соответствует интерфейсу в ЦС.
        /// </summary>
        public static KP_Interface GetInterfaceByNumberInterfaceInCenter(int number)
        {
            // Reverses GetNumberInterfaceInCenter. Number n first becomes vfrum1 + n and is kept
            // if it lies within vfrum1..vfrum10. Otherwise n - 10 is tried as an offset from
            // sserialm1 within sserialm1..sserialm2. Any number landing in neither range, a
            // negative one for instance, yields vfrum1.
            KP_Interface tempForAll = (KP_Interface)((int)KP_Interface.vfrum1 + number);
            if (tempForAll >= KP_Interface.vfrum1 && tempForAll <= KP_Interface.vfrum10)
            {
                return tempForAll;
            }

            tempForAll = (KP_Interface)((int)KP_Interface.sserialm1 - 10 + number);
            if (tempForAll >= KP_Interface.sserialm1 && tempForAll <= KP_Interface.sserialm2)
            {
                return tempForAll;
            }

            return KP_Interface.vfrum1;
        }

        public static int GetNumberInterfaceInCenter(KP_Interface @interface)
        {
            // Example: vfrum1 + 3 gives 3 and sserialm1 + 1 gives 11. Any interface outside both
            // ranges gives 0, the same number as vfrum1, so GetInterfaceByNumberInterfaceInCenter
            // turns it back into vfrum1.
            if (@interface >= KP_Interface.vfrum1 && @interface <= KP_Interface.vfrum10)
            {
                return @interface - KP_Interface.vfrum1;
            }
            else if (@interface >= KP_Interface.sserialm1 && @interface <= KP_Interface.sserialm2)
            {
                return 10 + (@interface - KP_Interface.sserialm1);
            }
            return 0;
        }

        /// <summary>
        /// Загрузка значений по умолчанию для сетевых настроек.
        /// </summary>
        public static void LoadNetworkDefaultIECAddrAndValues(Controller controller, Encoding encoding, ref Dictionary<int, ParamVariant> result)
        {
            // Adds network settings to result. Controllers that support net configuration send
            // only the hot standby link addresses and one host name string. The others send LAN1
            // addressing, host name bytes and the gateway.
            if (!controller.OnLinux(out AgentControllerIEC agent) || (controller == null))
            {
                return;
            }

            if (result == null)
            {
                result = new Dictionary<int, ParamVariant>();
            }

            if (controller.SupportNetConfiguration())
            {
                if (controller.IsMPControllerType(out ControllerMP04 currentMP))
                {
                    if (currentMP.HotReserveActive)
                    {
                        // Fixed link addresses for the two modules, written at HS_LinkIpMp1 and
                        // HS_LinkIpMp2 in inverted byte order.
                        var hostStr = "10.98.76.1";
                        AddIPTo4ByteDataParam((int)IoaKpr.HS_LinkIpMp1, hostStr, true, ref result);

                        var hostStr2 = "10.98.76.2";
                        AddIPTo4ByteDataParam((int)IoaKpr.HS_LinkIpMp2, hostStr2, true, ref result);
                    }
                }

                var paramDhcpName = new ParamVariant();
                // The host name defaults to the controller config value. A LAN interface for which
                // IsFirstLAN holds overrides it, and if several do, the last one in the sequence
                // wins.
                var hostsName = controller.Config.DhcpName;

                var interfaceLans = controller.InterfacesLan();
                if (!interfaceLans.IsNullOrEmpty())
                {
                    foreach (var item in interfaceLans)
                    {
                        if (item.SelectInterface.IsFirstLAN())
                        {
                            hostsName = item.DhcpName;
                        }
                    }
                }

                paramDhcpName.SetValue(hostsName);
                result.Add((int)IoaKpr.StrIP_netname, paramDhcpName);
            }
            else
            {
                // Without net configuration, the main interface is LAN1 on the first device kit.
                // If the model has no such interface, the method returns without writing any
                // network key.
                int mainLANInterfaceNum = KP_Interface.LAN1.Number();
                KitNumber kit = KitNumber.FirstDevice;

                LogicNetwork.GetLANInterfaces(controller, kit);

                var mainLANInterface = LogicNetwork.GetInterfaceBy(controller, mainLANInterfaceNum, kit);
                if (mainLANInterface == null)
                {
                    return;
                }

                var paramDhcpActive = new ParamVariant();
                // IpAddressMethod is inverted against DhcpActive: 1 means static addressing and 0
                // means DHCP. The apply side reverses this with !ToBool().
                paramDhcpActive.SetValue((short)(!mainLANInterface.DhcpActive ? 1 : 0));
                result.Add((int)IoaKpr.IpAddressMethod, paramDhcpActive);

                if (encoding != null)
                {
                    // The host name bytes fill six parameters from Hostname1 (24 bytes). A 5-byte
                    // name gives a first parameter with four bytes, a second with one byte and
                    // three zero bytes, then four zero parameters; bytes past 24 are dropped. With
                    // a null encoding nothing is written.
                    var arrayDataDhcpName = encoding.GetBytes(controller.Config.DhcpName);
                    var sizeDataDhcpName = 24;
                    LoadArrayDataInUInt32Parameters((int)IoaKpr.Hostname1, arrayDataDhcpName, sizeDataDhcpName, ref result);
                }

                // Up to two host entries are kept, in settings order. Entries that
                // FunctionNetwork.IsSkipIp rejects or that are host names rather than addresses
                // are skipped, and further entries are ignored.
                var passedIps = new InterfaceSettings.IpSettings[2];
                uint countPassedIP = 0;
                foreach (var item in mainLANInterface.Settings)
                {
                    if (countPassedIP >= (uint)passedIps.Length)
                    {
                        break;
                    }

                    if (!FunctionNetwork.IsSkipIp(item.Host) && !FunctionNetwork.HasHostName(item.Host))
                    {
                        passedIps[countPassedIP] = item;
                        countPassedIP++;
                    }
                }

                var paramAddressIp = new ParamVariant();
                var paramMaskIp = new ParamVariant();
                // The first kept entry becomes the main address and mask; with no entry, both are
                // sent as 0.
                paramAddressIp.SetValue(passedIps[0] == null ? 0 : passedIps[0].Host.GetIPData(true));
                paramMaskIp.SetValue(passedIps[0] == null ? 0 : passedIps[0].Netmask.GetIPData(true));

                result.Add((int)IoaKpr.IpAddressRead, paramAddressIp);

                result.Add((int)IoaKpr.IpMask, paramMaskIp);

                // A second kept entry sets AliasEnable to 1 and fills the alias address and mask.
                // Otherwise AliasEnable is 0 and both alias values are 0.
                var hasTwoIpActive = passedIps[1] != null;
                var paramDhcpActive2 = new ParamVariant();
                paramDhcpActive2.SetValue((short)(hasTwoIpActive ? 1 : 0));
                result.Add((int)IoaKpr.AliasEnable, paramDhcpActive2);

                var paramAddressIp2 = new ParamVariant();
                var paramMaskIp2 = new ParamVariant();
                paramAddressIp2.SetValue(passedIps[1] == null ? 0 : passedIps[1].Host.GetIPData(true));
                paramMaskIp2.SetValue(passedIps[1] == null ? 0 : passedIps[1].Netmask.GetIPData(true));

                result.Add((int)IoaKpr.AliasIpAddress, paramAddressIp2);

                result.Add((int)IoaKpr.AliasIpMask, paramMaskIp2);

                // The gateway is the first route whose interface number equals LAN1's, whose
                // destination can serve as a default gateway, and whose gateway is not a skip
                // address. It is sent only with static addressing; under DHCP, or with no such
                // route, IpGateway is 0.
                var mainLANInterfaceGateways = LogicNetwork.GetRoutes(controller);
                var mainLANInterfaceGateway = mainLANInterfaceGateways.
                    FirstOrDefault(r => r != null && r.Iface.Number() == mainLANInterfaceNum && FunctionNetwork.CanIpForDefaultGateway(r.Destination) && !FunctionNetwork.IsSkipIp(r.Gateway));

                var paramGatewayIp = new ParamVariant();
                paramGatewayIp.SetValue((!mainLANInterface.DhcpActive && mainLANInterfaceGateway != null) ? mainLANInterfaceGateway.Gateway.GetIPData(true) : 0);

                result.Add((int)IoaKpr.IpGateway, paramGatewayIp);
            }
        }

        /// <summary>
        /// Получить значения по умолчанию для настройки интерфейса IEC101.
        /// </summary>
        public static IDictionary<int, ParamVariant> GetDefaultIECAddrAndValues(this Controller controller, Encoding encoding, FilterConfigurationAddresses filter)
        {
            // Returns an empty dictionary, never null, for a non-Linux controller or the
            // OnlyHotStandbySettings filter. Otherwise common entries are loaded first, then
            // network entries, into the same dictionary. WithoutCommonSettings and
            // WithoutNetworkSettings skip either part.
            Dictionary<int, ParamVariant> keyValuePairs = new Dictionary<int, ParamVariant>();
            if (!controller.OnLinux() || filter.HasFlag(FilterConfigurationAddresses.OnlyHotStandbySettings))
            {
                return keyValuePairs;
            }

            if (!filter.HasFlag(FilterConfigurationAddresses.WithoutCommonSettings))
            {
                LoadCommonDefaultIECAddrAndValues(controller, encoding, ref keyValuePairs);
            }

            if (!filter.HasFlag(FilterConfigurationAddresses.WithoutNetworkSettings))
            {
                LoadNetworkDefaultIECAddrAndValues(controller, encoding, ref keyValuePairs);
            }

            return keyValuePairs;
        }

        /// <summary>
        /// Получить адрес по умолчанию с учетом номера канала и первого адреса.
        /// </summary>
        public static IoaKpr GetDefaultChannelAddress(int numChannel, IoaKpr firstAddr)
        {
            // Maps a 0-based channel index to that channel's address for one setting. Activity has
            // a separate member per channel. The other three settings use the channel-1 member
            // plus 20, 40, 60 and 80 for channels 2 to 5, and 120, 140 and 160 for channels 6 to
            // 8; so index 5 with Channel1_TypeProtocol gives Channel1_TypeProtocol + 120. Any
            // other firstAddr, or an index outside 0..7, returns NotAddress. The same offsets are
            // written out in GetDefaultIECParameters and as case labels in
            // CreateOrUpdateCommonDataIfNeed, so a change must be made in all three.
            switch (firstAddr)
            {
                case IoaKpr.Channel1_Active:
                    switch (numChannel)
                    {
                        case 0: return IoaKpr.Channel1_Active;
                        case 1: return IoaKpr.Channel2_Active;
                        case 2: return IoaKpr.Channel3_Active;
                        case 3: return IoaKpr.Channel4_Active;
                        case 4: return IoaKpr.Channel5_Active;
                        case 5: return IoaKpr.Channel6_Active;
                        case 6: return IoaKpr.Channel7_Active;
                        case 7: return IoaKpr.Channel8_Active;
                    }
                    break;
                case IoaKpr.Channel1_TypeProtocol:
                    switch (numChannel)
                    {
                        case 0: return IoaKpr.Channel1_TypeProtocol;
                        case 1: return IoaKpr.Channel1_TypeProtocol + 20;
                        case 2: return IoaKpr.Channel1_TypeProtocol + 40;
                        case 3: return IoaKpr.Channel1_TypeProtocol + 60;
                        case 4: return IoaKpr.Channel1_TypeProtocol + 80;
                        case 5: return IoaKpr.Channel1_TypeProtocol + 120;
                        case 6: return IoaKpr.Channel1_TypeProtocol + 140;
                        case 7: return IoaKpr.Channel1_TypeProtocol + 160;
                    }
                    break;
                case IoaKpr.Channel1_InterfaceRS:
                    switch (numChannel)
                    {
                        case 0: return IoaKpr.Channel1_InterfaceRS;
                        case 1: return IoaKpr.Channel1_InterfaceRS + 20;
                        case 2: return IoaKpr.Channel1_InterfaceRS + 40;
                        case 3: return IoaKpr.Channel1_InterfaceRS + 60;
                        case 4: return IoaKpr.Channel1_InterfaceRS + 80;
                        case 5: return IoaKpr.Channel1_InterfaceRS + 120;
                        case 6: return IoaKpr.Channel1_InterfaceRS + 140;
                        case 7: return IoaKpr.Channel1_InterfaceRS + 160;
                    }
                    break;
                case IoaKpr.Channel1_InterfaceEth:
                    switch (numChannel)
                    {
                        case 0: return IoaKpr.Channel1_InterfaceEth;
                        case 1: return IoaKpr.Channel1_InterfaceEth + 20;
                        case 2: return IoaKpr.Channel1_InterfaceEth + 40;
                        case 3: return IoaKpr.Channel1_InterfaceEth + 60;
                        case 4: return IoaKpr.Channel1_InterfaceEth + 80;
                        case 5: return IoaKpr.Channel1_InterfaceEth + 120;
                        case 6: return IoaKpr.Channel1_InterfaceEth + 140;
                        case 7: return IoaKpr.Channel1_InterfaceEth + 160;
                    }
                    break;
            }
            return IoaKpr.NotAddress;
        }

        /// <summary>
        /// Получить параметры по умолчанию для интерфейса IEC101.
        /// </summary>
        public static IDictionary<int, TypeSurvey> GetDefaultIECParameters(Controller controller)
        {
            // On Linux, returns the 32 addresses GetDefaultChannelAddress yields for indexes 0 to
            // 7 of the four per-channel settings, each marked TypeSurvey.FLOAT; otherwise returns
            // an empty dictionary.
            Dictionary<int, TypeSurvey> keyValuePairs = new Dictionary<int, TypeSurvey>();
            if (controller.OnLinux())
            {
                keyValuePairs.Add((int)IoaKpr.Channel1_Active, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel2_Active, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel3_Active, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel4_Active, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel5_Active, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel6_Active, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel7_Active, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel8_Active, TypeSurvey.FLOAT);

                keyValuePairs.Add((int)IoaKpr.Channel1_TypeProtocol, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_TypeProtocol + 20, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_TypeProtocol + 40, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_TypeProtocol + 60, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_TypeProtocol + 80, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_TypeProtocol + 120, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_TypeProtocol + 140, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_TypeProtocol + 160, TypeSurvey.FLOAT);

                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceRS, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceRS + 20, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceRS + 40, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceRS + 60, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceRS + 80, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceRS + 120, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceRS + 140, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceRS + 160, TypeSurvey.FLOAT);

                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceEth, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceEth + 20, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceEth + 40, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceEth + 60, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceEth + 80, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceEth + 120, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceEth + 140, TypeSurvey.FLOAT);
                keyValuePairs.Add((int)IoaKpr.Channel1_InterfaceEth + 160, TypeSurvey.FLOAT);
            }
            return keyValuePairs;
        }

        /// <summary>
        /// Соответствует протокол настройкам в канале.
        /// </summary>
        public static bool HasSameProtocol(ChannelKP channel, ProtocolChannelCommon protocol)
        {
            // Matches by channel class with the is operator, so subclasses match too. Both MI_120
            // variants match ChannelPU_MI120, and any protocol not listed gives false.
            switch (protocol)
            {
                case ProtocolChannelCommon.IEC101: return channel is ChannelPU_101;
                case ProtocolChannelCommon.IEC104: return channel is ChannelPU_104;
                case ProtocolChannelCommon.Dlms: return channel is ChannelPU_DLMS_TCP;
                case ProtocolChannelCommon.MODBUS_RTU: return channel is ChannelPU_Modbus;
                case ProtocolChannelCommon.MI_120_1:
                case ProtocolChannelCommon.MI_120_3: return channel is ChannelPU_MI120;
                default: return false;
            }
        }

        private static void SetValueForChannelNumber<T>(this T[] values, int numberChannel, T value)
        {
            // Writes value at a 0-based index and silently drops it for a null or empty array or
            // an index outside the array. Because the arrays below are sized by MaxChannels and
            // MaxTS, addresses for channels or inputs beyond those limits are ignored.
            if (values.IsNullOrEmpty() || (numberChannel < 0) || (numberChannel >= values.Count()))
            {
                return;
            }

            values[numberChannel] = value;
        }

        private static void CreateOrUpdateCommonDataIfNeed(Controller controller, Encoding encoding, IDictionary<int, ParamVariant> paramData, bool handleMissedParams)
        {
            // Applies common settings to the model in one pass. The addresses are first collected
            // into per-channel and per-input arrays. Channels are then created or removed section
            // by section, and finally reserve power and sensor inputs are updated. Nothing happens
            // unless the controller is on Linux.
            if (!controller.OnLinux(out AgentControllerIEC agent))
            {
                return;
            }

            // Negative limits are clamped to 0. That gives empty arrays, so
            // SetValueForChannelNumber drops every channel and input address and the section loop
            // below does not run.
            int maxChannels = controller.MaxChannels();
            if (maxChannels < 0)
            {
                maxChannels = 0;
            }

            int maxTS = controller.MaxTS();
            if (maxTS < 0)
            {
                maxTS = 0;
            }

            // The arrays start at their defaults: false for activity and the zero enum value for
            // protocols and interfaces. An address absent from paramData therefore leaves its
            // channel inactive, and an existing channel in that section is removed below, whatever
            // handleMissedParams says.
            bool[] touTSisActive = new bool[maxTS];
            bool[] isActiveChannels = new bool[maxChannels];
            IEC_ChannelProtocol[] protocols = new IEC_ChannelProtocol[maxChannels];
            KP_Interface[] interfacesKpMain = new KP_Interface[maxChannels];
            KP_Interface[] interfacesKpReserve = new KP_Interface[maxChannels];

            foreach (var item in paramData)
            {
                int address = item.Key;
                switch (address)
                {
                    // Radio watch is applied at once rather than through the arrays. A value of 0
                    // removes every radio watch channel and its agent. Any other value creates one
                    // channel with -1 if there is none, or, with several, keeps the first and
                    // removes the rest with their agents.
                    case (int)IoaKpr.SOEV_RC_Enable:
                        var radioWatchChannels = agent?.GetRadioWatchChannels().ToArray();

                        if (item.Value.ToInt() == 0)
                        {
                            if (!radioWatchChannels.IsNullOrEmpty())
                            {
                                foreach (var ch in radioWatchChannels)
                                {
                                    controller.RemoveAgentForChannel(ch);
                                    ch.Remove();
                                }
                            }
                        }
                        else
                        {
                            if (radioWatchChannels.IsNullOrEmpty())
                            {
                                controller.Channels.CreateChannelRadiowatch(-1);
                            }
                            else if (!radioWatchChannels.IsNullOrEmpty() && radioWatchChannels.Count() > 1)
                            {
                                foreach (var ch in radioWatchChannels)
                                {
                                    if (ch != radioWatchChannels.FirstOrDefault())
                                    {
                                        controller.RemoveAgentForChannel(ch);
                                        ch.Remove();
                                    }
                                }
                            }
                        }
                        break;
                    //NI2 MAIN
                    case (int)(IoaKpr.Channel1_InterfaceRS + 20):
                        // RS interface numbers for channels 2 to 8 go through
                        // GetInterfaceByNumberInterfaceInCenter, so an unmapped number becomes
                        // vfrum1. The cases are not in numeric order, and channel 1 comes after
                        // channel 8.
                        interfacesKpMain.SetValueForChannelNumber(1, GetInterfaceByNumberInterfaceInCenter(item.Value.ToInt()));
                        break;
                    //NI3 MAIN
                    case (int)(IoaKpr.Channel1_InterfaceRS + 40):
                        interfacesKpMain.SetValueForChannelNumber(2, GetInterfaceByNumberInterfaceInCenter(item.Value.ToInt()));
                        break;
                    //NI4 MAIN
                    case (int)(IoaKpr.Channel1_InterfaceRS + 60):
                        interfacesKpMain.SetValueForChannelNumber(3, GetInterfaceByNumberInterfaceInCenter(item.Value.ToInt()));
                        break;
                    //NI5 MAIN
                    case (int)(IoaKpr.Channel1_InterfaceRS + 80):
                        interfacesKpMain.SetValueForChannelNumber(4, GetInterfaceByNumberInterfaceInCenter(item.Value.ToInt()));
                        break;
                    //NI6 MAIN
                    case (int)(IoaKpr.Channel1_InterfaceRS + 120):
                        interfacesKpMain.SetValueForChannelNumber(5, GetInterfaceByNumberInterfaceInCenter(item.Value.ToInt()));
                        break;
                    //NI7 MAIN
                    case (int)(IoaKpr.Channel1_InterfaceRS + 140):
                        interfacesKpMain.SetValueForChannelNumber(6, GetInterfaceByNumberInterfaceInCenter(item.Value.ToInt()));
                        break;
                    //NI8 MAIN
                    case (int)(IoaKpr.Channel1_InterfaceRS + 160):
                        interfacesKpMain.SetValueForChannelNumber(7, GetInterfaceByNumberInterfaceInCenter(item.Value.ToInt()));
                        break;

                    //NI1 MAIN
                    case (int)IoaKpr.Channel1_InterfaceRS:
                        interfacesKpMain.SetValueForChannelNumber(0, GetInterfaceByNumberInterfaceInCenter(item.Value.ToInt()));
                        break;

                    //LAN КАНАЛА 1
                    case (int)IoaKpr.Channel1_InterfaceEth:
                        // LAN interface numbers fill a separate array, used instead of the RS
                        // interface when the channel protocol runs over TCP; 0 means LAN1.
                        interfacesKpReserve.SetValueForChannelNumber(0, GetLANInterfaceByNumber(item.Value.ToInt()));
                        break;
                    //LAN КАНАЛА 2
                    case (int)(IoaKpr.Channel1_InterfaceEth + 20):
                        interfacesKpReserve.SetValueForChannelNumber(1, GetLANInterfaceByNumber(item.Value.ToInt()));
                        break;
                    //LAN КАНАЛА 3
                    case (int)(IoaKpr.Channel1_InterfaceEth + 40):
                        interfacesKpReserve.SetValueForChannelNumber(2, GetLANInterfaceByNumber(item.Value.ToInt()));
                        break;
                    //LAN КАНАЛА 4
                    case (int)(IoaKpr.Channel1_InterfaceEth + 60):
                        interfacesKpReserve.SetValueForChannelNumber(3, GetLANInterfaceByNumber(item.Value.ToInt()));
                        break;
                    //LAN КАНАЛА 5
                    case (int)(IoaKpr.Channel1_InterfaceEth + 80):
                        interfacesKpReserve.SetValueForChannelNumber(4, GetLANInterfaceByNumber(item.Value.ToInt()));
                        break;
                    //LAN КАНАЛА 6
                    case (int)(IoaKpr.Channel1_InterfaceEth + 120):
                        interfacesKpReserve.SetValueForChannelNumber(5, GetLANInterfaceByNumber(item.Value.ToInt()));
                        break;
                    //LAN КАНАЛА 7
                    case (int)(IoaKpr.Channel1_InterfaceEth + 140):
                        interfacesKpReserve.SetValueForChannelNumber(6, GetLANInterfaceByNumber(item.Value.ToInt()));
                        break;
                    //LAN КАНАЛА 8
                    case (int)(IoaKpr.Channel1_InterfaceEth + 160):
                        interfacesKpReserve.SetValueForChannelNumber(7, GetLANInterfaceByNumber(item.Value.ToInt()));
                        break;

                    //ПРОТОКОЛ 1
                    case (int)IoaKpr.Channel1_TypeProtocol:
                        // The protocol number is cast to IEC_ChannelProtocol without a range
                        // check. Values whose channel protocol is none of the six supported ones
                        // become IEC101 further down.
                        protocols.SetValueForChannelNumber(0, (IEC_ChannelProtocol)item.Value.ToInt());
                        break;
                    //ПРОТОКОЛ 2
                    case (int)(IoaKpr.Channel1_TypeProtocol + 20):
                        protocols.SetValueForChannelNumber(1, (IEC_ChannelProtocol)item.Value.ToInt());
                        break;
                    //ПРОТОКОЛ 3
                    case (int)(IoaKpr.Channel1_TypeProtocol + 40):
                        protocols.SetValueForChannelNumber(2, (IEC_ChannelProtocol)item.Value.ToInt());
                        break;
                    //ПРОТОКОЛ 4
                    case (int)(IoaKpr.Channel1_TypeProtocol + 60):
                        protocols.SetValueForChannelNumber(3, (IEC_ChannelProtocol)item.Value.ToInt());
                        break;
                    //ПРОТОКОЛ 5
                    case (int)(IoaKpr.Channel1_TypeProtocol + 80):
                        protocols.SetValueForChannelNumber(4, (IEC_ChannelProtocol)item.Value.ToInt());
                        break;
                    //ПРОТОКОЛ 6
                    case (int)(IoaKpr.Channel1_TypeProtocol + 120):
                        protocols.SetValueForChannelNumber(5, (IEC_ChannelProtocol)item.Value.ToInt());
                        break;
                    //ПРОТОКОЛ 7
                    case (int)(IoaKpr.Channel1_TypeProtocol + 140):
                        protocols.SetValueForChannelNumber(6, (IEC_ChannelProtocol)item.Value.ToInt());
                        break;
                    //ПРОТОКОЛ 8
                    case (int)(IoaKpr.Channel1_TypeProtocol + 160):
                        protocols.SetValueForChannelNumber(7, (IEC_ChannelProtocol)item.Value.ToInt());
                        break;

                    //НОМЕР КАНАЛА 1
                    case (int)IoaKpr.Channel1_Active:
                        // Channel activity uses the separate per-channel Active members rather
                        // than offsets from channel 1.
                        isActiveChannels.SetValueForChannelNumber(0, item.Value.ToBool());
                        break;
                    //НОМЕР КАНАЛА 2
                    case (int)IoaKpr.Channel2_Active:
                        isActiveChannels.SetValueForChannelNumber(1, item.Value.ToBool());
                        break;
                    //НОМЕР КАНАЛА 3
                    case (int)IoaKpr.Channel3_Active:
                        isActiveChannels.SetValueForChannelNumber(2, item.Value.ToBool());
                        break;
                    //НОМЕР КАНАЛА 4
                    case (int)IoaKpr.Channel4_Active:
                        isActiveChannels.SetValueForChannelNumber(3, item.Value.ToBool());
                        break;
                    //НОМЕР КАНАЛА 5
                    case (int)IoaKpr.Channel5_Active:
                        isActiveChannels.SetValueForChannelNumber(4, item.Value.ToBool());
                        break;
                    //НОМЕР КАНАЛА 6
                    case (int)IoaKpr.Channel6_Active:
                        isActiveChannels.SetValueForChannelNumber(5, item.Value.ToBool());
                        break;
                    //НОМЕР КАНАЛА 7
                    case (int)IoaKpr.Channel7_Active:
                        isActiveChannels.SetValueForChannelNumber(6, item.Value.ToBool());
                        break;
                    //НОМЕР КАНАЛА 8
                    case (int)IoaKpr.Channel8_Active:
                        isActiveChannels.SetValueForChannelNumber(7, item.Value.ToBool());
                        break;

                    //ТС1 Активность
                    case (int)IoaKpr.TS1_Activity:
                        // Input activity addresses step by 10 from TS1_Activity for input indexes
                        // 0 to 7, and they are applied to MP controller inputs only.
                        touTSisActive.SetValueForChannelNumber(0, item.Value.ToBool());
                        break;
                    //ТС2 Активность
                    case (int)IoaKpr.TS1_Activity + 10:
                        touTSisActive.SetValueForChannelNumber(1, item.Value.ToBool());
                        break;
                    //ТС3 Активность
                    case (int)IoaKpr.TS1_Activity + 20:
                        touTSisActive.SetValueForChannelNumber(2, item.Value.ToBool());
                        break;
                    //ТС4 Активность
                    case (int)IoaKpr.TS1_Activity + 30:
                        touTSisActive.SetValueForChannelNumber(3, item.Value.ToBool());
                        break;
                    //ТС5 Активность
                    case (int)IoaKpr.TS1_Activity + 40:
                        touTSisActive.SetValueForChannelNumber(4, item.Value.ToBool());
                        break;
                    //ТС6 Активность
                    case (int)IoaKpr.TS1_Activity + 50:
                        touTSisActive.SetValueForChannelNumber(5, item.Value.ToBool());
                        break;
                    //ТС7 Активность
                    case (int)IoaKpr.TS1_Activity + 60:
                        touTSisActive.SetValueForChannelNumber(6, item.Value.ToBool());
                        break;
                    //ТС8 Активность
                    case (int)IoaKpr.TS1_Activity + 70:
                        touTSisActive.SetValueForChannelNumber(7, item.Value.ToBool());
                        break;
                }
            }

            // handleMissedParams matters only for radio watch. With it, a paramData lacking
            // SOEV_RC_Enable removes every radio watch channel and its agent; without it, those
            // channels are left as they are.
            if (handleMissedParams)
            {
                if (paramData.Keys.All(k => k != (int)IoaKpr.SOEV_RC_Enable))
                {
                    var radioWatchChannels = agent?.GetRadioWatchChannels().ToArray();
                    if (!radioWatchChannels.IsNullOrEmpty())
                    {
                        foreach (var ch in radioWatchChannels)
                        {
                            controller.RemoveAgentForChannel(ch);
                            ch.Remove();
                        }
                    }
                }
            }

            // An MP input's Number is used directly as the array index, so Number 0 takes the
            // TS1_Activity value. Inputs with a number outside the array keep their Activity, and
            // an input whose address was absent gets false from the array default.
            if (controller.IsMPControllerType(out ControllerMP04 currentMp))
            {
                IEnumerable<InputTS_MP> tsMpEnumerable = currentMp.InputsTS_KP();
                if (!tsMpEnumerable.IsNullOrEmpty())
                {
                    foreach (var tsMp in tsMpEnumerable)
                    {
                        int number = tsMp.Number;
                        if (number >= 0 && number < touTSisActive.Length)
                        {
                            tsMp.Activity = touTSisActive[number];
                        }
                    }
                }
            }

            // allKPChannels is the working list of channels to detach. A section's kept channel is
            // taken out of it below, and everything that remains gets RemoveAgentForChannel at the
            // end: channels removed from their section in this loop, and any channel that is not
            // the first ChannelPU of an active section. allKPChannelsArr is a separate snapshot,
            // so those removals do not change the section lookups.
            List<ChannelKP> allKPChannels = controller.Channels.ChannelsTotal.Where(ch => !(ch is ChannelRCH)).ToList();
            var allKPChannelsArr = controller.Channels.ChannelsTotal.Where(ch => !(ch is ChannelRCH)).ToArray();
            for (int i = 0; i < isActiveChannels.Length; i++)
            {
                bool isExist = isActiveChannels[i];
                var protocol = protocols[i];
                // Protocols over TCP take the LAN interface; every other protocol takes the centre
                // interface number.
                KP_Interface mainInterface = protocol switch
                {
                    IEC_ChannelProtocol.IEC104 or IEC_ChannelProtocol.MODBUS_TCP or IEC_ChannelProtocol.DLMS_TCP_HDLC => interfacesKpReserve[i],
                    _ => interfacesKpMain[i],
                };

                // Only six protocol families can back a new channel; any other result of
                // GetChannelProtocol creates an IEC101 channel.
                var protocolChannel = protocols[i].GetChannelProtocol();
                if (protocolChannel != ProtocolChannelCommon.MODBUS_RTU &&
                    protocolChannel != ProtocolChannelCommon.IEC101 &&
                    protocolChannel != ProtocolChannelCommon.IEC104 &&
                    protocolChannel != ProtocolChannelCommon.Dlms &&
                    protocolChannel != ProtocolChannelCommon.MI_120_1 &&
                    protocolChannel != ProtocolChannelCommon.MI_120_3)
                {
                    protocolChannel = ProtocolChannelCommon.IEC101;
                }

                // The query is deferred and runs again for Count() and First(), over the snapshot
                // rather than the live channel list.
                var currentKpChannel = allKPChannelsArr.Where(channelKp => channelKp is ChannelPU && channelKp.NumberSection == i).Select(channelKP => channelKP as ChannelPU);
                bool currentExist = currentKpChannel != null && currentKpChannel.Count() > 0;

                // An existing channel in an active section is kept as is, and neither its protocol
                // nor its interface is updated from paramData. In an inactive section it is
                // removed and currentExist is cleared, so no new channel is created there either.
                if (currentExist)
                {
                    var mainChannel = currentKpChannel.First();
                    if (isExist)
                    {
                        allKPChannels.Remove(mainChannel);
                    }
                    else
                    {
                        controller.Channels.RemoveChannel(mainChannel);
                        currentExist = false;
                    }
                }

                // A new channel is created only for an active section without a ChannelPU. It uses
                // the normalised protocol, the section index, the definition's name, and the
                // interface picked by the switch above. It is not in allKPChannels, so
                // RemoveAgentForChannel is not called on it.
                if (isExist && !currentExist)
                {
                    var channelKp = controller.Channels.CreateChannelMain(protocolChannel, i);
                    channelKp.Name = channelKp.Object.Definition.Name;
                    channelKp.SelectInterfaceProperty.Set(mainInterface);
                }
            }

            foreach (var ch in allKPChannels)
            {
                controller.RemoveAgentForChannel(ch);
            }

            if (controller.SupportEventsIVKEOnLinux())
            {
                if (controller.IsKPRControllerType(out ControllerKPR01M currentKPR))
                {

                    // KPR reserve settings change only when module, input and inversion are all
                    // present; if any one is missing, all three stay as they were.
                    if (paramData.TryGetValue((int)IoaKpr.TmReservePowerModule, out ParamVariant reservePower) &&
                        paramData.TryGetValue((int)IoaKpr.TmReservePowerInput, out ParamVariant reserveTC) &&
                        paramData.TryGetValue((int)IoaKpr.TmReservePowerInverse, out ParamVariant reverseReserve))
                    {
                        currentKPR.ReserveModule = reservePower.ToInt();
                        currentKPR.Config.ReservePowerTC = reserveTC.ToInt();
                        currentKPR.ReserveInverse = reverseReserve.ToBool();
                    }

                    // Every input's TypeEvent is reset to 0 before the sensor keys are read, so a
                    // missing or unmatched lid or door key leaves no input marked.
                    var inputsKpr = currentKPR.InputsTS_KP().ToArray();

                    foreach (var input in inputsKpr)
                    {
                        input.TypeEvent = 0;
                    }

                    // The lid input is found by Number, and both the input key and the inversion
                    // key are required. Example: input number 3 with inversion true marks input 3
                    // with TypeEvent 1 and Inversion true; a number that matches no input changes
                    // nothing.
                    if (paramData.TryGetValue((int)IoaKpr.TmOpenLidInput, out ParamVariant numberLidParam) &&
                        paramData.TryGetValue((int)IoaKpr.TmOpenLidInverse, out ParamVariant inverLidParam))
                    {
                        var lid = inputsKpr.FirstOrDefault(i => i.Number == numberLidParam.ToInt());
                        if (lid != null)
                        {
                            lid.TypeEvent = 1;
                            lid.Inversion = inverLidParam.ToBool();
                        }
                    }

                    if (paramData.TryGetValue((int)IoaKpr.TmOpenDoorInput, out ParamVariant numberDoorParam) &&
                        paramData.TryGetValue((int)IoaKpr.TmOpenDoorInverse, out ParamVariant inverDoorParam))
                    {
                        var doorSensor = inputsKpr.FirstOrDefault(i => i.Number == numberDoorParam.ToInt());
                        if (doorSensor != null)
                        {
                            doorSensor.TypeEvent = 2;
                            doorSensor.Inversion = inverDoorParam.ToBool();
                        }
                    }
                }

                // An MP controller goes through the same steps with the reserve, lid and door
                // keys.
                if (controller.IsMPControllerType(out ControllerMP04 currentMP))
                {
                    if (paramData.TryGetValue((int)IoaKpr.TmReservePowerModule, out ParamVariant reservePower) &&
                        paramData.TryGetValue((int)IoaKpr.TmReservePowerInput, out ParamVariant reserveTC) &&
                        paramData.TryGetValue((int)IoaKpr.TmReservePowerInverse, out ParamVariant reverseReserve))
                    {
                        currentMP.ReserveModule = reservePower.ToInt();
                        currentMP.Config.ReservePowerTC = reserveTC.ToInt();
                        currentMP.ReserveInverse = reverseReserve.ToBool();
                    }

                    var inputsMp = currentMP.InputsTS_KP().ToArray();

                    foreach (var input in inputsMp)
                    {
                        input.TypeEvent = 0;
                    }

                    if (paramData.TryGetValue((int)IoaKpr.TmOpenLidInput, out ParamVariant numberLidParam) &&
                        paramData.TryGetValue((int)IoaKpr.TmOpenLidInverse, out ParamVariant inverLidParam))
                    {
                        var lid = inputsMp.FirstOrDefault(i => i.Number == numberLidParam.ToInt());
                        if (lid != null)
                        {
                            lid.TypeEvent = 1;
                            lid.Inversion = inverLidParam.ToBool();
                        }
                    }

                    if (paramData.TryGetValue((int)IoaKpr.TmOpenDoorInput, out ParamVariant numberDoorParam) &&
                        paramData.TryGetValue((int)IoaKpr.TmOpenDoorInverse, out ParamVariant inverDoorParam))
                    {
                        var doorSensor = inputsMp.FirstOrDefault(i => i.Number == numberDoorParam.ToInt());
                        if (doorSensor != null)
                        {
                            doorSensor.TypeEvent = 2;
                            doorSensor.Inversion = inverDoorParam.ToBool();
                        }
                    }
                }
            }
        }

        private static void CreateOrUpdateNetworkDataIfNeed(Controller controller, KitNumber kit, Encoding encoding, IDictionary<int, ParamVariant> paramData, bool handleMissedParams)
        {
            // Network settings are applied only on Linux controllers without net configuration;
            // for the others this method changes nothing. LAN1 is the main interface, and LAN2 and
            // LAN3 are the only additional interfaces handled.
            if (!controller.OnLinux(out AgentControllerIEC agent))
            {
                return;
            }

            if (!controller.SupportNetConfiguration())
            {
                KP_Interface mainLANInterface = KP_Interface.LAN1;
                int mainLANInterfaceNum = mainLANInterface.Number();

                var mainLANInterfaceObject = controller.InterfacesLan().FirstOrDefault(i => i.SelectInterface == mainLANInterface);
                var additionalLANInterfaces = controller.InterfacesLan().Where(i => i.SelectInterface != mainLANInterface);

                bool mainDhcpActive = false;

                if (mainLANInterfaceObject != null)
                {
                    // The controller's routes and LAN1's hosts for this kit are cleared before any
                    // key is read, so when the IP keys are missing LAN1 ends up with no host.
                    var mainLANInterfaceSettings = LogicNetwork.GetInterfaces(mainLANInterfaceObject, kit);

                    LogicNetwork.RemoveAllRoute(controller);
                    mainLANInterfaceObject.RemoveAllHosts(kit);

                    var lans = LogicNetwork.GetDefaultGateways(controller).ToArray();

                    // Only the gateway of an existing default gateway entry on LAN1 is updated;
                    // when there is none, IpGateway creates nothing.
                    var selectedGateway = lans.FirstOrDefault(r => r.Iface == mainLANInterface);

                    if (selectedGateway != null && paramData.TryGetValue((int)IoaKpr.IpGateway, out ParamVariant gatewayAddr))
                    {
                        // Addresses arrive as 32-bit values with their bytes inverted, as
                        // LoadNetworkDefaultIECAddrAndValues packs them.
                        selectedGateway.Gateway = gatewayAddr.ToUInt().GetIPString(true);
                    }

                    // IpAddressMethod 1 turns DHCP off and 0 turns it on. Without the key, the
                    // interface keeps its DhcpActive value while mainDhcpActive stays false, which
                    // lets the LAN2 and LAN3 addresses below be applied.
                    if (paramData.TryGetValue((int)IoaKpr.IpAddressMethod, out ParamVariant dhcpActive))
                    {
                        mainLANInterfaceSettings.DhcpActive = !dhcpActive.ToBool();
                        mainDhcpActive = !dhcpActive.ToBool();
                    }

                    // The host name is reassembled from the six parameters Hostname1 to Hostname1
                    // + 5, the range the get side fills.
                    if (paramData.TryGetValue((int)IoaKpr.Hostname1, out ParamVariant dhcpName))
                    {
                        controller.Config.DhcpName = GetStringValue(IoaKpr.Hostname1, IoaKpr.Hostname1 + 5, paramData, encoding);
                    }

                    // Static addresses are added only with DHCP off. The main pair needs both
                    // address and mask, and the alias pair needs AliasEnable true plus both alias
                    // values.
                    if (!mainLANInterfaceSettings.DhcpActive)
                    {
                        if (paramData.TryGetValue((int)IoaKpr.IpAddressRead, out ParamVariant ipAdr) &&
                            paramData.TryGetValue((int)IoaKpr.IpMask, out ParamVariant maskIp))
                        {
                            var mainIpAdr = ipAdr.ToUInt().GetIPString(true);
                            var mainMaskAdr = maskIp.ToUInt().GetIPString(true);
                            mainLANInterfaceSettings.AddHost(kit, mainIpAdr, mainMaskAdr);
                        }

                        if (paramData.TryGetValue((int)IoaKpr.AliasEnable, out ParamVariant has2IpActive) &&
                            has2IpActive.ToBool() &&
                            paramData.TryGetValue((int)IoaKpr.AliasIpAddress, out ParamVariant ipAdr2) &&
                            paramData.TryGetValue((int)IoaKpr.AliasIpMask, out ParamVariant maskIp2))
                        {
                            var mainIpAdr = ipAdr2.ToUInt().GetIPString(true);
                            var mainMaskAdr = maskIp2.ToUInt().GetIPString(true);
                            mainLANInterfaceSettings.AddHost(kit, mainIpAdr, mainMaskAdr);
                        }
                    }
                }

                if (!additionalLANInterfaces.IsNullOrEmpty())
                {
                    foreach (var item in additionalLANInterfaces)
                    {
                        // LAN2 takes IpAddressEth2 and LAN3 takes IpAddressEth3; other interfaces
                        // are skipped untouched. A handled interface has its hosts cleared even
                        // when no new address follows.
                        if (item.SelectInterface != KP_Interface.LAN2 && item.SelectInterface != KP_Interface.LAN3)
                        {
                            continue;
                        }
                        var startIPaddr = item.SelectInterface == KP_Interface.LAN3 ? IoaKpr.IpAddressEth3 : IoaKpr.IpAddressEth2;
                        item.RemoveAllHosts(kit);

                        var gateway = LogicNetwork.GetInterfaces(item, kit);

                        if (!mainDhcpActive && paramData.TryGetValue((int)startIPaddr, out ParamVariant dataIp))
                        {
                            var ip = dataIp.ToUInt().GetIPString(true);
                            gateway.AddHost(kit, ip, "255.255.255.0");
                        }
                    }
                }
            }
        }

        public static void CreateOrUpdateDataIfNeed(this Controller controller, KitNumber kit, Encoding encoding, IDictionary<int, ParamVariant> paramData, bool handleMissedParams, FilterConfigurationAddresses filter)
        {
            // Mirrors GetDefaultIECAddrAndValues: the same Linux check and filter flags decide
            // whether common settings, then network settings, are applied from paramData.
            if (!controller.OnLinux() || filter.HasFlag(FilterConfigurationAddresses.OnlyHotStandbySettings))
            {
                return;
            }

            if (!filter.HasFlag(FilterConfigurationAddresses.WithoutCommonSettings))
            {
                CreateOrUpdateCommonDataIfNeed(controller, encoding, paramData, handleMissedParams);
            }

            if (!filter.HasFlag(FilterConfigurationAddresses.WithoutNetworkSettings))
            {
                CreateOrUpdateNetworkDataIfNeed(controller, kit, encoding, paramData, handleMissedParams);
            }
        }

    }


}
