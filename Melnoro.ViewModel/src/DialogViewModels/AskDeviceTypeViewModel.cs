/*
 * Backs a dialog listing devices whose type must be chosen. Each descriptor is wrapped once in a
 * DeviceTypeViewModel, and the dialog is still needed while any row has no loaded template.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Melnoro.CfgFiles.Common;
using Melnoro.Model.KP;

namespace Melnoro.ViewModel.DialogViewModels
{
	public class AskDeviceTypeViewModel : ViewModelBase
	{
		readonly List<DeviceTypeViewModel> _unknownDevices;

		public AskDeviceTypeViewModel(IEnumerable<DeviceDescriptor> unknownDevices)
		{
			_unknownDevices = unknownDevices.Select(d => new DeviceTypeViewModel(d)).ToList();
		}

		/// <summary>
		/// Blank or whitespace template text counts as unknown, and an empty device list gives
		/// false.
		/// </summary>
		public bool HaveUnknownDevices => _unknownDevices.Any(d => string.IsNullOrWhiteSpace(d.LoadedTemplateCsv));

		public string Title => Strings.Properties.Resources.AskDeviceTypeTitle;

		public IEnumerable<DeviceTypeViewModel> Devices 
		{
			get { return _unknownDevices; }
		}
	}
}
