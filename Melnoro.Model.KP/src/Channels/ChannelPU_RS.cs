using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using NLog;
using Melnoro.Dictionary;
using Melnoro.Features;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Attributes;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Strings;
using Grid;
using Grid.Logic;
using System;
using ExtensionsInternal = Melnoro.Model.KP.ExtensionsInternal;

namespace Melnoro.Model.KP.Channels
{
    /// <summary>
    /// Создает канал RS
    /// </summary>
    /// <remarks>
    /// <para>Свойства </para>
    /// <para>Interface - Интерфейс</para>
    /// <para>ModemType - Модем</para>
    /// <para>EnableSqueeze - Сжимать команды</para>
    /// <para>Baudrate - Скорость передачи</para>
    /// <para>Parity - Контроль четности</para>
    /// <para>SqueezeLength - Длина пакета без сжатия</para>
    /// <para>SuicideTimeoutAfter - "-" Самоубийство: время ожидания после команды</para>
    /// <para>SuicideTimeoutBefore - "+" Самоубийство: время ожидания перед командой</para>
    /// </remarks>
    public class ChannelPU_RS : ChannelPU, IDisposable
    {
        #region Properties & Fields

        /// <summary>
        /// Интерфейс
        /// </summary>
        [Browsable(false)]
        public InterfaceRS Interface
        {
            get
            {
                // This returns null when the channel has no interface or the interface is not an
                // RS one. Baudrate and Parity depend on that null to choose their own property.
                var ifce = ExtensionChannel.GetInterface(this) as InterfaceRS;
                if(ifce == null)
                    return null;
                return ifce;
            }
        }

        /// <summary>
        /// Модем
        /// </summary>
        [Category("CatChannelConnection")]
        [DisplayName("DataProtocol.Prop.Property_701")]
        [Description("DataProtocol.Prop.Property_701_Desc")]
        [DefaultValue(ModemType.NoModem)]
        [ModemPad]
        public ModemType ModemType
        {
            // Storing the value first matters, because ConnectToModem and Modem.Update read
            // ModemType back from the property. The Changed handler then calls ConnectToModem a
            // second time; this is harmless because a second call finds Modem already created.
            set { ModemTypeProperty.Set(value); ConnectToModem(value); }
            get
            { return ModemTypeProperty.Get(ModemType.NoModem); }
        }

        /// <summary>
        /// Сжимать команды
        /// </summary>
        [Category("CatChannelConnection")]
        [DisplayName("DataProtocol.Prop.Property_528")]
        [Description("DataProtocol.Prop.Property_528_Desc")]
        [DefaultValue(true)]
        public bool EnableSqueeze
        {
            set { EnableSqueezeProperty.Set(value); }
            get { return EnableSqueezeProperty.Get(true); }
        }

        /// <summary>
        /// Ключ словаря Свойство - Сжимать команды
        /// </summary>
        public IPropertyBase EnableSqueezeProperty { get { return Object[PropertyType.EnableSqueeze]; } }

        /// <summary>
        /// Ключ словаря Свойство - Модем
        /// </summary>
        public IPropertyBase ModemTypeProperty { get { return Object[PropertyType.ModemType]; } }

        /// <summary>
        /// Скорость передачи - делегат, на ноль показывает свое свойство, на 1 - свойство интерфейса
        /// </summary>
        [Category("CatChannelConnection")]
        [DisplayName("DataProtocol.Prop.Property_632")]
        [Description("DataProtocol.Prop.Property_632_Desc")]
        [DefaultValue(Melnoro.IKPBasis.BaudRate.b9600)]
        [DecimalValue(EnableZero = false)]
        [UseRangeLocal]
        public IPropertyBase Baudrate
        {
            get
            {
                // On Linux, a channel bound to an RS interface shows and edits the interface's
                // baud rate instead of its own. Both therefore always refer to the same property.
                if (this.Controller.OnLinux() && Interface != null)//Применение скорости только для Цепи, под linux устройства открытые в линейном порту (/dev/ttyS0), запрещается изменить его скорость
                    return Interface.BaudRateProperty;
                return Object[PropertyType.BaudRate]; 
            }
        }

