/*
 * Exposes the controller's accounting settings as typed properties backed by
 * AccountingConfigProperties, and finds the meters and devices that take part in accounting. Each
 * public setter writes the underlying property and then raises PropertiesChanged, so listeners see
 * every change made through this class. Two getters can override the stored value: AccountingMode
 * and UchetSpace return fixed values on some controllers. NewId and the private MaxId keep a
 * persisted counter that is used to hand out new meter IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.Iec870.Uchet;
using Thread.Utils;
using CEE = Melnoro.IKPBasis.CEE;

namespace Melnoro.Model.KP.Task.Electricity
{
	public class AccountingConfig : HelperTasks
	{
		/// <summary>
		/// Raised after any public setting is written, with this instance as sender and
		/// EventArgs.Empty as arguments.
		/// </summary>
		public event EventHandler PropertiesChanged;

		/// <summary>
		/// Fallback upper bound for meter IDs, returned by LimitMaxId when the counter property is
		/// not available.
		/// </summary>
		public const int LimitMeter = 1000;


		public AccountingConfig(Controller controller)
		{
			Controller = controller;
			// Properties reads from this same controller's object, so the wrapper and the settings
			// refer to one controller.
			Properties = new AccountingConfigProperties(controller);
		}


		public AccountingConfigProperties Properties { get; private set; }

        /// <summary>
        /// The stored mode is ignored and HAND is returned whenever the Linux support check fails.
        /// The setter still stores the value, so a value just set may not be what is read back.
        /// </summary>
        public CEE_Mode AccountingMode {
            get { return !ExtensionsModel.SupportAccountingModeOnLinux(Controller) ? CEE_Mode.HAND : Properties.AccountingMode.Get(CEE_Mode.HAND); }
            set {
                Properties.AccountingMode.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public UInt32 PollingDepthAtInitiallization {
            get { return Properties.PollingDepthAtInitiallization.Get(0U); }
            set
            {
                Properties.PollingDepthAtInitiallization.Set(value);
                SetPropertiesChangedEvent();
            }
        }


		public Boolean UseDeviceCoef
		{
			get { return Properties.UseDeviceCoef.Get(false); }
			set
			{
				Properties.UseDeviceCoef.Set(value);
				SetPropertiesChangedEvent();
			}
		}

		public Boolean UseModules
		{
			get { return Properties.UseModules.Get(false); }
			set
			{
				Properties.UseModules.Set(value);
				SetPropertiesChangedEvent();
			}
		}

		public Boolean UseScheduling
		{
			get { return Properties.UseScheduling.Get(false); }
			set
			{
				Properties.UseScheduling.Set(value);
				SetPropertiesChangedEvent();
			}
		}

		public PriorityQueueQnx CommonDataPriority
		{
			get { return Properties.CommonDataPriority.Get(PriorityQueueQnx.Low); }
			set
			{
				Properties.CommonDataPriority.Set(value);
				SetPropertiesChangedEvent();
			}
		}

	    /// <summary>
	    /// When the getters fall back, both integration periods give 35 and EventLogQueryPeriod
	    /// gives 240.
	    /// </summary>
	    public Int32 IntegrationCommercialAccountingPeriod {
	        get { return Properties.IntegrationCommercialAccountingPeriod.Get(35); }
	        set {
	            Properties.IntegrationCommercialAccountingPeriod.Set(value);
	            SetPropertiesChangedEvent();
	        }
	    }

	    public Int32 IntegrationTechnicalAccountingPeriod {
	        get { return Properties.IntegrationTechnicalAccountingPeriod.Get(35); }
	        set {
	            Properties.IntegrationTechnicalAccountingPeriod.Set(value);
	            SetPropertiesChangedEvent();
	        }
	    }

        public Int32 EventLogQueryPeriod
        {
            get { return Properties.EventLogQueryPeriod.Get(240); }
            set
            {
                Properties.EventLogQueryPeriod.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// The default is a rule string in the same text form the setter stores; nothing in this
        /// class parses or validates it.
        /// </summary>
        public String DaylightTransitionRules {
            get { return Properties.DaylightTransitionRules.Get("EST1EDT0, M3.5.0/2, M10.5.0/3"); }
            set {
                Properties.DaylightTransitionRules.Set(value);
                SetPropertiesChangedEvent();
            }
        }

	    public PriorityQueueQnx AuxDataPriority {
	        get { return Properties.AuxDataPriority.Get(PriorityQueueQnx.Low); }
	        set {
                Properties.AuxDataPriority.Set(value);
	            SetPropertiesChangedEvent();
	        }
	    }
	    public PriorityQueueQnx CommProfilePriority {
	        get { return Properties.CommProfilePriority.Get(PriorityQueueQnx.Low); }
	        set {
                Properties.CommProfilePriority.Set(value);
	            SetPropertiesChangedEvent();
	        }
	    }
	    public PriorityQueueQnx IndicationPriority {
            get { return Properties.IndicationPriority.Get(PriorityQueueQnx.Low); }
	        set {
                Properties.IndicationPriority.Set(value);
                SetPropertiesChangedEvent();
	        }
	    }
	    public PriorityQueueQnx EventsPriority {
            get { return Properties.EventsPriority.Get(PriorityQueueQnx.Low); }
	        set {
                Properties.EventsPriority.Set(value);
                SetPropertiesChangedEvent();
	        }
	    }
	    public PriorityQueueQnx TechProfilePriority {
            get { return Properties.TechProfilePriority.Get(PriorityQueueQnx.Low); }
	        set {
                Properties.TechProfilePriority.Set(value);
                SetPropertiesChangedEvent();
	        }
	    }

        public Boolean CompatibilityMode
        {
            get { return Properties.CompatibilityMode.Get(false); }
            set
            {
                Properties.CompatibilityMode.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public Boolean SaveTechProfileAsComm
        {
            get { return Properties.SaveTechProfileAsComm.Get(false); }
            set
            {
                Properties.SaveTechProfileAsComm.Set(value);
                SetPropertiesChangedEvent();
            }
        }

	    public Boolean ConsiderTimeTransitionRules {
            get { return Properties.ConsiderTimeTransitionRules.Get(false); }
	        set {
	            Properties.ConsiderTimeTransitionRules.Set(value);
	            SetPropertiesChangedEvent();
	        }
	    }

        /// <summary>
        /// An AS_EU controller always reads GOST_31819_21 whatever DataFormat holds. Other
        /// controllers read DataFormat, falling back to GOST_31819_21.
        /// </summary>
        public UchetSpace UchetSpace
        {
            get { return Controller.SoftwareType == KP_Software.AS_EU ? UchetSpace.GOST_31819_21 : Properties.DataFormat.Get(UchetSpace.GOST_31819_21); }
            set
            {
                Properties.DataFormat.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// True for the two formats GOST_31819_21 and DlmsComm. The value is read once into a
        /// local, so the AS_EU check runs a single time; for an AS_EU controller the result is
        /// always true.
        /// </summary>
        public Boolean GOST()
        {
            UchetSpace uchetSpace = UchetSpace;
            return uchetSpace == UchetSpace.GOST_31819_21 || uchetSpace == UchetSpace.DlmsComm;
        }

        /// <summary>
        /// Lazy query: the agent list is filtered again on each enumeration, keeping only meters
        /// whose device supports accounting.
        /// </summary>
        public IEnumerable<AgentMeter> AllMeters()
        {
            return Controller.Agents<AgentMeter>().Where(a => IsDeviceCEE(a.Device));

        }
        public IEnumerable<Device> AllDevices() {
            return Controller.devices.Where(IsDeviceCEE);
        }

		/// <summary>
		/// Returns the first accounting meter whose template matches templateCsv and whose ID_CEE
		/// equals idCee, or null when none matches.
		/// </summary>
		public AgentMeter MeterByTemplateCsvAndIdCee(string templateCsv, int idCee, TypeCEE typeCee = TypeCEE.T_UNKNOWN, int subTypeCee = -1)
		{
			return (AllMeters().FirstOrDefault(a => a.IsTemplateIu(templateCsv) && a.ID_CEE == idCee));
		}


        /// <summary>
        /// Passes the persisted counter and the IDs already in use to the allocator, then stores
        /// the result as the new counter, so the next call starts from the last number issued.
        /// </summary>
        public int NewId(IList<int> meterIDs)
        {
            var no = IoaAllocatorUchet.AllocateNumber(MaxId, meterIDs);
            MaxId = no;
            return no;
        }

        /// <summary>
        /// Persisted allocation counter, 1 when unset. Its setter raises no PropertiesChanged, so
        /// ID allocation does not notify listeners.
        /// </summary>
        private Int32 MaxId
        {
            get { return Properties.MaxIdCounterUchet.Get(1); }
            set { Properties.MaxIdCounterUchet.Set(value); }
        }


        /// <summary>
        /// Uses the maximum from the counter property's definition; for example, a MaxValue of
        /// 65535 gives 65535. Only when the property is missing does it fall back to LimitMeter
        /// (1000).
        /// </summary>
        public int LimitMaxId()
        {
            var prop = Properties.MaxIdCounterUchet;
            return (prop == null) ? LimitMeter : Convert.ToInt32(prop.Definition.MaxValue);
        }


		/// <summary>
		/// Decides which devices count as accounting devices for both AllMeters and AllDevices.
		/// </summary>
		private Boolean IsDeviceCEE(Device device)
		{
			return device.SupportAccounting();
		}

        /// <summary>
        /// The null check skips raising when nobody is subscribed.
        /// </summary>
        private void SetPropertiesChangedEvent()
        {
            if (PropertiesChanged != null)
                EventArgs.Empty.Raise(this, ref PropertiesChanged);
        }
	}
}
