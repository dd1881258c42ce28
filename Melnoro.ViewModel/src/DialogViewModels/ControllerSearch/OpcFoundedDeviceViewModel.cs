/*
 * Presents one controller found by the OPC search as a selectable row. The OPC tag is split on
 * dots into a channel part, taken from the first segment, and a controller part, taken from the
 * last segment. Descriptions reported by the search replace these names when present. A controller
 * of the WinTest type gets its type preselected from the supported list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnoro.Channel.OPC;
using Grid;

namespace Melnoro.ViewModel.DialogViewModels.ControllerSearch
{
    public class OpcFoundedDeviceViewModel
    {
        private readonly ControllerInfo _controller;
        private readonly string _channel;
        private readonly string _kp;
        private readonly IEnumerable<IObjectBase> _supportedTypes;

        public OpcFoundedDeviceViewModel(ControllerInfo controllerInfo, IEnumerable<IObjectBase> supportedTypes)
        {
            if (controllerInfo == null)
                throw new ArgumentNullException("controllerInfo");
            _controller = controllerInfo;
            // OpcTag reads _controller, so that field must be assigned first. For example, the tag
            // Chan1.Sub.Kp7 gives channel Chan1 and controller Kp7, and a tag without dots gives
            // the whole tag for both.
            _channel = OpcTag.Split('.').First();
            _kp = OpcTag.Split('.').Last();
            _supportedTypes = supportedTypes;
            if (_controller.Type == OPCBase.ValneviaControllerType.WinTest)
            {
                // No type is chosen when no supported type has this definition ID.
                SelectedType = _supportedTypes.FirstOrDefault(st => st.Definition.ID == 200042);
            }
        }

        public string OpcTag { get { return _controller.ItemId; } }
        /// <summary>
        /// A null or whitespace description falls back to the tag part, while Name below falls back
        /// only on a null or empty one.
        /// </summary>
        public string Channel { get { return string.IsNullOrWhiteSpace(_controller.ChannelDescription) ? _channel : _controller.ChannelDescription; } }
        public string Kp { get { return _kp; } }
        public string Name { get { return string.IsNullOrEmpty(_controller.ControllerDescription) ? Kp : _controller.ControllerDescription; } }
        public bool IsChecked { get; set; }
        public IEnumerable<IObjectBase> Types { get { return _supportedTypes; } }
        public IObjectBase SelectedType { get; set; }
    }
}
