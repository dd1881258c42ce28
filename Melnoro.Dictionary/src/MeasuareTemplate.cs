/*
 * Fills the properties of a newly created measurement from its OPC source object and picks the
 * dictionary definition the measurement should be created with. SetProperties copies recognised
 * OPC property values onto the measurement and collects the unit and coefficient. When the OPC
 * object gives neither, it falls back to tables keyed by measurement name and device type. The
 * static methods classify a measurement in a fixed order: name prefix first, then the
 * configuration user ID, then the telemetry data types. (ObjectConsts)(-1) means the definition
 * could not be determined. The device name set through SetDeviceName only affects SetProperties,
 * so it must be set before SetProperties is called.
 */
using Grid;
using Melnoro.IKPBasis.ASUTP;
using System;

namespace Melnoro.Dictionary
{
    /// <summary>
    /// Шаблон свойств создания измерения
    /// </summary>
    internal class MeasuareTemplate
    {
        /// <summary>
        /// имя группы телекоманд в ASDU
        /// </summary>
        private const string Telecommand_Name = "Телекоманды";
        /// <summary>
        /// имя группы журналов в ASDU
        /// </summary>
        private const string Journal_Name = "Журналы";
        /// <summary>
        /// имя группы настроек
        /// </summary>
        private const string Settings_Name = "Настройки";
        /// <summary>
        /// тип устройства
        /// </summary>
        private string _nameDevice;

        /// <summary>
        /// Used only to turn OPC enumeration values into the value stored in KPid_Format.
        /// </summary>
        private readonly DictionaryAdapter _dic;
        
        internal MeasuareTemplate(DictionaryAdapter dic)
        {
            _dic = dic;
            // Starts empty rather than null so that the ToLower check in SetProperties works even
            // if SetDeviceName was never called.
            _nameDevice = string.Empty;
        }
        /// <summary>
        /// Задать имя устройства
        /// </summary>
        /// <param name="devName">имя устройства</param>
        public void SetDeviceName(string devName) {
            _nameDevice = devName;
        }
        /// <summary>
        /// применить параметры OPC для созд. измерения
        /// </summary>
        public void SetProperties(IObjectBase measure, OPCBase.IObject opcMeasure, IObjectBase device)
        {
            // The name lookups below compare this value exactly against dotted names such as
            // "Измерения.Ia", so a measurement only gets a fallback unit or coefficient if its
            // Name has that form.
            string measureName = measure.Name;
            // The unit and coefficient are collected during the loop and applied after it. This is
            // because the fallbacks are only used when the OPC object left them blank.
            string unitMeasure = null;
            string correctKoef = null;
            foreach (var prop in opcMeasure.Properties)
            {
                // The property ID is cast to the OPC enumeration. IDs that are not listed in the
                // cases are ignored and leave the measurement unchanged.
                switch ((OPCBase.PropertyType)prop.Definition.ID)
                {
                    case OPCBase.PropertyType.KPid_Data_Archive_ArchiveDepth: //!!!\archive_depth
                        measure.Set(PropertyType.KPid_ArchiveDeep, prop.Value);
                        break;
                    case OPCBase.PropertyType.KPid_DataExchange_ConstWriteStep: // ConstSaveStep
                        measure.Set(PropertyType.KPid_ConstSaveStep, prop.Value);
                        break;
                    case OPCBase.PropertyType.KPid_Data_DescriptiveName: // description
                        measure.Set(PropertyType.KPid_Description, prop.Value);
                        break;
                    case OPCBase.PropertyType.KPid_Data_EngineeringUnits:
                        unitMeasure = prop.Value.ToString();
                        break;
                    case OPCBase.PropertyType.KPid_DAN_CoefficientMultiplication:
                        measure.Set(PropertyType.KPid_Ki, prop.Value);
                        break;
                    case OPCBase.PropertyType.KPid_Data_InstrSample: //!!!\archive_step
                        measure.Set(PropertyType.KPid_ArchiveStep, prop.Value);
                        break;
                    case OPCBase.PropertyType.KPid_Data_ShortName:
                        measure.Set(PropertyType.KPid_ShortName, prop.Value);
                        break;
                    case OPCBase.PropertyType.KPid_Data_Range: // maxvalue (!!!ИТБ к.11) если 0 или 1 то обычное измерение!!!
                        // A range of "0", "1" or empty marks an ordinary measurement, so it is
                        // reset to null. For example, "1" on an IU_TYPE_3 device measuring
                        // "Измерения.Ia" ends up as "Ki" from CorrectKoefByMeasure. A range of "2"
                        // is kept as the coefficient.
                        correctKoef = prop.Value.ToString();
                        if (correctKoef == string.Empty || correctKoef == "1" || correctKoef == "0")
                            correctKoef = null;
                        break;
                    // All three property kinds write into the same KPid_Format. If several are
                    // present, the one met last in Properties decides the stored value.
                    case OPCBase.PropertyType.KPid_Data_NumberDigit: // accuracy
                    case OPCBase.PropertyType.KPid_Data_NumberDigitMinus: // accuracy_user
                    case OPCBase.PropertyType.KPid_DataExchange_TelemetryFormat: //!!!old_time_code: user point, time code
                        measure.Set(PropertyType.KPid_Format, _dic.EnumValueByValueOpc(prop.Value.ToString(), prop.Definition));
                        break;
                }
            }
            //корректировка единиц измерения
            if (string.IsNullOrWhiteSpace(unitMeasure))
                unitMeasure = DetectUnit(measureName, device);
            // When neither source gives a unit, KPid_Unit is not touched.
            if (!string.IsNullOrWhiteSpace(unitMeasure))
                measure.Set(PropertyType.KPid_Unit, unitMeasure);
            // The same rule as for the unit: the table coefficient is used only when the OPC range
            // was blank or reset to null above. A null result leaves KPid_Ku unset.
            if (string.IsNullOrWhiteSpace(correctKoef))
                correctKoef = CorrectKoefByMeasure(measureName, device);
            if (!string.IsNullOrWhiteSpace(correctKoef))
                measure.Set(PropertyType.KPid_Ku, correctKoef);

            // Matching is on the lower-cased name, so "БЭМП" or "Бэмп" anywhere in the device name
            // qualifies. Only the two named telecommands receive the F16LIST telesignal type.
            if (_nameDevice.ToLower().Contains("бэмп"))
            {
                if((measureName == "Телекоманды.Отключить") || (measureName == "Телекоманды.Включить"))
                    measure.Set(PropertyType.KPid_TelesignalType, IU_TData.IU_TDATA_F16LIST);
            }

        }

