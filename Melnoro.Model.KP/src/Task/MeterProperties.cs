/*
 * Exposes one meter's settings as Parameter objects for editing, plus [Obsolete] getters that
 * return the raw property instead. The constructor picks the accounting object once: a meter
 * tagged for one-device accounting uses its CEE_FOR_ONE_DEVICE child if it has one, and otherwise
 * the meter object itself. Each Parameter getter calls GetParameter for the meter object or
 * GetParameterObjectCee for the accounting object, and both go through GetParameterForType. That
 * helper asks Meter for an existing parameter of the property type and adds one if there is none.
 * So reading a Parameter getter can grow Meter's parameter set, while the [Obsolete] getters only
 * index the object and add nothing.
 */
#region Using

using System;
using Grid;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using PropId = Melnoro.IKPBasis.ObjId.PropId;
using TagId = Melnoro.IKPBasis.ObjId.TagId;
using No = Melnoro.IKPBasis.TypeStation;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Features;

#endregion

namespace Melnoro.Model.KP.Task
{
    /// <summary>
    /// Exposes a meter's settings as editable parameters. Most are read from the meter object
    /// itself, and accounting settings are read from ObjectCEE. The [Obsolete] members return the
    /// raw property instead of a Parameter.
    /// </summary>
    public class MeterProperties
    {
        /// <summary>
        /// Object that holds the accounting settings. It is either the meter object or its
        /// accounting child, and is fixed once the constructor has run.
        /// </summary>
        public readonly IObjectBase ObjectCEE;
        /// <summary>
        /// Source of both the object (through Meter.Object) and the parameter set. Every getter's
        /// lookup and creation goes through it, so parameters created here belong to this Meter and
        /// not to MeterProperties.
        /// </summary>
        internal readonly Meter Meter;
        #region Constructors

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="meter">Счетчик</param>
        internal MeterProperties(Meter meter)
        {
            // Meter must be assigned first, because Object reads Meter.Object.
            Meter = meter;
            // A device tagged for one-device accounting keeps its accounting settings in a child
            // object of type CEE_FOR_ONE_DEVICE.
            if (Object.CheckTag(TagId.ONE_DEVICE_FOR_ACCOUNTING))
            {
                // If that child is missing, the meter object itself is used, so ObjectCEE is never
                // null here.
                ObjectCEE = Object.ChildOfType(ObjectConsts.CEE_FOR_ONE_DEVICE, null) ?? Object;
            }
            else
            {
                // Without the tag, ObjectCEE and Object are the same object here. The Cee getters
                // and the plain getters then reach the same properties, and only the choice of
                // getter differs.
                ObjectCEE = Object;
            }
        }

        #endregion

