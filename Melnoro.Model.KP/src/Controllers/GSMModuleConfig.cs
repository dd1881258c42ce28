/*
 * Gives a typed view of the GSM-module child in a controller's object tree. Eight scalar settings
 * are read and written through GSMModuleConfigProperties, which looks each one up on the module
 * object by PropertyType, and each setter writes first and then raises PropertiesChanged. The
 * constructor finds the same module child a second time. It then builds optional sub-configs for
 * two SIM cards, one server and four clients by matching each child's definition ID. Any child
 * that is not found leaves its property null, so callers must null-check SIM1, SIM2, Server and
 * Client1 to Client4.
 */
using System;
using Grid;
using Thread.Utils;

namespace Melnoro.Model.KP.Controllers
{
    public class GSMModuleConfig : BaseConfig
    {
        #region Constructors
        /// <summary>
        /// Stored from the constructor argument, but within this class only the constructor reads
        /// it.
        /// </summary>
        private readonly Controller _controller;

        public GSMModuleConfig(Controller controller, IObjectBase @object)
            : base(controller, @object)
        {
            _controller = controller;
            // Properties is built from controller.Object, not from the @object handed to the base
            // class, so every property lookup follows the controller's tree.
            Properties = new GSMModuleConfigProperties(controller.Object);
            // Null when the controller object has no MelnoroGSMModule child. The ?. operators
            // below then make all seven child lookups null, and every sub-config stays unset.
            var parentObject = _controller.Object.ChildOfType(ObjectConsts.MelnoroGSMModule);
            // A child matches when its definition ID equals the constant cast to int. SIM1 and
            // SIM2 differ only in which constant they compare against.
            var configSim1 = parentObject?.Child(o => o.Definition.ID == (int)ObjectConsts.MelnoroSIM1);
            var configSim2 = parentObject?.Child(o => o.Definition.ID == (int)ObjectConsts.MelnoroSIM2);
            if (configSim1 != null)
            {
                SIM1 = new SimCardConfig(configSim1);
            }
            if (configSim2 != null)
            {
                SIM2 = new SimCardConfig(configSim2);
            }

            var configServer = parentObject?.Child(o => o.Definition.ID == (int)ObjectConsts.MelnoroGSMServer);
            if (configServer != null)
            {
                Server = new ServerConfig(configServer);
            }

            var configClient1 = parentObject?.Child(o => o.Definition.ID == (int)ObjectConsts.MelnoroGSMClient1);
            if (configClient1 != null)
            {
                Client1 = new ClientConfig(configClient1);
            }

            var configClient2 = parentObject?.Child(o => o.Definition.ID == (int)ObjectConsts.MelnoroGSMClient2);
            if (configClient2 != null)
            {
                Client2 = new ClientConfig(configClient2);
            }

            var configClient3 = parentObject?.Child(o => o.Definition.ID == (int)ObjectConsts.MelnoroGSMClient3);
            if (configClient3 != null)
            {
                Client3 = new ClientConfig(configClient3);
            }

            var configClient4 = parentObject?.Child(o => o.Definition.ID == (int)ObjectConsts.MelnoroGSMClient4);
            if (configClient4 != null)
            {
                Client4 = new ClientConfig(configClient4);
            }
        } 
        #endregion

        #region Properties

