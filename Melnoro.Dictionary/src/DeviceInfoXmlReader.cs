/*
 * Builds device descriptions from XML template files: it finds the device or group elements in a
 * document, reads Property children by numeric DicID or attributes by name, and fills DeviceInfo
 * or DeviceFullInfo objects. LoadDeviceInfo derives the name, file and template labels,
 * modification, device type, protocol, location and capability flags. LoadFullDeviceInfo calls it
 * first, then adds constants and measurements. Caller-supplied delegates decide name filtering,
 * modification lookup and short names. A type table read from the path given to the constructor is
 * cached in _asutpInfo on first use and shared by all later reads.
 */
using Grid;
using NLog;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Melnoro.Dictionary
{
    public class DeviceInfoXmlReader
    {
        #region Constants

        /// <summary>
        /// Names of the root children that hold a device or a group list. GetFirstElem tries Object
        /// before IUTemplates, while GetDeviceGroupsXelement tries IUTemplates first and then lists
        /// the Object children of whichever it found.
        /// </summary>
        private const string _xIUTemplates = "IUTemplates";
        private const string _xObject = "Object";

        /// <summary>
        /// Attribute names read straight off an Object element through GetPropertyValueByName; the
        /// DicUserID value decides whether an object counts as a config, a constant or a measure,
        /// and it is the key into the type table.
        /// </summary>
        private const string _xObjDicID = "DicUserID";
        private const string _xObjName = "Name";
        private const string _xObjDescr = "Description";
        private const string _xObjOwnerName = "OwnerName";
        private const string _xProperty = "Property";

        /// <summary>
        /// Each Property child carries a numeric DicID and a string Value; GetPropertyValueByID
        /// matches on the first and converts the second.
        /// </summary>
        private const string _xPropertyAttrID = "DicID";
        private const string _xPropertyAttrValue = "Value";

        /// <summary>
        /// Fallback labels for DeviceInfo.Location when the description yields no location: the
        /// first is used when isUserFile is true, the second otherwise.
        /// </summary>
        public const string strUserFile = "Пользовательский";
        public const string strFromDist = "Из дистрибутива";

        public const string descrSetPO_IU = "Настройка ПО ИУ";

        #endregion
        /// <summary>
        /// Returns true for names that must not be processed further; LoadDeviceInfo then stops
        /// right after setting Name.
        /// </summary>
        private Func<string, bool> isIncorrectNameFilterFunction;
        /// <summary>
        /// Maps a device's (DicID, Value) property pairs to a modification number; a result of -1
        /// makes LoadDeviceInfo ask getExcludedModification with the template name instead.
        /// </summary>
        private readonly Func<IEnumerable<Tuple<int, string>>, int> getModificationFunction;
        /// <summary>
        /// Supplies the short name when ExtensionMain.GetShortNameDevice returns the description
        /// unchanged.
        /// </summary>
        private readonly Func<string, string> getNameByDescriptionFunction;
        private readonly Func<string, int> getExcludedModification;

        /// <summary>
        /// Only stores its arguments; the type table is not read here but on the first
        /// LoadDeviceInfo call, through AsutpUserIds.
        /// </summary>
        public DeviceInfoXmlReader(string pathToAsutpFolder,
            Func<IEnumerable<Tuple<int, string>>, int> getModificationFunction,
            Func<string, bool> filterNameFunction,  Func<string, string> getNameByDescriptionFunction, Func<string, int> getExcludedModification)
        {
            asutpFilePath = pathToAsutpFolder;
            _asutpInfo = new Dictionary<int, Tuple<TypeIU, string>>();
            isIncorrectNameFilterFunction = filterNameFunction;
            this.getModificationFunction = getModificationFunction;
            this.getNameByDescriptionFunction = getNameByDescriptionFunction;
            this.getExcludedModification = getExcludedModification;
            _converterAddr = new AdrHiadr();
        }

        private string asutpFilePath;

        /// <summary>
        /// Lazily fills _asutpInfo from the file at asutpFilePath and returns that same dictionary
        /// on every call. The load is retried whenever the dictionary is still empty, so after a
        /// failed load or a file with no entries it is attempted again for each device, with an
        /// error logged each time LoadXml reports failure.
        /// </summary>
        private Dictionary<int, Tuple<TypeIU, string>> AsutpUserIds()
        {
            if(!_asutpInfo.Any())
            {
                var asutpXml = new AsutpXml();
                string filePath = asutpFilePath;
                if (!asutpXml.LoadXml(filePath, _asutpInfo))
                {
                    LogManager.GetCurrentClassLogger().Error("Ошибка загрузки информации по задаче ИУ");
                }
            }
            return _asutpInfo;
        }

        /// <summary>
        /// Turns the combined address string of a measurement into IntAddrInOut in
        /// LoadDeviceMeasures.
        /// </summary>
        private AdrHiadr _converterAddr;
        /// <summary>
        /// Keyed by an object's DicUserID; Item1 becomes the device type in TypeBmrz. The reference
        /// is readonly and AsutpXml.LoadXml fills it in place.
        /// </summary>
        private readonly Dictionary<int, Tuple<TypeIU, string>> _asutpInfo;
        /// <summary>
        /// Added to a nonzero ASUTP_UNIT value to get the device type code: a unit of 5 gives code
        /// 14, while a unit of 0 gives -1.
        /// </summary>
        private const int TYPE_IED_OFFSET = 9;


        /// <summary>
        /// Lazy query with no error handling: every Property child must have a numeric DicID and a
        /// Value attribute, or enumeration throws. A Property with DicID "12" and Value "A" becomes
        /// (12, "A").
        /// </summary>
        public IEnumerable<Tuple<int, string>> GetProperties(XElement opcDevice)
        {
            return opcDevice
                .Elements(_xProperty)
                .Select(p => new Tuple<int, string>(Convert.ToInt32(p.Attribute(_xPropertyAttrID).Value), p.Attribute(_xPropertyAttrValue).Value));
        }

        /// <summary>
        /// Returns the converted Value of the first Property child whose DicID equals ID, or
        /// defaultValue. Every exception is swallowed: a missing attribute, a non-numeric DicID or
        /// a Value that Convert.ChangeType cannot turn into T all give defaultValue. Because the
        /// throw also leaves the loop, a bad Property before the matching one gives defaultValue
        /// too. With T as int, Value "15" gives 15 and Value "x" gives defaultValue.
        /// </summary>
        public static T GetPropertyValueByID<T>(XElement opcDevice, int ID, T defaultValue)
        {
            try
            {
                foreach (XElement propertyXelem in opcDevice.Elements(_xProperty))
                {
                    XAttribute idAttribute = propertyXelem.Attribute(_xPropertyAttrID);
                    if (idAttribute.Value != null && Convert.ToInt32(idAttribute.Value) == ID)
                    {
                        if (idAttribute.Value == string.Empty)
                            return defaultValue;

                        return (T) Convert.ChangeType(propertyXelem.Attribute(_xPropertyAttrValue).Value, typeof(T));
                    }
                }
            }
            catch (Exception)
            { }
            return defaultValue;
        }
        /// <summary>
        /// Reads an attribute of the element itself, not a Property child. A missing attribute or a
        /// failed conversion gives defaultValue; for example, DicUserID "abc" read as int with
        /// default -1 gives -1.
        /// </summary>
        public T GetPropertyValueByName<T>(XElement opcDevice, string name, T defaultValue)
        {
            try
            {
                XAttribute xa = opcDevice.Attribute(name);
                if (xa == null)
                    return defaultValue;
                return (T)Convert.ChangeType(xa.Value, typeof(T));               
            }
            catch (Exception)
            { }
            return defaultValue;
        }

        /// <summary>
        /// A null document or one without a root gives null; otherwise it returns the root's Object
        /// child, or the IUTemplates child when there is no Object.
        /// </summary>
        public XElement GetFirstElem(XDocument xDoc)
        {
            XElement xElem = null;
            if (xDoc == null)
                return xElem;

            xElem = xDoc.Root?.Element(_xObject);
            if (xElem == null)
                xElem = xDoc.Root?.Element(_xIUTemplates);

            return xElem;
        }
        /// <summary>
        /// Exceptions from XDocument.Load for a missing or malformed file are not caught here and
        /// reach the caller.
        /// </summary>
        public XElement GetDeviceXelement(string pathToXml)
        {
            return GetFirstElem(XDocument.Load(pathToXml));
        }

        public XElement GetDeviceXelement(Stream streamWithXml)
        {
            if (streamWithXml == null)
                return null;
            return GetFirstElem(XDocument.Load(streamWithXml));
        }

        /// <summary>
        /// Unlike the other overloads, this looks only for an Object child of the given element,
        /// with no IUTemplates fallback.
        /// </summary>
        public XElement GetDeviceXelement(XElement rootElement)
        {
            return rootElement.Element(_xObject);
        }

        /// <summary>
        /// Returns the Object children of the root's IUTemplates element, or of its Object element
        /// when IUTemplates is missing, and null when neither exists.
        /// </summary>
        public IEnumerable<XElement> GetDeviceGroupsXelement(string pathToXml)
        {
            XDocument xdoc = XDocument.Load(pathToXml);
            if (xdoc == null)
                return null;
            var groupsOrGroupElem = xdoc.Root.Element(_xIUTemplates) ?? xdoc.Root.Element(_xObject);
            if (groupsOrGroupElem == null)
                return null;
            return groupsOrGroupElem.Elements(_xObject);
        }

        /// <summary>
        /// Picks the longer of the ASUTP_DESCR property and the Description attribute, and the
        /// attribute wins on equal length. A 12-character property and an 8-character attribute
        /// give the property. Without a Description attribute the property text is returned, or an
        /// empty string if that is missing too.
        /// </summary>
        public string GetLongestDescription(XElement devXElement)
        {
            var descrFrom2641 = GetPropertyValueByID<string>(devXElement, EntityParameter.ASUTP_DESCR, string.Empty);
            var blockXAttr = devXElement.Attribute(_xObjDescr);
            if (blockXAttr == null)
                return descrFrom2641;
            var blockDescr = blockXAttr.Value;

            if (descrFrom2641.Length > blockDescr.Length)
                return descrFrom2641;
            return blockDescr;

        }

        /// <summary>
        /// Creates a DeviceFullInfo and fills it through LoadFullDeviceInfo.
        /// </summary>
        public DeviceFullInfo GetFullDeviceInfo(string fromFile, XElement deviceXel, bool isUserFile)
        {
            var device = new DeviceFullInfo();
            LoadFullDeviceInfo(fromFile, deviceXel, isUserFile, ref device);
            return device;
        }
        public void LoadFullDeviceInfo(string fromFile, XElement deviceXel, bool isUserFile, ref DeviceFullInfo device)
        {
            // A ref argument must match its parameter type exactly, so the device reaches
            // LoadDeviceInfo through a DeviceInfo-typed local.
            DeviceInfo any = device;
            LoadDeviceInfo(fromFile, deviceXel, isUserFile, ref any);
            LoadExtensionInfo(deviceXel, isUserFile, ref device);
            // Measures are loaded after LoadDeviceInfo, which assigns Capabilities from
            // ExtensionMain.SetCapabilities. The Measuring flag is therefore added to that result
            // rather than passed into it.
            LoadDeviceMeasures(fromFile, deviceXel, isUserFile, ref device);
        }
        public void LoadExtensionInfo(XElement deviceXel, bool isUserFile, ref DeviceFullInfo device)
        {
            // Missing or non-numeric properties give 0 for both counts.
            int _sequenceWords = GetPropertyValueByID<int>(deviceXel, EntityParameter.AMOUNT_WORD_CORRECT, 0);
            int _sequenceBytes = GetPropertyValueByID<int>(deviceXel, EntityParameter.COLUMN_BYTE_INFORMATION, 0);
            device.SequenceWords = _sequenceWords;
            device.SequenceBytes = _sequenceBytes;
            // Config objects are gathered at any depth below the device, and only those whose
            // DicUserID equals Dict.CONST_ID contribute.
            IEnumerable<XElement> all = GetConfigElements(deviceXel);
            string constStr = string.Empty;
            foreach (XElement config in all)
            {
                int id = GetPropertyValueByName<int>(config, _xObjDicID, -1);
                if (id != Dict.CONST_ID)
                {
                    continue;
                }

                string val = GetPropertyValueByID<string>(config, EntityParameter.NUMERIC_CORRECT_COMPARISON, string.Empty);
                string name = GetPropertyValueByName<string>(config, _xObjName, string.Empty);
                // Strips the prefix, which is 10 characters long, from constant names; other names
                // are kept whole.
                string constName = name.StartsWith("Константа_") ? name.Substring(10) : name;
                // Builds NAME=VALUE| pairs: constants A with 5 and B with 7 give A=5|B=7| before
                // the trim and A=5|B=7 after it, while no constants give an empty string.
                constStr += constName + "=" + val + "|";
               
            }
            device.Constant = constStr.TrimEnd('|');
        }

        /// <summary>
        /// Numbers measurements from 30 in depth-first document order and stores each one through
        /// device.SetMeasurement. One extra number is skipped after each measurement whose address
        /// has filled parts on both sides of the first comma. For example, three measures where
        /// only the second has such an address are numbered 30, 31 and 33.
        /// </summary>
        public void LoadDeviceMeasures(string fromFile, XElement deviceXel, bool isUserFile, ref DeviceFullInfo device)
        {
            int _startNum = 30;
            // Lazy iterator: Any walks it once and the foreach walks it again.
            var measuares = GetMeasures(deviceXel);
            if( measuares.Any())
            {
                device.Capabilities |= IU_Capabilities.Measuring;
            }
          
            foreach (XElement meas in measuares)
            {
                var mi = new MeasurementInfo();
                mi.Number = _startNum++;
                int id = GetPropertyValueByName<int>(meas, _xObjDicID, -1);

                // The name includes the names of all elements between the device and the measure,
                // joined by dots.
                var name = GetFullNameMeasure(deviceXel, meas);
                mi.Name = name;
                var descr = GetPropertyValueByID<string>(meas, EntityParameter.ASUTP_DESCR, string.Empty);
                mi.Description = descr;
                mi.MeasureUnit = GetPropertyValueByID<string>(meas, EntityParameter.VALUE_MEASURE, string.Empty);

                // Values of properties 873 and 874 are cast straight to their enums, and -1 stands
                // for a missing or unreadable property.
                int typeData = GetPropertyValueByID<int>(meas, EntityParameter.VALUE_FORMAT, -1);
                int typeAnalog = GetPropertyValueByID<int>(meas, 873, -1);
                int typeDiscr = GetPropertyValueByID<int>(meas, 874, -1);

                // The definition ID comes from the name, the DicUserID and these three type codes;
                // the branches below then recompute typeData according to that definition.
                mi.DefinitionID = MeasuareTemplate.MeasureDefinitionIDByUserID(
                         mi.Name,
                         id,
                        (IU_TData)typeData,
                        (IU_Analog_TData)typeAnalog,
                        (IU_Discrete_TData)typeDiscr);

                // For ID_истор_событие the type is VALUE_FORMAT, defaulting to integervalue when
                // that property is absent.
                if (mi.DefinitionID == CodeMeasureDefinintion.ID_истор_событие)
                {
                    typeData = GetPropertyValueByID<int>(meas, EntityParameter.VALUE_FORMAT, -1);
                    if (typeData == -1)
                    {
                        typeData = (int)IU_TData.integervalue;
                    }

                }
                else if (mi.DefinitionID == CodeMeasureDefinintion.ID_теор_аналог)
                {
                    // For ID_теор_аналог the type comes only from property 873 (0 when absent),
                    // converted by TypeDataConvertion.GetType; ID_теор_дискрет does the same with
                    // 874.
                    typeData = (int)TypeDataConvertion.GetType((IU_Analog_TData)GetPropertyValueByID<int>(meas, 873, 0));
                }
                else if (mi.DefinitionID == CodeMeasureDefinintion.ID_теор_дискрет)
                {
                    typeData = (int)TypeDataConvertion.GetType((IU_Discrete_TData)GetPropertyValueByID<int>(meas, 874, 0));
                }
                else
                {
                    // Other definitions try VALUE_FORMAT, then property 873, then 874, moving on
                    // only while typeData is still -1, so it stays -1 when none is present.
                    typeData = GetPropertyValueByID<int>(meas, EntityParameter.VALUE_FORMAT, -1);
                    if (typeData == -1)
                    {
                        IU_Analog_TData anlog = (IU_Analog_TData)GetPropertyValueByID<int>(meas, 873, -1);
                        if ((int)anlog != -1)
                            typeData = (int)TypeDataConvertion.GetType(anlog);
                        if (typeData == -1)
                        {
                            IU_Discrete_TData disc = (IU_Discrete_TData)GetPropertyValueByID<int>(meas, 874, -1);
                            if ((int)disc != -1)
                                typeData = (int)TypeDataConvertion.GetType(disc);
                        }
                    }
                }

                mi.Type = typeData;

                string hiAdr = GetPropertyValueByID<string>(meas, EntityParameter.DEVIDEADDRESS, string.Empty);
                string topInhAdr = GetPropertyValueByID<string>(meas, 7524, string.Empty);
                // The combined string always has a '|' between the two parts, and the comma split
                // decides the extra step. An empty topInhAdr and hiAdr "5,6" give "|5,6", which
                // splits into "|5" and "6"; both are non-empty, so one number is skipped.
                string adr = topInhAdr+"|"+ hiAdr;
                bool isContant = false;
                string[] addr = adr.Split(',');
                if(addr.Count() > 1)
                {
                    if (!addr[0].IsNullOrEmpty() && !addr[1].IsNullOrEmpty())
                    {
                        isContant = true;
                    }
                }

                    // _converterAddr receives the whole combined string together with the
                    // measurement name.
                    mi.IntAddrInOut = _converterAddr.GetDecimalHiAdrAdr(adr, mi.Name);
                if(isContant)
                {
                    // Skips one number, so the next measurement gets this one's number plus two.
                    _startNum++;
                }
                device.SetMeasurement(mi);

            }
        }

        /// <summary>
        /// Walks up from the measure through its parents until it reaches deviceXel, putting each
        /// ancestor's Name in front: a measure M inside a group G inside the device gives G.M. The
        /// only stopping point is reaching deviceXel, so measureXel must lie below it.
        /// </summary>
        public string GetFullNameMeasure(XElement deviceXel, XElement measureXel)
        {
            XElement parentMeasXel = measureXel.Parent;
            string name = GetPropertyValueByName<string>(measureXel, _xObjName, string.Empty);
            if (parentMeasXel == deviceXel)
                return name;
            return GetFullNameMeasure(deviceXel, parentMeasXel) + "." + name;
        }

        /// <summary>
        /// Lazy pre-order search of all descendants: a matching element is yielded before its own
        /// children, and those children are still searched. Elements without a numeric DicUserID
        /// are tested as -1.
        /// </summary>
        public IEnumerable<XElement> GetConfigElements(XElement elem)
        {
            foreach (var item in elem.Elements())
            {
                if (ExtensionMain.IsConfigDicObject(GetPropertyValueByName<int>(item, _xObjDicID, -1)))
                    yield return item;

                foreach (var innerElem in GetConfigElements(item))
                {
                    yield return innerElem;
                }
            }
        }

        /// <summary>
        /// Same walk as GetConfigElements, but it selects measures by DicUserID.
        /// </summary>
        public IEnumerable<XElement> GetMeasures(XElement elem)
        {
            foreach (var item in elem.Elements())
            {
                if (ExtensionMain.IsMeasureDicUserID(GetPropertyValueByName<int>(item, _xObjDicID, -1)))
                    yield return item;

                foreach (var innerElem in GetMeasures(item))
                {
                    yield return innerElem;
                }
            }
        }

        /// <summary>
        /// Fills the common device fields in order: first the name, then (unless the name filter
        /// rejects it) file and template labels, group, company, modification, device type,
        /// protocol, location, extra name and capability flags. A rejected name leaves every other
        /// field as it was.
        /// </summary>
        public void LoadDeviceInfo(string fromFile, XElement deviceXel, bool isUserFile, ref DeviceInfo device)
        {
            int dicUserId = GetPropertyValueByName<int>(deviceXel, _xObjDicID, -1);

            string longestDescription = GetLongestDescription(deviceXel);
            string shortName = ExtensionMain.GetShortNameDevice(longestDescription);

            // GetShortNameDevice returned the description unchanged, so the delegate supplies the
            // short name.
            if (shortName.Length == longestDescription.Length) //means full name
                shortName = getNameByDescriptionFunction(longestDescription);

            device.Name = shortName;
            if (isIncorrectNameFilterFunction(device.Name))
                return;
            // The extension is stripped twice, so dev.tpl.xml gives dev; user files get a leading
            // asterisk, as in *dev.
            string fromFileName = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(fromFile));
            device.Filename = (isUserFile ? "*" : string.Empty) + fromFileName;
          
            string templateName = GetPropertyValueByID<string>(deviceXel, EntityParameter.DICTEMPLATENAME, string.Empty);
            // If ExtensionMain.TemplateName gives a blank template name, the file name is used
            // instead.
            templateName = ExtensionMain.TemplateName(templateName);
            if (string.IsNullOrWhiteSpace(templateName))
                templateName = fromFileName;

            device.TemplateCsv = templateName;

            device.NameGroup = ExtensionMain.GetOwnerGroup(GetPropertyValueByName<string>(deviceXel, _xObjOwnerName, string.Empty));
            device.CompanyName = ExtensionMain.GetCompanyName(longestDescription);

            // Lazy query handed to the delegate: every Property must have a numeric DicID and a
            // Value attribute, or it throws when the delegate enumerates it.
            var properties = deviceXel.Elements(_xProperty).Select(p => new Tuple<int, string>(Convert.ToInt32(p.Attribute(_xPropertyAttrID).Value), p.Attribute(_xPropertyAttrValue).Value));
            device.Modification = getModificationFunction(properties);
            if (device.Modification == -1)
                device.Modification = getExcludedModification(device.TemplateCsv);

            // The device type is resolved in order: the cached table by DicUserID first, then
            // ASUTP_UNIT plus TYPE_IED_OFFSET, then ASUTP_TYPIED as given.
            var asutpInfo = AsutpUserIds();
            int typeDeviceByteCode = -1;
            Tuple<TypeIU, string> info;
            if (asutpInfo.TryGetValue(dicUserId, out info))
            {
                typeDeviceByteCode = (int)info.Item1;
            }
            else
            {
                string type = GetPropertyValueByID<string>(deviceXel, Dict.ASUTP_UNIT, string.Empty);
                if (!string.IsNullOrWhiteSpace(type))
                {
                    // int.TryParse sets typeDeviceByteCode to 0 on failure, so unparsable text
                    // yields type code 0 rather than -1.
                    if (int.TryParse(type, out typeDeviceByteCode))
                    {
                        typeDeviceByteCode = typeDeviceByteCode == 0 ? -1 : typeDeviceByteCode + TYPE_IED_OFFSET;
                    }
                }
                else
                {
                    type = GetPropertyValueByID<string>(deviceXel, EntityParameter.ASUTP_TYPIED, string.Empty);
                    // This number is used without the offset, and a failed parse again leaves 0.
                    if (type != null)
                        int.TryParse(type.ToString(), out typeDeviceByteCode);
                }
            }

            // Any code, including -1, is cast to TypeIU without a range check.
            device.TypeBmrz = (TypeIU)typeDeviceByteCode;

            // Known device types fix the protocol; every other type, including unknown codes,
            // reads it from the device properties.
            switch (device.TypeBmrz)
            {
                case TypeIU.r_07m:
                case TypeIU.r_07m_1:
                case TypeIU.r_07m1:
                    device.Protocol = ProtocolMeter.MT3000; break;
                case TypeIU.r_07s:
                    device.Protocol = ProtocolMeter.rs; break;
                case TypeIU.r_07tciph:
                    device.Protocol = ProtocolMeter.r; break;
                case TypeIU.r_08m:
                case TypeIU.r_08m_2:
                    device.Protocol = ProtocolMeter.MT3000IEK; break;
                case TypeIU.r_07m_mdtr:
                    device.Protocol = ProtocolMeter.MT300MDTr; break;
                case TypeIU.r_07m_131:
                    device.Protocol = ProtocolMeter.SET131; break;
                case TypeIU.r_08:
                    device.Protocol = ProtocolMeter.ROU; break;
                case TypeIU.r_08_500k:
                    device.Protocol = ProtocolMeter.ROU500k; break;
                case TypeIU.r_07m_mvv:
                case TypeIU.r_08m_mvv:
                    device.Protocol = ProtocolMeter.VIP; break;
                default:
                    // Devices whose type has no fixed protocol fall back to property 866.
                    IU_Protocol prot = (IU_Protocol)GetPropertyValueByID<int>(deviceXel, 866, -1);
                    // Several property protocols collapse onto one ProtocolMeter value, and
                    // unlisted values give Unique.
                    switch (prot)
                    {
                        case IU_Protocol.MT3000:        
                        case IU_Protocol.MT3000IEK:     
                        case IU_Protocol.MT3000svpb:    
                        case IU_Protocol.MT3000MDTr:    
                            device.Protocol = ProtocolMeter.MT3000;
                            break;
                         case IU_Protocol.MT3000TcP05:
                             device.Protocol = ProtocolMeter.MT3000IEK;
                             break;
                         case IU_Protocol.MT118:
                             device.Protocol = ProtocolMeter.MT3000;
                             break;
                        case IU_Protocol.MT3000vip:
                            device.Protocol = ProtocolMeter.VIP;
                            break;
                        default:
                            device.Protocol = ProtocolMeter.Unique;
                            break;
                    }
                    break;
            }

            // Location comes from GetLongNameDevice applied to the description. If the description
            // or that result is blank, it falls back to strUserFile or strFromDist according to
            // isUserFile.
            if (!String.IsNullOrWhiteSpace(longestDescription))
            {
                string location = ExtensionMain.GetLongNameDevice(longestDescription);
                device.Location = !string.IsNullOrWhiteSpace(location) ? location : isUserFile ? strUserFile : strFromDist;
            }
            else if (!isUserFile)
                device.Location = strFromDist;
            else
                device.Location = strUserFile;

            // NameExtra uses the same long name, or the whole description when the long name is
            // blank.
            string nameExtra = ExtensionMain.GetLongNameDevice(longestDescription);
            if (string.IsNullOrWhiteSpace(nameExtra))
                nameExtra = longestDescription;
            device.NameExtra = nameExtra;

            // Capabilities are recomputed from the template name first. Flags are then added if
            // the device's Property DicIDs or its direct child Objects' DicUserIDs contain the
            // marker IDs.
            device.Capabilities = ExtensionMain.SetCapabilities(device.Capabilities, device.TemplateCsv);
            var devPropsIds = deviceXel.Elements(_xProperty).Select(p => Convert.ToInt32(p.Attribute(_xPropertyAttrID).Value));
            if (devPropsIds.Any(c => c == EntityParameter.ASUTP_NAME_TS))
                device.Capabilities |= IU_Capabilities.RelayProtection;
            if (devPropsIds.Any(c => c == EntityParameter.DEVICE_CION))
                device.Capabilities |= IU_Capabilities.Metering;
            if (devPropsIds.Any(c => c == CodeMeasureDefinintion.ID_ТС))
                device.Capabilities |= IU_Capabilities.Signaling;

            // Only direct child Object elements are checked, and each must have a numeric
            // DicUserID or the Any calls throw.
            var childrenDicUserIds = deviceXel.Elements(_xObject).Select(p => Convert.ToInt32(p.Attribute(_xObjDicID).Value));
            if (childrenDicUserIds.Any(c => c == EntityParameter.ASUTP_NAME_TS))
                device.Capabilities |= IU_Capabilities.RelayProtection;
            if (childrenDicUserIds.Any(c => c == EntityParameter.DEVICE_CION))
                device.Capabilities |= IU_Capabilities.Metering;
            if (childrenDicUserIds.Any(c => c == CodeMeasureDefinintion.ID_ТС))
                device.Capabilities |= IU_Capabilities.Signaling;
        }

        /// <summary>
        /// LoadDeviceInfo fills a new DeviceInfo, and this returns it even when the name filter
        /// stopped loading early.
        /// </summary>
        public DeviceInfo GetDeviceInfo(string fromFile, XElement deviceXel, bool isUserFile)
        {
            var device = new DeviceInfo();

            LoadDeviceInfo(fromFile, deviceXel, isUserFile, ref device);

            return device;
        }

        /// <summary>
        /// Lazy iterator: the file is opened only when enumeration starts. A file whose name does
        /// not start with any of the three configured template prefixes is read as one device.
        /// Otherwise each Object in the group list is a group, and each Object inside a group is a
        /// device whose NameGroup is replaced by the group name.
        /// </summary>
        public IEnumerable<DeviceInfo> GetDeviceInfoFromFile(string pathToXml, bool isUserFile)
        {
            if (!Path.GetFileNameWithoutExtension(pathToXml).StartsWith(Melnoro.Dictionary.Properties.Settings.Default.DeviceTemplatesName)
                && !Path.GetFileNameWithoutExtension(pathToXml).StartsWith(Melnoro.Dictionary.Properties.Settings.Default.TemplatesName)
                && !Path.GetFileNameWithoutExtension(pathToXml).StartsWith(Melnoro.Dictionary.Properties.Settings.Default.DicTemplatesName))
            {
                yield return GetDeviceInfo(pathToXml, GetDeviceXelement(pathToXml), isUserFile);
                yield break;
            }

            IEnumerable<XElement> groups = GetDeviceGroupsXelement(pathToXml);
            foreach (XElement xElement in groups)
            {
                string nameGroup;
                try
                {
                    // Groups with a missing Name attribute, or a blank result from
                    // PerformGroupName, are skipped.
                    nameGroup = ExtensionMain.PerformGroupName(xElement.Attribute(_xObjName).Value);
                    if (string.IsNullOrWhiteSpace(nameGroup))
                        continue;
                }
                catch (Exception)
                {
                    continue;
                }

                foreach (XElement deviceXel in xElement.Elements(_xObject))
                {
                    DeviceInfo device = GetDeviceInfo(pathToXml, deviceXel, isUserFile);
                    if (device == null)
                        continue;

                    device.NameGroup = nameGroup;
                    yield return device;
                }
            }

            // Reached only after the grouped-file path has been fully enumerated; the
            // single-device path leaves through yield break before this.
            GC.Collect();
        }


        /// <summary>
        /// Eagerly reads every DeviceInfo child of the root into a list, and each one must carry
        /// all the listed attributes, since a missing one throws a NullReferenceException.
        /// Enum.Parse accepts member names or numbers, and comma-separated names for combined
        /// Capabilities flags; unknown text throws. A non-numeric Modification leaves it at 0.
        /// </summary>
        public List<DeviceInfo> ReadOutputDeviceList(string path)
        {
            var devList = new List<DeviceInfo>();
            XDocument inputDoc = XDocument.Load(path);
            IEnumerable<XElement> devs = inputDoc.Root.Elements("DeviceInfo");
            foreach (XElement deviceXel in devs)
            {
                var device = new DeviceInfo();

                device.Filename = deviceXel.Attribute("Filename").Value;
                device.Location = deviceXel.Attribute("Location").Value;
                int.TryParse(deviceXel.Attribute("Modification").Value, out device.Modification);

                device.Name = deviceXel.Attribute(_xObjName).Value;
                device.CompanyName = deviceXel.Attribute("CompanyName").Value;
                device.NameExtra = deviceXel.Attribute("NameExtra").Value;
                device.NameGroup = deviceXel.Attribute("NameGroup").Value;
                device.Protocol = (ProtocolMeter)Enum.Parse(typeof(ProtocolMeter), deviceXel.Attribute("Protocol").Value);
                device.TemplateCsv = deviceXel.Attribute("TemplateCsv").Value;
                device.TypeBmrz = (TypeIU)Enum.Parse(typeof(TypeIU), deviceXel.Attribute("TypeBmrz").Value);
                device.Capabilities = (IU_Capabilities)Enum.Parse(typeof(IU_Capabilities), deviceXel.Attribute("Capabilities").Value);

                devList.Add(device);
            }
            return devList;
        }
    }
}
