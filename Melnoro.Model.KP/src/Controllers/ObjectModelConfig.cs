/*
 * Exposes the object-model settings (activity, bypass switch and a parameter mask) through
 * ObjectModelConfigProperties. The mask is split across two stored parts: MaskParameters joins
 * them on read and splits them on write. Each part setter raises PropertiesChanged, so setting the
 * whole mask raises it twice.
 */
using System;
using Grid;
using Melnoro.IKPBasis.ObjectModel;
using Thread.Utils;

namespace Melnoro.Model.KP.Controllers
{
	public class ObjectModelConfig : BaseConfig
	{
		private readonly Controller _controller;

		public ObjectModelConfig(Controller controller, IObjectBase @object)
			: base(controller, @object)
		{
			_controller = controller;
			// The properties come from the controller's object, where ObjectModelConfigProperties
			// searches for the config child.
			Properties = new ObjectModelConfigProperties(_controller.Object);
		}

		public bool Activity
		{
			get { return Properties.Activity.Get(false); }
			set { Properties.Activity.Set(value); SetPropertiesChangedEvent(); }
		}
		public bool UseBypassSwitch
		{
			get { return Properties.UseBypassSwitch.Get(false); }
			set { Properties.UseBypassSwitch.Set(value); SetPropertiesChangedEvent(); }
		}

		public MaskObjectModelParameters MaskParameters
		{
			// CommonMask merges the two stored parts into a single mask value.
			get { return MaskParametersPart1.CommonMask(MaskParametersPart2); }
			set
			{
				// GetFirstData and GetSecondData split the mask into the two parts. Each
				// assignment writes its own property and notifies subscribers.
				MaskParametersPart1 = value.GetFirstData();
				MaskParametersPart2 = value.GetSecondData();
			}
		}

		public MaskObjectModelParametersPart1 MaskParametersPart1
		{
			// A part with no value reads as None.
			get { return Properties.MaskParameters.Get(MaskObjectModelParametersPart1.None); }
			set
			{
				Properties.MaskParameters.Set(value);
				SetPropertiesChangedEvent();
			}
		}

		public MaskObjectModelParametersPart2 MaskParametersPart2
		{
			get { return Properties.MaskParameters2.Get(MaskObjectModelParametersPart2.None); }
			set
			{
				Properties.MaskParameters2.Set(value); 
				SetPropertiesChangedEvent();
			}
		}

		public IObjectBase ConfigObject
		{
			get { return Properties.ConfigObject; }
		}

		public ObjectModelConfigProperties Properties { get; private set; }
		public event EventHandler PropertiesChanged;

		private void SetPropertiesChangedEvent()
		{
			if(PropertiesChanged != null) EventArgs.Empty.Raise(this, ref PropertiesChanged);
		}
	}
}
