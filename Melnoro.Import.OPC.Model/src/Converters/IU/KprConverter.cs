namespace Melnoro.Import.OPC.Model.Converters.IU
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using OPCBase;
    using Melnoro.ImportExport;

    /// <summary>
    /// Конвертер для регистратора КПР
    /// </summary>
    internal class KprConverter : IuConverterBase, IObjectConverter
    {
        /// <summary>
        /// поддерживаемые подканалы по шаблонам конфигурации csv файлов
        /// </summary>
        private readonly string[] _supportedTemplatesCsv;

        #region Constructors

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="dictionary">Локальный словарь.</param>
        /// <param name="centerIndex">Номер ЦСОИ.</param>
        /// <param name="scada">Если true - при записи параметров будет использоваться поле 30863d</param>
        public KprConverter(Grid.IDictionary dictionary, int centerIndex, bool scada)
            : base(dictionary, centerIndex, scada)
        {
            // Template names are compared after ToUpper on the device's name, so each entry here
            // must be in upper case or it never matches.
            _supportedTemplatesCsv = new string[]  {"КПР_01", "КПР_01_МЭК104"};
        }
        #endregion
 
        /// <summary>
        /// Проверить канал устройства
        /// </summary>
        /// <param name="srcChannel">канал устройства</param>
        /// <returns>Если true - канал не является архивным</returns>
        protected override bool ConsistChannel(SmallObject srcChannel)
        {
            // A channel counts as a plain channel only when its group interface is not Archive;
            // every other interface type, including unknown ones, passes.
            return !(srcChannel.GroupInterface() == Melnoro.IKPBasis.KP.KP_InterfaceGroup.Archive);
        }

        /// <summary>
        /// Создание объектов для канала.
        /// Дополнительно добавляется группа Журналы ПКЭ и группа Конфигурация КПР
        /// </summary>
        /// <param name="srcDevice">устройство</param>
        /// <param name="deviceDefinition">дефиниция</param>
        /// <param name="srcChannel">канал устройства</param>
        /// <returns>Канал устройства</returns>
        protected override OpcObject CreateIu(SmallObject srcDevice, Grid.IObjectDefinition deviceDefinition, SmallObject srcChannel)
        {
            // When the base declines the channel it yields null, and then none of the KPR groups
            // below are built.
            OpcObject device = base.CreateIu(srcDevice, deviceDefinition, srcChannel);
            if (device == null) { return null; }

            // The groups are added in this order, so the event logs, commands, KPR configuration
            // and then oscillograms appear under the device in that sequence.
            AddPKEEventLogs(device);
            AddCommands(srcDevice, device);
            AddKprConfig(device);

            // The number 20 is passed straight to the shared oscillogram builder; this converter
            // uses it nowhere else.
            AddOscillograms(srcDevice, device, 20);
            return device;
        }

        /// <summary>
        ///   Добавление свойств устройства
        /// </summary>
        /// <param name="srcDevice">устройство</param>
        /// <param name="deviceDefinition">дефиниция</param>
        /// <param name="device">OPC объект устройства</param>
        protected override void AddDeviceProperties(SmallObject srcDevice, Grid.IObjectDefinition deviceDefinition, OpcObject device)
        {
            base.AddDeviceProperties(srcDevice, deviceDefinition, device);

            // Properties added with no value take what the dictionary supplies, while those given
            // a source value replace any existing one.
            AddProperty(device, PropertyType.PROP_ACTIONS_KPR_DEVICE, ImportAction.Add);

            AddProperty(device, PropertyType.SerialNumber, srcDevice[Grid.PropertyType.PROP_SERIAL], ImportAction.Replace);
            AddProperty(device, PropertyType.PROP_REGISTRATION_NUMBER_READ, srcDevice[Grid.PropertyType.PROP_REGISTRATION_NUMBER], ImportAction.Replace);

            AddProperty(device, PropertyType.PROP_DATA_EXCHANGE_PERIOD, ImportAction.Add);
            AddProperty(device, PropertyType.PROP_NOM_VALUES_U_AND_POWER, ImportAction.Add);
            AddProperty(device, PropertyType.PROP_NUMBER_MEASURE_REFERENCE, ImportAction.Add);
            AddProperty(device, PropertyType.PROP_CONFIG_TFR_T_COEFFS, ImportAction.Add);
            // The value 400 replaces any existing upload mode, so a re-import resets it even if it
            // was edited.
            AddProperty(device, 400, PropertyType.PROP_OSC_FILE_UPLOAD_MODE_KPR, ImportAction.Replace);
            // Added only when the dictionary defines this property for the device.
            AddPropertyIfExists(device, PropertyType.PROP_NOM_VALUES_I, ImportAction.Add);

            // The device must already be in DeviceVsChannel; this looks up its channel rather than
            // the channel passed to CreateIu.
            SmallObject channel = DeviceVsChannel[srcDevice];
            // This branch runs for archive-interface channels only, the same ones that
            // GetDeviceUserId maps to 128.
            if (!ConsistChannel(channel))
            {
                // Если проверяем резервирование и канал уникальный - добавлять старшинство.
                if (CheckingReserv && CheckingUniqueness && channel != null)
                {
                    // The null check on the channel covers only the priority; the logical number
                    // below still indexes the channel unguarded.
                    AddProperty(device, PropertyType.PROP_RESERV_PRIORITY, channel[Grid.PropertyType.Priority], ImportAction.Replace);
                }
                // Reserve state is set to 1 for every archive channel, whether or not reservation
                // is being checked.
                AddProperty(device, 1, PropertyType.PROP_RESERV_STATE, ImportAction.Add);
                AddProperty(device, PropertyType.PROP_LOGICAL_NUMBER, channel[Grid.PropertyType.PROP_Number], ImportAction.Replace);
            }
        }

        /// <summary>
        /// Добавление свойств точки измерения
        /// </summary>
        /// <param name="measure">точка измерения</param>
        /// <param name="measureDefinition">дефиниция</param>
        /// <param name="srcMeasure">исходная точка измерения</param>
        protected override void AddMeasureProperties(
            OpcObject measure, Grid.IObjectDefinition measureDefinition, SmallObject srcMeasure)
        {
            base.AddMeasureProperties(measure, measureDefinition, srcMeasure);

            // для канала и для Журнала событий используется разные параметры

            if (measureDefinition.ToString() == "Журналы.События")
            {
                // For the event log definition the logical number is taken from the source's
                // logical number; every other measure uses its ordinal number.
                AddProperty(measure, PropertyType.PROP_LOG_NUM_SP, srcMeasure[Grid.PropertyType.PROP_LOGICAL_NUMBER], ImportAction.Replace);    //#7014
            }
            else
            {
                AddProperty(measure, PropertyType.PROP_LOG_NUM_SP, srcMeasure[Grid.PropertyType.PROP_Number], ImportAction.Replace);        //#7014
            }

            // The switch goes on the UserID of the created measure's definition, not on
            // measureDefinition; UserIDs not listed add nothing more.
            switch (measure.Definition.UserID)
            {
               case 13:
                    AddProperty(measure, PropertyType.PROP_IMPULSE, ImportAction.Add);
                    AddProperty(measure, 8, PropertyType.PROP_TYPE_KPR, ImportAction.Add);
                    break;
                case 29:
                    // The source dead zone, 0.0 when absent, is written into the dead-zone property.
                    AddProperty(measure, srcMeasure.Get<double>(Grid.PropertyType.PROP_DEADZONE, 0.0d), PropertyType.AbsoluteDeviation, ImportAction.Replace);                                 // ПАРНАДЗН   7525     
                    break;
            }
        }

        /// <summary>
        /// Сформировать свойства подключения устройства
        /// </summary>
        /// <param name="srcDevice">Устройство</param>
        /// <param name="deviceDefinition">Дефиниция</param>
        /// <param name="srcChannel">Канал</param>
        /// <returns>UserID для нового устройства</returns>
        protected override short GetDeviceUserId(SmallObject srcDevice, Grid.IObjectDefinition deviceDefinition, SmallObject srcChannel)
        {
            // Plain channels get device UserID 43 and archive channels get 128; this must agree
            // with the branch in AddDeviceProperties.
            return (short)(ConsistChannel(srcChannel) ? 43 : 128);
        }

        /// <summary>
        /// Добавление свойств в группу Прочие(конфигурация)
        /// </summary>
        /// <param name="srcDevice">Устройство по которому добавляется конфигурация</param>
        /// <param name="device">OPC объект устройства</param>
        /// <param name="config">OPC объект конфигурации</param>
        protected override void AddConfigProperties(SmallObject srcDevice, OpcObject device, OpcObject config)
        {
            base.AddConfigProperties(srcDevice, device, config);

            // The connection state is fixed at 3 for KPR devices; ValneviaSConverter picks 0 or 3 per
            // device instead.
            AddProperty(config, 3, PropertyType.PROP_CONNECTION_STATES, ImportAction.Add);

            //Конфиг для ТС
            OpcObject cfgTm = CreateObject(ObjectType.OTYPE_CFG_GROUP, 51, -1);
            //Конфиг для ТИ
            OpcObject cfgTsp = CreateObject(ObjectType.OTYPE_CFG_GROUP, 45, -1);

            //Коэф перехода ТТ для НУ
            for (PropertyType prop = PropertyType.PROP_SET_KTT_K0; prop <= PropertyType.PROP_SET_KTT_K7; ++prop)
            {
                AddProperty(cfgTsp, prop, ImportAction.Add);
            }
            AddProperty(cfgTsp, PropertyType.PROP_NOM_VALUES_U_KPR, ImportAction.Add);
            AddProperty(cfgTsp, PropertyType.PROP_SET_PATTERN_CONFIG, ImportAction.Add);
            AddProperty(cfgTsp, PropertyType.Description, ImportAction.Add);

            // Same contiguous-enum rule: K0..K5 gives six properties.
            for (PropertyType prop = PropertyType.PROP_VALUE_KTN_K0; prop <= PropertyType.PROP_VALUE_KTN_K5; ++prop)
            {
                AddProperty(cfgTm, prop, ImportAction.Add);
            }

            //Коэф перехода ТТ
            for (PropertyType prop = PropertyType.PROP_VALUE_KTT_K0; prop <= PropertyType.PROP_VALUE_KTT_K7; ++prop)
            {
                AddProperty(cfgTm, prop, ImportAction.Add);
            }

            AddProperty(config, 1, PropertyType.PROP_USES_ASDU, ImportAction.Add);
            // Both groups are attached only after they are fully populated, and cfgTm comes before
            // cfgTsp.
            config.Add(cfgTm);
            config.Add(cfgTsp);
        }

        /// <summary>
        /// Поддерживаемые устройства
        /// </summary>
        /// <param name="srcDevice">устройство</param>
        /// <returns>Если <c>true</c> - устройство поддерживается.</returns>
        protected override bool SupportedDevice(SmallObject srcDevice)
        {
            // A missing template name becomes an empty string, which matches no entry, so such a
            // device is not supported.
            return _supportedTemplatesCsv.Contains(srcDevice.Get<string>(Grid.PropertyType.PROP_TEMPLATE_NAME, string.Empty).ToUpper());
        }

        #region AddMethods

        /// <summary>
        /// Создаем группу Конфигурация_КПР
        /// </summary>
        /// <param name="device">Устройство (Канал ИУ)</param>
        private void AddKprConfig(OpcObject device)
        {
            // The index -1 is used for a group that occurs once per device, while numbered event
            // logs get their own index.
            OpcObject kprConfig = CreateObject(ObjectType.OTYPE_CFG_GROUP, 114, -1);
            kprConfig.Name = "Конфигурация_КПР";
            AddProperty(kprConfig, PropertyType.PROP_CONFIG_FILE_PATH_KPR, ImportAction.Add);
            AddProperty(kprConfig, PropertyType.PROP_CONFIG_FILE_NAME_KPR, ImportAction.Add);
            AddProperty(kprConfig, PropertyType.PROP_DELETE_KPR_DEVICE_CONFIG, ImportAction.Add);
            AddProperty(kprConfig, PropertyType.PROP_KPR_DEVICE_CONFIG_UTILITY, ImportAction.Add);
            // Replace makes this fixed text overwrite any existing description on re-import.
            AddProperty(kprConfig, "Используйте Конфигуратор КПР для редактирования заданного файла уставок", PropertyType.Description, ImportAction.Replace);
            device.Add(kprConfig);
        }

        /// <summary>
        /// Создаем группу журналов ПКЭ на уровне верхних элементов
        /// </summary>
        /// <param name="device">Устройство (Канал ИУ)</param>
        private void AddPKEEventLogs(OpcObject device)
        {
            // Group UserID 579 holds the five child logs of UserID 580 created below.
            OpcObject pkeEventLogs = CreateObject(ObjectType.OTYPE_CFG_GROUP, 579, -1);
            pkeEventLogs.Name = "Журналы_ПКЭ";
            AddProperty(pkeEventLogs, PropertyType.PROP_ID_GROUP, ImportAction.Add);
            AddProperty(pkeEventLogs, PropertyType.PROP_NOM_VALUES_U_KPR, ImportAction.Add);
            AddProperty(pkeEventLogs, PropertyType.PROP_PKE_EVENT_LOG_FORMAT, ImportAction.Add);
            AddProperty(pkeEventLogs, PropertyType.Description, ImportAction.Add);
            AddProperty(pkeEventLogs, PropertyType.PROP_NOM_FREQ, ImportAction.Add);
            AddProperty(pkeEventLogs, PropertyType.PROP_NOM_U, ImportAction.Add);
            AddProperty(pkeEventLogs, PropertyType.PROP_EVENT_JOURNAL_ARCHIN_MAX, ImportAction.Add);
            AddProperty(pkeEventLogs, PropertyType.PROP_PKE_INPUT_DATA_FORMAT, ImportAction.Add);
            AddProperty(pkeEventLogs, PropertyType.PROP_NOM_I, ImportAction.Add);
            AddProperty(pkeEventLogs, PropertyType.PROP_NUM_UST_SIGNAL, ImportAction.Add);
            // The log numbers 1 to 5 become the child object indices, so each number must stay
            // unique within the group.
            AddPKEEventLog(pkeEventLogs, 1, "Отклонение частоты");
            AddPKEEventLog(pkeEventLogs, 2, "Медленные отклонения напряжения");
            AddPKEEventLog(pkeEventLogs, 3, "Несинусоидальность");
            AddPKEEventLog(pkeEventLogs, 4, "Симметричные составляющие");
            AddPKEEventLog(pkeEventLogs, 5, "Провалы и перенапряжения");
            device.Add(pkeEventLogs);
        }

        /// <summary>
        /// Создаем один журнал ПКЭ
        /// </summary>
        /// <param name="group">Группа журналов ПКЭ</param>
        /// <param name="number">Номер журнала ПКЭ</param>
        /// <param name="description">Описание журнала ПКЭ</param>
        private void AddPKEEventLog(OpcObject group, short number, string description)
        {
            // The log number becomes the object index, which tells the sibling logs apart.
            OpcObject pkeEventLog = CreateObject(ObjectType.OTYPE_CFG_GROUP, 580, number);
            AddProperty(pkeEventLog, PropertyType.PROP_ID_GROUP, ImportAction.Add);
            AddProperty(pkeEventLog, PropertyType.PROP_NOM_VALUES_U_KPR, ImportAction.Add);
            AddProperty(pkeEventLog, PropertyType.PROP_PKE_EVENT_LOG_FORMAT, ImportAction.Add);
            AddProperty(pkeEventLog, description, PropertyType.Description, ImportAction.Add);
            AddProperty(pkeEventLog, PropertyType.PROP_EVENT_JOURNAL_ARCHIN_MAX, ImportAction.Add);
            AddProperty(pkeEventLog, PropertyType.PROP_NUM_UST_SIGNAL, ImportAction.Add);
            group.Add(pkeEventLog);
        }

        #endregion AddMethods
    }
}