        /// <summary>
        /// The getter passes false as the fallback to Get. The setter stores the value before
        /// notifying, so a handler that reads Active sees the new value.
        /// </summary>
        public bool Active { get => Properties.Active.Get(false); // Активно (ObjectConsts.GSMModule)
            set
            {
                Properties.Active.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public int SignalLevel
        {
            get => Properties.SignalLevel.Get(0); // уровень сигнала RSSI (ObjectConsts.GSMModule)
            set
            {
                Properties.SignalLevel.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public string SoftwareVersion
        {
            get => Properties.SoftwareVersion.Get(string.Empty); // Версия ПО (ObjectConsts.GSMModule)
            set
            {
                Properties.SoftwareVersion.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public string IMEI
        {
            get => Properties.IMEI.Get(string.Empty); // IMEI (ObjectConsts.GSMModule)
            set
            {
                Properties.IMEI.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public int TimeoutInitialization
        {
            get => Properties.TimeoutInitialization.Get(0); // Таймаут инициализации модема,c (ObjectConsts.GSMModule)
            set
            {
                Properties.TimeoutInitialization.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public int TimeoutIdleRestart
        {
            get => Properties.TimeoutIdleRestart.Get(0); // Таймаут рестарта при простое (ObjectConsts.GSMModule)
            set
            {
                Properties.TimeoutIdleRestart.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// Maps to the generic PropertyType.IPAddress key on the module object, not to a
        /// SIM-specific key.
        /// </summary>
        public string IPAddressSIM
        {
            get => Properties.IPAddressSIM.Get(string.Empty); // IP-адрес для SIM (ObjectConsts.GSMModule)
            set
            {
                Properties.IPAddressSIM.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public int NumberSIM
        {
            get => Properties.NumberSIM.Get(0); // Количество SIM-карт (ObjectConsts.GSMModule)
            set
            {
                Properties.NumberSIM.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// The module child itself, or null when the controller object has none.
        /// </summary>
        public IObjectBase ConfigObject => Properties.ConfigObject;
        #endregion
        #region Events
        
        public event EventHandler PropertiesChanged;
        
        /// <summary>
        /// Raising happens only when there are subscribers; the delegate is passed by ref to Raise
        /// from Thread.Utils.
        /// </summary>
        private void SetPropertiesChangedEvent()
        {
            if (PropertiesChanged != null)
            {
                EventArgs.Empty.Raise(this, ref PropertiesChanged);
            }
        }

        /// <summary>
        /// SIM1 and the other sub-configs are assigned only in the constructor, and only when the
        /// matching child exists.
        /// </summary>
        public SimCardConfig SIM1 { get; private set; }

        public SimCardConfig SIM2 { get; private set; }

        public ServerConfig Server { get; private set; }

        public ClientConfig Client1 { get; private set; }

        public ClientConfig Client2 { get; private set; }

        public ClientConfig Client3 { get; private set; }

        public ClientConfig Client4 { get; private set; }


        public GSMModuleConfigProperties Properties { get; private set; }

        #endregion
    }

    public class GSMModuleConfigProperties
    {
        private readonly IObjectBase _object;

        public GSMModuleConfigProperties(IObjectBase controller)
        {
            // Despite its name, the parameter is an object, not a Controller. If it has no module
            // child, _object is null and every accessor below returns null through ?. instead of
            // throwing.
            _object = controller.ChildOfType(ObjectConsts.MelnoroGSMModule);
        }

        public IPropertyBase Active => _object?[PropertyType.Active];   // Активно (ObjectConsts.GSMModule)
        public IPropertyBase SignalLevel => _object?[PropertyType.SignalLevel]; // уровень сигнала RSSI (ObjectConsts.GSMModule)
        public IPropertyBase SoftwareVersion => _object?[PropertyType.SoftwareVersion]; //Версия ПО (ObjectConsts.GSMModule)
        public IPropertyBase NumberSIM => _object?[PropertyType.NumberSIM]; //Количество SIM-карт (ObjectConsts.GSMModule)
        public IPropertyBase IPAddressSIM => _object?[PropertyType.IPAddress]; //IP-адрес для SIM (ObjectConsts.GSMModule)
        public IPropertyBase IMEI => _object?[PropertyType.IMEI]; //IMEI (ObjectConsts.GSMModule)
        public IPropertyBase TimeoutInitialization => _object?[PropertyType.TimeoutInitialization]; //Таймаут инициализации модема,c (ObjectConsts.GSMModule)
        public IPropertyBase TimeoutIdleRestart => _object?[PropertyType.TimeoutIdleRestart]; //Таймаут рестарта при простое (ObjectConsts.GSMModule)

        public IObjectBase ConfigObject => _object;
    }
}
