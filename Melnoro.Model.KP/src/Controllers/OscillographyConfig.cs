/*
 * Builds a controller's oscillography settings from its object tree. It finds the parameters child
 * by definition ID, then under that child finds the oscillogram and envelope children by type, and
 * wraps each one in a settings class. OscillographyConfigProperties maps the top-level settings to
 * property types. OscillographyConfig reads those settings with defaults and raises
 * PropertiesChanged on each write. GetConfigurationObjects gathers the non-null underlying objects
 * for saving. Changes made through Oscillogram or Envelope raise those objects' own events, not
 * this class's.
 */
using System;
using System.Collections.Generic;

using Melnoro.IKPBasis;

using Thread;
using Thread.Utils;

using Grid;

using Melnoro.IKPBasis.Interfaces;
using Melnoro.IKPBasis.Oscillograms;


namespace Melnoro.Model.KP.Controllers
{
	public class OscillographyConfig : IConfigurationObject
	{
		/// <summary>
		/// Fallbacks used only when Frequency and DataBits are read.
		/// </summary>
		private const int DefaultFrequency = 2000;
		private const SampleBits DefaultDataBits = SampleBits.E8;

		#region -------- конструктор --------
		/// <summary> 
		/// конструктор 
		/// </summary>
		public OscillographyConfig(Controller controller)
		{
			// The parameters node is found first because the oscillogram and envelope children are
			// looked up beneath it, not beneath the controller object.
			var oscConfigObj = controller.Object.Child(o => o.Definition.ID == (int)ObjectConsts.Oscillography_Params);
			var oscillogrammObj = oscConfigObj.Child(o => o.IsType(ObjectConsts.Oscillogram));
			var envelopeObj = oscConfigObj.Child(o => o.IsType(ObjectConsts.Envelope));

			// Each wrapper receives whatever object was found. A null object makes that wrapper's
			// property accessors return null.
			Properties = new OscillographyConfigProperties(oscConfigObj);
			Oscillogram = new OscillogrammEnvelopeConfig(oscillogrammObj);
			Envelope = new OscillogrammEnvelopeConfig(envelopeObj);
		}

		#endregion


		#region ---------- поля ---------- 

		/// <summary> Максимальная длина осциллограммы , количество точек </summary>
		public int MaximumWaveformSize
		{
			// Reads with a fallback of 0 points.
			get { return Properties.MaximumWaveformSize.Get<int>(0); }
			set { Properties.MaximumWaveformSize.Set(value); SetPropertiesChangedEvent(); }
		}
		/// <summary>Частота дискретизации</summary>
		public int Frequency
		{
			// Frequency is stored under the ProcessDataFrequency property type, unlike most
			// settings here, which use Initial-prefixed types.
			get { return Properties.Frequency.Get<int>(DefaultFrequency); }
			set { Properties.Frequency.Set(value); SetPropertiesChangedEvent(); }
		}

		/// <summary> Маска настройки обмена по интерфейсам</summary>
		public PossibilityInterfaceInOscillographyTask AssignmentMask
		{
			// The interface, COMTRADE and group masks all fall back to None when read, so an unset
			// mask selects nothing.
			get { return Properties.AssignmentMask.Get<PossibilityInterfaceInOscillographyTask>(PossibilityInterfaceInOscillographyTask.None); }
			set { Properties.AssignmentMask.Set(value); SetPropertiesChangedEvent(); }
		}

		/// <summary> преобразование в COMTRADE</summary>
		public SaveToComtradeMask TransformationMask
		{
			get { return Properties.TransformationMask.Get<SaveToComtradeMask>(SaveToComtradeMask.None); }
			set { Properties.TransformationMask.Set(value); SetPropertiesChangedEvent(); }
		}

		/// <summary> маска групп для отправки команты</summary>
		public OscillogramsNumericGroup GroupMaskForSendingCommand
		{
			get { return Properties.GroupMaskForSendingCommand.Get<OscillogramsNumericGroup>(OscillogramsNumericGroup.None); }
			set { Properties.GroupMaskForSendingCommand.Set(value); SetPropertiesChangedEvent(); }
		}
		/// <summary> маска групп для обработки команты</summary>
		public OscillogramsNumericGroup GroupMaskForReceptionCommand
		{
			get { return Properties.GroupMaskForReceptionCommand.Get<OscillogramsNumericGroup>(OscillogramsNumericGroup.None); }
			set { Properties.GroupMaskForReceptionCommand.Set(value); SetPropertiesChangedEvent(); }
		}
		/// <summary> Разрядность данных в осциллограмме</summary>
		public SampleBits DataBits
		{
			// Stored under TransmittingBits and read with a fallback of E8.
			get { return Properties.DataBits.Get<SampleBits>(DefaultDataBits); }
			set { Properties.DataBits.Set(value); SetPropertiesChangedEvent(); }
		}
		#endregion

