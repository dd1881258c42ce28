using System;
using Melnoro.Features;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.Centers.WorkModes;
using Melnoro.Model.KP.Attributes;
using Melnoro.Model.KP.Interfaces;
using Grid;
using Melnoro.Strings;
using Melnoro.Function.KP;
using Melnoro.Dictionary;
using Grid.Logic;

namespace Melnoro.Model.KP.Channels
{
    /// <summary>
    /// Создает Канал ПУ МЭК-101
    /// <para>Свойства   </para>
    /// <para>MaximumTransmitedK - Максимальное число передаваемых I-кадров (k)</para>
    /// <para>MaximumAcceptedW - Максимальное число принимаемых I-кадров (w)</para>
    /// <para>IECAckFormat - Формат передачи ACK (ASDU, отдельный кадр)</para>
    /// <para>IECObjAddrSize - IEC Obxect Address Size - Размер адреса информационного объекта</para>
    /// <para>LogicalSubtype - Субтип интерфейса</para>
    /// <para>TS3SP - Кадр адаптера интерфейса ТС1/ТС3/СП</para>
    /// <para>TimestampCurr - Ставить текущее время к моменнту опроса.</para>
    /// <para>IECTitSVA - IEC5104 Тип идентификации отметки времени «CP56Time2a» sequence variation ASDU</para>
    /// <para>ConfirmIC - Подтверждать квитирование общего опроса</para>
    /// <para>ConfirmCS - Подтверждать квитирование синхронизации</para>
    /// <para>TerminateIC - Передавать окончание общего опроса</para>
    /// <para>FormEI - Формировать инициализацию с COI = 0,2,10-13</para>
    /// <para>IECPrioPolicy - IEC Priority processing policy (IEC задержка обработки по приоритетам)</para>
    /// <para>MinCycCycle - Минимальный период цикл. опроса (DTG)(с)</para>
    /// <para>ClearBufferData - Сбрасывать буфер интерфейса перед запросом состояния ТС</para>
    /// <para>IECGOSTCOTs - Таблица причин передачи по ГОСТ Р МЭК</para>
    /// <para>BkScanCot - COT для квитирования вне цикла</para>
    /// <para>CP24 - Формат меток времени - CP24</para>
    /// </summary>
    public class ChannelPU_101 : ChannelPU_RS
    {
        #region Properties &  Fields
        /// <summary>
        /// Максимальное число передаваемых I-кадров (k)
        /// </summary>
        [Category("CatIECTypeProtocol")]
        [DisplayName("DataProtocol.Prop.Property_334")]
        [Description("DataProtocol.Prop.Property_334_Desc")]
        [DecimalValue(EnableZero = false)]
        [RangeNoCheckOff]
        public int MaximumTransmitedK
        {
            // Falls back to 12 when the stored property holds no value; zero is excluded by the
            // DecimalValue attribute, so k is always at least 1 when entered through the editor.
            get { return MaximumTransmitedKProp.Get(12); }
            set { MaximumTransmitedKProp.Set(value); }
        }

        public IPropertyBase MaximumTransmitedKProp { get { return Object[PropertyType.MaximumTransmitedK]; } }

        /// <summary>
        /// Максимальное число принимаемых I-кадров (w)
        /// </summary>
        [Category("CatIECTypeProtocol")]
        [DisplayName("DataProtocol.Prop.Property_335")]
        [Description("DataProtocol.Prop.Property_335_Desc")]
        [DecimalValue(EnableZero = false)]
        [RangeNoCheckOff]
        public int MaximumAcceptedW
        {
            // Falls back to 8 when nothing is stored. Together with k's default of 12, the receive
            // window w starts smaller than the transmit window k.
            get { return MaximumAcceptedWProp.Get(8); }
            set { MaximumAcceptedWProp.Set(value); }
        }

        public IPropertyBase MaximumAcceptedWProp { get { return Object[PropertyType.MaximumAcceptedW]; } }

        /// <summary>
        /// Идентификатор Формат передачи ACK (ASDU, отдельный кадр)
        /// </summary>
        public IPropertyBase IECAckFormatProp { get { return Object[PropertyType.IECAckFormat]; } }

        /// <summary>
        /// Идентификатор - Размер адреса информационного объекта
        /// </summary>
        public IPropertyBase IECObjAddrSizeProp { get { return Object[PropertyType.IECObjAddrSize]; } }

        /// <summary>
        /// Субтип интерфейса
        /// </summary>
        [Category("CatP101TypeProtocolMEK870")]
        [DisplayName("DataProtocol.Prop.Property_595")]
        public int LogicalSubtype
        {
            // A stored subtype of 0 reads the same as an unset one, so callers cannot tell "not
            // configured" from "subtype 0".
            get { return LogicalSubtypeProp.Get(0); }
            set { LogicalSubtypeProp.Set(value); }
        }
        public IPropertyBase LogicalSubtypeProp { get { return Object[PropertyType.LogicalSubtype]; } }

