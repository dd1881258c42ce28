/*
 * Exposes the transparent-channel settings of an interface as typed values. The constructor finds
 * the interface child whose definition ID equals the transparent channel configuration constant
 * and wraps it in a TransparentInterfaceModeConfigProperties. That wrapper maps each setting to
 * one property of the object by property type. Getters read those properties with a fallback
 * default, and each setter writes its property and then raises PropertiesChanged.
 * SerialPortSettings joins data bits, parity and stop bits into one string and splits it again.
 */
using System;
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis.Centers;
using Melnoro.IKPBasis.Interfaces;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP.Dictionary;
using Thread.Utils;

namespace Melnoro.Model.KP.Interfaces.Config
{
	public class TransparentInterfaceModeConfig
	{
		public TransparentInterfaceModeConfig(InterfaceKP @interface)
		{
			// IsConfigObject is the filter, so only a child with the configuration definition ID
			// is taken; IsPresent later reports whether one was wrapped.
			var TransparentModeConfigObject = @interface.Object.Child(IsConfigObject);
			
			Properties = new TransparentInterfaceModeConfigProperties(TransparentModeConfigObject);
		}

		public bool IsPresent
		{
			get
			{
				// The null-conditional also covers Properties itself being null.
				return Properties?.ConfigObject != null;
			}
		}
		
		public bool Activity
		{
			get
			{
				return Properties.Activity.Get(false);
			}
			set
			{
				Properties.Activity.Set(value);
				SetPropertiesChangedEvent();
			}
		}
		
		public int BaudRate
		{
			get
			{
				return Properties.BaudRate.Get(9600);
			}
			set
			{
				Properties.BaudRate.Set(value);
				SetPropertiesChangedEvent();
			}
		}
		
		public string SerialPortSettings
		{
			get
			{
				// Example: 8 data bits, parity None and 1 stop bit give "8" + the parity text +
				// "1".
				return DataBits + Parity.ToStringParity() + StopBits;
			}
			set
			{
				int dataBits;
				RS_Parity parity;
				int stopBits;
				// A string that does not parse leaves all three values untouched and raises no
				// event.
				if (!RSExtensions.TryParseSerialSettings(value, out dataBits, out parity, out stopBits))
					return;
				
				// Each of the three setters raises PropertiesChanged, so a successful parse fires
				// the event three times.
				DataBits = dataBits;
				Parity = parity;
				StopBits = stopBits;
			}
		}
		
		public int DataBits
		{
			get
			{
				return Properties.DataBits.Get(8);
			}
			set
			{
				Properties.DataBits.Set(value);
				SetPropertiesChangedEvent();
			}
		}

		public RS_Parity Parity
		{
			get
			{
				return Properties.Parity.Get(RS_Parity.None);
			}
			set
			{
				Properties.Parity.Set(value);
				SetPropertiesChangedEvent();
			}
		}

		public int StopBits
		{
			get
			{
				return Properties.StopBits.Get(1);
			}
			set
			{
				Properties.StopBits.Set(value);
				SetPropertiesChangedEvent();
			}
		}
		
		public int TCPIPPort
		{
			get
			{
				return Properties.TCPIPPort.Get(1);
			}
			set
			{
				Properties.TCPIPPort.Set(value);
				SetPropertiesChangedEvent();
			}
		}

		private void SetPropertiesChangedEvent()
		{
			// Raise is the Thread.Utils helper; the sender is this config, with empty arguments.
			PropertiesChanged.Raise(EventArgs.Empty, this);
		}

		private static bool IsConfigObject(IObjectBase @object)
		{
			// Checks each link for null so children without a definition are skipped instead of
			// throwing.
			return @object != null && @object.Definition != null && @object.Definition.ID == (int)ObjectConsts.MelnoroTransparentChannelInterfaceConfiguration;
		}

		#region Public properties

		public TransparentInterfaceModeConfigProperties Properties { get; private set; }

		public event EventHandler PropertiesChanged;

		#endregion
	}

	public class TransparentInterfaceModeConfigProperties
	{
		private readonly IObjectBase _object;
		public TransparentInterfaceModeConfigProperties(IObjectBase @object)
		{
			_object = @object;
		}
		
		public IPropertyBase Activity
		{
			get
			{
				// Each getter returns null when no configuration object was found, because of the
				// null-conditional index.
				return _object?[PropertyType.PROP_KV_ACTIVITY_DIG];
			}
		}
		
		public IPropertyBase BaudRate
		{
			get
			{
				return _object?[PropertyType.PROP_KV_TRANS_RS_V];
			}
		}
		
		public IPropertyBase DataBits
		{
			get
			{
				return _object?[PropertyType.PROP_KV_TRANS_RS_BIT];
			}
		}
		
		public IPropertyBase Parity
		{
			get
			{
				return _object?[PropertyType.PROP_KV_TRANS_RS_PARITETNIST];
			}
		}
		
		public IPropertyBase StopBits
		{
			get
			{
				return _object?[PropertyType.PROP_KV_TRANS_RS_STOP];
			}
		}
		
		public IPropertyBase TCPIPPort
		{
			get
			{
				// The TCP/IP port is stored in the object's generic number property, not a
				// dedicated port property.
				return _object?[PropertyType.PROP_OBJ_NUMBER];
			}
		}

		public IObjectBase ConfigObject
		{
			get
			{
				return _object;
			}
		}
		
	}
}
