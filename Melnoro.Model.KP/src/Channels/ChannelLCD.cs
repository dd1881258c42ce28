/*
 * An LCD channel built on ChannelSimple that exposes four display settings: demo mode, escape to
 * splash, one-line scrolling and key beep. Each typed property reads or writes through a matching
 * IPropertyBase, which is looked up on the underlying Object by PropertyType at every access. Get
 * receives false for Demo, true for EscToSplash and ScrollOneString, and 0 for KeyBeep.
 */
using System;
using Grid;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.KP.Channels
{
	public class ChannelLCD : ChannelSimple
	{
		internal ChannelLCD(Controller controller, AgentDevice agent, IObjectBase channel)
			: base(controller, agent, channel)
		{

		}

		public bool Demo
		{
			get { return DemoProperty.Get(false); }
			set { DemoProperty.Set(value); }
		}

		public bool EscToSplash
		{
			get { return EscToSplashProperty.Get(true); }
			set { EscToSplashProperty.Set(value); }
		}

		public bool ScrollOneString
		{
			get { return ScrollOneStringProperty.Get(true); }
			set { ScrollOneStringProperty.Set(value); }
		}

		public int KeyBeep
		{
			get { return KeyBeepProperty.Get(0); }
			set { KeyBeepProperty.Set(value); }
		}

		#region Properties

		public IPropertyBase DemoProperty
		{
			get { return Object[PropertyType.ChannelLCD_DemoMode]; }
		}

		public IPropertyBase EscToSplashProperty
		{
			get { return Object[PropertyType.ChannelLCD_EscToSplash]; }
		}

		public IPropertyBase ScrollOneStringProperty
		{
			get { return Object[PropertyType.ChannelLCD_ScrollOneString]; }
		}

		public IPropertyBase KeyBeepProperty
		{
			get { return Object[PropertyType.ChannelLCD_KeyBeep]; }
		}
		#endregion
	}
}
