/*
 * Exposes the IEC 104 settings of a control-centre channel as typed properties over the channel
 * object's stored properties. Each getter supplies a default when the property is unset. The
 * constructor subscribes to T2 changes so that T2 is kept below T1, and Dispose removes that
 * subscription. OnNewCreate and OnChangeTypeServer reset the background-scan cause, GOST causes
 * and timestamp mode according to the server type.
 */
using System;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.Centers.WorkModes;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Objects.Properties;

namespace Melnoro.Model.KP.Channels
{
    /// <summary>
    /// IEC 60870-5-104 link to a control centre. Defaults: port 2404, k=12, w=8.
    /// </summary>
    public class ChannelPU_104 : ChannelPU
    {
        internal ChannelPU_104(Controller controller, IObjectBase channel)
            : base(controller, channel)
        {
            // The subscription lives until Dispose is called; the handler holds this channel alive
            // through the property.
            TimeoutT2Prop.Changed += TimeoutT2Prop_Changed;
        }

        /// <summary>
        /// With unset timeouts, both T1 and T2 read 0, so the condition holds and T2 is written as
        /// 0. The write to TimeoutT2 raises Changed on the same property, so this handler runs
        /// again for its own assignment.
        /// </summary>
        private void TimeoutT2Prop_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            // Keeps T2 below T1, as the standard requires. For example, T1=15 and T2=20 gives
            // T2=10 with integer division. It only reacts to T2 changes, so lowering T1 is not
            // checked here.
            if (TimeoutT1 <= TimeoutT2)
                TimeoutT2 = TimeoutT1*2/3;
        }
        
        /// <summary>
        /// Not IDisposable; callers must call this explicitly to detach the handler.
        /// </summary>
        public void Dispose()
        {
            // Removing a handler that is not attached has no effect, so calling Dispose more than
            // once does not throw on this line.
            TimeoutT2Prop.Changed -= TimeoutT2Prop_Changed;
        }

        public int TCPIPPort
        {
            // 2404 is returned only while the property is unset; a stored value always wins.
            get { return TCPIPPortProp.Get(2404); }
            set { TCPIPPortProp.Set(value); }
        }

        public IPropertyBase TCPIPPortProp => Object[PropertyType.PROP_TCPIP];

        public int MaximumTransmitedK
        {
            get { return MaximumTransmitedKProp.Get(12); }
            set { MaximumTransmitedKProp.Set(value); }
        }

        public IPropertyBase MaximumTransmitedKProp => Object[PropertyType.MaximumTransmitedK];

        public int MaximumAcceptedW
        {
            get { return MaximumAcceptedWProp.Get(8); }
            set { MaximumAcceptedWProp.Set(value); }
        }

        public IPropertyBase MaximumAcceptedWProp => Object[PropertyType.MaximumAcceptedW];

        public int TimeoutT0
        {
            // T0 to T3 all read 0 when unset, so the T2 check compares zeros until T1 is given a
            // value.
            get { return TimeoutT0Prop.Get(0); }
            set { TimeoutT0Prop.Set(value); }
        }

        public IPropertyBase TimeoutT0Prop => Object[PropertyType.PROP_TimeoutT0BMWaitingForEstabl];

        public int TimeoutT1
        {
            get { return TimeoutT1Prop.Get(0); }
            set { TimeoutT1Prop.Set(value); }
        }

        public IPropertyBase TimeoutT1Prop => Object[PropertyType.PROP_TimeoutT1SendOrTestAPDUs];

        public int TimeoutT2
        {
            get { return TimeoutT2Prop.Get(0); }
            set { TimeoutT2Prop.Set(value); }
        }

        public IPropertyBase TimeoutT2Prop => Object[PropertyType.PROP_TimeoutT2ForACK];

        public int TimeoutT3
        {
            get { return TimeoutT3Prop.Get(0); }
            set { TimeoutT3Prop.Set(value); }
        }

        public IPropertyBase TimeoutT3Prop => Object[PropertyType.PROP_TimeoutT3TestFrameAlive];

        public IPropertyBase IECObjAddrSizeProp => Object[PropertyType.IECObjAddrSize];

        public int LogicalSubtype
        {
            get { return LogicalSubtypeProp.Get(0); }
            set { LogicalSubtypeProp.Set(value); }
        }

        public IPropertyBase LogicalSubtypeProp => Object[PropertyType.LogicalSubtype];        