        /// <summary>
        /// Сопоставить ID объекта из конфигурации с номером справочника внутри папки конфигурации
        /// </summary>
        /// <param name="typeValue"></param>
        /// <param name="typeValueAnalog"></param>
        /// <param name="typeValueDiscrete"></param>
        /// <param name="definition"></param>
        /// <returns></returns>
        public static bool TryParseDefinitionFromDataTypes(IU_TData typeValue, IU_Analog_TData typeValueAnalog, IU_Discrete_TData typeValueDiscrete, out ObjectConsts definition)
        {
            // -1 is the "not determined" value that callers compare against. It is left in place
            // when the method returns false.
            definition = (ObjectConsts)(-1);

            // Each data type is checked for validity first. This lets the -1 defaults from
            // MeasureDefinitionId drop out without matching any branch.
            var isValidAnalog = TypeDataAnalogConvertion.IsValid(typeValueAnalog);
            var isValidDiscrete = TypeDataDiscreteConvertion.IsValid(typeValueDiscrete);
            var isValid = TypeDataConvertion.IsValid(typeValue);

            // Аналоговая телеметрия
            if (isValidAnalog && typeValueAnalog >= 0 && typeValueAnalog <= IU_Analog_TData.IU_ANALOG_TDATA_F16NUM)
            {
                // The analog check comes first. A valid analog type up to F16NUM wins even when
                // the discrete or common type is also valid.
                definition = ObjectConsts.Signal_Analog;
                return true;
            }

            // Дискретная телеметрия
            if (isValidDiscrete)
            {
                // Only the TS and TSCONTROL discrete types count here. Any other valid discrete
                // type falls through to the common-type check.
                if (typeValueDiscrete == IU_Discrete_TData.IU_DISCRETE_TDATA_TS || typeValueDiscrete == IU_Discrete_TData.IU_DISCRETE_TDATA_TSCONTROL)
                {
                    definition = ObjectConsts.Signal_Discrete;
                    return true;
                }
            }

            // UI8 тип (UI8 или F8)
            if (isValid)
            {
                // For example, an invalid analog type, an invalid discrete type and typeValue
                // F16INT give Signal_Discrete.
                if (typeValue == IU_TData.IU_TDATA_F16FLOAT || typeValue == IU_TData.IU_TDATA_F16INT)
                {
                    definition = ObjectConsts.Signal_Discrete;
                    return true;
                }

                // Every other valid common type is treated as a journal. So a valid typeValue
                // makes the method return true in all cases.
                definition = ObjectConsts.Signal_Journal;
                return true;
            }

            // Reached only when none of the three types selects a definition.
            return false;
        }

