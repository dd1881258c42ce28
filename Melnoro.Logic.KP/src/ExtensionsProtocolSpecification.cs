/*
 * Static extension helpers that convert between object properties and the IEC 870 information
 * object addresses of a controller agent. Comma-separated protocol specification strings attached
 * to each property definition drive the conversion. On the send side, properties are picked by tag
 * and each specification (plain МЭК, computed МЭК_В, bit-field МЭК_З) becomes addresses with typed
 * ParamVariant values or survey types. Those maps are then cut by include and exclude address
 * ranges chosen from filter flags and controller capabilities. On the receive side,
 * UpdateAllProperties looks up each specification's addresses in received values and converts them
 * back. The only shared state is read-only tokens and the code page 1251 encoding used for packed
 * description text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Logic.KP.Channels;
using lib60870;
using Melnoro.Common.Maths;
using Melnoro.Model.Iec870;
using Melnoro.Model.Iec870.KPR;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.Model.Iec870.KP;
using Melnoro.IKPBasis.PU;
using Grid.Logic;
using Melnoro.Function.KP;
using Melnoro.IKPBasis.Centers;
using NLog;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Logic.KP
{
    public static class ExtensionsProtocolSpecification
    {
        /// <summary>
        /// Prefix of the typed-identifier item such as IDT35. GetTypeValue reads the number after
        /// it, and CanReadWriteSpecificationProperty only looks for access letters in items that
        /// follow an item containing it.
        /// </summary>
        private static readonly string _propertyIdentifier = "IDT";
        /// <summary>
        /// Prefix of destination-type items such as DT33 or DTS.
        /// GetSpecificationDestinationDataType accepts it only when it is not restricted to IDT
        /// items.
        /// </summary>
        private static readonly string _propertyDestinationType = "DT";

        /// <summary>
        /// Separates specification items, e.g. 100,101,DT33 splits into two addresses and a type
        /// item.
        /// </summary>
        private static readonly char _specificationDelimiter = ',';
        /// <summary>
        /// Separates the lowest and highest bit position in the second item of a МЭК_З
        /// specification, e.g. 0:3.
        /// </summary>
        private static readonly char _specificationMaskDelimiter = ':';
        /// <summary>
        /// Separates the first and last offset in the second item of a МЭК_В specification, e.g.
        /// 0..2.
        /// </summary>
        private static readonly string _rangeIdentifier = "..";
        private static readonly string _gluingIdentifier = "+";

        /// <summary>
        /// Access letters searched for in a short item after the IDT item; one item may carry both,
        /// as RW.
        /// </summary>
        private static readonly string _accessRightWrite = "W";
        private static readonly string _accessRightRead = "R";

        /// <summary>
        /// Code page 1251 is single-byte, so padded description text maps one character to one byte
        /// when packed into four-byte words and when decoded back.
        /// </summary>
        private static readonly Encoding DefaultStringEncoding = Encoding.GetEncoding(1251);

        /// <summary>
        /// Access mode used by GetPropertiesByRights to select properties by the R and W letters in
        /// their specifications.
        /// </summary>
        public enum RWModif
        {
            /// <summary>
            /// Properties whose specifications grant read and not write.
            /// </summary>
            OnlyRead,
            /// <summary>
            /// Properties whose specifications grant write and not read.
            /// </summary>
            OnlyWrite,
            /// <summary>
            /// Properties granting both; a property whose specifications carry no access item
            /// counts as this.
            /// </summary>
            OnlyReadWrite,
            /// <summary>
            /// No filtering; the property sequence is returned as given.
            /// </summary>
            Any
        }

        #region IEC870
        /// <summary>
        /// Признак наличия остальных настроек
        /// </summary>
        /// <param name="filterAddresses">Определение значений фильтра</param>
        /// <returns></returns>
        public static bool MayIncludeOther(this FilterConfigurationAddresses filterAddresses)
        {
            // False only when OnlyHotStandbySettings is set. The include range list then stops at
            // the hot standby ranges and gets nothing else.
            return !filterAddresses.HasFlag(FilterConfigurationAddresses.OnlyHotStandbySettings);
        }

        /// <summary>
        /// Получить типизированные данные (команда и тип) по свойствам агента include = false исключает, true включает
        /// </summary>
        /// <param name="agent">Агент устройства</param>
        /// <param name="properties">Список свойств</param>
        /// <param name="tags">Список тегов</param>
        /// <param name="stringsDirectly">Структурированные параметры IP конвертируем в строки</param>
        /// <returns>Словарь ключ - адрес, значение - тип</returns>
        public static IDictionary<int, ParamVariant> GetAllAddrAndValuesByProtocolAndTags(
            this AgentController agent,
            IEnumerable<IPropertyBase> properties,
            IEnumerable<string> usedSpecifications,
            IEnumerable<TagID> tags,
            FilterConfigurationAddresses filterAddresses = FilterConfigurationAddresses.All,
            bool stringsDirectly = false)
        {
            // Returned empty for agents that are not AgentControllerIEC and for null or empty
            // property lists. Otherwise the loaders fill it, and range filtering may replace it
            // with a new dictionary.
            Dictionary<int, ParamVariant> addressValueByPropertyDefinitionSpecification = new Dictionary<int, ParamVariant>();

            if (!(agent is AgentControllerIEC) || properties.IsNullOrEmpty())
                return addressValueByPropertyDefinitionSpecification;

            // The order of usedSpecifications matters. The plain and computed loaders keep the
            // first value stored for an address, so an earlier specification name wins. Only МЭК_З
            // merges its value into an address that is already present.
            foreach (string specificationName in usedSpecifications)
            {
                // Names are matched exactly; an unknown name is skipped without error.
                switch (specificationName)
                {
                    case "МЭК":
                        GetAddrAndValues(agent, properties, tags, ref addressValueByPropertyDefinitionSpecification, stringsDirectly);
                        break;
                    case "МЭК_В":
                        GetComputedAddrAndValues(agent, properties, tags, ref addressValueByPropertyDefinitionSpecification, stringsDirectly);
                        break;
                    case "МЭК_З":
                        GetComputedValueAddrAndValues(agent, properties, tags, ref addressValueByPropertyDefinitionSpecification, stringsDirectly);
                        break;
                    default:
                        break;
                }
            }

            // Passed by ref because the filter can swap the local variable for a new dictionary,
            // so the object returned is not always the one created above.
            UpdateUsedAddressValuePairsBy(agent, filterAddresses, ref addressValueByPropertyDefinitionSpecification);
            return addressValueByPropertyDefinitionSpecification;
        }

        /// <summary>
        /// Exclude ranges come from missing controller capabilities and the network flag, and
        /// include ranges come from the filter. The result keeps addresses outside every exclude
        /// range and, when the include list is non-empty, inside at least one include range. An
        /// empty include list imposes no restriction because UpdateValuesByRanges returns early on
        /// it.
        /// </summary>
        public static void UpdateUsedAddressValuePairsBy(this AgentController agent, FilterConfigurationAddresses filterAddresses, ref Dictionary<int, ParamVariant> values)
        {
            var rangesForExclude = GetFilteredRangesByFilterAndCapabilitiesForExclude(agent, filterAddresses);
            UpdateValuesByRanges(false, rangesForExclude, ref values);

            var rangesForInclude = GetFilteredRangesByFilterAndCapabilitiesForInclude(agent, filterAddresses);
            UpdateValuesByRanges(true, rangesForInclude, ref values);
        }

        /// <summary>
        /// Keeps entries whose address lies in some range (isIncludedRanges true) or in none
        /// (false). With null or empty ranges or values nothing changes and the caller keeps its
        /// own dictionary. Otherwise the caller's dictionary is cleared and the ref variable is
        /// pointed at the filtered copy, so any other reference to the old dictionary sees it
        /// empty.
        /// </summary>
        public static void UpdateValuesByRanges(bool isIncludedRanges, IEnumerable<RangeIecAddresses> ranges, ref Dictionary<int, ParamVariant> values)
        {
            if (ranges.IsNullOrEmpty() || values.IsNullOrEmpty())
                return;

            Dictionary<int, ParamVariant> filteredValues = new Dictionary<int, ParamVariant>();
            foreach (var value in values)
            {
                // Keys are cast to IoaKpr so that its in_range extension can test them against
                // each RangeIecAddresses.
                IoaKpr address = (IoaKpr)value.Key;

                ParamVariant existValue;
                if (!filteredValues.TryGetValue((int)address, out existValue))
                {
                    // Example: with one range containing 15 but not 5 and keys 5 and 15, exclude
                    // mode keeps only 5 and include mode keeps only 15.
                    if ((isIncludedRanges && ranges.Any(r => address.in_range(r))) || 
                        (!isIncludedRanges && !ranges.Any(r => address.in_range(r))))
                    {
                        filteredValues.Add(value.Key, value.Value);
                    }
                }
            }

            // Clearing before reassigning empties the caller's original dictionary object itself,
            // not only the variable.
            values.Clear();
            values = filteredValues;
        }

        /// <summary>
        /// Same two-step range filtering as UpdateUsedAddressValuePairsBy, applied to
        /// address-to-survey-type maps built by GetAllAddrAndTypeSurveyByProtocolAndTags.
        /// </summary>
        public static void UpdateUsedAddressTypeSurveyPairsBy(AgentController agent, FilterConfigurationAddresses filterAddresses, ref Dictionary<int, TypeSurvey> types)
        {
            var rangesForExclude = GetFilteredRangesByFilterAndCapabilitiesForExclude(agent, filterAddresses);
            UpdateTypeSurveysByRanges(false, rangesForExclude, ref types);

            var rangesForInclude = GetFilteredRangesByFilterAndCapabilitiesForInclude(agent, filterAddresses);
            UpdateTypeSurveysByRanges(true, rangesForInclude, ref types);
        }

        /// <summary>
        /// Mirror of UpdateValuesByRanges for TypeSurvey values. It does nothing on empty input;
        /// otherwise it clears the original and redirects the ref variable to the filtered copy.
        /// </summary>
        public static void UpdateTypeSurveysByRanges(bool isIncludedRanges, IEnumerable<RangeIecAddresses> ranges, ref Dictionary<int, TypeSurvey> types)
        {
            if (ranges.IsNullOrEmpty() || types.IsNullOrEmpty())
                return;

            Dictionary<int, TypeSurvey> filteredTypes = new Dictionary<int, TypeSurvey>();
            foreach (var type in types)
            {
                IoaKpr address = (IoaKpr)type.Key;

                TypeSurvey existValue;
                if (!filteredTypes.TryGetValue((int)address, out existValue))
                {
                    if ((isIncludedRanges && ranges.Any(r => address.in_range(r))) ||
                        (!isIncludedRanges && !ranges.Any(r => address.in_range(r))))
                    {
                        filteredTypes.Add(type.Key, type.Value);
                    }
                }
            }

            types.Clear();
            types = filteredTypes;
        }

        /// <summary>
        /// Получить типизированные данные (команда и тип)
        /// </summary>
        /// <param name="agent">Агент устройства</param>
        /// <param name="properties">Список свойств</param>
        /// <param name="tags">Список тегов</param>
        /// <param name="values">Словарь ключ - адрес, значение - тип</param>
        /// <param name="stringsDirectly">Структурированные параметры IP конвертируем в строки</param>
        public static void GetAddrAndValues(AgentController agent, IEnumerable<IPropertyBase> properties, IEnumerable<TagID> tags, ref Dictionary<int, ParamVariant> values, bool stringsDirectly = false)
        {
            // A null dictionary is replaced, so callers may pass null and receive the created map
            // through the ref parameter.
            if (values == null)
                values = new Dictionary<int, ParamVariant>();

            // Only definitions that are not computed take part here; computed ones are handled by
            // GetComputedAddrAndValues.
            foreach (IPropertyBase property in properties.Where(p => !FnProperty.IsComputedProtocolSpecification(p.Definition)))
            {
                // A property is used only when at least one of its definition tags is among the
                // requested tags.
                IEnumerable<TagID> elligibleTags = property.Definition.Tags.Where(t => tags.Any(l => l == t.ID)).Select(t => t.ID);
                if (elligibleTags.Any())
                {
                    TagID pollTag = elligibleTags.Where(t => t >= TagID.POLL_IND && t <= TagID.POLL_TI).FirstOrDefault();
                    foreach (IProtocolSpecification spType in property.Definition.ProtocolSpecifications)
                    {
                        if (spType.Protocol == "МЭК")
                        {
                            // Addresses are the leading integer items, e.g. 100,101,DT33 gives 100
                            // and 101.
                            IList<int> addresses = GetSpecificationAddresses(spType.Specification);
                            int specAddrCount = addresses.Count();
                            // The conversion decides how many values a property yields: one for
                            // numeric types, several for packed ASDU descriptions.
                            IEnumerable<ParamVariant> typedValues = GetTypedValues(property, spType.Specification, stringsDirectly);
                            // Values pair with addresses by position, and only when there are at
                            // least as many addresses as values. Spare addresses get nothing:
                            // addresses 100 and 101 with a single DT33 value store only 100.
                            if (!typedValues.IsNullOrEmpty() &&
                                !addresses.IsNullOrEmpty() && addresses.Count() >= typedValues.Count())
                            {
                                for (int i = 0; i < typedValues.Count(); i++)
                                {
                                    int addr = addresses.ElementAt(i);
                                    ParamVariant value = typedValues.ElementAt(i);
                                    ParamVariant existValue;
                                    // An address that already holds a value keeps it, so the first
                                    // property or specification to claim an address wins.
                                    if (!values.TryGetValue(addr, out existValue))
                                    {
                                        values.Add(addr, value);
                                    }
                                }
                            }
                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of GetAddrAndValues for computed МЭК_В specifications. Their addresses
        /// depend on the owner object's group, function type or port through
        /// GetComputedSpecificationAddresses.
        /// </summary>
        public static void GetComputedAddrAndValues(AgentController agent, IEnumerable<IPropertyBase> properties, IEnumerable<TagID> tags, ref Dictionary<int, ParamVariant> values, bool stringsDirectly = false)
        {
            if (values == null)
                values = new Dictionary<int, ParamVariant>();

            foreach (IPropertyBase property in properties.Where(p => FnProperty.IsComputedProtocolSpecification(p.Definition)))
            {
                IEnumerable<TagID> elligibleTags = property.Definition.Tags.Where(t => tags.Any(l => l == t.ID)).Select(t => t.ID);
                if (elligibleTags.Any())
                {
                    TagID pollTag = elligibleTags.Where(t => t >= TagID.POLL_IND && t <= TagID.POLL_TI).FirstOrDefault();
                    foreach (IProtocolSpecification spType in property.Definition.ProtocolSpecifications)
                    {
                        if (spType.Protocol == "МЭК_В")
                        {
                            // Empty when the owner lacks the needed setting. In that case the
                            // count check below skips a property that yields values.
                            IList<int> addresses = GetComputedSpecificationAddresses(agent, property, spType.Specification);
                            int specAddrCount = addresses.Count();
                            IEnumerable<ParamVariant> typedValues = GetTypedValues(property, spType.Specification, stringsDirectly);
                            // There is no emptiness check here; zero values simply run the loop
                            // zero times.
                            if (addresses.Count() >= typedValues.Count())
                            {
                                for (int i = 0; i < typedValues.Count(); i++)
                                {
                                    int addr = addresses.ElementAt(i);
                                    ParamVariant value = typedValues.ElementAt(i);
                                    ParamVariant existValue;
                                    if (!values.TryGetValue(addr, out existValue))
                                    {
                                        values.Add(addr, value);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Получить типизированные данные (команда и тип) маскированными битами
        /// </summary>
        /// <param name="agent">Агент устройства</param>
        /// <param name="properties">Список свойств</param>
        /// <param name="tags">Список тегов</param>
        /// <param name="values">Словарь ключ - адрес, значение - тип</param>
        /// <param name="stringsDirectly">Структурированные параметры IP конвертируем в строки</param>
        public static void GetComputedValueAddrAndValues(AgentController agent, IEnumerable<IPropertyBase> properties, IEnumerable<TagID> tags, ref Dictionary<int, ParamVariant> values, bool stringsDirectly = false)
        {
            if (values == null)
                values = new Dictionary<int, ParamVariant>();

            // Only computed-value definitions are handled here, i.e. bit-field specifications such
            // as 200,0:3,DT33.
            foreach (IPropertyBase property in properties.Where(p => FnProperty.IsComputedValueProtocolSpecification(p.Definition)))
            {
                IEnumerable<TagID> elligibleTags = property.Definition.Tags.Where(t => tags.Any(l => l == t.ID)).Select(t => t.ID);
                if (elligibleTags.Any())
                {
                    TagID pollTag = elligibleTags.Where(t => t >= TagID.POLL_IND && t <= TagID.POLL_TI).FirstOrDefault();
                    foreach (IProtocolSpecification spType in property.Definition.ProtocolSpecifications)
                    {
                        if (spType.Protocol == "МЭК_З")
                        {
                            // The mask item 0:3 is not an integer, so parsing stops there and only
                            // the first address, 200, is returned.
                            IList<int> addresses = GetSpecificationAddresses(spType.Specification);
                            int specAddrCount = addresses.Count();
                            // Zero means the mask item is missing or malformed, and such a
                            // specification produces nothing.
                            uint bitMask = GetSpecificationValueMask(spType.Specification);
                            if (bitMask != 0)
                            {
                                // The mask makes GetTypedValues trim the value to the field width
                                // and shift it to the field position.
                                IEnumerable<ParamVariant> typedValues = GetTypedValues(property, spType.Specification, stringsDirectly, bitMask);
                                for (int i = 0; i < typedValues.Count(); i++)
                                {
                                    int addr = addresses.ElementAt(i);
                                    ParamVariant value = typedValues.ElementAt(i);
                                    ParamVariant existValue;
                                    // Several properties may each own a bit field of the same
                                    // address, and their shifted values are merged with the
                                    // ParamVariant | operator.
                                    if (!values.TryGetValue(addr, out existValue))
                                    {
                                        values.Add(addr, value);
                                    }
                                    else //Может быть только бит с переменным значением (или только бит в маске)
                                    {
                                        existValue |= value;
                                        // When the merge yields null, the address is removed
                                        // instead of storing null.
                                        if (existValue == null)
                                            values.Remove(addr);
                                        else
                                            values[addr] = existValue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Получить адреса которые не могут быть обработаны по возможностям устройства
        /// </summary>
        /// <param name="agent">Агент устройства</param>
        /// <returns>Возвращает список адресов, которые не могут быть обработаны по возможностям устройства</returns>
        public static IEnumerable<int> GetNotSupportedAddresses(AgentController agent)
        {
            // Empty for agents that are not IEC agents or that have no physical controller.
            List<int> addressesRes = new List<int>();

            if (!(agent is AgentControllerIEC) || agent.Physical == null)
                return addressesRes;

            // Addresses tied to the WIRELESSSENSORS capability are reported when the physical
            // controller does not support it.
            if (!agent.Physical.IsSupportCapability(KP_Capabilities.WIRELESSSENSORS))
                addressesRes.AddRange(CapabilitiesIoaCommonComparer.RelatedAddresses(KP_Capabilities.WIRELESSSENSORS));

            return addressesRes;
        }

        /// <summary>
        /// Include ranges apply only to Linux-based agents with a physical controller; elsewhere
        /// the list is empty and values are left untouched. OnlyHotStandbySettings yields just the
        /// hot standby ranges. Otherwise network ranges are chosen when common settings are
        /// excluded but network settings are not, and self-controller ranges are chosen when the
        /// filter has the All flag. A non-empty list then drops every address outside it.
        /// </summary>
        public static IEnumerable<RangeIecAddresses> GetFilteredRangesByFilterAndCapabilitiesForInclude(AgentController agent, FilterConfigurationAddresses filter)
        {
            var ranges = new List<RangeIecAddresses>();
            // Both range builders share this precondition, so on other platforms filtering keeps
            // the maps as loaded.
            if (!agent.OnLinux() || agent.Physical == null)
                return ranges;

            // On a controller without hot reserve, the exclude list removes these same hot standby
            // ranges first, so an OnlyHotStandbySettings request then leaves nothing.
            if (filter.HasFlag(FilterConfigurationAddresses.OnlyHotStandbySettings))
                ranges.AddRange(IoaCommonLinux.GetHotStandbySettingsRanges());
            if (!filter.MayIncludeOther())
                return ranges;

            // The network block becomes the sole include target only when network settings are
            // wanted and common settings are not.
            if (!filter.HasFlag(FilterConfigurationAddresses.WithoutNetworkSettings) && filter.HasFlag(FilterConfigurationAddresses.WithoutCommonSettings))
            {
                ranges.AddRange(IoaCommonLinux.GetAdditionalNetworkSettingsRanges());
                // The base network ranges are added only for agents that support network
                // configuration; the additional network ranges are added in any case.
                if (agent.SupportNetConfiguration())
                    ranges.AddRange(IoaCommonLinux.GetNetworkSettingsRanges());
            }
            else if (filter.HasFlag(FilterConfigurationAddresses.All))
            {
                ranges.AddRange(IoaCommonLinux.GetSelfControllerSettingsRanges());
            }

            return ranges;
        }

        /// <summary>
        /// Each capability the physical controller lacks adds the ranges of the settings it cannot
        /// handle, so those addresses are removed even when a property asks for them.
        /// WithoutNetworkSettings also removes the network ranges. The Linux and
        /// physical-controller precondition matches the include list.
        /// </summary>
        public static IEnumerable<RangeIecAddresses> GetFilteredRangesByFilterAndCapabilitiesForExclude(AgentController agent, FilterConfigurationAddresses filter)
        {
            var ranges = new List<RangeIecAddresses>();
            if (!agent.OnLinux() || agent.Physical == null)
                return ranges;

            // KP_TS settings are excluded for any controller that is not of KPR type.
            if (!agent.IsKPRControllerType())
                ranges.AddRange(IoaCommonLinux.GetKP_TSSettingsRanges());
            // Radio clock and priority settings follow the WIRELESSSENSORS capability, the same
            // capability GetNotSupportedAddresses checks.
            if (!agent.Physical.IsSupportCapability(KP_Capabilities.WIRELESSSENSORS))
                ranges.AddRange(IoaCommonLinux.GetRadioClockAndPrioritiesSettingsRanges());
            if (!agent.Physical.SupportSettingUpCommunicationChannelDLMS())
                ranges.AddRange(IoaCommonLinux.GetDLMSSettingsRanges());
            if (!agent.Physical.SupportRingMode())
                ranges.AddRange(IoaCommonLinux.GetRingModeRanges());
            if (!agent.Physical.SupportModuleADE())
                ranges.AddRange(IoaCommonLinux.GetModuleADERanges());
            if (!agent.Physical.SupportOscillograms())
                ranges.AddRange(IoaCommonLinux.GetOscillogrammRanges());

            // Mirrors the network block of the include list, so WithoutNetworkSettings removes the
            // same ranges the include path would otherwise keep.
            if (filter.HasFlag(FilterConfigurationAddresses.WithoutNetworkSettings))
            {
                ranges.AddRange(IoaCommonLinux.GetAdditionalNetworkSettingsRanges());
                if (agent.SupportNetConfiguration())
                    ranges.AddRange(IoaCommonLinux.GetNetworkSettingsRanges());
            }
            if (!agent.Physical.SupportHotReserve())
                ranges.AddRange(IoaCommonLinux.GetHotStandbySettingsRanges());

            return ranges;
        }

        /// <summary>
        /// Case-insensitive parsing: T, TRUE and 1 give true; F, FALSE and 0 give false; any other
        /// text gives defaultValue, e.g. yes gives false.
        /// </summary>
        private static bool GetBoolValueFromString(string strValue, bool defaultValue = false)
        {
            switch (strValue.ToUpper())
            {
                case "T":
                case "TRUE":
                case "1":
                    return true;
                case "F":
                case "FALSE":
                case "0":
                    return false;
                default:
                    return defaultValue;
            }
        }

        /// <summary>
        /// Получить типизированные данные
        /// </summary>
        /// <param name="property">Класс <see cref="Grid.IPropertyBase"/>, у которого ищется список типизированных параметров для отправки или записи</param>
        /// <param name="specification">Спецификация свойства</param>
        /// <param name="stringsDirectly">Структурированные параметры IP конвертируем в строки</param>
        /// <returns>Возвращает список параметров типа для отправки</returns>
        public static IEnumerable<ParamVariant> GetTypedValues(IPropertyBase property, string specification, bool stringsDirectly = false, uint maskValue = 0)
        {
            // Converts one property value into the ParamVariant list to send for a specification.
            // The conversion follows the last DT, IDT or DTS item and the property type. Numeric
            // types give one value and string types may give several. An Undefined type adds
            // nothing. A FormatException is logged and the list built so far is returned, while
            // other conversion exceptions propagate. A non-zero maskValue confines uint, short and
            // int values to a bit field.
            List<ParamVariant> result = new List<ParamVariant>();
            DataType specType = GetSpecificationDestinationDataType(specification, true);
            DataType destinationType = GetSpecificationDestinationDataType(specification);

            // The raw value is read once and shared by all branches; the owner decides the ASDU
            // packing size.
            object valueObj = property.GetValueAsObject();
            IObjectBase ob = property.Owner;

            //Сдвиг бит для записи в контроллер
            int numShiftBit = 0;
            // Finds the lowest set bit of the mask. countBits ends as the mask shifted down to bit
            // 0 and numShiftBit as the shift, e.g. mask 0x30 gives countBits 0x3 and numShiftBit
            // 4. A zero mask skips the loop and leaves countBits 0, which turns masking off below.
            uint countBits = maskValue;
            // The condition tests maskValue, which never changes; the loop ends through the break,
            // which a non-zero mask always reaches.
            while (maskValue != 0)
            {
                if ((countBits & 0x0001) == 0x0001)
                    break;
                countBits >>= 1;
                numShiftBit++;
            }

            object obj;
            Logger log = LogManager.GetCurrentClassLogger();
            try
            {
                switch (destinationType)
                {
                    case DataType.DTS_string:
                        // ASDU descriptions are packed into 4 words (16 bytes) for controller
                        // owners and 16 words (64 bytes) for others.
                        if (property.IsType(PropertyType.PR_ASDU))
                        {
                            if (ob.IsController())
                                CalculateParamFromDescription(property, 4, ref result);
                            else
                                CalculateParamFromDescription(property, 16, ref result);
                        }
                        else if (!stringsDirectly && property.IsUINTDataIPInParam())
                        {
                            CalculateParamFromHostName(property, ref result);
                        }
                        else if (property.IsType(PropertyType.PR_PARITY))
                        {
                            // Parity letters become an RS_Parity number.
                            CalculateParamFromParity(property, ref result);
                        }
                        else
                        {
                            // Any other string goes out as a single zero-terminated StringZ value.
                            GetStringParamFromValue(property, ref result);
                        }
                        break;
                    case DataType.DT30_bool:
                        var p30 = new ParamVariant();
                        // Lenient text parsing: a boxed bool prints as True or False and maps
                        // directly, and unrecognised text becomes false instead of throwing.
                        bool b30 = GetBoolValueFromString(valueObj.ToString());
                        p30.SetValue(b30);
                        result.Add(p30);
                        break;
                    case DataType.DT33_uint:
                        var p33 = new ParamVariant();
                        // countBits is non-zero only when a mask was given, so plain DT33 values
                        // pass through unchanged.
                        uint u33 = Convert.ToUInt32(valueObj);
                        if (countBits != 0)
                        {
                            uint smallMask = Convert.ToUInt32(countBits & 0xFFFFFFFF);
                            u33 &= smallMask;
                            // The value is kept to the mask width and shifted into place.
                            // Example: mask 0xF0 with value 0x1F gives 0x0F, then
                            // 0xF0.
                            u33 <<= numShiftBit;
                        }
                        p33.SetValue(u33);
                        result.Add(p33);
                        break;
                    case DataType.DT35_short:

                        // Time zone values are multiplied by 60 and group numbers are sent
                        // unchanged. Both become int parameters, not short.
                        if (property.IsType(PropertyType.PR_STD_GMT))
                        {
                            CalculateParamFromTimeZone(property, ref result);
                        }
                        else if (property.IsType(PropertyType.PR_GROUP_NUM))
                        {
                            CalculateParamFromEnumValue(property, ref result);
                        }
                        else
                        {
                            var p35 = new ParamVariant();
                            short s35 = Convert.ToInt16(valueObj);
                            // For a command property bound only to ModbusDP05Start, any non-zero
                            // value becomes StateOfObject.On and zero becomes Off.
                            // UpdatePropertyByProtocolSpecification reverses this on receive.
                            if (property.IsType(PropertyType.PR_CO_ACT))
                            {
                                IList<int> addresses = GetSpecificationAddresses(specification);
                                if (addresses.Count == 1)
                                {
                                    if (addresses.Any(addr => addr == (int)IoaKpr.ModbusDP05Start))
                                    {
                                        s35 = s35 != 0 ? (short)StateOfObject.On : (short)StateOfObject.Off;
                                    }
                                }
                            }
                            if (countBits != 0)
                            {
                                // The mask is cut to 16 bits. Example: mask 0x0C gives countBits
                                // 0x3 and shift 2, so value 7 becomes 3 and then 12.
                                short smallMask = unchecked((short)(countBits & 0xFFFF));
                                s35 &= smallMask;
                                s35 = (short)(s35 << numShiftBit);
                            }
                            p35.SetValue(s35);
                            result.Add(p35);
                        }
                        break;
                    case DataType.DT36_float:
                        var p36 = new ParamVariant();
                        // Float values are never masked, even when a mask is given.
                        float f36 = Convert.ToSingle(valueObj);
                        p36.SetValue(f36);
                        result.Add(p36);
                        break;
                    case DataType.DT37_int:
                        // A reserve channel is sent as its index plus one, with -1 becoming 0,
                        // through CalculateParamFromReserveChannel.
                        if (property.IsType(PropertyType.PR_RESERVE_GATE))
                        {
                            CalculateParamFromReserveChannel(property, ref result);
                        }
                        else if (property.IsType(PropertyType.PR_GROUP_NUM) || property.IsType(PropertyType.PR_STD_GMT))
                        {
                            CalculateParamFromEnumValue(property, ref result);
                        }
                        else
                        {
                            var p37 = new ParamVariant();
                            int u37 = Convert.ToInt32(valueObj);
                            if (countBits != 0)
                            {
                                // Same field handling as DT33, using the int width.
                                int smallMask = unchecked((int)countBits);
                                u37 &= smallMask;
                                u37 <<= numShiftBit;
                            }
                            p37.SetValue(u37);
                            result.Add(p37);
                        }
                        break;
                }
            }
            catch (FormatException exception)
            {
                // The log lists every address of the specification, separated by spaces, so the
                // failing setting can be located.
                IList<int> addresses = GetSpecificationAddresses(specification);
                string addressesStr = "";
                foreach (int element in addresses)
                {
                    addressesStr += element + " ";
                }

                log.Error("Не удалось определить значение, адрес={0}, тип={1}, значение={2}, сообщение об ошибке={3}", addressesStr, destinationType, valueObj.ToString(), exception.Message);
            }
            return result;
        }

        /// <summary>
        /// Converts a property value into one ParamVariant using the number after IDT, e.g. IDT33
        /// gives a uint. Text-typed IP and mask properties that hold a valid IP are first turned
        /// into their numeric form. Type numbers other than 30, 33, 35, 36 and 37 return an empty
        /// ParamVariant. There is no masking, and booleans go through Convert.ToBoolean, which
        /// throws FormatException on text such as 1.
        /// </summary>
        public static ParamVariant GetTypedValue(IPropertyBase property, string specification)
        {
            ParamVariant result = new ParamVariant();

            int type = GetTypeValue(specification);
            object valueObj = property.GetValueAsObject();

            if (property.Definition.TypeOfValue.Name == "String")
            {
                if (property.IsType(PropertyType.PR_DEFINED_NETWORK_ADDRESS) ||
                    property.IsType(PropertyType.PR_DEFINED_MASK_OF_GENERAL_PURPOSE) ||
                    property.IsType(PropertyType.PR_MASK_MONITORING_CENTER_1) ||
                    property.IsType(PropertyType.PR_MASK_MONITORING_CENTER_2) ||
                    property.IsType(PropertyType.PR_SUBNET_MASK))
                {
                    // Text that is not a valid IP stays a string and then meets the numeric
                    // conversion below as it is.
                    if (valueObj.ToString().IsValidIP())
                        valueObj = valueObj.ToString().GetIPData(false);
                }
            }

            switch (type)
            {
                case 30:
                    bool b30 = Convert.ToBoolean(valueObj);
                    result.SetValue(b30);
                    break;
                case 33:
                    uint u33 = Convert.ToUInt32(valueObj);
                    result.SetValue(u33);
                    break;
                case 35:
                    short s35 = Convert.ToInt16(valueObj);
                    result.SetValue(s35);
                    break;
                case 36:
                    float f36 = Convert.ToSingle(valueObj);
                    result.SetValue(f36);
                    break;
                case 37:
                    int i37 = Convert.ToInt32(valueObj);
                    result.SetValue(i37);
                    break;
            }
            return result;
        }

        #region OnRead

        /// <summary>
        /// Получить словарь ключ - адрес, значение - типы для записи на устройство для определённых тегов в соответствии с салвар-файлом по умолчанию 
        /// </summary>
        /// <returns>Возвращает словарь ключ - адрес, значение - типы для записи на устройство</returns>
        public static IDictionary<int, TypeSurvey> GetDefaultAddrAndTypeSurveyForUSPD(bool onWrite = false)
        {
            // Eight fixed measurement configuration addresses share one survey type:
            // MINPairAnalogMeteringValueTI20 when onWrite is true, ChangeAnalogMeasurement5
            // otherwise.
            var addrAndType = new Dictionary<int, TypeSurvey>();
            TypeSurvey typeSurvey = onWrite ? TypeSurvey.MINPairAnalogMeteringValueTI20 : TypeSurvey.ChangeAnalogMeasurement5;
            addrAndType.Add((int)IoaKpr.MeasurementUA_Cfg, typeSurvey);
            addrAndType.Add((int)IoaKpr.MeasurementUB_Cfg, typeSurvey);
            addrAndType.Add((int)IoaKpr.MeasurementUC_Cfg, typeSurvey);
            addrAndType.Add((int)IoaKpr.MeasurementIA_Cfg, typeSurvey);
            addrAndType.Add((int)IoaKpr.MeasurementIB_Cfg, typeSurvey);
            addrAndType.Add((int)IoaKpr.MeasurementIC_Cfg, typeSurvey);
            addrAndType.Add((int)IoaKpr.MeasurementUAB_Cfg, typeSurvey);
            addrAndType.Add((int)IoaKpr.MeasurementUBC_Cfg, typeSurvey);
            return addrAndType;
        }

        public static IDictionary<int, TypeSurvey> GetDefaultAddrAndTypeSurvey(AgentController agent, bool onWrite = false)
        {
            Controller controller = agent.Physical;
            // Defaults exist only for MP04 and USPD controllers. Other controllers, and agents
            // without a physical controller, get an empty map.
            if (controller is ControllerMP04 || controller is ControllerUSPD)
                return GetDefaultAddrAndTypeSurveyForUSPD(onWrite);

            return new Dictionary<int,TypeSurvey>();
        }

        /// <summary>
        /// Получить словарь ключ - адрес, значение - типы для записи, считывания на устройство (файл salvar) по свойствам агента
        /// </summary>
        /// <param name="agent">Агент устройства</param>
        /// <param name="properties">Список свойств</param>
        /// <param name="tags">Список тегов</param>
        /// <returns>Возвращает словарь ключ - адрес, значение - тип</returns>
        public static IDictionary<int, TypeSurvey> GetAllAddrAndTypeSurveyByProtocolAndTags(this AgentController agent, IEnumerable<IPropertyBase> properties, IEnumerable<string> usedSpecifications, IEnumerable<TagID> tags, bool useDefAddr = false,
            FilterConfigurationAddresses filterAddresses = FilterConfigurationAddresses.All)
        {
            // Each specification name fills the map in turn, and a later name never overwrites an
            // address already present.
            Dictionary<int, TypeSurvey> addresses = new Dictionary<int, TypeSurvey>();

            foreach (string specificationName in usedSpecifications)
            {
                switch (specificationName)
                {
                    case "МЭК_В":
                        // Computed specifications need the agent to resolve owner-dependent
                        // addresses; the other loaders work from the specification text alone.
                        LoadComputedAddrAndTypeSurvey(agent, properties, tags, ref addresses);
                        break;
                    case "МЭК":
                    case "МЭК_З":
                        // Plain and bit-field specifications share one loader, which tells them
                        // apart by the protocol name it matches.
                        LoadAddrAndTypeSurvey(specificationName, properties, tags, ref addresses);
                        break; 
                    default:
                        break; 
                }
            }

            // Range filtering runs before defaults are added, so default addresses are never
            // removed by the filter.
            UpdateUsedAddressTypeSurveyPairsBy(agent, filterAddresses, ref addresses);

            if (!useDefAddr)
                return addresses;

            // Defaults only fill addresses that properties did not produce.
            LoadDefaultAddrAndTypeSurvey(agent, tags, ref addresses);

            return addresses;
        }

        public static void LoadDefaultAddrAndTypeSurvey(AgentController agent, IEnumerable<TagID> tags, ref Dictionary<int, TypeSurvey> addresses)
        {
            if (addresses == null)
                addresses = new Dictionary<int, TypeSurvey>();
            // APPLY_SETTINGS in tags makes onWrite false for GetDefaultAddrAndTypeSurvey, which
            // gives ChangeAnalogMeasurement5. Without that tag the defaults use
            // MINPairAnalogMeteringValueTI20.
            bool isOnWrite = tags.Any(t => t == TagID.APPLY_SETTINGS);
            foreach (var item in GetDefaultAddrAndTypeSurvey(agent, !isOnWrite))
            {
                TypeSurvey value;
                if (!addresses.TryGetValue(item.Key, out value))
                {
                    addresses.Add(item.Key, item.Value);
                }
            }
        }

        /// <summary>
        /// Survey-type counterpart of GetComputedAddrAndValues: each computed address gets the
        /// TypeSurvey of the property's poll tag.
        /// </summary>
        public static void LoadComputedAddrAndTypeSurvey(AgentController agent, IEnumerable<IPropertyBase> properties, IEnumerable<TagID> tags, ref Dictionary<int, TypeSurvey> addresses)
        {
            if (addresses == null)
                addresses = new Dictionary<int, TypeSurvey>();
            foreach (IPropertyBase property in properties.Where(p => FnProperty.IsComputedProtocolSpecification(p.Definition)))
            {
                IEnumerable<TagID> elligibleTags = property.Definition.Tags.Where(t => tags.Any(l => l == t.ID)).Select(t => t.ID);
                if (elligibleTags.Any())
                {
                    // First needs a poll tag in the POLL_IND to POLL_TI range among the matched
                    // tags, so a property matched only by other tags makes this throw
                    // InvalidOperationException. The range test relies on the declaration order of
                    // TagID.
                    TagID pollTag = elligibleTags.Where(t => t >= TagID.POLL_IND && t <= TagID.POLL_TI).First();
                    foreach (IProtocolSpecification spType in property.Definition.ProtocolSpecifications)
                    {
                        if (spType.Protocol == "МЭК_В")
                        {
                            IList<int> values = GetComputedSpecificationAddresses(agent, property, spType.Specification);
                            foreach (int value in values)
                            {
                                TypeSurvey type;
                                // The first property to produce an address decides its survey
                                // type.
                                if (!addresses.TryGetValue(value, out type))
                                {
                                    addresses.Add(value, GetTypeSurveyByTag(pollTag));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads survey types for specifications whose protocol equals specificationName. The
        /// filter admits both plain and computed-value definitions, so one loader serves МЭК and
        /// МЭК_З.
        /// </summary>
        public static void LoadAddrAndTypeSurvey(string specificationName, IEnumerable<IPropertyBase> properties, IEnumerable<TagID> tags, ref Dictionary<int, TypeSurvey> addresses)
        {
            if (addresses == null)
                addresses = new Dictionary<int, TypeSurvey>();
            foreach (IPropertyBase property in properties.Where(p => !FnProperty.IsComputedProtocolSpecification(p.Definition) || FnProperty.IsComputedValueProtocolSpecification(p.Definition)))
            {
                IEnumerable<TagID> elligibleTags = property.Definition.Tags.Where(t => tags.Any(l => l == t.ID)).Select(t => t.ID);
                if (elligibleTags.Any())
                {
                    // Same First requirement as the computed loader: a matched property must carry
                    // a poll tag.
                    TagID pollTag = elligibleTags.Where(t => t >= TagID.POLL_IND && t <= TagID.POLL_TI).First();
                    foreach (IProtocolSpecification spType in property.Definition.ProtocolSpecifications)
                    {
                        if (spType.Protocol == specificationName)
                        {
                            // For a bit-field specification only the leading address is returned,
                            // so several bit fields of one address produce a single entry.
                            IList<int> values = GetSpecificationAddresses(spType.Specification);
                            foreach (int value in values)
                            {
                                TypeSurvey type;
                                if (!addresses.TryGetValue(value, out type))
                                {
                                    addresses.Add(value, GetTypeSurveyByTag(pollTag));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a poll tag to the survey type requested for its addresses. POLL_T and POLL_TF1
        /// share TI24, and any tag not listed, POLL_TI included, gives DefaultSVRequest0.
        /// </summary>
        public static TypeSurvey GetTypeSurveyByTag(TagID tag)
        {
            TypeSurvey result = TypeSurvey.DefaultSVRequest0;
            
            switch(tag)
            {
                case TagID.POLL_IND:
                    return TypeSurvey.ChangeAnalogMeasurement5;
                case TagID.POLL_RANGE:
                    return TypeSurvey.MINPairAnalogMeteringValueTI20;
                case TagID.POLL_TIT:
                    return TypeSurvey.MINPairAnalogMeteringValueWith8BitCounterTI21;
                case TagID.POLL_TIM:
                    return TypeSurvey.MINPairAnalogMeteringValueTI22;
                case TagID.POLL_T:
                    return TypeSurvey.MeteringThreePhaseSystemSingleRegisterTI24;
                case TagID.POLL_TF1:
                    return TypeSurvey.MeteringThreePhaseSystemSingleRegisterTI24;
                case TagID.POLL_TF2:
                    return TypeSurvey.MeteringThreePhaseSystemDoubleRegisterTI25;
                case TagID.POLL_TF3:
                    return TypeSurvey.MeteringThreePhaseSystemTripleRegisterTI26;
                case TagID.POLL_COMPAT:
                    return TypeSurvey.ThreePhaseSignalValueVibrationAmplitudeRectifierTI27;
                case TagID.POLL_SIGTYPE:
                    return TypeSurvey.ThreePhaseSignalValueVibrationAmplitudeFourPhaseHallRectifierTI28;
                case TagID.POLL_FFORM:
                    return TypeSurvey.ThreePhaseSignalValueFormFactorTI29;
                case TagID.POLL_ANALYS:
                    return TypeSurvey.ThreePhaseSignalValueImpulseShapeFactorTI30;
                case TagID.POLL_IFACTOR:
                    return TypeSurvey.ThreePhaseSignalValueDeviationRMSImpulseTI31;
                case TagID.POLL_FGISTID:
                    return TypeSurvey.PairExtremumIntegralValueTI32;
                case TagID.POLL_FGISTI:
                    return TypeSurvey.PairExtremumIntegralValueTI33;
                case TagID.POLL_FGISTIF3:
                    return TypeSurvey.PairExtremumIntegralValueWith8BitCounterTI34;
                case TagID.POLL_FGISTIM:
                    return TypeSurvey.PairExtremumIntegralValueWith8BitCounterTI35;
                case TagID.POLL_FGISTB:
                    return TypeSurvey.PairExtremumIntegralValueWith8BitCounterTI36;
                default:
                    return result;
            }
        }

        #endregion

        /// <summary>
        /// Получить номер группы рассматриваемого параметра
        /// </summary>
        /// <param name="baseAddr">Базовый адрес</param>
        /// <param name="num">Дополнительный счётчик в комбинации с базовым адресом</param>
        /// <returns></returns>
        public static int GetComputedGroupByNum(int baseAddr, int num)
        {
            // Translates a base address and an instance index into the address of that instance.
            // An unknown base address, or an index outside its cases, returns baseAddr. Example:
            // TS_Cfg with num 2 gives TS2_Cfg and with num 9 gives TS_Cfg. In the US, TS and
            // counter tables, odd indices return GroupNum addresses and even ones return _Cfg
            // addresses.
            switch ((IoaKpr)baseAddr)
            {
                //Измерительные датчики
                case IoaKpr.AB_Cfg:
                    switch (num)
                    {
                        case 0:
                            return (int)IoaKpr.AB_Cfg;
                        case 1:
                            return (int)IoaKpr.GroupNum_AB; //Измерительные датчики группа 1
                        default:
                            break;
                    }
                    break;
                case IoaKpr.Measurement_Cfg:
                    // For measurement inputs, num is itself an IoaKpr number address. An unmapped
                    // number comes back unchanged, and the base address is returned instead.
                    IoaKpr result = CalculatedMeasurementCfgAddress((IoaKpr)num);
                    if ((int)result != num)
                        return (int)result;
                    break;
                case IoaKpr.US_Cfg:
                    switch (num)
                    {
                        case 0:
                            return (int)IoaKpr.US_Cfg;
                        case 1:
                            return (int)IoaKpr.GroupNum_US;
                        case 2:
                            return (int)IoaKpr.US2_Cfg;
                        case 3:
                            return (int)IoaKpr.GroupNum_US2;
                        default:
                            break;
                    }
                    break;
                case IoaKpr.TS_Cfg:
                    switch (num)
                    {
                        case 0:
                            return (int)IoaKpr.TS_Cfg;
                        case 1:
                            return (int)IoaKpr.GroupNum_TS;
                        case 2:
                            return (int)IoaKpr.TS2_Cfg;
                        case 3:
                            return (int)IoaKpr.GroupNum_TS2;
                        case 4:
                            return (int)IoaKpr.TS3_Cfg;
                        case 5:
                            return (int)IoaKpr.GroupNum_TS3;
                        case 6:
                            return (int)IoaKpr.TS4_Cfg;
                        case 7:
                            return (int)IoaKpr.GroupNum_TS8;
                        default:
                            break;
                    }
                    break;
                //Счётчики импульсов
                case IoaKpr.CounterN_Cfg:
                    switch (num)
                    {
                        case 0:
                            return (int)IoaKpr.CounterN_Cfg;
                        case 1:
                            return (int)IoaKpr.GroupNum_CounterN;
                        case 2:
                            return (int)IoaKpr.Counter2_Cfg;
                        case 3:
                            return (int)IoaKpr.GroupNum_Counter2;
                        case 4:
                            return (int)IoaKpr.Counter3_Cfg;
                        case 5:
                            return (int)IoaKpr.GroupNum_Counter3;
                        case 6:
                            return (int)IoaKpr.Counter4_Cfg;
                        case 7:
                            return (int)IoaKpr.GroupNum_Counter4;
                        default:
                            break;
                    }
                    break;
                //Измерительные каналы
                case IoaKpr.LK1_Cfg:
                    switch (num)
                    {
                        case 0:
                            return (int)IoaKpr.LK1_Cfg;
                        case 1:
                            return (int)IoaKpr.GroupNum_Child_LK1;
                        default:
                            break;
                    }
                    break;
                //Измерительные параметры
                case IoaKpr.IzmParam_Cfg:
                    switch (num)
                    {
                        case 0:
                            return (int)IoaKpr.IzmParam_Cfg;
                        case 1:
                            return (int)IoaKpr.IzmParam1_Cfg;
                        case 2:
                            return (int)IoaKpr.IzmParam2_Cfg;
                        case 3:
                            return (int)IoaKpr.IzmParam3_Cfg;
                        case 4:
                            return (int)IoaKpr.IzmParam4_Cfg;
                        case 5:
                            return (int)IoaKpr.IzmParam5_Cfg;
                        case 6:
                            return (int)IoaKpr.IzmParam6_Cfg;
                        case 7:
                            return (int)IoaKpr.IzmParam7_Cfg;
                        default:
                            break;
                    }
                    break;
                //Цифровой измеритель
                case IoaKpr.DigitMeasurer:
                    switch (num)
                    {
                        case 0:
                            return (int)IoaKpr.DigitMeasurer;
                        case 1:
                            return (int)IoaKpr.DigitMeasurer1;
                        case 2:
                            return (int)IoaKpr.DigitMeasurer2;
                        case 3:
                            return (int)IoaKpr.DigitMeasurer3;
                        case 4:
                            return (int)IoaKpr.DigitMeasurer4;
                        case 5:
                            return (int)IoaKpr.DigitMeasurer5;
                        case 6:
                            return (int)IoaKpr.DigitMeasurer6;
                        case 7:
                            return (int)IoaKpr.DigitMeasurer7;
                        default:
                            break;
                    }
                    break;
                //логические групповые устройства
                case IoaKpr.DKN2_Cfg:
                    switch (num)
                    {
                        case 0:
                            return (int)IoaKpr.DKN2_Cfg;
                        case 1:
                            return (int)IoaKpr.DKN3_Cfg;
                        case 2:
                            return (int)IoaKpr.DKN4_Cfg;
                        case 3:
                            return (int)IoaKpr.DKN5_Cfg;
                        case 4:
                            return (int)IoaKpr.DKN6_Cfg;
                        case 5:
                            return (int)IoaKpr.DKN7_Cfg;
                        case 6:
                            return (int)IoaKpr.DKN8_Cfg;
                        case 7:
                            return (int)IoaKpr.DKN9_Cfg;
                        default:
                            break;
                    }
                    break;
                /// Начало устройства КРМ (9986)
                case IoaKpr.KrmStart:
                    // Indices 0 to 7 give consecutive addresses, 9986 plus the index.
                    switch (num)
                    {
                        case 0:
                            return 9986;
                        case 1:
                            return 9987;
                        case 2:
                            return 9988;
                        case 3:
                            return 9989;
                        case 4:
                            return 9990;
                        case 5:
                            return 9991;
                        case 6:
                            return 9992;
                        case 7:
                            return 9993;
                        default:
                            break;
                    }
                    break;
                //Каналы РЗА
                case IoaKpr.ChRZA_Start:
                    switch (num)
                    {
                        case 0:
                            return (int)IoaKpr.ChRZA_Start;
                        case 1:
                            return (int)IoaKpr.ChRZA2_Start;
                        case 2:
                            return (int)IoaKpr.ChRZA3_Start;
                        case 3:
                            return (int)IoaKpr.ChRZA4_Start;
                        case 4:
                            return (int)IoaKpr.ChRZA5_Start;
                        default:
                            break;
                    }
                    break;
                //Функции РЗА
                case IoaKpr.FRZA_Start:
                    // Only indices 5 to 9 are listed; 0 to 4 fall through to baseAddr, which here
                    // is FRZA_Start itself.
                    switch (num)
                    {
                        case 5:
                            return (int)IoaKpr.FRZA_Start;
                        case 6:
                            return (int)IoaKpr.FRZA2_Start;
                        case 7:
                            return (int)IoaKpr.FRZA3_Start;
                        case 8:
                            return (int)IoaKpr.FRZA4_Start;
                        case 9:
                            return (int)IoaKpr.FRZA5_Start;
                        default:
                            break;
                    }
                    break;
                case IoaKpr.MEAS_W_Start:
                    switch (num)
                    {
                        case 0:
                            return (int)IoaKpr.MEAS_W_Start;
                        case 1:
                            return (int)IoaKpr.MEAS_W2_Start;
                        default:
                            break;
                    }
                    break;
                case IoaKpr.ChannelN_Cfg:
                    // Steps of 20 from 4600 for indices 0 to 4, then 4720, 4740 and 4760 for 5 to
                    // 7. UpdatePropertyByProtocolSpecification adds 2 to these for the channel
                    // permissions word.
                    switch (num)
                    {
                        case 0:
                            return 4600;
                        case 1:
                            return 4620;
                        case 2:
                            return 4640;
                        case 3:
                            return 4660;
                        case 4:
                            return 4680;
                        case 5:
                            return 4720;
                        case 6:
                            return 4740;
                        case 7:
                            return 4760;
                        default:
                            break;
                    }
                    break;
                case IoaKpr.PARAM_SUM_Start:
                    // Consecutive addresses, 4710 plus the index, for indices 0 to 7.
                    switch (num)
                    {
                        case 0:
                            return 4710;
                        case 1:
                            return 4711;
                        case 2:
                            return 4712;
                        case 3:
                            return 4713;
                        case 4:
                            return 4714;
                        case 5:
                            return 4715;
                        case 6:
                            return 4716;
                        case 7:
                            return 4717;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
            // Falls back to the base address, to which callers add their offset as if it were the
            // first instance.
            return baseAddr;
        }

        /// <summary>
        /// Возвращает рассчитанный адрес измерительного входа для параметта с группой и определенным номером
        /// </summary>
        /// <param name="number">Номер группы</param>
        /// <returns></returns>
        private static IoaKpr CalculatedMeasurementCfgAddress(IoaKpr number)
        {
            // Maps each measurement input number address of groups 1 to 7 to its configuration
            // address; group 7 has no W entry. Any other value is returned unchanged, which
            // GetComputedGroupByNum reads as no mapping.
            switch (number)
            {
                //Измерительные входы группа 1
                case IoaKpr.IN1V_Number:
                    return IoaKpr.IN1V_Cfg;
                case IoaKpr.IN1A_Number:
                    return IoaKpr.IN1A_Cfg;
                case IoaKpr.IN1C_Number:
                    return IoaKpr.IN1C_Cfg;
                case IoaKpr.IN1Var_Number:
                    return IoaKpr.IN1Var_Cfg;
                case IoaKpr.IN1W_Number:
                    return IoaKpr.IN1W_Cfg;
                //Измерительные входы группа 2
                case IoaKpr.IN2V_Number:
                    return IoaKpr.IN2V_Cfg;
                case IoaKpr.IN2A_Number:
                    return IoaKpr.IN2A_Cfg;
                case IoaKpr.IN2C_Number:
                    return IoaKpr.IN2C_Cfg;
                case IoaKpr.IN2Var_Number:
                    return IoaKpr.IN2Var_Cfg;
                case IoaKpr.IN2W_Number:
                    return IoaKpr.IN2W_Cfg;
                //Измерительные входы группа 3
                case IoaKpr.IN3V_Number:
                    return IoaKpr.IN3V_Cfg;
                case IoaKpr.IN3A_Number:
                    return IoaKpr.IN3A_Cfg;
                case IoaKpr.IN3C_Number:
                    return IoaKpr.IN3C_Cfg;
                case IoaKpr.IN3Var_Number:
                    return IoaKpr.IN3Var_Cfg;
                case IoaKpr.IN3W_Number:
                    return IoaKpr.IN3W_Cfg;
                //Измерительные входы группа 4
                case IoaKpr.IN4V_Number:
                    return IoaKpr.IN4V_Cfg;
                case IoaKpr.IN4A_Number:
                    return IoaKpr.IN4A_Cfg;
                case IoaKpr.IN4C_Number:
                    return IoaKpr.IN4C_Cfg;
                case IoaKpr.IN4Var_Number:
                    return IoaKpr.IN4Var_Cfg;
                case IoaKpr.IN4W_Number:
                    return IoaKpr.IN4W_Cfg;
                //Измерительные входы группа 5
                case IoaKpr.IN5V_Number:
                    return IoaKpr.IN5V_Cfg;
                case IoaKpr.IN5A_Number:
                    return IoaKpr.IN5A_Cfg;
                case IoaKpr.IN5C_Number:
                    return IoaKpr.IN5C_Cfg;
                case IoaKpr.IN5Var_Number:
                    return IoaKpr.IN5Var_Cfg;
                case IoaKpr.IN5W_Number:
                    return IoaKpr.IN5W_Cfg;
                //Измерительные входы группа 6
                case IoaKpr.IN6V_Number:
                    return IoaKpr.IN6V_Cfg;
                case IoaKpr.IN6A_Number:
                    return IoaKpr.IN6A_Cfg;
                case IoaKpr.IN6C_Number:
                    return IoaKpr.IN6C_Cfg;
                case IoaKpr.IN6Var_Number:
                    return IoaKpr.IN6Var_Cfg;
                case IoaKpr.IN6W_Number:
                    return IoaKpr.IN6W_Cfg;
                //Измерительные входы группа 7
                case IoaKpr.IN7V_Number:
                    return IoaKpr.IN7V_Cfg;
                case IoaKpr.IN7A_Number:
                    return IoaKpr.IN7A_Cfg;
                case IoaKpr.IN7C_Number:
                    return IoaKpr.IN7C_Cfg;
                case IoaKpr.IN7Var_Number:
                    return IoaKpr.IN7Var_Cfg;
                default:
                    return number;
            }
        }

        /// <summary>
        /// Получить массив с рассчитанными адресами, созданными по свойству имеющему спецификацию МЭК_В
        /// </summary>
        /// <param name="agent">Агент устройства</param>
        /// <param name="property">Свойство</param>
        /// <param name="specification">Спецификация свойства</param>
        /// <returns>Возвращает массив с рассчитанными адресами, созданными по свойству имеющему спецификацию МЭК_В</returns>
        public static IList<int> GetComputedSpecificationAddresses(AgentController agent, IPropertyBase property, string specification)
        {
            List<int> addressesRes = new List<int>();
            // Expected form: base address, then an offset or a min..max offset range, then at
            // least one more item such as the type. Fewer than three items give an empty list.
            string[] parameters = specification.Split(_specificationDelimiter);
            if (parameters.Length < 3)

                return addressesRes;
            string parAddrStr = parameters[0];
            string numStr = parameters[1];

            int parAddr;
            if (!int.TryParse(parAddrStr, out parAddr)) //адреса несовместимые с МЭК_В
                return addressesRes;

            int min = -1;
            int max = -1;
            int numParam;

            // When the offset is not an integer it must be a min..max range with min below max,
            // and numParam is then 0 from the failed parse. Example: 0..2 gives min 0 and max 2,
            // an unparsable bound counts as 0, and 3..3 gives nothing.
            if (!int.TryParse(numStr, out numParam))
            {
                string[] numberRange = numStr.Split(new string[] { _rangeIdentifier }, StringSplitOptions.RemoveEmptyEntries);
                if (numberRange.Length < 2)
                    return addressesRes;
                string minStr = numberRange[0];
                string maxStr = numberRange[1];
                int minVal;
                int maxVal;
                int.TryParse(minStr, out minVal);
                int.TryParse(maxStr, out maxVal);
                max = maxVal;
                min = minVal;
                if (min >= max)
                    return addressesRes;
            }

            IObjectBase ob = property.Owner;
            // The base address decides which owner setting supplies the instance index: group
            // number, function type, group-number property or sensor port. If the owner lacks it,
            // or its value is out of range, the list stays empty.
            switch ((IoaKpr)parAddr)
            {
                case IoaKpr.Measurement_Cfg:
                    // -1 is the default when the owner has no PR_GROUP_NUM, and it skips the
                    // property.
                    int groupNum = FnProperty.GetPropStatic<int>(ob, PropertyType.PR_GROUP_NUM, -1);
                    //Номер группы параметра = данное свойство. Необходимо для адреса.
                    if (groupNum >= 0)
                    {
                        int addr = GetComputedGroupByNum(parAddr, groupNum);
                        //>= min(max)<=
                        if (max > min)
                        {
                            for (int i = min; i <= max; i++)
                            {
                                addressesRes.Add(addr + i);
                            }
                        }
                        else
                            addressesRes.Add(addr + numParam);
                    }
                    break;
                case IoaKpr.CounterN_Cfg:
                case IoaKpr.LK1_Cfg:
                case IoaKpr.TS_Cfg:
                case IoaKpr.US_Cfg:
                    // Objects of subtype FRZA, ASF or MEAS_W carry a 1-based PR_FUNC_TYPE number,
                    // which is turned into a 0-based index. Values of 0 or less give no address.
                    if (ob.Definition.SubType.ID == ObjectSubtype.FRZA || ob.Definition.SubType.ID == ObjectSubtype.ASF || ob.Definition.SubType.ID == ObjectSubtype.MEAS_W)
                    {
                        var props = ob.Properties.Where(p => p.IsType(PropertyType.PR_FUNC_TYPE));
                        if (props != null && props.Count() != 0)
                        {
                            int functionTypeNum = props.First().Get<int>(-1);
                            if (functionTypeNum > 0)
                            {
                                int addr = GetComputedGroupByNum(parAddr, functionTypeNum - 1);
                                if (max > min)
                                {
                                    for (int i = min; i <= max; i++)
                                    {
                                        addressesRes.Add(addr + i);
                                    }
                                }
                                else
                                    addressesRes.Add(addr + numParam);
                            }
                        }
                    }
                    break;
                case IoaKpr.ChannelN_Cfg:
                case IoaKpr.PARAM_SUM_Start:
                case IoaKpr.IzmParam_Cfg:
                case IoaKpr.DigitMeasurer:
                case IoaKpr.DKN2_Cfg:
                case IoaKpr.KrmStart:
                    // UGO objects supply their index from PR_NUM_GROUP; a negative value gives no
                    // address.
                    if (ob.Definition.Type == ObjectType.UGO)
                    {
                        var props = ob.Properties.Where(p => p.IsType(PropertyType.PR_NUM_GROUP));
                        if (props != null && props.Count() != 0)
                        {
                            int numGroup = props.First().Get<int>(-1);
                            if (numGroup >= 0)
                            {
                                int addr = GetComputedGroupByNum(parAddr, numGroup);
                                if (max > min)
                                {
                                    for (int i = min; i <= max; i++)
                                    {
                                        addressesRes.Add(addr + i);
                                    }
                                }
                                else
                                    addressesRes.Add(addr + numParam);
                            }
                        }
                    }
                    break;
                case IoaKpr.AB_Cfg:
                    // For settings objects the port comes from the property definition's default
                    // value, not from a current value. Ports 101 and 102 select indices 0 and 1.
                    if (ob.Definition.Type == ObjectType.SETTING)
                    {
                        var propDefinitions = ob.Definition.PropertiesStatic.Where(p => p.IsType(PropertyType.PR_SENSORS_PORT));
                        if (propDefinitions != null && propDefinitions.Count() != 0)
                        {
                            KP_Interface sensorsPort = (KP_Interface)propDefinitions.First().DefaultValue;
                            if ((int)sensorsPort >= 101 && (int)sensorsPort <= 102)
                            {
                                int addr = GetComputedGroupByNum(parAddr, (int)sensorsPort - 101);
                                // Only the single offset is used here, so a range offset
                                // contributes the address plus 0.
                                addressesRes.Add(addr + numParam);
                            }
                        }
                    }
                    break;
                case IoaKpr.ChRZA_Start:
                    if (ob.Definition.Type == ObjectType.UGO)
                    {
                        var props = ob.Properties.Where(p => p.IsType(PropertyType.PR_SENSORS_PORT));
                        if (props != null && props.Count() != 0)
                        {
                            KP_Interface sensorsPort = props.First().Get<KP_Interface>(default(KP_Interface));
                            // Ports 401 to 410 map to indices 0 to 9. GetComputedGroupByNum lists
                            // ChRZA instances only for 0 to 4, so higher indices resolve to the
                            // base address.
                            if ((int)sensorsPort >= 401 && (int)sensorsPort <= 410)
                            {
                                int addr = GetComputedGroupByNum(parAddr, (int)sensorsPort - 401);
                                addressesRes.Add(addr + numParam);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            return addressesRes;
        }

        /// <summary>
        /// Специальный тип, который определяет тип правила (адреса) из спецификации. Используеться при создании типизированных данных из свойства
        /// </summary>
        public enum DataType
        {
            /// <summary>
            /// Result when no recognised DT, IDT or DTS item is found; GetTypedValues then produces
            /// no values.
            /// </summary>
            Undefined = 0,
            /// <summary>
            /// Numeric members equal the number in the DT or IDT item, e.g. DT35 is 35.
            /// </summary>
            DT30_bool = 30,
            DT33_uint = 33,
            DT35_short = 35,
            DT36_float = 36,
            DT37_int = 37,
            DTS_string = 40,
        }

        /// <summary>
        /// Needs an exact item: DT33 and IDT33 both give DT33_uint, while DT33R or lowercase dt33
        /// give Undefined. DTS has no IDT form.
        /// </summary>
        public static DataType GetSpecificationItemDestinationDataType(string spItem)
        {
            switch (spItem)
            {
                case "DT30":
                case "IDT30":
                    return DataType.DT30_bool;
                case "DT33":
                case "IDT33":
                    return DataType.DT33_uint;
                case "DT35":
                case "IDT35":
                    return DataType.DT35_short;
                case "DT36":
                case "IDT36":
                    return DataType.DT36_float;
                case "DT37":
                case "IDT37":
                    return DataType.DT37_int;
                case "DTS":
                    return DataType.DTS_string;
                default:
                    break;
            }
            return DataType.Undefined;
        }

        /// <summary>
        /// Получить тип правила (адреса) из спецификации свойства
        /// </summary>
        /// <param name="specification">Спецификация свойства</param>
        /// <param name="onlyPropertyIdentifier">Заданный тип имеет приоритет</param>
        /// <returns></returns>
        public static DataType GetSpecificationDestinationDataType(string specification, bool onlyPropertyIdentifier = false)
        {
            // With onlyPropertyIdentifier only IDT items count; otherwise DT and DTS items count
            // too.
            DataType destDataType = DataType.Undefined;
            string[] split = specification.Split(_specificationDelimiter);
            foreach (string spItem in split) //В итоге возьмётся последний элемента, который начинается с DT, IDT, DTS 
            {
                if (spItem.StartsWith(_propertyIdentifier) || (!onlyPropertyIdentifier && spItem.StartsWith(_propertyDestinationType)))
                {
                    // An unrecognised item still overwrites an earlier match, so IDT33,DTX ends as
                    // Undefined when DT items count.
                    destDataType = GetSpecificationItemDestinationDataType(spItem);
                }
            }
            return destDataType;
        }

        /// <summary>
        /// Builds the bit-field mask of a МЭК_З specification from its second item min:max, passing
        /// each position from min to max to BitOperations.UpdateMaskByValue. It returns 0 when
        /// there is no second item, the item does not split into exactly two parts on the colon, a
        /// bound is not an integer, or min exceeds max. Callers treat 0 as no mask.
        /// </summary>
        public static uint GetSpecificationValueMask(string specification)
        {
            uint mask = 0x00000000;
            string[] split = specification.Split(_specificationDelimiter);
            if (split.Length < 2)
                return mask;
            string[] maskParams = split[1].Split(_specificationMaskDelimiter);
            if (maskParams.Length != 2)
                return mask;
            int min = 0;
            int max = 0;
            if (!int.TryParse(maskParams[0], out min) || !int.TryParse(maskParams[1], out max) || min > max)
                return mask;
            for (int i = min; i <= max; i++)
            {
                BitOperations.UpdateMaskByValue(ref mask, i, true);
            }
            return mask;
        }

        /// <summary>
        /// Получить массив адресов из спецификации свойства
        /// </summary>
        /// <param name="specification">Спецификация свойства</param>
        /// <returns>Возвращает массив адресов, полученных из спецификации</returns>
        public static IList<int> GetSpecificationAddresses(string specification)
        {
            // Collects the leading integer items and stops at the first other item, e.g.
            // 100,101,DT33,200 gives only 100 and 101. An empty specification gives an empty list.
            List<int> result = new List<int>();
            string[] split = specification.Split(_specificationDelimiter);
            foreach (var spItem in split)
            {
                int value;
                if (!int.TryParse(spItem, out value))
                {
                    break;
                }
                result.Add(value);
            }

            return result;
        }

        /// <summary>
        /// Получить значение параметра типа из спецификации свойства
        /// </summary>
        /// <param name="specification">Спецификация свойства</param>
        /// <returns>Возвращает значение параметра типа</returns>
        public static int GetTypeValue(string specification)
        {
            // Returns the number after the first item containing IDT whose remainder parses, e.g.
            // 100,IDT35 gives 35; with no such item the result is 0.
            int result = 0;
            string[] split = specification.Split(_specificationDelimiter);
            foreach (string spItem in split)
            {
                if (spItem.Contains(_propertyIdentifier))
                {
                    if (int.TryParse(spItem.Replace(_propertyIdentifier, string.Empty), out result))
                        return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Обновить свойство объекта из значений словаря по спецификации или создать новое свойство и обновить его полем специфкации
        /// </summary>
        /// <param name="propertItem">Свойство для обновления</param>
        /// <param name="updateValues">Словарь ключ - адрес, значение - параметр типа</param>
        /// <param name="specificationAddresses">Обновление</param>
        /// <param name="specification">Спецификация свойства</param>
        public static void UpdatePropertyByProtocolSpecification(IPropertyBase propertItem, IEnumerable<int> specificationAddresses, string specification, IDictionary<int, ParamVariant> updateValues)
        {
            // Every specification address must be present in updateValues. A partial set, no
            // match, or a property that is not a MelnoroProperty leaves the property unchanged.
            var allParams = new List<ParamVariant>();
            foreach (int addr in specificationAddresses)
            {
                ParamVariant value;
                if (updateValues.TryGetValue(addr, out value))
                {
                    allParams.Add(value);
                }
            }

            if (allParams.Count == 0 || allParams.Count != specificationAddresses.Count() || !(propertItem is MelnoroProperty)) return;

            // The first address identifies special words such as host names, channel permissions
            // and interface codes.
            int firstAddr = specificationAddresses.First();
            DataType destinationValueType = GetSpecificationDestinationDataType(specification);
            // Runs before conversion and may blank the received string values in place.
            HandlerForApplySettings(firstAddr, destinationValueType, allParams);
            ParamVariant firstParam = allParams.First();
            MelnoroProperty property = propertItem as MelnoroProperty;

            // String targets are rebuilt from all collected values, while other types use only the
            // first value.
            if (destinationValueType == DataType.DTS_string)
            {
                string resultStr = string.Empty;
                // MAC and device id text is decoded only when exactly two words arrived; otherwise
                // the later branches handle the property.
                if (propertItem.IsType(PropertyType.PR_MAC_AND_DEVID) && allParams.Count == 2)
                {
                    CalculateMacAddrForKPR01M(allParams, ref resultStr);
                }
                else if (propertItem.IsType(PropertyType.PR_PO_FIRMVARE_REVESION))
                {
                    CalculateSystemSWVersion(allParams, ref resultStr);
                }
                else if (propertItem.IsType(PropertyType.PR_SOFTWARE_VERSION))
                {
                    CalculateCodeSWVersion(allParams, ref resultStr);
                }
                else if (propertItem.IsUINTDataIPInParam())
                {
                    CalculateHostName(allParams, ref resultStr);
                }
                else if (propertItem.IsType(PropertyType.PR_ASDU))
                {
                    CalculateDescriptionFromBytes(allParams, ref resultStr);
                }
                else if (propertItem.IsType(PropertyType.PR_PARITY))
                {
                    CalculateParityFromInt(firstParam, ref resultStr);
                }
                else
                {
                    CalculateString(allParams, ref resultStr);
                }
                // The string branch sets the value without touching Dirty.
                property.Set(resultStr);
            }
            else
            {
                if (allParams.Count != 0)
                {
                    // Bit-field properties extract their field from the shared word, and a null
                    // result from ByMask leaves the property unchanged.
                    if (FnProperty.IsComputedValueProtocolSpecification(propertItem.Definition))
                    {
                        uint bitMask = GetSpecificationValueMask(specification);
                        if (bitMask != 0)
                        {
                            firstParam = ParamVariant.ByMask(firstParam, bitMask);
                            if (firstParam == null)
                                return;
                        }
                    }
                    // For channel permissions, the word at the channel base address plus 2 is
                    // adjusted. Example: group 1 gives 4620 + 2 = 4622. Its ETHERNET entry is read
                    // and passed to GetUpdatedMasks with the ETHERNET, CSD_GPRS and GSM indices.
                    if (propertItem.IsType(PropertyType.PR_CO_DEV) && propertItem.Owner != null)
                    {
                        int groupNum = FnFinders.FindProperty(propertItem.Owner, PropertyType.PR_NUM_GROUP, 0).Get<int>(-1);
                        int byteAddr = GetComputedGroupByNum((int)IoaKpr.ChannelN_Cfg, groupNum) + 2;
                        if (firstAddr == byteAddr)
                        {
                            bool isEthIface = firstParam.Value.GetItemValueFromMasks(CH_PERMISSIONS_MASK_INDEX.ETHERNET);
                            var updatedMasks = firstParam.Value.GetUpdatedMasks(isEthIface, CH_PERMISSIONS_MASK_INDEX.ETHERNET, CH_PERMISSIONS_MASK_INDEX.CSD_GPRS, CH_PERMISSIONS_MASK_INDEX.GSM);
                            firstParam.SetValue(updatedMasks);
                        }
                    }
                    // A PR_MODIF_REG property is written only when CalculateModificationDevice
                    // recognises and maps the value; other property types skip this test.
                    if (!propertItem.IsType(PropertyType.PR_MODIF_REG) || CalculateModificationDevice(ref firstParam))
                    {
                        if (propertItem.IsType(PropertyType.PR_RESERVE_GATE))
                        {
                            // 0 on receive becomes -1 and any other value n becomes n minus 1,
                            // reversing the send mapping.
                            CalculateReserveChannel(ref firstParam);
                        }
                        // Values for owners that are not controllers are divided by 60 with
                        // integer division, e.g. 180 gives 3 and 90 gives 1.
                        if (propertItem.IsType(PropertyType.PR_STD_GMT) && !propertItem.Owner.IsController())
                        {
                            CalculateMinToH(ref firstParam);
                        }
                        if (propertItem.IsType(PropertyType.PR_CO_ACT) && specificationAddresses.Count() == 1)
                        {
                            // Reverses the send mapping: StateOfObject.On is stored as
                            // ExtensionsBool.ToInt of true, and anything else as ToInt of false.
                            if (specificationAddresses.Any(addr => addr == (int)IoaKpr.ModbusDP05Start))
                            {
                                StateOfObject currentValue = (StateOfObject)firstParam.ToInt();
                                firstParam.SetValue(Melnoro.IKPBasis.CommonExtensions.ExtensionsBool.ToInt(currentValue == StateOfObject.On));
                            }
                        }
                        // Sensor ports arrive as channel interface codes. The Ethernet or RS code
                        // at the first address is converted to KP_Interface, and an unknown code
                        // leaves the property unchanged.
                        if (propertItem.IsType(PropertyType.PR_SENSORS_PORT))
                        {
                            if (ExtensionsIoaKpr.IsEthInterfaceFromChannel(firstAddr))
                            {
                                Channel_Eth_Interface ethIface;
                                if (!firstParam.ToInt().TryGetChannelInterface(out ethIface))
                                {
                                    return;
                                }
                                firstParam.SetValue((int)ethIface.ToKPInterface());
                            }
                            else if (ExtensionsIoaKpr.IsRSInterfaceFromChannel(firstAddr))
                            {
                                Channel_RS_Interface rs_Inface;
                                if (!firstParam.ToInt().TryGetChannelInterface(out rs_Inface))
                                {
                                    return;
                                }
                                firstParam.SetValue((int)rs_Inface.ToKPInterface());
                            }
                        }

                        // Dirty is reset only here, after all the numeric conversions above have
                        // succeeded.
                        property.Set(firstParam.Value);
                        property.Dirty = false;
                    }
                }
            }
        }

        /// <summary>
        /// For string values at addresses 3973 to 3976, every received item is blanked when
        /// FunctionNetwork.IsSkipIp accepts the decoded host name. The items are changed in place,
        /// so the same ParamVariant objects held by the caller's value dictionary change as well.
        /// </summary>
        private static void HandlerForApplySettings(int address, DataType type, IEnumerable<ParamVariant> data)
        {
            string hostName = string.Empty;
            if (type == DataType.DTS_string)
            {
                if (address >= 3973 && address <= 3976)
                {
                    CalculateHostName(data, ref hostName);
                    if (FunctionNetwork.IsSkipIp(hostName) && !data.IsNullOrEmpty())
                    {
                        foreach (ParamVariant item in data)
                        {
                            item.SetValue(string.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes received values back into the properties, once per protocol specification, so a
        /// later specification of the same property can overwrite an earlier one. Cancellation is
        /// checked before each specification only when a real token is passed, and it stops with
        /// the properties updated so far.
        /// </summary>
        public static void UpdateAllProperties(this AgentController agent, IEnumerable<IPropertyBase> properties, IDictionary<int, ParamVariant> updateValues, CancellationToken cancellationToken)
        {
            foreach (var item in properties)
            {
                foreach (IProtocolSpecification specType in item.Definition.ProtocolSpecifications)
                {
                    if (cancellationToken != CancellationToken.None && cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    

                    // Whether addresses are computed is decided by the property definition, not by
                    // each specification's protocol name.
                    IList<int> specAddresses = FnProperty.IsComputedProtocolSpecification(item.Definition) ?
                        GetComputedSpecificationAddresses(agent, item, specType.Specification) : GetSpecificationAddresses(specType.Specification);
                    UpdatePropertyByProtocolSpecification(item, specAddresses, specType.Specification, updateValues);
                }
            }
        }

        #region Преобразования полученных настроек
        /// <summary>
        /// Получить типизированное значение из строкового параметра
        /// </summary>
        /// <param name="property">Класс <see cref="Grid.IPropertyBase"/>, у которого ищется строковый параметр для отправки или записи на устройства</param>
        /// <param name="parametersRes">Список параметров типа для отправки или записи</param>
        public static void GetStringParamFromValue(IPropertyBase property, ref List<ParamVariant> parametersRes)
        {
            // Sends the text as a single StringZ value.
            string value = property.Value.ToString();
            ParamVariant paramVariant = new ParamVariant();
            paramVariant.SetValue(new StringZ(value));
            parametersRes.Add(paramVariant);
        }

        /// <summary>
        /// Parity letters are case-sensitive: E gives Even, O gives Odd, and anything else, e
        /// included, gives 0.
        /// </summary>
        public static void CalculateParamFromParity(IPropertyBase property, ref List<ParamVariant> parametersRes)
        {
            string value = property.Value.ToString();
            int numValue = 0;
            switch (value)
            {
                case "E":
                    numValue = (int)RS_Parity.Even;
                    break;
                case "O":
                    numValue = (int)RS_Parity.Odd;
                    break;
                default:
                    break;
            }
            ParamVariant paramVariant = new ParamVariant();
            paramVariant.SetValue(numValue);
            parametersRes.Add(paramVariant);
        }

        /// <summary>
        /// Reverse of CalculateParamFromParity through RS_Parity.ToStringParity.
        /// </summary>
        public static void CalculateParityFromInt(ParamVariant param, ref string resultStr)
        {
            resultStr = ((RS_Parity)param.ToInt()).ToStringParity();
        }

        /// <summary>
        /// Packs text into size four-byte words. The text is padded with NUL characters to size
        /// times 4, encoded in code page 1251, and split into words with the first byte lowest.
        /// Example: AB with size 4 pads to 16 bytes and gives four words, the first 0x00004241 and
        /// the rest 0. Longer text is not cut: it gives more words, and a trailing part shorter
        /// than four bytes is dropped.
        /// </summary>
        public static void CalculateParamFromDescription(IPropertyBase property, uint size, ref List<ParamVariant> parametersRes)
        {
            int byteCount = (int)size * 4;

            List<ParamVariant> paramVariantsRes = new List<ParamVariant>();

            string value = property.Value.ToString();
            if (value.Length < byteCount)
            {
                StringBuilder newStr = new StringBuilder(value);
                for (int i = 0; i < byteCount - value.Length; i++)
                {
                    newStr.Append('\0');
                }
                value = newStr.ToString();
            }
            byte[] descriptionItems = DefaultStringEncoding.GetBytes(value);

            for (int i = 0; i < descriptionItems.Count() / 4; i++)
            {
                uint valueItem = 0;
                uint byte0Res = 0;
                uint byte1Res = 0;
                uint byte2Res = 0;
                uint byte3Res = 0;

                try
                {
                    byte0Res = Convert.ToUInt32(descriptionItems[i * 4]);
                }
                catch (OverflowException)
                {
                    byte0Res = 0;
                }

                try
                {
                    byte1Res = Convert.ToUInt32(descriptionItems[i * 4 + 1]);
                }
                catch (OverflowException)
                {
                    byte1Res = 0;
                }

                try
                {
                    byte2Res = Convert.ToUInt32(descriptionItems[i * 4 + 2]);
                }
                catch (OverflowException)
                {
                    byte2Res = 0;
                }

                try
                {
                    byte3Res = Convert.ToUInt32(descriptionItems[i * 4 + 3]);
                }
                catch (OverflowException)
                {
                    byte3Res = 0;
                }

                // Little-endian assembly: byte0 is the low byte and byte3 the high byte.
                valueItem |= byte0Res;
                valueItem |= ((byte1Res << 8) & 0xFF00);
                valueItem |= ((byte2Res << 16) & 0xFF0000);
                valueItem |= ((byte3Res << 24) & 0xFF000000);

                ParamVariant paramVariant = new ParamVariant();
                paramVariant.SetValue(valueItem);
                paramVariantsRes.Add(paramVariant);
            }

            parametersRes.AddRange(paramVariantsRes);
        }

        /// <summary>
        /// Inverse of CalculateParamFromDescription. Each word is split low byte first and decoded
        /// from code page 1251, then trailing NULs and trailing white space are removed. Example:
        /// 0x00004241 followed by zero words gives AB. No values leave resultStr as it was.
        /// </summary>
        public static void CalculateDescriptionFromBytes(IEnumerable<ParamVariant> paramVariants, ref string resultStr)
        {
            int count = paramVariants.Count();
            if (count <= 0)
                return;

            byte[] descriptionItems = new byte[count * 4];
            int itemCount = 0;
            foreach (var descriptionItem in paramVariants)
            {
                uint value = (uint)descriptionItem;
                descriptionItems[itemCount++] = (byte)(value & 0x000000FF);
                descriptionItems[itemCount++] = (byte)((value & 0x00FF00) >> 8);
                descriptionItems[itemCount++] = (byte)((value & 0xFF0000) >> 16);
                descriptionItems[itemCount++] = (byte)((value & 0xFF000000) >> 24);
            }
            resultStr = DefaultStringEncoding.GetString(descriptionItems);

            resultStr = resultStr.TrimEnd((Char)0);
            resultStr = resultStr.TrimEnd();
        }

        /// <summary>
        /// Properties whose text is an IP address or mask and travels as one uint. Both the send
        /// and receive paths use this to choose the IP conversion.
        /// </summary>
        public static bool IsUINTDataIPInParam(this IPropertyBase property)
        {
            return property.IsType(PropertyType.PR_DEFINED_NETWORK_ADDRESS) ||
                property.IsType(PropertyType.PR_DEFINED_MASK_OF_GENERAL_PURPOSE) ||
                property.IsType(PropertyType.PR_MASK_MONITORING_CENTER_1) ||
                property.IsType(PropertyType.PR_MASK_MONITORING_CENTER_2) ||
                property.IsType(PropertyType.PR_SUBNET_MASK) ||
                property.IsType(PropertyType.Pr_NetworkTimeServer) ||
                property.IsType(PropertyType.Pr_SNTP_Parameter);
        }

        public static void CalculateParamFromHostName(IPropertyBase property, ref List<ParamVariant> parametersRes)
        {
            // GetIPData(true) turns the text into a uint; GetTypedValue uses the false form.
            uint valueInt = property.Value.ToString().GetIPData(true);
            ParamVariant paramVariant = new ParamVariant();
            paramVariant.SetValue(valueInt);
            parametersRes.Add(paramVariant);
        }

        public static void CalculateHostName(IEnumerable<ParamVariant> paramVariants, ref string resultStr)
        {
            // Needs exactly one value, otherwise resultStr stays unchanged. A StringZ value is
            // taken as text; any other value is read as a uint and formatted as an IP.
            if (paramVariants.IsNullOrEmpty() || paramVariants.Count() != 1) return;

            ParamVariant paramVariant = paramVariants.First();
            resultStr = paramVariant.Type == PVType.StringZ ?
                paramVariant.ToString() :
                paramVariant.ToUInt().GetIPString(false);
        }

        /// <summary>
        /// Appends a dotted version to resultStr from at least three values. The first value gives
        /// its bits above the low nibble and its low nibble, the second value is added as text, and
        /// the third goes through FunctionTime.ConvertFromUnixTimestamp and is formatted as yyMMdd.
        /// Example: first 0x21 and second 5 give 2.1.5 followed by the date. Values after the third
        /// are ignored, and fewer than three add nothing.
        /// </summary>
        public static void CalculateCodeSWVersion(IEnumerable<ParamVariant> paramVariants, ref string resultStr)
        {
            if (paramVariants.Count() < 3) return;
            string separator = ".";
            int currentIndex = 0;
            foreach (ParamVariant paramVariant in paramVariants)
            {
                switch (currentIndex)
                {
                    case 0:
                        uint valueRes = (uint)paramVariant;
                        resultStr += (valueRes >> 4) + separator + (valueRes & 0x0F);
                        break;
                    case 1:
                        resultStr += separator + paramVariant;
                        break;
                    case 2:
                        DateTime dateTime = FunctionTime.ConvertFromUnixTimestamp((uint)paramVariant);

                        string dateTimeItem;
                        try
                        {
                            dateTimeItem = dateTime.ToString("yyMMdd");
                        }
                        catch (FormatException)
                        {
                            dateTimeItem = string.Empty;
                        }
                        resultStr += separator + dateTimeItem;
                        break;
                    default:
                        break;
                }

                ++currentIndex;
            }
        }

        /// <summary>
        /// Formats the first value, converted through FunctionTime.ConvertFromUnixTimestamp, as
        /// yyMMdd. No values leave resultStr unchanged.
        /// </summary>
        public static void CalculateSystemSWVersion(IEnumerable<ParamVariant> paramVariants, ref string resultStr)
        {
            if (paramVariants.IsNullOrEmpty()) return;
            DateTime dateTime = FunctionTime.ConvertFromUnixTimestamp((uint)paramVariants.First());

            try
            {
                resultStr = dateTime.ToString("yyMMdd");
            }
            catch (FormatException)
            {
                resultStr = string.Empty;
            }
        }

        /// <summary>
        /// Integer division by 60, e.g. 90 becomes 1.
        /// </summary>
        public static void CalculateMinToH(ref ParamVariant param)
        {
            param.SetValue(param.ToInt() / 60);
        }
        /// <summary>
        /// Multiplies by 60, e.g. 3 becomes 180.
        /// </summary>
        public static void CalculateMinToS(ref ParamVariant param)
        {
            param.SetValue(param.ToInt() * 60);
        }

        /// <summary>
        /// Integer division by 1000, e.g. 2500 becomes 2.
        /// </summary>
        public static void CalculateMCSToMS(ref ParamVariant param)
        {
            param.SetValue(param.ToInt() / 1000);
        }

        /// <summary>
        /// Multiplies the property value by 1000 and sends it as int, e.g. 2 becomes 2000.
        /// </summary>
        public static void CalculateParamFromMSToMCS(IPropertyBase property, ref List<ParamVariant> parametersRes)
        {
            int valueInt = Convert.ToInt32(property.Value);
            valueInt *= 1000;
            ParamVariant paramVariant = new ParamVariant();
            paramVariant.SetValue(valueInt);
            parametersRes.Add(paramVariant);
        }

        /// <summary>
        /// Multiplies by 60, e.g. 3 becomes 180, and sends an int. CalculateMinToH divides by 60 on
        /// receive for owners that are not controllers.
        /// </summary>
        public static void CalculateParamFromTimeZone(IPropertyBase property, ref List<ParamVariant> parametersRes)
        {
            int valueInt = Convert.ToInt32(property.Value);
            valueInt *= 60;
            ParamVariant paramVariant = new ParamVariant();
            paramVariant.SetValue(valueInt);
            parametersRes.Add(paramVariant);
        }

        /// <summary>
        /// Sends the numeric value of an enum or number property as int.
        /// </summary>
        public static void CalculateParamFromEnumValue(IPropertyBase property, ref List<ParamVariant> parametersRes)
        {
            int valueInt = Convert.ToInt32(property.Value);
            ParamVariant paramVariant = new ParamVariant();
            paramVariant.SetValue(valueInt);
            parametersRes.Add(paramVariant);
        }

        /// <summary>
        /// Shifts the reserve channel value up by one, so -1 becomes 0 and 2 becomes 3.
        /// </summary>
        public static void CalculateParamFromReserveChannel(IPropertyBase property, ref List<ParamVariant> parametersRes)
        {
            int valueInt = Convert.ToInt32(property.GetValueAsObject());
            if (valueInt == -1)
                valueInt = 0;
            else
                ++valueInt;
            ParamVariant paramVariant = new ParamVariant();
            paramVariant.SetValue(valueInt);
            parametersRes.Add(paramVariant);
        }

        /// <summary>
        /// Reverse of CalculateParamFromReserveChannel: 0 gives -1 and 3 gives 2. The -1 case
        /// stores an int and the others a uint.
        /// </summary>
        public static void CalculateReserveChannel(ref ParamVariant reserveChannelTo)
        {
            uint valueInt = reserveChannelTo.ToUInt();
            if (valueInt == 0)
                reserveChannelTo.SetValue(-1);
            else
                reserveChannelTo.SetValue(valueInt - 1);
        }

        /// <summary>
        /// Returns true only for KPR_01M_v5 and KPR_01M_v7, which are replaced by KP_Modif's
        /// 105 and 107. Every other modification returns false, and the property is then not
        /// updated. Enum.Parse throws for text that names no member.
        /// </summary>
        public static bool CalculateModificationDevice(ref ParamVariant modification)
        {
            bool devcorrect = false;

            // Enum.Parse works on the value's text form, so it accepts member names and numeric
            // strings alike.
            IEC_KP_Modif dev = (IEC_KP_Modif)Enum.Parse(typeof(IEC_KP_Modif), modification.ToString());
            switch (dev)
            {
                case IEC_KP_Modif.KPR_01M_v5:
                    modification.SetValue(105u);
                    break;
                case IEC_KP_Modif.KPR_01M_v7:
                    modification.SetValue(107u);
                    break;
                default:
                    devcorrect = true;
                    break;
            }
            return !devcorrect;
        }

        /// <summary>
        /// Appends the text of each value to resultStr in order.
        /// </summary>
        public static void CalculateString(IEnumerable<ParamVariant> paramVariants, ref string resultStr)
        {
            foreach (ParamVariant paramVariant in paramVariants)
            {
                resultStr += paramVariant;
            }
        }

        /// <summary>
        /// Builds a hex string from the values. The first is zero-padded to 4 hex digits and the
        /// rest to 8, and all are appended to macAddr. Example: a first value printing as 12 gives
        /// 0012, followed by the second value's 8 digits.
        /// </summary>
        public static void CalculateMacAddrForKPR01M(IEnumerable<ParamVariant> macAddrItems, ref string macAddr)
        {
            if (macAddrItems.IsNullOrEmpty()) return;

            foreach (ParamVariant macAddrItem in macAddrItems)
            {
                string macAddrHexItem = macAddrItem.ToHexString();
                // Each item is compared with the first to choose its width.
                int lengthItem = macAddrItems.First() == macAddrItem ? 4 : 8;
                if (macAddrHexItem.Length < lengthItem)
                {
                    for (int i = 0; i < lengthItem - macAddrHexItem.Length; i++)
                    {
                        macAddr += "0";
                    }
                }
                macAddr += macAddrHexItem;
            }
        }
        #endregion

        /// <summary>
        /// Checks a property's access letters against the exact combination asked for. A
        /// specification's rights are the last item of at most two characters containing R or W
        /// that follows an item containing IDT; a specification without such an item grants both.
        /// Across several specifications, a right missing from any one counts as missing. Example:
        /// 100,IDT33,R matches read-only but not read-write, and 100,DT33 matches only read-write.
        /// </summary>
        public static bool CanReadWriteSpecificationProperty(IPropertyBase property, bool canRead, bool canWrite)
        {
            if (!canRead && !canWrite)
                return true;
            var protocolSpecifications = property.Definition.ProtocolSpecifications;
            bool write = true;
            bool read = true;
            foreach (var item in protocolSpecifications)
            {
                // Stops scanning further specifications once a requested right is known to be
                // missing.
                if (canRead && !read) break;
                if (canWrite && !write) break;

                var spec = item.Specification;
                var itemSpecifications = spec.Split(_specificationDelimiter);
                int idx = 0;
                int idxCounter = 0;
                bool isTypedIdentifierExsist = false;

                foreach (var itemSpec in itemSpecifications)
                {
                    // The IDT item itself is never tested, because the flag is set only after this
                    // check.
                    if (isTypedIdentifierExsist)
                    {
                        if (itemSpec.Contains(_accessRightRead) || itemSpec.Contains(_accessRightWrite))
                        {
                            // The length limit of 2 keeps longer items that merely contain R or W
                            // from being read as rights.
                            if (itemSpec.Length <= _accessRightRead.Length + _accessRightWrite.Length)
                            {
                                idx = idxCounter;
                            }
                        }
                    }
                    if (itemSpec.Contains(_propertyIdentifier))
                    {
                        isTypedIdentifierExsist = true;
                    }
                    ++idxCounter;
                }
                // Index 0 can never be an access item because it cannot follow an IDT item, so 0
                // means none was found.
                if (idx != 0)
                {
                    string accessRightsItem = itemSpecifications[idx];
                    if (!accessRightsItem.Contains(_accessRightRead))
                        read = false;
                    if (!accessRightsItem.Contains(_accessRightWrite))
                        write = false;
                }
            }

            // Exact match: read-only requires write to be absent and write-only requires read to
            // be absent.
            if (canRead && canWrite && read && write ||
                canRead && !canWrite && read && !write || 
                !canRead && canWrite && !read && write)
            {
                return true;
            }

            return false; 
        }

        /// <summary>
        /// Filters lazily through Where, so the rights check runs only when the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<IPropertyBase> GetPropertiesByRights(this IEnumerable<IPropertyBase> properties, ExtensionsProtocolSpecification.RWModif rW)
        {
            switch(rW)
            {
                case ExtensionsProtocolSpecification.RWModif.OnlyRead:
                    return properties.Where(p => CanReadWriteSpecificationProperty(p, true, false));
                case ExtensionsProtocolSpecification.RWModif.OnlyWrite:
                    return properties.Where(p => CanReadWriteSpecificationProperty(p, false, true));
                case ExtensionsProtocolSpecification.RWModif.OnlyReadWrite:
                    return properties.Where(p => CanReadWriteSpecificationProperty(p, true, true));
                case ExtensionsProtocolSpecification.RWModif.Any:
                default:
                    return properties;                
            }
        }

        /// <summary>
        /// Same check as the RWModif overload; asking for neither right returns the sequence
        /// unfiltered.
        /// </summary>
        public static IEnumerable<IPropertyBase> GetPropertiesByRights(this IEnumerable<IPropertyBase> properties, bool canRead, bool canWrite)
        {
            if (!canRead && !canWrite)
                return properties;
            return properties.Where(p => CanReadWriteSpecificationProperty(p, canRead, canWrite)); 
        }
    }
}