        /// <summary>
        /// The meter's own object. It is read through Meter on every access, so it follows whatever
        /// Meter.Object currently returns.
        /// </summary>
        public IObjectBase Object 
        {
            // Object is read on every access, but ObjectCEE was copied in the constructor. If
            // Meter.Object later returns a different object, the two no longer match, even for a
            // meter whose ObjectCEE started out equal to Object.
            get { return Meter.Object; }
        }
        /// <summary>
        /// The first read of this getter on a meter with no TEMPLATE_PARAMETERS_IU parameter adds
        /// one on Object, so even a read-only caller changes the meter's parameter set.
        /// </summary>
        public Parameter TemplateCsvParameter
        {
            get { return GetParameter(PropId.TEMPLATE_PARAMETERS_IU); }
        }
        /// <summary>
        /// Uses its own property type, separate from TemplateCsvParameter, so the loaded template
        /// name and the selected one are two distinct parameters.
        /// </summary>
        public Parameter LoadedTemplateCsvParameter
        {
            get { return GetParameter(PropId.TEMPLATE_PARAMETERS_IU_WAS_LOADED); }
        }
        public Parameter TemplateXmlParameter
        {
            get { return GetParameter(PropId.FileNameTemplate); }
        }
        public Parameter StateMaskParameter
        {
            get { return GetParameter(PropId.STATE_MASK); }
        }
        /// <summary>
        /// The [Obsolete] getters index the object directly and never call AddParameter. Reading
        /// LogTelemechanics leaves Meter's parameters unchanged, while LogTelemechanicsParameter
        /// may add one for LOG_TM.
        /// </summary>
        [Obsolete]
        public IPropertyBase LogTelemechanics
        {
            get { return Object[PropId.LOG_TM]; }
        }
        public Parameter LogTelemechanicsParameter
        {
            get { return GetParameter(PropId.LOG_TM); }
        }
        [Obsolete]
        public IPropertyBase DeviceAddress
        {
            get { return Object[PropId.ADDRESS]; }
        }
        public Parameter DeviceAddressParameter
        {
            get { return GetParameter(PropId.ADDRESS); }
        }
        [Obsolete]
        public IPropertyBase LogicalDeviceAddress
        {
            get { return Object[PropId.LOGICAL_DEVICE_ADDRESS]; }
        }
        public Parameter LogicalDeviceAddressParameter
        {
            get { return GetParameter(PropId.LOGICAL_DEVICE_ADDRESS); }
        }
        [Obsolete]
        public IPropertyBase Password
        {
            get { return Object[PropId.PASSWORD]; }
        }
        public Parameter PasswordParameter
        {
            get { return GetParameter(PropId.PASSWORD); }
        }
        [Obsolete]
        public IPropertyBase SerialNumber
        {
            get { return Object[PropId.SERIAL_NUM]; }
        }
        public Parameter SerialNumberParameter
        {
            get { return GetParameter(PropId.SERIAL_NUM); }
        }
        /// <summary>
        /// The TIT, TS and TU addresses map to three distinct ids (IIT_ADDR, IIS_ADDR, IDC_ADDR),
        /// so each one gets its own parameter.
        /// </summary>
        [Obsolete]
        public IPropertyBase AddressTIT
        {
            get { return Object[PropId.IIT_ADDR]; }
        }
        public Parameter AddressTITParameter
        {
            get { return GetParameter(PropId.IIT_ADDR); }
        }
        [Obsolete]
        public IPropertyBase AddressTS
        {
            get { return Object[PropId.IIS_ADDR]; }
        }
        public Parameter AddressTSParameter
        {
            get { return GetParameter(PropId.IIS_ADDR); }
        }
        [Obsolete]
        public IPropertyBase AddressTU
        {
            get { return Object[PropId.IDC_ADDR]; }
        }
        public Parameter AddressTUParameter
        {
            get { return GetParameter(PropId.IDC_ADDR); }
        }
        [Obsolete]
        public IPropertyBase CorrectTime
        {
            get { return Object[PropId.CORRECT_TIME]; }
        }
        public Parameter CorrectTimeParameter
        {
            get { return GetParameter(PropId.CORRECT_TIME); }
        }
        [Obsolete]
        public IPropertyBase TimeSyncInterval
        {
            get { return Object[PropId.TIME_SYNC_INTERVAL]; }
        }
        public Parameter TimeSyncIntervalParameter
        {
            get { return GetParameter(PropId.TIME_SYNC_INTERVAL); }
        }
        [Obsolete]
        public IPropertyBase OscListInterval
        {
            get { return Object[PropId.OSC_LIST_INTERVAL]; }
        }
        public Parameter OscListIntervalParameter
        {
            get { return GetParameter(PropId.OSC_LIST_INTERVAL); }
        }
        [Obsolete]
        public IPropertyBase EventPollInterval
        {
            // The name says poll, but the property read is EVENT_POOL_INTERVAL, the same id that
            // EventPollIntervalParameter uses.
            get { return Object[PropId.EVENT_POOL_INTERVAL]; }
        }
        public Parameter EventPollIntervalParameter
        {
            get { return GetParameter(PropId.EVENT_POOL_INTERVAL); }
        }
        [Obsolete]
        public IPropertyBase DelayExchangeTX
        {
            get { return Object[PropId.TX_EXCHANGE_DELAY]; }
        }
        public Parameter DelayExchangeTXParameter
        {
            get { return GetParameter(PropId.TX_EXCHANGE_DELAY); }
        }
        [Obsolete]
        public IPropertyBase DelayExchangeRX
        {
            get { return Object[PropId.RX_EXCHANGE_DELAY]; }
        }
        public Parameter DelayExchangeRXParameter
        {
            get { return GetParameter(PropId.RX_EXCHANGE_DELAY); }
        }
        /// <summary>
        /// Words and bytes are separate ids, READING_SEQUENCE_N and READING_SEQUENCE.
        /// SequenceWordsParameter and SequenceBytesParameter have no [Obsolete] raw form.
        /// </summary>
        public Parameter SequenceWordsParameter
        {
            get { return GetParameter(PropId.READING_SEQUENCE_N); }
        }
        public Parameter SequenceBytesParameter
        {
            get { return GetParameter(PropId.READING_SEQUENCE); }
        }
        [Obsolete]
        public IPropertyBase SelectExecution
        {
            get { return Object[PropId.EXECUTION_IACTRL_COMMAND]; }
        }
        public Parameter SelectExecutionParameter
        {
            get { return GetParameter(PropId.EXECUTION_IACTRL_COMMAND); }
        }
        [Obsolete]
        public IPropertyBase EventsTransfer
        {
            get { return Object[PropId.USE_TRANSFERED_EVENTS]; }
        }
        public Parameter EventsTransferParameter
        {
            get { return GetParameter(PropId.USE_TRANSFERED_EVENTS); }
        }
        /// <summary>
        /// Only a Parameter form exists for OPTIONS, so the raw property can be reached only
        /// through Object[PropId.OPTIONS].
        /// </summary>
        public Parameter OptionsParameter
        {
            get { return GetParameter(PropId.OPTIONS); }
        }
        [Obsolete]
        public IPropertyBase IECObjAddrSize
        {
            get { return Object[PropId.IEC_OBJ_ADDR_SIZE]; }
        }
        public Parameter IECObjAddrSizeParameter
        {
            get { return GetParameter(PropId.IEC_OBJ_ADDR_SIZE); }
        }
        /// <summary>
        /// PROTOCOL_KOP is read from the meter object, and like OPTIONS it has no [Obsolete]
        /// counterpart.
        /// </summary>
        public Parameter TypeProtocolParameter
        {
            get { return GetParameter(PropId.PROTOCOL_KOP); }
        }
        /// <summary>
        /// Session duration can live on either object. The meter object is tried first, then the
        /// accounting object.
        /// </summary>
        public Parameter SessionDurationParameter
        {
            // SESSION_DURATION is the only property routed through GetParameterAtAnyCost. All
            // others are tied to exactly one of the two objects.
            get { return GetParameterAtAnyCost(PropId.SESSION_DURATION); }
        }
        [Obsolete]
        public IPropertyBase KU_Numerator
        {
            // The voltage (KU) and current (KI) numerators and denominators are four separate ids,
            // all on the meter object. The KU_IED and KI_IED values below are two further,
            // distinct ids.
            get { return Object[PropId.KU_Numerator]; }
        }
        public Parameter KU_NumeratorParameter
        {
            get { return GetParameter(PropId.KU_Numerator); }
        }
        [Obsolete]
        public IPropertyBase KI_Numerator
        {
            get { return Object[PropId.KI_Numerator]; }
        }
        public Parameter KI_NumeratorParameter
        {
            get { return GetParameter(PropId.KI_Numerator); }
        }
        [Obsolete]
        public IPropertyBase KU_Denominator
        {
            get { return Object[PropId.KU_Denominator]; }
        }
        public Parameter KU_DenominatorParameter
        {
            get { return GetParameter(PropId.KU_Denominator); }
        }
        [Obsolete]
        public IPropertyBase KI_Denominator
        {
            get { return Object[PropId.KI_Denominator]; }
        }
        public Parameter KI_DenominatorParameter
        {
            get { return GetParameter(PropId.KI_Denominator); }
        }
        [Obsolete]
        public IPropertyBase KU_IED
        {
            get { return Object[PropId.KU_IED]; }
        }
        public Parameter KU_IEDParameter
        {
            get { return GetParameter(PropId.KU_IED); }
        }
        [Obsolete]
        public IPropertyBase KI_IED
        {
            get { return Object[PropId.KI_IED]; }
        }
        public Parameter KI_IEDParameter
        {
            get { return GetParameter(PropId.KI_IED); }
        }
        [Obsolete]
        public IPropertyBase VersionPO
        {
            get { return Object[PropId.VERSION_PROTOC]; }
        }
        public Parameter VersionPOParameter
        {
            get { return GetParameter(PropId.VERSION_PROTOC); }
        }
        /// <summary>
        /// Read from ObjectCEE, not Object. From here on most settings belong to the accounting
        /// object, which may be a child of the meter.
        /// </summary>
        [Obsolete]
        public IPropertyBase TypeStation
        {
            get { return ObjectCEE[PropId.TYPE_STATION]; }
        }
        public Parameter TypeStationParameter
        {
            get { return GetParameterObjectCee(PropId.TYPE_STATION); }
        }
        public Parameter ID_IEDParameter
        {
            // Unlike the ID_CEE getter next to it, ID_IED is read from Object. Under one-device
            // accounting with a child present, ID_IED and ID_CEE therefore come from different
            // objects.
            get { return GetParameter(PropId.ID_IED); }
        }
        public Parameter ID_CEEParameter
        {
            get { return GetParameterObjectCee(PropId.ID_CEE); }
        }
        public Parameter FixAddressesParameter
        {
            // FIX_NUMBERS is also taken from the meter object, not from ObjectCEE, although it
            // sits among the accounting getters.
            get { return GetParameter(PropId.FIX_NUMBERS); }
        }
        [Obsolete]
        public IPropertyBase ModePassword
        {
            get { return ObjectCEE[PropId.MODE_PASSWORD]; }
        }
        public Parameter ModePasswordParameter
        {
            get { return GetParameterObjectCee(PropId.MODE_PASSWORD); }
        }
        [Obsolete]
        public IPropertyBase LogLevelAccounting
        {
            get { return ObjectCEE[PropId.DETAILED_LOG_LEVEL]; }
        }
        public Parameter LogLevelAccountingParameter
        {
            get { return GetParameterObjectCee(PropId.DETAILED_LOG_LEVEL); }
        }
        [Obsolete]
        public IPropertyBase UseAccounting
        {
            // The raw USE_ACCOUNTING is read from ObjectCEE. For a one-device accounting meter
            // with a child, that is the child's flag and not the meter object's.
            get { return ObjectCEE[PropId.USE_ACCOUNTING]; }
        }
        public Parameter UseAccountingParameter
        {
            get { return GetParameterObjectCee(PropId.USE_ACCOUNTING); }
        }
        [Obsolete]
        public IPropertyBase FixedImplied
        {
            get { return ObjectCEE[PropId.I_FIXED_IMPLIED]; }
        }
        public Parameter FixedImpliedParameter
        {
            get { return GetParameterObjectCee(PropId.I_FIXED_IMPLIED); }
        }
        [Obsolete]
        public IPropertyBase PeriodAux
        {
            get { return ObjectCEE[PropId.IID_PERIOD]; }
        }
        public Parameter PeriodAuxParameter
        {
            get { return GetParameterObjectCee(PropId.IID_PERIOD); }
        }
        [Obsolete]
        public IPropertyBase PeriodProfileTU
        {
            get { return ObjectCEE[PropId.IIE_PERIOD]; }
        }
        public Parameter PeriodProfileTUParameter
        {
            get { return GetParameterObjectCee(PropId.IIE_PERIOD); }
        }
        [Obsolete]
        public IPropertyBase ModeKoeff
        {
            get { return ObjectCEE[PropId.KT_AS_TT]; }
        }
        public Parameter ModeKoeffParameter
        {
            get { return GetParameterObjectCee(PropId.KT_AS_TT); }
        }
        [Obsolete]
        public IPropertyBase LogQuery
        {
            get { return ObjectCEE[PropId.LOG_LEVEL_EXCH]; }
        }
        public Parameter LogQueryParameter
        {
            get { return GetParameterObjectCee(PropId.LOG_LEVEL_EXCH); }
        }
        [Obsolete]
        public IPropertyBase PowerProfile1
        {
            // The [Obsolete] name PowerProfile1 and DeliveryPowerProfile1Parameter refer to the
            // same POWER_PROFILE_1 id on ObjectCEE, under different names. The same holds for
            // profile 2.
            get { return ObjectCEE[PropId.POWER_PROFILE_1]; }
        }
        public Parameter DeliveryPowerProfile1Parameter
        {
            get { return GetParameterObjectCee(PropId.POWER_PROFILE_1); }
        }
        [Obsolete]
        public IPropertyBase PowerProfile2
        {
            get { return ObjectCEE[PropId.POWER_PROFILE_2]; }
        }
        public Parameter DeliveryPowerProfile2Parameter
        {
            get { return GetParameterObjectCee(PropId.POWER_PROFILE_2); }
        }
        [Obsolete]
        public IPropertyBase InquireDayProf
        {
            get { return ObjectCEE[PropId.INQUIRE_DAY_PROFILE]; }
        }
        /// <summary>
        /// DeliveryDay, Month and YearProfileParameter map to INQUIRE_DAY_PROFILE,
        /// INQUIRE_MONTH_PROFILE and INQUIRE_YEAR_PROFILE. Their [Obsolete] forms are named
        /// InquireDayProf and so on.
        /// </summary>
        public Parameter DeliveryDayProfileParameter
        {
            get { return GetParameterObjectCee(PropId.INQUIRE_DAY_PROFILE); }
        }
        [Obsolete]
        public IPropertyBase InquireMonthProf
        {
            get { return ObjectCEE[PropId.INQUIRE_MONTH_PROFILE]; }
        }
        public Parameter DeliveryMonthProfileParameter
        {
            get { return GetParameterObjectCee(PropId.INQUIRE_MONTH_PROFILE); }
        }
        [Obsolete]
        public IPropertyBase InquireYearProf
        {
            get { return ObjectCEE[PropId.INQUIRE_YEAR_PROFILE]; }
        }
        public Parameter DeliveryYearProfileParameter
        {
            get { return GetParameterObjectCee(PropId.INQUIRE_YEAR_PROFILE); }
        }
        public Parameter Profile2WriteArhivParameter
        {
            // Profile2WriteArhiv has only a Parameter form, read from ObjectCEE.
            get { return GetParameterObjectCee(PropId.Profile2WriteArhiv); }
        }
        [Obsolete]
        public IPropertyBase Tarif1
        {
            get { return ObjectCEE[PropId.TARIF_1]; }
        }
        public Parameter Tarif1Parameter
        {
            get { return GetParameterObjectCee(PropId.TARIF_1); }
        }
        /// <summary>
        /// Tarif1 and Tarif3 have both forms, but Tarif2 and Tarif4 only have Parameter getters.
        /// The raw TARIF_2 and TARIF_4 values must be read from ObjectCEE directly.
        /// </summary>
        public Parameter Tarif2Parameter
        {
            get { return GetParameterObjectCee(PropId.TARIF_2); }
        }
        [Obsolete]
        public IPropertyBase Tarif3
        {
            get { return ObjectCEE[PropId.TARIF_3]; }
        }
        public Parameter Tarif3Parameter
        {
            get { return GetParameterObjectCee(PropId.TARIF_3); }
        }
        public Parameter Tarif4Parameter
        {
            get { return GetParameterObjectCee(PropId.TARIF_4); }
        }
        [Obsolete]
        public IPropertyBase Energy1
        {
            get { return ObjectCEE[PropId.ENERGY_REGISTER_1]; }
        }
        public Parameter Energy1Parameter
        {
            get { return GetParameterObjectCee(PropId.ENERGY_REGISTER_1); }
        }
        /// <summary>
        /// As with tariffs, registers 1 and 3 have [Obsolete] forms and registers 2 and 4 do not.
        /// All four are on ObjectCEE.
        /// </summary>
        public Parameter Energy2Parameter
        {
            get { return GetParameterObjectCee(PropId.ENERGY_REGISTER_2); }
        }
        [Obsolete]
        public IPropertyBase Energy3
        {
            get { return ObjectCEE[PropId.ENERGY_REGISTER_3]; }
        }
        public Parameter Energy3Parameter
        {
            get { return GetParameterObjectCee(PropId.ENERGY_REGISTER_3); }
        }
        public Parameter Energy4Parameter
        {
            get { return GetParameterObjectCee(PropId.ENERGY_REGISTER_4); }
        }
        public Parameter EnergySupportedParameter
        {
            get { return GetParameterObjectCee(PropId.ENERGY_REGISTER_SUPPORTED); }
        }
        public Parameter MaskChannelParameter
        {
            // MASK is read from ObjectCEE and is a different id from STATE_MASK, which
            // StateMaskParameter reads from Object.
            get { return GetParameterObjectCee(PropId.MASK); }
        }