		#region ---------------------------------- методы ----------------------------------

		/// <summary>
		/// Raised only when there are subscribers. It is called after each setter writes to the
		/// underlying property.
		/// </summary>
		private void SetPropertiesChangedEvent()
		{
			if (PropertiesChanged != null)
				System.EventArgs.Empty.Raise(this, ref PropertiesChanged);
		}        

		#endregion

		#region ---------- свойства ---------- 

		#region ---------- свойства интерфейса систменых настроек: System.Settings.IKpSettingsSystem - базовые но не интерфейсами ----------

		/// <summary>
		/// Oscillogram and Envelope are assigned once in the constructor. Subscribers to this
		/// class's PropertiesChanged are not told about changes made through these two objects.
		/// </summary>
		public OscillogrammEnvelopeConfig Oscillogram { get; private set; }
		public OscillogrammEnvelopeConfig Envelope { get; private set; }
		public OscillographyConfigProperties Properties { get; private set; }
		#endregion  ---------- свойства интерфейса систменых настроек ----------

		#endregion  ----------------------------------- свойства -----------------------------------

		#region ----------------------------------- Реализация IConfigurationObject ----------------------------------- 
		//Грид объекты для сохранения
		public IEnumerable<IObjectBase> GetConfigurationObjects()
		{
			// The list order is top-level parameters, then oscillogram, then envelope. Each object
			// is skipped when null, so the result holds between zero and three objects. For
			// example, a tree without an envelope child yields two.
			var list = new List<IObjectBase>();
			if (Properties.ConfigObject != null)
				list.Add(Properties.ConfigObject);
			if (Oscillogram.Properties.ConfigObject != null)
				list.Add(Oscillogram.Properties.ConfigObject);
			if (Envelope.Properties.ConfigObject != null)
				list.Add(Envelope.Properties.ConfigObject);
			return list;
		}

		#endregion

		#region ----------------------------------- события ----------------------------------- 

		/// <summary>Изменились настройки осцилограмм </summary>
		public event EventHandler PropertiesChanged;

		#endregion  ----------------------------------- события ----------------------------------- 
	}
	public class OscillographyConfigProperties
	{
		/// <summary>
		/// The parameters node passed in by OscillographyConfig. It may be null, which makes every
		/// getter below return null.
		/// </summary>
		private readonly IObjectBase _oscillographyConfiguration;

		public OscillographyConfigProperties(IObjectBase @object)
		{
			_oscillographyConfiguration = @object;
		}

		public IPropertyBase MaximumWaveformSize
		{
			get { return _oscillographyConfiguration?[PropertyType.InitialMaximumWaveformSize]; }
		}
		public IPropertyBase Frequency
		{
			get { return _oscillographyConfiguration?[PropertyType.ProcessDataFrequency]; }
		}
		public IPropertyBase AssignmentMask
		{
			get { return _oscillographyConfiguration?[PropertyType.InitialAssignmentMask]; }
		}

		public IPropertyBase TransformationMask
		{
			get { return _oscillographyConfiguration?[PropertyType.InitialTransformationMask]; }
		}

		public IPropertyBase DataBits
		{
			get { return _oscillographyConfiguration?[PropertyType.TransmittingBits]; }
		}

		public IPropertyBase GroupMaskForSendingCommand
		{
			get { return _oscillographyConfiguration?[PropertyType.GroupMaskForSendingCommand]; }
		}
		public IPropertyBase GroupMaskForReceptionCommand
		{
			get { return _oscillographyConfiguration?[PropertyType.GroupMaskForReceptionCommand]; }
		}

		/// <summary>
		/// Read by GetConfigurationObjects to decide whether this node is included for saving.
		/// </summary>
		public IObjectBase ConfigObject
		{
			get { return _oscillographyConfiguration; }
		}
	}
}
