using System;
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP.Controllers.Extensions;
using Thread.Utils;

namespace Melnoro.Model.KP.Controllers
{
	/// <summary>
	/// Meter connection settings of a controller; editing one kind of voltage revalidates the other
	/// kind so phase and line values stay consistent.
	/// </summary>
	public class AccessionConfig
	{
		public AccessionConfig(Controller controller)
		{
			Properties = new AccessionConfigProperties(controller.Object);

			// Each subscription is skipped when the controller object lacks that property, so only
			// present properties trigger revalidation.
			if (Properties.PhasePrimaryVoltage != null)
                ((IPropertyBaseEvents)Properties.PhasePrimaryVoltage).Changed += PhasePrimaryVoltage_Changed;

            if (Properties.PhaseSecondaryVoltage != null)
                ((IPropertyBaseEvents)Properties.PhaseSecondaryVoltage).Changed += PhaseSecondaryVoltage_Changed;

            if (Properties.LinearPrimaryVoltage != null)
                ((IPropertyBaseEvents)Properties.LinearPrimaryVoltage).Changed += LinearPrimaryVoltage_Changed;

            if (Properties.LinearSecondaryVoltage != null)
                ((IPropertyBaseEvents)Properties.LinearSecondaryVoltage).Changed += LinearSecondaryVoltage_Changed;
		}

        /// <summary>
        /// A line voltage change revalidates the phase voltage and then notifies listeners.
        /// </summary>
        private void LinearPrimaryVoltage_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            this.ValidatePhaseVoltage();

            SetPropertiesChangedEvent();
        }

        private void LinearSecondaryVoltage_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            this.ValidatePhaseVoltage();

