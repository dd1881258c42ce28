/*
 * Presents one detected configuration as a list row. Channel, controller, item id and checksum
 * come from the current descriptor, while the timestamp is read from the configuration file.
 * MainViewModel may replace the descriptor when the same controller is detected again, and the row
 * then re-announces the values that depend on it.
 */
using System;
using GalaSoft.MvvmLight;
using Melnoro.Import.OPC.Model;
using Melnoro.Import.OPC.Model.Client;

namespace Melnoro.Import.OPC.ViewModel
{
    using System.IO;

    internal class NewConfigViewModel : ViewModelBase
    {
        private NewConfigDescriptor _configDescriptor;

        public NewConfigViewModel(NewConfigDescriptor configDescriptor)
        {
            _configDescriptor = configDescriptor;
        }

        public string ChannelName
        {
            get { return Descriptor.ChannelName; }
        }

        public string ControllerName
        {
            get { return Descriptor.ControllerName; }
        }

        public string ControllerItemId
        {
            get { return Descriptor.ControllerItemId; }
        }

        public bool OpcDriversStopRequired
        {
            // True only when the level is UnsafeChanges.
            get { return _configDescriptor.Level == ChangesLevel.UnsafeChanges;}
        }

        public uint Crc
        {
            get { return Descriptor.Crc; }
        }

        public DateTime ConfigTimestamp
        {
            get
            {
                try
                {
                    // Read from disk on every access. Any exception, such as one from an invalid
                    // path, yields DateTime.MinValue.
                    return new FileInfo(Descriptor.ConfigPath).LastWriteTime;
                }
                catch (Exception)
                {
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// A plain property without change notification; MainViewModel reads it to pick
        /// configurations for import.
        /// </summary>
        public bool IsChecked { get; set; }

        public NewConfigDescriptor Descriptor
        {
            get { return _configDescriptor; }
            set
            {
                _configDescriptor = value;
                // After a replacement only Crc, the timestamp and the drivers-stop flag are
                // announced.
                RaisePropertyChanged(() => Crc);
                RaisePropertyChanged(() => ConfigTimestamp);
                RaisePropertyChanged(() => OpcDriversStopRequired);
            }
        }
    }
}
