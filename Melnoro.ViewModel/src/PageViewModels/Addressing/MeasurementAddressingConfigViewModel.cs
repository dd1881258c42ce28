/*
 * Exposes one measurement's addressing settings to the addressing page, either for a device
 * input/output or for a retransmission object supplied by the source view model. Most properties
 * branch on IsRetransmission: retransmission edits are written to every relay object that shares
 * CurrentTOI, while the other edits go to Input. Per-table cell values are read and written
 * through five indexer helpers built in the constructors, each holding this instance as its parent
 * and reading its state on demand. Init subscribes to change events on the retransmission object
 * and on the input's Activity and MaskCenters properties, and Cleanup (also called by Dispose)
 * removes the same handlers.
 */
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Logic.KP.Groups;
using Melnoro.Logic.KP.Measurements;
using Melnoro.Model;
using Melnoro.Model.Iec870;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.KP.Controllers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using Thread.Utils;
using GalaSoft.MvvmLight;

namespace Melnoro.ViewModel.PageViewModels.Addressing
{
	public class MeasurementAddressingConfigViewModel : ViewModelBase, IDisposable
	{
		#region ====Инициализация
		/// <summary>
		/// Only the second constructor overrides this, so an instance built from a controller keeps
		/// Common and IsCommand is false for it.
		/// </summary>
		public readonly ExtensionsIoa.TOIType TypeTOI = ExtensionsIoa.TOIType.Common;
	    /// <summary>
	    /// Last Input activity that was seen, so Activity_Changed raises ActiveChanged only when
	    /// the value really changes.
	    /// </summary>
	    private bool LastActivity;
        /// <summary>
        /// Shared by all instances and keyed only by measurement group type; filled lazily by
        /// LoadTypeASDUFor.
        /// </summary>
        private static readonly IDictionary<GMeasurement, IDictionary<int, string>> CachedTypeASDUItems = new Dictionary<GMeasurement, IDictionary<int, string>>();
		/// <summary>
		/// Controller-level constructor with no Input; CurrentTOI is read from the source's
		/// retransmission object, so the source is expected to have one here.
		/// </summary>
		public MeasurementAddressingConfigViewModel(Controller kp, SourceMeasurementViewModel source)
		{
			Source = source;
			this.Controller = kp;
		    LastActivity = true;
	        this.CanEditAddressing = new CanEditAddressing(this);
	        this.ActivityAddressing = new ActivityTables(this);
	        this.AddressIO = new AddressTables(this);
	        this.AddressIOProperty = new AddressPropertyTables(this);
	        this.TypeASDU = new TypeASDUValue(this);
			CurrentTOI = RetransmissionInputAddressing.UniqueTOI;
			Init();
		}

		/// <summary>
		/// Device constructor: Controller is taken from the input, so input must not be null, and
		/// CurrentTOI is the input's TOI for the chosen type.
		/// </summary>
		public MeasurementAddressingConfigViewModel(InputOutput input, SourceMeasurementViewModel source, ExtensionsIoa.TOIType typeTOI = ExtensionsIoa.TOIType.Common)
		{
			this.TypeTOI = typeTOI;
			this.Input = input;
			this.Source = source;
			this.Controller = Input.Controller;
			CurrentTOI = Input.GetToiBy(TypeTOI);
	        this.CanEditAddressing = new CanEditAddressing(this);
	        this.ActivityAddressing = new ActivityTables(this);
	        this.AddressIO = new AddressTables(this);
	        this.AddressIOProperty = new AddressPropertyTables(this);
	        this.TypeASDU = new TypeASDUValue(this);
			Init();
		}

	    public void Dispose()
		{
			Cleanup();
		}

		public void Init()
		{
			// The if guards only the next statement; the braced block after it runs in every case.
			// Calling Init twice would attach each handler twice.
			if (RetransmissionInputAddressing != null)
			RetransmissionInputAddressing.PropertyChanged += RetransmissionInputAddressing_PropertyChanged;

		    {
		        if (Input!=null)
		        {
		            LastActivity = Input.ActiveAny;
		                if (Input.Properties.Activity != null)
		                {
		                    Input.Properties.Activity.Changed += Activity_Changed;
		                }
                    if (Input.Properties.MaskCenters != null)
                    {
                        Input.Properties.MaskCenters.Changed += Activity_Changed;
                    }
		        }
		    }
		}

