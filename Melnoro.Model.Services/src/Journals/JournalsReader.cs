/*
 * Reads PKE journals from a Linux controller over an IEC 60870 connection as a staged service. Run
 * passes control to ReadPKEJournalsLinux only for the PKEJournalsLinux type. That method connects
 * and writes the time window and journal mask as parameters. It then polls a readiness parameter
 * until the controller reports 2, and finally runs a FileReaderIEC sub-service on the same
 * connection and cancellation token. OnComplete and OnFail receive the sub-service result, report
 * completion and disconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.Function.KP;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services.IEC60870;
using Melnoro.Model.Iec870.KPR;
using lib60870;


namespace Melnoro.Model.Services.Journals
{
    public class JournalsReader : ControllerIECServiceBase
    {
        /// <summary>
        /// One stage after connecting, up to ten polling stages and one before the file read: 1 +
        /// 10 + 1 = 12.
        /// </summary>
        private const int PKEJournalsLinuxStagesCount = 12;

        private JournalsReadType _readJournalsType;
        private DateTime _filterStart;
        private DateTime _filterEnd;
        private JournalMask _filterMask;
        private IEnumerable<string> _fileNames;

        private readonly Logger _logger;

        public JournalsReader(AgentController controllerAgent, JournalsReadType operationType, IEnumerable<string> fileNames, DateTime filterStart, DateTime filterEnd, JournalMask filterMask, IServiceLocator services) : base(controllerAgent, services, StagesCount(operationType), KP_HotReserveType.MainController)
        {
            _logger = LogManager.GetCurrentClassLogger();
            _readJournalsType = operationType;
            // Copied into a list so the names are fixed at construction; a null argument makes
            // ToList throw here.
            _fileNames = fileNames.ToList();
            _filterStart = filterStart;
            _filterEnd = filterEnd;
            _filterMask = filterMask;
        }

        public override void Run()
        {
            base.Run();
            if (_readJournalsType == JournalsReadType.PKEJournalsLinux)
            {
                ReadPKEJournalsLinux();
            }
        }

        private void ReadPKEJournalsLinux()
        {
            AgentControllerIEC iec;
            // Unusable input returns without connecting or reporting completion. This covers a
            // non-Linux agent, an empty or inverted window, no mask and no file names.
            if (!Agent.OnLinux(out iec) || iec == null || _filterStart >= _filterEnd || _filterMask == JournalMask.None || _fileNames.IsNullOrEmpty())
            {
                return;
            }
            if (!TryConnect(false, false))
            {
                NotifyComplete(false);
                return;
            }
            NextStage();
            if (IsStopRequestedNotify())
            {
                return;
            }

            State = "Подготовка журналов ПКЭ к чтению";
            ParamVariant jStart = new ParamVariant();
            ParamVariant jEnd = new ParamVariant();
            ParamVariant jMask = new ParamVariant();
            // Both window bounds are sent as Unix time; the mask is sent as its integer value.
            jStart.SetValue(_filterStart.ToUnixTime());
            jEnd.SetValue(_filterEnd.ToUnixTime());
            jMask.SetValue((int)_filterMask);
            var pkParameters = new Dictionary<int, ParamVariant>()
                {
                    { (int)IoaKpr.PkeQueryStart, jStart },
                    { (int)IoaKpr.PkeQueryEnd, jEnd },
                    { (int)IoaKpr.PkeQueryMask, jMask }
                };
            _logger.Info($"Запрос журналов ПКЭ: от {_filterStart} до {_filterEnd}, маска {(int)_filterMask}");
            // A failed write ends the run as unsuccessful before polling starts.
            if (!IECConnectionService.WriteParameters(GetConnection(), pkParameters, GetCancellationToken()))
            {
                NotifyComplete(false);
                return;
            }
            if (IsStopRequestedNotify())
            {
                return;
            }

            var parameters = new Dictionary<int, TypeSurvey>()
                {
                    { (int) IoaKpr.PkeFileReady, TypeSurvey.Journals }
                };
            bool isRequestComplete = false;
            // Up to ten reads 300 ms apart, so the controller has about three seconds plus read
            // time to prepare the files.
            for (int i = 0; i < 10; i++)
            {
                NextStage();
                if (IsStopRequestedNotify())
                {
                    return;
                }
                IDictionary<int, ParamVariant> responseParameters;
                string error;
                IECConnectionService.ReadParameters(GetConnection(), parameters, out responseParameters, out error);
                if (!String.IsNullOrEmpty(error))
                {
                    _logger.Info("Запрос журналов ПКЭ(Ошибка): " + error);
                    // A read error ends the run with a failed completion and closes the connection.
                    NotifyComplete(false);
                    Disconnect();
                    return;
                }
                ParamVariant state;
                responseParameters.TryGetValue((int)IoaKpr.PkeFileReady, out state);
                // Only the value 2 ends the wait; 0 is logged, and every other value is simply
                // polled again.
                if (state.ToInt() == 2)
                {
                    _logger.Info("Запрос журналов ПКЭ: ОК");
                    isRequestComplete = true;
                    break;
                }
                if(state.ToInt() == 0)
                {
                    _logger.Info("Запрос журналов ПКЭ: Операция опроса журналов ПКЭ не началась");
                }
                System.Threading.Thread.Sleep(300);
            }
            // Running out of attempts reports failure without starting the file read.
            if (!isRequestComplete)
            {
                NotifyComplete(false);
                return;
            }

            NextStage();
            bool isEconomic = iec.IsMPControllerType();
            // The file list and its count come from the constructor. The reader reuses this
            // service's connection and token, so no second connection is opened.
            var subService = new FileReaderIEC(iec, Services, _fileNames, _fileNames.Count(), isEconomic, false, KP_HotReserveType.MainController);
            subService.SetIecConnection(GetConnection());
            subService.SetCancellation(GetCancellationToken());
            if (IsStopRequestedNotify())
            {
                return;
            }
            RunSubservice(subService, OnComplete, OnFail);
        }

        /// <summary>
        /// Success requires a successful sub-service and no stop request, so a stopped run is
        /// reported as failed.
        /// </summary>
        void OnComplete(object sender, EventArgs args)
        {
            bool isSuccessful = (sender as ControllerServiceBase).Succeded;
            NotifyComplete(!IsStopRequested() && isSuccessful);
            Disconnect();
        }

        /// <summary>
        /// A stop request gives a plain failure. Otherwise the sub-service's error message goes to
        /// the base error handling with its flag set to true.
        /// </summary>
        void OnFail(object sender, EventArgs args)
        {
            ControllerServiceBase subService = (ControllerServiceBase)sender;
            if (IsStopRequested())
            {
                NotifyComplete(false);
            }
            else
            {
                HandleErrorWithConnection(subService.ErrorMessage, true);
            }
            Disconnect();
        }

        /// <summary>
        /// Argument i sets bit i (1 &lt;&lt; i), and at most eight flags count because 1 &lt;&lt; 8
        /// reaches 256. Example: (true, false, true) sets bits 0 and 2, giving value 5; no
        /// arguments give None.
        /// </summary>
        public static JournalMask GetMask(params bool[] journalsActivity)
        {
            if (journalsActivity.IsNullOrEmpty())
            {
                return JournalMask.None;
            }
            JournalMask mask = JournalMask.None;
            for (int i = 0; i < journalsActivity.Length; i++)
            {
                int bitIndex = 1 << i;
                if (bitIndex >= 256)
                {
                    break;
                }
                if (journalsActivity[i])
                {
                    mask = mask | (JournalMask)bitIndex;
                }
            }
            return mask;
        }

        /// <summary>
        /// Types without their own stage plan get zero stages.
        /// </summary>
        private static int StagesCount(JournalsReadType type)
        {
            switch (type)
            {
                case JournalsReadType.PKEJournalsLinux:
                    return PKEJournalsLinuxStagesCount;
                default:
                    return 0;
            }
        }
    }

}
