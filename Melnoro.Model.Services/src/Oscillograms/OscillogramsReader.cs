/*
 * Fetches oscillogram files from a controller over an IEC 60870 connection. Run connects, then for
 * each requested oscillogram writes its device-side ID to a selection parameter, waits one second,
 * reads the matching file and stores the bytes under the original OscID. Each oscillogram advances
 * two progress stages, which is why the base receives twice the list length. Reading stops at the
 * first failure, and the run counts as successful only when every requested entry was stored.
 */
namespace Melnoro.Model.Services.Oscillograms
{
    using lib60870;
    using CommonServiceLocator;
    using Melnoro.IKPBasis.KP;
    using Melnoro.Model.KP;
    using Melnoro.Model.Services.IEC60870;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Grid;
    using NLog;

    public class OscillogramsReader : ControllerIECServiceBase
    {
        public const uint OscSelectDelayMs = 1000;
        /// <summary>
        /// Results keyed by OscID; the map is cleared at the start of each read and handed out
        /// directly through ReadedByNumbersData.
        /// </summary>
        private Dictionary<uint, byte[]> _readedByNumbersData;
        private readonly OscillogramCommonInformation[] _readingList;

        public OscillogramsReader(AgentController controllerAgent,
                                  IServiceLocator services,
                                  IEnumerable<OscillogramCommonInformation> readingList,
                                  KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
            : base(controllerAgent, services, readingList.Count() * 2, hotReserveType)
        {
            if (readingList == null)
            {
                throw new ArgumentNullException("readingList");
            }

            // The list is copied into an array, so later changes to the caller's sequence do not
            // affect what is read.
            _readingList = readingList.ToArray();
            
            _readedByNumbersData = new Dictionary<uint, byte[]>();
        }

        public override void Run()
        {
            base.Run();
            ReadOscillograms();
        }


        public IDictionary<uint, byte[]> ReadedByNumbersData
        {
            get { return _readedByNumbersData; }
        }

        /// <summary>
        /// Разбор информации об осциллограмме: адрес параметра, ID осциллограммы и номер файла
        /// </summary>
        /// <param name="oscillogramInformation"> Информация об осциллограмме </param>
        private void ParseOscillogrammInformation(OscillogramCommonInformation oscillogramInformation, out uint Address, out uint OscillogramID, out uint FileNumber)
        {
            // SMP uses address 1510 and file 101 and subtracts 1000 (OscSelectDelayMs); RMS uses
            // address 1511 and file 102 and subtracts 100000, so RMS OscID 100007 selects 7. Other
            // types leave all three values at 0.
            Address = 0;
            OscillogramID = 0;
            FileNumber = 0;

            switch (oscillogramInformation.Type)
            {
                case OscType.otSMP:
                    Address = 1510;
                    OscillogramID = oscillogramInformation.OscID - OscSelectDelayMs;
                    FileNumber = 101;
                    break;

                case OscType.otRMS:
                    Address = 1511;
                    OscillogramID = oscillogramInformation.OscID - 100000;
                    FileNumber = 102;
                    break;
            }
        }

        /// <summary>
        /// Запрос и чтение осциллограммы по номеру события
        /// </summary>
        /// <param name="oscillogramInformation"> Информация об осциллограмме </param>
        private bool ReadedOscillogram(OscillogramCommonInformation oscillogramInformation)
        {
            if (AgentIEC == null)
                return false;

            uint address, OscillogramID, FileNumber;
            ParseOscillogrammInformation(oscillogramInformation, out address, out OscillogramID, out FileNumber);

            // Writing the ID to the type's address selects which oscillogram the following file
            // read returns.
            Dictionary<int, ParamVariant> oscillReadParameter = new Dictionary<int, ParamVariant>();
            ParamVariant paramOsc = new ParamVariant();
            paramOsc.SetValue(OscillogramID);
            oscillReadParameter.Add((int)address, paramOsc);
            if (!IECConnectionService.WriteParameters(GetConnection(), oscillReadParameter, GetCancellationToken()))
            {
                HandleErrorWithConnection(String.Format("Не удалось запросить для чтения осциллограмму с ID={0}", OscillogramID), true);
                return false;
            }

            if (IsStopRequestedNotify())
                return false;

            // -Задержка перед чтением файла осциллограммы
            Thread.Sleep(1000);

            NextStage();

            List<int> files = new List<int>{(int)FileNumber};
            IEnumerable<bool> readResults;
            IEnumerable<byte[]> filesData;
            // The read fails on a false call result, no results, or no successful result; a
            // missing data list stores an empty array.
            if (!IECConnectionService.ReadFiles(GetConnection(), AgentIEC, files, 
                out readResults, out filesData, null, GetCancellationToken()) || readResults.IsNullOrEmpty() || !readResults.Any(r => r))
            {
                HandleErrorWithConnection(String.Format("Не удалось считать осциллограмму с ID={0}", OscillogramID), true);
                return false;
            }
            var fileDataResult = filesData.IsNullOrEmpty() ? new byte[]{} : filesData.FirstOrDefault();

            // Dictionary.Add throws if the same OscID appears twice in the reading list.
            _readedByNumbersData.Add(oscillogramInformation.OscID, fileDataResult);

            if (IsStopRequestedNotify())
                return false;

            NextStage();
            return true;
        }

        /// <summary>
        /// Чтение осциллограмм
        /// </summary>
        private void ReadOscillograms()
        {
            // If the connection fails, failure is reported without any reading.
            if (!TryConnect(false, false))
            {
                NotifyComplete(false);
                return;
            }

            try
            {
                if (_readedByNumbersData == null)
                    _readedByNumbersData = new Dictionary<uint, byte[]>();
                else
                    _readedByNumbersData.Clear();

                // The first failed or stopped read ends the loop; finally still disconnects and
                // reports success only if every entry was stored.
                foreach (var oscillogramInformation in _readingList)
                    if (!ReadedOscillogram(oscillogramInformation))
                        return;
                
            }
            finally
            {
                Disconnect();
                NotifyComplete(_readedByNumbersData.Count == _readingList.Length);
            }
        }

    }
}
