namespace Melnoro.Import.OPC.Model.Converters.IU
{
    using System.Collections.Generic;
    using System.Linq;
    using OPCBase;
    using Melnoro.ImportExport;

    /// <summary>
    /// Конвертер для счетчиков МИР-С
    /// </summary>
    internal class ValneviaSConverter : IuConverterBase, IObjectConverter
    {
        /// <summary>
        /// поддерживаемые подканалы по шаблонам конфигурации csv файлов
        /// </summary>
        private readonly string[] _supportedTemplatesCsv;

        #region Constructors

        /// <summary>
        /// Инициализация экземпляра класса <see cref="ValneviaSConverter"/>.
        /// </summary>
        /// <param name="dictionary">Локальный словарь.</param>
        /// <param name="centerIndex">Номер ЦСОИ.</param>
        /// <param name="scada">Если true - при записи параметров будет использоваться 30863 FC и законфигурировать будет проще</param>
        public ValneviaSConverter(Grid.IDictionary dictionary, int centerIndex, bool scada)
            : base(dictionary, centerIndex, scada)
        {
            // Entries must be upper case because SupportedDevice upper-cases the template name
            // before comparing.
            _supportedTemplatesCsv = new string[]  {"МИР_С01", "МИР_С02", "МИР_С03", "МИР_С07"};
        }
        #endregion

        /// <summary>
        /// Создание объектов для канала.
        /// Дополнительно добавляется группа конфигурирования
        /// </summary>
        /// <param name="srcDevice">устройство</param>
        /// <param name="deviceDefinition">дефиниция</param>
        /// <param name="srcChannel">канал устройства</param>
        /// <returns>Канал устройства</returns>
        protected override OpcObject CreateIu(SmallObject srcDevice, Grid.IObjectDefinition deviceDefinition, SmallObject srcChannel)
        {
            // Nothing is added when the base returns null for an unsupported or rejected channel.
            OpcObject device = base.CreateIu(srcDevice, deviceDefinition, srcChannel);
            if (device == null) { return null; }

            AddIuConfig(device);

            return device;
        }

        /// <summary>
        /// Добавление свойств устройства
        /// </summary>
        /// <param name="srcDevice">устройство</param>
        /// <param name="deviceDefinition">дефиниция</param>
        /// <param name="device">OPC объект устройства</param>
        protected override void AddDeviceProperties(SmallObject srcDevice, Grid.IObjectDefinition deviceDefinition, OpcObject device)
        {
            base.AddDeviceProperties(srcDevice, deviceDefinition, device);

            // Здесь устанавливаем что составляют контрольные значения счетчика: активная и реактивная энергия
            AddProperty(device, 2, PropertyType.PROP_CONTROL_VALUES_TYPE, ImportAction.Add);

            // The answer timeout is read from the device definition rather than from the source
            // device, and is 0 when the definition lacks it.
            AddProperty(device, Grid.ObjectDefinitionExtentions.Get<int>(deviceDefinition, Grid.PropertyType.PROP_TIMEOUT_ANSWER, 0), PropertyType.PROP_TIMEOUT_ANSWER_BEFORE, ImportAction.Replace);    //#889

            AddProperty(device, "10/0", PropertyType.PROP_NOM_VALUES_I, ImportAction.Add);                                                                          //#7007
            AddProperty(device, 1, PropertyType.PROP_CONFIG_TFR_T_COEFFS, ImportAction.Add);                                                                           //#7233
            AddProperty(device, 1, PropertyType.PROP_PASSWORD_SETTING_LEVEL, ImportAction.Add);                                                                    //#867
            // Replace means the fixed password setting of 9 overwrites any imported value.
            AddProperty(device, 9, PropertyType.PROP_DEVICE_PASSWORD, ImportAction.Replace);                                                                        //#866
            AddProperty(device, 10, PropertyType.PROP_MIRS_LIFETIME, ImportAction.Replace);                                                                         //#7506
        }

        /// <summary>
        /// Добавление свойств точки измерения
        /// </summary>
        /// <param name="measure">точка измерения</param>
        /// <param name="measureDefinition">дефиниция</param>
        /// <param name="srcMeasure">исходная точка измерения</param>
        protected override void AddMeasureProperties(OpcObject measure,
            Grid.IObjectDefinition measureDefinition, SmallObject srcMeasure)
        {
            base.AddMeasureProperties(measure, measureDefinition, srcMeasure);

            AddProperty(measure, PropertyType.PROP_LOG_NUM_SP, srcMeasure[Grid.PropertyType.PROP_Number], ImportAction.Replace);   //#7014

            int lvl = measure.Definition.UserID;

            // Если это ТУ
            // скрыть нулевые каналы
            if (lvl == 49 && ((int)srcMeasure[Grid.PropertyType.PROP_LOGICAL_NUMBER].IntValue == 0))
            {
                AddProperty(measure, true, PropertyType.PROP_HIDDEN, ImportAction.Add); //#8184 Скрыть
            }
        }

