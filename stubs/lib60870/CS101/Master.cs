// Stand-in for the lib60870 fork: the master (controlling station) side shared by the IEC 104 connection and the
// IEC 101 master: commands the tree sends and the file transfer of IEC 60870-5-101 §7.4.11 (both directions).
using System;
using System.Linq;
using System.Threading.Tasks;

namespace lib60870.CS101
{
    public interface IFileSender
    {
        int FileSize();
        System.Collections.Generic.IEnumerable<byte> GetSegment(int size, bool deleteFromSource);
        void SegmentSended(byte sectionName, int segmentSize, byte[] data);
        byte GetCheckSummData();
        void Finished(FileErrorCode result);
    }

    public interface IFileReceiver
    {
        void SegmentReceived(byte sectionName, int segmentSize, byte[] data);
        void Finished(FileErrorCode result);
    }

    public abstract class Master
    {
        /// <summary>Bytes of file data in one F_SG_NA_1 segment.</summary>
        public const int SegmentSize = 200;

        private readonly object _fileLock = new object();
        private FileTransfer _file;

        public ApplicationLayerParameters Parameters { get; protected set; } = new ApplicationLayerParameters();

        /// <summary>Sends one ASDU to the controlled station.</summary>
        protected abstract void SendASDU(ASDU asdu);

        public void SendInterrogationCommand(CauseOfTransmission cot, int ca, byte qoi, TypeFormat format = TypeFormat.FORMAT_CP56Time2a)
        {
            SendASDU(new ASDU(Parameters, TypeID.C_IC_NA_1, cot, false, false, 0, ca).AddInformationObject(new InterrogationCommand(0, qoi)));
        }

        public void SendCounterInterrogationCommand(CauseOfTransmission cot, int ca, byte qcc, TypeFormat format = TypeFormat.FORMAT_CP56Time2a)
        {
            SendASDU(new ASDU(Parameters, TypeID.C_CI_NA_1, cot, false, false, 0, ca).AddInformationObject(new CounterInterrogationCommand(0, qcc)));
        }

        public void SendReadCommand(int ca, int ioa)
        {
            SendASDU(new ASDU(Parameters, TypeID.C_RD_NA_1, CauseOfTransmission.REQUEST, false, false, 0, ca).AddInformationObject(new ReadCommand(ioa)));
        }

        /// <summary>Both time formats are coded alike here: the time as given.</summary>
        public void SendClockSyncCommand(int ca, CP56Time2a time, TypeFormat format = TypeFormat.FORMAT_CP56Time2a)
        {
            SendASDU(new ASDU(Parameters, TypeID.C_CS_NA_1, CauseOfTransmission.ACTIVATION, false, false, 0, ca).AddInformationObject(new ClockSynchronizationCommand(0, time)));
        }

        public void SendControlCommand(CauseOfTransmission cot, int ca, InformationObject command)
        {
            SendASDU(new ASDU(Parameters, command.Type, cot, false, false, 0, ca).AddInformationObject(command));
        }

        public void SendRunAuthorizationCommand(int ca, byte[] password)
        {
            SendASDU(new ASDU(Parameters, TypeID.C_AU_NA_1, CauseOfTransmission.ACTIVATION, false, false, 0, ca).AddInformationObject(new AuthorizationCommand(0, password)));
        }

        /// <summary>Transfer in control direction: file ready, then (called by the station) one section of the whole file.</summary>
        public void SendFile(int ca, int ioa, NameOfFile nof, IFileSender sender, TypeFormat format = TypeFormat.FORMAT_CP56Time2a)
        {
            lock (_fileLock)
                _file = new FileTransfer { Ca = ca, Ioa = ioa, Nof = nof, Sender = sender };
            SendASDU(new ASDU(Parameters, TypeID.F_FR_NA_1, CauseOfTransmission.FILE_TRANSFER, false, false, 0, ca)
                .AddInformationObject(new FileReady(ioa, nof, sender.FileSize(), 0)));
        }

        /// <summary>Transfer in monitor direction: select the file, call it, call its sections, acknowledge them.</summary>
        public void GetFile(int ca, int ioa, NameOfFile nof, IFileReceiver receiver, TypeFormat format = TypeFormat.FORMAT_CP56Time2a)
        {
            lock (_fileLock)
                _file = new FileTransfer { Ca = ca, Ioa = ioa, Nof = nof, Receiver = receiver };
            SendFileAsdu(_file, new FileCallOrSelect(ioa, nof, 0, 1));
        }

        private void SendFileAsdu(FileTransfer t, InformationObject io)
        {
            SendASDU(new ASDU(Parameters, io.Type, CauseOfTransmission.FILE_TRANSFER, false, false, 0, t.Ca).AddInformationObject(io));
        }

        /// <summary>Stops a running file transfer (the link went down).</summary>
        protected void AbortFileTransfer(FileErrorCode code)
        {
            FileTransfer t;
            lock (_fileLock) { t = _file; _file = null; }
            t?.Finish(code);
        }

