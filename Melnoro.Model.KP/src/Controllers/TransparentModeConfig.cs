/*
 * Wraps one transparent-mode configuration object and exposes its server-side and device-side
 * interface choices. Each choice is read with Local as the default and written with a
 * PropertiesChanged notification. TransparentModeConfigProperties maps them to the
 * TransparentInterface1 and TransparentInterface2 property types. RoutingParametersConfig creates
 * up to two of these.
 */
using System;

using Grid;

using Melnoro.IKPBasis.Interfaces;
using Melnoro.IKPBasis.Routing;

using Thread.Utils;

namespace Melnoro.Model.KP.Controllers
{
	public class TransparentModeConfig 
	{
		private readonly IObjectBase _modeObj;
		
		#region -------- конструктор -------- 
		/// <summary> конструктор </summary>
		public TransparentModeConfig(IObjectBase modeObj)
        {
			// The object is held both here and in the properties wrapper. ConfigObject returns the
			// wrapper's reference.
			_modeObj = modeObj;
			Properties = new TransparentModeConfigProperties(_modeObj);
		}

		#endregion	

		#region ---------- поля ---------- 

		/// <summary> Сервер</summary>
		public TranspModeCenterInterface ServerInterface
		{
			// Both sides fall back to Local, so a mode with nothing stored reads as Local on each
			// side.
			get { return Properties.ServerInterface.Get<TranspModeCenterInterface>(TranspModeCenterInterface.Local); }
			set { Properties.ServerInterface.Set(value); SetPropertiesChangedEvent(); }
		}

		/// <summary> Устройство</summary>
		public TranspModeCenterInterface DeviceInterface
		{
			get { return Properties.DeviceInterface.Get<TranspModeCenterInterface>(TranspModeCenterInterface.Local); }
			set { Properties.DeviceInterface.Set(value); SetPropertiesChangedEvent(); }
		}
		/// <summary>
		/// Lets callers reach the underlying object, for example to save it.
		/// </summary>
		public IObjectBase ConfigObject
		{
			get { return Properties.ConfigObject; }
		}

		#endregion ---------- поля ---------- 
		#region ---------- свойства ---------- 
		#region ---------- свойства интерфейса систменых настроек: System.Settings.IKpSettingsSystem - базовые но не интерфейсами ----------
		public TransparentModeConfigProperties Properties { get; private set; }


		#endregion  ---------- свойства интерфейса систменых настроек ----------

		#endregion  ----------------------------------- свойства -----------------------------------

		#region ----------------------------------- события ----------------------------------- 
		public event EventHandler PropertiesChanged;
		/// <summary>
		/// Called after each setter writes. Raise is skipped when nothing is subscribed, and
		/// EventArgs.Empty gives no hint of which interface changed.
		/// </summary>
		private void SetPropertiesChangedEvent()
		{
			if (PropertiesChanged != null)
				System.EventArgs.Empty.Raise(this, ref PropertiesChanged);
		}

		#endregion  ----------------------------------- события -----------------------------------
	}

	public class TransparentModeConfigProperties
	{
		private readonly IObjectBase _modeObj;

		public TransparentModeConfigProperties(IObjectBase modeObj)
		{
			_modeObj = modeObj;
		}

		public IPropertyBase ServerInterface
		{
			// The null-conditional index returns null when no object was passed in.
			get { return _modeObj?[PropertyType.TransparentInterface1]; }
		}
		public IPropertyBase DeviceInterface
		{
			get { return _modeObj?[PropertyType.TransparentInterface2]; }
		}
	
	
		public IObjectBase ConfigObject
		{
			get { return _modeObj; }
		}
	}
}
