/*
 * Copies configuration from an OPC device tree into a device object and its child objects, and
 * also relocates and rewrites a device's template XML file. UpdateXmlDevice resolves the old and
 * new template paths, moves the file if needed, then writes the device name and CSV template into
 * Property elements matched by DicID. The Load* methods read OPC nodes and write values into the
 * device or its children. Those children are found or created through caller-supplied delegates,
 * and ChildOrCreate is the shared lookup. When no child is found and no delegate can create one,
 * the step that needed it is skipped, so callers control whether anything new is added.
 */
namespace Melnoro.Dictionary
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Grid;
    using OPCBase;
    using PropertyType = Grid.PropertyType;
    using Melnoro.IKPBasis;
    using Melnoro.IKPBasis.ASUTP;

    /// <summary>
    /// для сложных и комплексных устройств
    /// </summary>
    internal class DeviceXml
    {
        /// <summary>
        /// Minutes; used as the time sync default for a TY measure with no poly-interval count, and
        /// as the device time sync default when the OPC node lacks the property.
        /// </summary>
        private const int DefaultTimeSyncPeriodMin = 10;

        /// <summary>
        /// Seconds; event polling default used when the OPC node has no event polling period.
        /// </summary>
        private const int DefaultEventPollIntervalSec = 5;

        /// <summary>
        /// Seconds; measure-group polling default written to the pdPollSpecific child.
        /// </summary>
        private const int DefaultIUMeasureGroupPollingPeriodSec = 1;

        /// <summary>
        /// Stored instead of a poll interval whose time string converts to zero seconds.
        /// </summary>
        private const int DefaultGroupPollIntervalSeconds = -1;

        /// <summary>
        /// Time string in h:mm:ss form; it is converted to seconds and divided by 60 in the
        /// event-node branch.
        /// </summary>
        private const string DefaultOscListIntervalTime = "0:00:05";

        // границы диапазонов для чётных/нечётных каналов разделены символом '/'
        private const char OPCChannelDelayDelimeter = '/';

        /// <summary>
        /// Exactly two parts means separate values, odd first: "100/200" gives odd 100 and even
        /// 200.
        /// </summary>
        private const int NumberSplitPartsOfChannelDelay = 2;

        /// <summary>
        /// Marks a channel delay as not configured; delays still equal to this value are never
        /// written, so -1 itself cannot be set.
        /// </summary>
        private const int ChannelDelayDefaultValue = -1;

        /// <summary>
        /// newFilename is a short name that may carry the "*" user prefix; nothing is changed for
        /// non-template devices.
        /// </summary>
        public void UpdateXmlDevice(string newFilename, IObjectBase device)
        {
            // The old path is taken before the move, so it must be read from the device while
            // FileName still holds the previous short name.
            var filename = ExtensionMain.GetFilename(device);
            // GetFilename uses the user folder for "*"-prefixed names and the dictionary folder
            // otherwise, appending ".lib.xml" unless the name already ends in ".xml", e.g. "*Dev"
            // becomes UserXmlFolder\Dev.lib.xml.
            var newFilenameWithFolder = ExtensionMain.GetFilename(newFilename);
            // IsTemplateDevice is false when the resolved path contains '?'.
            if (!ExtensionMain.IsTemplateDevice(newFilenameWithFolder))
            {
                // если устройство без шаблона, выходим
                return;
            }

            // The user template folder under common application data may not exist yet, and
            // File.Move needs the target directory.
            var folder = System.IO.Path.GetDirectoryName(newFilenameWithFolder);
            if (!System.IO.Directory.Exists(folder))
            {
                // создаем папку (если надо). установка в папку пользователя
                System.IO.Directory.CreateDirectory(folder);
            }

            // перемещаем файл и изменяем свойство filename
            if (filename != newFilenameWithFolder)
            {
                // File.Move throws if the target already exists or the source is missing; in that
                // case FileName keeps its old value because the Set below is skipped.
                System.IO.File.Move(filename, newFilenameWithFolder);
                // The short name is stored, not the full path, so later GetFilename calls resolve
                // the folder again from the prefix.
                device.Set(PropertyType.FileName, newFilename);
            }

            // наполниям из UI заполняем xml
            var xDocument = XDocument.Load(newFilenameWithFolder);
            // A document without a root or without an Object element is left unsaved.
            XElement xObject = xDocument.Root?.Element("Object");
            if (xObject != null)
            {
                // The Property elements are taken once so that both SetProperty calls search the
                // same set.
                var xProperties = xObject.Elements("Property").ToArray();
                xObject.SetAttributeValue("Description", device.Name);
                // DicID 2641 gets short and long names joined by "#@#". The long name comes from
                // the device Description: "A#@#Long" yields "A#@#Long", while a Description
                // without the delimiter yields "A#@#".
                SetProperty(xProperties, 2641, ExtensionMain.GetFullNameDevice(device.Name, device.Get(PropertyType.Description, string.Empty).GetLongNameDevice()));

                // Upper-cased before the extension is added, so "abc" is written as "ABC.csv".
                var templateFile = device.Get(PropertyType.TemplateCsv, string.Empty).ToUpper();
                if (!string.IsNullOrWhiteSpace(templateFile))
                {
                    // DicID 6010 is only written when a template exists, so a blank template
                    // leaves the old value in the file.
                    SetProperty(xProperties, 6010, templateFile + ".csv");
                }

                xDocument.Save(newFilenameWithFolder);
            }
        }

        private void SetProperty<T>(IEnumerable<XElement> xProperties, int dicId, T val)
        {
            // The first element whose DicID matches wins; if none matches, nothing is written.
            var xProp = xProperties.FirstOrDefault(p => (int)p.Attribute("DicID") == dicId);
            // Per XElement.SetAttributeValue, a null val removes the Value attribute instead of
            // setting it.
            xProp?.SetAttributeValue("Value", val);
        }

        /// <summary>
        /// Метод для вычитывания Измерений (компоннутых адресов), которые еще не созданы внутри xml устройства
        /// </summary>
        internal static void LoadMeasurementsFromDeviceNodeOpc(IObjectBase device, OPCBase.IObject opcDevice, DictionaryAdapter dicAdapter, System.Func<IObjectBase, int, IObjectBase> funcAddObject, System.Func<IObjectBase, int, IObjectBase> funcAddIfNotExistObject = null)
        {
            var deviceName = device.Name;
            // -1 means the Signals node gave no interval; only values of zero or more are applied
            // to children later.
            var nPollIntervalGroup = -1;
            // Only the first "Сигналы" child of group type 25 is read.
            var opcSignalsNode = opcDevice.Children.FirstOrDefault(c => c.Name == "Сигналы" && c.Definition.UserID == 25);
            if (opcSignalsNode != null)
            {
                var property = opcSignalsNode.PropertyByID(7525);
                if (property != null)
                {
                    // A non-numeric property 7525 value leaves the interval at -1.
                    if (int.TryParse(property.Value.ToString(), out var interval))
                    {
                        nPollIntervalGroup = interval;
                    }
                }
            }

            var templateMeasure = new MeasuareTemplate(dicAdapter);
            // установка имени и типа устройства
            templateMeasure.SetDeviceName(deviceName);
            // Indices start at 30 and rise by one per filled child, or by two when the address
            // holds a swap pair. For example, a plain measure gets 30, a following "1,2" measure
            // gets 31, and the next one gets 33.
            var i = 30;
            foreach (var measure in OPC.GetMeasures(opcDevice).ToArray())
            {
                var measureName = OPC.NameFullMeasure(measure);
                var measureDicId = measure.Definition.UserID;
                var templateMeasureDicId = templateMeasure.MeasureDefinitionId(measureName, measure);
                // A negative definition id means the template does not know this measure type, so
                // it is logged and skipped.
                if ((int)templateMeasureDicId < 0)
                {
                    var log = NLog.LogManager.GetCurrentClassLogger();
                    log.Error($"\t{measureName} - НЕИЗВЕСТНЫЙ ТИП={measureDicId}");
                    continue;
                }

                var adr = measure.Get(OPCBase.PropertyType.poAddress, string.Empty);
                if (string.IsNullOrWhiteSpace(adr))
                {
                    var log = NLog.LogManager.GetCurrentClassLogger();
                    log.Error($"\t{measureName} - НЕИЗВЕСТНОЕ ИЗМЕРЕНИЕ (Отсутствует Доп. адрес)");
                    continue;
                }
                // The combined address identifies an existing child: address "5" with an empty
                // find address gives "5|". Because it always contains '|', children left at the
                // "?-?" default never match.
                var intAddr = adr + "|" + measure.Get(OPCBase.PropertyType.poFindAddress, string.Empty);
                bool swap = false;
                string[] parts = intAddr.Split(',');
                // Split runs over the whole combined string, so a comma with non-empty text on
                // both sides of it, in either address part, marks a swap.
                if (parts.Count() > 1 && !(parts[0].IsNullOrEmpty() || parts[1].IsNullOrEmpty()))
                {
                    swap = true;
                }

                IObjectBase measureChild;
                // With funcAddObject a new child is always created; otherwise an existing child is
                // matched by address and funcAddIfNotExistObject creates one only when none
                // matches.
                if (funcAddObject == null)
                {
                    measureChild = device.Child(child => child.Get(PropertyType.coIntegratedAddressList, "?-?") == intAddr);
                    if (measureChild == null && funcAddIfNotExistObject != null)
                    {
                        measureChild = funcAddIfNotExistObject(device, (int)templateMeasureDicId);
                    }
                }
                else
                {
                    measureChild = funcAddObject(device, (int)templateMeasureDicId);
                }

                // When no child is obtained, the measure is skipped and the index counter does not
                // advance.
                if (measureChild != null)
                {
                    measureChild.Name = measureName;
                    measureChild.Set(PropertyType.coIndex, i++);
                    measureChild.Set(PropertyType.coIntegratedAddressList, intAddr);
                    if (swap)
                    {
                        i++;
                    }

                    if (templateMeasureDicId == ObjectConsts.coTY)
                    {
                        // -1 ак 0 может обозначать 0 полиинтервалов в поле измерения
                        var polyCount =
                            measure.Get(OPCBase.PropertyType.poPolyIntCountParam, -1);
                        // -1 means the poly-interval count was absent; 0 is a real count and keeps
                        // the time sync unset.
                        if (polyCount == -1)
                        {
                            measureChild.Set(PropertyType.coTimeSyncPeriod, DefaultTimeSyncPeriodMin);
                        }
                    }

                    var groupOpc = measure.Get(OPCBase.PropertyType.poGroup, string.Empty);
                    // A blank OPC group leaves any group name already on the child.
                    if (!string.IsNullOrWhiteSpace(groupOpc))
                    {
                        measureChild.Set(PropertyType.coMeasureGroupName, groupOpc);
                    }

                    // The Signals interval only fills children named "Сигналы." that have no group
                    // interval yet, so existing values are not overwritten.
                    if (measureChild.Get(PropertyType.coPollIntervalGroup, -1) == -1
                        && measureChild.Name.StartsWith("Сигналы.")
                        && nPollIntervalGroup >= 0)
                    {
                        measureChild.Set(PropertyType.coPollIntervalGroup, nPollIntervalGroup);
                    }

                    // заполняем настройки внутри измерения, при первом создании
                    templateMeasure.SetProperties(measureChild, measure, device);
                }
            }
        }

        /// <summary>
        /// Получаем свойства из различной вложенности секций Конфигурации и заполняем в объекте
        /// </summary>
        internal static void LoadPropertiesFromOtherDeviceChildNodesOpc(IObjectBase device, OPCBase.IObject opcDevice, System.Func<IObjectBase, int, IObjectBase> funcAddObject)
        {
            // The "Измерения" group has UserID 25 and is handled by the case 25 branch of
            // LoadPropertiesFromNodesOpc.
            var opcMeasurementsNode =
                opcDevice.Children.FirstOrDefault(c => c.Name == "Измерения" && c.Definition.UserID == 25);
            if (opcMeasurementsNode != null)
            {
                LoadPropertiesFromNodesOpc(device, opcMeasurementsNode, funcAddObject);
            }

            // Materialised because the config nodes are walked twice: once for properties and once
            // for constants.
            var opcConfigNodes = OPC.GetConfig(opcDevice).ToArray();
            foreach (var opcConfigNode in opcConfigNodes)
            {
                LoadPropertiesFromNodesOpc(device, opcConfigNode, funcAddObject);
            }

            // Pairs build up as "key=value|" and the last '|' is trimmed. Nodes "Константа_K1"=5
            // and "K2"=7 give "K1=5|K2=7", and with no constants an empty string overwrites the
            // old value.
            var melnoroConstants = string.Empty;
            foreach (var opcConfigNode in opcConfigNodes)
            {
                switch (opcConfigNode.Definition.UserID)
                {
                    case 744:
                        var constValue = opcConfigNode.Get(OPCBase.PropertyType.prConstVal, string.Empty);

                        // Substring(10) drops exactly the ten characters of "Константа_".
                        var key = opcConfigNode.Name.StartsWith("Константа_") ?
                            opcConfigNode.Name.Substring(10) : opcConfigNode.Name;

                        // Трансформация имеет вид "ПАРАМ1|ПАРАМ2|...|ПАРАМ3", а константа имеет вид
                        // "Константа_ИмяКонстанты" -> "ИмяКонстанты", иначе полностью совпадает

                        // добавляем к исходной строке
                        melnoroConstants += $"{key}={constValue}|";
                        break;
                }
            }

            device.Set(PropertyType.pdMelnoroDeviceConstants, melnoroConstants.TrimEnd('|'));
        }

        internal static void LoadPropertiesFromDeviceNodeOpc(IObjectBase device, OPCBase.IObject opcDevice, System.Func<IObjectBase, int, IObjectBase> funcAddObject)
        {
            // Lazy query, evaluated again by each Any call below.
            var childrenUserIdEnums = opcDevice.Children.Select(o => System.Convert.ToInt32(o.Definition.UserID));

            // выставляем флаги возможностей устройства
            var capabilities = device.Get(PropertyType.Capabilities, default(IU_Capabilities));
            capabilities |= IU_Capabilities.IU_Supports_OPC_Configuration;

            if (opcDevice.Definition.UserID == 817)
            {
                capabilities |= IU_Capabilities.IU_Supports_DFC;
            }

            if (childrenUserIdEnums.Any(c => c == 53))
            {
                capabilities |= IU_Capabilities.IU_Supports_Channel_Configuration;
            }

            if (childrenUserIdEnums.Any(c => c == 10))
            {
                capabilities |= IU_Capabilities.IU_Supports_TimeTag;
            }

            if (childrenUserIdEnums.Any(c => c == 39))
            {
                // Получение трансформаций
                capabilities |= IU_Capabilities.IU_Supports_TimeTransformations;
            }

            device.Set(PropertyType.Capabilities, capabilities);

            // These three settings fall back to 0 when the OPC device lacks the property.
            device.Set(PropertyType.coIUSecondsValueFilter,
                opcDevice.Get(OPCBase.PropertyType.prImpulses, 0));

            device.Set(PropertyType.coIUMinimalCyclePolTimeMs,
                opcDevice.Get(OPCBase.PropertyType.prMinimalTimePolingMs, 0));

            device.Set(PropertyType.coIUSequenceReadThreshold,
                opcDevice.Get(OPCBase.PropertyType.prMaxCountReqOTM, 0u));

            // задержка опроса каналов внутри одного драйвера
            var configDelayChannels =
                opcDevice.Get(OPCBase.PropertyType.poConcurrentChannelExecutionDelay, string.Empty);
            var odd = ChannelDelayDefaultValue;
            var even = ChannelDelayDefaultValue;

            if (!string.IsNullOrWhiteSpace(configDelayChannels))
            {
                var netDelayParts = configDelayChannels.Split(OPCChannelDelayDelimeter);
                if (netDelayParts.Length == NumberSplitPartsOfChannelDelay)
                {
                    var sOdd = netDelayParts[0].Trim();
                    var sEven = netDelayParts[1].Trim();
                    // TryParse writes 0 on failure, so both values are reset to -1 to avoid
                    // writing a zero delay when either part is invalid.
                    if (!int.TryParse(sOdd, out odd) || !int.TryParse(sEven, out even))
                    {
                        odd = ChannelDelayDefaultValue;
                        even = ChannelDelayDefaultValue;
                    }
                }
                else
                {
                    // без указания чётности задержка устанавливается на оба типа каналов
                    if (int.TryParse(configDelayChannels.Trim(), out var res))
                    {
                        odd = res;
                        even = res;
                    }
                }
            }

            // If the poll child cannot be found or created, the parsed delays are dropped.
            var pollOtm = ChildOrCreate(device, ObjectConsts.pdPollOtm, funcAddObject);
            if (pollOtm != null)
            {
                if (odd != ChannelDelayDefaultValue)
                {
                    pollOtm.Set(
                        PropertyType.pdMelnoro_PollOtm_ChannelNumOddDelay, odd);
                }

                if (even != ChannelDelayDefaultValue)
                {
                    pollOtm.Set(
                        PropertyType.pdMelnoro_PollOtm_ChannelNumEvenDelay, even);
                }
            }
        }

        /// <summary>
        /// Сформировать данные для событий в конфигурацию
        /// </summary>
        internal static void LoadPropertiesFromNodesOpc(IObjectBase device, OPCBase.IObject node, System.Func<IObjectBase, int, IObjectBase> funcAddObject)
        {
            // Only UserIDs 25, 44, 45 and 53 are handled; other nodes are ignored.
            switch (node.Definition.UserID)
            {
                case 25:
                    // The group polling period goes on the pdPollSpecific child, not on the
                    // device.
                    var pollSpecificGroup = ChildOrCreate(device, ObjectConsts.pdPollSpecific, funcAddObject);
                    if (pollSpecificGroup == null)
                    {
                        break;
                    }

                    pollSpecificGroup.Set(PropertyType.coCee_IUMeasureGroupPollingPeriod,
                        node.Get(OPCBase.PropertyType.prActualCounterPollingPeriodS, DefaultIUMeasureGroupPollingPeriodSec));
                    break;
                case 44:
                    // Event, time sync, oscillogram and IP settings go on the device itself.
                    device.Set(PropertyType.coCee_EventPollInterval,
                        node.Get(OPCBase.PropertyType.prEventPollingPeriod, DefaultEventPollIntervalSec));

                    device.Set(PropertyType.coCee_TimeSyncPeriod,
                        node.Get(OPCBase.PropertyType.prDateTimeSynchronizationPeriod, DefaultTimeSyncPeriodMin));

                    // The time string is converted to seconds and divided by 60; with the default
                    // "0:00:05" the result depends on the numeric type SecondsFromBeginTime
                    // returns.
                    device.Set(PropertyType.coCee_IUOscListInterval,
                        OPC.SecondsFromBeginTime(node.Get(OPCBase.PropertyType.pdOscListInterval, DefaultOscListIntervalTime)) / 60);

                    device.Set(PropertyType.coMelnoro_IUOscConfig,
                        node.Get(OPCBase.PropertyType.poMelnoro_IUOscConfig, string.Empty));

                    device.Set(PropertyType.coIPAddress,
                        node.Get(OPCBase.PropertyType.poIPAddress, string.Empty));
                    break;

                case 45:
                    IObjectBase pollSpecific =
                        ChildOrCreate(device, ObjectConsts.pdPollSpecific, funcAddObject);
                    if (pollSpecific == null)
                    {
                        break;
                    }

                    foreach (var prop in node.Properties)
                    {
                        var proprety = (OPCBase.PropertyType)prop.Definition.ID;

                        // Only properties inside the poll-interval range of the OPC enum are
                        // mapped; all others are skipped.
                        if (proprety < OPCBase.PropertyType.prReadByExceptionSpeedInSeconds
                            || proprety > OPCBase.PropertyType.poMelnoro_PollIntervalName05)
                        {
                            continue;
                        }

                        // Relies on both enums keeping the same order and spacing, e.g. the third
                        // OPC interval maps to pdMelnoro_PollIntervalStart + 2.
                        var ptype = PropertyType.pdMelnoro_PollIntervalStart + (proprety - OPCBase.PropertyType.prReadByExceptionSpeedInSeconds);
                        var interval = OPC.SecondsFromBeginTime(prop.Value.ToString());
                        // A zero or empty interval becomes -1 instead of 0.
                        if (interval == 0)
                        {
                            interval = DefaultGroupPollIntervalSeconds;
                        }

                        pollSpecific.Set(ptype, interval);
                    }

                    break;
                case 53:
                    IObjectBase pollSpecificAsutp =
                        ChildOrCreate(device, ObjectConsts.pdPollSpecificAsutp, funcAddObject);
                    if (pollSpecificAsutp == null)
                    {
                        break;
                    }

                    foreach (var prop in node.Properties)
                    {
                        var proprety = (OPCBase.PropertyType)prop.Definition.ID;
                        // Only the sixteen cycle properties are mapped.
                        if (proprety < OPCBase.PropertyType.prIKP_1Cycle
                            || proprety > OPCBase.PropertyType.prIKP_16Cycle)
                        {
                            continue;
                        }

                        // Offset mapping from prIKP_1Cycle, so prIKP_16Cycle lands on
                        // pdMelnoro_PollIntervalAsutp01 + 15; this needs both enums to keep the
                        // same order.
                        var ptype = PropertyType.pdMelnoro_PollIntervalAsutp01 + (proprety - OPCBase.PropertyType.prIKP_1Cycle);
                        var interval = OPC.SecondsFromBeginTime(prop.Value.ToString());
                        if (interval == 0)
                        {
                            interval = DefaultGroupPollIntervalSeconds;
                        }

                        pollSpecificAsutp.Set(ptype, interval);
                    }

                    break;
            }
        }

        // ищет или создает в устройстве объект
        private static IObjectBase ChildOrCreate(IObjectBase obj, ObjectConsts definitionId, System.Func<IObjectBase, int, IObjectBase> funcAddObject = null)
        {
            // An existing child of the requested type is preferred; one is created only when a
            // callback is given, and otherwise null is returned for the caller to skip.
            var childNode =
                obj.ChildOfType(definitionId, null);
            if (childNode == null && funcAddObject != null)
            {
                childNode = funcAddObject(obj, (int)definitionId);
            }

            return childNode;
        }
    }
}