        /// <summary>
        /// Кадр адаптера интерфейса ТС1/ТС3/СП
        /// </summary>
        [Browsable(false)]
        [Category("CatTS3SP")]
        [DisplayName("DataProtocol.Prop.Property_2366")]
        [Description("DataProtocol.Prop.Property_2366_Desc")]
        public FrameType_TS3 FrameTypeTS3
        {
            // When no frame type is stored, this returns the first (zero) member of FrameType_TS3.
            // The property is hidden from the grid, so it is changed only from code.
            get { return TS3SPProp.Get(default(FrameType_TS3)); }
            set { TS3SPProp.Set(value); }
        }
        public IPropertyBase TS3SPProp { get { return Object[PropertyType.FrameTypeTS3]; } }

        /// <summary>
        /// Ставить текущее время к моменнту опроса.
        /// </summary>
        [Category("CatSPMetkiVremeni")]
        [DisplayName("DataProtocol.IEC870_5_101.Prop.Property_165")]
        [Description("DataProtocol.IEC870_5_101.Prop.Property_165_Desc")]
        [DefaultValue(true)]
        [DecimalValue(EnableZero = false)]
        public bool TimestampCurr
        {
            // These boolean settings are written straight through Object.Set with no timestamp and
            // Good_Use quality. The getter default of true must stay in step with the
            // DefaultValue(true) attribute, or the grid will show a non-default value as default.
            get { return Object.Get<bool>(PropertyType.TimestampCurr, true); }
            set { Object.Set(PropertyType.TimestampCurr, value, default(DateTime?), Quality.Good); }
        }

        /// <summary>
        /// IEC5104 Тип идентификации отметки времени «CP56Time2a» sequence variation ASDU 
        /// </summary>
        [Category("CatSPMetkiVremeni")]
        [DisplayName("DataProtocol.Prop.Property_597")]
        [Description("DataProtocol.Prop.Property_597_Desc")]
        public bool IECTitSVA
        {
            get { return IECTitSVAProp.Get(false); }
            set { IECTitSVAProp.Set(value); }
        }

        public IPropertyBase IECTitSVAProp { get { return Object[PropertyType.IECTitSVA]; } }

        /// <summary>
        /// Подтверждать квитирование общего опроса
        /// </summary>
        [Category("CatGeneralPoll")]
        [DisplayName("DataProtocol.IEC870_5_101.Prop.Property_162")]
        [Description("DataProtocol.IEC870_5_101.Prop.Property_162_Desc")]
        [DefaultValue(true)]
        [DecimalValue(EnableZero = false)]
        public bool ConfirmIC
        {
            get { return Object.Get<bool>(PropertyType.ConfirmIC, true); }
            set { Object.Set(PropertyType.ConfirmIC, value, default(DateTime?), Quality.Good); }
        }

        /// <summary>
        /// Подтверждать квитирование синхронизации
        /// </summary>
        [Category("CatSynchronization")]
        [DisplayName("DataProtocol.IEC870_5_101.Prop.Property_163")]
        [Description("DataProtocol.IEC870_5_101.Prop.Property_163_Desc")]
        [DefaultValue(true)]
        [DecimalValue(EnableZero = false)]
        public bool ConfirmCS
        {
            get { return Object.Get<bool>(PropertyType.ConfirmCS, true); }
            set { Object.Set(PropertyType.ConfirmCS, value, default(DateTime?), Quality.Good); }
        }

        /// <summary>
        /// Передавать окончание общего опроса
        /// </summary>
        [Category("CatGeneralPoll")]
        [DisplayName("DataProtocol.IEC870_5_101.Prop.Property_160")]
        [Description("DataProtocol.IEC870_5_101.Prop.Property_160_Desc")]
        [DefaultValue(true)]
        [DecimalValue(EnableZero = false)]
        public bool TerminateIC
        {
            get { return Object.Get<bool>(PropertyType.TerminateIC, true); }
            set { Object.Set(PropertyType.TerminateIC, value, default(DateTime?), Quality.Good); }
        }

        /// <summary>
        /// Формировать инициализацию с COI = 0,2,10-13
        /// </summary>
        [Category("CatForm")]
        [DisplayName("DataProtocol.IEC870_5_101.Prop.Property_161")]
        [Description("DataProtocol.IEC870_5_101.Prop.Property_161_Desc")]
        [DefaultValue(true)]
        [DecimalValue(EnableZero = false)]
        public bool FormEI
        {
            get { return Object.Get<bool>(PropertyType.FormEI, true); }
            set { Object.Set(PropertyType.FormEI, value, default(DateTime?), Quality.Good); }
        }