        /// <summary>
        /// Gets or creates a parameter for a property of the meter object.
        /// </summary>
        private Parameter GetParameter(PropertyType propertyType)
        {
            // If Meter already holds a parameter of this type, that parameter is returned
            // whichever object it was added from. Only otherwise is Object used, as the target of
            // AddParameter.
            return GetParameterForType(Object, propertyType);
        }

        /// <summary>
        /// Gets or creates a parameter for a property of the accounting object.
        /// </summary>
        private Parameter GetParameterObjectCee(PropertyType propertyType) 
        {
            // When ObjectCEE is Object, this behaves exactly like GetParameter for the same type.
            return GetParameterForType(ObjectCEE, propertyType);
        }


        /// <summary>
        /// The fallback to ObjectCEE only happens when GetParameter returns null. Because
        /// GetParameterForType also creates parameters, the fallback is reached only if that
        /// creation yields null.
        /// </summary>
        private Parameter GetParameterAtAnyCost(PropertyType propertyType)
        {
            // Trace for SESSION_DURATION: if Meter already has a parameter of that type, the first
            // call returns it at once. If not, it is added on Object. Only when that add yields
            // null does the second call run, which repeats the Meter lookup and then adds on
            // ObjectCEE. If ObjectCEE is Object, the second attempt targets the same object.
            return GetParameter(propertyType) ?? GetParameterObjectCee(propertyType);
        }

        /// <summary>
        /// Возращает параметр заданоого счетчика согласно типу свойства
        /// </summary>
        /// <param name="object_">Объект</param>
        /// <param name="propertyType">Тип свойства объекта</param>
        /// <returns>Параметр заданного прибора</returns>
        private Parameter GetParameterForType(IObjectBase object_, PropertyType propertyType)
        {
            // Lookup is by property type only, with the default transform, and does not check the
            // object. A parameter already created for this type is therefore returned even if it
            // was added from the other object. Otherwise a new one is added on the given object,
            // so calling this getter can change the meter's parameter set.
            return Meter.GetParameter(propertyType, TypeTransformOfValue.Default) ??
                    Meter.AddParameter(object_, propertyType);
        }
    }
}
