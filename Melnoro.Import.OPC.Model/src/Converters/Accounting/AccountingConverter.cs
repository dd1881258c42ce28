/*
 * Turns one accounting meter from the source model into an OPC counter object, and gives callers
 * static tests that sort source objects into meters, meter agents and task devices. Convert first
 * checks the object with IsAccountingDevice in its strict mode, then with UsedDevice. Only if both
 * pass does it build the counter. CreateCounterObject fills the counter's own properties in
 * AddCounterProperties, then adds one property per recognised measure link and four energy channel
 * children in AddCounterMeasures. Every definition lookup goes through the Dictionary that
 * ConverterBase holds, and the object-building helpers (CreateObject, AddProperty) come from that
 * base as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.CEE;
using Melnoro.ImportExport;
using Grid;

namespace Melnoro.Import.OPC.Model.Converters.Accounting
{
  internal class AccountingConverter : ConverterBase, IObjectConverter
  {
    /// <summary>
    /// The {0:D3} slot zero-pads a number to three digits, so 7 is written as 007.
    /// </summary>
    private const string CounterNameTemplate = "Счетчик_{0:D3}";
    /// <summary>
    /// IsAccountingTSTIIObject rejects every object whose definition id differs from this one.
    /// </summary>
    private const int TstiiModuleDefinitionId = 200127;

    public AccountingConverter(IDictionary dictionary, bool scada)
      : base(dictionary, scada)
    {
    }

    /// <summary>
    /// Returns null rather than an empty sequence when the object is not a used accounting device,
    /// so callers must test for null. On success it returns an array with exactly one counter. The
    /// controller is only checked for null and is not used otherwise.
    /// </summary>
    public IEnumerable<OpcObject> Convert(SmallObject controller, SmallObject @object)
    {
      if (controller == null)
        throw new ArgumentNullException(nameof(controller));
      if (@object == null)
        throw new ArgumentNullException(nameof(@object));

      // With onlyFromBase true, only the Fkp tag on the definition qualifies the object. A device
      // that has just the DATA_CHART capability is rejected here, even though UsedDevice would
      // accept it.
      if (!IsAccountingDevice(@object, Dictionary, true))
        return null;
      // A device flagged NoImp passes this check even when its Used flag is false.
      if (!UsedDevice(@object, Dictionary))
        return null;

      return new[] {CreateCounterObject(@object)};
    }

    /// <summary>
    /// Safe to call with null. It is true only for the one definition id and when Nonprod is set; a
    /// missing Nonprod reads as false.
    /// </summary>
    public static bool IsAccountingTSTIIObject(SmallObject @object)
    {
      if (@object == null || @object.DefinitionId != TstiiModuleDefinitionId)
        return false;
      return @object.Get(PropertyHash.Nonprod, false);
    }

    public static bool IsAccountingAgent(SmallObject @object, IDictionary dictionary)
    {
      // Accepts only meter agents (the IU agent) that link to at least one accounting device, and the first such
      // device must itself be used.
      var objDef = dictionary.GetObjectByID(@object.DefinitionId);
      if (objDef is null || objDef.Type != ObjectType.ExhibitorDevice)
        return false;

      if (objDef.SubType.ID != (ObjectSubtype) GroupType.Asutp)
        return false;

      if (@object.Links == null)
        return false;

      var device = GetDevice(@object, dictionary);
      if (device == null)
        return false;

      return UsedDevice(device, dictionary);
    }

    /// <summary>
    /// Needs a Device-type definition with either the Fkp tag or the DATA_CHART capability, a
    /// station type of ASDU and a Tip accepted by IsKPR. Unlike IsAccountingDevice, a missing
    /// station type (Unknown) is rejected here.
    /// </summary>
    public static bool IsAnyTaskDevice(SmallObject @object, IDictionary dictionary)
    {
      var objDef = dictionary.GetObjectByID(@object.DefinitionId);

      var capabilities = @object.Get(PropertyHash.Capabilities, IU_Capabilities.None);
      var type = @object.Get(PropertyHash.Typestation, TypeStation.Unknown);

      // The property pattern also fails when the definition lookup returns null.
      if (objDef is { Type: ObjectType.Device })
        if (objDef.CheckTag(TagHash.Fkp) || capabilities.HasFlag(IU_Capabilities.DATA_CHART))
          return type == TypeStation.ASDU && IsKPR(@object);

      return false;
    }

    /// <summary>
    /// With onlyFromBase false, the Fkp tag or the DATA_CHART capability is enough. With true, only
    /// Fkp counts. Example: a device with DATA_CHART only and station type ASCUE passes in the
    /// default mode and fails in strict mode.
    /// </summary>
    public static bool IsAccountingDevice(SmallObject @object, IDictionary dictionary, bool onlyFromBase = false)
    {
      var objDef = dictionary.GetObjectByID(@object.DefinitionId);

      var capabilities = @object.Get(PropertyHash.Capabilities, IU_Capabilities.None);
      var type = @object.Get(PropertyHash.Typestation, TypeStation.Unknown);
      // Because && binds tighter than ||, this reads as (onlyFromBase and Fkp) or (not
      // onlyFromBase and (Fkp or DATA_CHART)).
      if (objDef is { Type: ObjectType.Device })
        if (onlyFromBase && objDef.CheckTag(TagHash.Fkp)
          || !onlyFromBase
               && (objDef.CheckTag(TagHash.Fkp)
                   || capabilities.HasFlag(IU_Capabilities.DATA_CHART)))
        {
          // A missing Typestation defaults to Unknown and is accepted; a set station type must be
          // ASCUE or ASDU.
          if (type == TypeStation.Unknown)
            return true;
          else
            return type == TypeStation.ASCUE || type == TypeStation.ASDU;
        }

      return false;
    }
    /// <summary>
    /// True only for Tip RetranslatorIntensity or TransitiveSchems; a missing Tip reads as None and
    /// fails.
    /// </summary>
    private static bool IsKPR(SmallObject @object)
    {
      var typeDevice = @object.Get(PropertyHash.Tip, TypeIU.None);

      return typeDevice == TypeIU.RetranslatorIntensity || typeDevice == TypeIU.TransitiveSchems;
    }

    /// <summary>
    /// NoImp short-circuits to true without any type check. Otherwise the device needs Used and
    /// must pass IsAccountingDevice in its default, looser mode.
    /// </summary>
    private static bool UsedDevice(SmallObject device, IDictionary dictionary)
    {
      if (device.Get(PropertyHash.NoImp, false))
        return true;
      return device.Get(PropertyHash.Used, false) && IsAccountingDevice(device, dictionary);
    }

    /// <summary>
    /// Scans link targets in link order and returns the first one that passes IsAccountingDevice in
    /// default mode, or null when there are no links or no match.
    /// </summary>
    private static SmallObject GetDevice(SmallObject @object, IDictionary dictionary)
    {
      if (@object.Links != null)
        foreach (var device in @object.Links.Select(l => l.To))
          if (IsAccountingDevice(device, dictionary))
            return device;

      return null;
    }

    /// <summary>
    /// The counter is created with number -1. Its properties are added before its measures, so the
    /// energy channel children are attached last.
    /// </summary>
    private OpcObject CreateCounterObject(SmallObject counter)
    {
      var counterObject = CreateObject(OPCBase.ObjectType.IU, (short) CharType.UO_UCHET_CHANNEL, -1, CounterNameTemplate);
      AddCounterProperties(counterObject, counter);
      AddCounterMeasures(counterObject, counter);

      return counterObject;
    }

    /// <summary>
    /// For each link target whose definition is INOUT and carries the Fkp tag, the definition's
    /// PinNumUchet value picks one matching UCHET counter property, added with value 0. Links whose
    /// definition is missing or has another type, and unlisted pin values, add nothing.
    /// </summary>
    private void AddCounterMeasures(OpcObject counterObject, SmallObject counter)
    {
      // Returning here also skips the four energy channels, so a counter without links has no
      // channel children.
      if (counter.Links == null)
        return;

      foreach (var measure in counter.Links.Select(l => l.To))
      {
        var measureDef = Dictionary.GetObjectByID(measure.DefinitionId);
        if (measureDef is null || measureDef.Type != ObjectType.INOUT)
          continue;
        if (!measureDef.CheckTag(TagHash.Fkp))
          continue;

        switch (measureDef.Get(PropertyHash.PinNumUchet, PinnumUchet.None))
        {
          case PinnumUchet.ENERGY_ACT_WIN:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_ENERGY_ACT_WIN, ImportAction.Add);
            break;
          case PinnumUchet.ENERGY_REACT_WIN:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_ENERGY_REACT_WIN, ImportAction.Add);
            break;
          case PinnumUchet.ENERGY_ACT_WOUT:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_ENERGY_ACT_WOUT, ImportAction.Add);
            break;
          case PinnumUchet.ENERGY_REACT_WOUT:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_ENERGY_REACT_WOUT, ImportAction.Add);
            break;
          case PinnumUchet.HOUR_VALUE_DT_STANDARD:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_HOUR_VALUE_DT_STANDARD, ImportAction.Add);
            break;
          case PinnumUchet.HOUR_VALUE_DT_MSK:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_HOUR_VALUE_DT_MSK, ImportAction.Add);
            break;
          case PinnumUchet.HOUR_VALUE_DT_KMNT:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_HOUR_VALUE_DT_KMNT, ImportAction.Add);
            break;
          case PinnumUchet.ENERGY_HOUR_ACT_WOUT:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_HOUR_ENERGY_ACT_WOUT, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_PLUS:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_PLUS, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_PLUS_START_TIME:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_PLUS_START_TIME, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_PLUS_STOP_TIME:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_PLUS_STOP_TIME, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_MINUS:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_MINUS, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_MINUS_START_TIME:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_MINUS_START_TIME, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_MINUS_STOP_TIME:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_MINUS_STOP_TIME, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_GEN:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_GEN, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_GEN_START_TIME:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_GEN_START_TIME, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_GEN_STOP_TIME:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_GEN_STOP_TIME, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_CONS:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_CONS, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_CONS_START_TIME:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_CONS_START_TIME, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_CONS_STOP_TIME:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_CONS_STOP_TIME, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_PLUS_DAY:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_PLUS_DAY, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_PLUS_START_TIME_DAY:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_PLUS_START_TIME_DAY, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_PLUS_STOP_TIME_DAY:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_PLUS_STOP_TIME_DAY, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_MINUS_DAY:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_MINUS_DAY, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_MINUS_START_TIME_DAY:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_MINUS_START_TIME_DAY, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_MINUS_STOP_TIME_DAY:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_MINUS_STOP_TIME_DAY, ImportAction.Add);
            break;
          case PinnumUchet.P_MAX_GEN_DAY:
            AddProperty(counterObject, 0, OPCBase.PropertyType.UCHET_P_MAX_GEN_DAY, ImportAction.Add);
            break;
          // Nothing follows the switch inside the loop, so continue acts the same as break here.
          default:
            continue;
        }
      }

      // Channels 1 to 4 are always added once Links is non-null, even when no measure matched.
      AddCounterEnergyChannel(counterObject, 1);
      AddCounterEnergyChannel(counterObject, 2);
      AddCounterEnergyChannel(counterObject, 3);
      AddCounterEnergyChannel(counterObject, 4);
    }

    /// <summary>
    /// Reads the channel definition only for its PrintName and throws InvalidOperationException if
    /// the plugin dictionary lacks it. Example: PrintName X with number 3 gives the name X_03.
    /// </summary>
    private void AddCounterEnergyChannel(OpcObject counterObject, short number)
    {
      var definition = Dictionary.PluginsDictionary.GetObjectByType(OPCBase.ObjectType.IU, (short) CharType.IU_UCHET_CNL_ENERGY);
      if (definition == null)
        throw new InvalidOperationException(string.Format(NotFoundedOpcDefinitionMsg, OPCBase.ObjectType.IU, (int) CharType.IU_UCHET_CNL_ENERGY));
      var counterChannelObject = CreateObject(OPCBase.ObjectType.IU, (short) CharType.IU_UCHET_CNL_ENERGY, number, $"{definition.PrintName}_{number:D2}");

      // Both time bounds get the same fixed value, and the increment and every counter state field
      // start at zero.
      AddProperty(counterChannelObject, new DateTime(2015, 1, 1), OPCBase.PropertyType.TIME_BASE, ImportAction.Add);
      AddProperty(counterChannelObject, new DateTime(2015, 1, 1), OPCBase.PropertyType.TIME_END, ImportAction.Add);
      AddProperty(counterChannelObject, 0, OPCBase.PropertyType.TIME_INCREMENT, ImportAction.Add);
      AddProperty(counterChannelObject, 0, OPCBase.PropertyType.UO_UCHET_INIT_STATE, ImportAction.Add);
      AddProperty(counterChannelObject, 0, OPCBase.PropertyType.UO_UCHET_BASE_ID, ImportAction.Add);
      AddProperty(counterChannelObject, 0, OPCBase.PropertyType.UO_UCHET_INIT_VALUE, ImportAction.Add);
      AddProperty(counterChannelObject, 0, OPCBase.PropertyType.UO_UCHET_LAST_VALUE, ImportAction.Add);
      AddProperty(counterChannelObject, 0, OPCBase.PropertyType.UO_UCHET_DIRECT, ImportAction.Add);

      // The child is attached only after all its properties are set.
      counterObject.Add(counterChannelObject);
    }

    /// <summary>
    /// Adds fixed defaults first, then copies the address, place and pickup number from the device,
    /// then derives the two transformation coefficients and the model fields.
    /// </summary>
    private void AddCounterProperties(OpcObject counterObject, SmallObject counter)
    {
      // The device's Place value is used twice: raw here with ImportAction.None, and again as
      // CAPTION with Replace in the loop below.
      AddProperty(counterObject, OPCBase.PropertyType.UO_UCHET_MSC_TIME, counter[PropertyHash.Place], ImportAction.None);
      AddProperty(counterObject, 3039, OPCBase.PropertyType.UO_UCHET_MSC_DATE, ImportAction.None);
      AddProperty(counterObject, OPCBase.PropertyType.UO_UCHET_DAYS_BASE, ImportAction.Add);
      AddProperty(counterObject, OPCBase.PropertyType.UO_SYS_USE_TIME_CHANGE, ImportAction.Add);
      // Added here without a value; the PickupNum case below adds it again with the device value
      // when the device has that property.
      AddProperty(counterObject, OPCBase.PropertyType.UO_UCHET_PSW_SET_LEVEL1, ImportAction.Add);
      AddProperty(counterObject, 0, OPCBase.PropertyType.UO_UCHET_ERROR_COUNT, ImportAction.Replace);

      // All four factors start at 1.0. A non-numeric value keeps 1.0, and a value of zero or less
      // is forced to 1.0, so neither division below can divide by zero.
      var meterionLibraryMeter = 1.0;
      var meterionLibraryTransformation = 1.0;
      var importPo = 1.0;
      var importTt = 1.0;
      foreach (var deviceProperty in counter.Properties)
      {
        // The raw value is turned into text and parsed with double.TryParse, which uses the
        // current culture's number format.
        var isValueNumber = double.TryParse(deviceProperty.GetRawValue().ToString(), out var deviceValueDouble);
        switch (deviceProperty.Type)
        {
          case PropertyHash.Addr:
            AddProperty(counterObject, OPCBase.PropertyType.UO_UCHET_ADDRESS, deviceProperty,
  ImportAction.Replace);
            break;
          case PropertyHash.Place:
            AddProperty(counterObject, OPCBase.PropertyType.CAPTION, deviceProperty,
ImportAction.Replace);
            break;
          case PropertyHash.PickupNum:
            AddProperty(counterObject, OPCBase.PropertyType.UO_UCHET_PSW_SET_LEVEL1,
              deviceProperty, ImportAction.Add);
            break;

          case PropertyHash.Iminld:
            if (isValueNumber)
              meterionLibraryMeter = deviceValueDouble <= 0.0 ? 1.0 : deviceValueDouble;
            break;
          case PropertyHash.Uminld:
            if (isValueNumber)
              meterionLibraryTransformation = deviceValueDouble <= 0.0 ? 1.0 : deviceValueDouble;
            break;
          case PropertyHash.I:
            if (isValueNumber)
              importPo = deviceValueDouble <= 0.0 ? 1.0 : deviceValueDouble;
            break;
          case PropertyHash.U:
            if (isValueNumber)
              importTt = deviceValueDouble <= 0.0 ? 1.0 : deviceValueDouble;
            break;
        }
      }

      // Example: Iminld 600 and Uminld 5 give coefTt 120; I 10 and U 0.1 give coefTnHn 100.
      var coefTt = meterionLibraryTransformation > 0 ? meterionLibraryMeter / meterionLibraryTransformation : 1.0;
      var coefTnHn = importTt > 0 ? importPo / importTt : 1.0;

      AddProperty(counterObject, coefTt, OPCBase.PropertyType.UO_UCHET_MI_COEF_TT, ImportAction.Replace);
      AddProperty(counterObject, coefTnHn, OPCBase.PropertyType.UO_UCHET_MI_COEF_TN, ImportAction.Replace);

      // The device's definition supplies the model name written below.
      var importDevice = Dictionary.GetObjectByID(counter.DefinitionId);

      AddPropertyStringEmpty(counterObject, counter, PropertyHash.SerialNum,
        OPCBase.PropertyType.MODULE_IDN);
      AddProperty(counterObject, 5000, OPCBase.PropertyType.UO_UCHET_MI_MODEL_ID, ImportAction.Add);
      // The meter type comes from the device's TemplateCsv and is stored as its integer value.
      var type = ConvertTypeMeter(counter);
      AddProperty(counterObject, (int) type, OPCBase.PropertyType.UO_UCHET_MI_TYPE,
      ImportAction.Replace);
      AddProperty(counterObject, importDevice.Name, OPCBase.PropertyType.MI_MODEL_NAME, ImportAction.Replace);
      AddProperty(counterObject, false, OPCBase.PropertyType.UO_UCHET_SUP_CMI, ImportAction.Add);
      AddProperty(counterObject, 0, OPCBase.PropertyType.UO_UCHET_BAN_EN_BASE, ImportAction.Add);
      AddProperty(counterObject, 0, OPCBase.PropertyType.UO_UCHET_COEF_DIRECT, ImportAction.Add);
      AddProperty(counterObject, OPCBase.PropertyType.UO_UCHET_MI_PORT, ImportAction.Add);
      AddProperty(counterObject, OPCBase.PropertyType.UO_UCHET_MI_SPEED, ImportAction.Add);
      AddProperty(counterObject, OPCBase.PropertyType.UO_UCHET_MI_PARITY, ImportAction.Add);
    }

    /// <summary>
    /// Delegates entirely to ExtensionCee.TypeCeeByTemplateCsv with the source device's
    /// TemplateCsv.
    /// </summary>
    private TypeCEE ConvertTypeMeter(SmallObject srcDevice)
    {
      return ExtensionCee.TypeCeeByTemplateCsv(srcDevice.TemplateCsv);
    }
  }
}