        /// <summary>
        /// IEC Priority processing policy (IEC задержка обработки по приоритетам)
        /// true - с приостановкой задач более низкого уровня при выполнении задач более высокого уровня наследной схемы
        /// false - без приостановки задач по умолчанию
        /// </summary>
        [Category("CatIECTypeProtocol")]
        [DisplayName("DataProtocol.Prop.Property_599")]
        [Description("DataProtocol.Prop.Property_599_Desc")]
        [DecimalValue(EnableZero = false)]
        public bool IECPrioPolicy
        {
            // Unlike the neighbouring flags, this defaults to false, meaning lower-priority tasks
            // are not suspended unless the user enables it.
            get { return Object.Get<bool>(PropertyType.IECPrioPolicy, false); }
            set { Object.Set(PropertyType.IECPrioPolicy, value, default(DateTime?), Quality.Good); }
        }

        /// <summary>
        /// Минимальный период цикл. опроса (DTG)(с)
        /// </summary>
        public IPropertyBase MinCycCycleProp { get { return Object[PropertyType.MinCycCycle]; } }

        /// <summary>
        /// ClearBufferData - Сбрасывать буфер интерфейса перед запросом состояния ТС
        /// </summary>
        [Category("CatP101TypeProtocolMEK870")]
        [DisplayName("DataProtocol.IEC870_5_101.Prop.Property_443")]
        [Description("DataProtocol.IEC870_5_101.Prop.Property_443_Desc")]
        [DefaultValue(true)]
        [DecimalValue(EnableZero = false)]
        public bool ClearBufferData
        {
            get { return Object.Get<bool>(PropertyType.ClearBufferData, true); }
            set { Object.Set(PropertyType.ClearBufferData, value, default(DateTime?), Quality.Good); }
        }

        /// <summary>
        /// Таблица причин передачи по ГОСТ Р МЭК
        /// </summary>
        [Category("CatMEK")]
        [DisplayName("DataProtocol.IEC870_5_101.Prop.Property_268")]
        [Description("DataProtocol.IEC870_5_101.Prop.Property_268_Desc")]
        public bool IECGOSTCOTs
        {
            get { return IECGOSTCOTsProp.Get(false); }
            set { IECGOSTCOTsProp.Set(value); }
        }

        public IPropertyBase IECGOSTCOTsProp { get { return Object[PropertyType.IECGOSTCOTs]; } }

        //CatAdvanced 
        public IPropertyBase EDTProp { get { return Object[PropertyType.EDT]; } }

        /// <summary>
        /// COT для квитирования вне цикла
        /// </summary>
        [Category("CatAdvanced")]
        [DisplayName("DataProtocol.Prop.Property_547")]
        [Description("DataProtocol.Prop.Property_547_Desc")]
        [RangeDefinition("CotDef1")]
        [DecimalValue(EnableZero = false, ReadOnly = true)]
        public int BkScanCot
        {
            // The getter default of 2 matches the Scada branch of OnChangeTypeServer. The property
            // is read-only in the grid, so only a server-type change moves it between 2 and 3.
            get { return BkScanCotProp.Get(2); }
            set { BkScanCotProp.Set(value); }
        }
        public IPropertyBase BkScanCotProp { get { return Object[PropertyType.BkScanCOT]; } }

        /// <summary>
        /// Формат меток времени - CP24
        /// </summary>
        [DisplayName("DataProtocol.Prop.Property_593")]
        [Description("DataProtocol.Prop.Property_593_Desc")]
        public bool CP24
        {
            // This has no Category attribute, so the grid lists it outside the IEC groups.
            get { return Object.Get<bool>(PropertyType.CP24, false); }
            set { Object.Set(PropertyType.CP24, value, default(DateTime?), Quality.Good); }
        }
        #endregion Properties &  Fields

        /// <summary>
        /// A freshly created channel has never been through a server-type change, so the
        /// type-dependent defaults are applied here once for the current TypeServer.
        /// </summary>
        public override void OnNewCreate()
        {
            OnChangeTypeServer(TypeServer);
        }
        
        protected override void OnChangeTypeServer(TypeServer type)
        {
            // The base class runs first so that values it sets cannot overwrite the IEC-101
            // specific ones assigned below.
            base.OnChangeTypeServer(type);

            // For Scada the channel uses COT 2 for acknowledgement outside the cycle, the standard
            // COT table and the current poll time. Any other server gets COT 3, the GOST R IEC
            // table and no current-time stamping. These three values always change together.
            if (type == TypeServer.Scada)
            {
                BkScanCot = 2;
                IECGOSTCOTs = false;
                TimestampCurr = true;
            }
            else
            {                
                BkScanCot = 3;
                IECGOSTCOTs = true;
                TimestampCurr = false;
            }
        }

        internal ChannelPU_101(Controller controller, IObjectBase channel)
            : base(controller, channel)
        { }
    }
}