        /// <summary>
        /// Определить тип телесигнала по имени измерения
        /// </summary>
        /// <param name="nameMeasure">имя измерения/телесигнала</param>
        /// <returns>id в справочнике для создания</returns>
        public static ObjectConsts MeasureDefinitionIDByName(string nameMeasure)
        {
            // This is a prefix test on the group name. For example, "Телекоманды.Включить" gives
            // Signal_Telecommand, and "Журналы.Аварии" gives ASDU_Journal.
            if (nameMeasure.StartsWith(Telecommand_Name))
                return ObjectConsts.Signal_Telecommand; //Телекоманда
            if (nameMeasure.StartsWith(Journal_Name))
                return ObjectConsts.ASDU_Journal; //Журнал
            return (ObjectConsts)(-1);
        }
        /// <summary>
        /// Определить тип телесигнала по пользовательскому ID из конфигурации
        /// </summary>
        /// <param name="nameMeasure"></param>
        /// <param name="userID"></param>
        /// <param name="typeValue"></param>
        /// <param name="typeValueAnalog"></param>
        /// <param name="typeValueDiscrete"></param>
        /// <returns>id в справочнике для создания</returns>
        public static ObjectConsts MeasureDefinitionIDByUserID(string nameMeasure, int userID, IU_TData typeValue, IU_Analog_TData typeValueAnalog, IU_Discrete_TData typeValueDiscrete)
        {
            // The name prefix takes priority. A measurement under the telecommand or journal group
            // is classified by name whatever its user ID.
            var result = MeasureDefinitionIDByName(nameMeasure);

            if (result != (ObjectConsts)(-1))
                return result;

            // The remaining measurements are mapped by the configuration user ID. Several IDs
            // share one definition, for example 50 and 113 both give Signal_Analog.
            switch (userID)
            {
                case 47: //Телекоманда
                    return ObjectConsts.Signal_Telecommand;
                case 13: //Журнал
                    return ObjectConsts.ASDU_Journal;
                case 29:
                    return ObjectConsts.ASDU_Parameter; //Параметр
                case 50: //Аналоговая телеметрия
                case 113: //(BEMP) Аналоговая телеметрия автомат ПР
                    return ObjectConsts.Signal_Analog;
                case 45: //Дискретная телеметрия
                case 49: //Неинвертированная дискретная телеметрия aka Дискр. телесиг 
                case 159: //??? ТИТМ
                    return ObjectConsts.Signal_Discrete;
                case 155: //ТС
                    ObjectConsts definition;

                    // Only ID 155 depends on the data types. When they settle nothing, the result
                    // is Signal_Journal, the same result a valid common type reaches inside
                    // TryParseDefinitionFromDataTypes.
                    if (TryParseDefinitionFromDataTypes(typeValue, typeValueAnalog, typeValueDiscrete, out definition))
                        return definition;

                    return ObjectConsts.Signal_Journal;
                default:
                    // Unknown IDs return the "not determined" value, which the caller must check.
                    return (ObjectConsts)(-1);
            }
        }
        public ObjectConsts MeasureDefinitionId(string nameMeasure, OPCBase.IObject opcMeasure)
        {
            // A missing property reads as -1. After the enum casts below, the IsValid checks in
            // TryParseDefinitionFromDataTypes decide whether it counts. These are the same three
            // properties that SetProperties writes into KPid_Format.
            var typeValueCommon = OPCBase.ObjectExtentions.Get(opcMeasure, OPCBase.PropertyType.KPid_DataExchange_TelemetryFormat, -1);
            var typeValueAnalog = OPCBase.ObjectExtentions.Get(opcMeasure, OPCBase.PropertyType.KPid_Data_NumberDigit, -1);
            var typeValueDiscrete = OPCBase.ObjectExtentions.Get(opcMeasure, OPCBase.PropertyType.KPid_Data_NumberDigitMinus, -1);

            // The user ID comes from the OPC object's definition, not from its properties.
            return MeasureDefinitionIDByUserID(nameMeasure, opcMeasure.Definition.UserID, (IU_TData)typeValueCommon, (IU_Analog_TData)typeValueAnalog, (IU_Discrete_TData)typeValueDiscrete);
        }

