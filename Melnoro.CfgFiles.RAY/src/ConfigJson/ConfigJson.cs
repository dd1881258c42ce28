/*
 * Converts a controller's IEC parameters to and from an encrypted config.json under the device
 * directory, and checks a CRC32 header on the way in. On export, the default addresses and the
 * protocol/tag values are turned into parameters. Each parameter is encrypted with the storage
 * key, and the result is written to /KPR/BASE/CFG/config.json. On import, the file is read and
 * carriage returns are dropped. The checksum in the first 20 bytes is verified, and each parameter
 * is decrypted and filtered. The result is then either passed to a handler or applied to the
 * model. Encoding, decoding and the header all use Windows code page 1251.
 */
using NLog;
using Melnoro.CfgFiles.Common.CryptoAlgorithms;
using Melnoro.Dictionary;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Logic.KP.ConfigurationHandlers;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Strings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using lib60870;
using Grid;

namespace Melnoro.CfgFiles.RAY.ConfigJson
{
    /// <summary>
    /// Holds one encoder and one decoder that every parameter passes through, so an instance can be
    /// reused for both export and import.
    /// </summary>
    public class ConfigJson
    {
    	#region .ctor
        private const string STORAGE_KEY = "STORAGE_KEY_PLACEHOLDER";
        /// <summary>
        /// Serves two purposes: the offset from the start of the checksum name to its value, and
        /// the length of that value in characters.
        /// </summary>
        private const int _crcParamPadding = 8;
        /// <summary>
        /// The length in bytes of the header that holds the checksum; the checksum covers only the
        /// bytes after it.
        /// </summary>
        private const int _crcPaddingSize = 20;
        /// <summary>
        /// The carriage-return byte, which is removed from file data before the checksum is
        /// checked.
        /// </summary>
        private const byte _cr = 13;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IEncryptable _cryptoEncoder;
        private readonly IDecryptable _cryptoDecoder;

        #region .ctor

        /// <summary>
        /// The encoder and decoder are created once here and returned by Encoder() and Decoder()
        /// for every parameter.
        /// </summary>
        public ConfigJson()
        {
            _cryptoDecoder = new GOSTCryptoDecoder();
            _cryptoEncoder = new GOSTCryptoEncoder();
        }

        #endregion

        #endregion

    	#region Generate

        /// <summary>
        /// Формирует массив байт данных из модели
        /// </summary>
        /// <param name="kp">Устройство</param>
        /// <param name="filter">Фильтр параметров (настоявемые, управляемые)</param>
        /// <returns>Данные</returns>
        public byte[] GenerateDataFromModel(Controller kp, FilterConfigurationAddresses filter)
        {
            // Only IEC agents can be converted; any other agent returns null, and FromModel treats
            // that as nothing to write.
            AgentControllerIEC agentIec = kp.Agent as AgentControllerIEC;
            if (agentIec == null)
            {
                return null;
            }

            // Export reads the read-only properties, while import updates the write-only ones.
            IEnumerable<IPropertyBase> props = IoaConverterLinux.GetAllProperties(kp.Agent, ExtensionsProtocolSpecification.RWModif.OnlyRead);
            IDictionary<int, ParamVariant> structMap = kp.GetDefaultIECAddrAndValues(Encoding(), filter);
            // Passing true selects a single survey tag (I_Cef_a) instead of the whole tag range.
            IDictionary<int, ParamVariant> addrValsUseageByProtocol =
                agentIec.GetAllAddrAndValuesByProtocolAndTags(props, ConstsDictionary.GetSpecificationByTypeConnect(agentIec.TypeProtocol), this.GetTypeSurveyTags(true), filter, true);
            if (structMap.IsNullOrEmpty() && addrValsUseageByProtocol.IsNullOrEmpty())
            {
                return null;
            }

            List<JsonIecParameter> parameters = new List<JsonIecParameter>();
            // Whether the controller supports the CRC capability decides the header flag passed to
            // both loads below.
            bool isUseAddHeader = kp.IsSupportCapability(KP_Capabilities.SupportCRC);
            // Both maps append to the same list: the default addresses come first, then the
            // protocol values. Each value is encrypted by EncodeParameter.
            structMap.LoadIecParameters(isUseAddHeader, EncodeParameter, ref parameters, false);
            addrValsUseageByProtocol.LoadIecParameters(isUseAddHeader, EncodeParameter, ref parameters, false);
            return parameters.GenerateJsonConfigFile();
        }

    	#endregion

        #region Export

