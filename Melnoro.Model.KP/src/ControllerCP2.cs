/*
 * CP2 controller model that puts typed accessors over its grid object and its child objects.
 * Boolean settings read and write properties of Object, and the TS inputs from InputTS_CP2 and
 * InputTS_Special children are switched on or off together. The TM subblock task is kept in a
 * backing field and fetched through LazyInitTask. RefreshChannelSubblocs uses that task to decide
 * whether subblock channels should exist, then removes, recreates and re-sorts them. Interface
 * counts are fixed per interface group, and only RS-485 depends on the device subtype.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Grid;

namespace Melnoro.Model.KP
{
    public class ControllerCP2 : Controller
    {
        public ControllerCP2(AgentController agent, IObjectBase controllerAgent) : base(agent, controllerAgent)
        {

        }

        /// <summary>
        /// Не перезагружать АРК2 (только для CP2) в случае изменения параметров обмена
        /// 0 - допустить перезагрузку,
        /// 1 - не перезагружать
        /// </summary>
        public bool ARK2Forever
        {
            get { return ARK2ForeverProp.Get<bool>(true); }
            set { ARK2ForeverProp.Set(value); }
        }
        public IPropertyBase ARK2ForeverProp => Object[PropertyType.PROPERTY_ARK2FOREVER];

        /// <summary>
        /// CP2 для триады "прошлые" данные
        /// </summary>
        public bool TM_prdata
        {
            get { return TM_prdataProp.Get<bool>(); }
            set { TM_prdataProp.Set(value); }
        }
        public IPropertyBase TM_prdataProp => Object[PropertyType.PROPERTY_TMPRDATA];

        /// <summary>
        /// Режим работы основного окна ТИТ
        /// 0 - ТС+ТИТ, сообщения, внутренние, общее
        /// 1 - др. интерфейса
        /// другие значения, оставляем прежнее значение
        /// </summary>
        public IPropertyBase HashTITMode => Object[PropertyType.PROPERTY_HASH_TITMODE];

        #region Input (ИО)

        /// <summary>
        /// Включить/отключить внутренние ТС
        /// </summary>
        public bool EnableInnerTS
        {
            // True as soon as one TS input is active. With no TS inputs it is false, and setting
            // it then changes nothing, so setting it to true can still read back false.
            get { return InputsTS().Any(i => i.Activity); }
            set
            {
                IEnumerable<InputOutput> TS = InputsTS();
                foreach (InputOutput i in TS)
                {
                    i.Activity = value;
                }
            }
        }

        public IPropertyBase AddressMeterTIProperty
        {
            get
            {
                // Only the first Input_MeterTI child is used; when there is none, the property is
                // null rather than throwing.
                var input = InputOutputs<Input_MeterTI>();
                return input.IsNullOrEmpty() ? null : input.First().AddressObjectInfo();
            }
        }

        public IEnumerable<InputOutput> InputsTS_CP2()
        {
            // Deferred query: Children is read again on each enumeration, unlike InputsTS, which
            // copies the results into a list.
            return from x in Children.OfType<InputTS_CP2>() select x;
        }

        public IEnumerable<InputOutput> InputsTS()
        {
            List<InputOutput> inputOutputList = new List<InputOutput>();
            inputOutputList.AddRange(from x in Children.OfType<InputTS_CP2>() select x);
            inputOutputList.AddRange(from x in Children.OfType<InputTS_Special>() select x);
            return inputOutputList;
        }
        #endregion

        #region Задания
        /// <summary>
        /// Сбор данных нижнего уровня
        /// </summary>
        TaskSubTM _tmSub;
        /// <summary>
        /// The task comes from LazyInitTask, with _tmSub passed by reference so that helper can
        /// store it in the backing field.
        /// </summary>
        public TaskSubTM TM => LazyInitTask(ref _tmSub, this);

        #endregion 

        internal void RefreshChannelSubblocs()
        {
            // Copied to an array before any Remove call, so the loops below never enumerate the
            // collection they change.
            var channels = ChannelsSubblocs().ToArray();

            // When no subblock links to a serial port, subblock channels are not needed; this also
            // holds when TM has no subblocks at all, because All on an empty sequence is true.
            if (TM.GetSubblocs().All(sub => !sub.LinkToSerialPort()))
            {
                if (channels.Any())
                {
                    foreach (var channel in channels)
                    {
                        channel.Remove();
                    }

                    // Reads the live list again; sorting runs only if a remaining subblock channel
                    // has a negative section number.
                    if (ChannelsSubblocs().Any(ch => ch.NumberSection < 0))
                    {
                        ChannelLogic.SortChannelsKP(this);
                    }
                }
            }
            else
            {
                // If even one channel has lost its incoming links, every subblock channel is
                // removed, not only the unlinked ones, so the set is rebuilt below.
                if (channels.Any(ch => !ch.Object.IncomingLinks.Any()))
                {
                    foreach (var channel in channels)
                    {
                        channel.Remove();
                    }

                    channels = ChannelsSubblocs().ToArray();
                }

                // Channels are created only when none exist, so a set whose channels all keep
                // incoming links is left as it is.
                if (!channels.Any())
                {
                    var createChannelSubbloks = Channels.CreateChannelSubbloks();
                    if (ChannelsSubblocs().Any(ch => ch.NumberSection < 0))
                    {
                        // The newly created channels are passed to the sort along with the
                        // controller.
                        ChannelLogic.SortChannelsKP(this, createChannelSubbloks);
                    }
                }
            }
        }

        private IEnumerable<ChannelSubblocs> ChannelsSubblocs()
        {
            return from x in ChannelsAll.OfType<ChannelSubblocs>() select x;
        }

        /// <summary>
        /// Fixed interface counts for CP2: one I41, one CAN, one RS-232 and two Ethernet. RS-485 is 4 for
        /// KP400_12, 6 for KP400_13, and 2 otherwise. Any other group gives 0, and defaultCount
        /// does not change the result.
        /// </summary>
        override protected int GetCountAvailableInterfacesBy(KP_InterfaceGroup group, bool defaultCount = false)
        {
            switch (group)
            {
                case KP_InterfaceGroup.I41:
                case KP_InterfaceGroup.CAN:
                case KP_InterfaceGroup.RS232:
                    return 1;
                case KP_InterfaceGroup.LAN:
                    return 2;
                case KP_InterfaceGroup.RS485:
                    // The subtype comes from the object's definition.
                    switch (Object.Definition.SubType.ID)
                    {
                        case ObjectSubtype.KP400_12: return 4;
                        case ObjectSubtype.KP400_13: return 6;
                    }
                    return 2;
            }
            return 0;
        }
    }
}
