using System;
using System.ComponentModel;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Command;
using Grid;
using Melnoro.ViewModel.Messages;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Channels;
using Melnoro.Strings.Properties;
using Melnoro.IKPBasis.KP;
using Melnoro.ViewModel.Main;

namespace Melnoro.ViewModel.PageViewModels.CommonSettings
{
  /// <summary>
  /// Отображение общей информации о контроллере источнике
  /// </summary>
  public class CommonInformationViewModel : PageViewModel
  {
    /// <summary>
    /// Разделитель в имени
    /// </summary>
    private const string NameDelimeter = " ";
    
    /// <summary>
    /// Конструктор модели
    /// </summary>
    public CommonInformationViewModel(Controller controller)
    {
      Controller = controller;
      Title = Resources.CommonInformation;
      Init();
    }
    
    /// <summary>
    /// Инициализация
    /// </summary>
    private void Init()
    {
      if (Controller != null)
      {
        Controller.ChangedOSType += Controller_ChangedOSType;
      }
      // Событие изменения общего состояния контроллера в базе
      var agIEC = Controller.Agent as AgentControllerIEC;
      if (agIEC != null)
      {
        if (agIEC.CommonStatusMain != null)
          agIEC.CommonStatusMain.CommonStatusChanged += AgIEC_CommonStatusChanged;
        if (agIEC.CommonStatusReserve != null)
          agIEC.CommonStatusReserve.CommonStatusChanged += AgIEC_CommonStatusChanged;
      }
      // Подписка на изменения свойств
      if (Controller != null)
        Controller.PropertyChanged += Controller_PropertyChanged;
      // Config is subscribed once, here, so replacing Controller.Config later leaves this page
      // listening to the old instance.
      if (Controller.Config != null)
        Controller.Config.PropertyChanged += Config_PropertyChanged;
    }
    
    private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The "ControllerConfig" prefix turns a Config property name into the name of this page's
      // matching property. For example, Config.FactoryID becomes ControllerConfigFactoryID. A
      // Config property without a same-named page property raises a notification that nothing
      // binds to.
      var name = "ControllerConfig" + e.PropertyName;
      RaisePropertyChanged(name);
    }
    
