/*
 * Models a USPD-type controller. It gives typed access to the measure-period property and selects
 * a reserve TS input among its InputTSTII_USPD children, storing the choice by number in
 * Config.ReservePowerTC. It also lists its TS inputs and reports fixed interface counts per group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Grid.Logic;
using NLog;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.InternalMeasurements;

namespace Melnoro.Model.KP
{
    public class ControllerUSPD : Controller
    {
        public ControllerUSPD(AgentController agent, IObjectBase controllerAgent) : base(agent, controllerAgent)
        {
        }

        public IPropertyBase TcFixedMinProperty { get { return Object[PropertyType.PeriodMeasureTS]; } }
        public int TcFixedMin
        {
            get { return TcFixedMinProperty.Get<int>(); }
            set { TcFixedMinProperty.Set(value);}
        }


        public IEnumerable<InputTSTII_USPD> ReserveInputsTS { get { return InputsTSTII().OrderBy(ts => ts.Name); } }

        public InputTSTII_USPD SelectReserveInputsTS
        {
            // Candidates are the InputTSTII_USPD children ordered by Name, and the first whose
            // Number equals Config.ReservePowerTC is selected; assigning null stores 0.
            get { return ReserveInputsTS.FirstOrDefault(i => i.Number == Config.ReservePowerTC); }
            set { if (value != null) Config.ReservePowerTC = value.Number;
                else Config.ReservePowerTC = 0;
            }
        }

        public IPropertyBase AddressMeterTIProperty
        {
            get
            {
                var inputsMeterTI = InputOutputs<Input_MeterTI>();
                // Null when there is no Input_MeterTI input; otherwise the address property of the
                // first one.
                if (inputsMeterTI.IsNullOrEmpty()) return null;
                return inputsMeterTI.First().AddressObjectInfo();
            }
        }

        public override void InitAddress(IPropertyBase property)
        {
        }
        #region Выборка объектов

        public IEnumerable<InputTSTII_USPD> InputsTSTII()
        {
            return Children.OfType<InputTSTII_USPD>();
        }
        public IEnumerable<InputOutput> InputsTS()
        {
            var inputs = new List<InputOutput>();
            inputs.AddRange(Children.OfType<InputTS_CTS>());
            inputs.AddRange(Children.OfType<InputTS_Special>());
            return inputs;
        }

        #endregion
        
        protected override KP_Interface GetStartInterfacesForAdd(KP_InterfaceGroup group)
        {
            // RS232 additions start at Логин_USPD; other groups use the base start interface.
            if (group == KP_InterfaceGroup.RS232) return KP_Interface.Логин_USPD;
            return base.GetStartInterfacesForAdd(group);
        }

        protected override int GetCountAvailableInterfacesBy(KP_InterfaceGroup group, bool defaultCount = false)
        {
            // Fixed counts: one each for RS232, VipNet and LAN, eight for RS485, and zero for any
            // other group.
            switch (group)
            {
                case KP_InterfaceGroup.RS232:
                case KP_InterfaceGroup.ИнтерфейсыVipNet:
                case KP_InterfaceGroup.LAN: return 1;
                case KP_InterfaceGroup.RS485: return 8;
                default:
                    return 0;
            }
        }
    }


}