        public FrameType_TS3 FrameTypeTS3
        {
            // The frame type is stored in the TS3SP property and reads as Telesignalling when
            // unset.
            get { return TS3SPProp.Get(FrameType_TS3.Telesignalling); }
            set { TS3SPProp.Set(value); }
        }

        public IPropertyBase TS3SPProp => Object[PropertyType.PROP_TS3SP];

        public bool TimestampCurr
        {
            // Defaults to true when unset, but OnChangeTypeServer overwrites it on every call.
            get { return Object.Get(PropertyType.PROP_IEC_MastGetsTSCurr, true); }
            set { Object.Set(PropertyType.PROP_IEC_MastGetsTSCurr, value); }
        }

        public bool IECTitSVA
        {
            get { return Object.Get(PropertyType.IECTitSVA, false); }
            set { Object.Set(PropertyType.IECTitSVA, value); }
        }

        public IPropertyBase IECTitSVAProp => Object[PropertyType.IECTitSVA];
                
        /// <summary>
        /// ConfirmIC, ConfirmCS, TerminateIC and FormEI are stored in the KeepActiveState,
        /// KeepActiveState1, KeepActiveState2 and KeepActiveState3 properties, in that order. Each
        /// one reads true when unset.
        /// </summary>
        public bool ConfirmIC
        {
            get { return Object.Get(PropertyType.PROP_KeepActiveState, true); }
            set { Object.Set(PropertyType.PROP_KeepActiveState, value); }
        }

        public bool ConfirmCS
        {
            get { return Object.Get(PropertyType.PROP_KeepActiveState1, true); }
            set { Object.Set(PropertyType.PROP_KeepActiveState1, value); }
        }

        public bool TerminateIC
        {
            get { return Object.Get(PropertyType.PROP_KeepActiveState2, true); }
            set { Object.Set(PropertyType.PROP_KeepActiveState2, value); }
        }

        public bool FormEI
        {
            get { return Object.Get(PropertyType.PROP_KeepActiveState3, true); }
            set { Object.Set(PropertyType.PROP_KeepActiveState3, value); }
        }

        public bool IECPrioPolicy
        {
            get { return Object.Get(PropertyType.IECPrioPolicy, false); }
            set { Object.Set(PropertyType.IECPrioPolicy, value); }
        }

        public IPropertyBase MinCycCycleProp => Object[PropertyType.MinCycCycle];

        /// <summary>
        /// Reads true when unset.
        /// </summary>
        public bool ClearBufferData
        {
            get { return Object.Get(PropertyType.ClearBufferData, true); }
            set { Object.Set(PropertyType.ClearBufferData, value); }
        }

        public bool IECGOSTCOTs
        {
            get { return IECGOSTCOTsProp.Get(false); }
            set { IECGOSTCOTsProp.Set(value); }
        }

        public IPropertyBase IECGOSTCOTsProp => Object[PropertyType.IECGOSTCOTs];

        public IPropertyBase EDTProp => Object[PropertyType.EDT];

        public int BkScanCot
        {
            // The unset default of 2 matches the value OnChangeTypeServer writes for MT servers.
            get { return BkScanCotProp.Get(2); }
            set { BkScanCotProp.Set(value); }
        }

        public IPropertyBase BkScanCotProp => Object[PropertyType.BkScanCOT];

        public bool CP24
        {
            get { return Object.Get(PropertyType.CP24, false); }
            set { Object.Set(PropertyType.CP24, value); }
        }

        /// <summary>
        /// New channels take the defaults for their current server type.
        /// </summary>
        public override void OnNewCreate()
        {
            // Applies the type-dependent defaults for whatever TypeServer reports at creation.
            OnChangeTypeServer(TypeServer); 
        }

        protected override void OnChangeTypeServer(TypeServer type)
        {
            // The base handler runs first, so the three assignments below are the last writes to
            // these properties in this call.
            base.OnChangeTypeServer(type);
            // MT servers use cause 2 with current timestamps and without GOST causes; all other
            // types use cause 3 with GOST causes on. Switching type overwrites any values the user
            // set for these.
            if(type == TypeServer.MT)
            {
                // For example, switching an MT channel to any other type moves BkScanCot from 2 to
                // 3, turns IECGOSTCOTs on and turns TimestampCurr off.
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
    }
}
