using Melnoro.IKPBasis;
using Grid;
using System;
using Melnoro.Dictionary;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Strings;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Common.Maths;

namespace Melnoro.Model.KP.Channels
{
  /// <summary>
  /// Канал обмена по RS-485 с протолом Modbus.
  /// </summary>
  public class ChannelPU_Modbus : ChannelPU_RS
  {

    internal ChannelPU_Modbus(Controller controller, IObjectBase channel)
      : base(controller, channel)
    {
    }

    /// <summary>
    /// Формат квитка IEC.
    /// </summary>
    public IPropertyBase IECAckFormat
    {
      get { return Object[PropertyType.IECAckFormat]; }
    }

    /// <summary>
    /// Размер адреса IEC.
    /// </summary>
    public IPropertyBase IECObjAddrSize
    {
      get { return Object[PropertyType.IECObjAddrSize]; }
    }

    /// <summary>
    /// Логический подтип устройства.
    /// </summary>
    public Int32 LogicalSubtype
    {
      // Reads 0 when the subtype property has no stored value.
      get { return LogicalSubtypeProp.Get<Int32>( 0 ); }
      set { LogicalSubtypeProp.Set( value ); }
    }

    /// <summary>
    /// Свойство логического подтипа устройства.
    /// </summary>
    public IPropertyBase LogicalSubtypeProp
    {
      get { return Object[PropertyType.LogicalSubtype]; }
    }

    /// <summary>
    /// Проставлять текущее время в присылаемых метках.
    /// </summary>
    public Boolean TimestampCurr
    {
      // Getters with a literal default return it when the property is unset; changing a default
      // here alters every channel that never stored the value.
      get { return Object.Get( PropertyType.PROP_ADS_TIMESTAMP_CURR, true ); }
      set { Object.Set( PropertyType.PROP_ADS_TIMESTAMP_CURR, value ); }
    }

    /// <summary>
    /// Наличие SVA в заголовке телеграммы ТУ.
    /// </summary>
    public Boolean IECTitSVA
    {
      // Reads false when the property has no stored value.
      get { return IECTitSVAProp.Get<Boolean>( false ); }
      set { IECTitSVAProp.Set( value ); }
    }
    /// <summary>
    /// Свойство наличия SVA в заголовке телеграммы ТУ.
    /// </summary>
    public IPropertyBase IECTitSVAProp
    {
      get { return Object[PropertyType.IECTitSVA]; }
    }

    /// <summary>
    /// Подтверждать команду опроса.
    /// </summary>
    public Boolean ConfirmIC
    {
      get { return Object.Get( PropertyType.PROP_ADS_CONFIRM_ORDER, true ); }
      set { Object.Set( PropertyType.PROP_ADS_CONFIRM_ORDER, value ); }
    }

    /// <summary>
    /// Подтверждать команду синхронизации времени.
    /// </summary>
    public Boolean ConfirmCS
    {
      get { return Object.Get( PropertyType.PROP_ADS_CONFIRM_SYNC_TIME, true ); }
      set { Object.Set( PropertyType.PROP_ADS_CONFIRM_SYNC_TIME, value ); }
    }

    /// <summary>
    /// Подтверждать окончание группового опроса.
    /// </summary>
    public Boolean TerminateIC
    {
      get { return Object.Get( PropertyType.PROP_ADS_TERMINATE_IC, true ); }
      set { Object.Set( PropertyType.PROP_ADS_TERMINATE_IC, value ); }
    }

    /// <summary>
    /// Формировать сообщение о конце инициализации.
    /// </summary>
    public Boolean FormEI
    {
      get { return Object.Get( PropertyType.FormEI, true ); }
      set { Object.Set( PropertyType.FormEI, value ); }
    }

    /// <summary>
    /// Столб: Приоритетная опрашиваемость станции.
    /// </summary>
    public Boolean IECPrioPolicy
    {
      get
      {
        return Object.Get( PropertyType.IECPrioPolicy, false );
      }
      set
      {
        Object.Set( PropertyType.IECPrioPolicy, value );
      }
    }

    /// <summary>
    /// Определяет фоновый цикл опроса, мин.
    /// </summary>
    public IPropertyBase MinCycCycle
    {
      get { return Object[PropertyType.PROP_IEC_MIN_CYC_CYCLE]; }
    }

    /// <summary>
    /// Удаление накопленных данных при запуске.
    /// </summary>
    public Boolean ClearBufferData
    {
      get { return Object.Get( PropertyType.PROP_CLEAR_DATA_BUFFER, true ); }
      set { Object.Set( PropertyType.PROP_CLEAR_DATA_BUFFER, value ); }
    }

    /// <summary>
    /// Использование причин переходные состояния и неопределенные данные в сообщениях ГОСТ.
    /// </summary>
    public Boolean IECGOSTCOTs
    {
      // Reads false when unset, which matches the master default; a slave channel stores true on
      // role change.
      get { return IECGOSTCOTsProp.Get<Boolean>( false ); }
      set { IECGOSTCOTsProp.Set( value ); }
    }

    /// <summary>
    /// Свойство использование причин переходные состояния и неопределенные данные в сообщениях ГОСТ.
    /// </summary>
    public IPropertyBase IECGOSTCOTsProp
    {
      get { return Object[PropertyType.gost_cots]; }
    }

    /// <summary>
    /// Наличие формата метки 56_bit.
    /// </summary>
    public IPropertyBase EDT
    {
      get { return Object[PropertyType.EDT]; }
    }

    /// <summary>
    /// Причина запросов передачи в процессе фонового обмена.
    /// </summary>
    public Int32 BkScanCot
    {
      // Falls back to 2 when the property holds no value, matching the master default set on role
      // change.
      get { return BkScanCotProp.Get<Int32>( 2 ); }
      set { BkScanCotProp.Set( value ); }
    }

    /// <summary>
    /// Свойство причины запросов передачи в процессе фонового обмена.
    /// </summary>
    public IPropertyBase BkScanCotProp
    {
      get { return Object[PropertyType.PROP_IEC_BK_SCAN_COT]; }
    }

    /// <summary>
    /// Вывод в объекты с типами 27-28 бит значимости однопортовых модулей из значений бит PORT.
    /// </summary>
    public Boolean CP24
    {
      get { return Object.Get( PropertyType.PROP_ADS_CP24, false ); }
      set { Object.Set( PropertyType.PROP_ADS_CP24, value ); }
    }

    #region Overrided Base02 Methods

    /// <summary>
    /// Выполняется при создании нового объекта.
    /// </summary>
    public override void OnNewCreate()
    {
      // A new channel gets the defaults of its current role straight away, since no role change
      // has happened yet to apply them.
      OnChangeTypeServer( TypeServer );
    }


    /// <summary>
    /// Sets role-dependent defaults after the base class has handled the role change, so these
    /// values override anything the base set for the same properties.
    /// </summary>
    protected override void OnChangeTypeServer( TypeServer type )
    {
      base.OnChangeTypeServer( type );
      if ( type == TypeServer.Master )
      {
        // Master defaults: background scan cause 2, GOST causes off, current time stamped into
        // received labels.
        BkScanCot = 2;
        IECGOSTCOTs = false;
        TimestampCurr = true;
      }
      else
      {
        // Slave defaults are the inverse: cause 3, GOST causes on, no current-time stamping.
        BkScanCot = 3;
        IECGOSTCOTs = true;
        TimestampCurr = false;
      }
    }

    #endregion

  }

}
