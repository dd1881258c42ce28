/*
 * Converts the IU device setup of a controller model to and from a package of CSV set files:
 * chans.1.csv for communication channels, devs.1.csv for devices, c.devs.1.csv for the per-center
 * device list, iu_<id>.1.csv data files with one row per input, and "<center>iu_<id>.1.csv" files
 * with per-center overrides. FromModel writes the whole package from the model. Reading runs in
 * steps: LoadInfoDevices turns devs and chans rows into InfoIED records, ToInfoDevice matches each
 * record to a device template, and ToModel calls LoadDevice for each record before it applies the
 * channel rows to the created agents. Every reader and writer works through the one CsvSets
 * buffer, so a file must be fully read or written before the next FromArray or Clear replaces it.
 * The coefficient calculator is shared in the same way and must be set up for a device before that
 * device's analog rows are read or written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Grid;
using Grid.Logic;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles.Common.IEDCsv;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Csv;
using Melnoro.Common.Maths;
using Melnoro.Dictionary;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Logic.KP.IU.TM;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.Common.AsutpCsv
{
    /// <summary>
    /// An instance keeps one CSV buffer, one calculator and one map of pending data files, so all
    /// its methods share that state and calls on the same instance must not overlap.
    /// </summary>
    public class SetsIUcsv
    {
        #region Fields & Constants

        /// <summary>
        /// Объект для записи в журнал
        /// </summary>
        private readonly Logger _logger;
        /// <summary>
        /// Holds the parameters of the last device passed to SetupCalculator; SetDev and
        /// CalcKoefficient compute coefficients against those parameters, which is why FromModel
        /// and LoadDevice call SetupCalculator before they touch that device's analog inputs.
        /// </summary>
        private readonly Calculator _calc;

        /// <summary>
        /// Turns the stored address strings of inputs into the HiAdr/Adr forms that are written to
        /// the files and compared with them on reading; FromModel calls ClearCache on it once the
        /// package is built.
        /// </summary>
        private readonly AdrHiadr _converter;

        /// <summary>
        /// In written files row 0 holds the column type codes such as "I2", "U2" or "STR" and data
        /// rows start at 1; readers likewise loop from row 1 to CountRows inclusive.
        /// </summary>
        private readonly CsvSets _csv;
        /// <summary>
        /// Set from chans rows whose ComType is 3 and whose ComNum is 1 or 2. Both are reset to 0
        /// at the start of each LoadInfoDevices call, and when several rows name the same CAN
        /// number the ComBaud of the last such row wins.
        /// </summary>
        public int BaudrateCAN1 = 0;
        public int BaudrateCAN2 = 0;

        /// <summary>
        /// Fallback ratio for the "862" column and for SetKoefs when the stored KU ratio is empty,
        /// "0", "1" or unreadable.
        /// </summary>
        private readonly string _defaultKu = "100/100";
        /// <summary>
        /// Same role as the KU default, for the "863" column and the KI ratio.
        /// </summary>
        private readonly string _defaultKi = "5/5";

        /// <summary>
        /// Data files built during FromModel wait here, keyed by file name, until chans, devs and
        /// c.devs have been added to the package; saving the same name twice keeps the later bytes.
        /// </summary>
        private readonly Dictionary<string, byte[]> _saveFilesDataCsv;

        public SetsIUcsv()
        {
            _logger = LogManager.GetCurrentClassLogger();
            _csv = new CsvSets();
            _calc = new Calculator();
            _converter = new AdrHiadr();
            _saveFilesDataCsv = new Dictionary<string, byte[]>();
        }

        /// <summary>
        /// Key for grouping LAN channels in FromModel, in the form "&lt;interface name&gt;,&lt;IP
        /// address&gt;:&lt;port&gt;", so two devices share one chans row only when all three parts
        /// match.
        /// </summary>
        private const string ChannelIULANUniqKeyTemplate = "{0},{1}:{2}";
        /// <summary>
        /// Names of the three groups in RegExpDTSExpressionGroup, read back from a match in
        /// GetFileInfoMeter.
        /// </summary>
        private const string InputOnName = "SourceOn";
        private const string InputOffName = "SourceOff";
        private const string ItemFormulaName = "ItemFormula";

        /// <summary>
        /// Выражение для разбора выражения ДТС в версии файла 1
        /// Состав групп и их порядок в выражении грппы SourceOff и SourceOn гарантирован. Формула группы ItemFormula - информационная. Если значение произвольное то это значит, что формат выражения неизвестен, т.к пока не появится множество такого рода форматов.
        /// </summary>
        private const string RegExpDTSExpressionGroup = @"(?<SourceOff>[^\s\+\*]+)(?<ItemFormula>\s*\+\s*2+\s*\*+\s*)(?<SourceOn>[^\s\+\*]+)";

        /// <summary>
        /// Compared with the operator group after all spaces are removed. The pattern also accepts
        /// repeated "2" or "*", such as "+ 22 *", and such expressions fail this comparison, so no
        /// DTS is built from them.
        /// </summary>
        private const string DTSItemsExpression = "+2*";

        /// <summary>
        /// A successful match has four groups, the whole match plus the three named ones, so the
        /// Groups.Count test against this value passes whenever the match itself succeeds.
        /// </summary>
        private const int MaxDTSExpressionItemCount = 3;

        /// <summary>
        /// Group 1 captures the quoted name, for example #include "iu_5" gives "iu_5", to which
        /// LoadDevice appends ".1.csv".
        /// </summary>
        private const string RegExpLinkDeviceSettingsFile = @"#include ""(.*)""";

        /// <summary>
        /// Used when DevOptions has no DirectEventsTransfer entry; a value of 0 makes
        /// EventsTransfer false.
        /// </summary>
        private const uint DefaultDirectEventsTransfer = 0;

        private const int DefaultKfValueForTSInversion = 1487;

        /// <summary>
        /// Splits the TxRxDelay cell; NumberSplitPartsOfChannelDelay is the part count that means a
        /// separate transmit and receive delay.
        /// </summary>
        private const char OPCChannelDelayDelimeter = '/';

        private const int NumberSplitPartsOfChannelDelay = 2;

        /// <summary>
        /// -1 marks a delay as not set, and LoadDevice applies delays only when both are at least
        /// 0.
        /// </summary>
        private const int ChannelDelayDefaultValue = -1;

        #endregion

        #region Public methods

        /// <summary>  Загрузить настройки оборудования из csv. </summary>
        /// <param name="kp">       КП. </param>
        /// <param name="package">  Упаковка csv файлов. </param>
        /// <param name="typeDevices">Конфиги устройств которых обрабатываем в сетах. </param>
        /// <returns> . </returns>
        public IList<InfoIED> LoadInfoDevices(Controller kp, IPackage package, List<IEDCsv.IEDDeviceCsv.InfoDevice> typeDevices = null)
        {
            // Stays empty when devs.1.csv is missing or fails to parse, even if chans.1.csv was
            // read and the CAN baud rates were set.
            var devices = new List<InfoIED>();
            BaudrateCAN1 = BaudrateCAN2 = 0;

            // All four maps are keyed by ComID; a ComID repeated in chans.1.csv keeps the values
            // of its last row.
            Dictionary<int, KP_Interface> comIdInterface = new Dictionary<int, KP_Interface>();
            Dictionary<int, int> comIntervals = new Dictionary<int, int>();
            Dictionary<int, int> comPollPeriods = new Dictionary<int, int>();
            Dictionary<int, KP_Interface> comIdReserveInterface = new Dictionary<int, KP_Interface>();

            // Cоздаем каналы связи.
            if (_csv.FromArray(package.GetFile("chans.1.csv")))
            {
                // Row 0 is the header, so data rows run from 1 to CountRows inclusive.
                for (var row = 1; row <= _csv.CountRows(); row++)
                {
                    // Channel settings are read first so that the device rows below can inherit
                    // each channel's measure period, poll period and interface.
                    var comId = _csv.GetCellValue(row, "ComID", 0);
                    // Defaults of 1800 and 1 apply when the column is absent; the device loop
                    // below falls back to the same numbers when a device's ComID has no channel
                    // row.
                    comIntervals[comId] = _csv.GetCellValue(row, "DevIzmPeriod", 1800);
                    comPollPeriods[comId] = _csv.GetCellValue(row, "DevPollPeriod", 1);
                    var typeIntf = _csv.GetCellValue(row, "ComType", 0);
                    var numIntf = _csv.GetCellValue(row, "ComNum", 0);
                    
                    // The chans row gives a type code and a number; GetInterface maps them to an
                    // interface, and CorrectingInterface may then move an Ethernet-group interface
                    // to LAN1.
                    comIdInterface[comId] = CorrectingInterface(_csv.GetInterface(typeIntf, numIntf), kp);
                    // CAN
                    if (typeIntf == 3)
                    {
                        int baud = _csv.GetCellValue(row, "ComBaud", 0);
                        if (numIntf == 1)
                            BaudrateCAN1 = baud;
                        if (numIntf == 2)
                            BaudrateCAN2 = baud;
                    }

                    // A reserve interface is registered only when the ComTypeRes column is present
                    // and non-negative.
                    var typeIntfReserve = _csv.GetCellValue(row, "ComTypeRes", -1);
                    if(typeIntfReserve >=0)
                    {
                        var numIntfReserve = _csv.GetCellValue(row, "ComNumRes", 0);
                        comIdReserveInterface[comId] = CorrectingInterface(_csv.GetInterface(typeIntfReserve, numIntfReserve), kp);
                    }
                }
            }

            // Cоздаем объекты устройств
            if (!_csv.FromArray(package.GetFile("devs.1.csv"))) return devices;

            for (var row = 1; row <= _csv.CountRows(); row++)
            {
                // A missing DevType gives (TypeIU)(-1), which is kept as the device type of the
                // record.
                var typeIU = _csv.GetCellValue<TypeIU>(row, "DevType", (TypeIU)(-1));
                // The row of the controller itself (type 27, the IU task) is skipped.
                if (typeIU == TypeIU.ASUTP) continue;

                var iedDevice = new InfoIED();
                // Upper-casing here lets the template comparison further down and the
                // default-password lookup match whatever case the file used.
                iedDevice.TemplateCsv = _csv.GetCellValue(row, "6010", string.Empty).ToUpper();
                // True only when the controller's configuration source is ASTP_CSV; LoadDevice
                // copies it to the agent's FixAddresses, which FromModel later uses to decide
                // which meters to watch for pin-number changes.
                iedDevice.FixAddresses = kp.TM_IU.ConfigurationSource == KP_ConfigurationSource.ASTP_CSV;
                iedDevice.Active = _csv.GetCellValue(row, "Active", true);
                iedDevice.ComID = _csv.GetCellValue(row, "ComID", 0);
                iedDevice.DevAdr = _csv.GetCellValue(row, "DevAdr", string.Empty);
                // The file stores the base name only. When the column is missing, the null default
                // is concatenated in AddFileExtension and the result is just ".1.csv".
                iedDevice.DevFileParam = AddFileExtension(_csv.GetCellValue<string>(row, "DevFileParam", null));
                iedDevice.CorrectTime = _csv.GetCellValue(row, "TimeSet", 0);

                int comInterval;
                // The device row's own DevIzmPeriod wins; the channel value is only the default,
                // and 1800 is used when the ComID has no channel row.
                if (!comIntervals.TryGetValue(iedDevice.ComID, out comInterval))
                    comInterval = 1800;
                iedDevice.IzmPeriod = _csv.GetCellValue(row, "DevIzmPeriod", comInterval);

                int comPollPeriod;
                // Same rule for the poll period, with 1 as the last fallback.
                if (!comPollPeriods.TryGetValue(iedDevice.ComID, out comPollPeriod))
                    comPollPeriod = 1;
                iedDevice.PoolPeriod = _csv.GetCellValue(row, "DevPollPeriod", comPollPeriod);

                iedDevice.EventPollPeriod = _csv.GetCellValue(row, "EventPollPeriod", 5);
                var delays = _csv.GetCellValue(row, "TxRxDelay", string.Empty);
                // Both start at -1 so that a blank or unreadable TxRxDelay cell leaves them unset.
                iedDevice.DelayTx = ChannelDelayDefaultValue;
                iedDevice.DelayRx = ChannelDelayDefaultValue;

                if (!string.IsNullOrWhiteSpace(delays))
                {
                    // TxRxDelay is either "tx/rx" or a single value used for both; an unparseable
                    // value leaves both at -1, which means "not set".
                    var delayPart = delays.Split(OPCChannelDelayDelimeter);
                    if (delayPart.Length == NumberSplitPartsOfChannelDelay)
                    {
                        var stringDelayTx = delayPart[0].Trim();
                        var stringDelayRx = delayPart[1].Trim();
                        // int.TryParse writes 0 to its out field on failure, so when only one half
                        // parses both are set back to -1 below rather than one of them keeping 0.
                        if (!int.TryParse(stringDelayTx, out iedDevice.DelayTx) ||
                            !int.TryParse(stringDelayRx, out iedDevice.DelayRx))
                        {
                            iedDevice.DelayTx = ChannelDelayDefaultValue;
                            iedDevice.DelayRx = ChannelDelayDefaultValue;
                        }
                    }
                    else
                    {

                        // A value such as "30" sets both delays to 30; "10/20/30" splits into
                        // three parts, lands here, fails to parse as a whole and leaves both at
                        // -1.
                        var fullDelayValue = 0;
                        if (int.TryParse(delays.Trim(), out fullDelayValue))
                        {
                            iedDevice.DelayTx = fullDelayValue;
                            iedDevice.DelayRx = fullDelayValue;
                        }
                    }
                }

                iedDevice.DevOptions = _csv.GetCellValue(row, "DevOptions", string.Empty);
                iedDevice.DevPass = _csv.GetCellValue(row, "DevPass", string.Empty);
                // A stored password equal to the template's default is replaced with the default
                // password for that template.
                if (KP_Passwords.IsDefaultPasswords(iedDevice.TemplateCsv, iedDevice.DevPass, string.Empty))
                {
                    iedDevice.DevPass = KP_Passwords.GetDefaultPassword(iedDevice.TemplateCsv);
                }

                // Only the low byte of the center mask is kept, which limits it to eight centers.
                iedDevice.MaskCenters = (byte)(_csv.GetCellValue<ushort>(row, "MaskCenters", 1) & 0xFF); 
                // MaskGroup is read as an unsigned value with 1 as the default.
                iedDevice.MaskGroup = _csv.GetCellValue(row, "MaskGroup", 1u);

                // Columns "862" and "863" hold ratio strings such as "100/100"; FromModel writes
                // them as numerator/denominator and LoadDevice passes them to SafeSetKoefs.
                iedDevice.Ku = _csv.GetCellValue(row, "862", _defaultKu);
                iedDevice.Ki = _csv.GetCellValue(row, "863", _defaultKi);

                // Title is the OPC name and Description the display name; LoadDevice names the
                // agent from Description and falls back to Title.
                iedDevice.NameOPC = _csv.GetCellValue(row, "Title", string.Empty);
                iedDevice.Name = _csv.GetCellValue(row, "Description", string.Empty);
                // DevID defaults to -5 when the column is absent.
                iedDevice.ID_IED = _csv.GetCellValue(row, "DevID", -5);

                KP_Interface interf;
                // When no chans row has this ComID the device gets RS485_1.
                if (comIdInterface.TryGetValue(iedDevice.ComID, out interf))
                    iedDevice.SelectInterface = interf;
                else
                    iedDevice.SelectInterface = KP_Interface.RS485_1;

                KP_Interface interfRes;
                // Without a reserve entry for the ComID the reserve interface is 0 cast to
                // KP_Interface.
                if (comIdReserveInterface.TryGetValue(iedDevice.ComID, out interfRes))
                    iedDevice.SelectInterfaceReserve = interfRes;
                else
                    iedDevice.SelectInterfaceReserve = 0;

                iedDevice.DevType = typeIU;
                iedDevice.DevMod = _csv.GetCellValue(row, "DevMod", 0);

                // A device config is accepted only when its ID matches and its template does not
                // conflict; when either template is blank, the ID alone is enough.
                var xText = typeDevices?.FirstOrDefault(ied => ied.ID_IED == iedDevice.ID_IED);
                // When typeDevices is null, xText is null and no reserve data or name is copied.
                if (xText != null)
                {
                    string iedDeviceTemplateCsv = iedDevice.TemplateCsv;
                    if (!string.IsNullOrWhiteSpace(iedDeviceTemplateCsv) && !string.IsNullOrWhiteSpace(xText.TemplateCsv) &&
                        iedDeviceTemplateCsv != xText.TemplateCsv)
                    {
                        xText = null;
                    }
                    if (xText != null)
                    {
                        // Reserve device ID and reserve kind come only from the matched config,
                        // since FromModel writes no devs column for them; ToModel uses
                        // DeviceReserve to find or create the reserve agent.
                        iedDevice.DeviceReserve = xText.DeviceReserve;
                        iedDevice.TypeReserve = xText.TypeReserve;
                        // A blank Description is filled from the config's name; a non-blank one is
                        // kept.
                        if (string.IsNullOrWhiteSpace(iedDevice.Name))
                        {
                            iedDevice.Name = xText.Name;
                        }
                    }
                }

                devices.Add(iedDevice);
            }
            return devices;
        }

        /// <summary>
        /// Сохранить настройки оборудования в csv
        /// </summary>
        /// <param name="kp">КП</param>
        /// <param name="package">Упаковка csv файлов.</param>
        /// <param name="isNecessaryPrepareKP">Необходимо ли выполнять в начале подготовку контроллера</param>
        /// <returns></returns>
        public bool FromModel(Controller kp, IPackage package, bool isNecessaryPrepareKP = false)
        {
            // Example of ComSet: 8 data bits, parity N and 1 stop bit give "8N1", the form ToModel
            // parses.
            Func<ChannelIU, string> ComSet = channelIu => string.Format("{0}{1}{2}", channelIu.DataBits,
                                                                         channelIu.Parity, channelIu.StopBits);

            // Times the whole save for the trace line at the end.
            var swTotal = new Stopwatch();
            swTotal.Start();
            package.Clear();

            // Materialised once, so the emptiness test and the later passes see the same set of
            // meters.
            var allDevices = kp.IU.AllMeters().ToArray();
            _logger.Trace("Начало обработки: Устройств всего={0}", allDevices.Count());

            // Decides later where the UseLock column of each chans row comes from.
            bool onLinux = kp.OnLinux();
            // An empty controller skips everything below and writes zero-length chans and devs
            // files only; no iu_0, c.devs or data files are produced.
            if (allDevices.Any())
            {
                // Devices with fixed addresses are watched for pin-number changes for as long as
                // the save runs, and each change is recorded as a controller problem; the handlers
                // are removed at the end.
                var dev = allDevices.Where(ag => ag.FixAddresses);
                if (!dev.IsNullOrEmpty())
                {
                    foreach (var agentMeter in dev)
                    {
                        agentMeter.Device.ChangedPinnumOfMeasurement += Device_ChangedPinnumOfMeasurement;
                    }
                }
                // Records which data file belongs to which agent, so the devs pass can fill
                // DevFileParam; agents with an ID of 0 or less never get an entry.
                Dictionary<AgentDevice, string> filesDevices = new Dictionary<AgentDevice, string>();
                // PrepareToSave runs only when the caller asks for it, and always before
                // identifiers are assigned.
                if (isNecessaryPrepareKP) kp.PrepareToSave();

                // Identifiers must be assigned before the loop below reads ID_IED for the ID check
                // and the file names.
                kp.InitIdentificatorsIed();


                // Each pair is a primary agent and its reserve agent, which may be null. All four
                // passes below walk these pairs in the same order, so the data files, chans, devs
                // and c.devs rows follow one device order.
                var linkedAgentsDevices = allDevices.PairAgentReserveChannel();
                var row = 1;
                foreach (var dev2 in linkedAgentsDevices)
                {
                    var agentIED = dev2.Key;
                    Meter device = agentIED.Device as Meter;
                    // Pairs whose device is not a Meter or does not use the IU task are skipped
                    // here and in every later pass.
                    if (device == null || !device.UseTaskIU()) continue;

                    // Logs the identifier assigned above with the device name and its selected
                    // interface.
                    _logger.Trace("[{0}] Устройство {1}: {2}", agentIED.ID_IED, device.NameView, agentIED.SelectInterface);

                    // Devices without a positive ID get no data file, and their devs row then has
                    // no DevFileParam.
                    if (agentIED.ID_IED <= 0)
                    {
                        continue;
                    }

                    // The buffer still holds the previous device's file, so it is emptied before
                    // the new header is set.
                    _csv.Clear();
                    _csv.SetCellValue(0, "Number", "I2");
                    _csv.SetCellValue(0, "Archive", "I1");
                    _csv.SetCellValue(0, "Title", "STR");
                    _csv.SetCellValue(0, "HiAdr", "U2");
                    _csv.SetCellValue(0, "Adr", "U2");
                    // The Ref850 column is declared only for devices with the AdrITKSN capability;
                    // their rows then carry the reference in Ref850 and 0 in Adr.
                    if (device.IsSupportCapability(IU_Capabilities.AdrITKSN))
                    {
                        _csv.SetCellValue(0, "Ref850", "STR");
                    }
                    _csv.SetCellValue(0, "Type", "U1");
                    _csv.SetCellValue(0, "TH1", "R8");
                    _csv.SetCellValue(0, "TH2", "R8");
                    _csv.SetCellValue(0, "TH3", "R8");
                    _csv.SetCellValue(0, "TH4", "R8");
                    _csv.SetCellValue(0, "Change", "U1");
                    _csv.SetCellValue(0, "PollPeriod", "U2");
                    _csv.SetCellValue(0, "IzmPeriod", "U2");
                    _csv.SetCellValue(0, "MaskCenters", "U1");
                    _csv.SetCellValue(0, "MaskGroup", "U4");
                    _csv.SetCellValue(0, "ApertVal", "R8");
                    _csv.SetCellValue(0, "Kf", "R8");
                    _csv.SetCellValue(0, "7541", "STR");
                    _csv.SetCellValue(0, "Spec", "STR");

                    // Service rows come first, so the inputs' rows carry on from the row number
                    // SetCellConfig returns.
                    row = SetCellConfig(1, device);

                    // The calculator is set up before any analog row is written, since SetDev
                    // computes Kf and the scaled aperture from it.
                    SetupCalculator(device);

                    var centers = kp.Channels.Centers.ToArray();
                    // Caches the computed coefficient of each analog input of this device; a new
                    // cache is made for each device because the calculator's parameters change
                    // from device to device.
                    var koefs = new Dictionary<InputOutput, double?>();

                    // Only inputs that pass ForSettings are written, in ascending pin order; the
                    // typed loops below take them by class, so the file is grouped by class and
                    // ordered by pin within each group.
                    var inputsOutputs = device.InputOutputs().Where(ExtensionLogicTM.ForSettings).OrderBy(io => io.Pinnum).ToArray();

                    // DTS sources get variable names of the form "iu_<id>_N<measurementId>", used
                    // in the DTS Expression cell and in the sources' ExpElement cells.
                    var baseVariableName = string.Format("iu_{0}", agentIED.ID_IED);

                    // Вычисляем наименования выражений для определенных входов. Заполняем выражения для ДТС.
                    var inputs = new Dictionary<InputOutput, string>();
                    // Names are made only for active DTS inputs with both sources set, so only
                    // their sources get an ExpElement cell and only those DTS rows get an
                    // Expression.
                    foreach (var input in inputsOutputs.OfType<IuInputDTS>())
                    {
                        if (input.Activity && input.SourceOn != null && input.SourceOff != null)
                        {
                            var varOn = GetExpressionElement(input.SourceOn, baseVariableName);
                            var varOff = GetExpressionElement(input.SourceOff, baseVariableName);
                            // A discrete input that is a source of two DTS inputs keeps a single
                            // name, because the name depends only on the base and the input's
                            // MeasurementID.
                            inputs[input.SourceOn] = varOn;
                            inputs[input.SourceOff] = varOff;
                        }
                    }

                    // A device that does not use IU telemechanics still gets a data file, holding
                    // only the service and schedule rows written by SetCellConfig.
                    var useTelemechanicsIU = device.UseTelemechanicsIU();
                    if (useTelemechanicsIU)
                    {
                        // Запись файлов данных
                        foreach (var io in inputsOutputs.OfType<IuAnalogInput>())
                        {
                            // An analog input may take more than one row (harmonics or paired
                            // addresses), which is why the row number is returned rather than
                            // incremented here.
                            row = SetCellAnalog(row, device, io, koefs);
                        }

                        foreach (var io in inputsOutputs.OfType<IuDiscreteInput>())
                        {
                            string variableName;
                            // variableName stays null for discrete inputs that are not a source of
                            // an active DTS, and SetCellDiscrete then writes no ExpElement.
                            inputs.TryGetValue(io, out variableName);
                            SetCellDiscrete(row++, device, io, variableName);
                        }

                        // DTS rows follow the discrete rows. A DTS with both sources but not
                        // active still gets a row, written with Active false and, unless its
                        // sources also serve an active DTS, without an Expression.
                        foreach (var io in inputsOutputs.OfType<IuInputDTS>())
                        {
                            if (io.SourceOn != null && io.SourceOff != null)
                            {
                                string variableNameOn, variableNameOff;
                                inputs.TryGetValue(io.SourceOn, out variableNameOn);
                                inputs.TryGetValue(io.SourceOff, out variableNameOff);
                                SetCellDTS(row++, device, io, variableNameOn, variableNameOff);
                            }
                        }

                        foreach (var io in inputsOutputs.OfType<IuOutputTU>())
                        {
                            // Telecontrol rows come after the DTS rows, one row each.
                            SetCellTelecontrol(row++, device, io);
                        }

                        foreach (var io in inputsOutputs.OfType<IuState>())
                        {
                            SetCellState(row++, device, io);
                        }
                    }

                    // For ID 12 the name is "iu_12.1.csv".
                    var filedatacsv = string.Format("iu_{0}.1.csv", agentIED.ID_IED);

                    // What _csv.ToArray returns is stored under this name now, before the buffer
                    // is cleared for the per-center files or the next device.
                    SaveFileDelayed(filedatacsv);
                    filesDevices[agentIED] = filedatacsv;

                    if (useTelemechanicsIU)
                    {
                        // Per-center files are written only when some input has unique settings; a
                        // center whose file would have only the header row is skipped.
                        var inputsWithUniqSetsAnalogs = inputsOutputs.OfType<IuAnalogInput>().Where(io => io.UniqueSets).ToArray();
                        var inputsWithUniqSetsDiscrete = inputsOutputs.OfType<IuDiscreteInput>().Where(io => io.UniqueSets).ToArray();
                        var inputsWithUniqSetsDts = inputsOutputs.OfType<IuInputDTS>().Where(io => io.UniqueSets).ToArray();
                        var inputsWithUniqSetsTkCmd = inputsOutputs.OfType<IuOutputTU>().Where(io => io.UniqueSets).ToArray();
                        var inputsWithUniqSetsDtkCmd = inputsOutputs.OfType<IuOutputDTU>().Where(io => io.UniqueSets).ToArray();
                        var inputsWithUniqSetsState = inputsOutputs.OfType<IuState>().Where(io => io.UniqueSets).ToArray();
                        if (inputsWithUniqSetsAnalogs.Any() || inputsWithUniqSetsState.Any() || inputsWithUniqSetsDiscrete.Any() || inputsWithUniqSetsDts.Any() || inputsWithUniqSetsTkCmd.Any() || inputsWithUniqSetsDtkCmd.Any())
                        {
                            // Each center gets its own file, built from scratch in the shared
                            // buffer.
                            foreach (var channel in centers)
                            {
                                // The center number is the index into each input's per-center
                                // settings.
                                var numChannel = (short)channel.NumberSection;

                                // Per-center files declare only the columns the override rows use:
                                // pin number, thresholds, measure period and aperture.
                                _csv.Clear();
                                _csv.SetCellValue(0, "Number", "I2");
                                _csv.SetCellValue(0, "TH1", "R8");
                                _csv.SetCellValue(0, "TH2", "R8");
                                _csv.SetCellValue(0, "TH3", "R8");
                                _csv.SetCellValue(0, "TH4", "R8");
                                _csv.SetCellValue(0, "IzmPeriod", "U2");
                                _csv.SetCellValue(0, "ApertVal", "R8");

                                // Row numbering restarts for each center, so a row still at 1
                                // after the loops means no override row was written.
                                row = 1;

                                foreach (var io in inputsWithUniqSetsAnalogs)
                                {
                                    // SetCentersCellDev writes a row only when the center differs
                                    // from the input, while SetCentersCellDevDisc below writes one
                                    // whenever the center entry exists.
                                    row = SetCentersCellDev(row, numChannel, io, koefs);
                                }

                                foreach (var input in inputsWithUniqSetsDiscrete)
                                {
                                    row = SetCentersCellDevDisc(row, numChannel, input);
                                }

                                foreach (var input in inputsWithUniqSetsDts)
                                {
                                    row = SetCentersCellDevDisc(row, numChannel, input);
                                }

                                foreach (var input in inputsWithUniqSetsTkCmd)
                                {
                                    row = SetCentersCellDevDisc(row, numChannel, input);
                                }

                                foreach (var input in inputsWithUniqSetsDtkCmd)
                                {
                                    row = SetCentersCellDevDisc(row, numChannel, input);
                                }

                                foreach (IuState input in inputsWithUniqSetsState)
                                {
                                    row = SetCentersCellDevDisc(row, numChannel, input);
                                }

                                if (row <= 1) continue;
                                // The center file name is the center number in front of the device
                                // file, for example "3iu_12.1.csv"; LoadDevice reads it back in
                                // this form.
                                var filedatacsvch = String.Concat(numChannel.ToString(), filedatacsv);
                                SaveFileDelayed(filedatacsvch);
                            }

                        }
                    }
                }

                // The iu_0 file holds the controller's own service and schedule rows and is built
                // once, after the device loop.
                _csv.Clear();
                _csv.SetCellValue(0, "Number", "I2");
                _csv.SetCellValue(0, "Title", "STR");
                _csv.SetCellValue(0, "HiAdr", "U2");
                _csv.SetCellValue(0, "Adr", "U2");
                _csv.SetCellValue(0, "Type", "U1");
                _csv.SetCellValue(0, "PollPeriod", "U2");
                _csv.SetCellValue(0, "IzmPeriod", "U2");
                _csv.SetCellValue(0, "MaskCenters", "U1");

                // The same mask of all centers goes on every row of iu_0 and into the MaskCenters
                // of each devs row.
                var maskCenters = kp.MaskCenters();

                // The controller's own service rows and schedules go into iu_0, with the mask of
                // every center.
                row = SetCellConfig(1, PinnumIU.FirmwareASUTP, 65510, 13, 60, 100, maskCenters);
                row = SetCellConfig(row, PinnumIU.HashSets, 65509, 3, 10, 100, maskCenters);
                row = SetCellConfig(row, PinnumIU.TimeDecp, 65505, 3, 60, 3600, maskCenters);
                row = SetCellConfig(row, PinnumIU.DateTimeFix, 65506, 3, 60, 3600, maskCenters);
                row = SetCellConfig(row, PinnumIU.LastErrors, 65527, 2, 0, 0, maskCenters);
                row = SetCellConfig(row, PinnumIU.VTI, 65525, 3, 60, 0, maskCenters);
                row = SetCellConfig(row, PinnumIU.FCN, 65514, 13, 3600, 0, maskCenters);
                row = SetCellConfig(row, PinnumIU.Level1InS1, 65498, 3, 0, 0, maskCenters);
                row = SetCellConfig(row, PinnumIU.Level1InS2, 65499, 3, 0, 0, maskCenters);
                row = SetCellConfig(row, PinnumIU.Level2InS1, 65500, 3, 0, 0, maskCenters);
                row = SetCellConfig(row, PinnumIU.Level2InS2, 65501, 3, 0, 0, maskCenters);
                row = SetCellConfig(row, PinnumIU.OscListOscCounter, 65497, 3, 0, 0, maskCenters);

                // Schedules for poll group 0 with period 1 and for groups 15 and 16 with period
                // 60.
                row = SetCellShedulers(row, (PinnumIU)ConstantsPinnumsIU.POLL_INTERVAL_GROUP, 1, maskCenters);
                row = SetCellShedulers(row, (PinnumIU)(ConstantsPinnumsIU.POLL_INTERVAL_GROUP + 15), 60, maskCenters);
                row = SetCellShedulers(row, (PinnumIU)(ConstantsPinnumsIU.POLL_INTERVAL_GROUP + 16), 60, maskCenters);

                // iu_0 is kept with the delayed files, so it reaches the package only after c.devs
                // has been added.
                SaveFileDelayed("iu_0.1.csv");


                //chans
                _csv.Clear();
                _csv.SetCellValue(0, "Active", "U1");
                _csv.SetCellValue(0, "ComID", "U1");
                _csv.SetCellValue(0, "ComType", "U1");
                _csv.SetCellValue(0, "ComTypeRes", "U1");
                _csv.SetCellValue(0, "ComNum", "U1");
                _csv.SetCellValue(0, "ComNumRes", "U1");
                _csv.SetCellValue(0, "ComBaud", "U4");
                _csv.SetCellValue(0, "ComSet", "STR");
                _csv.SetCellValue(0, "DevAnsPeriod", "U2");
                _csv.SetCellValue(0, "DevIzmPeriod", "U2");
                _csv.SetCellValue(0, "DevRetries", "U1");
                _csv.SetCellValue(0, "MoxaIP", "STR");
                _csv.SetCellValue(0, "MoxaIPRes", "STR");
                _csv.SetCellValue(0, "UseLock", "U1");
                _csv.SetCellValue(0, "SecondPortKind", "U1");

                // Counts only the rows actually written to chans; channels merged into another row
                // do not advance it.
                var num = 0;
                var channelsLAN = new Dictionary<string, ChannelIU>();
                // Maps each agent to the ComID written in its devs row; agents that never reach
                // this map get ComID 0 there.
                var mapChannelIdForAgentIed = new Dictionary<AgentMeter, int>();
                foreach (var dev2 in linkedAgentsDevices)
                {
                    // This first pass only chooses, for each LAN key, the channel that will own
                    // the row; nothing is written to the buffer here.
                    var agent = dev2.Key;
                    ChannelIU channel = agent.Channel as ChannelIU;
                    if(channel == null)
                    {
                        continue;
                    }

                    // First pass over LAN channels: for each interface/IP/port key, the channel
                    // with the largest timeout is kept, so that devices sharing a socket use one
                    // row.
                    Meter device = agent.Device as Meter;
                    if (device == null || !device.UseTaskIU()) continue;

                    string keyChannelUnique = string.Empty;
                    if (channel is ChannelIU_LAN)
                    {
                        var ifaceLANChannel = channel as ChannelIU_LAN;
                        var curNameInterfaceOfChannel = ifaceLANChannel.SelectInterface.GetName();
                        keyChannelUnique = string.Format(ChannelIULANUniqKeyTemplate, curNameInterfaceOfChannel, ifaceLANChannel.IpAddress, ifaceLANChannel.Port);
                        ChannelIU channelIu;
                        // Example: two devices on the same interface, IP and port with timeouts of
                        // 500 and 800 keep the channel with 800; with equal timeouts the first one
                        // met stays, because the test is a strict less-than.
                        if(!channelsLAN.TryGetValue(keyChannelUnique, out channelIu) || channelIu.TimeOut < channel.TimeOut)
                        {
                            channelsLAN[keyChannelUnique] = ifaceLANChannel;
                        }
                    }
                }
                // The second pass writes one chans row per kept channel and fills the ComID map
                // that devs uses.
                foreach (var dev2 in linkedAgentsDevices)
                {
                    var agent = dev2.Key;
                    ChannelIU channel = agent.Channel as ChannelIU;
                    if (channel == null)
                    {
                        continue;
                    }

                    Meter device = agent.Device as Meter;
                    if (device == null || !device.UseTaskIU()) continue;

                    // True only for the LAN channel chosen in the first pass; it lets that channel
                    // write its row even when its ComId was already mapped by a device met
                    // earlier.
                    bool equalsWithLANChannel = false;
                    string keyChannelUnique = string.Empty;
                    if(channel is ChannelIU_LAN)
                    {
                        var ifaceLANChannel = channel as ChannelIU_LAN;
                        var curNameInterfaceOfChannel = ifaceLANChannel.SelectInterface.GetName();
                        keyChannelUnique = string.Format(ChannelIULANUniqKeyTemplate, curNameInterfaceOfChannel, ifaceLANChannel.IpAddress, ifaceLANChannel.Port);
                        ChannelIU savedChannel;
                        if(channelsLAN.TryGetValue(keyChannelUnique, out savedChannel))
                        {
                            // A LAN device whose channel is not the one kept for its key is mapped
                            // to the kept channel's ComId and gets no row of its own.
                            equalsWithLANChannel = savedChannel.ComId == ifaceLANChannel.ComId;
                            // Example: channels with ComIds 3 and 4 share a key and 4 was kept;
                            // the device on channel 3 is mapped to ComID 4 and writes no row.
                            if(!equalsWithLANChannel)
                            {
                                mapChannelIdForAgentIed[agent] = savedChannel.ComId;
                                continue;
                            }
                        }
                        else
                        {
                            channelsLAN[keyChannelUnique] = ifaceLANChannel;
                        }
                    }
                    // A ComId that has already been written is not written again; the device only
                    // gets mapped to it.
                    if(mapChannelIdForAgentIed.ContainsValue(channel.ComId) && !equalsWithLANChannel)
                    {
                        // Example: two serial devices whose channels both have ComId 2; the first
                        // writes the row and is mapped to 2 at the end of the loop, the second
                        // finds 2 already in the map and is only mapped.
                        mapChannelIdForAgentIed[agent] = channel.ComId;
                        continue;
                    }
                    
                    num++;
                    bool active = true;
                    // ComId, timeout and retry count are written for every channel kind; ComType
                    // and ComNum are the codes that LoadInfoDevices and ToModel turn back into an
                    // interface through GetInterface.
                    _csv.SetCellValue(num, "ComID", channel.ComId);
                    _csv.SetCellValue(num, "DevAnsPeriod", channel.TimeOut);
                    _csv.SetCellValue(num, "DevRetries", channel.CommandRepeat);
                    KP_Interface selectInterface = channel.SelectInterface;
                    _csv.SetCellValue(num, "ComType", _csv.TypeChannel(selectInterface));
                    _csv.SetCellValue(num, "ComNum", selectInterface.Number());

                    _csv.SetCellValue(num, "Title", agent.Name);

                    // Baud rate and ComSet stay empty for LAN channels unless a serial or CAN
                    // reserve supplies them below.
                    var baud = 0;
                    string comset = null;

                    // Both casts come from the agent; the CAN interface object, when present,
                    // carries the baud rate used on the bus.
                    var interfaceCAN = agent.Interface as InterfaceCAN;
                    var rsChannel = agent.Channel as ChannelIU_RS;

                    if (rsChannel != null)
                    {
                        // The serial channel gives its own baud rate and a ComSet built from its
                        // data bits, parity and stop bits.
                        baud = rsChannel.Baudrate;
                        comset = ComSet(channel);
                        // On Linux the lock flag comes from the accounting and CEE use; elsewhere
                        // it comes from the channel's busy-check setting.
                        bool useLock = onLinux ? device.UseTaskAccounting() && !device.UseTelemechanicsCEE() : rsChannel.CheckBusyChannel;
                        _csv.SetCellValue(num, "UseLock", useLock);
                    }
                    else
                    {
                        var canChannel = agent.Channel as ChannelIU_CAN;
                        if(canChannel != null)
                        {
                            // The CAN interface's baud rate is preferred over the channel's
                            // whenever the agent has a CAN interface.
                            baud = interfaceCAN != null ? interfaceCAN.Baudrate : canChannel.Baudrate;
                            // interfaceCAN may be null here, as the baud rate line above allows;
                            // the channel then stays active.
                            active = interfaceCAN == null || (interfaceCAN.ThereAreDevicesInTaskIU() && interfaceCAN.Activity);
                            comset = ComSet(channel);
                        }
                        else
                        {
                            var lanChannel = agent.Channel as ChannelIU_LAN;
                            if(lanChannel != null)
                            {
                                _csv.SetCellValue(num, "MoxaIP", lanChannel.IpAddress + ":" + lanChannel.Port);
                                // Off Linux a LAN row gets no UseLock column at all, and ToModel
                                // then reads false.
                                if (onLinux) _csv.SetCellValue(num, "UseLock", device.UseTaskAccounting() && !device.UseTelemechanicsCEE());
                            }
                        }
                    }

                    // The reserve agent of the pair; its channel fills the reserve columns of the
                    // same row.
                    var agentIED = dev2.Value;
                    if(agentIED == null)
                    {
                        _csv.SetCellValue(num, "SecondPortKind", 0);
                    }
                    else
                    {
                        // The reservation kind comes from the primary channel's properties,
                        // converted by GetValueController to the number stored in the file, and
                        // ToModel casts it back to TypeReserveIED.
                        _csv.SetCellValue(num, "SecondPortKind", channel.Properties.TypeReserve.GetValueController());
                        var secondChannel = agentIED.Channel as ChannelIU;
                        if(secondChannel != null)
                        {
                            KP_Interface secondInterface = secondChannel.SelectInterface;
                            // ComTypeRes and ComNumRes are written only when the reserve has a
                            // ChannelIU; LoadInfoDevices registers a reserve interface when it
                            // reads a non-negative value there.
                            _csv.SetCellValue(num, "ComTypeRes", _csv.TypeChannel(secondInterface));
                            _csv.SetCellValue(num, "ComNumRes", secondInterface.Number());
                                                    
                            rsChannel = secondChannel as ChannelIU_RS;
                            if (rsChannel != null)
                            {
                                // The reserve channel fills in the baud rate and ComSet only when
                                // the primary channel gave none.
                                if (baud <= 0)
                                {
                                    baud = rsChannel.Baudrate;
                                }

                                if (string.IsNullOrWhiteSpace(comset))
                                {
                                    comset = ComSet(channel);
                                }
                            }
                            else
                            {
                                var canChannel = secondChannel as ChannelIU_CAN;
                                if(canChannel != null)
                                {
                                    // For a CAN reserve the baud rate is taken only when still
                                    // unset, but ComSet is always rebuilt from the primary
                                    // channel.
                                    if (baud <= 0)
                                    {
                                        var canIface = agentIED.Interface as InterfaceCAN;
                                        baud = canIface != null ? canIface.Baudrate : canChannel.Baudrate;
                                    }

                                    comset = ComSet(channel);
                                }
                                else
                                {
                                    var lanChannel = secondChannel as ChannelIU_LAN;
                                    if(lanChannel != null)
                                    {
                                        // The reserve IP and port go into their own column, which
                                        // ToModel hands to GetIpAndPort for the agent's second
                                        // channel.
                                        _csv.SetCellValue(num, "MoxaIPRes", lanChannel.IpAddress + ":" + lanChannel.Port);
                                    }
                                }
                            }
                        }
                    }

                    // Rows without a positive baud rate get no ComBaud, and ToModel then uses
                    // 9600.
                    if (baud > 0)
                    {
                        _csv.SetCellValue(num, "ComBaud", baud);
                    }

                    // Without ComSet, ToModel keeps 8 data bits, parity N and 1 stop bit.
                    if(!string.IsNullOrWhiteSpace(comset))
                    {
                        _csv.SetCellValue(num, "ComSet", comset);
                    }

                    // Active is false only for a CAN channel whose interface has no IU devices or
                    // is inactive; every other row is written as active.
                    _csv.SetCellValue(num, "Active", active);
                    mapChannelIdForAgentIed[agent] = channel.ComId;
                }

                // chans is added to the package at once, unlike the data files.
                SaveFile("chans.1.csv", package);

                //Devices
                _csv.Clear();
                _csv.SetCellValue(0, "Active", "STR");
                _csv.SetCellValue(0, "DevID", "I2");
                _csv.SetCellValue(0, "DevType", "I1");
                _csv.SetCellValue(0, "ComID", "U1");
                _csv.SetCellValue(0, "DevAdr", "STR");
                _csv.SetCellValue(0, "DevMod", "I1");
                _csv.SetCellValue(0, "6010", "STR");
                _csv.SetCellValue(0, "Title", "STR");
                _csv.SetCellValue(0, "Description", "STR");
                _csv.SetCellValue(0, "DevFileParam", "STR");
                _csv.SetCellValue(0, "DevPollPeriod", "U2");
                _csv.SetCellValue(0, "MaskCenters", "U1");
                _csv.SetCellValue(0, "MaskGroup", "U4");
                _csv.SetCellValue(0, "TimeSet", "I2");
                _csv.SetCellValue(0, "TxRxDelay", "STR");
                _csv.SetCellValue(0, "EventPollPeriod", "STR");
                _csv.SetCellValue(0, "DevOptions", "STR");
                _csv.SetCellValue(0, "DevPass", "STR");
                _csv.SetCellValue(0, "862", "STR");
                _csv.SetCellValue(0, "863", "STR");

                // num is the devs row counter; row 1 is the controller row and devices start at
                // row 2.
                num = 1;

                // Row 1 of devs describes the controller itself: ID 0, type 27, file iu_0.
                _csv.SetCellValue(num, "Title", KP_ConfigurationSourceExtension.GetMelnoroSourceName());
                _csv.SetCellValue(num, "DevID", "0");
                _csv.SetCellValue(num, "DevType", 27); // код IUController
                _csv.SetCellValue(num, "ComID", "0");
                _csv.SetCellValue(num, "DevAdr", "0");
                _csv.SetCellValue(num, "DevMod", "0");
                _csv.SetCellValue(num, "DevFileParam", "iu_0");
                _csv.SetCellValue(num, "MaskCenters", (int)kp.MaskCenters());
                _csv.SetCellValue(num, "MaskGroup", "1");
                _csv.SetCellValue(num, "EventPollPeriod", "5");

                // The same DevOptions object is cleared and refilled for each device below.
                var devOptions = new DevOptions(string.Empty);
                // Debug becomes 1 when the controller's DebugIU level is above 0, otherwise 0.
                devOptions.Set("Debug", (kp.Log.DebugIU > 0).ToInt());
                
                devOptions.Set("PluginVersion", "10301001");
                // Example: centers 0 and 2 with a non-zero server type and center 1 with type 0
                // give a mask of 1 + 4 = 5.
                var channelCenters = 0;
                foreach (var ch in kp.Channels.Centers)
                {
                    // Bit n of RDUChannels is set for each center n whose server type is not zero;
                    // FilesDevices reads this mask back.
                    BitOperations.UpdateMaskByValue(ref channelCenters, ch.NumberSection, (uint)ch.TypeServer != 0);
                }
                // RDUChannels is left out when no center has a server type.
                if (channelCenters != 0)
                {
                    devOptions.Set("RDUChannels", channelCenters);
                }
                // GetString serialises the options for the controller row before the object is
                // reused for the devices.
                _csv.SetCellValue(num, "DevOptions", devOptions.GetString());

                num++;

                foreach (var dev2 in linkedAgentsDevices)
                {
                    var agent = dev2.Key;
                    
                    Meter device = agent.Device as Meter;
                    if (device == null || !device.UseTaskIU()) continue;

                    // The OPC print name becomes Title and the model name Description; c.devs
                    // below repeats the same naming rule.
                    var nameDevice = device.IED.OpcPrintName;
                    if (string.IsNullOrWhiteSpace(nameDevice))
                    {
                        nameDevice = device.Name;
                    }
                    else
                    {
                        // A name ending in '$' gets the device ID added with three digits, for
                        // example "Bay$" with ID 7 becomes "Bay_007".
                        if (nameDevice.EndsWith("$")) nameDevice = string.Format("{0}_{1:D3}", nameDevice.TrimEnd('$'), device.IED.ID_IED);
                    }
                    // UseTelemechanicsIU is called with false here; its result, as 0 or 1, is the
                    // devs Active flag that LoadInfoDevices reads back into InfoIED.Active.
                    _csv.SetCellValue(num, "Active", device.UseTelemechanicsIU(false).ToInt());
                    _csv.SetCellValue(num, "Title", nameDevice);
                    _csv.SetCellValue(num, "Description", device.Name);
                    _csv.SetCellValue(num, "DevID", agent.ID_IED);

                    if (device.IsKPR())
                    {
                        // KPR devices are written as type 37 on LAN and 32 otherwise.
                        _csv.SetCellValue(num, "DevType", agent.Channel is ChannelIU_LAN ? 37 : 32);
                    }
                    else
                    {
                        // Other devices write the numeric TypeBMRZ, which LoadInfoDevices reads
                        // back as DevType.
                        _csv.SetCellValue(num, "DevType", (int)device.IED.TypeBMRZ);
                    }

                    // ComID 0 is written for agents whose channel is not a ChannelIU, since the
                    // chans passes never map them.
                    _csv.SetCellValue(num, "ComID", mapChannelIdForAgentIed.ContainsKey(agent) ? mapChannelIdForAgentIed[agent] : 0);
                    _csv.SetCellValue(num, "DevAdr", device.DeviceAddress);
                    _csv.SetCellValue(num, "DevMod", device.IED.ModificationIU);

                    // Stripping the extension twice turns "iu_12.1.csv" into "iu_12.1" and then
                    // "iu_12", the base name that AddFileExtension restores on reading.
                    if (filesDevices.ContainsKey(agent))
                        _csv.SetCellValue(num, "DevFileParam", Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(filesDevices[agent])));

                    // Written as numerator/denominator text, for example "100/100", and parsed
                    // back by SetKoefs.
                    _csv.SetCellValue(num, "862", device.Properties.KU_Numerator.Get<string>() + '/' + device.Properties.KU_Denominator.Get<string>());
                    _csv.SetCellValue(num, "863", device.Properties.KI_Numerator.Get<string>() + '/' + device.Properties.KI_Denominator.Get<string>());
                    _csv.SetCellValue(num, "MaskCenters", (int)kp.MaskCenters());
                    _csv.SetCellValue(num, "MaskGroup", "1");

                    // The time-correction setting goes out as one number that LoadInfoDevices
                    // reads as TimeSet and LoadDevice hands to SetCorrectTimeFromValue.
                    _csv.SetCellValue(num, "TimeSet", device.GetCorrectTimeForIUValue());

                    var templateCsv = device.IED.TemplateCsv;
                    var eventPollPeriod = device.IED.EventPollInterval;
                    // A negative event poll interval is written as 300 (5*60).
                    if(eventPollPeriod < 0)
                    {
                        eventPollPeriod = 5*60;
                    }
                    // Clearing drops the controller-row options and the previous device's options
                    // before this device's are added.
                    devOptions.Clear();
                    // The stored options go in first; the flags below are set afterwards and can
                    // replace entries of the same name.
                    if (!string.IsNullOrWhiteSpace(device.IED.Options))
                    {
                        devOptions.AddOptions(device.IED.Options);
                    }
                    if (device.IED.SequenceWords)
                    {
                        devOptions.Set("ChangeWordsOrder", "1");
                    }
                    if (device.IED.SequenceBytes)
                    {
                        devOptions.Set("ChangeBytesOrder", "1");
                    }
                    if (device.IED.SelectExecution)
                    {
                        devOptions.Set("SelectBeforeExecute", "1");
                    }
                    if (device.LogTelemechanics)
                    {
                        devOptions.Set("debug", "1");
                    }
                    // IoaSize is written only when it is not 2; LoadDevice leaves the model value
                    // as it is when the option is missing.
                    if (device.IoaSize != 2)
                    {
                        devOptions.Set("IoaSize", device.IoaSize);
                    }

                    // Only a serial channel supplies a common Tx/Rx delay for the TxRxDelay
                    // column.
                    var rsChannelDevice = agent.Channel as ChannelIU_RS;
                    string delayTxRxCommon = rsChannelDevice != null ? rsChannelDevice.DelayTxRxCommon : string.Empty;
                    var templateCsvUpper = templateCsv.ToUpper();
                    // Templates of type ValneviaC123 get none of the prefix-specific options
                    // below; the prefixes are tested on the upper-cased template.
                    if (ExtensionCee.TypeIuByTemplateCsv(templateCsvUpper) != TypeIU.ValneviaC123)
                    {
                        if (templateCsvUpper.StartsWith("15141"))
                        {
                            // This prefix forces SelectBeforeExecute to 0, replacing the flag set
                            // above from the device.
                            devOptions.Set("SelectBeforeExecute", "0");
                        }
                        else if (templateCsvUpper.StartsWith("МВ"))
                        {
                            // Templates starting "МВ" get base address 0 and fixed address sizes,
                            // replacing any stored values of these options.
                            devOptions.Set("BaseAddress", 0);
                            devOptions.Set("CommonAddressSize", 2);
                            devOptions.Set("LinkAddressSize", 2);
                            devOptions.Set("IoaSize", 3);
                        }
                        else if (templateCsvUpper.StartsWith("КПР_01МА"))
                        {
                            // "КПР_01МА" has to be tested before the shorter "КПР_01", which the
                            // next branch also excludes explicitly.
                            devOptions.Set("BaseAddress", 400);
                            devOptions.Set("CommonAddressSize", 2);
                            devOptions.Set("LinkAddressSize", 2);
                            devOptions.Set("IoaSize", 3);
                        }
                        else if (templateCsvUpper.StartsWith("КПР_01") && !templateCsvUpper.StartsWith("КПР_01МА"))
                        {
                            devOptions.Set("BaseAddress", 400);
                            // On LAN the template written to column 6010 becomes "КПР_01_МЭК104"
                            // while the model's template stays as it is; on other channels
                            // one-byte address sizes are set instead.
                            if (agent.Channel is ChannelIU_LAN)
                            {
                                templateCsv = "КПР_01_МЭК104";
                            }
                            else
                            {
                                devOptions.Set("CommonAddressSize", 1);
                                devOptions.Set("LinkAddressSize", 1);
                            }
                            // For these templates the delay is always "1" and the event poll
                            // period 60, whatever the device holds.
                            delayTxRxCommon = "1";
                            eventPollPeriod = 60;
                        }
                    }

                    if (device.SupportIU)
                    {
                        // DirectEventsTransfer is written only for devices with SupportIU;
                        // LoadDevice treats a missing entry as 0.
                        devOptions.Set("DirectEventsTransfer", device.IED.EventsTransfer);
                    }
                    
                    // The options are also written back to the model, so a save changes the
                    // device's stored options.
                    device.IED.Options = devOptions.GetString();
                    // The same options string goes into the devs row.
                    _csv.SetCellValue(num, "DevOptions", devOptions.GetString());
                    _csv.SetCellValue(num, "EventPollPeriod", eventPollPeriod);
                    // TxRxDelay is left empty when there is no serial delay, and LoadInfoDevices
                    // then leaves both delays at -1.
                    if (!string.IsNullOrEmpty(delayTxRxCommon))
                    {
                        _csv.SetCellValue(num, "TxRxDelay", delayTxRxCommon);
                    }

                    if (!string.IsNullOrWhiteSpace(templateCsv))
                    {
                        _csv.SetCellValue(num, "6010", templateCsv);
                    }
                    // The model keeps the password in hex form and the file holds it in decimal
                    // form.
                    var decimalPassword = KP_Passwords.FromHexToDecimalPassword(device.Password);
                    // A password that IsDefaultPasswords accepts as the template default is not
                    // written, so the DevPass cell stays empty.
                    if (!KP_Passwords.IsDefaultPasswords(templateCsvUpper, device.Password, string.Empty))
                    {
                        _csv.SetCellValue(num, "DevPass", decimalPassword);
                    }

                    num++;

                }

                // devs is added to the package at once, after chans.
                SaveFile("devs.1.csv", package);

                // Devices By Center
                _csv.Clear();
                // c.devs lists, for each device with unique-settings inputs, one row per center
                // pointing to that center's override file.
                _csv.SetCellValue(0, "DevID", "I2");
                _csv.SetCellValue(0, "CenterID", "I2");
                _csv.SetCellValue(0, "Title", "STR");
                _csv.SetCellValue(0, "Description", "STR");
                _csv.SetCellValue(0, "DevFileParam", "STR");

                num = 1;
                
                var centersArray = kp.Channels.Centers.ToArray();
                
                foreach (var dev2 in linkedAgentsDevices)
                {
                    var agent = dev2.Key;

                    Meter device = agent.Device as Meter;
                    if (device == null || !device.UseTaskIU()) continue;

                    var nameDevice = device.IED.OpcPrintName;
                    if (string.IsNullOrWhiteSpace(nameDevice))
                    {
                        nameDevice = device.Name;
                    }
                    else
                    {
                        if (nameDevice.EndsWith("$")) nameDevice = string.Format("{0}_{1:D3}", nameDevice.TrimEnd('$'), device.IED.ID_IED);
                    }

                    // Inputs are chosen here by Activity, while the data files used ForSettings;
                    // the unique-settings test below uses this set.
                    var inputs = device.InputOutputs().Where(io => io.Activity).OrderBy(io => io.Pinnum).ToArray();

                    if (device.UseTelemechanicsIU())
                    {
                        var inputsWithUniqSetsAnalogs = inputs.OfType<IuAnalogInput>().Where(io => io.UniqueSets).ToArray();
                        var inputsWithUniqSetsDiscrete = inputs.OfType<IuDiscreteInput>().Where(io => io.UniqueSets).ToArray();
                        var inputsWithUniqSetsDts = inputs.OfType<IuInputDTS>().Where(io => io.UniqueSets).ToArray();
                        var inputsWithUniqSetsTkCmd = inputs.OfType<IuOutputTU>().Where(io => io.UniqueSets).ToArray();
                        var inputsWithUniqSetsDtkCmd = inputs.OfType<IuOutputDTU>().Where(io => io.UniqueSets).ToArray();
                        var inputsWithUniqSetsState = inputs.OfType<IuState>().Where(io => io.UniqueSets).ToArray();

                        if (inputsWithUniqSetsAnalogs.Any() || inputsWithUniqSetsState.Any() || inputsWithUniqSetsDiscrete.Any() || inputsWithUniqSetsDts.Any() || inputsWithUniqSetsTkCmd.Any() || inputsWithUniqSetsDtkCmd.Any())
                        {
                            // A row is written for every center, whether or not FromModel saved an
                            // override file for it.
                            foreach (var channel in centersArray)
                            {
                                var numChannel = (short)channel.NumberSection;
                                // For center 3 and ID 12 the name is "3iu_12", the base of
                                // "3iu_12.1.csv".
                                var fileNameWithSetUnic = string.Format("{0}iu_{1}", numChannel, agent.ID_IED);

                                _csv.SetCellValue(num, "DevID", agent.ID_IED);
                                _csv.SetCellValue(num, "CenterID", (int)numChannel);
                                _csv.SetCellValue(num, "Title", nameDevice);
                                _csv.SetCellValue(num, "Description", device.Name);
                                _csv.SetCellValue(num, "DevFileParam", fileNameWithSetUnic);

                                num++;

                            }
                        }
                    }

                    // num is advanced again after each device, which leaves an empty row between
                    // devices in c.devs.
                    num++;
                }

                // c.devs is the last file added directly; the buffered data files follow.
                SaveFile("c.devs.1.csv", package);

                // Запись файлов данных c уникальными уставками
                foreach (var d in _saveFilesDataCsv)
                {
                    package.AddFile(Path.GetFileName(d.Key), d.Value);
                }

                if (!dev.IsNullOrEmpty())
                {
                    foreach (var agentMeter in dev)
                    {
                        // The handlers attached at the start are removed after all files are in
                        // the package.
                        agentMeter.Device.ChangedPinnumOfMeasurement -= Device_ChangedPinnumOfMeasurement;
                    }
                }
            }
            else
            {
                //chans
                _csv.Clear();
                // The buffer is cleared, and both files are written as zero-length byte arrays.
                SaveEmptyFile("chans.1.csv", package);
                //Devices
                SaveEmptyFile("devs.1.csv", package);
            }
            // The converter's cache is emptied on both branches.
            _converter.ClearCache();
            _logger.Trace("Завершение обработки: Файлов всего={0} Затрачено={1} мс", package.CountFiles(), swTotal.ElapsedMilliseconds);
            // The method returns true whenever it finishes; failures surface only as exceptions
            // from the calls above.
            return true;
        }

        /// <summary>
        /// Attached to fixed-address meters while FromModel runs; the problem text is added to the
        /// meter's own controller.
        /// </summary>
        private void Device_ChangedPinnumOfMeasurement(object sender, PropertyBaseChangedEventArg e)
        {
            var device = sender as Meter;
            if (device != null)
            {
                string errorr = string.Format(
                    "Для устройства {0}, сформированного ранее плагином, были изменены номера входов некоторых измерений",
                    device.NameView);
                device.Controller.AddCustomProblem(errorr);
            }
        }

        /// <summary>
        /// Получить хаилхид и хиадр с учетом дубликатов (если хиадр имеет вид [65530, номер строки увеличенный на сто] или имеет вид "65530|номер строки увеличенный на сто" и т.д.)
        /// </summary>
        /// <param name="iuOuts"></param>
        /// <returns></returns>
        private Dictionary<string, List<InputOutput>> GetAdrHiadrInputsWithDublicates(IEnumerable<InputOutput> iuOuts)
        {
            // Keys are address strings; each list holds the distinct inputs that use that address.
            var result = new Dictionary<string, List<InputOutput>>();
            foreach (var iuOut in iuOuts)
            {
                // Groups inputs by every address form they have and keeps only the addresses
                // shared by two or more inputs; the title is then used to choose among them.
                var initialHiadr = _converter.GetHiadrAdr(iuOut.Object.Get<string>(PropertyType.BMRZ_Addresses, string.Empty), iuOut.Name);
                // An empty or blank address is never used as a key.
                if (!string.IsNullOrWhiteSpace(initialHiadr))
                {   //основной способ задать хаилхид адрес
                    List<InputOutput> listIouts;
                    if (result.TryGetValue(initialHiadr, out listIouts))
                    {
                        if (!listIouts.Contains(iuOut))
                        {
                            listIouts.Add(iuOut);
                        }
                    }
                    else
                    {
                        result[initialHiadr] = new List<InputOutput> { iuOut };
                    }
                }
                // The pair halves and their converted forms also become keys, so one input can
                // appear under several keys besides its initial one.
                foreach (var hiAdr in GetAllAdrHiadr(iuOut))
                {
                    if (!string.IsNullOrWhiteSpace(hiAdr))
                    {
                        List<InputOutput> listIouts;
                        if (result.TryGetValue(hiAdr, out listIouts))
                        {
                            if (!listIouts.Contains(iuOut))
                            {
                                listIouts.Add(iuOut);
                            }
                        }
                        else
                        {
                            result[hiAdr] = new List<InputOutput> { iuOut };
                        }
                    }
                }
            }
            // An empty map is returned at once.
            if(result.IsNullOrEmpty())
            {
                return result;
            }
            // Keys are collected first and removed after the loop, so the dictionary is not
            // modified while it is being enumerated.
            var forRemove = new Stack<string>();
            foreach (var adrData in result)
            {
                // Addresses that belong to a single input are dropped, so only the duplicates are
                // left.
                if(adrData.Value.IsNullOrEmpty() || adrData.Value.Count == 1)
                {
                    forRemove.Push(adrData.Key);
                }
            }
            // Example: inputs A and B both at "10|5" stay as one entry with two inputs, while C
            // alone at "10|6" is removed.
            foreach (var key in forRemove)
            {
                result.Remove(key);
            }
            return result;
        }

        /// <summary>
        /// Получить хаилхид и хиадр (если хиадр имеет вид [65530, номер строки увеличенный на сто] или имеет вид "65530|номер строки увеличенный на сто" и т.д.)
        /// </summary>
        private Dictionary<string, InputOutput> GetAdrHiadrInputs(IEnumerable<InputOutput> iuOuts)
        {
            // When two inputs share an address, the one met later wins.
            var adrHiadrDev = new Dictionary<string, InputOutput>();
            // Builds the same keys as GetAdrHiadrInputsWithDublicates but maps each key to a
            // single input.
            foreach (var iuOut in iuOuts)
            {
                var initialHiadr = _converter.GetHiadrAdr(iuOut.Object.Get<string>(PropertyType.BMRZ_Addresses, string.Empty), iuOut.Name);
                if (!string.IsNullOrWhiteSpace(initialHiadr))
                {//основной способ задать хаилхид адрес
                    adrHiadrDev[initialHiadr] = iuOut;
                }
                foreach (var hiAdr in GetAllAdrHiadr(iuOut))
                {
                    if (!string.IsNullOrWhiteSpace(hiAdr))
                    {
                        adrHiadrDev[hiAdr] = iuOut;
                    }
                }
            }
            return adrHiadrDev;
        }

        /// <summary>
        /// Подготавливает калькулятор коэффициентов с введенными константами устройства
        /// </summary>
        /// <param name="device">Устройство</param>
        private void SetupCalculator(Meter device)
        {
            // Ku and Ki start from the device's configured values; Constants entries of the same
            // name replace them.
            var constantsParams = new Dictionary<string, object>
                                  {
                                      {"Ku", device.KU_CFG}, {"Ki", device.KI_CFG}
                                  };
            var constants = device.Constants;
            if (!string.IsNullOrWhiteSpace(constants))
            {
                foreach (var element in constants.Split('|'))
                {
                    // Example: "A=2|B=x|C" adds A as 2, skips B because its value does not parse,
                    // and skips C because it has no '='.
                    var param = element.Split('=');
                    double doubleParam;
                    // Constants have the form "name=value|name=value"; pairs whose value does not
                    // parse are skipped, and Ku/Ki can be overridden by the same names.
                    if (param.Count() > 1 && double.TryParse(param[1], out doubleParam))
                    {
                        constantsParams[param[0]] = doubleParam;
                    }
                }
            }
            // The calculator keeps these parameters until the next SetupCalculator call.
            _calc.SetMeterParameters(constantsParams);
        }

        /// <summary>
        /// Получает упрощённую моедль оборудования. Для старых выгрузок если программа не может распознать устройство, но в list_types_can.1.csv или devs.1.csv есть опознавательные коды, то программа предполагает, что это возможно МТЗ и при его активации будет обработка как в версии <2.2.0.
        /// </summary>
        /// <param name="iedDevices">Модель оборудования</param>
        /// <returns>Список упрощённых моделей оборудования.</returns>
        public static IList<InfoDevice> ToInfoDevice(IList<InfoIED> iedDevices)
        {
            // Templates are loaded once and reused for every record.
            var templatesDevice = Melnoro.Model.KP.ExtensionsModel.TemplatesMeters(Melnoro.Model.KP.ExtensionsModel.AddressSpace()).ToArray();
            // Заполняем кусты
            return iedDevices.Select(ied =>
                                     {

                                         // Template lookup order: CSV template with type and
                                         // modification, then the template derived from type and
                                         // modification, then the CSV template alone.
                                         IObjectBase templateDevice = Melnoro.Model.KP.ExtensionsModel.TemplateIUByTypeMeter(templatesDevice, ied.TemplateCsv, ied.DevType, ied.DevMod);

                                         //для сетов формата версии <=2.1.12 в файлах 6010 было УФТЗ_4.5, а в архиве УФТЗ45_УФТЗ4-5
                                         if (templateDevice == null)
                                         {
                                             templateDevice = Melnoro.Model.KP.ExtensionsModel.TemplateIUByTypeMeter(templatesDevice, TemplatesDevice.TemplateCsvByTypeIu(ied.DevType, ied.DevMod), ied.DevType, ied.DevMod);
                                         }

                                         //для сетов формата версии <3.0.22 в файлах 6010 было СИЗ21_15_21 а в архиве СИЗ-21. Аналогично для некоторых других устройств.
                                         if (templateDevice == null)
                                         {
                                             templateDevice = templatesDevice.TemplateIUByTemplateCsv(ied.TemplateCsv);
                                         }
                                         // TemplateDevice stays null when all three lookups fail.
                                         var device = new InfoDevice();
                                         device.Ied = ied;
                                         device.TemplateCsv = ied.TemplateCsv;
                                         device.TemplateDevice = templateDevice;
                                         return device;
                                     }
                ).ToList();
        }

        /// <summary>
        /// Загрузить устройство из сета в модель.
        /// </summary>
        /// <param name="kp">КП</param>
        /// <param name="package">Упаковка csv файлов.</param>
        /// <param name="selectDevice">Конфиг устройства</param>
        /// <param name="iedAgents">Агенты загруженных устройств</param>
        /// <returns>Устройство прочитано</returns>
        public bool LoadDevice(Controller kp, IPackage package, InfoDevice selectDevice, ref Dictionary<InfoDevice, AgentDevice> iedAgents)
        {
            // The map is created here when the caller passes null, and the caller receives it
            // through ref.
            if (iedAgents == null)
            {
                iedAgents = new Dictionary<InfoDevice, AgentDevice>();
            }
            // Version_07xx_09xx has six dispatch centers, every other software type has eight;
            // this is the range of center numbers scanned for override files.
            var centersCount = kp.SoftwareType == KP_Software.Version_07xx_09xx ? 6 : 8;
            // Everything below is inside one try, so an exception from any step gives false and a
            // controller problem instead of leaving the method.
            try
            {
                var infoIed = selectDevice.Ied;
                if (infoIed == null)
                {
                    // A record without an InfoIED is rejected without logging.
                    return false;
                }
                var templateCsv = selectDevice.TemplateCsv;
                var loadedTemplateCsv = selectDevice.LoadedTemplateCsv;
                // The agent and its device are created from the template with the last argument
                // false; a result that is not an AgentMeter with a Meter device is logged and
                // rejected.
                var agentDevice = TemplatesDevice.CreateTemplateDevice(kp, selectDevice, false);
                var agent = agentDevice as AgentMeter;
                if (agent == null)
                {
                    _logger.Error("Неизвестный тип устройства: " + templateCsv);
                    return false;
                }
                var device = agentDevice.Device as Meter;
                if (device == null)
                {
                    _logger.Error("Устройство не создано: " + templateCsv);
                    return false;
                }
                device.IED.TemplateCsv = templateCsv;
                device.IED.LoadedTemplateCsv = loadedTemplateCsv;

                selectDevice.RegistrateAgent(agent);
                // When the row has no description, the OPC title is used with a trailing '$'
                // removed.
                agent.Name = string.IsNullOrWhiteSpace(infoIed.Name) ? infoIed.NameOPC.TrimEnd('$') : infoIed.Name;
                // ID, address and ComID from the devs row are copied onto the agent and device
                // before the data file is read.
                agent.ID_IED = infoIed.ID_IED;
                agentDevice.Device.DeviceAddressParameter?.SetValue(infoIed.DevAdr);
                // The calculator must hold this device's parameters before GetFileInfoMeter or
                // GetFileInfoUnknownMeter scales apertures by the coefficient.
                SetupCalculator(device);
                // The devs ComID becomes the device number, and ToModel later matches chans rows
                // against the same ComID.
                device.Number = infoIed.ComID;
                device.DeviceAddress = infoIed.DevAdr;
                // On CEE devices the telemechanics flag is left as it is.
                if (!device.UseTelemechanicsCEE())
                {
                    device.UseTelemechanics = infoIed.Active;
                }

                // The options from the file come first and the device's existing options are
                // merged into them; "debug" is turned into the log flag and left out of the stored
                // options string.
                var devOptions = new DevOptions(infoIed.DevOptions);
                devOptions.AddOptions(device.IED.Options);
                device.LogTelemechanics = devOptions.GetBool("debug");
                device.IED.Options = devOptions.GetStringSkip("debug");
                device.IED.SequenceWords = devOptions.GetBool("ChangeWordsOrder");
                device.IED.SequenceBytes = devOptions.GetBool("ChangeBytesOrder");
                device.IED.SelectExecution = devOptions.GetBool("SelectBeforeExecute");
                var directEventsTransfer = devOptions.GetUInteger("DirectEventsTransfer");
                // A stored value of 2 gives true; a missing entry uses DefaultDirectEventsTransfer
                // and gives false.
                device.IED.EventsTransfer = (directEventsTransfer ?? DefaultDirectEventsTransfer) != 0;
                var ioaSize = devOptions.GetInteger("IoaSize");
                if (ioaSize.HasValue)
                {
                    device.IoaSize = ioaSize.Value;
                }
                device.IED.EventPollInterval = infoIed.EventPollPeriod;
                // DevPass has already been swapped for the template default in LoadInfoDevices
                // when it matched the default.
                device.Password = infoIed.DevPass;
                device.SetCorrectTimeFromValue(infoIed.CorrectTime);
                var agentMeter = device.Agent as AgentMeter;
                if (agentMeter != null)
                {
                    agentMeter.FixAddresses = infoIed.FixAddresses;
                }
                // Both ratios are parsed with a fallback to the defaults, so a bad 862 or 863 cell
                // does not stop the load.
                SafeSetKoefs(device.Properties.KU_Numerator, device.Properties.KU_Denominator, infoIed.Ku, _defaultKu);
                SafeSetKoefs(device.Properties.KI_Numerator, device.Properties.KI_Denominator, infoIed.Ki, _defaultKi);

                var fileName = infoIed.DevFileParam;
                // DevFileParam, as LoadInfoDevices builds it, already carries the ".1.csv"
                // extension.
                var fileData = package.GetFile(fileName);
                // Файл устройства может ссылаться на файл с настройками другого устройства
                var linkMatch = Regex.Match(Encoding.GetEncoding(1251).GetString(fileData), RegExpLinkDeviceSettingsFile);
                // Example: a file whose text contains #include "iu_5" is replaced by "iu_5.1.csv";
                // the per-center files below are still looked up by the original DevFileParam.
                if (linkMatch.Success && linkMatch.Groups.Count == 2)
                {
                    var linkedFileName = string.Format("{0}.1.csv", linkMatch.Groups[1].Value);
                    _logger.Info("Загрузка файла {0} => {1}", fileName, linkedFileName);
                    fileName = linkedFileName;
                    fileData = package.GetFile(fileName);
                }
                else
                {
                    _logger.Info("Загрузка файла {0}", fileName);
                }
                // A file that fails to parse is logged and the device is reported as not read.
                if (!_csv.FromArray(fileData))
                {
                    // A file that cannot be parsed stops the load before any input is changed.
                    _logger.Error("Ошибка загрузки файла: " + fileName);
                    return false;
                }

                // The station type is forced to ASDU while the inputs are being read, and
                // restored at the end unless the file held settings and the device row is active.
                var typeStation = device.TypeStation;
                device.TypeStation = TypeStation.ASDU;
                // This list is shortened while center files are read, so at the end it holds the
                // inputs that never appeared in any center file.
                var inputsOutputs = agent.InputOutputs().ToList();
                // Every input starts inactive with no centers, and only rows found in the device
                // file switch them back on.
                foreach (var io in inputsOutputs)
                {
                    io.Activity = false;
                    io.MaskCenters = 0;
                }

                bool haveAnyParamsDevice = false;
                // Devices with an XML template have their existing inputs updated; the others get
                // plain inputs created or removed to match the file rows.
                if (selectDevice.HaveTemplateXmlDevice)
                {
                    GetFileInfoMeter(agentDevice, infoIed, out haveAnyParamsDevice);
                }
                else
                {
                    // For a device without an XML template, the identity fields come straight from
                    // the devs row and the XML template name is cleared.
                    device.IED.OpcPrintName = infoIed.NameOPC;
                    device.IED.TypeBMRZ = infoIed.DevType;
                    device.IED.ModificationIU = infoIed.DevMod;
                    device.IED.TemplateCsv = templateCsv;
                    device.IED.LoadedTemplateCsv = loadedTemplateCsv;
                    device.IED.TemplateXml = string.Empty;
                    GetFileInfoUnknownMeter(agentDevice, infoIed, out haveAnyParamsDevice);
                }
                device.TypeStation = haveAnyParamsDevice && infoIed.Active ? TypeStation.ASDU : typeStation;

                var rsChannel = agent.Channel as ChannelIU_RS;
                // Delays from the file apply only to a serial channel, and only when both are
                // non-negative; the larger of the two becomes the single common delay.
                if (rsChannel != null && infoIed.DelayTx >= 0 && infoIed.DelayRx >= 0)
                {
                    // Example: Tx 20 and Rx 40 give a common delay of 40; -1 in either leaves the
                    // channel delay unchanged.
                    rsChannel.DelayTxRx = Math.Max(infoIed.DelayTx, infoIed.DelayRx);
                }
                // The agent is recorded before the per-center step, so ToModel applies chans
                // settings to it even when a center file has problems.
                iedAgents[selectDevice] = agentDevice;

                _logger.Info("Загружаем раздельные уставки для " + agent.NameView);
                // Центры, для которых у входа нет раздельных уставок
                var centersWithoutSets = new Dictionary<InputOutput, HashSet<int>>();
                // Per-center override files are named "<center><DevFileParam>", for example
                // "2iu_7.1.csv" for center 2 of device 7; a center with no such file is skipped.
                for (short center = 0; center < centersCount; center++)
                {
                    // Example: center 2 and DevFileParam "iu_7.1.csv" give "2iu_7.1.csv"; a
                    // missing or unreadable file is skipped.
                    if (!_csv.FromArray(package.GetFile(center.ToString() + infoIed.DevFileParam))) continue;

                    for (var row = 1; row <= _csv.CountRows(); row++)
                    {
                        var number = _csv.GetCellValue(row, "Number", 0);
                        // Only pin numbers 30 to 19999 are inputs that can carry per-center
                        // settings; service rows outside that range are ignored.
                        if (number < 30 || number >= 20000) continue;

                        var input = device.InputByPinnum(number);
                        // Pins with no matching input in the device are ignored.
                        if (input == null) continue;

                        try
                        {
                            // An input counts as having unique settings once it appears in any
                            // center file; taking it out of the list means only the inputs never
                            // seen get their UniqueSets flag cleared later.
                            if (inputsOutputs.Contains(input))
                            {
                                input.UniqueSets = true;
                                inputsOutputs.Remove(input);
                            }

                            HashSet<int> centers;
                            // Example with eight centers: an input first found in center 2 starts
                            // with {0,1,3,4,5,6,7}; finding it again in center 5 leaves
                            // {0,1,3,4,6,7}.
                            if (centersWithoutSets.TryGetValue(input, out centers))
                            {
                                // An input keeps, in this set, the centers it has no override row
                                // for; each center file that lists it removes that center from the
                                // set.
                                centers.Remove(center);
                            }
                            else
                            {
                                // The first time an input is met, its set starts as every center
                                // except the current one.
                                centers = new HashSet<int>();
                                for (int otherCenter = 0; otherCenter < centersCount; otherCenter++)
                                {
                                    if (otherCenter != center)
                                    {
                                        centers.Add(otherCenter);
                                    }
                                }
                                centersWithoutSets[input] = centers;
                            }

                            var analog = input as IuAnalogInput;
                            if (analog != null)
                            {
                                // An analog input without an entry for this center skips the row;
                                // the center was already taken out of its set above.
                                var centerInput = analog[center];
                                if (centerInput == null) continue;

                                var prop = centerInput.Properties;
                                // A missing IzmPeriod gives 0 for this center.
                                centerInput.PeriodMeasure = _csv.GetCellValue(row, "IzmPeriod", 0);
                                // Empty strings are passed for absent threshold and aperture
                                // cells; GetDoubleOrNull receives the raw cell text.
                                prop.Threshold1.GetDoubleOrNull(_csv.GetCellValue(row, "TH1", string.Empty));
                                prop.Threshold2.GetDoubleOrNull(_csv.GetCellValue(row, "TH2", string.Empty));
                                prop.Threshold3.GetDoubleOrNull(_csv.GetCellValue(row, "TH3", string.Empty));
                                prop.Threshold4.GetDoubleOrNull(_csv.GetCellValue(row, "TH4", string.Empty));
                                var apertVal = _csv.GetCellValue(row, "ApertVal", string.Empty);
                                // The per-center aperture is read as stored, without the
                                // coefficient scaling applied to the main data file.
                                prop.ApertVal.GetDoubleOrNull(apertVal);
                            }
                            else
                            {
                                var inOut = input as IuInOutBase;
                                if (inOut != null)
                                {
                                    // Non-analog inputs carry only a per-center measure period.
                                    var centerInOut = inOut[center];
                                    if (centerInOut != null)
                                    {
                                        centerInOut.PeriodMeasure = _csv.GetCellValue(row, "IzmPeriod", 0);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failing row is logged with the <<UserWarnings>> marker, and
                            // loading goes on with the next row.
                            var message = "[" + agent.NameView + "]: При загрузке параметра " + input.Name + " возникла проблема: " + e.Message;
                            _logger.Error("<<UserWarnings>> " + message);
                        }
                    }
                }

                foreach (var io in inputsOutputs)
                {
                    io.UniqueSets = false;
                }

                // Centers left in the set fall back to the input's own measurement period, and
                // their thresholds and aperture are cleared so that no values remain from an
                // earlier configuration.
                foreach (var inputCenters in centersWithoutSets)
                {
                    // Each input here had at least one center-file row; the centers still in its
                    // set are reset below.
                    var input = inputCenters.Key;
                    try
                    {
                        var analog = input as IuAnalogInput;
                        if (analog != null)
                        {
                            foreach (var center in inputCenters.Value)
                            {
                                var centerInput = analog[(short)center];
                                if (centerInput != null)
                                {
                                    var prop = centerInput.Properties;
                                    // Example: an analog input with PeriodMeasure 60 found only in
                                    // center 2 gets 60 and empty thresholds and aperture for every
                                    // other center.
                                    centerInput.PeriodMeasure = analog.PeriodMeasure;
                                    prop.Threshold1.Value = null;
                                    prop.Threshold2.Value = null;
                                    prop.Threshold3.Value = null;
                                    prop.Threshold4.Value = null;
                                    prop.ApertVal.Value = null;
                                }
                            }
                        }
                        else
                        {
                            var inOut = input as IuInOutBase;
                            if (inOut != null)
                            {
                                foreach (var center in inputCenters.Value)
                                {
                                    // Each non-analog center fallback waits 100 ms, so the time
                                    // this takes grows with both the number of inputs and the
                                    // number of centers.
                                    System.Threading.Thread.Sleep(100);
                                    var centerInOut = inOut[(short)center];
                                    if (centerInOut != null)
                                    {
                                        centerInOut.PeriodMeasure = inOut.PeriodMeasure;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        var message = "[" + agent.NameView + "]: При загрузке параметра " + input.Name + " возникла проблема: " + e.Message;
                        _logger.Error("<<UserWarnings>> " + message);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while building the device is logged and reported as a controller
                // problem, and the result is false; ToModel still goes on to the next device.
                _logger.Error(string.Format("Устройство '{0}' не прочитано: ID={1} Тип={2} Стек={3}", selectDevice.Name, selectDevice.Ied?.ID_IED, selectDevice.TemplateCsv, e.Message));
                // The problem is added with false as its second argument.
                kp.AddProblem("Устройство '" + selectDevice.Name + "' не прочитано", false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Сохранить настройки оборудования в модель.
        /// </summary>
        /// <param name="kp">КП</param>
        /// <param name="package">Упаковка csv файлов.</param>
        /// <param name="devices">Конфиг устройств</param>
        /// <returns></returns>
        public bool ToModel(Controller kp, IPackage package, ICollection<InfoDevice> devices)
        {
            // ToModel returns true only when there is at least one device to load; an empty list
            // is reported as false.
            var isNoProblems = false;
            // Logs the record count before anything changes.
            _logger.Trace("Начало обработки: Устройств всего={0}", devices.Count);

            if (devices.Any())
            {
                var coll = kp.IU.AllDevices().OfType<Meter>().ToArray();
                // All meters are reset first: telemetry is switched off (except on CEE devices)
                // and the station type goes back to SOEI, so devices missing from the package stay
                // off.
                foreach (var device in coll)
                {
                    if (!device.UseTelemechanicsCEE()) device.UseTelemechanics = false;
                    device.TypeStation = TypeStation.ASDU;
                }
                // Filled by LoadDevice with each record that produced an agent; the chans pass
                // uses it to find those agents.
                var devicesByAgents = new Dictionary<InfoDevice, AgentDevice>();

                // Records without an InfoIED are neither loaded nor passed on for template
                // preparation.
                var devicesFile = devices.Where(d => d.Ied != null).ToArray();
                var templatesCsv = devicesFile?.Select(d => d.TemplateCsv);

                if (devicesFile.Any())
                {
                    // Only the first record's template file name is checked, while
                    // PrepareTemplatesCsv gets the CSV templates of all records with an InfoIED.
                    var iedDeviceFirst = devicesFile.FirstOrDefault();
                    if (iedDeviceFirst?.TemplateDevice != null)
                    {
                        var filenameDevice = iedDeviceFirst.TemplateDevice.GetFilename();
                        if (filenameDevice.IsTemplateDevice())
                        {
                            // Убираем лишние файлы устройств.
                            ExtensionsModel.PrepareTemplatesCsv(filenameDevice, templatesCsv);
                        }
                    }
                }

                foreach (var d in devicesFile)
                {
                    // The result of LoadDevice is not checked; a record that fails to load has no
                    // agent in the map and is passed over in the chans pass.
                    LoadDevice(kp, package, d, ref devicesByAgents);
                }

                // Set when an active chans row with a matching record uses CAN1 or CAN2; both
                // interfaces are switched on or off after all rows.
                var haveDevPcDbUstanovka = false;
                var haveDevControllerDbUstanovka = false;

                if (_csv.FromArray(package.GetFile("chans.1.csv")))
                {
                    for (var row = 1; row <= _csv.CountRows(); row++)
                    {
                        // Chans rows are matched to records by ComID, including records whose
                        // device failed to load, which the agent lookup below then skips.
                        var comId = _csv.GetCellValue(row, "ComID", 0);
                        // A channel row is applied only to devices whose ComID matches it; rows
                        // with no matching device are skipped.
                        var devsCom = devices.Where(e => e.Ied?.ComID == comId).ToArray();
                        if (!devsCom.Any()) continue;

                        // Defaults: active, 9600 baud, no lock, answer period 0, 2 retries and
                        // reserve kind 0.
                        var active = _csv.GetCellValue(row, "Active", true);
                        var baud = _csv.GetCellValue(row, "ComBaud", 9600);
                        var useLock = _csv.GetCellValue(row, "UseLock", false);
                        var ansPeriod = _csv.GetCellValue(row, "DevAnsPeriod", 0);
                        var retries = _csv.GetCellValue(row, "DevRetries", 2);
                        var secondPortKind = (TypeReserveIED)_csv.GetCellValue(row, "SecondPortKind", 0);
                        byte dataBits = 8;
                        string parity = "N";
                        var stopBits = 1;

                        var comset = _csv.GetCellValue(row, "ComSet", string.Empty);
                        // Задаём параметры порта если заданы
                        if (!string.IsNullOrEmpty(comset) && comset.Length >= 3)
                        {
                            // Example: "8E1" gives 8 data bits, parity "E" and 1 stop bit, and
                            // "9N1" gives 8 data bits because 9 is out of range. A non-digit first
                            // or third character makes the parse throw, and this method does not
                            // catch it.
                            dataBits = byte.Parse(comset[0].ToString());
                            if (dataBits < 5 || dataBits > 8)
                            {
                                dataBits = 8;
                            }
                            parity = comset[1].ToString();
                            stopBits = int.Parse(comset[2].ToString());
                        }

                        // The primary interface is rebuilt from the type and number codes, with
                        // the same LAN correction as in LoadInfoDevices.
                        var typeComPort = _csv.GetCellValue(row, "ComType", 0);
                        var numComPort = _csv.GetCellValue(row, "ComNum", 0);

                        var selectInterface = CorrectingInterface(_csv.GetInterface(typeComPort, numComPort), kp);

                        // The setup and IPR CAN interfaces are switched on only when an active
                        // channel row uses them, and switched off otherwise.
                        if (active)
                        {
                            if (selectInterface == KP_Interface.CAN1)
                            {
                                haveDevPcDbUstanovka = true;
                            }
                            else if (selectInterface == KP_Interface.CAN2)
                            {
                                haveDevControllerDbUstanovka = true;
                            }
                        }
                        // ComTypeRes and ComNumRes default to 0, so a row without reserve columns
                        // still gives GetInterface(0, 0).
                        var typeComPortR = _csv.GetCellValue(row, "ComTypeRes", 0);
                        var numComPortR = _csv.GetCellValue(row, "ComNumRes", 0);
                        var selectInterfaceR = CorrectingInterface(_csv.GetInterface(typeComPortR, numComPortR), kp);

                        foreach (var ie in devsCom)
                        {
                            // Only records whose LoadDevice produced an AgentMeter are updated.
                            if (devicesByAgents != null && devicesByAgents.TryGetValue(ie, out AgentDevice agentdevice) && agentdevice is AgentMeter agent)
                            {
                                Meter device = agent.Device as Meter;
                                if (device != null)
                                {
                                    // Devices named in a chans row have telemechanics switched on
                                    // again after the reset at the start.
                                    device.UseTelemechanics = true;
                                }

                                if (ie.Ied.DeviceReserve > 0)
                                {
                                    // The reserve agent is looked up by template and the reserve
                                    // ID first, and a new agent is created on the reserve
                                    // interface only when none is found.
                                    AgentMeter agentReserve = kp.IU.MeterByTemplateCsvAndIdIed(device.TemplateCsvUpper, ie.Ied.DeviceReserve);
                                    // The reserve agent is searched by the primary device's
                                    // upper-cased template and the reserve ID.
                                    if (agentReserve == null)
                                    {
                                        // The reserve agent is created from the primary agent on
                                        // the interface that InterfaceByIndex returns for the
                                        // reserve interface; the cast gives null when the result
                                        // is not an AgentMeter.
                                        agentReserve = ServiceLocator.Current.GetInstance<Workspace>().CreateAgent(agent, kp.InterfaceByIndex(selectInterfaceR)) as AgentMeter;
                                    }
                                    else
                                    {
                                        //Номера для обычных и векторных каналов обычно не должны пересечься. Т.к. устройства которые могут быть в векторном канале обычно не могут быть в обычном канале и наоборот. Но если все-таки мы усанавливаем устройство с векторного канала в обычный? то надо поменять соотвествующие настроечные поля. И наоборот.
                                        var fromGroupSelectInterfaceR = selectInterfaceR.Group();
                                        // Because of this condition, the interface is reassigned
                                        // unless the group is the RZA terminal group and the group
                                        // the agent already has is that same group.
                                        if (fromGroupSelectInterfaceR != ExtensionsKP.Group(KP_Interface.Ethernet) || fromGroupSelectInterfaceR != agentReserve.SelectInterface.Group())
                                        {
                                            agentReserve.SelectInterface = selectInterfaceR;
                                        }
                                    }

                                    // A found or created reserve agent gets the reserve ID and the
                                    // same serial, baud, timeout, retry and reserve-kind settings
                                    // as the primary.
                                    if (agentReserve != null)
                                    {
                                        agentReserve.ID_IED = ie.Ied.DeviceReserve;
                                        var chanIuAgentReserve = agentReserve.Channel as ChannelIU;
                                        if (chanIuAgentReserve != null)
                                        {
                                            // UID is set to the chans ComID on the reserve
                                            // channel, as it is on the primary below.
                                            chanIuAgentReserve.UID = comId;
                                            chanIuAgentReserve.DataBits = dataBits;
                                            chanIuAgentReserve.Parity = parity;
                                            chanIuAgentReserve.StopBits = stopBits;
                                            chanIuAgentReserve.Baudrate = baud;
                                            // An answer period of 0 keeps the channel's current
                                            // timeout.
                                            if (ansPeriod > 0) chanIuAgentReserve.TimeOut = ansPeriod;
                                            chanIuAgentReserve.CommandRepeat = retries;

                                            chanIuAgentReserve.TypeReserve = secondPortKind;

                                            // On a CAN interface the interface's own baud rate is
                                            // also set.
                                            var interfCan = agentReserve.Interface as InterfaceCAN;
                                            if (interfCan != null)
                                            {
                                                interfCan.Baudrate = baud;
                                            }
                                        }
                                    }
                                }

                                var fromGroupSelectInterface = selectInterface.Group();
                                // The same rule as for the reserve: the interface is switched
                                // unless both the new group and the current group are the RZA
                                // terminal group.
                                if (fromGroupSelectInterface != ExtensionsKP.Group(KP_Interface.Ethernet) ||
                                    fromGroupSelectInterface != ExtensionsKP.Group(agent.SelectInterface))
                                {
                                    agent.SelectInterface = selectInterface;
                                }
                                // The primary channel receives the same serial, baud, timeout,
                                // retry and reserve-kind settings as the reserve above.
                                var channelIU = agent.Channel as ChannelIU;
                                if (channelIU != null)
                                {
                                    channelIU.UID = comId;
                                    channelIU.DataBits = dataBits;
                                    channelIU.Parity = parity;
                                    channelIU.StopBits = stopBits;
                                    channelIU.Baudrate = baud;
                                    if (ansPeriod > 0) channelIU.TimeOut = ansPeriod;
                                    channelIU.CommandRepeat = retries;
                                    channelIU.TypeReserve = secondPortKind;

                                    var interfCan = agent.Interface as InterfaceCAN;
                                    if (interfCan != null)
                                    {
                                        interfCan.Baudrate = baud;
                                    }

                                    // The agent's second channel takes the reserve interface, then
                                    // the lock flag if it is serial, or the reserve IP and port if
                                    // it is LAN.
                                    var secondChannel = agent.SecondAgentChannel;
                                    if (secondChannel != null)
                                    {
                                        secondChannel.SelectInterface = selectInterfaceR;
                                        var rsChannelReserve = secondChannel.Channel as ChannelIU_RS;
                                        if (rsChannelReserve != null)
                                        {
                                            rsChannelReserve.CheckBusyChannel = useLock;
                                        }
                                        else
                                        {
                                            var lanChannelReserve = secondChannel.Channel as ChannelIU_LAN;
                                            if (lanChannelReserve != null)
                                            {
                                                GetIpAndPort(lanChannelReserve, _csv.GetCellValue(row, "MoxaIPRes", string.Empty));
                                            }
                                        }
                                    }
                                    var rsChannel = agent.Channel as ChannelIU_RS;
                                    if (rsChannel != null)
                                    {
                                        // UseLock applies to a serial primary channel; a LAN
                                        // primary gets its IP and port from the address column
                                        // instead.
                                        rsChannel.CheckBusyChannel = useLock;
                                    }
                                    else
                                    {
                                        var lanChannel = agent.Channel as ChannelIU_LAN;
                                        if (lanChannel != null)
                                        {
                                            GetIpAndPort(lanChannel, _csv.GetCellValue(row, "MoxaIP", string.Empty));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // CAN1 and CAN2 are enabled only when some active chans row with a matching record
                // used them, and disabled otherwise.
                var interfaceSetup = kp.InterfaceByIndex(KP_Interface.CAN1) as InterfaceCAN;
                if (interfaceSetup != null)
                {
                    interfaceSetup.Activity = haveDevPcDbUstanovka;
                }
                var interfaceIpr = kp.InterfaceByIndex(KP_Interface.CAN2) as InterfaceCAN;
                if (interfaceIpr != null)
                {
                    interfaceIpr.Activity = haveDevControllerDbUstanovka;
                }

                // Reached whenever at least one record was given; failures inside LoadDevice do
                // not change it.
                isNoProblems = true;
            }
            _logger.Trace("Завершение обработки: Результат={0}", isNoProblems);
            return isNoProblems;
        }

        /// <summary>
        /// Корректирует интерфейс в соответствии с его соответствием параметрам КП.
        /// </summary>
        /// <param name="selectInterface">Выбранный интерфейс</param>
        /// <param name="kp"></param>
        /// <returns></returns>
        private KP_Interface CorrectingInterface(KP_Interface selectInterface, Controller kp)
        {
            // Old CEE packages: when no LAN interface on the controller ranks at or above this
            // one, the port is mapped to 501 on the assumption that no other LAN interface is
            // present.
            if (selectInterface.Group() == ExtensionsKP.Group(KP_Interface.Ethernet))
            {
                // If the controller has no LAN interfaces at all, All is true on the empty set and
                // the selection also becomes LAN1.
                if (kp.InterfacesLan().All(lan => lan.SelectInterface < selectInterface)) //старый сет ЦЭЕ, с каналом ЛВС, не понятно какой тип порта указывать. предпологаем что ни один другой интерфейс ЛВС более не представлен. 
                    selectInterface = KP_Interface.LAN1;
            }
            return selectInterface;
        }

        /// <summary>
        /// Any exception while parsing the stored ratio falls back to writing the default ratio, so
        /// a bad cell never stops the device from loading.
        /// </summary>
        private static void SafeSetKoefs(IPropertyBase numerator, IPropertyBase denominator, string koef, string defKoef)
        {
            try
            {
                // If the default ratio itself throws, the exception leaves this method.
                SetKoefs(numerator, denominator, koef, defKoef);
            }
            catch (Exception)
            {
                SetKoefs(numerator, denominator, defKoef, defKoef);
            }
        }

        /// <summary>
        /// Writes a ratio string into the two properties as numerator and denominator.
        /// </summary>
        private static void SetKoefs(IPropertyBase numerator, IPropertyBase denominator, string koef, string defKoef)
        {
            // A ratio of "0" or "1" is treated as unset, so a stored 1/1 can never be read back
            // and always becomes the default ratio.
            if (string.IsNullOrWhiteSpace(koef) || koef == "0" || koef == "1")
            {
                koef = defKoef;
            }

            // Text without '/' is a plain number: an integer, or a decimal that is turned into a
            // ratio.
            if (!koef.Contains('/'))
            {
                // The dot is replaced with a comma before parsing, so double.TryParse depends on
                // the current culture using a comma as the decimal separator; under another
                // culture the decimal form may not parse as intended.
                koef = koef.Replace('.', ',');
                int indx = koef.IndexOf(',');

                // Если в числе нет дробной части, то пишем число в числитель, а знаменатель в единицу
                if (indx < 0)
                {
                    // Example: "5" gives 5/1, with the numerator set from the text as it stands.
                    numerator.Set(koef);
                    denominator.Set(1);
                    return;
                }

                double doubleValue;
                const double minDenominatorValue = 1;
                // If the decimal text does not parse, the default ratio is used and goes through
                // the slash branch below.
                if (double.TryParse(koef, out doubleValue))
                {
                    if (doubleValue < minDenominatorValue)
                    {
                        // Example: 0,25 gives a numerator of 1 and a denominator of 1 / 0,25 = 4.
                        doubleValue = minDenominatorValue / doubleValue;
                        numerator.Set(1);
                        denominator.Set(doubleValue);
                        return;
                    }
                    // The count of digits after the comma sets the scale: for "12,345" num is 3,
                    // the denominator is 1000 and the numerator is 12345.
                    var num = koef.Length - indx - 1;
                    var denominatorK = Math.Pow(10, num);
                    numerator.Set(doubleValue * denominatorK);
                    denominator.Set(denominatorK);
                    return;
                }

                koef = defKoef;
            }

            // Ratio form "a/b"; a comma inside a part becomes a dot, and a value with no slash
            // after the default fallback gets a denominator of "1".
            var value = koef.Replace(',', '.').Split('/');
            // Example: "100/100" gives 100 and 100, and "0,5/2" gives "0.5" and "2".
            numerator.Set(value[0]);
            denominator.Set(value.Count() >= 2 ? value[1] : "1");
        }

        private void SaveFileDelayed(string filename)
        {
            // Nothing is stored when ToArray returns null.
            var dataCsvBinaryFile = _csv.ToArray();
            if(dataCsvBinaryFile != null)
            {
                _saveFilesDataCsv[filename] = dataCsvBinaryFile;
            }
        }

        private void SaveFile(string filename, IPackage package)
        {
            // Same rule as the delayed save: a null result adds no file.
            var dataCsvBinaryFile = _csv.ToArray();
            if (dataCsvBinaryFile != null)
            {
                package.AddFile(filename, dataCsvBinaryFile);
            }
        }

        /// <summary>
        /// Used when the controller has no meters, so the package still holds chans and devs.
        /// </summary>
        private void SaveEmptyFile(string filename, IPackage package)
        {
            package.AddFile(filename, new byte[0]);
        }

        private void GetIpAndPort(ChannelIU_LAN channel, string addressIP)
        {
            // Example: "host:4001" gives IP "host" and port 4001; a string without ':' is used
            // whole as the IP and, since it does not parse as a port, leaves the port unchanged.
            channel.IpAddress = addressIP.Split(':').FirstOrDefault();
            var sPort = addressIP.Split(':').LastOrDefault();
            var port = 0;
            if (int.TryParse(sPort, out port))
            {
                channel.Port = port;
            }
        }

        private int GetOption(string[] options, string element)
        {
            int result = 0;
            string str = options.FirstOrDefault(op => op.ToLower().StartsWith(element));
            if (str != null)
                int.TryParse(str, out result);
            return result;
        }

        private int SetCellConfig(int row, Meter device)
        {
            // The controller's center mask goes on every service and schedule row of this device.
            byte maskCenters = device.Controller.MaskCenters();
            //конфигурационные
            row = SetCellConfig(row, PinnumIU.TimeDecp, 65505, 3, 60, 3600, maskCenters);
            // Each call writes one service row and returns the next row number; the optional last
            // argument is an aperture, passed only for Phases and Valarms.
            row = SetCellConfig(row, PinnumIU.DateTimeFix, 65506, 3, 60, 3600, maskCenters);
            row = SetCellConfig(row, PinnumIU.Phases, 65526, 0, 10, 900, maskCenters, 50);
            row = SetCellConfig(row, PinnumIU.LastErrors, 65527, 2, 0, 0, maskCenters);
            row = SetCellConfig(row, PinnumIU.Valarms, 65528, 3, 60, 900, maskCenters, 10000);
            row = SetCellConfig(row, PinnumIU.VTKCMD, 65524, 3, 60, 0, maskCenters);
            row = SetCellConfig(row, PinnumIU.VTU, 65521, 13, 60, 0, maskCenters);
            row = SetCellConfig(row, PinnumIU.VTI, 65525, 3, 60, 0, maskCenters);
            // KPR devices get a Response850 row; the serial-number and oscillogram-counter rows
            // depend on the property and the capability.
            if (device.IsKPR()) row = SetCellConfig(row, PinnumIU.Response850, 65504, 13, 300, 100, maskCenters);
            if (device.Properties.SerialNumber != null)
                row = SetCellConfig(row, PinnumIU.SerialNumber, 65523, 13, 60, 100, maskCenters);
            if (device.IsSupportCapability(IU_Capabilities.OscillogramsIU))
                row = SetCellConfig(row, PinnumIU.CounterRec, 65503, 3, 0, 0, maskCenters);
            row = SetCellConfig(row, PinnumIU.FCN, 65514, 13, 3600, 0, maskCenters);
            row = SetCellConfig(row, PinnumIU.Level1InS1, 65498, 3, 0, 0, maskCenters);
            row = SetCellConfig(row, PinnumIU.Level1InS2, 65499, 3, 0, 0, maskCenters);
            row = SetCellConfig(row, PinnumIU.Level2InS1, 65500, 3, 0, 0, maskCenters);
            row = SetCellConfig(row, PinnumIU.Level2InS2, 65501, 3, 0, 0, maskCenters);
            row = SetCellConfig(row, PinnumIU.OscListOscCounter, 65497, 3, 0, 0, maskCenters);

            // Опрашивать ли расписание синхронизации времени
            var synchInterval = device.IED.TimeSyncInterval;
            if (synchInterval >= 0)
            {
                // The interval is stored in minutes and written in seconds; the readers divide by
                // 60.
                row = SetCellShedulers(row, PinnumIU.DeviceTimeSynch, synchInterval * 60, maskCenters);
            }

            // Group poll rows are written only when the groups object exists, and only for groups
            // with a positive interval.
            var periodsGroup = device.IED.PeriodsGroupsObject();
            if (periodsGroup != null)
            {
                // Groups 0 to 16 inclusive, which matches the POLL_INTERVAL_GROUP+16 range the
                // readers accept; journals use 0 to 15.
                for (var group = 0; group <= 16; group++)
                {
                    var poll = device.IED.GetGroupPollInterval(group);
                    if (poll > 0)
                        row = SetCellShedulers(row, (PinnumIU)(ConstantsPinnumsIU.POLL_INTERVAL_GROUP + group), poll, maskCenters);
                }
            }

            if (device.IsSupportCapability(IU_Capabilities.OscillogramsIU))
            {
                // Опрашивать ли расписание списка осциллограмм    
                var oscListInterval = device.IED.OscListInterval;
                if (oscListInterval >= 0)
                {
                    // Minutes are written as seconds, so 5 becomes 300, and the readers divide by
                    // 60 again.
                    row = SetCellShedulers(row, PinnumIU.OscList, oscListInterval * 60, maskCenters);
                }
            }

            // Опрашивать ли расписание списка событий    
            var eventPollInterval = device.IED.EventPollInterval;
            // The event poll interval is written without scaling, and the readers store it
            // unchanged.
            if (eventPollInterval >= 0)
            {
                row = SetCellShedulers(row, PinnumIU.EventsPollInterval, eventPollInterval, maskCenters);
            }

            if (device.IsSupportCapability(IU_Capabilities.JournalsIU))
            {
                var periodJournal = device.IED.PeriodsJournalsObject();
                if (periodJournal != null)
                {
                    // Journal rows need the JournalsIU capability; the readers switch that
                    // capability on when they meet such a row.
                    for (var group = 0; group < 16; group++)
                    {
                        var poll = device.IED.GetJournalPollInterval(group);
                        if (poll > 0)
                            row = SetCellShedulers(row, (PinnumIU)(ConstantsPinnumsIU.POLL_JOURNAL_GROUP + group), poll, maskCenters);
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// Writes one fixed service row; every such row has HiAdr "65530".
        /// </summary>
        private int SetCellConfig(int row, PinnumIU pinnum, int adr, int type, int pollPeriod, int izmPeriod, int maskCenters, int apert = -1)
        {
            _csv.SetCellValue(row, "Number", (int)pinnum);
            _csv.SetCellValue(row, "Title", pinnum.DescriptionExt());
            _csv.SetCellValue(row, "HiAdr", "65530");
            _csv.SetCellValue(row, "Adr", adr);
            _csv.SetCellValue(row, "Type", type);
            _csv.SetCellValue(row, "PollPeriod", pollPeriod);
            _csv.SetCellValue(row, "IzmPeriod", izmPeriod);
            _csv.SetCellValue(row, "MaskCenters", maskCenters);
            // The default apert of -1 leaves ApertVal empty.
            if (apert >= 0)
                _csv.SetCellValue(row, "ApertVal", apert);
            return row + 1;
        }

        /// <summary>
        /// Schedule rows carry Adr 0, Type 0 and no IzmPeriod; the readers use only their pin
        /// number and PollPeriod.
        /// </summary>
        private int SetCellShedulers(int row, PinnumIU pinnum, int pollPeriod, int maskCenters)
        {
            _csv.SetCellValue(row, "Number", (int)pinnum);
            _csv.SetCellValue(row, "Title", pinnum.DescriptionExt());
            _csv.SetCellValue(row, "HiAdr", "65530");
            _csv.SetCellValue(row, "Adr", "0");
            _csv.SetCellValue(row, "Type", "0");
            _csv.SetCellValue(row, "PollPeriod", pollPeriod);
            _csv.SetCellValue(row, "MaskCenters", maskCenters);

            return row + 1;
        }

        private int SetCentersCellDevDisc(int row, short channel, IuInOutBase input)
        {
            // Returns the row unchanged when the input has no entry for this center.
            var pro = input[channel];
            if (pro != null)
            {
                _csv.SetCellValue(row, "Number", input.Pinnum);
                _csv.SetCellValue(row, "IzmPeriod", pro.PeriodMeasure);
                row++;
            }
            return row;
        }

        private int SetCentersCellDev(int row, short channel, IuAnalogInput input, Dictionary<InputOutput, double?> koefs)
        {
            var iuCenterPro = input[channel];
            if (iuCenterPro != null)
            {
                var prop = iuCenterPro.Properties;
                var isChangedPeriodMeasure = input.PeriodMeasure != iuCenterPro.PeriodMeasure;
                // Thresholds are compared with 0 here, but each one is written only when its
                // property is assigned.
                bool isChengedThreshold = (iuCenterPro.Threshold1 != 0 || iuCenterPro.Threshold2 != 0 ||
                    iuCenterPro.Threshold3 != 0 || iuCenterPro.Threshold4 != 0);
                // A center row is written only when it differs from the input: another period, a
                // non-zero threshold, or an aperture that has been set.
                if (isChangedPeriodMeasure || isChengedThreshold || prop.ApertVal.Assigned)
                {
                    _csv.SetCellValue(row, "Number", input.Pinnum);
                    _csv.SetCellValue(row, "IzmPeriod", iuCenterPro.PeriodMeasure);
                    // The center aperture is written as stored, without the division by the
                    // coefficient that SetDev applies, which matches LoadDevice reading it back
                    // without scaling.
                    if (prop.ApertVal.Assigned) _csv.SetCellValue(row, "ApertVal", StrRoundAperture(input, iuCenterPro.ApertVal));
                    if (isChengedThreshold)
                    {
                        if (prop.Threshold1.Assigned)
                            _csv.SetCellValue(row, "TH1", iuCenterPro.Threshold1.ToStringCsv());
                        if (prop.Threshold2.Assigned)
                            _csv.SetCellValue(row, "TH2", iuCenterPro.Threshold2.ToStringCsv());
                        if (prop.Threshold3.Assigned)
                            _csv.SetCellValue(row, "TH3", iuCenterPro.Threshold3.ToStringCsv());
                        if (prop.Threshold4.Assigned)
                            _csv.SetCellValue(row, "TH4", iuCenterPro.Threshold4.ToStringCsv());
                    }
                    row++;
                }
            }
            return row;
        }

        /// <summary>
        /// Formats the value with ToStringCsv; the input is not used.
        /// </summary>
        private string StrRoundAperture(IuAnalogInput input, double val)
        {
            // С версии 3.0.29 уставка ненормированного шага записывается без округления до трех знаков после запятой.
            return val.ToStringCsv();
        }

        private HashSet<string> GetAllAdrHiadr(InputOutput input)
        {
            var allAdrHiadr = new HashSet<string>();
            // Получаем хиадр для TAdr
            var hiadrAdr = input.AdrHiadr();
            // A paired address gives both of its halves, each in raw and in converted form.
            if (AdrHiadr.HiAdrIsPair(hiadrAdr))
            {
                // The pair splits into two addresses, each added raw and in the form GetHiadrAdr
                // makes from it with the input name; the set drops forms that coincide.
                Tuple<string, string> hiadrAdrInfo = _converter.GetHiAdrFromPair(hiadrAdr);
                if (!hiadrAdrInfo.Item1.IsNullOrEmpty())
                {
                    allAdrHiadr.Add(hiadrAdrInfo.Item1);
                    var initialHiadr = _converter.GetHiadrAdr(hiadrAdrInfo.Item1, input.Name);
                    allAdrHiadr.Add(initialHiadr);
                }
                if (!hiadrAdrInfo.Item2.IsNullOrEmpty())
                {
                    allAdrHiadr.Add(hiadrAdrInfo.Item2);
                    var initialHiadr = _converter.GetHiadrAdr(hiadrAdrInfo.Item2, input.Name);
                    allAdrHiadr.Add(initialHiadr);
                }
            }
            else
            {
                // A non-pair address is added as it is, even when empty; callers skip blank
                // entries.
                allAdrHiadr.Add(hiadrAdr);
            }

            return allAdrHiadr;
        }

        /// <summary>
        /// Создать строку для входа/выхода аналогового
        /// </summary>
        /// <param name="row">Номер строки в сете</param>
        /// <param name="meter">Устройство</param>
        /// <param name="input">Вход</param>
        /// <param name="koefs">Предрасчитанные коеффициенты</param>
        private int SetCellAnalog(int row, Meter meter, IuAnalogInput input, Dictionary<InputOutput, double?> koefs)
        {
            var adrHiadr = input.AdrHiadr();
            var adrHiadr2 = string.Empty;

            // Pair addresses are split only for meters that support pairs; otherwise the whole
            // pair string goes to GetHiadrAdr3.
            var isPairHiAdr = AdrHiadr.HiAdrIsPair(adrHiadr) && meter.SupportPairsAddrHiAddr();
            if (isPairHiAdr)
            {
                var hiadrAdrInfo = _converter.GetHiAdrFromPair(adrHiadr);
                if (!hiadrAdrInfo.Item1.IsNullOrEmpty())
                {
                    adrHiadr = hiadrAdrInfo.Item1;
                }
                if (!hiadrAdrInfo.Item2.IsNullOrEmpty())
                {
                    adrHiadr2 = hiadrAdrInfo.Item2;
                }
            }

            if (input.IsHarmonics())
            {
                var usedNumbers = input.GetUsedNumbers();
                const int maxNumberHarm = 50;
                // Harmonics take up to 50 rows, with pins Pinnum+0 to Pinnum+49; when no numbers
                // are listed, all 50 are written.
                for (int i = 0; i < maxNumberHarm; i++)
                {
                    int number = i + 1;
                    if (usedNumbers.IsNullOrEmpty() || usedNumbers.Contains(number))
                    {
                        // Example: used numbers {1, 3} give two rows, pins Pinnum and Pinnum+2,
                        // titled "Name (1)" and "Name (3)", with the addresses
                        // GetHiadrAdr3ByNumber derives for indexes 0 and 2.
                        var hiadrAdr = _converter.GetHiadrAdr3ByNumber(adrHiadr, input.Name, i);
                        SetDev(row++, meter, input, input.Name + " (" + number.ToString() + ")", hiadrAdr, input.Pinnum + i, koefs);
                    }
                }
                return row;
            }

            // A non-harmonic input writes a main row titled with its name and description.
            var adrDev = _converter.GetHiadrAdr3(adrHiadr, input.Name);

            SetDev(row++, meter, input, GetNameAndDescription(input), adrDev, input.Pinnum, koefs);

            // The second half of a paired address, or a deltaN tag, adds a second row at Pinnum+1.
            if (isPairHiAdr)
            {
                var num = input.Name + " (2)";
                var hiadrAdr2 = _converter.GetHiadrAdr3(adrHiadr2, num);
                SetDev(row++, meter, input, num, hiadrAdr2, input.Pinnum + 1, koefs);
            }
            else if (input.Object.CheckTag(TagID.deltaN))
            {
                // A deltaN input repeats the same address in its second row.
                SetDev(row++, meter, input, input.Name + " (2)", adrDev, input.Pinnum + 1, koefs);
            }

            return row;
        }

        /// <summary>
        /// Записать в сет информацию по аналоговому входу
        /// </summary>
        private void SetDev(int row, Meter meter, IuAnalogInput input, string name, Tuple<string, string, string> hiadrAdr, int pinnum, Dictionary<InputOutput, double?> koefs)
        {
            var prop = input.Properties;

            _csv.SetCellValue(row, "Number", pinnum);
            _csv.SetCellValue(row, "Archive", input.Archive());
            _csv.SetCellValue(row, "Title", name);
            _csv.SetCellValue(row, "HiAdr", hiadrAdr.Item1);
            // Same AdrITKSN rule as the other row writers: Ref850 gets the reference and Adr gets
            // 0.
            if (meter.IsSupportCapability(IU_Capabilities.AdrITKSN))
            {
                _csv.SetCellValue(row, "Ref850", _converter.GetAdr(hiadrAdr.Item3));
                _csv.SetCellValue(row, "Adr", 0u);
            }
            else
            {
                _csv.SetCellValue(row, "Adr", hiadrAdr.Item2);
            }
            _csv.SetCellValue(row, "Type", (int)input.TypeParameter);
            if (prop.Threshold1.Assigned)
                _csv.SetCellValue(row, "TH1", input.Threshold1.ToStringCsv());
            if (prop.Threshold2.Assigned)
                _csv.SetCellValue(row, "TH2", input.Threshold2.ToStringCsv());
            if (prop.Threshold3.Assigned)
                _csv.SetCellValue(row, "TH3", input.Threshold3.ToStringCsv());
            if (prop.Threshold4.Assigned)
                _csv.SetCellValue(row, "TH4", input.Threshold4.ToStringCsv());
            // A negative poll period is written as 0.
            var PollPeriod = input.PeriodPolling < 0 ? 0 : input.PeriodPolling;
            _csv.SetCellValue(row, "PollPeriod", PollPeriod);
            // Change is written only when true, so the written value is always "1".
            if (input.Change)
                _csv.SetCellValue(row, "Change", input.Change ? "1" : "0");
            // Harmonic rows always carry IzmPeriod 0.
            if (input.IsHarmonics())
                _csv.SetCellValue(row, "IzmPeriod", 0);
            else
                _csv.SetCellValue(row, "IzmPeriod", input.PeriodMeasure);
            _csv.SetCellValue(row, "MaskCenters", (int)input.MaskCenters);
            _csv.SetCellValue(row, "MaskGroup", input.MaskGroups);
            var unitName = input.MeasureUnit;
            if (!string.IsNullOrWhiteSpace(unitName))
            {
                _csv.SetCellValue(row, "Spec", unitName);
            }

            double? koef;
            // Coefficients are cached per input for this device, so the per-center rows reuse the
            // same value.
            if (!koefs.TryGetValue(input, out koef))
            {
                koefs[input] = koef = _calc.CalcCoefficient(input);
            }
            // A null coefficient gives an empty Kf cell.
            var sKoef = (koef.HasValue ? koef.Value.ToStringCsv() : null) ?? string.Empty;
            _csv.SetCellValue(row, "Kf", sKoef);
            // The raw coefficient text goes into column 7541 only when it differs from the
            // computed number, and the reader prefers 7541 over Kf.
            if (sKoef != input.Coefficient)
                _csv.SetCellValue(row, "7541", input.Coefficient);
            if (prop.ApertVal.Assigned)
            {
                // The aperture is written in raw units (divided by the coefficient); the reader
                // multiplies it back.
                double approximateValue = koef.HasValue ? input.ApertVal / koef.Value : input.ApertVal;
                _csv.SetCellValue(row, "ApertVal", StrRoundAperture(input, approximateValue));
            }
        }

        private void SetCellDTS(int row, Meter meter, IuInputDTS input, string variableNameOn, string variableNameOff)
        {
            // Any exception is logged at Trace level, and the row may be left partly filled.
            try
            {
                // DTS rows carry an Active column, which GetFileInfoMeter reads with false as its
                // default.
                _csv.SetCellValue(row, "Active", input.Activity);
                _csv.SetCellValue(row, "Number", input.Pinnum);
                _csv.SetCellValue(row, "Archive", input.Archive());
                _csv.SetCellValue(row, "Title", GetNameAndDescription(input));
                var hiadrAdr = _converter.GetHiadrAdr3(input.AdrHiadr(), input.Name);
                _csv.SetCellValue(row, "HiAdr", hiadrAdr.Item1);
                if (meter.IsSupportCapability(IU_Capabilities.AdrITKSN))
                {
                    _csv.SetCellValue(row, "Ref850", _converter.GetAdr(hiadrAdr.Item3));
                    _csv.SetCellValue(row, "Adr", 0u);
                }
                else
                {
                    _csv.SetCellValue(row, "Adr", hiadrAdr.Item2);
                }
                _csv.SetCellValue(row, "Type", (int)input.TypeParameter);
                if (input.Change)
                    _csv.SetCellValue(row, "Change", "1");
                _csv.SetCellValue(row, "IzmPeriod", input.PeriodMeasure);
                _csv.SetCellValue(row, "PollPeriod", input.PeriodPolling < 0 ? 0 : input.PeriodPolling);
                _csv.SetCellValue(row, "MaskCenters", (int)input.MaskCenters);
                _csv.SetCellValue(row, "MaskGroup", input.MaskGroups);
                var unitName = input.MeasureUnit;
                if (!string.IsNullOrWhiteSpace(unitName))
                {
                    _csv.SetCellValue(row, "Spec", unitName);
                }

                if (!string.IsNullOrWhiteSpace(variableNameOn) && !string.IsNullOrWhiteSpace(variableNameOff))
                {
                    // a + 2 * b => SourceOff + 2 * SourceOn
                    var expressionDTS = string.Format("{0} + 2 * {1}", variableNameOff, variableNameOn);
                    _csv.SetCellValue(row, "Expression", expressionDTS);
                }
            }
            catch (Exception e)
            {
                _logger.Trace("Exception [{0}] {1} {2}", input.Pinnum, input.Name, e.Message);
            }
        }

        private void SetCellDiscrete(int row, Meter meter, IuDiscreteInput input, string variableName)
        {
            try
            {
                // Same row layout as SetCellDTS, plus Kf for inversion, ApertVal and ExpElement.
                var prop = input.Properties;
                _csv.SetCellValue(row, "Number", input.Pinnum);
                _csv.SetCellValue(row, "Archive", input.Archive());
                _csv.SetCellValue(row, "Title", GetNameAndDescription(input));
                var hiadrAdr = _converter.GetHiadrAdr3(input.AdrHiadr(), input.Name);
                _csv.SetCellValue(row, "HiAdr", hiadrAdr.Item1);
                if (input.Inversion)
                {
                    // Inversion is stored as the marker value 1487 in Kf; the readers check for
                    // that exact value.
                    _csv.SetCellValue(row, "Kf", DefaultKfValueForTSInversion);
                }

                if (meter.IsSupportCapability(IU_Capabilities.AdrITKSN))
                {
                    _csv.SetCellValue(row, "Ref850", _converter.GetAdr(hiadrAdr.Item3));
                    _csv.SetCellValue(row, "Adr", 0u);
                }
                else
                {
                    _csv.SetCellValue(row, "Adr", hiadrAdr.Item2);
                }

                _csv.SetCellValue(row, "Type", (int)input.TypeParameter);
                if (input.Change)
                    _csv.SetCellValue(row, "Change", "1");
                _csv.SetCellValue(row, "IzmPeriod", input.PeriodMeasure);
                _csv.SetCellValue(row, "PollPeriod", input.PeriodPolling < 0 ? 0 : input.PeriodPolling);
                _csv.SetCellValue(row, "MaskCenters", (int)input.MaskCenters);
                _csv.SetCellValue(row, "MaskGroup", input.MaskGroups);
                var unitName = input.MeasureUnit;
                if (!string.IsNullOrWhiteSpace(unitName))
                {
                    _csv.SetCellValue(row, "Spec", unitName);
                }
                // ApertVal may be missing on discrete inputs, hence the null-conditional test.
                if (prop.ApertVal?.Assigned == true)
                {
                    _csv.SetCellValue(row, "ApertVal", input.ApertVal.ToString());
                }

                if (!string.IsNullOrWhiteSpace(variableName))
                {
                    // Название переменной в выражении ДТС в версии файла 2 с ДТС.
                    _csv.SetCellValue(row, "ExpElement", variableName);
                }
            }
            catch (Exception e)
            {
                _logger.Trace("Exception [{0}] {1} {2}", input.Pinnum, input.Name, e.Message);
            }
        }

        /// <summary>
        /// Example: name "Ia" with description "phase A" gives "Ia (phase A)"; the readers split
        /// the Title back with ExtensionsModel.GetNameAndDescription.
        /// </summary>
        private string GetNameAndDescription(InputOutput input)
        {
            var nameInput = input.Name;
            var descripInput = input.Description;
            if (!string.IsNullOrWhiteSpace(descripInput))
            {
                nameInput = nameInput + " (" + descripInput + ")";
            }
            return nameInput;
        }

        private void SetCellTelecontrol(int row, Meter meter, IuOutputTU input)
        {
            _csv.SetCellValue(row, "Number", input.Pinnum);
            _csv.SetCellValue(row, "Archive", input.Archive());
            _csv.SetCellValue(row, "Title", GetNameAndDescription(input));
            var hiadrAdr = _converter.GetHiadrAdr3(input.AdrHiadr(), input.Name);
            _csv.SetCellValue(row, "HiAdr", hiadrAdr.Item1);
            if (meter.IsSupportCapability(IU_Capabilities.AdrITKSN))
            {
                _csv.SetCellValue(row, "Ref850", _converter.GetAdr(hiadrAdr.Item3));
                _csv.SetCellValue(row, "Adr", 0u);
            }
            else
            {
                _csv.SetCellValue(row, "Adr", hiadrAdr.Item2);
            }

            _csv.SetCellValue(row, "Type", (int)input.TypeParameter);
            // Column 7001 holds the hold time only when it is positive; GetFileInfoMeter sets
            // TimeHold whenever the cell is 0 or more.
            if (input.TimeHold > 0)
                _csv.SetCellValue(row, "7001", input.TimeHold);
            // Unlike the other writers, a poll period of 0 or less is not written at all here.
            if (input.PeriodPolling > 0)
                _csv.SetCellValue(row, "PollPeriod", input.PeriodPolling);
            if (input.Change)
                _csv.SetCellValue(row, "Change", "1");
            _csv.SetCellValue(row, "IzmPeriod", input.PeriodMeasure);
            _csv.SetCellValue(row, "MaskCenters", (int)input.MaskCenters);
            _csv.SetCellValue(row, "MaskGroup", input.MaskGroups);
            var unitName = input.MeasureUnit;
            if (!string.IsNullOrWhiteSpace(unitName))
            {
                _csv.SetCellValue(row, "Spec", unitName);
            }
        }

        private void SetCellState(int row, Meter meter, IuState input)
        {
            _csv.SetCellValue(row, "Number", input.Pinnum);
            _csv.SetCellValue(row, "Archive", input.Archive());
            _csv.SetCellValue(row, "Title", GetNameAndDescription(input));
            var hiadrAdr = _converter.GetHiadrAdr3(input.AdrHiadr(), input.Name);
            _csv.SetCellValue(row, "HiAdr", hiadrAdr.Item1);
            if (meter.IsSupportCapability(IU_Capabilities.AdrITKSN))
            {
                _csv.SetCellValue(row, "Ref850", _converter.GetAdr(hiadrAdr.Item3));
                _csv.SetCellValue(row, "Adr", 0u);
            }
            else
            {
                _csv.SetCellValue(row, "Adr", hiadrAdr.Item2);
            }

            _csv.SetCellValue(row, "Type", (int)input.TypeParameter);
            // An event-driven state gets Change 1 and no IzmPeriod; GetPeriodMeasure then gives 0
            // for that row.
            if (input.Change)
                _csv.SetCellValue(row, "Change", "1");
            else
                _csv.SetCellValue(row, "IzmPeriod", input.PeriodMeasure);
            _csv.SetCellValue(row, "MaskCenters", (int)input.MaskCenters);
            _csv.SetCellValue(row, "MaskGroup", input.MaskGroups);

            if (input.Properties.ApertVal != null && input.Properties.ApertVal.Assigned)
                _csv.SetCellValue(row, "ApertVal", input.ApertVal.ToStringCsv());

        }

        /// <summary>
        /// Читает из csv информацию по устройству для неизвестного устройства
        /// </summary>
        /// <param name="agent">Агент устройства</param>
        /// <param name="infoDevice">Информация об устройстве ДЗПА</param>
        /// <param name="haveAnyParamsDevice">Есть ли в устройстве настройки группы ТИ</param>
        private void GetFileInfoUnknownMeter(AgentDevice agent, InfoIED infoDevice, out bool haveAnyParamsDevice)
        {
            // Builds the inputs of a device without an XML template straight from the data file,
            // creating inputs for unmatched rows and removing inputs that no row mentions.
            haveAnyParamsDevice = false;
            var device = agent.Device as Meter;
            if (device == null)
            {
                return;
            }
            var wksp = ExtensionsModel.Workspace(); // Фабрика объектов модели
            var rightLogic = ExtensionsModel.RightLogic(); // Закон разбиения на подзоны
            // Capabilities are first set from the CSV template and then extended by the rows
            // below.
            device.Capabilities = Melnoro.Dictionary.ExtensionMain.SetCapabilities(device.Capabilities, infoDevice.TemplateCsv);
            // The three definitions are looked up by relation ID and used to create analog,
            // discrete and state inputs.
            var analogDef = device.Object.Definition.FirstRelation(d => d.ID == 200401).Object;
            var discreteDef = device.Object.Definition.FirstRelation(d => d.ID == 200402).Object;
            var stateDef = device.Object.Definition.FirstRelation(d => d.ID == 200403).Object;
            var children = device.Children.OfType<InputOutput>().ToList();
            var childrenAdrHiAdrs = GetAdrHiadrInputs(children);
            // Starts as all existing inputs; each matched input is taken out, and whatever remains
            // is deleted at the end.
            var forClearing = children.ToList();

            IObjectBase periodsGroup = null;
            IObjectBase journalList = null;
            for (var row = 1; row <= _csv.CountRows(); row++)
            {
                var number = _csv.GetCellValue(row, "Number", 0);
                // Pins below 30 are service rows; only CounterRec is used, to turn on oscillogram
                // support.
                if (number < 30)
                {
                    if (number == (int)PinnumIU.CounterRec)
                    {
                        device.Capabilities |= IU_Capabilities.OscillogramsIU;
                    }
                    continue;
                }

                var period = _csv.GetCellValue(row, "PollPeriod", infoDevice.PoolPeriod);
                // Any poll period below -1 is clamped to -1.
                if (period < -1) period = -1;

                // Rows from the DeviceTimeSynch pin upward are schedules; the switch handles three
                // pins and the range tests below handle group and journal periods.
                if (number >= (int)PinnumIU.DeviceTimeSynch)
                {
                    switch ((PinnumIU)number)
                    {
                        case PinnumIU.DeviceTimeSynch:
                            // Example: 300 seconds gives an interval of 5, while -1 stays -1.
                            device.IED.TimeSyncInterval = period <= -1 ? -1 : period / 60;
                            continue;
                        case PinnumIU.OscList:
                            device.Capabilities |= IU_Capabilities.OscillogramsIU;
                            device.IED.OscListInterval = period <= -1 ? -1 : period / 60;
                            continue;
                        case PinnumIU.EventsPollInterval:
                            device.IED.EventPollInterval = period;
                            continue;
                    }
                    if (number >= ConstantsPinnumsIU.POLL_INTERVAL_GROUP && number <= ConstantsPinnumsIU.POLL_INTERVAL_GROUP + 16)
                    {
                        if (periodsGroup == null)
                        {
                            periodsGroup = device.IED.PeriodsGroupsObject();
                        }
                        if (periodsGroup != null)
                        {
                            // Group n is stored in property 120+n and journal n in 121+n.
                            periodsGroup.Set((PropertyType)(120 + number - ConstantsPinnumsIU.POLL_INTERVAL_GROUP), period, null, Quality.LocalOverride);
                        }
                    }
                    // Journal rows also switch on the JournalsIU capability.
                    if (number >= ConstantsPinnumsIU.POLL_JOURNAL_GROUP && number <= ConstantsPinnumsIU.POLL_JOURNAL_GROUP + 15)
                    {
                        device.Capabilities |= IU_Capabilities.JournalsIU;
                        if (journalList == null)
                        {
                            journalList = device.IED.PeriodsJournalsObject();
                        }
                        if (journalList != null)
                        {
                            journalList.Set((PropertyType)(121 + number - ConstantsPinnumsIU.POLL_JOURNAL_GROUP), period, null, Quality.LocalOverride);
                        }
                    }
                    continue;
                }

                // Missing HiAdr gives -1 and missing Adr gives "-1", so for a device without
                // AdrITKSN a row with neither gives the key "-1|-1".
                var HiAdr = _csv.GetCellValue(row, "HiAdr", -1);
                string refAdr = string.Empty;
                if (device.IsSupportCapability(IU_Capabilities.AdrITKSN))
                {
                    refAdr = _csv.GetCellValue(row, "Ref850", string.Empty);
                }
                else
                {
                    refAdr = _csv.GetCellValue(row, "Adr", "-1");
                }
                // The key is "HiAdr|Adr" or "HiAdr|Ref850", the same form GetAdrHiadrInputs builds
                // from existing inputs.
                var adrHiadr = HiAdr + "|" + refAdr;

                InputOutput input = null;
                IObjectDefinition objDef;
                // A missing Type defaults to Float.
                var typeData = _csv.GetCellValue(row, "Type", IU_TData.Float);
                var typeCode = (int)typeData;
                InputOutput computeinput;
                // Type codes 10 and 11 are discrete; codes 0 to 5, 8, 9 and 12 are analog;
                // anything else is a state.
                if (typeCode == 10 || typeCode == 11)
                {
                    objDef = discreteDef;
                    // An existing input is reused only when its class fits the row type; otherwise
                    // a new input is created below.
                    if (childrenAdrHiAdrs.TryGetValue(adrHiadr, out computeinput) && computeinput is IuInOutBase)
                    {
                        input = computeinput;
                    }
                }
                else if (typeCode <= 5 || typeCode == 8 || typeCode == 9 || typeCode == 12)
                {
                    objDef = analogDef;
                    if (childrenAdrHiAdrs.TryGetValue(adrHiadr, out computeinput) && computeinput is IuAnalogInput)
                    {
                        input = computeinput;
                    }
                }
                else
                {
                    objDef = stateDef;
                    if (childrenAdrHiAdrs.TryGetValue(adrHiadr, out computeinput) && computeinput is IuInOutBase)
                    {
                        input = computeinput;
                    }
                }

                // Если вход не найден, создаем по типу параметра 
                if (input != null)
                {
                    forClearing.Remove(input);
                }
                else
                {
                    // A new object is added with the row type's definition and wrapped as an input
                    // by the workspace; it is not added to the address map, so another row with
                    // the same address creates another input.
                    var newObject = rightLogic.AddObject(device.Object, objDef, -1);
                    if (newObject != null)
                    {
                        input = wksp.AddInOutToDevice(device, newObject) as InputOutput;
                    }
                    if (input != null)
                    {
                        children.Add(input);
                    }
                }

                // Rows for which no input could be made are skipped.
                if (input == null) continue;

                var title = _csv.GetCellValue(row, "Title", string.Empty);
                var descrip = string.Empty;
                title = Melnoro.Model.KP.ExtensionsModel.GetNameAndDescription(title, ref descrip);

                // служебные входы трактуются как настроечные
                haveAnyParamsDevice = true;
                // Every matched or created input takes its pin, name, description and masks from
                // the row and is switched on.
                input.Pinnum = number;
                input.Name = title;
                input.Activity = true;
                input.Description = descrip;
                // MaskGroup defaults to the device's value from devs.
                input.MaskGroups = _csv.GetCellValue(row, "MaskGroup", infoDevice.MaskGroup);
                input.MaskCenters = GetMaskCenters(row, infoDevice);
                var measureUnit = _csv.GetCellValue(row, "Spec", string.Empty);
                if (!string.IsNullOrWhiteSpace(measureUnit))
                {
                    input.MeasureUnit = measureUnit;
                }
                var discrete = input as IuDiscreteInput;
                if (discrete != null)
                {
                    discrete.PeriodPolling = period;
                    discrete.PeriodMeasure = GetPeriodMeasure(row, infoDevice.IzmPeriod);
                    discrete.TypeParameter = typeData;
                    discrete.Change = _csv.GetCellValue(row, "Change", false);
                    discrete.SetAdrHiadr(adrHiadr);
                    // Kf defaults to 1; only the marker value counts as inversion.
                    var kf = _csv.GetCellValue(row, "Kf", 1);
                    discrete.Inversion = kf == DefaultKfValueForTSInversion;
                }
                else
                {
                    var analog = input as IuAnalogInput;
                    if (analog != null)
                    {
                        var prop = analog.Properties;
                        prop.Threshold1.GetDoubleOrNull(_csv.GetCellValue(row, "TH1", string.Empty));
                        prop.Threshold2.GetDoubleOrNull(_csv.GetCellValue(row, "TH2", string.Empty));
                        prop.Threshold3.GetDoubleOrNull(_csv.GetCellValue(row, "TH3", string.Empty));
                        prop.Threshold4.GetDoubleOrNull(_csv.GetCellValue(row, "TH4", string.Empty));
                        prop.ApertVal.GetDoubleOrNull(_csv.GetCellValue(row, "ApertVal", string.Empty));
                        var csvKoef = _csv.GetCellValue(row, "7541", string.Empty);
                        // The 7541 text wins over Kf, mirroring how SetDev writes the two columns.
                        analog.Coefficient = !string.IsNullOrWhiteSpace(csvKoef) ? csvKoef : _csv.GetCellValue(row, "Kf", "1");
                        double koef;
                        // Example: aperture 0.1 from the file with coefficient 100 becomes 10; a
                        // coefficient of 1 or none leaves it unchanged.
                        if (CalcKoefficient(analog, out koef)) analog.ApertVal *= koef;
                        analog.PeriodPolling = period;
                        analog.PeriodMeasure = GetPeriodMeasure(row, infoDevice.IzmPeriod);
                        analog.TypeParameter = typeData;
                        analog.Change = _csv.GetCellValue(row, "Change", false);
                        analog.SetAdrHiadr(adrHiadr);
                    }
                    else
                    {
                        var state = input as IuState;
                        if (state != null)
                        {
                            state.PeriodPolling = period;
                            state.PeriodMeasure = GetPeriodMeasure(row, infoDevice.IzmPeriod);
                            state.Properties.ApertVal?.GetDoubleOrNull(_csv.GetCellValue(row, "ApertVal", string.Empty));
                            state.TypeParameter = typeData;
                            state.Change = _csv.GetCellValue(row, "Change", false);
                            state.SetAdrHiadr(adrHiadr);
                        }
                    }
                }
            }

            // Удаляем входы/выходы, не нашедшие описание в сете
            foreach (var input in forClearing) input.Remove();

            // RefreshDevice runs once, after all creations and removals.
            wksp.RefreshDevice(device);
        }

        private byte GetMaskCenters(int row, InfoIED infoDevice)
        {
            // Example: 0x1FF gives 0xFF; the devs mask is the default.
            return (byte)(_csv.GetCellValue(row, "MaskCenters", (ushort)infoDevice.MaskCenters) & 0xFF);
        }

        /// <summary>
        /// Updates the existing inputs of a device with an XML template from the data file rows.
        /// Unlike the unknown-device reader it never creates or removes plain inputs, and it
        /// rebuilds the device's DTS inputs from the Expression column.
        /// </summary>
        private void GetFileInfoMeter(AgentDevice agent, InfoIED infoDevice, out bool haveAnyParamsDevice)
        {
            haveAnyParamsDevice = false;
            var device = agent.Device as Meter;
            if (device == null)
            {
                return;
            }
            IObjectBase periodsGroup = null;
            IObjectBase periodsJournal = null;
            // Maps ExpElement names to discrete inputs while rows are read; the DTS pass at the
            // end resolves expression names through it.
            var ds = new Dictionary<string, IuDiscreteInput>();
            var children = device.Children.OfType<InputOutput>().ToArray();
            var childrenAdrHiAdrs = GetAdrHiadrInputs(children);
            // The shared-address map is checked first, so inputs that share an address can be told
            // apart by title.
            var computeinputsAdrHiAdrs = GetAdrHiadrInputsWithDublicates(children);
            // Выполняем перебор строк до нахождения строки заголовка устройства
            for (var row = 1; row <= _csv.CountRows(); row++)
            {
                var number = _csv.GetCellValue(row, "Number", 0);
                // Pins below 30 or above 1999 are handled as service rows and schedules.
                if (number < 30 || number > 1999)
                {
                    // Это служебные входы и расписания опроса
                    var period = _csv.GetCellValue(row, "PollPeriod", infoDevice.PoolPeriod);
                    if (period < -1) period = -1;
                    // Integer division: 90 seconds gives 1 minute.
                    var periodMinutes = period / 60;
                    switch ((PinnumIU)number)
                    {
                        case PinnumIU.DeviceTimeSynch:
                            device.IED.TimeSyncInterval = period <= -1 ? -1 : periodMinutes;
                            continue;
                        case PinnumIU.OscList:
                            device.Capabilities |= IU_Capabilities.OscillogramsIU;
                            device.IED.OscListInterval = period <= -1 ? -1 : periodMinutes;
                            continue;
                        case PinnumIU.EventsPollInterval:
                            device.IED.EventPollInterval = period;
                            continue;
                    }
                    // Group and journal ranges as in GetFileInfoUnknownMeter; rows in this branch
                    // that match none of these are ignored.
                    if (number >= ConstantsPinnumsIU.POLL_INTERVAL_GROUP && number <= ConstantsPinnumsIU.POLL_INTERVAL_GROUP + 16)
                    {
                        if (periodsGroup == null)
                        {
                            periodsGroup = device.IED.PeriodsGroupsObject();
                        }
                        if (periodsGroup != null)
                        {
                            periodsGroup.Set((PropertyType)(120 + number - ConstantsPinnumsIU.POLL_INTERVAL_GROUP), period, null, Quality.LocalOverride);
                        }
                    }
                    if (number >= ConstantsPinnumsIU.POLL_JOURNAL_GROUP && number <= ConstantsPinnumsIU.POLL_JOURNAL_GROUP + 15)
                    {
                        device.Capabilities |= IU_Capabilities.JournalsIU;
                        if (periodsJournal == null)
                        {
                            periodsJournal = device.IED.PeriodsJournalsObject();
                        }
                        if (periodsJournal != null)
                        {
                            periodsJournal.Set((PropertyType)(121 + number - ConstantsPinnumsIU.POLL_JOURNAL_GROUP), period, null, Quality.LocalOverride);
                        }
                    }
                }
                else
                {
                    // Это обычные входа/выходы

                    var title = _csv.GetCellValue(row, "Title", string.Empty);
                    var descrip = string.Empty;
                    title = ExtensionsModel.GetNameAndDescription(title, ref descrip);
                    // Key built as in the unknown-device reader: HiAdr and either Ref850 or Adr,
                    // joined by '|'.
                    var hiAdr = _csv.GetCellValue(row, "HiAdr", -1);
                    string refAdr = string.Empty;
                    if (device.IsSupportCapability(IU_Capabilities.AdrITKSN))
                    {
                        refAdr = _csv.GetCellValue(row, "Ref850", string.Empty);
                    }
                    else
                    {
                        refAdr = _csv.GetCellValue(row, "Adr", "-1");
                    }

                    var adrHiadr = hiAdr + "|" + refAdr;
                    InputOutput computeinput = null;
                    InputOutput input = null;
                    List<InputOutput> computeinputs;
                    if (computeinputsAdrHiAdrs.TryGetValue(adrHiadr, out computeinputs))
                    {
                        var computeinputFirst = computeinputs.FirstOrDefault();
                        // Among inputs that share an address, the one with the same title is
                        // chosen, and the first one otherwise.
                        input = computeinputs.FirstOrDefault(i => i.Name == title);
                        // Example: inputs "Ua" and "Ub" share one address; a row titled "Ub" picks
                        // Ub, and a row titled "Uc" picks the first input of the list.
                        if (input == null) input = computeinputFirst;

                        computeinput = input;
                    }
                    else if (childrenAdrHiAdrs.TryGetValue(adrHiadr, out input))
                    {
                        // From the single-address map an input is used only when it is analog or
                        // an IuInOutBase.
                        if (input is IuAnalogInput || input is IuInOutBase)
                        {
                            computeinput = input;
                        }
                    }


                    if (computeinput == null)
                    {
                        // As a last resort the input is looked up by name among all children.
                        computeinput = children.FirstOrDefault(p => p.Name == title);
                    }
                    // isNewInput is true when the input was found by something other than the
                    // shared-address map, for example by title; only then is the address written
                    // back.
                    bool isNewInput = input != computeinput;
                    input = computeinput;

                    // Если вход не найден то ищем устройство по типу параметра 
                    if (input == null)
                    {
                        // Unmatched rows are logged at Trace and skipped; no input is created.
                        _logger.Trace(" Не нашел вход \"{0}\" № {1} Адрес={2}", title, number, adrHiadr);
                        continue;
                    }

                    if (input.IsHarmonics())
                    {
                        // For harmonics only the row whose description is "1" is applied, and pair
                        // rows with HiAdr 65505 are skipped.
                        if (descrip != "1") continue;
                    }
                    else if (input.IsPairsMeasurements() && hiAdr == 65505)
                    {
                        continue;
                    }

                    // служебные входы трактуются как настроечные
                    haveAnyParamsDevice = true;
                    // The Type column is not read here, so the input keeps the type it got from
                    // its template.
                    input.Pinnum = number;
                    input.Description = descrip;
                    input.Activity = true;
                    input.MaskGroups = _csv.GetCellValue(row, "MaskGroup", infoDevice.MaskGroup);
                    input.MaskCenters = GetMaskCenters(row, infoDevice);
                    var measureUnit = _csv.GetCellValue(row, "Spec", string.Empty);
                    if (!string.IsNullOrWhiteSpace(measureUnit))
                    {
                        input.MeasureUnit = measureUnit;
                    }
                    var discrete = input as IuDiscreteInput;
                    if (discrete != null)
                    {
                        // The poll period is taken from the cell without the clamp to -1 applied
                        // to schedule rows.
                        discrete.PeriodPolling = _csv.GetCellValue(row, "PollPeriod", infoDevice.PoolPeriod);
                        discrete.PeriodMeasure = GetPeriodMeasure(row, infoDevice.IzmPeriod);
                        var kf = _csv.GetCellValue(row, "Kf", 1);
                        discrete.Inversion = kf == DefaultKfValueForTSInversion;
                        // A named discrete input is recorded for the DTS pass.
                        var variableName = _csv.GetCellValue(row, "ExpElement", (string)null);
                        if (!string.IsNullOrWhiteSpace(variableName))
                        {
                            ds[variableName] = discrete;
                        }
                        if (isNewInput)
                        {
                            discrete.SetAdrHiadr(adrHiadr);
                        }
                    }
                    else
                    {
                        var controlInput = input as IuOutputTU;
                        if (controlInput != null)
                        {
                            controlInput.PeriodPolling = _csv.GetCellValue(row, "PollPeriod", infoDevice.PoolPeriod);
                            // The -1 default keeps the current hold time when the cell is missing.
                            var hold = _csv.GetCellValue(row, "7001", -1);
                            if (hold >= 0)
                                controlInput.TimeHold = hold;
                            controlInput.PeriodMeasure = GetPeriodMeasure(row, infoDevice.IzmPeriod);
                            if (isNewInput)
                            {
                                controlInput.SetAdrHiadr(adrHiadr);
                            }
                        }
                        else
                        {
                            var analog = input as IuAnalogInput;
                            if (analog != null)
                            {
                                var prop = analog.Properties;
                                prop.Threshold1.GetDoubleOrNull(_csv.GetCellValue(row, "TH1", string.Empty));
                                prop.Threshold2.GetDoubleOrNull(_csv.GetCellValue(row, "TH2", string.Empty));
                                prop.Threshold3.GetDoubleOrNull(_csv.GetCellValue(row, "TH3", string.Empty));
                                prop.Threshold4.GetDoubleOrNull(_csv.GetCellValue(row, "TH4", string.Empty));
                                prop.ApertVal.GetDoubleOrNull(_csv.GetCellValue(row, "ApertVal", string.Empty));
                                var csvKoef = _csv.GetCellValue(row, "7541", string.Empty);
                                analog.Coefficient = !string.IsNullOrWhiteSpace(csvKoef) ? csvKoef : _csv.GetCellValue(row, "Kf", "1");
                                double koef;
                                if (CalcKoefficient(analog, out koef)) analog.ApertVal *= koef;
                                analog.PeriodPolling = _csv.GetCellValue(row, "PollPeriod", infoDevice.PoolPeriod);
                                analog.PeriodMeasure = GetPeriodMeasure(row, infoDevice.IzmPeriod);
                                if (isNewInput)
                                {
                                    analog.SetAdrHiadr(adrHiadr);
                                }
                            }
                            else
                            {
                                var state = input as IuState;
                                if (state != null)
                                {
                                    state.PeriodPolling = _csv.GetCellValue(row, "PollPeriod", infoDevice.PoolPeriod);
                                    state.PeriodMeasure = GetPeriodMeasure(row, infoDevice.IzmPeriod);
                                    state.Properties.ApertVal?.GetDoubleOrNull(_csv.GetCellValue(row, "ApertVal", string.Empty));
                                    if (isNewInput)
                                    {
                                        state.SetAdrHiadr(adrHiadr);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Indexes into device.Children of the existing DTS inputs, collected before any
            // removal.
            var forClearing = new List<int>();
            // Удаляем ДТС. 
            foreach (var input in device.Children.OfType<IuInputDTS>())
            {
                // A null controller or agent stops the loop, and nothing is removed then.
                Controller kp = device.Controller;
                if (kp == null)
                    break;
                if (agent == null)
                    break;
                // Each DTS is deleted from the controller's configuration first and from the
                // device's children afterwards.
                kp.Config.DeleteIuInputDTS(input.Object, device);

                forClearing.Add(device.Children.IndexOf(input));
            }
            // Indices are removed in descending order so that earlier removals do not shift later
            // ones.
            forClearing.Sort((a, b) => b.CompareTo(a));
            foreach (var i in forClearing)
            {
                device.Children.RemoveAt(i);
            }

            // Создаём ДТС. Если какой-либо элемент не находится, то ДТС не создаётся.
            for (var row = 1; row <= _csv.CountRows(); row++)
            {
                var expression = _csv.GetCellValue(row, "Expression", string.Empty);
                if (!string.IsNullOrWhiteSpace(expression))
                {
                    // Example: "iu_12_N5 + 2 * iu_12_N6" gives SourceOff "iu_12_N5", operator " +
                    // 2 * " and SourceOn "iu_12_N6", the form SetCellDTS writes.
                    var match = Regex.Match(expression, RegExpDTSExpressionGroup);
                    // A DTS is rebuilt only when both sources were read with ExpElement names and
                    // the operator is exactly "+2*"; otherwise it is dropped.
                    if (match.Success && match.Groups.Count >= MaxDTSExpressionItemCount)
                    {
                        var groupSourceOn = match.Groups[InputOnName];
                        var groupSourceOff = match.Groups[InputOffName];
                        var groupOperator = match.Groups[ItemFormulaName];
                        if (groupSourceOn != null && !string.IsNullOrWhiteSpace(groupSourceOn.Value) && groupSourceOff != null && !string.IsNullOrWhiteSpace(groupSourceOff.Value) && groupOperator != null && !string.IsNullOrWhiteSpace(groupOperator.Value))
                        {
                            var varOn = groupSourceOn.Value.Replace(" ", string.Empty);
                            var varOff = groupSourceOff.Value.Replace(" ", string.Empty);
                            if (groupOperator.Value.Replace(" ", string.Empty) == DTSItemsExpression)
                            {
                                // Both names must have been read as ExpElement of discrete rows in
                                // the pass above.
                                ds.TryGetValue(varOn, out IuDiscreteInput inputOn);
                                ds.TryGetValue(varOff, out IuDiscreteInput inputOff);
                                if (inputOn != null && inputOff != null)
                                {
                                    var number = _csv.GetCellValue(row, "Number", 0);
                                    var name = _csv.GetCellValue(row, "Title", string.Empty);
                                    var descrip = string.Empty;
                                    name = ExtensionsModel.GetNameAndDescription(name, ref descrip);
                                    var hiAdr = _csv.GetCellValue(row, "HiAdr", -1);
                                    string refAdr = string.Empty;
                                    if (device.IsSupportCapability(IU_Capabilities.AdrITKSN))
                                    {
                                        refAdr = _csv.GetCellValue(row, "Ref850", string.Empty);
                                    }
                                    else
                                    {
                                        refAdr = _csv.GetCellValue(row, "Adr", "-1");
                                    }
                                    var adrHiadr = hiAdr + "|" + refAdr;
                                    // Active defaults to false and Type to DTS.
                                    var active = _csv.GetCellValue(row, "Active", false);
                                    var maskGroups = _csv.GetCellValue(row, "MaskGroup", infoDevice.MaskGroup);
                                    var maskCenters = GetMaskCenters(row, infoDevice);
                                    var measureUnit = _csv.GetCellValue(row, "Spec", string.Empty);
                                    var typeParameter = _csv.GetCellValue(row, "Type", IU_TData.DTS);

                                    // If the configuration cannot add a DTS, the loop stops and
                                    // later DTS rows are not processed.
                                    var dts = device.Controller.Config.AddIuDTSInput(device);
                                    if (dts == null)
                                        break;

                                    dts.Pinnum = number;
                                    dts.Name = name;
                                    dts.SourceOn = inputOn;
                                    dts.SourceOff = inputOff;
                                    dts.TypeParameter = typeParameter;
                                    dts.Description = descrip;
                                    dts.Activity = active;
                                    dts.MaskGroups = maskGroups;
                                    dts.MaskCenters = maskCenters;
                                    if (!string.IsNullOrWhiteSpace(measureUnit))
                                    {
                                        dts.MeasureUnit = measureUnit;
                                    }

                                    dts.SetAdrHiadr(adrHiadr);
                                    device.Children.Add(dts);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Получить время опроса. Если есть признак событийный, то установить период опроса 0
        /// </summary>
        /// <param name="row"></param>
        /// <param name="periodMeasure"></param>
        /// <returns></returns>
        private int GetPeriodMeasure(int row, int periodMeasure)
        {
            // An event-driven row (Change) always gets a measure period of 0, whatever IzmPeriod
            // holds.
            return _csv.GetCellValue(row, "Change", false) ? 0 : _csv.GetCellValue(row, "IzmPeriod", periodMeasure);
        }

        /// <summary>
        /// Lists the per-center files named in c.devs under "/TM" with ".1.csv" added; rows with a
        /// DevID of 0 or less are skipped.
        /// </summary>
        public IList<string> FileDevicesByCenter(IPackage package)
        {
            var list = new List<string>();
            if (_csv.FromArray(package.GetFile("c.devs.1.csv")))
            {
                for (var row = 1; row <= _csv.CountRows(); row++)
                {
                    var id = _csv.GetCellValue(row, "DevID", -5);
                    if (id > 0)
                    {
                        var filena = _csv.GetCellValue(row, "DevFileParam", string.Empty);
                        // Example: "3iu_12" becomes "3iu_12.1.csv", joined to "/TM" by
                        // CombineUnix.
                        if (!string.IsNullOrWhiteSpace(filena)) list.Add("/TM".CombineUnix(AddFileExtension(filena)));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Lists the device data files named in devs under "/TM" and, from the controller row,
        /// restores the RDU center types and the configuration source.
        /// </summary>
        public IList<string> FilesDevices(Controller kp, IPackage package)
        {
            var list = new List<string>();
            // Добавляем первый файл, в котором список каталогов для дочерних файлов
            if (_csv.FromArray(package.GetFile("devs.1.csv")))
            {
                for (var row = 1; row <= _csv.CountRows(); row++)
                {
                    var id = _csv.GetCellValue(row, "DevID", -5);
                    // ID 0 is the controller row; rows with a negative or missing DevID are
                    // skipped.
                    if (id >= 0)
                    {
                        if (id == 0)
                        {
                            var devOptionsString = _csv.GetCellValue(row, "DevOptions", string.Empty);
                            DevOptions devOptions = new DevOptions(devOptionsString);
                            int? channelCenters = devOptions.GetInteger("RDUChannels");
                            if (channelCenters.HasValue && channelCenters.Value >= 0)
                            {
                                // The RDUChannels bits turn on centers 0 to 7 that are currently
                                // unused; bits for other centers are ignored.
                                System.Collections.BitArray BRDUChannel = new System.Collections.BitArray(BitConverter.GetBytes(channelCenters.Value));
                                // Example: RDUChannels 5 sets bits 0 and 2, so centers 0 and 2
                                // that are NotUsed become NotSelectService, and other centers are
                                // left alone.
                                var channels = kp.Channels.Centers;
                                foreach (var ch in channels)
                                {
                                    int number = ch.NumberSection;
                                    if (number >= 0 && number < 8 && BRDUChannel[number])
                                    {
                                        if (ch.TypeServer == TypeServer.NotUsed)
                                        {
                                            ch.TypeServer = TypeServer.NotSelectService;
                                        }
                                    }
                                }
                            }
                            var nameDev = _csv.GetCellValue(row, "Title", string.Empty);
                            // The configuration source is found from the controller row's Title,
                            // and the row's options string is stored on the controller as it is.
                            var ivalue = KP_ConfigurationSourceExtension.GetSourceTypeByName(nameDev).ToUint();
                            kp.TM_IU.ConfigurationSourceValue = (int)ivalue;
                            kp.TM_IU.ConfigurationSourceOptions = devOptionsString;
                        }
                        else
                        {
                            var filena = _csv.GetCellValue(row, "DevFileParam", string.Empty);
                            // Device rows add their data file, for example "iu_12" as
                            // "iu_12.1.csv" under "/TM".
                            if (!string.IsNullOrWhiteSpace(filena)) list.Add("/TM".CombineUnix(AddFileExtension(filena)));
                        }
                    }
                }
            }
            // chans is listed only when at least one device file has been found.
            if (list.Any()) list.Add("/TM".CombineUnix("chans.1.csv"));
            return list;
        }

        /// <summary>
        /// Returns false for no coefficient or a coefficient of exactly 1, so callers leave the
        /// aperture unscaled.
        /// </summary>
        private bool CalcKoefficient(IuAnalogInput input, out double koef)
        {
            var value = _calc.CalcCoefficient(input);
            if (value.HasValue && value.Value != 1)
            {
                koef = value.Value;
                return true;
            }
            koef = 1d;
            return false;
        }

        /// <summary>
        /// Получаем наименование переменной для входа с учетом формата комментариев в EXP файле для iu-устройств
        /// </summary>
        /// <param name="io"></param>
        /// <param name="uniqueStartName"></param>
        /// <returns></returns>
        private string GetExpressionElement(InputOutput io, string uniqueStartName)
        {
            // Example: base "iu_12" and MeasurementID 5 give "iu_12_N5"; spaces in the base become
            // '_'.
            var uniqeNameBegin = uniqueStartName.Replace(" ", "_");
            return string.Format("{0}_N{1}", uniqeNameBegin, io.MeasurementID.ToString());
        }

        /// <summary>
        /// Добавляет расширение к файлу из сета.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static string AddFileExtension(string filename)
        {
            // Example: "iu_12" gives "iu_12.1.csv", and a null name gives ".1.csv".
            return filename + ".1.csv";
        }
        #endregion
    }
}
