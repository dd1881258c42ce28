/*
 * Lets a caller choose a device template for devices that have no CSV template yet, then writes
 * each choice back into the device records. SetUnknownDevices wraps each such InfoDevice in a
 * DeviceDescriptor and passes the whole list once to a caller-supplied handler. That handler is
 * expected to fill SelectedTemplateIu, and LoadTemplateDefault is one way to do so. Each non-null
 * choice is then applied through SetTemplateDevice.
 */
using System.Collections.Generic;
using System.Linq;

using Grid;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.Model.KP;

namespace Melnoro.CfgFiles.Common
{
    public class DeviceDescriptor
    {
        public string Address;
        public TypeIU TypeIu;

        public string Description;
        public string NameOpc;

        public Melnoro.Model.KP.Interfaces.InterfaceKP Interface;

        public Grid.IObjectBase SelectedTemplateIu;
        public InfoDevice SourceDevice;

        /// <summary>
        /// Compared as is against each template's upper-cased LoadedTemplateCsv property.
        /// SetUnknownDevices fills it only when the device agent reports a user-loaded template.
        /// </summary>
        public string LoadedTemplateCsv;
    }

    public static class ExtensionsDevice
    {
        /// <summary>
        /// Leaves SelectedTemplateIu untouched when there is no interface or no compatible
        /// template. Otherwise it takes the first compatible template whose LoadedTemplateCsv
        /// property matches the key. If the key is blank or nothing matches, it falls back to the
        /// first compatible template.
        /// </summary>
        public static void LoadTemplateDefault(this DeviceDescriptor deviceDescriptor)
        {
            IList<Grid.IObjectBase> templates = null;
            if (deviceDescriptor.Interface != null)
                templates = deviceDescriptor.TypeIu.CompatableDevices(deviceDescriptor.Interface).ToList();

            if (templates == null || !templates.Any())
                return;


            List<Grid.IObjectBase> filterTemp = templates.ToList();
            if (!string.IsNullOrWhiteSpace(deviceDescriptor.LoadedTemplateCsv))
                filterTemp = filterTemp.Where(d => d.FindProperty(Grid.PropertyType.LoadedTemplateCsv_1787).Get(string.Empty).ToUpper() == deviceDescriptor.LoadedTemplateCsv).ToList();

            if (filterTemp == null || filterTemp.Count == 0)
                deviceDescriptor.SelectedTemplateIu = templates.FirstOrDefault();
            else
                deviceDescriptor.SelectedTemplateIu = filterTemp.FirstOrDefault();
        }

        /// <summary>
        /// Returns the same collection it was given, with changes made on the InfoDevice objects
        /// inside it. A null handler means nothing is changed.
        /// </summary>
        public static ICollection<InfoDevice> SetUnknownDevices(Controller kp, ICollection<InfoDevice> devices, System.Action<IEnumerable<DeviceDescriptor>> detectDeviceTypeHandler)
        {
            if (detectDeviceTypeHandler == null)
                return devices;

            // Only devices without a CSV template are offered to the handler. Devices that already
            // have one are never touched.
            var unknedDevices = devices
                .Where(ied => !ied.HaveTemplateCsvDevice)
                .Select(iedDevice => new DeviceDescriptor()
                    {
                        Address = iedDevice.DeviceAddress,
                        TypeIu = iedDevice.DevType,
                        NameOpc = iedDevice.NameOPC,
                        Description = iedDevice.Name,
                        Interface = kp.InterfaceByIndex(iedDevice.SelectInterface),
                        SourceDevice = iedDevice
                    }
                )
                .ToList();

            if (unknedDevices.Any())
            {
                foreach (var unknedDevice in unknedDevices)
                {
                    var device = kp.Agent.GetDeviceByDeviceInfo(unknedDevice.SourceDevice);
                    if (device != null && device.Agent.IsUserLoadedTemplateIu())
                        unknedDevice.LoadedTemplateCsv = device.IED.TemplateCsv;
                }

                // Runs once for the whole list, after LoadedTemplateCsv is filled, so the handler
                // can use that key when choosing.
                detectDeviceTypeHandler(unknedDevices);

                foreach (var device in unknedDevices)
                    SetTemplateDevice(device.SourceDevice, device.SelectedTemplateIu);
            }

            return devices;
        }

        static void SetTemplateDevice(InfoDevice infoDevice, Grid.IObjectBase templateDevice)
        {
            // A descriptor left without a selection keeps its device exactly as it was.
            if (templateDevice == null)
                return;

            infoDevice.TemplateDevice = templateDevice;
            infoDevice.TemplateXml = templateDevice.Get<string>(Grid.PropertyType.TemplateXml_246, string.Empty);
            // The current TemplateCsv is saved into LoadedTemplateCsv before it may be overwritten
            // by the template's upper-cased value. An empty template value keeps TemplateCsv
            // unchanged.
            infoDevice.LoadedTemplateCsv = infoDevice.TemplateCsv;
            var loadedTemplateCsv = templateDevice.Get<string>(Grid.PropertyType.LoadedTemplateCsv_1787, string.Empty).ToUpper();
            if (!string.IsNullOrWhiteSpace(loadedTemplateCsv))
                infoDevice.TemplateCsv = loadedTemplateCsv;
        }
    }
}