        /// <summary>Handles the file transfer ASDUs; true when the ASDU belonged to the running transfer.</summary>
        protected bool HandleFileTransfer(ASDU asdu)
        {
            if (asdu.TypeId < TypeID.F_FR_NA_1 || asdu.TypeId > TypeID.F_SG_NA_1)
                return false;
            FileTransfer t;
            lock (_fileLock) t = _file;
            if (t == null || asdu.NumberOfElements == 0)
                return true;
            var io = asdu.GetElement(0);
            if (io.ObjectAddress != t.Ioa)
                return true;
            try
            {
                if (t.Sender != null) HandleSending(t, asdu, io);
                else HandleReceiving(t, asdu, io);
            }
            catch (OperationCanceledException)
            {
                Finish(t, FileErrorCode.AbortedByCancel);
            }
            return true;
        }

        private void Finish(FileTransfer t, FileErrorCode code)
        {
            lock (_fileLock) if (_file == t) _file = null;
            t.Finish(code);
        }

        private void HandleSending(FileTransfer t, ASDU asdu, InformationObject io)
        {
            if (asdu.IsNegative) { Finish(t, FileErrorCode.AbortedByRemote); return; }
            if (io is FileCallOrSelect call)
            {
                if (call.SCQ == 2)
                    SendFileAsdu(t, new SectionReady(t.Ioa, t.Nof, 1, t.Sender.FileSize(), 0));
                else if (call.SCQ == 6)
                    // Segments go out from a task of their own: the receive side must go on taking acknowledgements.
                    Task.Run(() => SendSection(t, call.NameOfSection));
                else if (call.SCQ == 3 || call.SCQ == 4)
                    Finish(t, FileErrorCode.AbortedByRemote);
            }
            else if (io is FileACK ack)
            {
                if (ack.AFQ == 3)
                    SendFileAsdu(t, new FileLastSegmentOrSection(t.Ioa, t.Nof, ack.NameOfSection, 1, t.Sender.GetCheckSummData()));
                else if (ack.AFQ == 1)
                    Finish(t, FileErrorCode.Success);
                else
                    Finish(t, FileErrorCode.AbortedByRemote);
            }
        }

        private void SendSection(FileTransfer t, byte nos)
        {
            try
            {
                byte chs = 0;
                while (true)
                {
                    var data = t.Sender.GetSegment(SegmentSize, true).ToArray();
                    if (data.Length == 0) break;
                    foreach (var b in data) chs += b;
                    SendFileAsdu(t, new FileSegment(t.Ioa, t.Nof, nos, data));
                    t.Sender.SegmentSended(nos, data.Length, data);
                }
                SendFileAsdu(t, new FileLastSegmentOrSection(t.Ioa, t.Nof, nos, 3, chs));
            }
            catch (OperationCanceledException)
            {
                Finish(t, FileErrorCode.AbortedByCancel);
            }
            catch (Exception)
            {
                Finish(t, FileErrorCode.ProtocolError);
            }
        }

        private void HandleReceiving(FileTransfer t, ASDU asdu, InformationObject io)
        {
            if (asdu.IsNegative) { Finish(t, FileErrorCode.FileNotReady); return; }
            switch (io)
            {
                case FileReady fr:
                    if ((fr.FRQ & 0x80) != 0) { Finish(t, FileErrorCode.FileNotReady); return; }
                    SendFileAsdu(t, new FileCallOrSelect(t.Ioa, t.Nof, 0, 2));
                    break;
                case SectionReady sr:
                    if ((sr.SRQ & 0x80) != 0) { Finish(t, FileErrorCode.SectionNotReady); return; }
                    t.SectionSum = 0;
                    SendFileAsdu(t, new FileCallOrSelect(t.Ioa, t.Nof, sr.NameOfSection, 6));
                    break;
                case FileSegment sg:
                    foreach (var b in sg.Data) { t.SectionSum += b; t.FileSum += b; }
                    t.Receiver.SegmentReceived(sg.NameOfSection, sg.Data.Length, sg.Data);
                    break;
                case FileLastSegmentOrSection ls when ls.LSQ == 3 || ls.LSQ == 4:
                    bool sectionOk = ls.CHS == t.SectionSum;
                    SendFileAsdu(t, new FileACK(t.Ioa, t.Nof, ls.NameOfSection, (byte)(sectionOk ? 3 : 4)));
                    if (!sectionOk) Finish(t, FileErrorCode.ProtocolError);
                    break;
                case FileLastSegmentOrSection ls:
                    bool fileOk = ls.CHS == t.FileSum;
                    SendFileAsdu(t, new FileACK(t.Ioa, t.Nof, 0, (byte)(fileOk ? 1 : 2)));
                    Finish(t, fileOk ? FileErrorCode.Success : FileErrorCode.ProtocolError);
                    break;
            }
        }

        private class FileTransfer
        {
            public int Ca;
            public int Ioa;
            public NameOfFile Nof;
            public IFileSender Sender;
            public IFileReceiver Receiver;
            public byte SectionSum;
            public byte FileSum;
            private bool _finished;

            public void Finish(FileErrorCode code)
            {
                if (_finished) return;
                _finished = true;
                Sender?.Finished(code);
                Receiver?.Finished(code);
            }
        }
    }
}
