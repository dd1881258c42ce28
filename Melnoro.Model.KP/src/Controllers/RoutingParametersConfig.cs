/*
 * Gives a controller's routing settings: an idle-restart period held on the integration-parameters
 * child, and up to two transparent-mode configurations found under that child by definition ID.
 * Each transparent mode stays null when its child is missing, and both stay null when the
 * integration child is missing. PeriodIdleRestart writes raise this class's PropertiesChanged,
 * while each transparent mode has its own event.
 */
using System;

using Thread;
using Thread.Utils;

using Grid;

namespace Melnoro.Model.KP.Controllers
{
	public class RoutingParametersConfig 
	{
		/// <summary>
		/// Used only as the read fallback for PeriodIdleRestart.
		/// </summary>
		private const int DefaultPeriodIdleRestart = 60;

		private readonly Controller _controller;
		public RoutingParametersConfig(Controller controller)		
        {
			_controller = controller;
			Properties = new RoutingParametersConfigProperties(controller.Object);
			var inputObj = controller.Object.Child(o => o.Definition.ID == (int)ObjectConsts.Integration_Params);
            // Returning early leaves TransparentMode1 and TransparentMode2 null, so callers must
            // null-check them.
            if (inputObj == null) return;

			var modeObj1 = inputObj.Child(o => o.Definition.ID == (int)ObjectConsts.MelnoroTransparentMode1);
			if (modeObj1 != null)
			{
				TransparentMode1 = new TransparentModeConfig(modeObj1);
			}
			var modeObj2 = inputObj.Child(o => o.Definition.ID == (int)ObjectConsts.MelnoroTransparentMode2);
			if (modeObj2 != null)
			{
				TransparentMode2 = new TransparentModeConfig(modeObj2);
			}
		}

		#region ---------- поля ---------- 
		/// <summary>
		/// Backed by the InitialTimeReactionUnusedLink property. It reads 60 when no value is
		/// stored.
		/// </summary>
		public int PeriodIdleRestart 
		{
			get { return Properties.PeriodIdleRestart.Get<int>(DefaultPeriodIdleRestart); }
			set { Properties.PeriodIdleRestart.Set(value); SetPropertiesChangedEvent();}
		}
		/// <summary>
		/// Returns the integration-parameters node, or null when the controller object has no such
		/// child.
		/// </summary>
		public IObjectBase ConfigObject
		{
			get { return Properties.ConfigObject; }
		}

		#endregion ---------- поля ---------- 
		private void SetPropertiesChangedEvent()
		{
			if (PropertiesChanged != null)
				System.EventArgs.Empty.Raise(this, ref PropertiesChanged);
		}
		#region ---------- свойства ---------- 
		#region ---------- свойства интерфейса систменых настроек: System.Settings.IKpSettingsSystem - базовые но не интерфейсами ----------
		public TransparentModeConfig TransparentMode1 { get; private set; }
		public TransparentModeConfig TransparentMode2 { get; private set; }
		public RoutingParametersConfigProperties Properties { get; private set; }


		#endregion  ---------- свойства интерфейса систменых настроек ----------

		#endregion  ----------------------------------- свойства -----------------------------------

		#region ----------------------------------- события ----------------------------------- 
		public event EventHandler PropertiesChanged;
		

		#endregion  ----------------------------------- события -----------------------------------
	}



	public class RoutingParametersConfigProperties
	{
		private readonly IObjectBase _routingParameters;
		private readonly IObjectBase _controller;

		public RoutingParametersConfigProperties(IObjectBase controller)
		{
			_controller = controller;			
			// Repeats the integration-parameters lookup done in RoutingParametersConfig. When the
			// child is missing, PeriodIdleRestart and ConfigObject here return null.
			_routingParameters = controller.Child(o => o.Definition.ID == (int)ObjectConsts.Integration_Params);
		}

		public IPropertyBase PeriodIdleRestart
		{
			get { return _routingParameters?[PropertyType.InitialTimeReactionUnusedLink]; }
		}
		public IObjectBase ConfigObject
		{
			get { return _routingParameters; }
		}
	}
}