		/// <summary>
		/// Mirrors Init and removes the handlers from the objects that Source and Input return at
		/// the time of the call.
		/// </summary>
		public void Cleanup()
		{
			if (RetransmissionInputAddressing != null)
				RetransmissionInputAddressing.PropertyChanged -= RetransmissionInputAddressing_PropertyChanged;

		    {
                if (Input != null)
                {
                    if (Input.Properties.Activity != null)
                    {
                        Input.Properties.Activity.Changed -= Activity_Changed;
                    }
                    if (Input.Properties.MaskCenters!=null)
                    {
                        Input.Properties.MaskCenters.Changed -= Activity_Changed;
                    }
                }
		    }
		}

		public event EventHandler ActiveChanged;
	    #endregion



		#region ====Общие данные измерения
		public SimilarGMeasurement GroupType
		{
			get
			{
				return Type.CommonGroupMeasurement();
			}
		}
		public GMeasurement Type
		{
			get
			{
				// Name itself depends on IsRetransmission, so for retransmission the group type
				// comes from CurrentTOI together with the retransmission object's name.
				return (IsRetransmission ? CurrentTOI.GroupMeasurement(Name) : Input.GroupType(IsCommand));
			}
		}
		public string TypeName
		{
			get
			{
				return IsRetransmission ? CurrentTOI.TypeDescription() : Type.Name();
			}
		}
		public string SourceName
		{
			get
			{
				if(IsRetransmission)
				{
					// Empty when there is no retransmission object or its SourceID is blank;
					// otherwise the source OID, followed by " - " and the type description only
					// when the source TOI has one.
					return RetransmissionInputAddressing == null || string.IsNullOrWhiteSpace(RetransmissionInputAddressing.SourceID) ? string.Empty : RetransmissionInputAddressing.SourceOID + (RetransmissionInputAddressing.SourceTOI.HaveTypeDescription() ? " - " + RetransmissionInputAddressing.SourceTOI.TypeDescription() : string.Empty);
				}
				return Input == null ? string.Empty : Input.ParentName();
			}
		}
		public string SourceDataName
		{
			get
			{
				return IsRetransmission && RetransmissionInputAddressing != null ? RetransmissionInputAddressing.DataSourceName : string.Empty;
			}
			set
			{
				if (!IsRetransmission || RetransmissionInputAddressing == null)
				{
					return;
				}
				RetransmissionInputAddressing.DataSourceName = value;
				RaisePropertyChanged(()=>SourceDataName);
			}
		}
		public string SourceData
		{
			get
			{
				// Outside retransmission this shows the parent name, the same text as SourceName.
				return IsRetransmission ? (RetransmissionInputAddressing==null?string.Empty: RetransmissionInputAddressing.SourceOID.ToString()) : (Input == null ? string.Empty : Input.ParentName());
			}
			set
			{
				if (!IsRetransmission || RetransmissionInputAddressing == null)
				{
					return;
				}
				// The text is trimmed and parsed; an unparseable value leaves everything
				// unchanged. SourceName is raised because it is built from SourceOID.
				OID newValue = OID.FromOidString(value.Trim());
				if (newValue == null)
				{
					return;
				}
				foreach (var item in GetRelayObjects())
				{
					item.SourceOID = newValue;
				}
				RaisePropertyChanged(() => SourceName);
			}
		}

		public TOI UniqueTOI
		{
			get
			{
				if (!IsRetransmission)
				{
					if (Input == null)
					{
						// Without an Input a new empty TOI is returned instead of null.
						return new TOI();
					}
					return this.IsCommand ? Input.GetUniqueToiCommand() : Input.GetToi();
				}
				return RetransmissionInputAddressing.UniqueTOI;
			}
		}

