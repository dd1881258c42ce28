/*
 * Exposes a channel whose interface and device name are both read live from the parent controller
 * object rather than stored on the channel.
 */
using Melnoro.Features;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Attributes;
using Grid;
using Grid.Logic;
using Melnoro.Strings;
using Melnoro.Dictionary;
using Melnoro.Function.KP;

namespace Melnoro.Model.KP.Channels
{
    /// <summary>
    /// Cоздает канал внутренних устройств
    /// </summary>
    public class ChannelSubblocs : ChannelKP
    {
        #region Properties &  Fields
        /// <summary>
        /// Recomputed on every read from the parent object, so changing the controller's settings
        /// changes the result without touching this channel.
        /// </summary>
        public override Melnoro.IKPBasis.KP.KP_Interface SelectInterface
        {
            get { return ExtensionsInternal.GetDicInterface(ControllerObject()); }
        }

        /// <summary>
        /// Устройство
        /// </summary>
        public string DevName
        {
            // Read-only: the value comes from the parent's SelectedCommunicationInterface
            // property.
            get { return PropertyBaseExtensions.GetValueController(ControllerObject().PropertyStaticByType(PropertyType.SelectedCommunicationInterface)); }
        }

        /// <summary>
        /// Treats the channel's parent as the controller.
        /// </summary>
        private IObjectBase ControllerObject()
        {
            return Parent.Object;
        }
        #endregion Properties & Fields

        public ChannelSubblocs(Controller controller, IObjectBase channel)
            : base(controller, channel)
        { }
    }
}
