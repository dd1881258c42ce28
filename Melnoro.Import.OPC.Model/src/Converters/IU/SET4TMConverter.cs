namespace Melnoro.Import.OPC.Model.Converters.IU
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using OPCBase;

    using Melnoro.ImportExport;

    /// <summary>
    /// Конвертер для счетчиков ЭТС.
    /// </summary>
    internal class SET4TMConverter : IuConverterBase, IObjectConverter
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
        /// <param name="scada">Если true - при записи параметров будет использоваться 30863 FC и законфигурировать будет проще</param>
        public SET4TMConverter(Grid.IDictionary dictionary, int centerIndex, bool scada)
            : base(dictionary, centerIndex, scada)
        {
            // Upper case is required because the incoming template name is upper-cased before the
            // lookup.
            _supportedTemplatesCsv = new string[]  { "СЧЕТЧИК_СЭТ4_ТМ_03" };
        }
        #endregion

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

            AddProperty(measure, PropertyType.PROP_LOG_NUM_SP, srcMeasure[Grid.PropertyType.PROP_Number], ImportAction.Replace);            //#7014

            int lvl = measure.Definition.UserID;

            // Only measures whose definition UserID is 155 get the transformer ratio properties.
            if (lvl == 155)    //возможность настройки кнопки «архивирование массива данных «коэффициент перехода ТН, ТТ»
            {
                AddProperty(measure, PropertyType.PROP_COEFF_TYPE_PARTITIO_TT_TH, ImportAction.Add);    //#7519
                // The voltage ratio comes from unit level 1 and the current ratio from unit level
                // 2; swapping these would swap KTN and KTT.
                AddProperty(measure, PropertyType.PROP_COEF_TN, srcMeasure[Grid.PropertyType.PROP_UNIT_LEVEL_1], ImportAction.Replace); //#7001
                AddProperty(measure, PropertyType.PROP_COEF_TT, srcMeasure[Grid.PropertyType.PROP_UNIT_LEVEL_2], ImportAction.Replace); //#7002
            }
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
            AddProperty(config, 1, PropertyType.PROP_USES_ASDU, ImportAction.Add);  //#1769 
        }

        /// <summary>
        /// Добавить группу состояний устройства
        /// </summary>
        /// <param name="srcDevice">Исходное устройство.</param>
        /// <param name="device">OPC объект устройства</param>
        /// <returns>Объект состояния устройства.</returns>
        protected override OpcObject AddDeviceState(SmallObject srcDevice, OpcObject device)
        {
            // The base creates the state group, and this override only adds the event journal
            // maximum to it.
            OpcObject dStates = base.AddDeviceState(srcDevice, device);

            AddProperty(dStates, PropertyType.PROP_EVENT_JOURNAL_ARCHIN_MAX, ImportAction.Add);    //#488
            return dStates;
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
            AddProperty(channel, PropertyType.PROP_TIMEOUT_RECEIVE, ImportAction.Add);             //#7122
        }

        /// <summary>
        /// Поддерживаемые устройства
        /// </summary>
        /// <param name="srcDevice">устройство</param>
        /// <returns>Если <c>true</c> - устройство поддерживается.</returns>
        protected override bool SupportedDevice(SmallObject srcDevice)
        {
            // A device with no template name yields an empty string and is therefore rejected.
            return _supportedTemplatesCsv.Contains(srcDevice.Get<string>(Grid.PropertyType.PROP_TEMPLATE_NAME, string.Empty).ToUpper());
        }
    }
}