        /// <summary>
        /// Контроль четности - делегат, на ноль показывает свое свойство, на 1 - свойство интерфейса
        /// </summary>
        [Category("CatChannelConnection")]
        [DisplayName("DataProtocol.Prop.Property_302")]
        [Description("DataProtocol.Prop.Property_302_Desc")]
        [RangeExclude(16)]
        public IPropertyBase Parity
        {
            get
            {
                // The same Linux rule as Baudrate: parity is taken from the interface property
                // when an RS interface exists.
                if (this.Controller.OnLinux() && Interface != null)//Применение скорости только для Цепи, под linux устройства открытые в линейном порту (/dev/ttyS0), запрещается изменить его контроль четности
                    return Interface.ParityProperty;
                return Object[PropertyType.Parity];
            }
        }

        /// <summary>
        /// Длина пакета без сжатия - (нужно для Измерений)
        /// </summary>
        [Category("CatChannelConnection")]
        [DisplayName("DataProtocol.Prop.Property_508")]
        [Description("DataProtocol.Prop.Property_508_Desc")]
        [DecimalValue(EnableZero = false)]
        [DefaultValue(127)]
        public IPropertyBase SqueezeLength { get { return Object[PropertyType.SqueezeLength]; } }

        /// <summary>
        /// Самоубийство: время ожидания ПОСЛЕ команды (с)
        /// </summary>
        [Category("CatExchTimeout")]
        [DisplayName("DataProtocol.Prop.Property_67")]
        [Description("DataProtocol.Prop.Property_67_Desc")]
        [DecimalValue(EnableZero = true)]
        [RangeNoCheckOff]
        [iec104]
        [Range(100)]
        public IPropertyBase SuicideTimeoutAfter { get { return Object[PropertyType.SuicideTimeoutAfter]; } }
        
        /// <summary>
        /// Самоубийство: время ожидания ПЕРЕД командой (с)
        /// </summary>
        [Category("CatExchTimeout")]
        [DisplayName("DataProtocol.Prop.Property_69")]
        [Description("DataProtocol.Prop.Property_69_Desc")]
        [DecimalValue(EnableZero = true)]
        [RangeNoCheckOff]
        [iec104]
        [Range(100)]
        public IPropertyBase SuicideTimeoutBefore { get { return Object[PropertyType.SuicideTimeoutBefore]; } }
        #endregion Properties & Fields

        #region Modem
        /// <summary>
        /// Создает объект класса Modem и выбирая свойства выводит в панель свойств *.mdm файла.
        /// </summary>
        /// <param name="type"></param>
        private void ConnectToModem(ModemType type)
        {
            // Choosing "not used" drops the Modem wrapper and deletes its configuration child
            // object, so the modem settings are lost rather than hidden.
            if (type == ModemType.NoModem)
            {
                Modem = null;
                IObjectBase objModem = Object.FindChild(FnController.IsChannelConfigModem, SearchMode.OneLevel);
                if (objModem != null)
                    RemoveObject(objModem);
            }
            else if (Modem == null)
            {
                // A modem object is created only when none is attached yet. Switching between two
                // modem types keeps the existing child and its settings, and only Update rewrites
                // the command file.
                IObjectBase objModem = FnDictionary.AddAllowSelectObjectToParent(Parent.Object, Object, FnController.IsChannelConfigModem, AddressSpace);

                if (objModem != null)
                {
                    Modem = new Modem(this, objModem);
                    // проверка сохраненного значения 
                    int savedPortnum = Modem.ModemResetPort.Get<int>(0);
                    // Port 0 ("no reset pin") is always allowed. Each controller family adds its
                    // own allowed reset ports, and a saved port outside that set is reset to 0.
                    // For example, a saved 113 on a CP controller becomes 0, while on an MP
                    // controller it is kept.
                    List<IValueRange> banPortnums = new List<IValueRange>() { new ValueRange("0", 0f, 0.0f, 1f) };
                    if (Parent.IsUSPDControllerType())
                    {
                        banPortnums.Add(new ValueRange("9-10", 9f, 10f, 1f));
                        if (!(savedPortnum == 0 || savedPortnum == 9 || savedPortnum == 10)) // попался неподходящий номер порта
                            Modem.ModemResetPort.Set(0); 
                    }
                    else if (Parent.IsCPControllerType())
                    {
                        banPortnums.Add(new ValueRange("201-202", 201f, 202f, 1f));
                        if (!(savedPortnum == 0 || savedPortnum == 201 || savedPortnum == 202)) // попался неподходящий номер порта
                            Modem.ModemResetPort.Set(0);
                    }
                    else if (Parent.IsMPControllerType())
                    {
                        banPortnums.Add(new ValueRange("101-102", 101f, 102f, 1f));
                        banPortnums.Add(new ValueRange("113", 113f, 113f, 1f));
                        if (!(savedPortnum == 0 || savedPortnum == 101 || savedPortnum == 102 || savedPortnum == 113))// попался неподходящий номер порта
                            Modem.ModemResetPort.Set(0);
                    }
                    else
                        Modem.ModemResetPort.Set(0);

                    Modem.ModemResetPort.Ranges = banPortnums;
                }
            }
            // This runs for both a new and an existing modem, so the command file name is
            // refreshed on every type change.
            if (Modem != null)
                Modem.Update();
        }