        /// <summary>
        /// Корректирует коэффициент измерения
        /// в соответствии типом (тбл. 11 ИТБ Микропроцессорные р-ры)
        /// </summary>
        /// <param name="nameMeasCsv">Имя измерения из csv</param>
        /// <param name="device">Устройство - владелец измерения</param>
        private string CorrectKoefByMeasure(string nameMeasCsv, IObjectBase device)
        {
            // The interface type of the owning device chooses the coefficient table. A device
            // without the property gets -1 and goes to the final branch that checks the device
            // type string.
            TypeIU device_id = device.Get(PropertyType.KPid_IUProp, (TypeIU)(-1));
            
            // 19 - Интерфейс 729 байт
            // 18 - Интерфейс 2179 байт
            if (device_id == TypeIU.IU_TYPE_3)
            {
                // The results are coefficient expressions stored as text, not numbers. Names not
                // listed fall out of the switch and return null.
                switch (nameMeasCsv)
                {
                    case "Измерения.Ia": // 0x00010001
                    case "Измерения.Ib": // 0x00010002
                    case "Измерения.Ic": // 0x00010003
                                         // 0x00010017
                        return "Ki";

                    case "Измерения.Pa": // 0x00010088
                    case "Измерения.Pb": // 0x00010089
                    case "Измерения.Pc": // 0x0001008A
                    case "Измерения.Qa": // 0x0001008B
                    case "Измерения.Qb": // 0x0001008C
                    case "Измерения.Qc": // 0x0001008D
                    case "Измерения.Sa": // 0x0001008E
                    case "Измерения.Sb": // 0x0001008F
                    case "Измерения.Sc": // 0x00010090
                    case "Измерения.Pсумм": // 0x00010091
                    case "Измерения.Qсумм": // 0x00010092
                    case "Измерения.Sсумм": // 0x00010093
                                            // 0x00010008, 0x00010009, 0x0001000A
                        return "Ki*Ku";

                    case "Измерения.Ua": // 1
                    case "Измерения.Ub": // 2
                    case "Измерения.Uc": // 3
                                         // 6, 7, 8
                    case "Измерения.Uab": //  7
                    case "Измерения.Ubc": //  8
                    case "Измерения.Uca": //  9
                        return "Ku";
                }
            }
            // Универсальный интерфейс (ТЗИШ 731.00.07.000 ТЗ) || Интерфейс RPS (E50.12.00.00 ТЗ)
            else if (device_id == TypeIU.IU_TYPE_20 || device_id == TypeIU.IU_TYPE_25)
            {
                // IU_TYPE_20 and IU_TYPE_25 share one table, which adds zero-sequence, sequence
                // and averaged values to the phase measurements.
                switch (nameMeasCsv)
                {
                    case "Измерения.I0": // 0x00020021
                    case "Измерения.I1":
                    case "Измерения.I2":
                    case "Измерения.Ia": // 0x00020001
                    case "Измерения.Ib":
                    case "Измерения.Ic":
                        return "Ki";

                    case "Измерения.Pa": // 0x00020015
                    case "Измерения.Qa": // 0x00020016
                    case "Измерения.Sa": // 0x00020017
                    case "Измерения.Pb":
                    case "Измерения.Qb":
                    case "Измерения.Sb":
                    case "Измерения.Pc":
                    case "Измерения.Qc":
                    case "Измерения.Sc":
                    case "Измерения.Pсумм": // 0x00020027
                    case "Измерения.Qсумм":
                    case "Измерения.Sсумм":
                        return "Ki*Ku";

                    case "Измерения.U0": // 0x00020011
                    case "Измерения.U1":
                    case "Измерения.U2":
                    case "Измерения.Ua": // 0x00020031
                    case "Измерения.Ub":
                    case "Измерения.Uc":
                    case "Измерения.Ua_сред":
                    case "Измерения.Ub_сред":
                    case "Измерения.Uc_сред":
                    case "Измерения.Uab":
                    case "Измерения.Ubc":
                    case "Измерения.Uca":
                    case "Измерения.Uab_сред":
                    case "Измерения.Ubc_сред":
                    case "Измерения.Uca_сред":
                        return "Ku";
                }
            }
            // ТОР 300
            else if (device_id == TypeIU.IU_TYPE_2)
            {
                // This table covers only phase currents and voltages and the total P and Q.
                switch (nameMeasCsv)
                {
                    case "Измерения.Ia": // 0x00020001
                    case "Измерения.Ib":
                    case "Измерения.Ic":
                        return "Ki";

                    case "Измерения.P": // 0x00020036
                    case "Измерения.Q":
                        return "Ki*Ku";

                    case "Измерения.Ua": // 0x00020031
                    case "Измерения.Ub":
                    case "Измерения.Uc":
                        return "Ku";
                }
            }
            // ЭКРА ЛИРА 13
            else {
                // The type string is upper-cased before the prefix test, so a lower-case "экра"
                // also matches. A device without a type gives an empty string and no coefficient.
                var deviceType = device.Get(PropertyType.KPid_Type, string.Empty).ToUpper();
                // ЭКРА БЭ 2704 / ЛИРА 15141
                if (deviceType.StartsWith("ЭКРА") || deviceType.StartsWith("15141"))
                {
                    switch (nameMeasCsv)
                    {
                        case "Измерения.Ia": // 0x00001001
                        case "Измерения.Ib": // 0x00001002
                        case "Измерения.Ic": // 0x00001003
                            return "2.4*In/4096";
                        case "Измерения.P":
                        case "Измерения.Q":
                            return "2.4*Pn/4096";
                        case "Измерения.Ua":
                        case "Измерения.Ub":
                        case "Измерения.Uc":
                        case "Измерения.Uab":
                            return "2.4*Un/4096"; // 0x00001001
                        case "Измерения.Частота":
                            return "2.4*Fn/4096";
                    }
                }
            }

            
            
            

            // Null tells SetProperties that no coefficient applies, so KPid_Ku is left unset.
            return null;
        }

