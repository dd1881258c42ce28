/*
 * Wraps one SIM-card configuration object: SimCardConfigProperties maps APN, UserName and Password
 * to PropertyType keys on that object. SimCardConfig reads each value with an empty-string
 * fallback and raises PropertiesChanged after each write. GSMModuleConfig creates one of these per
 * SIM child it finds.
 */
using System;
using Grid;
using Thread.Utils;

namespace Melnoro.Model.KP.Controllers
{
    public class SimCardConfig
    {
        #region Properties

        public string APN
        {
            get => Properties.APN.Get(string.Empty);
            set
            {
                Properties.APN.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public string UserName
        {
            get => Properties.UserName.Get(string.Empty);
            set
            {
                Properties.UserName.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public string Password
        {
            get => Properties.Password.Get(string.Empty);
            set
            {
                Properties.Password.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public IObjectBase ConfigObject => Properties.ConfigObject;

        public SimCardConfigProperties Properties { get; private set; }

        /// <summary>
        /// Properties is assigned here, and each accessor above reads through it.
        /// </summary>
        public SimCardConfig(IObjectBase simObject)
        {
            Properties = new SimCardConfigProperties(simObject);
        }

        #endregion
        #region Events
        
        public event EventHandler PropertiesChanged;
        
        private void SetPropertiesChangedEvent()
        {
            if (PropertiesChanged != null)
            {
                // Runs only when there are subscribers and after the new value has been stored, so
                // handlers observe the updated setting.
                EventArgs.Empty.Raise(this, ref PropertiesChanged);
            }
        }

        #endregion
    }

    public class SimCardConfigProperties
    {
        private readonly IObjectBase _simObject;

        public SimCardConfigProperties(IObjectBase simObject)
        {
            _simObject = simObject;
        }

        #region Properties

        public IPropertyBase APN => _simObject?[PropertyType.APN]; //точка доступа APN

        public IPropertyBase UserName =>
            _simObject?[PropertyType.UserName]; //имя пользователя PPP (GSMModule.SIM1,SIM2)

        /// <summary>
        /// Uses the upper-case PASSWORD key, unlike the mixed-case APN and UserName keys.
        /// </summary>
        public IPropertyBase Password => _simObject?[PropertyType.PASSWORD]; //пароль PPP

        /// <summary>
        /// The wrapped SIM object, or null if null was passed to the constructor.
        /// </summary>
        public IObjectBase ConfigObject => _simObject;

        #endregion
    }
}
