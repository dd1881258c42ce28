/*
 * Collects the bytes of a file arriving through the receiver callbacks and records how the
 * transfer ended. SegmentReceived appends each segment's bytes in arrival order and keeps section
 * and segment counters that are used only in debug log lines. Finished sets either the success
 * flag or the error flag and stores a message containing the result code. Callers read FileData,
 * FileReaded, FinishWithError and ErrorMessage after that, and can poll GetCurrentSize for
 * progress while segments arrive.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using lib60870.CS101;
using NLog;

namespace Melnoro.IecLibrary
{
    public class FileReceiver : IFileReceiver
    {
        private List<byte> _fileData;
        private bool _fileReaded;
        private bool _finishWithError;
        private string _errorMessage;

        private readonly bool _enableLog;
        private int _recievedFrames;

        private byte _lastSectionNumber;
        private int _lastSegmentNumber;

        public FileReceiver(CancellationToken token)
        {
            Token = token;
            _recievedFrames = 0;
        }

        /// <summary>
        /// Success sets FileReaded and every other code sets FinishWithError. The message is stored
        /// in both cases, so ErrorMessage is not empty even after a successful transfer.
        /// </summary>
        public void Finished(FileErrorCode result)
        {
            _errorMessage = "Finish receive file with code: " + result;

            if (result == FileErrorCode.Success)
            {
                _fileReaded = true;
            }
            else
            {
                _finishWithError = true;
            }

            LogManager.GetCurrentClassLogger().Debug(_errorMessage);
        }

        public void SegmentReceived(byte sectionName, int segmentSize, byte[] data)
        {
            Token.ThrowIfCancellationRequested();

            _recievedFrames++;

            // The buffer is created on the first segment, so FileData stays null until then.
            if (_fileData == null)
            {
                _fileData = new List<byte>();
                _fileReaded = false;
            }

            _fileData.AddRange(data);

            // The segment counter restarts whenever the section number changes. For example,
            // sections 1, 1, 2 are logged as segments 1, 2, 1.
            if (sectionName != _lastSectionNumber)
            {
                _lastSectionNumber = sectionName;
                _lastSegmentNumber = 0;
            }

            _lastSegmentNumber++;

            var message = $@"RX FR=[SC_N: {_lastSectionNumber} SG_N: {_lastSegmentNumber} SG_L: {segmentSize} FR_N: {_recievedFrames}]";
            LogManager.GetCurrentClassLogger().Debug(message);

        }

        public int GetCurrentSize()
        {
            Token.ThrowIfCancellationRequested();
            // Returns 0 before the first segment has arrived, because FileData is still null then.
            return FileData?.Count() ?? 0;
        }

        public IEnumerable<byte> FileData => _fileData;

        public bool FileReaded => _fileReaded;

        public bool FinishWithError => _finishWithError;

        public string ErrorMessage => _errorMessage;

        public CancellationToken Token { get; }
    }
}
