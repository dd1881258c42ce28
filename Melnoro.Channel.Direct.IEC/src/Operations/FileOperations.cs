using OPCBase;
using Melnoro.Channel.Direct.IEC.Consts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Melnoro.Channel.Direct.IEC.Operations
{
    internal class FileOperations : OperationsBase
    {
        private bool _isOperationSendFile;
        private IProperty _confDataProperty;
        private OperationStateChangedArgs _callbackContext;
        private const int FileNumberBytesLength = 2;
        private readonly int _fileNumberBytesWithResCodeLength = FileNumberBytesLength + 1;
        private int _fileNumber;


        /// <summary>
        /// Wraps one file transfer on a device. The file number is fixed for the life of the
        /// object, so each transfer to a different file needs a new instance.
        /// </summary>
        public FileOperations(BaseValneviaDrvChannel channel, int operationId, IObject device, int fileNumber, Action<OperationStateChangedArgs> callback) : 
            base (channel, operationId, device, callback)
        {
            _fileNumber = fileNumber;
            // Both subscriptions are on device properties and live as long as this object is
            // attached. The handler decides per property ID what to do.
            _device.PropertyByID((int)OpcPropertyId.FilePointerPropertyId).Changed += FileOperations_Changed;
            _device.PropertyByID((int)OpcPropertyId.ConfigDataPropertyId).Changed += FileOperations_Changed;
        }

        /// <summary>
        /// Blocking form of SendFileAsync. It returns true only if a reply arrives before the
        /// timeout or cancel and OnResultSendFile marks it Completed. A timeout or cancel leaves
        /// _callbackContext null or InWork, so the result is false.
        /// </summary>
        public bool SendFile(byte[] fileContent, AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            SendFileAsync(fileContent);
            WaitCallback(cancel, millisecondsTimeoutWaitResult);
            return _callbackContext != null && _callbackContext.State == OperationState.Completed;
        }

        public void SendFileAsync(byte[] fileContent)
        {
            _isOperationSendFile = true;
            byte[] bytes = new byte[fileContent.Length + FileNumberBytesLength];
            // The first two bytes carry the file number, low byte first. For example, file 250
            // becomes 0xFA, 0x00 and file 300 becomes 0x2C, 0x01. Only the low 16 bits of the
            // number are kept.
            bytes[0] = (byte)(_fileNumber & 0xff);
            bytes[1] = (byte)((_fileNumber >> 8) & 0xff);
            // The file body starts at offset 2, right after the number bytes. An empty body sends
            // just the two-byte header.
            fileContent.CopyTo(bytes, 2);
            _confDataProperty = _channel.SetPropertyToObject(_device, (int)OpcPropertyId.ConfigDataPropertyId, bytes);
            _channel.SetProperties(_confDataProperty);
        }

        /// <summary>
        /// Blocking form of ReceiveFileAsync. It returns null when no reply arrives in time or the
        /// reply is too short to hold data.
        /// </summary>
        public byte[] ReceiveFile(AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            ReceiveFileAsync();
            WaitCallback(cancel, millisecondsTimeoutWaitResult);
            return (byte[])_callbackContext?.ResultData;
        }

        public void ReceiveFileAsync()
        {
            _isOperationSendFile = false;
            // A receive request is the two-byte file number alone, with no body. The reply then
            // comes back on the same config data property.
            byte[] bytes = new byte[2];
            bytes[0] = (byte)(_fileNumber & 0xff);
            bytes[1] = (byte)((_fileNumber >> 8) & 0xff);
            _confDataProperty = _channel.SetPropertyToObject(_device, (int)OpcPropertyId.ConfigDataPropertyId, bytes);
            _channel.SetProperties(_confDataProperty);
        }

        /// <summary>
        /// One handler serves two properties. File pointer changes report progress, and a config
        /// data change ends the operation. _isOperationSendFile decides whether the reply is read
        /// as a send status or as received content.
        /// </summary>
        private void FileOperations_Changed(object sender, PropertyChangedArg e)
        {
            if (e.Property.Definition.ID == (int)OpcPropertyId.FilePointerPropertyId)
            {
                uint fileLength = (uint)_device.PropertyByID((int)OpcPropertyId.FileLengthPropertyId).Value;
                uint filePointer = (uint)e.NewValue;

                // Progress is (length - pointer) / length. For example, length 1000 and pointer
                // 250 gives 0.75. A zero length gives a non-finite value, since the division is
                // done in double.
                _callbackContext = new OperationStateChangedArgs(_operationId, OperationState.InWork, (double)(fileLength - filePointer) / fileLength);
                Callback?.Invoke(_callbackContext);
            }

            if (e.Property.Definition.ID == (int)OpcPropertyId.ConfigDataPropertyId)
            {
                _callbackContext = new OperationStateChangedArgs(_operationId, OperationState.InWork);
                if (_isOperationSendFile)
                {
                    OnResultSendFile((byte[])e.NewValue, _callbackContext);
                }
                else
                {
                    OnResultReceiveFile((byte[])e.NewValue, _callbackContext);
                }
                // The waiting thread is released before the user callback runs. The callback is
                // copied first so it can still be invoked after Cleanup.
                RaiseCallbackEvent();
                var callback = Callback;
                Cleanup();
                callback?.Invoke(_callbackContext);
            }
        }

        /// <summary>
        /// Reply layout is two file number bytes, then the payload. Exactly three bytes means only
        /// a result code came back, and that counts as an error with that code as ResultData.
        /// Anything longer is file content. Anything shorter is an error with no data.
        /// </summary>
        private void OnResultReceiveFile(byte[] receivedData, OperationStateChangedArgs operationStateChangedArgs)
        {
            if (receivedData.Length == _fileNumberBytesWithResCodeLength) // помимо 2 байт номера файла получили байт результата
            {
                operationStateChangedArgs.ResultData = receivedData.Skip(FileNumberBytesLength).ToArray();
                operationStateChangedArgs.State = OperationState.Error;
            }
            else if (receivedData.Length > _fileNumberBytesWithResCodeLength)
            {
                operationStateChangedArgs.ResultData = receivedData.Skip(FileNumberBytesLength).ToArray();
                operationStateChangedArgs.State = OperationState.Completed;
            }
            else
            {
                operationStateChangedArgs.State = OperationState.Error;
            }
        }

        /// <summary>
        /// A send reply must be exactly three bytes: the file number plus one status byte. Status 0
        /// means Completed and any other status means Error. In both cases ResultData is the
        /// one-byte status. A reply of any other length is an error with no data.
        /// </summary>
        private void OnResultSendFile(byte[] receivedData, OperationStateChangedArgs operationStateChangedArgs)
        {
            const int receivedDataLengthIfOnlyStatus = 3;
            if (receivedData.Length == receivedDataLengthIfOnlyStatus)
            {
                if (receivedData[FileNumberBytesLength] == 0)
                {
                    operationStateChangedArgs.ResultData = receivedData.Skip(FileNumberBytesLength).ToArray();
                    operationStateChangedArgs.State = OperationState.Completed;
                }
                else
                {
                    operationStateChangedArgs.ResultData = receivedData.Skip(FileNumberBytesLength).ToArray();
                    operationStateChangedArgs.State = OperationState.Error;
                }
            }
            else
            {
                operationStateChangedArgs.State = OperationState.Error;
            }
        }

        /// <summary>
        /// Cancel writes a config data value of two zero bytes, with no file number and no body.
        /// </summary>
        public override void Cancel()
        {
            byte[] bytes = new byte[FileNumberBytesLength];
            IProperty confDataProperty = _channel.SetPropertyToObject(_device, (int)OpcPropertyId.ConfigDataPropertyId, bytes);
            _channel.SetProperties(confDataProperty);
            Cleanup();
        }

        private void Cleanup()
        {
            _confDataProperty.Changed -= FileOperations_Changed;
        }
    }
}
