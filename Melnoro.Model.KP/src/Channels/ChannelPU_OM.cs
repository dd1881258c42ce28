using Melnoro.Features;
using Melnoro.IKPBasis;
using Melnoro.Model.KP.Interfaces;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Attributes;
using Grid;
using Grid.Logic;
using Melnoro.Strings;
using Melnoro.Function.KP;
using Melnoro.Dictionary;

namespace Melnoro.Model.KP.Channels
{
    /// <summary>
    /// Создает Канал ПУ ОМ
    /// </summary>
    /// <remarks>
    /// <para>Свойства   </para>
    /// <para>TypeStation - Тип Замещающей станции</para>
    /// <para>PrimaryTaskName - Команда Перезапуск задачи в Первичной станции</para>
    /// <para>WinSize - Размер окна кадра в канале связи 0- 7 I кадров = 7 bytes </para>
    /// <para>MaxMessageSize - Максимально возможный размер сообщений от ПУ </para>
    /// <para>NotifyDataQueue - Предупреждать о невозможности приема сообщений от ПУ в очередь в связи с их большим размером</para>
    /// </remarks>
    public class ChannelPU_OM : ChannelPU_RS
    {
        #region Properties & Fields

        /// <summary>
        /// Тип замещающей станции
        /// </summary>
        [RangeDefinition("TypeStation")]
        [Category("CatOMTyoe")]
        [DisplayName("DataProtocol.Prop.Property_704")]
        [Description("DataProtocol.Prop.Property_704_Desc")]
        [DecimalValue(EnableZero = false, ReadOnly = true)]
        [DefaultValue(0)]
        public int TypeStation
        {
            // The setter writes through the property, although the grid shows the value read-only,
            // so only code changes it.
            set { TypeStationProp.Set(value); }
            get { return TypeStationProp.Get(0); }
        }

        /// <summary>
        /// Ключ словаря свойства Тип замещающей станции
        /// </summary>
        public IPropertyBase TypeStationProp { get { return Object[PropertyType.TypeStation]; } }

        /// <summary>
        /// Перезапуск задачи в Первичной станции
        /// </summary>
        [RangeDefinition("PrimaryTaskNames")]
        [Category("CatOMMethods")]
        [DisplayName("DataProtocol.Prop.Property_1832")]
        [Description("DataProtocol.Prop.Property_1832_Desc")]
        [DefaultValue(1)]
        public int PrimaryTaskName
        {
            set { PrimaryTaskNameProp.Set(value); }
            get { return PrimaryTaskNameProp.Get(1); }
        }

        /// <summary>
        /// Ключ словаря свойства Перезапуск задачи в Первичной станции
        /// </summary>
        public IPropertyBase PrimaryTaskNameProp { get { return Object[PropertyType.Task]; } }

        /// <summary>
        /// Размер окна кадра в канале связи 0- 7 I кадров = 7 bytes
        /// </summary>
        [Category("CatOMWinSize")]
        [DisplayName("DataProtocol.Prop.Property_558")]
        [Description("DataProtocol.Prop.Property_558_Desc")]
        [RangeDefinition("Range0-7")]
        [DefaultValue(7)]
        public IPropertyBase WinSize { get { return Object[PropertyType.WinSize]; } }

        /// <summary>
        /// Максимально возможный размер сообщений от ПУ (байт)
        /// </summary>
        [Category("CatOMMaxMessageSize")]
        [DisplayName("DataProtocol.Prop.Property_1754")]
        [Description("DataProtocol.Prop.Property_1754_Desc")]
        [DecimalValue(EnableZero = false)]
        [DefaultValue(1400)]
        public IPropertyBase MaxMessageSize { get { return Object[PropertyType.MaxMessageSize]; } }

        /// <summary>
        /// Предупреждать о невозможности приема сообщений от ПУ в очередь в связи с их большим размером
        /// </summary>
        [Category("CatOMNotifyDataQueue")]
        [DisplayName("DataProtocol.Prop.Property_367")]
        [Description("DataProtocol.Prop.Property_367_Desc")]
        [DefaultValue(true)]
        [DecimalValue(EnableZero = false)]
        public bool NotifyDataQueue
        {
            get { return Object.Get(PropertyType.NotifyDataQueue, true); }
            set { Object.Set(PropertyType.NotifyDataQueue, value, default(System.DateTime?), Quality.Good); }
        }
        #endregion Properties &  Fields

        protected override void OnChangeTypeServer(TypeServer type)
        {
            base.OnChangeTypeServer(type);
            // Warnings about oversized messages are enabled only for Scada servers. This runs
            // after the base handler, so every server-type change overwrites a user's choice.
            NotifyDataQueue = type == TypeServer.Scada;
        }

        internal ChannelPU_OM(Controller controller, IObjectBase channel)
            : base(controller, channel)
        { }
    }
}