        /// <summary>
        /// Создает файл конфигурации
        /// </summary>
        /// <param name="kp">КП</param>
        /// <param name="dir">папка месторасположения файлов(каталог устройств)</param>
        /// <param name="addProblem">Добавление проблемы в лог</param>
        /// <param name="fixProblem">Исправление проблемы</param>
        /// <param name="filter">Фильтр данных конфигурации</param>
        /// <returns></returns>
        public IEnumerable<string> FromModel(Controller kp, string dir, Action<string> addProblem, Action<string> fixProblem, FilterConfigurationAddresses filter)
        {
            if (!(kp.Agent is AgentControllerIEC))
            {
                return new List<string>();
            }

            // BeforeGenerate runs before any data is built, but AfterGenerate runs only after a
            // successful write; an empty result skips it.
            kp.BeforeGenerate(addProblem, fixProblem);

            const string FILE_XML_CONFIG = @"/KPR/BASE/CFG/config.json";

            var configXmlPath = dir.CombineWin(FILE_XML_CONFIG);

            _logger.Info("Формируем файл " + FILE_XML_CONFIG);

            var data = GenerateDataFromModel(kp, filter);

            if (data.IsNullOrEmpty())
            {
                return new List<string>();
            }

            // WriteAllBytes does not create missing folders, so the target folder is created
            // first.
            string directory = Path.GetDirectoryName(configXmlPath);

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllBytes(configXmlPath, data);

            kp.AfterGenerate();

            // Returns the relative path of the written file; the early exits return an empty list.
            return new[] { FILE_XML_CONFIG };
        }

        #endregion

        #region Import

        /// <summary>
        /// Загружает из массива байт данных и кладет в модель
        /// </summary>
        /// <param name="data"></param>
        /// <param name="kp"></param>
        /// <param name="kit"></param>
        /// <param name="addProblem">Добавление проблемы в лог</param>
        /// <param name="fixProblem">Исправление проблемы</param>
        /// <param name="filter">Фильтр данных конфигурации</param>
        /// <param name="readDataHandler"></param>
        /// <returns></returns>
        public bool LoadedDataToModel(byte[] data, Controller kp, KitNumber kit,
          Action<string> addProblem = null, Action<string> fixProblem = null,
          FilterConfigurationAddresses filter = 0, Action<Dictionary<int, ParamVariant>> readDataHandler = null)
        {
            // BeforeRead runs even when the data is then rejected as empty or failing its
            // checksum.
            kp.BeforeRead();

            if (data == null || data.Length == 0 || !CheckCRC32(data.ToList()))
            {
                return false;
            }

            Dictionary<int, ParamVariant> structMap = LoadParametersFrom(kp.Agent, data, filter);
            // Data that decodes to no parameters counts as a successful load with nothing to
            // apply.
            if (structMap.IsNullOrEmpty())
            {
                return true;
            }

            // When a handler is given, it receives the decoded map in place of the model update,
            // and AfterRead is not called.
            if (readDataHandler != null)
            {
                readDataHandler(structMap);
                return true;
            }

            kp.CreateOrUpdateDataIfNeed(kit, Encoding(), structMap, true, filter);

            IEnumerable<IPropertyBase> props = IoaConverterLinux.GetAllProperties(kp.Agent, ExtensionsProtocolSpecification.RWModif.OnlyWrite);
            // Without write-only properties the load still succeeds, but AfterRead is skipped.
            if (props == null || props.Count() == 0)
            {
                return true;
            }

            kp.Agent.UpdateAllProperties(props, structMap, CancellationToken.None);

            kp.AfterRead(addProblem, fixProblem);
            return true;
        }

        /// <summary>
        /// Загружает данные из конфигурации в модель
        /// </summary>
        /// <param name="kp">Устройство</param>
        /// <param name="kit">Кит</param>
        /// <param name="dir">Папка месторасположения файлов(каталог устройств)</param>
        /// <param name="addProblem">Добавление проблемы в лог</param>
        /// <param name="fixProblem">Исправление проблемы</param>
        /// <param name="filter">Фильтр данных конфигурации</param>
        /// <returns></returns>
        public bool ToModel(Controller kp, KitNumber kit, string dir, Action<string> addProblem,
                            Action<string> fixProblem, FilterConfigurationAddresses filter)
        {
            if (kp == null || kp.Agent == null)
            {
                return false;
            }

            const string FILE_XML_CONFIG = @"/KPR/BASE/CFG/config.json";

            var configJsonPath = dir.CombineWin(FILE_XML_CONFIG);

            _logger.Info("Читаем из файла " + configJsonPath);

            byte[] allData = null;
            try
            {
                // A missing or unreadable file is logged and reported as false, not thrown.
                allData = File.ReadAllBytes(configJsonPath);
            }
            catch (Exception ex)
            {
                _logger.Error("Не удалось загрузить файл {0}: {1}", configJsonPath, ex.Message);
                return false;
            }

            // Carriage returns are removed before the checksum check, so the checksum must match
            // the file without CR bytes. Data passed straight to LoadedDataToModel is not
            // stripped.
            allData = allData.Where(c => c != _cr).ToArray();

            _logger.Info("Загружаем уставки из файла " + configJsonPath);
            return LoadedDataToModel(allData, kp, kit, addProblem, fixProblem, filter);
        }

