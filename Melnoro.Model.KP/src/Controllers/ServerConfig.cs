/*
 * Exposes server connection settings over a configuration object: a mode, eight IP addresses and
 * four TCP ports. Each setting is read with a default and written back with a PropertiesChanged
 * notification. ServerConfigProperties supplies the underlying properties, and ConfigObject passes
 * its object through. Strings fall back to empty, ports to 0 and the mode to None when read.
 */
using System;
using Grid;

using Melnoro.IKPBasis.GSM;

using Melnoro.Model.KP.Controllers;

using Thread.Utils;

namespace Melnoro.Model.KP.Controllers
{
	public class ServerConfig
	{
		#region -------- конструктор -------- 
		/// <summary> конструктор </summary>
		public ServerConfig(IObjectBase @object)
		{
			// Only the properties wrapper keeps the object, and ConfigObject reads it back through
			// Properties.
			this.Properties = new ServerConfigProperties(@object);

		}
		#endregion	

		#region ---------- поля ---------- 

		/// <summary> Устройство</summary>
		public ServerMode Mode
		{
			// Reads None when no mode is stored.
			get { return Properties.Mode.Get<ServerMode>(ServerMode.None); }
			set { Properties.Mode.Set(value); SetPropertiesChangedEvent();}
		}

		/// <summary> IP - адрес устройства Подключение 1</summary>
		public string IPAddress
		{
			// No format check happens here, so any string given to a setter is stored as is. An
			// unset address reads as an empty string.
			get { return Properties.IPAddress.Get<string>(String.Empty); }
			set { Properties.IPAddress.Set(value); SetPropertiesChangedEvent();}
		}
		/// <summary> IP - адрес устройства Подключение 2</summary>
		public string IPAddress2
		{
			get { return Properties.IPAddress2.Get<string>(String.Empty); }
			set { Properties.IPAddress2.Set(value); SetPropertiesChangedEvent();}
		}
		/// <summary> IP - адрес устройства Подключение 3</summary>
		public string IPAddress3
		{
			get { return Properties.IPAddress3.Get<string>(String.Empty); }
			set { Properties.IPAddress3.Set(value); SetPropertiesChangedEvent();}
		}
		/// <summary> IP - адрес устройства Подключение 4</summary>
		public string IPAddress4
		{
			get { return Properties.IPAddress4.Get<string>(String.Empty); }
			set { Properties.IPAddress4.Set(value); SetPropertiesChangedEvent();}
		}
		/// <summary> IP - адрес устройства Подключение 5</summary>
		public string IPAddress5
		{
			get { return Properties.IPAddress5.Get<string>(String.Empty); }
			set { Properties.IPAddress5.Set(value); SetPropertiesChangedEvent();}
		}
		/// <summary> IP - адрес устройства Подключение 6</summary>
		public string IPAddress6
		{
			get { return Properties.IPAddress6.Get<string>(String.Empty); }
			set { Properties.IPAddress6.Set(value); SetPropertiesChangedEvent();}
		}
		/// <summary> IP - адрес устройства Подключение 7</summary>
		public string IPAddress7
		{
			get { return Properties.IPAddress7.Get<string>(String.Empty); }
			set { Properties.IPAddress7.Set(value); SetPropertiesChangedEvent();}
		}
		/// <summary> IP - адрес устройства Подключение 8</summary>
		public string IPAddress8
		{
			get { return Properties.IPAddress8.Get<string>(String.Empty); }
			set { Properties.IPAddress8.Set(value); SetPropertiesChangedEvent();}
		}

        /// <summary> TCP/IP-порт</summary>
        public uint TCPIPPort
        {
            // The ports are unsigned, so negative values cannot be assigned. The read fallback is
            // 0.
            get { return Properties.TCPIPPort.Get<uint>(0); }
            set { Properties.TCPIPPort.Set(value); SetPropertiesChangedEvent(); }
        }
        /// <summary> TCP/IP-порт Подключение 2</summary>
        public uint TCPIPPort2
        {
            get { return Properties.TCPIPPort2.Get<uint>(0); }
            set { Properties.TCPIPPort2.Set(value); SetPropertiesChangedEvent(); }
        }
        /// <summary> TCP/IP-порт Подключение 3</summary>
        public uint TCPIPPort3
        {
            get { return Properties.TCPIPPort3.Get<uint>(0); }
            set { Properties.TCPIPPort3.Set(value); SetPropertiesChangedEvent(); }
        }
        /// <summary> TCP/IP-порт Подключение 4</summary>
        public uint TCPIPPort4
        {
            get { return Properties.TCPIPPort4.Get<uint>(0); }
            set { Properties.TCPIPPort4.Set(value); SetPropertiesChangedEvent(); }
        }
	
		/// <summary>
		/// Hands the underlying object to whatever collects configuration objects for saving.
		/// </summary>
		public IObjectBase ConfigObject
		{
			get { return Properties.ConfigObject; }
		}
        #endregion  ----------------------------------- поля ----------------------------------- 
        /// <summary>
        /// Skips Raise when nothing is subscribed. Otherwise it passes EventArgs.Empty.
        /// </summary>
        private void SetPropertiesChangedEvent()
        {
            if (PropertiesChanged != null)
                System.EventArgs.Empty.Raise(this, ref PropertiesChanged);
        }
        #region ---------- свойства ---------- 
        #region ---------- свойства интерфейса систменых настроек: System.Settings.IKpSettingsSystem - базовые но не интерфейсами ----------
        /// <summary>
        /// Set once in the constructor. Every IP, port and mode accessor goes through it.
        /// </summary>
        public ServerConfigProperties Properties { get; private set; }


        #endregion  ---------- свойства интерфейса систменых настроек ----------

        #endregion  ----------------------------------- свойства -----------------------------------

        #region ----------------------------------- события ----------------------------------- 
        /// <summary>
        /// Raised after any single setter write. Handlers cannot tell which setting changed and
        /// must reread what they need.
        /// </summary>
        public event EventHandler PropertiesChanged;


        #endregion  ----------------------------------- события -----------------------------------
    }
}