        /// <summary>
        /// Добавление свойств подключения устройства
        /// </summary>
        /// <param name="srcDevice">Устройство</param>
        /// <param name="deviceDefinition">Дефиниция</param>
        /// <param name="srcChannel">Канал</param>
        /// <param name="channel">Подканал</param>
        protected override void AddPropertyChannel(SmallObject srcDevice, Grid.IObjectDefinition deviceDefinition, SmallObject srcChannel, OpcObject channel)
        {
            base.AddPropertyChannel(srcDevice, deviceDefinition, srcChannel, channel);
            AddProperty(channel, PropertyType.PROP_TIMEOUT_RECEIVE, ImportAction.Add);   //7122
        }

        /// <summary>
        /// Поддерживаемые устройства
        /// </summary>
        /// <param name="srcDevice">устройство</param>
        /// <returns>Если <c>true</c> - устройство поддерживается.</returns>
        protected override bool SupportedDevice(SmallObject srcDevice)
        {
            return _supportedTemplatesCsv.Contains(srcDevice.Get<string>(Grid.PropertyType.PROP_TEMPLATE_NAME, string.Empty).ToUpper());
        }

        #region AddMethods

        /// <summary>
        /// Создаем группу конфигурация ИУ
        /// </summary>
        /// <param name="device">Устройство (Канал ИУ)</param>
        private void AddIuConfig(OpcObject device)
        {
            // The PROP_CONFIG_FILE_PATH properties in this group and its children use
            // ImportAction.None.
            OpcObject mirsConfig = CreateObject(ObjectType.OTYPE_CFG_GROUP, 578, -1);

            AddProperty(mirsConfig, PropertyType.PROP_CONFIG_FILE_PATH, ImportAction.None);
            AddProperty(mirsConfig, "Параметры для настройки в самом счетчике", PropertyType.Description, ImportAction.Replace);
            device.Add(mirsConfig);

            // Each number becomes the child group's index and must stay unique under group 578.
            AddValneviaSConfig(mirsConfig, "Мощность_активная", 10, "Активная мощность по сумме трех фаз");
            AddValneviaSConfig(mirsConfig, "Мощность_реактивная", 11, "Реактивная мощность по сумме трех фаз");
            AddValneviaSConfig(mirsConfig, "Напряжения_линейные", 4, "Линейное напряжение");
            AddValneviaSConfig(mirsConfig, "Напряжения_фазные", 1, "Фазное напряжение");
            AddValneviaSConfig(mirsConfig, "Токи", 7, "Фазный ток");
        }

        /// <summary>
        /// Добавляем группу конфигурации счетчика 
        /// </summary>
        /// <param name="configGroup">Группа конфигурации</param>
        /// <param name="name">Имя конфигурации</param>
        /// <param name="number">Номер конфигурации</param>
        /// <param name="Description">Описание конфигурации</param>
        private void AddValneviaSConfig(OpcObject configGroup, string name, short number, string Description)
        {
            OpcObject mirsConfig = CreateObject(ObjectType.OTYPE_CFG_GROUP, 573, number);
            mirsConfig.Name = name;
            // The child is attached before its properties are added, so it sits under the parent
            // while they are filled in.
            configGroup.Add(mirsConfig);

            AddProperty(mirsConfig, PropertyType.PROP_CONFIG_FILE_PATH, ImportAction.None);
            AddProperty(mirsConfig, Description, PropertyType.Description, ImportAction.Replace);
        }
        #endregion AddMethods

        /// <summary>
        /// Добавление свойств в группу Прочие(конфигурация)
        /// </summary>
        /// <param name="srcDevice">Устройство по которому добавляется конфигурация</param>
        /// <param name="device">OPC объект устройства</param>
        /// <param name="config">OPC объект конфигурации</param>
        protected override void AddConfigProperties(SmallObject srcDevice, OpcObject device, OpcObject config)
        {
            base.AddConfigProperties(srcDevice, device, config);
            AddProperty(config, 1, PropertyType.PROP_USES_ASDU, ImportAction.Add);

            // Д ля каждого счетчика свой state, в зависимости от значения параметра IsSep
            if ((int)srcDevice[Grid.PropertyType.PROP_IsSep].IntValue == 0)
            {
                AddProperty(config, 0, PropertyType.PROP_CONNECTION_STATES, ImportAction.Replace);
            }
            else
            {
                AddProperty(config, 3, PropertyType.PROP_CONNECTION_STATES, ImportAction.Replace);
            }
        }
    }
}
