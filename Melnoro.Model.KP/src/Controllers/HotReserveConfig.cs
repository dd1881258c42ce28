/*
 * Exposes a controller's hot-reserve settings as typed properties over its generic object model.
 * HotReserveConfigProperties resolves each setting to an IPropertyBase. Most settings come from
 * the hot-reserve configuration object. The reserve flag comes from the controller's own object,
 * and the second device's serial number comes from a main-info child of the configuration.
 * HotReserveConfig reads these through ObjectBaseExtentions.Get with a default per setting and
 * writes them through ObjectBaseExtentions.Set. Every setter that stores a value then raises
 * PropertiesChanged, so listeners see each edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Thread.Utils;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.KP.Controllers
{
    public class HotReserveConfig : BaseConfig
    {
        /// <summary>
        /// Raised after a setter stores a value; the raise call is given this instance as sender
        /// and EventArgs.Empty.
        /// </summary>
        public event EventHandler PropertiesChanged;

        public HotReserveConfigProperties Properties { get; private set; }

        /// <summary>
        /// Kept for the controller's two IP address lists, which feed the hot-link filters below.
        /// </summary>
        readonly Controller _controller;
        public HotReserveConfig(Controller controller, IObjectBase @object)
            : base(controller, @object)
        {
            _controller = controller;
            // controller.Object supplies only the reserve-mode flag used by Active, while @object
            // supplies every other setting.
            this.Properties = new HotReserveConfigProperties(controller.Object, @object);
        }

        /// <summary>
        /// Falls back to KitNumber.FirstDevice when the kit number property is absent, so the partner number
        /// below is always derivable.
        /// </summary>
        public KitNumber HotReserveNumber
        { get { return ObjectBaseExtentions.Get(Properties.HotReserveNumber, KitNumber.FirstDevice); } }

        /// <summary>
        /// The partner kit's number is derived from HotReserveNumber through AnotherNumber, so it
        /// follows the stored kit number and has no setter of its own.
        /// </summary>
        public KitNumber HotReserveSecondNumber
        { get { return HotReserveNumber.AnotherNumber(); } }


        public string SerialNumberSecondDevice
        {
            get { return ObjectBaseExtentions.Get(Properties.SerialNumberSecondDevice, string.Empty); }
            set
            {
                ObjectBaseExtentions.Set(Properties.SerialNumberSecondDevice, value);
                SetPropertiesChangedEvent();
            }
        }
        /// <summary>
        /// Active is read from and written to the controller's ReserveMode property, not the
        /// hot-reserve configuration object, and defaults to false.
        /// </summary>
        public bool Active
        {
            get { return ObjectBaseExtentions.Get(Properties.Active, false); }
            set
            {
                ObjectBaseExtentions.Set(Properties.Active, value);
                SetPropertiesChangedEvent();
            }
        }
        public string IP_MP1
        {
            get { return ObjectBaseExtentions.Get(Properties.IP_MP1, string.Empty); }
            set
            {
                ObjectBaseExtentions.Set(Properties.IP_MP1, value);
                SetPropertiesChangedEvent();
            }
        }
        public string IP_MP2
        {
            get { return ObjectBaseExtentions.Get(Properties.IP_MP2, string.Empty); }
            set
            {
                ObjectBaseExtentions.Set(Properties.IP_MP2, value);
                SetPropertiesChangedEvent();
            }
        }
        /// <summary>
        /// IP_RS_MP1 and IP_RS_MP2 are stored in the third and fourth IP address properties
        /// (IPAddress3 and IPAddress4).
        /// </summary>
        public string IP_RS_MP1
        {
            get { return ObjectBaseExtentions.Get(Properties.IP_MP3, string.Empty); }
            set
            {
                ObjectBaseExtentions.Set(Properties.IP_MP3, value);
                SetPropertiesChangedEvent();
            }
        }
        public string IP_RS_MP2
        {
            get { return ObjectBaseExtentions.Get(Properties.IP_MP4, string.Empty); }
            set
            {
                ObjectBaseExtentions.Set(Properties.IP_MP4, value);
                SetPropertiesChangedEvent();
            }
        }
        public int TCPIPPort
        {
            get { return ObjectBaseExtentions.Get(Properties.TCPIPPort, default(int)); }
            set
            {
                ObjectBaseExtentions.Set(Properties.TCPIPPort, value);
                SetPropertiesChangedEvent();
            }
        }

        public int TCPIPPort2
        {
            get { return ObjectBaseExtentions.Get(Properties.TCPIPPort2, default(int)); }
            set
            {
                ObjectBaseExtentions.Set(Properties.TCPIPPort2, value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// ReserveChannel is stored zero-based but exposed one-based, so a stored 0 reads as 1 and
        /// assigning 3 stores 2. Values below 1 are ignored: nothing is stored and
        /// PropertiesChanged is not raised.
        /// </summary>
        public int ChannelNumberRS
        {
            get { return ObjectBaseExtentions.Get(Properties.ChannelNumber, default(int)) + 1; }
            set
            {
                if (value < 1)
                    return;
                ObjectBaseExtentions.Set(Properties.ChannelNumber, value - 1);
                SetPropertiesChangedEvent();
            }
        }
        /// <summary>
        /// Read-only here; no member of this class writes the BaudRate property.
        /// </summary>
        public int Baudrate
        {
            get { return ObjectBaseExtentions.Get(Properties.BaudRate, default(int)); }
        }

        public KP_Interface RS232
        {
            get { return ObjectBaseExtentions.Get(Properties.RS232, KP_Interface.RS232_1); }
            set
            {
                ObjectBaseExtentions.Set(Properties.RS232, value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// Filters the controller's primary IP list; IP_HotLinksMP2 applies the same filter to the
        /// second list.
        /// </summary>
        public IEnumerable<string> IP_HotLinksMP1
        {
            get
            {
                return IP_HotLinks(_controller.IpAddresses);
            }
        }
        public IEnumerable<string> IP_HotLinksMP2
        {
            get
            {
                return IP_HotLinks(_controller.IpAddressesMp2);
            }
        }
        /// <summary>
        /// Keeps each address that FunctionNetwork.IsSkipIp does not reject and that validates
        /// against the definition of the IPAddress property (IP_MP1), for both lists. If that
        /// property is null, the predicate is false for every address and the result is empty. The
        /// sequence is lazy, so filtering reruns on each enumeration against the current lists and
        /// property.
        /// </summary>
        private IEnumerable<string> IP_HotLinks(IEnumerable<string> ips)
        {
            return ips.Where(ip => (!FunctionNetwork.IsSkipIp(ip))
                && Properties.IP_MP1 != null
                && (ValueValidation.ValidateValue(Properties.IP_MP1.Definition, ip, null) == ValidationResult.Valid));
        }
        public int LogHotserver
        {
            get { return ObjectBaseExtentions.Get(Properties.LogHotserver, default(int)); }
            set
            {
                ObjectBaseExtentions.Set(Properties.LogHotserver, value);
                SetPropertiesChangedEvent();
            }
        }
        public int LogHotserverChans
        {
            get { return ObjectBaseExtentions.Get(Properties.LogHotserverChans, default(int)); }
            set
            {
                ObjectBaseExtentions.Set(Properties.LogHotserverChans, value);
                SetPropertiesChangedEvent();
            }
        }
        public int LogHotserverRecieve
        {
            get { return ObjectBaseExtentions.Get(Properties.LogHotserverRecieve, default(int)); }
            set
            {
                ObjectBaseExtentions.Set(Properties.LogHotserverRecieve, value);
                SetPropertiesChangedEvent();
            }
        }
        public int LogHotserverMsg
        {
            get { return ObjectBaseExtentions.Get(Properties.LogHotserverMsg, default(int)); }
            set
            {
                ObjectBaseExtentions.Set(Properties.LogHotserverMsg, value);
                SetPropertiesChangedEvent();
            }
        }
        public int LogState
        {
            get { return ObjectBaseExtentions.Get(Properties.LogState, default(int)); }
            set
            {
                ObjectBaseExtentions.Set(Properties.LogState, value);
                SetPropertiesChangedEvent();
            }
        }
        public bool LogRsync
        {
            get { return ObjectBaseExtentions.Get(Properties.LogRsync, default(bool)); }
            set
            {
                ObjectBaseExtentions.Set(Properties.LogRsync, value);
                SetPropertiesChangedEvent();
            }
        }
        public int TimeoutChannelsDetect
        {
            get { return ObjectBaseExtentions.Get(Properties.TimeoutChannelsDetect, default(int)); }
            set
            {
                ObjectBaseExtentions.Set(Properties.TimeoutChannelsDetect, value);
                SetPropertiesChangedEvent();
            }
        }
        /// <summary>
        /// The only flag here that defaults to true; it is stored in the ControlPUTimeout property.
        /// </summary>
        public bool ControlPU
        {
            get { return ObjectBaseExtentions.Get(Properties.ControlPU, true); }
            set
            {
                ObjectBaseExtentions.Set(Properties.ControlPU, value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// The raw configuration object passed to the constructor, for callers that need settings
        /// not wrapped by a typed property.
        /// </summary>
        public IObjectBase ConfigObject
        {
            get { return Properties.ConfigObject; }
        }

        /// <summary>
        /// The null check skips the raise call when no handler is attached.
        /// </summary>
        private void SetPropertiesChangedEvent()
        {
            if (this.PropertiesChanged != null)
                EventArgExtensions.Raise(EventArgs.Empty, this, ref PropertiesChanged);
        }
    }

    /// <summary>
    /// Maps each hot-reserve setting to its IPropertyBase. Every accessor uses null-conditional
    /// access, so it returns null instead of throwing when its source object is null.
    /// </summary>
    public class HotReserveConfigProperties
    {
        readonly IObjectBase _reserveControllerMainInfo;
        readonly IObjectBase _hotReserve;
        readonly IObjectBase _controller;

        public HotReserveConfigProperties(IObjectBase controller, IObjectBase configuration)
        {
            _controller = controller;
            _hotReserve = configuration;
            // The main-info child is chosen by definition ID among the configuration's children.
            // When the configuration is null this field is null, and SerialNumberSecondDevice then
            // returns null.
            _reserveControllerMainInfo = _hotReserve?.Child(o => o.Definition.ID == (int)ObjectConsts.MelnoroReserveControllerMainInfo);
        }

        public IPropertyBase HotReserveNumber { get { return _hotReserve?[PropertyType.ReserveKitNumber]; } }
        public IPropertyBase Active { get { return _controller?[PropertyType.ReserveMode]; } }
        public IPropertyBase SerialNumberSecondDevice { get { return _reserveControllerMainInfo?[PropertyType.SerialNumber]; } }
        public IPropertyBase RS232 { get { return _hotReserve?[PropertyType.Interface]; } }
        public IPropertyBase IP_MP1 { get { return _hotReserve?[PropertyType.IPAddress]; } }
        public IPropertyBase IP_MP2 { get { return _hotReserve?[PropertyType.IPAddress2]; } }
        public IPropertyBase IP_MP3 { get { return _hotReserve?[PropertyType.IPAddress3]; } }
        public IPropertyBase IP_MP4 { get { return _hotReserve?[PropertyType.IPAddress4]; } }
        public IPropertyBase TCPIPPort { get { return _hotReserve?[PropertyType.TCPPort]; } }
        public IPropertyBase TCPIPPort2 { get { return _hotReserve?[PropertyType.TCPPort2]; } }
        public IPropertyBase BaudRate { get { return _hotReserve?[PropertyType.BaudRate]; } }
        public IPropertyBase ChannelNumber { get { return _hotReserve?[PropertyType.ReserveChannel]; } }

        public IPropertyBase LogHotserver { get { return _hotReserve?[PropertyType.LogRS]; } }
        public IPropertyBase LogHotserverChans { get { return _hotReserve?[PropertyType.LogRSChans]; } }
        public IPropertyBase LogHotserverRecieve { get { return _hotReserve?[PropertyType.LogHotserverRecieve]; } }
        public IPropertyBase LogHotserverMsg { get { return _hotReserve?[PropertyType.LogHotserverMsg]; } }
        public IPropertyBase LogState { get { return _hotReserve?[PropertyType.LogState]; } }
        public IPropertyBase TimeoutChannelsDetect { get { return _hotReserve?[PropertyType.DetectTimeout]; } }
        public IPropertyBase ControlPU { get { return _hotReserve?[PropertyType.ControlPUTimeout]; } }
        public IPropertyBase LogRsync { get { return _hotReserve?[PropertyType.LogRsync]; } }

        // используется при подключении к другому БКУ с пользыми именем и паролем
        public IPropertyBase UserName { get { return _hotReserve?[PropertyType.UserName]; } }
        public IPropertyBase Password { get { return _hotReserve?[PropertyType.UserPassword]; } }

        public IObjectBase ConfigObject { get { return _hotReserve; } }
    }
}
