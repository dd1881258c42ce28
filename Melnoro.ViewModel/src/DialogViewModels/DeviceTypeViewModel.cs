/*
 * Presents one device descriptor as a row of the device-type dialog, passing reads and the
 * template selection straight through to the descriptor.
 */
using Grid;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Melnoro.CfgFiles.Common;
using Melnoro.Logic.KP.ControllerData;
using Melnoro.Model.KP;

namespace Melnoro.ViewModel.DialogViewModels
{
	public class DeviceTypeViewModel : ViewModelBase
	{
		readonly DeviceDescriptor _device;
		readonly IObjectBase[] _deviceCandidates;

		public DeviceTypeViewModel(DeviceDescriptor device)
		{
			_device = device;
			// Without an interface there are no candidates, and DeviceCandidates stays null.
			if(device.Interface != null)
				_deviceCandidates = device.TypeIu.CompatableDevices(device.Interface).ToArray();

			// Loading the default template here fills LoadedTemplateCsv, which the dialog checks
			// to decide whether the device is still unknown.
			_device.LoadTemplateDefault();
		}

		public string Interface => _device.Interface?.Name;

		public string DeviceAddress => _device.Address;

		public string DeviceDescription => _device.Description;

		public string LoadedTemplateCsv => _device.LoadedTemplateCsv;

		public string UnknownTemplateCsv => _device.SourceDevice.TemplateCsv;

		public string DeviceNameOPC => _device.NameOpc;

		public IEnumerable<IObjectBase> DeviceCandidates => _deviceCandidates;

		public IObjectBase DeviceType
		{
			get { return _device.SelectedTemplateIu; }
			set { _device.SelectedTemplateIu = value; }
		}
	}
}
