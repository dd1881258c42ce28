/*
 * Reads and writes the iecsets.bin settings file: a CfgHeader, then 8-byte records, then a
 * two-byte CRC-16 over everything before it. Each record holds a shifted 16-bit address, a 16-bit
 * IEC type ID and a four-byte value. ToModel checks the CRC, decodes the records into an
 * address-to-ParamVariant map and pushes that map into the controller's agent between the
 * BeforeRead and AfterRead handlers. FromModel gathers default and read-write values, encodes each
 * one with GetItemBytes, appends the CRC and writes the file between BeforeGenerate and
 * AfterGenerate. BitConverter sets the byte order, so it follows the machine's endianness.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Grid;
using lib60870;
using lib60870.CS101;
using NLog;
using Melnoro.Dictionary;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.Logic.KP;
using Melnoro.Model.Iec870;
using Melnoro.Model.Iec870.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Strings;
using ConfigurationHandlers = Melnoro.Logic.KP.ConfigurationHandlers;

namespace Melnoro.CfgFiles.RAY.SetsIecConf
{
    public class SetsIecBin
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private const int CrcSize = 2;
        /// <summary>
        /// The address and type fields are each two bytes wide; together with sizeof(float) they
        /// give the 8-byte step between records.
        /// </summary>
        private const int _sizeAddr = 2;
        private const int _sizeIecType = 2;

        public bool ToModel(Controller kp, KitNumber kit, string dir, Action<string> addProblem, Action<string> fixProblem, FilterConfigurationAddresses filter)
        {
            if (kp == null || kp.Agent == null)
            {
                return false;
            }
            ConfigurationHandlers.CommonConfigurationHandler.BeforeRead(kp);

            // ReadAllBytes throws if the file or folder is missing, and this method does not catch
            // the exception.
            var file = System.IO.File.ReadAllBytes(ExtensionsPath.CombineWin(dir, @"/KPR/BASE/CFG/iecsets.bin"));

            // The CRC is computed over the whole file, including its trailing CRC bytes. For this
            // reflected CRC with no final XOR, data followed by its own CRC (low byte first) gives
            // zero, so a file written by FromModel passes.
            if (file == null || file.Length == 0 || !CheckCRC16(file.ToList()))
            {
                return false;
            }

            var header = new CfgHeader(file, 0);
            const int startIndex = CfgHeader.Size;
            var end = file.Length - CrcSize;
            var addrAndValues = new Dictionary<int, ParamVariant>();
            // Each record takes 2+2+4 = 8 bytes, and the bound admits only records that end before
            // the CRC. Example: a 34-byte file has end 32 and bound 24, so i takes the values 16
            // and 24 and two records are read. Leftover bytes too short for a full record are
            // ignored.
            for (var i = startIndex; i <= end - _sizeAddr - _sizeIecType - sizeof(float); i += _sizeAddr + _sizeIecType + sizeof(float))
            {
                var ioa = BitConverter.ToUInt16(file, i);
                var typeTemp = BitConverter.ToUInt16(file, i + 2);

                // An unknown type number is kept as an undefined TypeID and goes to the signed-int
                // branch below.
                var iec = (TypeID)System.Enum.ToObject(typeof(TypeID), typeTemp);
                object val = null;
                // The three float measured-value types read their four bytes as float, M_BO_NA_1
                // reads them as an unsigned 32-bit bitstring, and every other type reads them as a
                // signed int.
                if (iec == TypeID.M_ME_NC_1 || iec == TypeID.M_ME_TC_1 || iec == TypeID.M_ME_TF_1)
                {
                    val = BitConverter.ToSingle(file, i + _sizeAddr + _sizeIecType);
                }
                else if (iec == TypeID.M_BO_NA_1)
                {
                    val = BitConverter.ToUInt32(file, i + _sizeAddr + _sizeIecType);
                }
                else
                {
                    val = BitConverter.ToInt32(file, i + _sizeAddr + _sizeIecType);
                }
                var param = new ParamVariant();
                param.SetValue(val, iec);

                // The stored address goes back through FromShifted, the counterpart of the
                // ToShifted call used when writing. Because the dictionary indexer is used, a
                // later record with the same address replaces an earlier one.
                var adr = IoaCommonLinux.FromShifted(ioa);
                addrAndValues[adr] = param;
            }

            // The map is passed by ref so the helper can replace it; if it comes back empty, the
            // model is left as it is and success is reported.
            ExtensionsProtocolSpecification.UpdateUsedAddressValuePairsBy(kp.Agent, filter, ref addrAndValues);

            if (addrAndValues.IsNullOrEmpty())
            {
                return true;
            }

            ExtensionProtocolExchange.CreateOrUpdateDataIfNeed(kp, kit, Encoding(), addrAndValues, handleMissedParams: true, filter: filter);

            var allProperties = kp.Agent.GetAllProperties(ExtensionsProtocolSpecification.RWModif.OnlyReadWrite);
            if (allProperties == null || allProperties.Count() == 0)
            {
                return true;
            }

            kp.Agent.UpdateAllProperties(allProperties, (IDictionary<int, ParamVariant>)addrAndValues, CancellationToken.None);

            ConfigurationHandlers.CommonConfigurationHandler.AfterRead(kp, addProblem, fixProblem);

            return true;
        }

        public IEnumerable<string> FromModel(Controller kp, string dir, Action<string> addProblem, Action<string> fixProblem, FilterConfigurationAddresses filter)
        {
            // Only IEC agents are handled; for any other agent nothing is written and an empty
            // list is returned.
            var agentIec = kp.Agent as AgentControllerIEC;
            if (agentIec == null)
            {
                return new List<string>();
            }
            ConfigurationHandlers.CommonConfigurationHandler.BeforeGenerate(kp, addProblem, fixProblem);

            var fn = ExtensionsPath.CombineWin(dir, @"/KPR/BASE/CFG/iecsets.bin");

            _logger.Info(@"Формируем файл /KPR/BASE/CFG/iecsets.bin");

            var properties = kp.Agent.GetAllProperties(ExtensionsProtocolSpecification.RWModif.OnlyReadWrite);
            var useDefault = ExtensionProtocolExchange.GetDefaultIECAddrAndValues(kp, Encoding(), filter);
            // Only read-write properties tagged T_Surv_SetsBin are collected here, because
            // GetTypeSurveyTags(true) returns just that tag.
            var addrAndValues = ExtensionsProtocolSpecification.GetAllAddrAndValuesByProtocolAndTags( agentIec, properties, ConstsDictionary.GetSpecificationByTypeConnect(agentIec.TypeProtocol), GetTypeSurveyTags(true), filter, false);

            if (useDefault.IsNullOrEmpty() && addrAndValues.IsNullOrEmpty())
            {
                return new List<string>();
            }

            //формируем массив
            var arraySets = new List<Byte>();
            // A new header is stamped with the current local time, version 1 and the default
            // channel.
            var header = new CfgHeader();
            //тут хедер
            arraySets.AddRange(header.GetData());

            if (!useDefault.IsNullOrEmpty())
            {
                foreach (var item in useDefault)
                {
                    arraySets.AddRange(GetItemBytes(item.Key, item.Value));
                }
            }


            // Default values are written before tagged values. If an address appears in both, both
            // records are written; on reading, the later one (the tagged value) wins through the
            // dictionary overwrite in ToModel.
            if (!addrAndValues.IsNullOrEmpty())
            {
                foreach (var item in addrAndValues)
                {
                    arraySets.AddRange(GetItemBytes(item.Key, item.Value));
                }
            }

            // The CRC covers the header and every record. BitConverter writes it low byte first on
            // little-endian hardware, which makes CheckCRC16 over the whole file come out to zero.
            var crc = GetHashCRC16(arraySets.ToArray());
            arraySets.AddRange(BitConverter.GetBytes(crc));

            //формируем файл
            var dire = System.IO.Path.GetDirectoryName(fn);
            if (!Directory.Exists(dire))
            {
                Directory.CreateDirectory(dire);
            }
            File.WriteAllBytes(fn, arraySets.ToArray());

            ConfigurationHandlers.CommonConfigurationHandler.AfterGenerate(kp);
            // The returned path is relative to dir, in the same form as the one combined above.
            return new[] { @"/KPR/BASE/CFG/iecsets.bin" };
        }

        /// <summary>
        /// Windows code page 1251 is passed to the data-exchange helpers by both ToModel and
        /// FromModel, so reading and writing use the same encoding.
        /// </summary>
        private Encoding Encoding()
        {
            return System.Text.Encoding.GetEncoding(1251);
        }

        private byte[] GetItemBytes(int adr, ParamVariant param)
        {
            var itemBytes = new List<byte>();
            //преобразование векторов адресации (последние 4 бита в начале - для уставок)
            var xadr = (ushort)IoaCommonLinux.ToShifted(adr);
            itemBytes.AddRange(BitConverter.GetBytes(xadr));

            var typeMeas = (short)param.IecType;
            itemBytes.AddRange(BitConverter.GetBytes(typeMeas));

            float fVal;
            // Float types try a float parse first; if the text does not parse as a float, they
            // fall through to the int and uint attempts below.
            if (typeMeas == (short)TypeID.M_ME_NC_1 || typeMeas == (short)TypeID.M_ME_TC_1 || typeMeas == (short)TypeID.M_ME_TF_1) //флоат-тип
            {
                if (float.TryParse(param.ToString(), out fVal))
                {
                    itemBytes.AddRange(BitConverter.GetBytes(fVal));
                    _logger.Debug($@"Параметр: {adr} - исходный адрес, ({xadr} - адрес для файла уставок) >> ({typeMeas} - тип мэка) >> ({fVal} - значение)");
                    return itemBytes.ToArray();
                }
            }
            int iVal;
            // Values are parsed from ToString text. For example, "4000000000" overflows int and is
            // written by the uint branch, while "-5" is written here as a signed int.
            if (int.TryParse(param.ToString(), out iVal))
            {
                itemBytes.AddRange(BitConverter.GetBytes(iVal));
                _logger.Debug($@"Параметр: {adr} - исходный адрес, ({xadr} - адрес для файла уставок) >> ({typeMeas} - тип мэка) >> ({iVal} - значение)");
                return itemBytes.ToArray();
            }

            //если какие-то проблемы, то на всякий случай записываем как биты
            uint val;
            if (uint.TryParse(param.ToString(), out val))
            {
                itemBytes.AddRange(BitConverter.GetBytes(val));
                _logger.Debug($@"Параметр: {adr} - исходный адрес, ({xadr} - адрес для файла уставок) >> ({typeMeas} - тип мэка) >> ({val} - значение)");
                return itemBytes.ToArray();
            }

            //удаляем значение
            itemBytes.RemoveRange(itemBytes.Count - CrcSize - _sizeIecType, sizeof(uint));
            _logger.Error($@"Ошибка при записи параметра: {adr} - исходный адрес, не удалось преобразовать ""{param}"" к значение типа uint");
            return itemBytes.ToArray();
        }

        /// <summary>
        /// With true, only T_Surv_SetsBin is returned; with false, every tag from
        /// T_Surv_CriticalData to T_Surv_Generation is returned in enum order.
        /// </summary>
        private IEnumerable<TagID> GetTypeSurveyTags(bool onWrite = false)
        {
            List<TagID> tags = new List<TagID>();

            if (onWrite)
            {
                tags.Add(TagID.T_Surv_SetsBin);
                return tags;
            }

            for (TagID i = TagID.T_Surv_CriticalData; i <= TagID.T_Surv_Generation; i++)
                tags.Add(i);

            return tags;
        }

        private bool CheckCRC16(IEnumerable<byte> data)
        {
            // Data shorter than the two-byte CRC cannot hold a checksum and is rejected.
            if (data == null || data.Count() < CrcSize)
            {
                return false;
            }

            return GetHashCRC16(data) == 0;
        }

        private ushort GetHashCRC16(IEnumerable<byte> data)
        {
            return GetHashCRC16(0xffff, data);
        }

        /// <summary>
        /// This is the reflected CRC-16 with polynomial 0xA001, initial value 0xFFFF and no final
        /// XOR, the CRC-16/MODBUS parameters; each byte is XORed into the low end and then shifted
        /// out bit by bit.
        /// </summary>
        private ushort GetHashCRC16(ushort crc, IEnumerable<byte> data)
        {
            var crcValue = crc;
            foreach (var item in data)
            {
                crcValue ^= item;
                for (var i = 0; i < 8; ++i)
                {
                    if ((crcValue & 1) != 0)
                    {
                        crcValue = (ushort)((crcValue >> 1) ^ 0xA001);
                    }
                    else
                    {
                        crcValue >>= 1;
                    }
                }
            }
            return crcValue;
        }
    }
}