        private string DetectUnit(string nameMeas, IObjectBase device)
        {
            // The device type string, upper-cased, chooses device-specific unit rules before the
            // general name table is used.
            var devName = device.Get(PropertyType.KPid_Type, string.Empty).ToUpper();
            // МС ТР101
            if (devName.StartsWith("ТР101"))
            {
                // For example, "Измерения.T1" on a ТР101 gives °C. Every other measurement on such
                // a device gets no unit and does not reach the general table.
                if (nameMeas.StartsWith("Измерения.T"))
                    return "°C";
                return null;
            }
                
            // контроллеры ОВЕН
            if (devName.StartsWith("ОВЕН_"))
            {
                // Every measurement in the "Измерения." group on a device whose type starts with
                // "ОВЕН_" is treated as a temperature.
                if(nameMeas.StartsWith("Измерения."))
                    return "°C";
                return null;
            }
                

            // The general table uses exact name matches. A measurement such as "Измерения.Ua_сред"
            // is not listed and gets no unit.
            switch (nameMeas)
            {
                case "Измерения.U0":
                case "Измерения.Uc":
                case "Измерения.Ub":
                case "Измерения.Ua":
                case "Измерения.Uab":
                case "Измерения.Ubc":
                case "Измерения.Uca":
                    return "В";
                case "Измерения.Sa":
                case "Измерения.Sb":
                case "Измерения.Sc":
                case "Измерения.Sсумм":
                case "Измерения.S":
                    return "ВА";
                case "Измерения.Qa":
                case "Измерения.Qb":
                case "Измерения.Qc":
                case "Измерения.Qсумм":
                case "Измерения.Q":
                    return "кВар";
                case "Измерения.Pa":
                case "Измерения.Pb":
                case "Измерения.Pc":
                case "Измерения.Pсумм":
                case "Измерения.P":
                    return "кВт";
                case "Измерения.I0":
                case "Измерения.Ia":
                case "Измерения.Ib":
                case "Измерения.Ic":
                    return "А";
                case "Измерения.Частота":
                    return "Гц";
                case "Измерения.T":
                    return "°C";
            }
            // Null leaves the unit unset in SetProperties.
            return null;
        }
    }
}