    private void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The "Controller" prefix maps a Controller property name to this page's property. For
      // example, Name becomes ControllerName, and Type becomes ControllerType.
      var name = "Controller" + e.PropertyName;
      RaisePropertyChanged(name);
    }
    
    #region Интерфейс  PageViewModel
    
    /// <summary>
    /// Идентификатор страницы
    /// </summary>
      internal override PageID ID
    {
      get
      {
        return PageID.CommonInformation;
      }
    }
    #region Навигация из закладки "Связи" других закладок
    
    /// <summary>
    /// Отобразить в текущей инициализации
    /// </summary>
    public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
    {
      
    }
    #endregion
    #region Функция страницы
    
    /// <summary>
    /// Функция, поддерживаемая страницей (панелью быстрой работы)
    /// </summary>
    public override TagID Function
    {
      // The page reports the default TagID, so FunctionSupported returns true only for the default
      // value.
      get { return default(TagID); }
    }
    /// <summary>
    /// Поддержка функции, определяемой идентификатором
    /// </summary>
    public override bool FunctionSupported(TagID tagID = default(TagID))
    {
      return tagID == Function;
    }
    #endregion Функция страницы

    /// <summary>
    /// Освобождение ресурсов
    /// </summary>
    public override void Dispose()
    {
      // The unsubscriptions mirror Init step by step. They have to reach the same CommonStatus and
      // Config objects that were subscribed, or the handlers keep this page alive.
      base.Dispose();
      if (Controller != null)
      {
        Controller.ChangedOSType -= Controller_ChangedOSType;
      }
      // Событие изменения общего состояния контроллера в базе
      var agIEC = Controller.Agent as AgentControllerIEC;
      if (agIEC != null)
      {
        if (agIEC.CommonStatusMain != null)
          agIEC.CommonStatusMain.CommonStatusChanged -= AgIEC_CommonStatusChanged;
        if (agIEC.CommonStatusReserve != null)
          agIEC.CommonStatusReserve.CommonStatusChanged -= AgIEC_CommonStatusChanged;
      }
      // Отписка от изменений свойств
      if (Controller != null)
        Controller.PropertyChanged -= Controller_PropertyChanged;
      if (Controller.Config != null)
        Controller.Config.PropertyChanged -= Config_PropertyChanged;
    }

    /// <summary>
    /// Обновить данные (перечитать)
    /// </summary>
    public override void Refresh()
    {
      base.Refresh();
      // OnLinux and the selected kit feed many of the properties below. Because of that, every
      // derived property is raised here again rather than relying on individual change events.
      RaisePropertyChanged(() => OnLinux);
      RaisePropertyChanged(() => OnQNX);
      RaisePropertyChanged(() => IsCommonStatusVisible);
      RaisePropertyChanged(() => ControllerName);
      RaisePropertyChanged(() => ControllerType);
      RaisePropertyChanged(() => ControllerDeviceAddress);
      RaisePropertyChanged(() => ControllerDiskFullMB);
      RaisePropertyChanged(() => ControllerDiskFreeMB);
      RaisePropertyChanged(() => ControllerConfigFactoryID);
      RaisePropertyChanged(() => ControllerConfigCodeID);
      RaisePropertyChanged(() => ControllerConfigMACAddress);
      RaisePropertyChanged(() => IsVisibleMACAddress2);
      RaisePropertyChanged(() => ControllerConfigMACAddress2);
      RaisePropertyChanged(() => IsVisibleMACAddress3);
      RaisePropertyChanged(() => ControllerConfigMACAddress3);
      RaisePropertyChanged(() => ControllerConfigMD5_PO);
      RaisePropertyChanged(() => Modification);
      RaisePropertyChanged(() => VersionOSValnevia);
      RaisePropertyChanged(() => VersionOSValneviaVisible);
      RaisePropertyChanged(() => StructPO);
      RaisePropertyChanged(() => StructPOVisible);
      RaisePropertyChanged(() => DeviceAddressVisible);
      RaisePropertyChanged(() => IsHotReserveActive);
      RaisePropertyChanged(() => SerialNumberVisible);
      RaisePropertyChanged(() => SerialNumberForSelectedKit);
      RaisePropertyChanged(() => HotReserveNumberTextForSelectedKit);
      RaisePropertyChanged(() => ChannelState1);
      RaisePropertyChanged(() => ChannelState2);
      RaisePropertyChanged(() => ChannelState3);
      RaisePropertyChanged(() => ChannelState4);
      RaisePropertyChanged(() => ChannelState5);
      RaisePropertyChanged(() => ChannelState6);
      RaisePropertyChanged(() => ChannelState7);
      RaisePropertyChanged(() => ChannelState8);
      RaisePropertyChanged(() => SourceTMConfigurationInfo);
      RaisePropertyChanged(() => MemoryCapacityForKPRDataStorageDepthInDay);
      RaisePropertyChanged(() => MemoryCapacityForKPRDataStorageDepthInYear);
      RaisePropertyChanged(() => MemoryCapacityForEventLog);
      RaisePropertyChanged(() => MemoryCapacityForTimeSyncEventLog);
      RaisePropertyChanged(() => MemoryCapacityForEventQueues);
      // The common status block is raised separately because it is also refreshed by status and
      // OS-type events without a full Refresh.
      RefreshCommonStatusData();
    }
    #endregion Интерфейс  PageViewModel

    #region Свойства
    
    /// <summary>
    /// Имя
    /// </summary>
    public string ControllerName
    {
      get { return Controller.Name; }
    }
    
    /// <summary>
    /// Тип
    /// </summary>
    public string ControllerType
    {
      get { return Controller.Type; }
    }
    
    /// <summary>
    /// Сетевой (системный) адрес Модуля КП
    /// </summary>
    public int ControllerDeviceAddress
    {
      get { return Controller.DeviceAddress; }
    }

    /// <summary>
    /// Объем памяти устройства (Мегабайт)
    /// </summary>
    public string ControllerDiskFullMB
    {
      // On Linux the sizes come from the controller's disk. Otherwise they come from Storage. The
      // two sources can differ, so both are only ever read through this switch.
      get { return OnLinux ? Controller.DiskFullMB : Controller.Storage.MemoryTotalMB; }
    }
    
    /// <summary>
    /// Свободно памяти устройства (Мегабайт)
    /// </summary>
    public string ControllerDiskFreeMB
    {
      get { return OnLinux ? Controller.DiskFreeMB : Controller.Storage.MemoryFreeMB; }
    }
    
    /// <summary>
    /// Конфигурация - идентификатор предприятия-изготовителя
    /// </summary>
    public string ControllerConfigFactoryID
    {
      get { return Controller.Config.FactoryID; }
    }
    
    /// <summary>
    /// Конфигурация - код идентификатора
    /// </summary>
    public string ControllerConfigCodeID
    {
      get { return Controller.Config.CodeID; }
    }
    
    /// <summary>
    /// MAC-адрес (Конфигурации)
    /// </summary>
    public string ControllerConfigMACAddress
    {
      get
      {
        // The MAC address, the serial number and the kit number follow the kit selected in the
        // controllers list. Main is assumed whenever the reserve kit is not selected.
        return IsSelectedMainKit
          ? Controller.Config.MACAddress
          : Controller.Config.MACAddressReserveDevice;
      }
    }
    
    /// <summary>
    /// Отображение MAC-адреса2 (нужно только для Модуля КП-УСВ)
    /// </summary>
    public bool IsVisibleMACAddress2
    {
      get { return Controller.Config.IsLAN2Available; }
    }
    
    /// <summary>
    /// MAC-адрес2 (Конфигурации)
    /// </summary>
    public string ControllerConfigMACAddress2
    {
      get { return IsSelectedMainKit
          ? Controller.Config.MACAddress2
          : Controller.Config.MACAddress2ReserveDevice;
      }
    }
    
    /// <summary>
    /// Отображение MAC-адреса3 (нужно только для Модуля КП-УСВ)
    /// </summary>
    public bool IsVisibleMACAddress3
    {
      get { return Controller.Config.IsLAN3Available; }
    }
    
    /// <summary>
    /// MAC-адрес3 (Конфигурации)
    /// </summary>
    public string ControllerConfigMACAddress3
    {
      get { return IsSelectedMainKit
          ? Controller.Config.MACAddress3
          : Controller.Config.MACAddress3ReserveDevice;
      }
    }
    
    /// <summary>
    /// Конфигурация - контрольная сумма
    /// </summary>
    public string ControllerConfigMD5_PO
    {
      get { return Controller.Config.MD5_PO; }
    }
    
    /// <summary>
    /// Отображение модификации
    /// </summary>
    public string Modification
    {
      get { return ModificationProp == null ? string.Empty : ModificationProp.Get<KP_Modif>().GetModifName(); }
    }

    /// <summary>
    /// Свойство модификации
    /// </summary>
    private IPropertyBase ModificationProp
    {
      get
      {
        // A missing source property and a statically defined one both hide the modification, so
        // neither is ever displayed.
        return Controller.Modification?.SourceProperty == null || Controller.Modification.SourceProperty.Definition.IsStaticDefinition()
          ? null
          : Controller.Modification?.SourceProperty;
      }
    }
    
    /// <summary>
    /// Отображение модификации
    /// </summary>
    public bool ModificationVisible
    {
      get { return ModificationProp != null; }
    }

    /// <summary>
    /// Версия встроенного ПО
    /// </summary>
    public string VersionOSValnevia
    {
      get { return Controller.VersionOSMir; }
    }
    
    /// <summary>
    /// Отображение версии встроенного ПО
    /// </summary>
    public bool VersionOSValneviaVisible
    {
      get { return !string.IsNullOrWhiteSpace(VersionOSValnevia); }
    }
    
    /// <summary>
    /// Тип струтктуры ПО
    /// </summary>
    public string StructPO
    {
      get { return Controller.Agent.GetSoftwareTypeName(); }
    }
    
    /// <summary>
    /// Отображение тип струтктуры ПО
    /// </summary>
    public bool StructPOVisible
    {
      get { return !string.IsNullOrEmpty(StructPO); }
    }

    /// <summary>
    /// Версия ПК "КПР2.0"
    /// </summary>
    public string KprSertVersion
    {
      get { return "1.F.655"; }
    }
    
    /// <summary>
    /// Отображение версии ПК "КПР2.0"
    /// </summary>
    public bool KprSertVersionVisible
    {
      get { return OnLinux; }
    }
    
    /// <summary>
    /// Отображение сетевого (системного) адреса устройства
    /// </summary>
    public bool DeviceAddressVisible
    {
      get
      {
        AgentControllerIEC agc;
        // The address is shown only for Linux IEC agents that use the 101/104 protocol.
        return Controller.OnLinux(out agc)
               && agc != null
               && agc.TypeProtocol == KP_Connect.V61870_101_104;
      }
    }
    
    /// <summary>
    /// Отображать ли на контроллере клиента
    /// </summary>
    public bool OnLinux
    {
      get { return Controller.OnLinux(); }
    }
    
    /// <summary>
    /// Отображать ли на контроллере сервера
    /// </summary>
    public bool OnQNX
    {
      get { return !OnLinux; }
    }
    
    /// <summary>
    /// Резервный комплект включен?
    /// </summary>
    public bool IsHotReserveActive
    {
      get
      {
        return Controller.SupportHotReserveOnLinux()
          && Controller.HotReserveActive;
      }
    }
    
    /// <summary>
    /// Текст с номером Основного или Резервного комплекта для SelectedKit
    /// </summary>
    public string HotReserveNumberTextForSelectedKit
    {
      get { return string.Format("{0} {1}", global::Common.Strings.Properties.Resources.Number, HotReserveNumberForSelectedKit); }
    }
    
    /// <summary>
    /// Номер Основного или Резервного комплекта для SelectedKit
    /// </summary>
    public int HotReserveNumberForSelectedKit
    {
      get
      {
        HotReserveConfig hrc;
        // Without a hot-reserve configuration the kit number is always 1.
        if (!Controller.HotReserveAvailable(out hrc))
          return 1;
        return IsSelectedMainKit
          ? (int)hrc.HotReserveNumber
          : (int)hrc.HotReserveSecondNumber;
      }
    }
    
    /// <summary>
    /// Отображать заводской номер в текущей закладке
    /// </summary>
    public bool SerialNumberVisible
    {
      get { return Controller.SupportSerialNumber(); }
    }
    
    /// <summary>
    /// Заводской номер для SelectedKit
    /// </summary>
    public string SerialNumberForSelectedKit
    {
      // The reserve kit's serial number is used only when hot reserve is supported on Linux, is
      // active, has a configuration, and the reserve kit is selected. In every other case the
      // controller's own SerialNumber is shown.
      get { return Controller.SupportHotReserveOnLinux() && Controller.HotReserveActive && Controller.HotReserveAvailable(out var hrc) && IsSelectedReserveKit
          ? hrc.SerialNumberSecondDevice
          : Controller.SerialNumber;
      }
    }

    /// <summary>
    /// IsSelectedMainKit
    /// </summary>
    public bool IsSelectedMainKit
    {
      get { return !IsSelectedReserveKit; }
    }

    /// <summary>
    /// IsSelectedReserveKit
    /// </summary>
    public bool IsSelectedReserveKit
    {
      // This reads the selection from the shared ControllersListViewModel on every call. It is not
      // cached, so it always reflects the current selection.
      get { return this.Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(Controller.Agent); }
    }
    /// <summary>
    /// Состояние Канал 1
    /// </summary>
    public string ChannelState1
    {
      get
      {
        return GetChannelStateByNum(0);
      }
    }
    
    /// <summary>
    /// Состояние Канал 2
    /// </summary>
    public string ChannelState2
    {
      get
      {
        return GetChannelStateByNum(1);
      }
    }
    
    /// <summary>
    /// Состояние Канал 3
    /// </summary>
    public string ChannelState3
    {
      get
      {
        return GetChannelStateByNum(2);
      }
    }
    
    /// <summary>
    /// Состояние Канал 4
    /// </summary>
    public string ChannelState4
    {
      get
      {
        return GetChannelStateByNum(3);
      }
    }
    
    /// <summary>
    /// Состояние Канал 5
    /// </summary>
    public string ChannelState5
    {
      get
      {
        return GetChannelStateByNum(4);
      }
    }
    
    /// <summary>
    /// Состояние Канал 6
    /// </summary>
    public string ChannelState6
    {
      get
      {
        return GetChannelStateByNum(5);
      }
    }
    
    /// <summary>
    /// Состояние Канал 7
    /// </summary>
    public string ChannelState7
    {
      get
      {
        return GetChannelStateByNum(6);
      }
    }
    
    /// <summary>
    /// Состояние Канал 8
    /// </summary>
    public string ChannelState8
    {
      get
      {
        return GetChannelStateByNum(7);
      }
    }
    
    /// <summary>
    /// Сведения об источнике конфигурации ТМ
    /// </summary>
    public string SourceTMConfigurationInfo
    {
      get
      {
        return GetInformationAboutTMConfigurationSource();
      }
    }
    
    /// <summary>
    /// Показывать занятую память под хранение профилей
    /// </summary>
    public bool MemoryCapacityForKPRVisible
    {
      get { return (Controller as ControllerKPR01M)?.AccountingKP != null; }
    }

    /// <summary>
    /// Занято памяти под хранение профилей
    /// </summary>
    public string MemoryCapacityForKPRDataStorageDepthInDay
    {
      get
      {
        var kpr = Controller as ControllerKPR01M;
        return kpr?.AccountingKP == null
          ? string.Empty
          : GetMemoryCapacityFor("Объем памяти для профилей", 38904, kpr.AccountingKP.DataStorageDepthInDay);
      }
    }
    
    /// <summary>
    /// Занято памяти под хранение показаний
    /// </summary>
    public string MemoryCapacityForKPRDataStorageDepthInYear
    {
      get
      {
        var kpr = Controller as ControllerKPR01M;
        return kpr?.AccountingKP == null
          ? string.Empty
          : GetMemoryCapacityFor("Объем памяти для показаний", 83168, kpr.AccountingKP.DataStorageDepthInYear);
      }
    }
    
    /// <summary>
    /// Занято памяти под хранение событий
    /// </summary>
    public string MemoryCapacityForEventLog
    {
      get { return GetMemoryCapacityFor("Объем памяти для журнала событий", 20, Controller.Storage.EventLogRecordsCount); }
    }
    
    /// <summary>
    /// Занято памяти под хранение событий корр.врем
    /// </summary>
    public string MemoryCapacityForTimeSyncEventLog
    {
      get { return GetMemoryCapacityFor("Объем памяти для журнала корр. времени", 20, Controller.Storage.TimeSyncEventLogRecordsCount); }
    }

    /// <summary>
    /// Занято памяти под хранение очередей событий
    /// </summary>
    public string MemoryCapacityForEventQueues
    {
      get { return GetMemoryCapacityForEventQueues(); }
    }
    #endregion Свойства
    #region Данные критериального опроса
    
    /// <summary>
    /// Текущее состояние
    /// </summary>
    public ControllerCommonStatus CurrentStatus
    {
      get
      {
        // Status data exists only for Linux controllers that have an agent. It returns null
        // otherwise, and every status property below then falls back to false or an empty string.
        if (!Controller.OnLinux() || Controller?.Agent == null)
          return null;
        return IsSelectedReserveKit
          ? Controller.Agent.CommonStatusReserve
          : Controller.Agent.CommonStatusMain;
      }
    }
    /// <summary>
    /// Отображение сообщения
    /// </summary>
    public bool IsCommonStatusVisible
    {
      // The block is shown only when the controller supports common status and the selected kit
      // has actually reported a value.
      get { return Controller.IsSupportCommonStatusKP() && CurrentStatus != null && CurrentStatus.CommonStatus.HasValue; }
    }
    /// <summary>
    /// Наличие неисправностей
    /// </summary>
    public bool IsFaultsVisible
    {
      get { return CurrentStatus == null ? false : CurrentStatus.HasAnyFault; }
    }
    /// <summary>
    /// Неисправности радиочасов
    /// </summary>
    public bool IsFaultRadioClockVisible
    {
      get { return CurrentStatus == null ? false : CurrentStatus.HasFaultRadioClock; }
    }
    /// <summary>
    /// Неисправности NTP
    /// </summary>
    public bool IsFaultNTPVisible
    {
      get { return CurrentStatus == null ? false : CurrentStatus.HasFaultNTP; }
    }
    /// <summary>
    /// Критическая неисправность контроллера
    /// </summary>
    public bool IsCriticalFaultControllerVisible
    {
      get { return CurrentStatus == null ? false : CurrentStatus.HasCriticalFaultController; }
    }
    /// <summary>
    /// Ошибка при работе с файлами
    /// </summary>
    public bool IsFaultControllerFilesVisible
    {
      get { return CurrentStatus == null ? false : CurrentStatus.HasFaultControllerFiles; }
    }
    /// <summary>
    /// Ошибка при функционировании
    /// </summary>
    public bool IsFaultControllerFunctioningVisible
    {
      get { return CurrentStatus == null ? false : CurrentStatus.HasFaultControllerFunctioning; }
    }
    /// <summary>
    /// Неисправность настроек сети
    /// </summary>
    public bool IsFaultNetworkSettingsVisible
    {
      get { return CurrentStatus == null ? false : CurrentStatus.HasFaultNetworkSettings; }
    }
    /// <summary>
    /// Неисправности верхнего уровня
    /// </summary>
    public bool IsFaultTopLevelVisible
    {
      get { return CurrentStatus == null ? false : CurrentStatus.HasFaultTopLevel; }
    }
    /// <summary>
    /// Неисправность контроллера
    /// </summary>
    public bool IsFaultControllerVisible
    {
      get { return CurrentStatus == null ? false : CurrentStatus.HasFaultController; }
    }
    /// <summary>
    /// Неисправность уровня присоединения
    /// </summary>
    public bool IsFaultFieldLevelVisible
    {
      get { return CurrentStatus == null ? false : CurrentStatus.HasFaultFieldLevel; }
    }
    /// <summary>
    /// Дата общего состояния
    /// </summary>
    public string CurrentStateTime
    {
      get { return CurrentStatus == null ? string.Empty : CurrentStatus.CommonStatusDateTime.ToString(); }
    }
    /// <summary>
    /// Синхронизация времени устройства
    /// </summary>
    public string TimeSynchronization
    {
      get { return CurrentStatus == null ? string.Empty : CurrentStatus.TimeSynchronization.Description(); }
    }
    /// <summary>
    /// Статус контроллера
    /// </summary>
    public string ControllerStatus
    {
      get { return CurrentStatus == null ? string.Empty : CurrentStatus.Status.Description(); }
    }
    /// <summary>
    /// Номер горячего резерва для активного контроллера
    /// </summary>
    public string HotReserveNumberController
    {
      // Returns "2" when the active controller has the second number, and "1" otherwise.
      get { return CurrentStatus == null ? string.Empty : !CurrentStatus.IsControllerWithSecondNumber ? "1" : "2"; }
    }
    /// <summary>
    /// Роль для горячего резерва в организационной структуре
    /// </summary>
    public string HotReserveRole
    {
      get { return CurrentStatus == null ? string.Empty : !CurrentStatus.IsMainRole ? "Резервный" : "Основной"; }
    }
    /// <summary>
    /// Роль для горячего резерва вычисленнная в результате работы алгоритма
    /// функционирования горячего резерва
    /// </summary>
    public string HotReserveEstablishedRole
    {
      get { return CurrentStatus == null ? string.Empty : !CurrentStatus.IsMainEstablishedRole ? "Резервный" : "Основной"; }
    }
    /// <summary>
    /// Подключение радиочасы
    /// </summary>
    public bool ThereIsConnectedRadioClock
    {
      get { return CurrentStatus == null ? false : CurrentStatus.ThereIsConnectedRadioClock; }
    }
    /// <summary>
    /// Подключение ntp
    /// </summary>
    public bool ThereIsConnectedNTP
    {
      get { return CurrentStatus == null ? false : CurrentStatus.ThereIsConnectedNTP; }
    }
    /// <summary>
    /// Подключение к соседнему контроллеру
    /// </summary>
    public bool ThereIsConnectedNeighboringController
    {
      get { return CurrentStatus == null ? false : CurrentStatus.ThereIsConnectedNeighboringController; }
    }
    /// <summary>
    /// Два контроллера работают в паре
    /// </summary>
    public bool IsTwoControllersWorkInPairs
    {
      get { return CurrentStatus == null ? false : CurrentStatus.IsTwoControllersWorkInPairs; }
    }
    /// <summary>
    /// Учет выдается с устройства
    /// </summary>
    public bool IsDataTransferAllowed
    {
      get { return CurrentStatus == null ? false : CurrentStatus.IsDataTransferAllowed; }
    }
    /// <summary>
    /// Подключение к серверу сбора
    /// </summary>
    public bool AvailabilityConnectionWithServer
    {
      get { return CurrentStatus == null ? false : CurrentStatus.ThereIsConnectedServer; }
    }
    #endregion Данные критериального опроса
    
    #region Поля и методы
    
    /// <summary>
    /// Модель контроллера-источника
    /// </summary>
    public Controller Controller { get; private set; }

    /// <summary>
    /// Обработка чтения Конфигурации
    /// </summary>
    private void OnConfigReaded(ReadCompletedMessage obj)
    {
    }

    /// <summary>
    /// Состояние канала по номеру
    /// </summary>
    private string GetChannelStateByNum(int num)
    {
      var result = Resources.IsAbsent;
      if (Controller?.Channels?.Centers == null)
        return result;
      // Only the first center whose NumberSection equals num is used. num is zero-based, so
      // ChannelState1 asks for section 0. If no center matches, the result stays
      // Resources.IsAbsent.
      foreach (ChannelPU channelCenter in Controller?.Channels?.Centers)
      {
        if (channelCenter.NumberSection != num)
          continue;
        // The flag passed to TypeAndProtocol is true only on QNX and only for channels that are
        // not the Main type.
        var useher = OnQNX && channelCenter.TypeChannel != ProtocolChannelCommon.Main;
        result = channelCenter.Name + NameDelimeter;
        result += channelCenter.TypeAndProtocol(useher);
        return result;
      }
      return result;
    }
    
    /// <summary>
    /// Сведения о типе и источнике конфигурации
    /// </summary>
    private string GetInformationAboutTMConfigurationSource()
    {
      // Any configuration source other than Melnoro (this configurator) is shown as "Плагин". A non-blank plugin
      // version is appended through the name-and-version template.
      var result = Controller.TM_IU.ConfigurationSource == KP_ConfigurationSource.Melnoro ? "Конфигуратор" : "Плагин";
      var version = Controller.TM_IU.ConfigurationSourceOptions.GetPluginVersion();
      return string.IsNullOrWhiteSpace(version)
        ? result
        : string.Format(Resources.NameAndVersionTemplate, result, version);
    }

    /// <summary>
    /// Занято памяти под хранение очередей событий
    /// </summary>
    private string GetMemoryCapacityForEventQueues()
    {
      var countEventRecords = 0;
      // Centers that are not ChannelPU, or whose queue is inactive, add nothing. A null Centers
      // list leaves the count at 0, so the page shows 0% busy.
      Controller.Centers?.ForEach(center =>
                                  {
                                    var centerPu = center as ChannelPU;
                                    if (centerPu != null && centerPu.EventQueueActivity)
                                      countEventRecords += 2 * centerPu.EventQueueValue;
                                  });
      return GetMemoryCapacityFor("Объем памяти для очередей событий", 26, countEventRecords);
    }

    /// <summary>
    /// Занято памяти для указанного объекта
    /// </summary>
    private string GetMemoryCapacityFor(string name, int itemSize, int countItems)
    {
      var diskFull = Controller.DiskFull;
      // Both percentages are shares of Controller.DiskFull. With itemSize 20, 1000 records and
      // DiskFull 200000 the busy share is 20*1000/200000*100 = 10, shown as "10". The cast to
      // double comes before the division, so the result is not truncated to an integer. A DiskFull
      // of zero gives 0 for both shares instead of a division by zero.
      var percentBusy = diskFull == 0 ? 0 : (double) itemSize * countItems / diskFull * 100;
      var percentFree = diskFull == 0 ? 0 : Controller.DiskFree / (double) diskFull * 100;
      return string.Format(Resources.UsedMemoryAndFreeMemoryByTemplateTask, name, percentBusy.ToString("0.#"), percentFree.ToString("0.#"));
    }


    private void RefreshCommonStatusData()
    {
      RaisePropertyChanged(() => IsCommonStatusVisible);
      RaisePropertyChanged(() => ControllerStatus);
      RaisePropertyChanged(() => TimeSynchronization);
      RaisePropertyChanged(() => HotReserveRole);
      RaisePropertyChanged(() => HotReserveEstablishedRole);
      RaisePropertyChanged(() => HotReserveNumberController);
      RaisePropertyChanged(() => ThereIsConnectedRadioClock);
      RaisePropertyChanged(() => ThereIsConnectedNTP);
      RaisePropertyChanged(() => ThereIsConnectedNeighboringController);
      RaisePropertyChanged(() => IsTwoControllersWorkInPairs);
      RaisePropertyChanged(() => IsDataTransferAllowed);
      RaisePropertyChanged(() => AvailabilityConnectionWithServer);
      RaisePropertyChanged(() => CurrentStateTime);
      RaisePropertyChanged(() => IsFaultsVisible);
      RaisePropertyChanged(() => IsFaultRadioClockVisible);
      RaisePropertyChanged(() => IsFaultNTPVisible);
      RaisePropertyChanged(() => IsCriticalFaultControllerVisible);
      RaisePropertyChanged(() => IsFaultControllerFilesVisible);
      RaisePropertyChanged(() => IsFaultControllerFunctioningVisible);
      RaisePropertyChanged(() => IsFaultNetworkSettingsVisible);
      RaisePropertyChanged(() => IsFaultTopLevelVisible);
      RaisePropertyChanged(() => IsFaultControllerVisible);
      RaisePropertyChanged(() => IsFaultFieldLevelVisible);
    }
    #endregion Поля и методы

    /// <summary>
    /// Changing the OS type changes what CurrentStatus returns, so the status block has to be
    /// raised again.
    /// </summary>
    private void Controller_ChangedOSType(object sender, PropertyBaseChangedEventArg e)
    {
      RefreshCommonStatusData();
    }
    
    /// <summary>
    /// The main and reserve status events share this handler. Both refresh the whole block, because
    /// CurrentStatus chooses between them by the selected kit.
    /// </summary>
    private void AgIEC_CommonStatusChanged(object sender, ValueEventArg e)
    {
      RefreshCommonStatusData();
    }
}
}
