/*
 * Gives a typed view of a hot-reserve configuration object. HotReserveMainConfigProperties maps
 * Identifier, Host, Mask and ChannelNumber to PropertyType keys on the object passed in, and
 * HotReserveMainConfig reads them with fallbacks and raises PropertiesChanged after each write.
 */
using System;
using Grid;
using Thread.Utils;

namespace Melnoro.Model.KP.Controllers
{
    public class HotReserveMainConfig : BaseConfig
    {
        #region Constructors
        public HotReserveMainConfig(Base parent, IObjectBase @object)
            : base(parent, @object)
        {
            // The object given here is used directly, with no child lookup, so it must already be
            // the hot-reserve node.
            Properties = new HotReserveMainConfigProperties(@object);
        } 
        #endregion

        #region Events

        public event EventHandler PropertiesChanged;
        
        private void SetPropertiesChangedEvent()
        {
            if (PropertiesChanged != null)
            {
                EventArgs.Empty.Raise(this, ref PropertiesChanged);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Read-only, with -1 as the Get fallback; ChannelNumber uses the same -1 fallback.
        /// </summary>
        public int Identifier => Properties.Identifier.Get(-1);

        public string Host
        {
            get => Properties.Host.Get(string.Empty);
            set
            {
                Properties.Host.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public string Mask
        {
            get => Properties.Mask.Get(string.Empty);
            set
            {
                Properties.Mask.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public int ChannelNumber
        {
            get => Properties.ChannelNumber.Get(-1);
            set
            {
                Properties.ChannelNumber.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public HotReserveMainConfigProperties Properties { get; private set; }
        #endregion
    }

    public class HotReserveMainConfigProperties
    {
        private readonly IObjectBase _hotReserveConfig;

        public HotReserveMainConfigProperties(IObjectBase configuration)
        {
            _hotReserveConfig = configuration;
        }

        public IPropertyBase Identifier => _hotReserveConfig?[PropertyType.Identifier];
        /// <summary>
        /// Host maps to HostHotReserve and Mask to HotReserveMask, not to general host or mask
        /// keys.
        /// </summary>
        public IPropertyBase Host => _hotReserveConfig?[PropertyType.HostHotReserve];
        public IPropertyBase Mask => _hotReserveConfig?[PropertyType.HotReserveMask];
        public IPropertyBase ChannelNumber => _hotReserveConfig?[PropertyType.ChannelNumber];
    }
}
