/*
 * Exposes the recording settings of one oscillogram or envelope as typed properties over a
 * configuration object. OscillogrammEnvelopeConfigProperties maps each setting to a property of
 * that object by property type, and yields null when no object was given.
 * OscillogrammEnvelopeConfig reads each value through Get with a fallback default. Each setter
 * writes the value back and then raises PropertiesChanged. Both mask properties read and write the
 * same underlying MaskChannels property, so which mask type makes sense depends on which node the
 * object is.
 */
using Grid;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.Interfaces;
using Melnoro.IKPBasis.Oscillograms;
using System;
using Thread.Utils;

namespace Melnoro.Model.KP.Controllers
{

	/// <summary> ПАРАМЕТРЫ огибающих и осциллограмм </summary>
	public class OscillogrammEnvelopeConfig
	{
		#region -------- конструктор -------- 
		/// <summary> конструктор </summary>
		public OscillogrammEnvelopeConfig(IObjectBase @object)
		{
			this.Properties = new OscillogrammEnvelopeConfigProperties(@object);
		}

		#endregion	

		#region ---------- поля ---------- 
		/// <summary> Длительность записи осциллограммы, мсек </summary>
		public int DurationRecordingToFileMS

		{
			// Reads with a fallback of 10000 ms. The setter stores the raw value and then notifies
			// subscribers.
			get { return Properties.DurationRecordingToFileMS.Get<int>(10000); }
			set
			{
				Properties.DurationRecordingToFileMS.Set(value);
				SetPropertiesChangedEvent();
			}
		}
		/// <summary> Время аварии в файле огибающей или осциллограммы, мсек </summary>
		public int RollbackToStartMS
		{
			get { return Properties.RollbackToStartMS.Get<int>(500); }
			set { Properties.RollbackToStartMS.Set(value); SetPropertiesChangedEvent(); }
		}

		/// <summary>
		/// The oscillogram and envelope defaults select the same six channels. They are used only
		/// as Get fallbacks in the two mask getters below.
		/// </summary>
		const OscillogramMaskChannels DefaultOscillogramMaskChannels = OscillogramMaskChannels.Ia | OscillogramMaskChannels.Ib |
								OscillogramMaskChannels.Ic | OscillogramMaskChannels.I0 |
								OscillogramMaskChannels.I2 | OscillogramMaskChannels.INVar;
		const EnvelopeMaskChannels DefaultEnvelopeMaskChannels = EnvelopeMaskChannels.Ia | EnvelopeMaskChannels.Ib |
								EnvelopeMaskChannels.Ic | EnvelopeMaskChannels.I0 |
								EnvelopeMaskChannels.I2 | EnvelopeMaskChannels.INVar;
		/// <summary> Разрешение записи осциллограммы при выключении питания, номер бита - приоритет </summary>
		public bool RecordingWhenPowerOff
		{
			get
			{
				// The flag is stored as an integer, read with a fallback of 1 and turned into a
				// bool by IsTrue. The setter converts back with ToInt, so the stored form stays an
				// integer.
				int value = Properties.RecordingWhenPowerOff.Get<int>(1);
				return value.IsTrue();
			}
			set { Properties.RecordingWhenPowerOff.Set(value.ToInt()); SetPropertiesChangedEvent(); }
		}
		/// <summary>Маска записи огибающей </summary>
		public EnvelopeMaskChannels EnvelopeMaskChannels
		{
			get { return Properties.MaskChannels.Get<EnvelopeMaskChannels>(DefaultEnvelopeMaskChannels); }
			set { Properties.MaskChannels.Set(value); SetPropertiesChangedEvent(); }
		}
		/// <summary>Маска записи осциллограммы </summary>
		public OscillogramMaskChannels OscillogramMaskChannels
		{
			// This shares the MaskChannels property with EnvelopeMaskChannels, so a write through
			// one changes what the other reads. Only the enum type differs.
			get { return Properties.MaskChannels.Get<OscillogramMaskChannels>(DefaultOscillogramMaskChannels); }
			set { Properties.MaskChannels.Set(value); SetPropertiesChangedEvent(); }
		}
		#endregion
		/// <summary>
		/// Every setter calls this after writing. The null check skips Raise when nothing is
		/// subscribed, and subscribers receive EventArgs.Empty with no hint of which setting
		/// changed.
		/// </summary>
		private void SetPropertiesChangedEvent()
		{
			if (PropertiesChanged != null)
				System.EventArgs.Empty.Raise(this, ref PropertiesChanged);
		}
		#region ---------- свойства ---------- 
		#region ---------- свойства интерфейса систменых настроек: System.Settings.IKpSettingsSystem - базовые но не интерфейсами ----------
		public OscillogrammEnvelopeConfigProperties Properties { get; private set; }

		#endregion  ---------- свойства интерфейса систменых настроек ----------

		#endregion  ----------------------------------- свойства -----------------------------------

		#region ----------------------------------- события ----------------------------------- 
		
		public event EventHandler PropertiesChanged;

		#endregion  ----------------------------------- события -----------------------------------
	}
	public class OscillogrammEnvelopeConfigProperties
	{
		/// <summary>
		/// May be null, in which case every property getter below returns null through the
		/// null-conditional index.
		/// </summary>
		private readonly IObjectBase _object;

		public OscillogrammEnvelopeConfigProperties(IObjectBase @object)
		{
			_object = @object;
		}

		public IPropertyBase DurationRecordingToFileMS
		{
			get
			{
				return _object?[PropertyType.InitialDurationRecordingToFileMS];
			}
		}
		public IPropertyBase RollbackToStartMS
		{
			get
			{
				return _object?[PropertyType.InitialRollbackToStartMS];
			}
		}
		public IPropertyBase RecordingWhenPowerOff
		{
			get
			{
				return _object?[PropertyType.InitialRecordingWhenPowerOff];
			}
		}
		public IPropertyBase MaskChannels
		{
			get
			{
				return _object?[PropertyType.InitialMaskChannels];
			}
		}
		/// <summary>
		/// Returns the wrapped object so owners such as OscillographyConfig can collect it for
		/// saving.
		/// </summary>
		public IObjectBase ConfigObject
		{
			get { return _object; }
		}
	}
}
