/*
 * Models one controller input/output signal on top of a grid object: the constructor builds the
 * Properties wrapper and the Toi identifier, and most settings are read and written through
 * Properties. Activity per centre is kept in one byte, MaskCenters, and Active1..Active8,
 * SetActive and GetActive all go through it, filtered by the controller's own centre mask.
 * Per-centre addresses are eight consecutive property slots. Calculated slots get a calculator at
 * construction that yields the default address while Activity is true and 0 otherwise, and
 * RaiseAddress re-triggers them when Activity changes. DefaultForSelectedPUUpdated maps a property
 * name to a reset of that setting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.IKPBasis;
using Melnoro.Common.Maths;

namespace Melnoro.Model.KP
{
    public abstract class InputOutput : Base
    {
        /// <summary>
        /// Identifier of the signal. The constructor seeds it with the parent device's module and
        /// device number, and SetToiInputZeroNumber later adds the pin type and number.
        /// </summary>
        internal TOI Toi;
        protected object[] CIO;

        public abstract TOI GetToi();

        /// <summary>
        /// Конструктор входных/выходных сигналов
        /// </summary>
        /// <param name="parentDevice">Контроллер родитель</param>
        /// <param name="inputOutput">Входной/выходной сигнал КП</param>
        internal InputOutput(Device parentDevice, IObjectBase inputOutput) : base(parentDevice, inputOutput)
        {
            // Properties must be assigned before InitCalculatedProperties runs, because the
            // calculators it installs read Activity through Properties.
            Properties=new IO_Properties(inputOutput);
            Toi = new TOI();
            // The parent device must not be null here, since its module and Devnum are read at
            // construction.
            Toi.Set(parentDevice.Module(), parentDevice.Devnum);
            // Runs last so that Properties already exists. The calculators only capture lambdas,
            // so Activity is evaluated each time an address is calculated, not once now.
            InitCalculatedProperties();
        }
        /// <summary>
        /// Устонавливает номер И-161, без признака Q и Qz
        /// </summary>
        protected void SetToiInputZeroNumber(ETypePin typePin)
        {
            // Only the pin type and the decimal value of Number go into the identifier, with no Q
            // or Qz flag.
            Toi.Set(typePin, Number.DecPlusValue());
        }

        public event EventHandler<PropertyBaseChangedEventArg> ChangedPinnum;
		protected void RaiseChangedPinnum(IPropertyBase property, int oldValue, int value)
        {
            // A null property or an unchanged value raises nothing. Example: a change from 5 to 5
            // is dropped before either the local event or the device is notified.
            if (property == null || value == oldValue)
                return;

            // Old and new timestamp and quality are both taken from the property's current state,
            // so only the pin number differs between the two sides of the event.
            var e = new PropertyBaseChangedEventArg(property, oldValue, value, property.Timestamp, property.Timestamp, property.Quality, property.Quality, false);

            if (ChangedPinnum != null)
                ChangedPinnum(this, e);

			 // Local subscribers are notified first, then the parent device is notified through
			 // Device, which is Parent cast to Device.
			 Device.RaisePinnumOfMeasurementChanged(e);
        }

        /// <summary>
        /// Полное имя сигнала с номером контроллера.
        /// </summary>
        public string FullName { get { return this.FullName(); } }

        /// <summary>
        /// Контроллер к которому относится сигнал.
        /// </summary>
		public Controller Controller {
			get {
				// Signals may sit directly under a controller or one level deeper under a device.
				// In that case the grandparent is used.
				var controller = Parent as Controller;
				if (controller == null)
					return Parent.Parent as Controller;
				return controller;
			}
		}
        /// <summary>
        /// Устройство к которому относится сигнал.
        /// </summary>
		protected Device Device { get { return Parent as Device; } }

        /// <summary>
        /// Коллекция активных каналов, с которыми связан сигнал.
        /// </summary>
        public IEnumerable<ChannelKP> Centers { get { return Controller.Centers; } }

        public IO_Properties Properties { get; private set; }

		public virtual bool UniqueSets 
		{
		    
		    // Derived from the presence of a relation tagged Pu on the object, not from stored
		    // state.
		    get
		    { return this.Object.HasRelationByTag(TagID.Pu); }
		    set
		    { }
		}

        /// <summary>
        /// Получить связанный объект-центр по номеру.
        /// </summary>
        public IObjectBase CenterObject(int indexCenter)
        {
            IObjectDefinition tu;
            // The definition found by the lookup is discarded here; only the child object is
            // returned.
            return CenterObject(indexCenter, out tu);
        }

        /// <summary>
        /// Получить либо установить активность сигнала по маске каналов. Ситуативная
        /// </summary>
        public virtual bool Activity {
            // Defaults to true when nothing is stored.
            get { return Properties.Activity.Get(true); }
            set {
                Properties.Activity.Set(value);
                RaisePropertyChanged("Activity");
				// Changing Activity alters what the address calculators return (0 when inactive),
				// so dependent calculated addresses are re-raised.
				RaiseAddress();
            }
        }

        /// <summary>
        /// Комплексная проверка по всем 8 активностям И маске каналов
        /// </summary>
        public bool ActiveAny{
            get{
                // Activity must be true and at least one centre bit must be set. Example: Activity
                // true with a filtered mask of 0x00 gives false.
                return Activity && ( Active1 || Active2 || Active3 || Active4 || Active5 || Active6 || Active7 || Active8);
            }
        }

        /// <summary>
        /// Получить либо установить активность сигнала по маске каналов.
        /// </summary>
        public bool Active1{
            // Each ActiveN property maps to bit N-1 of MaskCenters. The setters go through
            // SetActive, then raise their own change notification.
            get { return GetActive(0); }
            set{
                SetActive(0, value);
                RaisePropertyChanged("Active1");
            }
        }
        /// <summary>
        /// Получить либо установить активность сигнала по маске каналов.
        /// </summary>
        public bool Active2
        {
            get { return GetActive(1); }
            set
            {
                SetActive(1, value);
                RaisePropertyChanged("Active2");
            }
        }
        /// <summary>
        /// Получить либо установить активность сигнала по маске каналов.
        /// </summary>
        public bool Active3
        {
            get { return GetActive(2); }
            set
            {
                SetActive(2, value);
                RaisePropertyChanged("Active3");
            }
        }
        /// <summary>
        /// Получить либо установить активность сигнала по маске каналов.
        /// </summary>
        public bool Active4
        {
            get { return GetActive(3); }
            set
            {
                SetActive(3, value);
                RaisePropertyChanged("Active4");
            }
        }
        /// <summary>
        /// Получить либо установить активность сигнала по маске каналов.
        /// </summary>
        public bool Active5
        {
            get { return GetActive(4); }
            set
            {
                SetActive(4, value);
                RaisePropertyChanged("Active5");
            }
        }

        /// <summary>
        /// Получить либо установить активность сигнала по маске каналов.
        /// </summary>
        public bool Active6
        {
            get { return GetActive(5); }
            set
            {
                SetActive(5, value);
                RaisePropertyChanged("Active6");
            }
        }

        /// <summary>
        /// Получить либо установить активность сигнала по маске каналов.
        /// </summary>
        public bool Active7
        {
            get { return GetActive(6); }
            set
            {
                SetActive(6, value);
                RaisePropertyChanged("Active7");
            }
        }

        /// <summary>
        /// Получить либо установить активность сигнала по маске каналов.
        /// </summary>
        public bool Active8
        {
            get { return GetActive(7); }
            set
            {
                SetActive(7, value);
                RaisePropertyChanged("Active8");
            }
        }
        /// <summary>
        /// Объединенные значения маски каналов, по которым активен сигнал
        /// </summary>
		public byte MaskCenters{
			get { 
				// The stored mask defaults to 0xff, meaning all centres, when absent.
				int value = Properties.MaskCenters.Get<int>(0xff);
				int mask = 0;
				if (value != 0)
				{
					// The controller's mask is only consulted when the stored value is non-zero. A
					// stored 0 yields 0 without touching the controller.
					mask = this.Controller.MaskCenters();
				}

                // Example: stored 0x0F and a controller mask of 0x05 give 0x05. The cast to byte
                // keeps only the low eight bits, one per centre.
                return (byte)((value) & mask); 
            }
            // Stores the byte as given, unfiltered. Filtering by the controller happens only on
            // read.
            set { Properties.MaskCenters.Set(value);
                RaisePropertyChanged("MaskCenters");
            }
        }

        /// <summary>
        /// Объединенные значения маски групп, по которым активен сигнал
        /// </summary>
        public uint MaskGroups {
            // Defaults to 1 when nothing is stored.
            get { return Properties.MaskGroups.Get<uint>(1); }
            set {
				Properties.MaskGroups.Set(value);
                RaisePropertyChanged("MaskGroups");
			}
        }
        /// <summary>
        /// Получить и установить порядковый номер сигнала(переопределяется в индикации, потому что там не DEVNUM)
        /// </summary>
        public virtual int Pinnum { get { return (short) Number.DecPlusValue(); }
            // Writes are ignored in this base class; the number always comes from Number.
            set { }
        }
        /// <summary>
        /// Получить строку с значениями адреса для каждого индекса центра разделенные "|".
        /// Необходимо для обновления приложения драйвера.
        /// </summary>
        /// <returns>Строка с значениями адресов</returns>
        public string AdrHiadr()
        {
            // Falls back to "-1|-1" when the IP property is absent.
            return Object.Get<string>(PropertyType.IP, "-1|-1");
        }
        /// <summary>
        /// Получить запись в индикации которую использует данный сигнал. Только для измерений.
        /// </summary>
        /// <returns></returns>
	      public virtual PinnumUchet PinnumUchet {
			get { return PinnumUchet.None; }
		}

        /// <summary>
        /// Массив адресов для DI
        /// </summary>
        public IPropertyBase[] AddressArray()
        {
            // Always eight slots, one per centre index 0..7, taken from the base slot lookup even
            // when AddressByNumber is overridden.
            IPropertyBase[] addr = new IPropertyBase[8];
            for (int i = 0; i < 8; i++)
            {
                addr[i] = BaseAddressByNumber(i);
            }
            return addr;
        }

        /// <summary>
        /// Базовый алгоритм получения для DI
        /// </summary>
        public virtual IPropertyBase AddressByNumber(int indexCenter)
        {
            // Derived classes may redirect single-centre lookups. SetAddress and
            // DefaultAddressProperty go through this virtual method, whereas AddressArray does
            // not.
            return BaseAddressByNumber(indexCenter);
        }

        /// <summary>
        /// Базовый алгоритм получения
        /// </summary>
        public virtual IPropertyBase DefaultAddressProperty()
        {
            // Centre 0 serves as the default address source, so DefaultAddress reads slot 0 unless
            // this method or AddressByNumber is overridden.
            return AddressByNumber(0);
        }

        /// <summary>
        /// Типы серверов, поддерживаемых для текущего измерения.
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<TypeServer> SupportedCenterTypes()
        {
            return null;
        }

        public void SetAddress(int indexCenter, int address)
        {
            // Unlike SetActive, which silently ignores a bad index, an address write outside 0..7
            // throws.
            if (indexCenter < 0 || indexCenter >= 8)
                throw new ArgumentOutOfRangeException("indexCenter", indexCenter, "Номер центра должен быть от 0 до 7");

            AddressByNumber(indexCenter).Set(address);
        }

        /// <summary>
        /// Емкость выделяемых под данный сигнал
        /// </summary>
        public virtual int CapacityPins()
        {
            return 1;
        }

        /// <summary>
        /// Сравнивает совпадение 2-х точек по их описаниям уу.н1н2н3-ии.нн(Toi)
        /// </summary>
        public bool IsEqual(InputOutput input, bool isCommand = false)
        {
            // Identifiers are compared only when both sides have one. With isCommand set, the base
            // GetToiCommand returns null, so the comparison yields false unless a derived class
            // supplies a command identifier.
            if (this == null) return false;
            
            var toi = isCommand ? GetToiCommand() : GetToi();
            var toiInput = input == null ? null : (isCommand ? input.GetToiCommand() : input.GetToi());

            if (toi == null || toiInput == null) return false;

            return toi.Equals(toiInput);
        }

        /// <summary>
        /// Для измерений получение их по адресу центра
        /// </summary>
        public virtual TOI GetToiCommand()
        {
            return null;
        }

        public virtual TOI GetUniqueToiCommand()
        {
            var toi = GetToi();
            var toiTu = GetToiCommand();
            // The command identifier is reported only when it exists and differs from the signal's
            // own identifier. An identical one returns null, as does a missing one.
            if (toi == null || toiTu == null || toi.Equals(toiTu))
                return null;
            return toiTu;
        }

        public override string ToString()
        {
            return string.Format("№{0} {1}", Pinnum, Name);
        }

        /// <summary>
        /// Формат изменения значений выдаваемого измерения (для измерений в PIORP)
        /// </summary>
		public virtual string MeasureUnit {
			get {
				return Properties.MeasureUnit.Get (string.Empty);
			}
			set {
				Properties.MeasureUnit.Set (value);
				RaisePropertyChanged("MeasureUnit");
			}
		}

        /// <summary>
        /// Адрес по умолчанию
        /// </summary>
		public virtual int DefaultAddress {
            // Reads the default address slot, giving 0 when it holds no value.
            get { return DefaultAddressProperty().Get(0); }
		}
        /// <summary>
        /// Синоним Pinnum
        /// </summary>
		public virtual int MeasurementID {
            // Reads return Pinnum, while writes go to the separate MeasurementID property, so a
            // written value is not what this getter returns in the base class.
            get{ return Pinnum; }
            set {
                Properties.MeasurementID.Set(value);
				RaisePropertyChanged("MeasurementID");
            }
        }

        /// <summary>
        /// Получение свойства отвечающего за адрес выдачи команды TU
        /// </summary>
        public Parameter CommandTu { get { return GetParameter(PropertyType.CE, TypeTransformOfValue.Default); } }

        /// <summary>
        /// Получение/установка адреса выдачи ТУ
        /// </summary>
        public int IoaCommand { 
            // Reads 0 when the command address is not set.
            get { return CommandTu.Get<int>(0); }
            set { CommandTu.Set(value); }
        }

        /// <summary>
        /// Обновляет свойства DI, измерений и ТУ, чтобы значения соответствовали значениям по умолчанию для данного устройства
        /// </summary>
        /// <param name="property">Имя обновляемого свойства</param>
        /// <param name="indexCenter">Номер центра, в котором происходит обновление</param>
        /// <returns></returns>
        public virtual bool DefaultForSelectedPUUpdated (string property, short indexCenter = -1)
        {
            // The incoming name is normalised with NameProperty before matching, so the cases
            // below compare against that result.
            var name = property.NameProperty();
            bool isUpdated = false;
            switch (name)
            {
                case "Address":
                case "AddressPu":
                    // Address resets need a concrete centre. With a negative indexCenter the
                    // method returns false without changing anything.
                    if (indexCenter < 0)
                        return isUpdated;
                    // Resetting the address writes 0 into that centre's slot. An index above 7
                    // throws in SetAddress.
                    SetAddress(indexCenter,0);
                    break;
                case "IoaCommand":
                    IoaCommand = 0;
                    break;
                case "Active1":
                    // Each ActiveN reset clears that centre's bit through the ActiveN setter,
                    // which also raises the property notification.
                    Active1 = false;
                    break;
                case "Active2":
                    Active2 = false;
                    break;
                case "Active3":
                    Active3 = false;
                    break;
                case "Active4":
                    Active4 = false;
                    break;
                case "Active5":
                    Active5 = false;
                    break;
                case "Active6":
                    Active6 = false;
                    break;
                case "Active7":
                    Active7 = false;
                    break;
                case "Active8":
                    Active8 = false;
                    break;
                default:
                    isUpdated = false;
                    break;
            }
            if (isUpdated)
                return isUpdated;
            isUpdated = true;
            // A non-negative indexCenter ends the method here with true. The per-signal settings
            // in the second switch are reset only for calls without a centre (indexCenter below
            // 0).
            if(indexCenter >= 0)
                return isUpdated;
            switch (name)
            {
                case"Activity":
                    Activity  = false;
                    break;
                case "UniqueSets":
                    UniqueSets = false;
                    break;
                case "Inversion":
                    Properties.Inversion.SetDefault();
                    break;
                case "MaskGroups":
                    uint uint32;
                    // The definition's default value is parsed from its string form. If it is not
                    // a valid uint, MaskGroups is left unchanged.
                    if (!uint.TryParse(Properties.MaskGroups.Definition.DefaultValue.ToString(), out uint32))
                        break;
                    MaskGroups = uint32;
                    break;
                case "Threshold1":
                case "Threshold1KfValue":
                case "Threshold1Value":
                    // A threshold name and its KfValue and Value variants all clear the same
                    // threshold property, which is set to null rather than to its definition
                    // default.
                    Properties.Threshold1.Set(null);
                    break;
                case "Threshold2":
                case "Threshold2KfValue":
                case "Threshold2Value":
                    Properties.Threshold2.Set(null);
                    break;
                case "Threshold3":
                case "Threshold3KfValue":
                case "Threshold3Value":
                    Properties.Threshold3.Set(null);
                    break;
                case "Threshold4":
                case "Threshold4KfValue":
                case "Threshold4Value":
                    Properties.Threshold4.Set(null);
                    break;
                case "Threshold5":
                case "Threshold5KfValue":
                case "Threshold5Value":
                    Properties.Threshold5.Set(null);
                    break;
                case "Threshold6":
                case "Threshold6KfValue":
                case "Threshold6Value":
                    Properties.Threshold6.Set(null);
                    break;
                case "PeriodMeasure":
                    Properties.PeriodMeasure.SetDefault();
                    break;
                case "PeriodPolling":
                    Properties.PeriodPolling.SetDefault();
                    break;
                case "TimeSwitching":
                    Properties.TimeSwitching.SetDefault();
                    break;
                case "TimeRetention":
                    Properties.TimeRetention.SetDefault();
                    break;
                case "TypeEvent":
                    Properties.TypeEvent.SetDefault();
                    break;
                case "Coefficient":
                    Properties.Coefficient.SetDefault();
                    break;
                case "ApertVal":
                case "ApertValText":
                    Properties.ApertVal.SetDefault();
                    break;
                case "MeasurementID":
                    Properties.MeasurementID.SetDefault();
                    break;
                case "MeasureUnit":
                    Properties.MeasureUnit.SetDefault();
                    break;
                case "OutputRangeOfSensor":
                    Properties.OutputRangeOfSensor.SetDefault();
                    break;
                case "TransformationEU":
                    Properties.TransformationEU.SetDefault();
                    break;
                case "MinimumInput":
                    Properties.MinimumInput.SetDefault();
                    break;
                case "MaximumInput":
                    Properties.MaximumInput.SetDefault();
                    break;
                case "PriorityQueue":
                    Properties.PriorityQueue.SetDefault();
                    break;
                case "PrioritySignal":
                    Properties.PrioritySignal.SetDefault();
                    break;
                case "FilterTime":
                    Properties.FilterTime.SetDefault();
                    break;
                case "TimeSuppressionThreshold":
                    Properties.TimeSuppressionThreshold.SetDefault();
                    break;
                case "AveragingTime":
                    Properties.AveragingTime.SetDefault();
                    break;
                case "Deviation":
                    Properties.Deviation.SetDefault();
                    break;
                case "TimeSuppressionOfRejection":
                    Properties.TimeSuppressionOfRejection.SetDefault();
                    break;
                case "ControlBreakLoop":
                    Properties.ControlBreakLoop.SetDefault();
                    break;
                case "CountAttemptsInclude":
                    Properties.CountAttemptsInclude.SetDefault();
                    break;
                case "PauseBetweenAttempts":
                    Properties.PauseBetweenAttempts.SetDefault();
                    break;
                case "HoldTime":
                    Properties.HoldTime.SetDefault();
                    break;
                case "Timeout4Threshold":
                    Properties.Timeout4Threshold.SetDefault();
                    break;
                case "Timeout3Threshold":
                    Properties.Timeout3Threshold.SetDefault();
                    break;
                case "Timeout2Threshold":
                    Properties.Timeout2Threshold.SetDefault();
                    break;
                case "Timeout1Threshold":
                    Properties.Timeout1Threshold.SetDefault();
                    break;
                case "Timeout4":
                    Properties.Timeout4.SetDefault();
                    break;
                case "Timeout3":
                    Properties.Timeout3.SetDefault();
                    break;
                case "Timeout2":
                    Properties.Timeout2.SetDefault();
                    break;
                case "Timeout1":
                    Properties.Timeout1.SetDefault();
                    break;
                case "FixedImplied":
                    Properties.FixedImplied.SetDefault();
                    break;
                case "ResetData":
                    Properties.ResetData.SetDefault();
                    break;
                case "Energy":
                    Properties.Energy.SetDefault();
                    break;
                case "KoefVoltage":
                    Properties.KoefVoltage.SetDefault();
                    break;
                case "KoefCurrent":
                    Properties.KoefCurrent.SetDefault();
                    break;
                case "Timestamp":
                    Properties.Timestamp.SetDefault();
                    break;
                case "Mechout":
                    Properties.Mechout.SetDefault();
                    break;
                case "TypeTII":
                    Properties.TypeTII.SetDefault();
                    break;
                default:
                    // Names matched by neither switch make the method return false.
                    isUpdated = false;
                    break;
            }
            return isUpdated;
        }

        #region protected-функции

        /// <summary>
        /// Устанавливает на выбранном центре сигнал активным
        /// </summary>
        /// <param name="indexCenter"></param>
        /// <param name="active"></param>
        public void SetActive(int indexCenter, bool active)
        {
            // Indexes outside 0..7 are ignored without error.
            if (indexCenter < 0 || indexCenter > 7)
                return;
			// The new mask is built from the getter's value, which is already filtered by the
			// controller mask, not from the raw stored value. It is then stored through the
			// MaskCenters setter.
			MaskCenters =	MaskCenters.UpdatedMaskByValue(indexCenter, active);
        }

        /// <summary>
        /// Проверяет на активность в необходимом Ц
        /// </summary>
        /// <param name="indexCenter">номер Ц</param>
        /// <returns></returns>
        public bool GetActive(int indexCenter)
        {
			// Reads the filtered mask, so the result reflects both the stored bits and the
			// controller's centres.
			return	MaskCenters.GetBitValueByIndex( indexCenter, 8);
        }

		public void RaiseAddress()
		{
			// Only calculated address slots can be re-raised; plain stored slots are skipped.
			foreach (var calculatedProperty in AddressArray().OfType<CalculatedAddressProperty>())
			{
				calculatedProperty.Raise();
			}
			
		}

        private void InitCalculatedProperties()
        {
            foreach (var p in AddressArray())
            {
                CalculatedAddressProperty calculatedProperty = p as CalculatedAddressProperty;
                if (calculatedProperty == null)
                    continue;
                // Each calculated slot returns the common default address for its centre while the
                // signal is active and 0 otherwise. AllowedAddressSetter decides per centre
                // whether writes are accepted.
                calculatedProperty.SetValueCalculator(indexCenter => Activity ? this.GetIoaCommonDefault(indexCenter) : 0, null,AllowedAddressSetter);
            }
            // CommandTu may be null or backed by a non-calculated property; in either case no
            // calculator is installed.
            var calculatedTu = CommandTu!=null?CommandTu.SourceProperty as CalculatedAddressProperty : null;
            if (calculatedTu != null)
                calculatedTu.SetValueCalculator(_=> Activity ? this.GetIoaCommandDefault(-1) : 0, null, null);
        }

        protected virtual bool AllowedAddressSetter(int indexCenter)
        {
			// A negative index or a centre with no matching PU channel allows the write.
			var channelPU = indexCenter < 0 ? null : Centers.OfType<ChannelPU>().FirstOrDefault(ch => ch.NumberSection == indexCenter);
			if (channelPU == null)
				return true;
			// When a PU channel exists for the section, writes are allowed only if it has a server
			// type other than None.
			return channelPU.TypeServer != TypeServer.None;
        }

        private IPropertyBase BaseAddressByNumber(int indexCenter)
        {
            // Address slots are consecutive property types from AddressObjInf1. Example: centre 3 reads
            // AddressObjInf1 + 3.
            return Object[(PropertyType)((int)PropertyType.AddressObjInf1 + indexCenter)];
        }

		protected IObjectBase CenterObject(int indexCenter, out IObjectDefinition definition)
		{
		    // Without a Pu relation there is no centre definition, so both outputs are null.
		    IObjectRelation rel = Object.FirstRelationByTag(TagID.Pu);
            
		    if(rel==null)
		    {
		        definition = null;
		        return null;
		    }
            definition = rel.Object;
            // Child numbers are 1-based while centre indexes are 0-based. Example: centre 0
            // selects the child of the related definition whose first number is 1.
            return
                    Object.Child(o => o.Definition == rel.Object && o.GetNumber(1) == indexCenter + 1);
		}



		#endregion
	}
}
