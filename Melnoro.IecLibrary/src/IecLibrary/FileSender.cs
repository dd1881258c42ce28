/*
 * Holds a byte payload in a queue and hands it out in segments taken from the front of that queue.
 * The data constructor fills the queue and computes the checksum once. GetSegment then dequeues
 * bytes, so FileData and FileSize shrink as segments are taken. SegmentSended counts frames and
 * bytes. When logging is enabled, it writes a progress line against the total given to
 * SetTotallyCountFrames. Finished sets FileSended only for a Success result, and a cancelled token
 * makes SegmentSended and GetSegment throw.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using lib60870.CS101;
using NLog;

namespace Melnoro.IecLibrary
{
    public class FileSender : IFileSender
    {
        private Queue<byte> _fileData;
        private bool _fileSended;
        private int _sendedSize;
        private int _sendedFrames;
        private int _totallyCountFrames;
        private byte _lastSectionNumber;
        private int _lastSegmentNumber;

        private readonly byte _checkSumm;
        private readonly bool _enableLog;

        /// <summary>
        /// Initialize has to run first because it creates the queue. The checksum is taken right
        /// after filling the queue, so it covers the whole payload no matter how many segments are
        /// dequeued later.
        /// </summary>
        public FileSender(IEnumerable<byte> data, CancellationToken token, bool enableLog = false)
        {
            Token = token;

            Initialize();
            data.ToList().ForEach(b => _fileData.Enqueue(b));
            _checkSumm = CalculateCheckSummData();
            _enableLog = enableLog;
        }

        /// <summary>
        /// Starts with an empty queue, and the checksum stays 0.
        /// </summary>
        public FileSender(CancellationToken token)
        {

            Token = token;
            Initialize();
        }

        /// <summary>
        /// Reinitialize data
        /// </summary>
        public void Initialize()
        {
            _fileData = new Queue<byte>();
            _fileSended = false;
            _sendedFrames = 0;
            _totallyCountFrames = 0;
            _lastSectionNumber = 0;
            _lastSegmentNumber = 0;
        }

        /// <summary>
        /// This total is used only as the denominator of the frame counter in the log line.
        /// </summary>
        public void SetTotallyCountFrames(int countFrames)
        {
            _totallyCountFrames = countFrames;
        }

        public int FileSize()
        {
            return FileData?.Count() ?? 0;
        }

        public void Finished(FileErrorCode result)
        {
            result.ToString();
            if (result == FileErrorCode.Success)
            {
                _fileSended = true;
            }
        }

        public void SegmentSended(byte sectionName, int segmentSize, byte[] data)
        {
            Token.ThrowIfCancellationRequested();
            _sendedFrames++;
            // The byte total grows by the size reported for each segment, not by the number of
            // bytes dequeued.
            _sendedSize += segmentSize;

            if (!_enableLog)
            {
                return;
            }

            // The segment counter restarts on each new section. For example, sections 1, 1, 2 are
            // logged as segments 1, 2, 1.
            if (sectionName != _lastSectionNumber)
            {
                _lastSectionNumber = sectionName;
                _lastSegmentNumber = 0;
            }

            _lastSegmentNumber++;

            var message = $@"TX FR=[SC_N: {_lastSectionNumber} SG_N: {_lastSegmentNumber} SG_L: {segmentSize} FR_N: {_sendedFrames}/{_totallyCountFrames}]";
            LogManager.GetCurrentClassLogger().Debug(message);


        }

        public IEnumerable<byte> GetSegment(int size, bool deleteFromSource)
        {
            Token.ThrowIfCancellationRequested();
            // Takes the smaller of the requested size and the bytes still queued. For example,
            // with 10 bytes queued and a size of 4, successive calls return 4, 4 and 2 bytes, and
            // then empty lists.
            var countBytes = _fileData.Count < size ? _fileData.Count : size;
            var segmentData = new List<byte>();

            // delete from source
            for (int i = 0; i < countBytes; i++)
            {
                segmentData.Add(_fileData.Dequeue());
            }

            return segmentData;
        }

        public byte GetCheckSummData()
        {
            return _checkSumm;
        }

        public CancellationToken Token { get; }

        /// <summary>
        /// Calculate CheckSumm
        /// </summary>
        /// <returns>Summ of bytes</returns>
        private byte CalculateCheckSummData()
        {
            // In the default unchecked context the byte sum wraps modulo 256. For example, bytes
            // 200 and 100 give 44.
            byte result = 0;

            foreach (var b in _fileData)
            {
                result += b;
            }

            return result;
        }

        public IEnumerable<byte> FileData => _fileData;

        public bool FileSended => _fileSended;

        public int SendedSize => _sendedSize;
    }
}