		private OID _uniqueOID;
		/// <summary>
		/// Computed from UniqueTOI on first read and then kept; nothing else in the class resets
		/// the field, so later changes to UniqueTOI do not show here.
		/// </summary>
		public OID UniqueOID
		{
			get
			{
				if (_uniqueOID != null)
				{
					return _uniqueOID;
				}
			    _uniqueOID = new OID();
			    _uniqueOID.ConvertFromToi(UniqueTOI);
			    return _uniqueOID;
			}
		}
		public string UniqueOIDNumbers
		{
			get { return UniqueOID == null ? string.Empty : UniqueOID.ToStringNumeric(); }
		}
		public string Identifier
		{
			get
			{
				return IsRetransmission ? RetransmissionInputAddressing.UniqueOID.ToString() : (Input==null?string.Empty:Input.MeasurementID.ToString());
			}
			set
			{
				if (!IsRetransmission || RetransmissionInputAddressing == null)
				{
					return;
				}
				OID newValue = OID.FromOidString(value.Trim());
				// Only OIDs with the IoaIec module and device number 0 are accepted; any other
				// value is ignored silently.
				if (newValue == null || newValue.Module != IKPBasis.ObjId.Linux.module_t.IoaIec || newValue.Devnum != 0)
				{
					return;
				}
				// The relay objects are found by the old CurrentTOI, so CurrentTOI must be re-read
				// only after this loop; reading it first would find no objects under the new
				// identifier.
				foreach (var item in GetRelayObjects())
				{
					item.UniqueOID = newValue;
				}
				CurrentTOI = RetransmissionInputAddressing.UniqueTOI;
				RaisePropertyChanged(() => CurrentTOI);
				RaisePropertyChanged(() => Identifier);
				RaisePropertyChanged(() => TypeName);
			}
		}
		public string Description
		{
			get
			{
			    if (IsRetransmission)
			    {
			        return string.Empty;
			    }
			    return Input == null ? string.Empty : Input.Description;
			}
			set
			{
				if (IsRetransmission || Input == null)
				{
					return;
				}
				this.Input.Description = value;
				RaisePropertyChanged(()=>Description);
			}
		}
		public string Name
		{
			get
			{
				if (IsRetransmission)
				{
					return RetransmissionInputAddressing == null ? string.Empty : RetransmissionInputAddressing.Name;
				}
				// Input has priority; InputAddressing is used only when there is no Input.
				return this.Input != null ? this.Input.NameBy(this.TypeTOI, true) : (InputAddressing == null ? string.Empty : InputAddressing.Name);
			}
			set
			{
				if (!IsRetransmission || RetransmissionInputAddressing == null)
				{
					return;
				}
				// The new name goes to every relay object with the same CurrentTOI, so all tables
				// that retransmit this measurement stay consistent.
				foreach (RetransmissionInputOutputAddressing item in GetRelayObjects())
				{
					item.Name = value;
				}
				RaisePropertyChanged(()=>Name);
			}
		}
		private RetransmissionInputOutputAddressing RetransmissionInputAddressing
		{
			get
			{
				return this.Source.RetransmissionInputAddressing;
			}
		}

		private TOI InputTOI
		{
			get
			{
				return Input == null ? new TOI() : Input.GetToi();
			}
		}
		#endregion

		#region ======Тип измерения===================

        /// <summary>
        /// Writes 0, the "По умолчанию" entry that LoadTypeASDUFor adds to the choices; the indexer
        /// ignores tables that are missing or have no entry for this measurement.
        /// </summary>
        public void SetDefaultType(int tableId)
		{
			if (this.TypeASDU == null)
			{
				return;
			}
			this.TypeASDU[tableId] = 0;
		    RaisePropertyChanged(() => TypeASDU);
		}
		private InputOutputAddressing InputAddressing { get; set; }
		#endregion

		#region ========Общие реквизиты конфигурации===============================

        /// <summary>
        /// For retransmission the address is reset to 0; otherwise Input supplies the device
        /// address for the table id cast to KP_AddresingTable, so Input must be set on that branch.
        /// </summary>
        internal void SetDefaultAddress(int tableId)
		{
			if (this.AddressIO == null)
			{
				return;
			}
			if (IsRetransmission)
			{
				this.AddressIO[tableId] = 0;
			}
			else
			{
				this.AddressIO[tableId] = (uint)Input.GetIoaByTypeAddressing(this.TypeTOI, (KP_AddresingTable)tableId);
			}
            RaisePropertyChanged(() => AddressIO);
		}
		#endregion

		#region =============Отображение на вкладке "Адресация" ГЩИС================

		/// <summary>
		/// Параметры для разрешения ввода полей таблиц
		/// </summary>
		public CanEditAddressing CanEditAddressing { get; private set; }

	    /// <summary>
		/// Параметры для определения активности полей таблиц
		/// </summary>
		public ActivityTables ActivityAddressing { get; private set; }

		/// <summary>
		/// Параметры для задания Адреса объекта информации (ИО) таблиц
		/// </summary>
		public AddressTables AddressIO { get; private set; }

		/// <summary>
		/// Параметры для информации о свойствах адреса объекта информации (ИО) таблиц
		/// </summary>
		public AddressPropertyTables AddressIOProperty { get; private set; }