            SetPropertiesChangedEvent();
        }

        /// <summary>
        /// Phase handlers only revalidate line voltage; the property setter has already raised
        /// PropertiesChanged.
        /// </summary>
        private void PhasePrimaryVoltage_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            this.ValidateLinearVoltage();
        }

        private void PhaseSecondaryVoltage_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            // Validation runs before the rewrite, so any line voltage it writes is in place when
            // MeterProhibition is written.
            this.ValidateLinearVoltage();
            // Rewrites the flag with its current value on every secondary phase change, and the
            // setter raises PropertiesChanged a second time.
            MeterProhibition = MeterProhibition; //KP-867
        }

        /// <summary>
		/// [Выключатель] Запрет записи в счётчик
		/// </summary>
		public bool MeterProhibition
		{
			get
			{
				return Properties.MeterProhibition.Get(false);
			}
			set
			{
				Properties.MeterProhibition.Set(value);
                SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Cхема подключения
		/// </summary>
		public KP_ConnectingScheme ConnectingScheme
		{
			get {
                // Defaults to THREE_HOUR when the property is unset.
                return Properties.ConnectingScheme.Get(KP_ConnectingScheme.THREE_HOUR);
            }
            set
            {
                Properties.ConnectingScheme.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        ///     [Выключатель] Номинальное напряжение
        ///     электрическое напряжение, примерно равное линейному напряжению в трехфазных системах.
        ///     Жесткость ограничений на диапазон отклонений вторичного напряжения для прибора, получающего электроснабжение напрямую от сети в режиме нормальной эксплуатации, меньше, чем у прибора, получающего электроснабжение от собственного трансформатора через трансформатор измерительного напряжения.
        ///     номинальное напряжение для таких приборов не унифицировано. В качестве номиной величины принимается величина напряжения электросети
        /// </summary>
        public uint NominalVoltage
		{
		    // Read-only here; defaults to 0 when unset.
		    get { return Properties.NominalVoltage.Get(0u); }
		}

		/// <summary>
		/// [Выключатель] Номинальный ток
		/// </summary>
		public uint NominalCurrent
		{
		    get { return Properties.NominalCurrent.Get(0u); }
		}

		/// <summary>
		/// [Выключатель] Линейное напряжение, первичное
		/// </summary>
		public uint LinearPrimaryVoltage
		{
		    get { return Properties.LinearPrimaryVoltage.Get(0u); }
			set 
			{
                // Writing raises the property's Changed event, which revalidates phase voltage,
                // then this setter raises PropertiesChanged again.
                Properties.LinearPrimaryVoltage.Set(value);
                SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// [Выключатель] Линейное напряжение, вторичное
		/// </summary>
		public uint LinearSecondaryVoltage
		{
		    get { return Properties.LinearSecondaryVoltage.Get(0u); }
			set 
			{
                Properties.LinearSecondaryVoltage.Set(value);
                SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// [Выключатель] Фазное напряжение, первичное
		/// </summary>
		public uint PhasePrimaryVoltage
		{
		    get { return Properties.PhasePrimaryVoltage.Get(0u); }
			set 
			{
                // Writing triggers line voltage revalidation through the Changed subscription.
                Properties.PhasePrimaryVoltage.Set(value);
                SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// [Выключатель] Фазное напряжение, вторичное
		/// </summary>
		public uint PhaseSecondaryVoltage
		{
			get { return Properties.PhaseSecondaryVoltage.Get(0u); }
			set 
			{
                Properties.PhaseSecondaryVoltage.Set(value);
                SetPropertiesChangedEvent();
			}
		}

		public uint PrimaryCurrent
		{
			get { return Properties.PrimaryCurrent.Get(0u); }
			set
			{
                Properties.PrimaryCurrent.Set(value);
                SetPropertiesChangedEvent();
			}
		}

		public uint SecondaryCurrent
		{
			get { return Properties.SecondaryCurrent.Get(0u); }
			set
			{
                Properties.SecondaryCurrent.Set(value);
                SetPropertiesChangedEvent();
			}
		}

        private void SetPropertiesChangedEvent()
        {
            PropertiesChanged.Raise(EventArgs.Empty, this);
        }

        #region Public properties

        public AccessionConfigProperties Properties { get; private set; }

        public event EventHandler PropertiesChanged;

        #endregion
	}

	/// <summary>
	/// Each property returns null when the controller object is null.
	/// </summary>
	public class AccessionConfigProperties
	{
		private readonly IObjectBase _configObject;

		public AccessionConfigProperties(IObjectBase @object)
		{
			_configObject = @object;
		}
		
		public IPropertyBase MeterProhibition
		{
			get
			{
			    return _configObject?[PropertyType.PROP_OTS_L_ZAPR_SUMM_SCHET_BOOL];
			}
		}
		
		public IPropertyBase ConnectingScheme
		{
			get
			{
			    return _configObject?[PropertyType.PROP_KON_S_SEP];
			}
		}

		public IPropertyBase NominalVoltage
		{
			get
			{
			    return _configObject?[PropertyType.PROP_HOMINAL_VOLTAGE];
			}
		}

		public IPropertyBase NominalCurrent
		{
			get
			{
			    return _configObject?[PropertyType.NominalCurrent];
			}
		}

		public IPropertyBase LinearPrimaryVoltage
		{
			get
			{
			    return _configObject?[PropertyType.PROP_OTS_V_LINE_ZNACH];
			}
		}

		public IPropertyBase LinearSecondaryVoltage
		{
			get
			{
			    return _configObject?[PropertyType.PROP_OTS_V_LINE_ZNACH_VT];
			}
		}

		public IPropertyBase PhasePrimaryVoltage
		{
			get
			{
			    return _configObject?[PropertyType.PROP_OTS_V_FAZ_ZNACH];
			}
		}

		public IPropertyBase PhaseSecondaryVoltage
		{
			get
			{
			    return _configObject?[PropertyType.PROP_OTS_V_FAZ_ZNACH_VT];
			}
		}

		public IPropertyBase PrimaryCurrent
		{
			get
			{
			    return _configObject?[PropertyType.PROP_OTS_AI_MAX_I_ZNACH];
			}
		}

		public IPropertyBase SecondaryCurrent
		{
			get
			{
			    return _configObject?[PropertyType.PROP_OTS_AI_MAX_I_ZNACH_TT];
			}
		}

		public IObjectBase ConfigObject
		{
			get
			{
				return _configObject;
			}
		}
	}

	/// <summary>
	/// Adds nothing to Base; it only forwards the parent and object.
	/// </summary>
	public class BaseConfig : Base
	{
		public BaseConfig(Base parent, IObjectBase @object): base(parent, @object)
		{
		}
	}
}