        private Dictionary<int, ParamVariant> LoadParametersFrom(AgentController agent, byte[] data,
            FilterConfigurationAddresses filterAddresses = 0)
        {
            var structMap = data.LoadParametersFrom(DecodeParameter);
            if (structMap.IsNullOrEmpty())
            {
                return structMap;
            }

            // Narrows the decoded map to the address/value pairs the agent uses under the given
            // filter.
            agent.UpdateUsedAddressValuePairsBy(filterAddresses, ref structMap);

            return structMap;
        }

        #endregion
        #region URI

        /// <summary>
        /// Expands the constant key and converts it with code page 1251. The key is rebuilt on
        /// every encode or decode call.
        /// </summary>
        public static byte[] GetStorageKey()
        {
            return Encoding().GetBytes(GOSTCrypto.ExpandKey(STORAGE_KEY));
        }

        /// <summary>
        /// Reads the 8 characters that start 8 characters after the first occurrence of the name.
        /// For example, if "crc32" is at index 2, the value is read from indexes 10 to 17. If the
        /// name is absent, or fewer than 8 characters remain after that start, the result is empty.
        /// </summary>
        private string GetCRC32ParameterValue(string crcParameterName, string data)
        {
            if (data.Contains(crcParameterName))
            {
                int startCRC32_paramValue = data.IndexOf(crcParameterName) + _crcParamPadding;

                if (data.Count() - startCRC32_paramValue >= _crcParamPadding)
                {
                    return data.Substring(startCRC32_paramValue, _crcParamPadding);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Data shorter than the 20-byte header fails at once. Otherwise the header is read as
        /// text, with lower-case "crc32" tried before "CRC32". The computed checksum over the
        /// remaining bytes is compared without regard to case.
        /// </summary>
        private bool CheckCRC32(IEnumerable<byte> allFileData)
        {
            if (allFileData == null || allFileData.Count() < _crcPaddingSize)
            {
                return false;
            }

            string srcCRC32 = string.Empty;
            byte[] headerBytes = GetRange(allFileData, 0, _crcPaddingSize).ToArray();

            string headerString = Encoding().GetString(headerBytes);
            srcCRC32 = GetCRC32ParameterValue("crc32", headerString);

            if (string.IsNullOrWhiteSpace(srcCRC32))
            {
                srcCRC32 = GetCRC32ParameterValue("crc32".ToUpper(), headerString);
            }

            string calcCRC32 = allFileData.GetCRC32(_crcPaddingSize, allFileData.Count() - _crcPaddingSize);

            return calcCRC32.ToUpper() == srcCRC32.ToUpper();
        }

        /// <summary>
        /// Yields the elements at zero-based indexes start to end-1 and stops enumerating after
        /// index end-1. Called with (0, 20), it returns the first 20 bytes.
        /// </summary>
        private IEnumerable<byte> GetRange(IEnumerable<byte> source, int start, int end)
        {
            int currPos = 0;
            foreach (byte b in source)
            {
                if (++currPos <= end)
                {
                    if (currPos > start)
                    {
                        yield return b;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// One code page is used for the header text, the storage key bytes and the model values,
        /// so changing it affects all three.
        /// </summary>
        public static Encoding Encoding()
        {
            return System.Text.Encoding.GetEncoding(1251);
        }

        #endregion

        #region Encode/Decode

        private byte[] DecodeParameter(byte[] data)
        {
            // Null or empty input is returned unchanged, without calling the decoder.
            if (data.IsNullOrEmpty())
            {
                return data;
            }
            return Decoder().Decode(data, GetStorageKey(), false);
        }

        private byte[] EncodeParameter(byte[] data)
        {
            if (data.IsNullOrEmpty())
            {
                // Null or empty input is returned unchanged, without calling the encoder.
                return data;
            }
            return Encoder().Encode(data, GetStorageKey(), false);
        }
        #endregion

        #region Utils

        private IEnumerable<TagID> GetTypeSurveyTags(bool onWrite = false)
        {
            List<TagID> result = new List<TagID>();
            if (onWrite)
            {
                result.Add(TagID.I_Cef_a);
                return result;
            }

            // Adds every tag from I_Cef_a to Q_IND_Alarm inclusive, in the enum's numeric order.
            for (var tag = TagID.I_Cef_a; tag <= TagID.Q_IND_Alarm; tag++)
            {
                result.Add(tag);
            }
            return result;
        }
        #endregion

        #region Coder
        private IEncryptable Encoder()
        {
            return _cryptoEncoder;
        }

        private IDecryptable Decoder()
        {
            return _cryptoDecoder;
        }
        #endregion
    }
}