        /// <summary>
        /// Параметры для задания типа ASDU (задания значения)
        /// </summary>
        public TypeASDUValue TypeASDU { get; private set; }

		/// <summary>
		/// Параметры для задания типа ASDU (задания варианта выбора)
		/// </summary>
		public IDictionary<int, string> TypeASDUItems
		{
			get { return LoadTypeASDUFor(this.Type, this.Name); }
		}

        #endregion

        #region Поля
        public SourceMeasurementViewModel Source { get; private set; }
        internal InputOutput Input { get; private set; }
		internal Controller Controller { get; private set; }
		public TOI CurrentTOI { get; private set; }
	    public bool IsCommand { get { return this.TypeTOI == ExtensionsIoa.TOIType.Command; } }
        /// <summary>
        /// Recomputed on every read: true only when the input TOI is missing or has module 255, a
        /// retransmission object exists, and its TOI reports retransmission.
        /// </summary>
        public bool IsRetransmission { get { return (InputTOI == null || (int)InputTOI.Module == 255) && RetransmissionInputAddressing != null && RetransmissionInputAddressing.UniqueTOI != null && RetransmissionInputAddressing.UniqueTOI.IsRetransmission(); } }
        #endregion

        #region Методы
        /// <summary>
        /// Makes bindings re-query every table cell of the four indexer helpers; ActivityTables
        /// calls this after each toggle, since a toggle changes the address, property and ASDU
        /// cells too.
        /// </summary>
        public void RefreshTableAddressing()
	    {
		    RaisePropertyChanged(()=>ActivityAddressing);
		    RaisePropertyChanged(()=>AddressIO);
		    RaisePropertyChanged(()=>AddressIOProperty);
		    RaisePropertyChanged(()=>TypeASDU);
	    }
	    /// <summary>
	    /// Also runs whenever the retransmission object reports a property change, so its derived
	    /// texts stay current.
	    /// </summary>
	    public void RefreshMeasurementCfg()
        {
            RaisePropertyChanged(()=>TypeName);
            RaisePropertyChanged(()=>SourceName);
            RaisePropertyChanged(()=>SourceData);
            RaisePropertyChanged(()=>Identifier);
            RaisePropertyChanged(()=>Name);
        }

        /// <summary>
        /// Получение ретрансляционных объектов
        /// </summary>
        /// <returns>Набор объектов</returns>
        private IEnumerable<RetransmissionInputOutputAddressing> GetRelayObjects()
        {
            // Lookup is by CurrentTOI, so the setters that loop over the result change every table
            // entry that carries this TOI.
            return Controller.Addressing.GetRelayObjects(this.CurrentTOI);
        }

        /// <summary>
        /// Получить данные типа ASDU для измерения данного типа и имени
        /// </summary>
        /// <param name="type">Тип измерения</param>
        /// <param name="name">Имя измерения</param>
        private static IDictionary<int, string> LoadTypeASDUFor(GMeasurement type, string name)
        {
            IDictionary<int, string> cachedMaps;
            // A cache hit returns the same dictionary instance to every caller of that group type.
            if (CachedTypeASDUItems.TryGetValue(type, out cachedMaps))
            {
                return cachedMaps;
            }

            // The default entry 0 is passed in alongside the type's ASDU choices; a null or empty
            // result is not cached, so it is built again on the next read.
            var newMap = type.DicAsduByToi(new[] { new ASDUTypeInfo(0, "0: По умолчанию")});
            if (newMap.IsNullOrEmpty() == false)
            {
                CachedTypeASDUItems[type] = newMap;
            }
            return newMap;
        }
        #endregion

        #region Обработчики
        /// <summary>
        /// Реакция на изменение ретрансляционного объекта, для обновления данных view-модели
        /// </summary>
        private void RetransmissionInputAddressing_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshMeasurementCfg();
        }

    	private void Activity_Changed(object sender, PropertyBaseChangedEventArg e)
    	{
			// Both Activity and MaskCenters changes arrive here; the event fires only on a change,
			// e.g. true then true again raises nothing.
			if (Input == null || LastActivity == Input.Activity)
    		{
    			return;
    		}
    	    LastActivity = Input.Activity;
            // The Raise extension receives the event by ref and fires it with this instance as the
            // sender.
            if (ActiveChanged != null) EventArgs.Empty.Raise(this, ref ActiveChanged);
    	}

        #endregion
    }
}