        /// <summary>
        /// Обработчик события изменеия типа модема
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Данные события</param>
        private void ModemTypePropertyChanged(object sender, PropertyBaseChangedEventArg e)
        {
            ConnectToModem((ModemType)e.NewValue);
        }

        /// <summary>
        /// Модем
        /// </summary>
        [Browsable(false)]
        public Modem Modem { get; private set; }
        
        /// <summary>
        /// Set modem type from the modem.mdm file name
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public ModemType SetModemTypeFromModemCommandFile(string value)
        {
            // A null name and an empty name both map to Not_use. Any other unrecognised file name
            // counts as a generic Modem, whose file Update later renames to
            // CurrentModem_<section>.mdm.
            var type = ModemType.NoModem;
            if (value == null)
            {
                ModemType = type;
                return type;
            }
            // The file names must stay identical to those written in Modem.Update, or a saved
            // configuration would reload as a different modem type. The match is case-sensitive.
            switch (value)
            {
                case ("Transparent.mdm"):
                    type = ModemType.TransparentMode;
                    break;
                case ("RadioLine.mdm"):
                    type = ModemType.RadioLine;
                    break;
                case ("DedicatedLine.mdm"):
                    type = ModemType.DedicatedLine;
                    break;
                case ("DialupLine.mdm"):
                    type = ModemType.DialupLine;
                    break;
                case ("ZyX336E.mdm"):
                    type = ModemType.ZyXEL_U_336E;
                    break;
                case ("GSP1620.mdm"):
                    type = ModemType.GSP_Qualcomm1620;
                    break;
                case ("Wavecom.mdm"):
                    type = ModemType.GPRS_Wavecom;
                    break;
                case ("fargom100.mdm"):
                    type = ModemType.GPRS_FargoMaestro100;
                    break;
                case (""):
                    type = ModemType.NoModem;
                    break;
                default:
                    type = ModemType.UserSet;
                    break;
            }

            ModemType = type;
            return type;
        }
        #endregion Modem

        internal ChannelPU_RS(Controller controller, IObjectBase channel)
            : base(controller, channel)
        {
            // This runs before the Changed handler is attached, so loading an existing channel
            // rebuilds the Modem wrapper without triggering the handler.
            ConnectToModem(ModemType);
            if (ModemTypeProperty != null)
                ModemTypeProperty.Changed += ModemTypePropertyChanged;
        }

        /// <summary>
        /// The handler is detached so that a disposed channel no longer reacts to modem-type
        /// changes on its property object.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            if (ModemTypeProperty != null)
                ModemTypeProperty.Changed -= ModemTypePropertyChanged;
        }
    }
}
