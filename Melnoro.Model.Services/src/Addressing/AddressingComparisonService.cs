/*
 * Does one of three jobs, chosen by which constructor is used. It can build addressing data from a
 * controller and optionally write it to a JSON file. It can compare two addressing blocks row by
 * row. It can flatten two compared blocks into lists, optionally keeping only unique entries. Each
 * constructor gives the base class a stage count, and the work loops call NextStage per item and
 * check IsStopRequestedNotify so they can stop early. Run picks the job from _serviceType. Results
 * go either to a callback or to KPAddressingData, and each finished path ends with NotifyComplete
 * or NotifyFail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using Newtonsoft.Json;
using NLog;
using Melnoro.CfgFiles.Common.Addressing;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Logic.KP.Measurements;
using Melnoro.Strings.Properties;
using Melnoro.Model.Services.Addressing.Interfaces;

namespace Melnoro.Model.Services.Addressing
{
    /// <summary>
    /// Сервис сравнения адресации.
    /// </summary>
    public class AddressingComparisonService : CancelableServiceBase
    {
        #region Field
        //------------------------------------------------------------------------
        // Field
        //------------------------------------------------------------------------

        #region Classfield

        private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion

        /// <summary>
        /// Failure messages are prefixed with CurrentTaskName() and passed both to the logger and
        /// to NotifyFail.
        /// </summary>
        private const string KPBlockDatasIsEmpty = "Отсутсвуют данные адресации по контроллеру";
        private const string OneOrMoreBlockDatasIsEmpty = "Один из двух блоков данных пуст: сравнение невозможно";
        /// <summary>
        /// {0} is filled with the numeric value of the unsupported service type in Run.
        /// </summary>
        private const string AddressingComparisonUnknownServiceType = "Сервис сравнения адресации: Данный тип сервиса [{0}] не поддержан";
        private const string GenerateAddressingData = "Формирование адресации контроллера";
        private const string SaveAddressingDataToFileJsonName = "Сохранение адресации контроллера в файл *.json";
        private const string CompareAddressingBlockDatasName = "Сравнение двух блоков адресации";
        private const string FilterExistBlockOfAddresName = "Фильтрация данных блоков адресации";

        /// <summary>
        /// Set only by the compare constructor. It may be null, so it is checked before being
        /// invoked.
        /// </summary>
        private readonly Action<IBlockOfAddressingUnitsForComparison, IBlockOfAddressingUnitsForComparison> _afterCompleteComparingData;
        /// <summary>
        /// Set only by the filter constructor. It may be null, so it is checked before being
        /// invoked.
        /// </summary>
        private readonly Action<IList<IUnitForComparison>, IList<IUnitForComparison>> _afterCompleteFilterData;

        /// <summary>
        /// Both blocks are used by the compare job and by the filter job.
        /// </summary>
        private IBlockOfAddressingUnitsForComparison _firstBlockData;
        private IBlockOfAddressingUnitsForComparison _secondBlockData;
        /// <summary>
        /// The filter results. They stay on the object after FilterBlockDatas has passed them to
        /// the callback.
        /// </summary>
        private IList<IUnitForComparison> _firstComparisonUnits;
        private IList<IUnitForComparison> _secondsComparisonUnits;

        /// <summary>
        /// Set once by each constructor. It decides both what Run does and what CurrentTaskName
        /// reports.
        /// </summary>
        private AddressingComparisonServiceType _serviceType;

        /// <summary>
        /// Read only by IsVisibleAddressingUnit, which means it matters only for the filter job.
        /// </summary>
        private bool _onlyUniqAddressing;

        #region GenerateAddressingData

        private Model.KP.Controller _kp;

        /// <summary>
        /// Null until GenerateAndSaveAddressingDataToFile runs, and then exposed through
        /// KPAddressingData.
        /// </summary>
        private AddressingComparisonData _kpAddressingComparisonData;
        private string _addressingDataFilePath;
        #endregion
        #endregion

        #region Ctors
        //------------------------------------------------------------------------
        // Ctors
        //------------------------------------------------------------------------
        /// <summary>
        /// Конструктор для генерации данных адресации контроллера и сохранения в файл.
        /// </summary>
        /// <param name="services">Сервис локатор.</param>
        /// <param name="kp">Контроллер КП.</param>
        /// <param name="filePath">Имя файла, куда будут сохранены данные адресации.</param>
        public AddressingComparisonService(IServiceLocator services, Model.KP.Controller kp, string filePath)
            : base(services, GenerateAddressingDataStagesCount(kp))
        {
            // The base class has already received the stage count from
            // GenerateAddressingDataStagesCount, which is 0 when kp is null. An empty filePath
            // means the data is only generated and not saved.
            _serviceType = AddressingComparisonServiceType.GenerateAddressingDataAndSaveToFileJson;
            _kp = kp;
            _addressingDataFilePath = filePath;
        }

        /// <summary>
        /// Конструктор для сравнения двух блоков данных адресации.
        /// </summary>
        /// <param name="services">Сервис локатор.</param>
        /// <param name="firstBlock">Первый блок данных адресации для сравнения.</param>
        /// <param name="secondBlock">Второй блок данных адресации для сравнения.</param>
        /// <param name="afterCompleteComparingData">Действие, для выполнения по завершению сравнения двух блоков данных адресации.
        /// Будет вызвано вне графического потока.</param>
        public AddressingComparisonService(IServiceLocator services, IBlockOfAddressingUnitsForComparison firstBlock, IBlockOfAddressingUnitsForComparison secondBlock
            , Action<IBlockOfAddressingUnitsForComparison, IBlockOfAddressingUnitsForComparison> afterCompleteComparingData)
            : base(services, firstBlock.CountAddressingUnits() + 1)
        {
            // firstBlock is used in the base call, so it must not be null. The stage count is the
            // first block's unit count plus one.
            _serviceType = AddressingComparisonServiceType.CompareAddressingBlockDatas;
            _firstBlockData = firstBlock;
            _secondBlockData = secondBlock;
            _afterCompleteComparingData = afterCompleteComparingData;
        }

        /// <summary>
        /// Конструктор для фильтрации данных двух блоков данных адресации.
        /// </summary>
        /// <param name="services">Сервис локатор.</param>
        /// <param name="firstBlock">Первый блок данных для фильтрации.</param>
        /// <param name="secondBlock">Второй блок данных для фильтрации.</param>
        /// <param name="onlyUniq">Отображать только уникальные элементы адресации.</param>
        /// <param name="afterCompleteFilterData">Действие, для выполнения по завершению фильтрации данных двух блоков данных адресации.
        /// Будет вызвано вне графического потока.</param>
        public AddressingComparisonService(IServiceLocator services, IBlockOfAddressingUnitsForComparison firstBlock, IBlockOfAddressingUnitsForComparison secondBlock, bool onlyUniq
            , Action<IList<IUnitForComparison>, IList<IUnitForComparison>> afterCompleteFilterData)
            : base(services, firstBlock.CountComparisonAddressingUnits() + secondBlock.CountComparisonAddressingUnits() + 1)
        {
            // Both blocks are used in the base call, so neither may be null. The stage count is
            // the sum of both blocks' comparison unit counts plus one.
            _serviceType = AddressingComparisonServiceType.FilterExistBlockOfAddres;
            _firstBlockData = firstBlock;
            _secondBlockData = secondBlock;
            _onlyUniqAddressing = onlyUniq;
            _afterCompleteFilterData = afterCompleteFilterData;

        }
        #endregion

        #region Properties
        //------------------------------------------------------------------------
        // Properties
        //------------------------------------------------------------------------
        /// <summary>
        /// Данные адресации контроллера.
        /// </summary>
        public AddressingComparisonData KPAddressingData
        {
            get { return _kpAddressingComparisonData; }
        }
        #endregion

        #region Perform
        //------------------------------------------------------------------------
        // Perform
        //------------------------------------------------------------------------
        /// <summary>
        /// Выполнить.
        /// </summary>
        public override void Run()
        {
            // The base Run is called before the job is chosen.
            base.Run();
            switch (_serviceType)
            {
                case AddressingComparisonServiceType.GenerateAddressingDataAndSaveToFileJson:
                    GenerateAndSaveAddressingDataToFile();
                    break;
                case AddressingComparisonServiceType.CompareAddressingBlockDatas:
                    CompareBlockDatas();
                    break;
                case AddressingComparisonServiceType.FilterExistBlockOfAddres:
                    FilterBlockDatas();
                    break;
                default:
                    // An unknown type is logged and then reported as a success, not as a failure.
                    _logger.Info(AddressingComparisonUnknownServiceType, (int)_serviceType);
                    NotifyComplete(true);
                    break;
            }
        }

        /// <summary>
        /// Загрузить данные адресации из контроллера для сравнения.
        /// </summary>
        /// <param name="kp">Контроллер.</param>
        /// <returns>Данные адресации с КП для сравнения.</returns>
        private AddressingComparisonData LoadAddressingDataFromKP(KP.Controller kp)
        {
            // An object is always returned. When kp is null it has no name, no date and no blocks.
            AddressingComparisonData kpAddressingComparisonData = new AddressingComparisonData();
            if (kp == null)
                return kpAddressingComparisonData;
            kpAddressingComparisonData.Name = kp.Name;
            kpAddressingComparisonData.DateTime = DateTime.Now;
            // Controllers that support addressing tables give one block per table. Other
            // controllers give one block per center channel, built from the IEC 870 maps.
            if (kp.SupportAddressingTables())
            {
                var tablesInfo = kp.LoadTablesInfo(true);
                if (!tablesInfo.IsNullOrEmpty())
                {
                    foreach (TableInfo tableInfo in tablesInfo)
                    {
                        // On a stop request, the blocks added so far are returned. The caller then
                        // checks for the stop again.
                        if (IsStopRequestedNotify())
                            return kpAddressingComparisonData;
                        // One stage is counted for each table read.
                        NextStage();
                        AddressingBlockData blockData = new AddressingBlockData();
                        blockData.IdBlock = tableInfo.ID;
                        blockData.Name = tableInfo.Name;
                        blockData.Protocol = tableInfo.ProtocolType;
                        blockData.Type = Resources.AddressingTable;
                        blockData.UsedCenterNumbers = tableInfo.UsedCenterNumbers;
                        // For a table with no measurements, AddressingDatas is not set here, but
                        // the block is still added.
                        if (!tableInfo.MeasurementAddressingInfos.IsNullOrEmpty())
                        {
                            blockData.AddressingDatas = new List<MeasurementAddressingData>();
                            foreach (MeasurementAddressingInfo info in tableInfo.MeasurementAddressingInfos)
                            {
                                MeasurementAddressingData data = new MeasurementAddressingData(info.TOI);
                                data.Address = info.AddressObjInf;
                                data.ModuleName = info.ModuleName;
                                data.Name = info.Name;
                                data.Description = info.Description;
                                blockData.AddressingDatas.Add(data);
                            }
                        }
                        kpAddressingComparisonData.AddBlockData(blockData);
                    }
                }
            }
            else
            {
                // Channels are looked up by NumberSection for each index from 0 to MaxChannels() -
                // 1. An index with no matching channel is skipped.
                var channels = kp.Channels.Centers.ToArray();
                var mapIoaIec870 = kp.GetMapIoaIec870(KP.IoaStorage.ModeMap.AnyData);
                var mapIoaCommandIec870 = kp.GetMapIoaCommandIec870();
                for (int i = 0; i < kp.MaxChannels(); i++)
                {
                    var channel = channels.FirstOrDefault(pu => pu.NumberSection == i);
                    if (channel == null)
                        continue;
                    // When the command map is empty, a channel is skipped if it has no data map
                    // entry. For example, with channels 0 and 1 and data only for 0, only block 0
                    // is built. If any commands exist, both are built, because the commands are
                    // added to every block later.
                    if (!mapIoaCommandIec870.Any() && (i >= mapIoaIec870.Count() || mapIoaIec870[i].IsNullOrEmpty()))
                        continue;
                    if (IsStopRequestedNotify())
                        return kpAddressingComparisonData;
                    NextStage();
                    AddressingBlockData blockData = new AddressingBlockData();
                    blockData.Name = channel.NameView;
                    blockData.Center = channel.NumberSection;
                    blockData.Protocol = channel.NameProtocol;
                    blockData.Type = channel.TypeServer.Name();
                    blockData.UsedCenterNumbers = new List<int>(new[] { channel.NumberSection });
                    blockData.AddressingDatas = new List<MeasurementAddressingData>();
                    // For an index past the end of the map, the block is still added with an empty
                    // list.
                    if (i < mapIoaIec870.Count())
                    {
                        // Addresses are handled in ascending order. One address can hold several
                        // elements, and each becomes its own entry with the same Address.
                        foreach (var mapElement in mapIoaIec870[i].OrderBy(d => d.Key))
                        {
                            foreach (var element in mapElement.Value)
                            {
                                // Only KP.InputOutput elements are taken here. Anything else is
                                // skipped.
                                KP.InputOutput io = element as KP.InputOutput;
                                if (io == null)
                                    continue;
                                var toi = io.GetToi();
                                var type = ExtensionsIoa.TOIType.Common;
                                MeasurementAddressingData data = new MeasurementAddressingData(toi);
                                // The map key is cast to uint to make the address.
                                data.Address = (uint)mapElement.Key;
                                data.ModuleName = io.ParentName(false);
                                data.Name = io.NameFullyBy(type);
                                data.Description = io.Description;
                                blockData.AddressingDatas.Add(data);
                            }
                        }
                    }
                    kpAddressingComparisonData.AddBlockData(blockData);
                }
                // Command addresses do not belong to a single channel. Each command entry is added
                // to every block built above, and each block gets its own new instance made from
                // data.
                if (mapIoaCommandIec870.Any())
                {
                    foreach (var mapElement in mapIoaCommandIec870.OrderBy(d => d.Key))
                    {
                        foreach (var element in mapElement.Value)
                        {
                            var tu = element as KP.IOutputTu;
                            if (tu == null)
                                continue;
                            var toi = tu.GetToiCommand();
                            if (toi == null)
                                continue;
                            MeasurementAddressingData data = new MeasurementAddressingData(toi);
                            data.Address = (uint)mapElement.Key;
                            data.Name = tu.Self.NameFullyBy(ExtensionsIoa.TOIType.Command);
                            data.Description = tu.Self.Description;
                            // If the channel loop built no blocks, the command entries have
                            // nowhere to go and are dropped. This loop does not call NextStage and
                            // does not check for stop requests.
                            if (kpAddressingComparisonData.BlockDatas.IsNullOrEmpty())
                                continue;
                            foreach (var blockData in kpAddressingComparisonData.BlockDatas)
                            {
                                if (blockData.AddressingDatas == null)
                                    blockData.AddressingDatas = new List<MeasurementAddressingData>();
                                blockData.AddressingDatas.Add(new MeasurementAddressingData(data));
                            }
                        }
                    }
                }

            }
            return kpAddressingComparisonData;
        }

        /// <summary>
        /// Генерировать данные адресации и сохранить в файл.
        /// </summary>
        private void GenerateAndSaveAddressingDataToFile()
        {
            // Without a controller there is nothing to load, so the job fails.
            if (_kp == null)
            {
                string message = CurrentTaskName() + ": " + KPBlockDatasIsEmpty;
                _logger.Error(message);
                NotifyFail(message);
                return;
            }
            _kpAddressingComparisonData = LoadAddressingDataFromKP(_kp);
            // A stop during loading returns here without calling NotifyComplete or NotifyFail.
            if (IsStopRequestedNotify())
                return;
            // With no path, the job counts as a success. The data is then read through
            // KPAddressingData.
            if (string.IsNullOrWhiteSpace(_addressingDataFilePath))
            {
                NotifyComplete(true);
                return;
            }
            try
            {
                // The output is indented and null properties are left out. StreamWriter(path)
                // overwrites any file that already exists.
                JsonSerializer serializer = new JsonSerializer();
                serializer.Formatting = Formatting.Indented;
                serializer.NullValueHandling = NullValueHandling.Ignore;
                using (StreamWriter sw = new StreamWriter(_addressingDataFilePath))
                {
                    using (JsonWriter writer = new JsonTextWriter(sw))
                    {
                        serializer.Serialize(writer, _kpAddressingComparisonData);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while opening or writing the file fails the job.
                // _kpAddressingComparisonData stays filled all the same.
                string message = CurrentTaskName() + ": Не удалось сохранить файл адресации";
                _logger.Error(message);
                _logger.Error(ex);
                NotifyFail(message);
                return;
            }
            NotifyComplete(true);
        }

        /// <summary>
        /// Сравнить два блока данных адресации.
        /// </summary>
        private void CompareBlockDatas()
        {
            // The comparison needs both sides, so a null block fails the job.
            if (_firstBlockData == null || _secondBlockData == null)
            {
                string message = CurrentTaskName() + ": " + OneOrMoreBlockDatasIsEmpty;
                _logger.Error(message);
                NotifyFail(message);
                return;
            }
            // Called on both blocks before any rows are added to them.
            _firstBlockData.PrepareToRefreshComparisonData();
            _secondBlockData.PrepareToRefreshComparisonData();
            Dictionary<UInt32, List<MeasurementAddressingData>> duplicateFirstBlockData;
            // The main dictionary holds one unit per address. The other units that share an
            // address come back through the out dictionary, which may be null and is checked
            // before use.
            Dictionary<UInt32, MeasurementAddressingData> sortedFirstBlockAddressing = _firstBlockData.GetSortedAddressingUnits(out duplicateFirstBlockData);
            Dictionary<UInt32, List<MeasurementAddressingData>> duplicateSecondBlockData;
            Dictionary<UInt32, MeasurementAddressingData> sortedSecondBlockAddressing = _secondBlockData.GetSortedAddressingUnits(out duplicateSecondBlockData);
            // Builds the union of addresses, each once, in ascending order. For example, first
            // {5,1} and second {3,5} give 1, 3, 5. If the second block has no addresses, the first
            // block's keys keep the dictionary's own order.
            List<uint> addresses = sortedFirstBlockAddressing.Keys.IsNullOrEmpty() ? new List<uint>() : sortedFirstBlockAddressing.Keys.ToList();
            if (!sortedSecondBlockAddressing.Keys.IsNullOrEmpty())
            {
                addresses = (from mad in addresses.Concat(sortedSecondBlockAddressing.Keys).Distinct()
                             orderby mad ascending
                             select mad).ToList();
            }
            // With no addresses at all, the blocks are still linked and the callback still runs
            // before success is reported.
            if (addresses.IsNullOrEmpty())
            {
                _firstBlockData.SetComparedBlock(_secondBlockData);
                _afterCompleteComparingData?.Invoke(_firstBlockData, _secondBlockData);
                NotifyComplete(true);
                return;
            }
            // Both blocks share one row counter, so entries at the same address sit on the same
            // row index in each block.
            uint row = 0;
            foreach (UInt32 address in addresses)
            {
                if (IsStopRequestedNotify())
                    return;
                NextStage();
                bool isFirstBlockAddressingContainAddressing = sortedFirstBlockAddressing.TryGetValue(address, out MeasurementAddressingData unitFromFirstBlockAddressing);
                bool isSecondBlockAddressingContainAddressing = sortedSecondBlockAddressing.TryGetValue(address, out MeasurementAddressingData unitFromSecondBlockAddressing);
                // The last argument is true when the address exists only in this block. For
                // example, if address 3 is only in the second block, the first block gets an empty
                // unit on that row and the second gets a unit marked with true.
                if (isFirstBlockAddressingContainAddressing)
                    _firstBlockData.AddComparisonUnit(address, row, unitFromFirstBlockAddressing, !isSecondBlockAddressingContainAddressing);
                else
                    _firstBlockData.AddComparisonEmptyUnit(address, row);
                if (isSecondBlockAddressingContainAddressing)
                    _secondBlockData.AddComparisonUnit(address, row, unitFromSecondBlockAddressing, !isFirstBlockAddressingContainAddressing);
                else
                    _secondBlockData.AddComparisonEmptyUnit(address, row);
                row++;
                List<MeasurementAddressingData> duplicate1 = null;
                List<MeasurementAddressingData> duplicate2 = null;
                // The single | runs both lookups, so duplicate1 and duplicate2 are both filled
                // even when the first lookup succeeds. With || the second lookup would be skipped.
                if ((duplicateFirstBlockData != null && duplicateFirstBlockData.TryGetValue(address, out duplicate1))
                    | (duplicateSecondBlockData != null && duplicateSecondBlockData.TryGetValue(address, out duplicate2)))
                {
                    // diff counts how many more duplicates the first block has. While it is
                    // positive, each first-block duplicate row also gets an empty duplicate in the
                    // second block. For example, 3 against 1 gives diff 2 and adds two empty
                    // second-block rows.
                    int ioa1 = duplicate1.IsNullOrEmpty() ? 0 : duplicate1.Count;
                    int ioa2 = duplicate2.IsNullOrEmpty() ? 0 : duplicate2.Count;
                    int diff = ioa1 - ioa2;
                    if (ioa1 > 0)
                    {
                        foreach (MeasurementAddressingData descr in duplicate1)
                        {
                            _firstBlockData.AddComparisonDuplicateUnit(address, row, descr);
                            if (diff > 0)
                            {
                                _secondBlockData.AddComparisonEmptyDuplicateUnit(address, row);
                                diff--;
                            }
                            row++;
                        }
                    }
                    // The same padding is done the other way: while the second block has more
                    // duplicates, the first block gets empty duplicate rows.
                    int diff2 = ioa2 - ioa1;
                    if (ioa2 > 0)
                    {
                        foreach (MeasurementAddressingData descr in duplicate2)
                        {
                            _secondBlockData.AddComparisonDuplicateUnit(address, row, descr);
                            if (diff2 > 0)
                            {
                                _firstBlockData.AddComparisonEmptyDuplicateUnit(address, row);
                                diff2--;
                            }
                            row++;
                        }
                    }
                }
            }
            // The blocks are linked only after every row has been added.
            _firstBlockData.SetComparedBlock(_secondBlockData);

            // The callback runs on the thread that runs this service.
            if (_afterCompleteComparingData != null)
            {
                _afterCompleteComparingData.Invoke(_firstBlockData, _secondBlockData);
            }
            NotifyComplete(true);
        }

        /// <summary>
        /// Фильтровать данные блоков адресации.
        /// </summary>
        private void FilterBlockDatas()
        {
            // A null block gives an empty list. A stop is checked between the two blocks.
            _firstComparisonUnits = GetAddressingUnits(_firstBlockData); //блок 1
            if (IsStopRequestedNotify())
                return;
            _secondsComparisonUnits = GetAddressingUnits(_secondBlockData); //блок 2
            if (_afterCompleteFilterData != null)
            {
                _afterCompleteFilterData.Invoke(_firstComparisonUnits, _secondsComparisonUnits);
            }
            NotifyComplete(true);
        }
        #endregion

        #region Helpers
        //------------------------------------------------------------------------
        // Helpers
        //------------------------------------------------------------------------
        /// <summary>
        /// Определить необходимо ли сравниваемый элемент адресации для отображения.
        /// </summary>
        /// <param name="unit">Элемент адресации для сравнения.</param>
        /// <returns><c>true</c>, - отображать; <c>false</c>, - иначе.</returns>
        private bool IsVisibleAddressingUnit(IUnitForComparison unit)
        {
            // When only unique units are wanted, a unit is kept if it is unique or if it has empty
            // data. Otherwise every unit is kept.
            return !_onlyUniqAddressing || unit.IsUniq() || unit.IsEmptyData();
        }

        /// <summary>
        /// Получить линейный лист элементов сравнения адресации.
        /// </summary>
        /// <param name="block">Блок для получения линейного листа элементов сравнения адресации.</param>
        /// <returns>Линейный лист элементов сравнения адресации.</returns>
        private IList<IUnitForComparison> GetAddressingUnits(IBlockOfAddressingUnitsForComparison block)
        {
            // The list puts each visible main unit first, followed at once by its duplicates. A
            // hidden main unit hides its duplicates too. Only main units call NextStage.
            List<IUnitForComparison> comparisonUnits = new List<IUnitForComparison>();
            if (block == null)
                return comparisonUnits;
            Dictionary<UInt32, IUnitForComparison> data = block.GetAddressingUnitsData();
            if (data.IsNullOrEmpty())
                return comparisonUnits;
            Dictionary<UInt32, IList<IUnitForComparison>> duplicateData = block.GetDuplicateAddressingUnitsData();
            foreach (var pair in data)
            {
                if (IsStopRequestedNotify())
                    return comparisonUnits;
                NextStage();
                var address = pair.Key;
                var unit = pair.Value;
                if (IsVisibleAddressingUnit(unit))
                {
                    comparisonUnits.Add(unit);
                    // The empty check also covers a null duplicate dictionary before TryGetValue
                    // runs.
                    if (!duplicateData.IsNullOrEmpty() && duplicateData.TryGetValue(address, out var duplicates))
                    {
                        comparisonUnits.AddRange(duplicates);
                    }
                }
            }
            return comparisonUnits;
        }

        /// <summary>
        /// Получить наименование текущей задачи в сервисе.
        /// </summary>
        /// <returns>Наименование текущей задачи в сервисе.</returns>
        private string CurrentTaskName()
        {

            // For the generate job, the task name depends on whether a file path was given.
            switch (_serviceType)
            {
                case AddressingComparisonServiceType.GenerateAddressingDataAndSaveToFileJson:
                    if (string.IsNullOrWhiteSpace(_addressingDataFilePath))
                        return GenerateAddressingData;
                    return SaveAddressingDataToFileJsonName;
                case AddressingComparisonServiceType.CompareAddressingBlockDatas:
                    return CompareAddressingBlockDatasName;
                case AddressingComparisonServiceType.FilterExistBlockOfAddres:
                    return FilterExistBlockOfAddresName;
                default:
                    return String.Empty;
            }

        }

        /// <summary>
        /// Блок-метод, вычисляет максимальное количество тактов для процесса генерации данных адресации контроллера и их сохранения в файл.
        /// </summary>
        /// <param name="kp">Контроллер.</param>
        /// <returns>Максимальное количество тактов для процесса генерации данных адресации контроллера.</returns>
        private static int GenerateAddressingDataStagesCount(KP.Controller kp)
        {
            // Used before the base constructor runs, so a null kp gives 0 stages instead of
            // throwing.
            if (kp == null)
                return 0;
            if (kp.SupportAddressingTables())
            {
                if ((kp?.Addressing != null) && !kp.Addressing.Tables.IsNullOrEmpty())
                {
                    // Counts regular tables plus default tables. For example, 4 tables and 2
                    // default tables give 6 stages.
                    return kp.Addressing.Tables.Count + (kp.Addressing.DefaultTables.IsNullOrEmpty() ? 0 : kp.Addressing.DefaultTables.Count);
                }
                return 0;
            }

            if ((kp?.Channels != null) && !kp.Channels.Centers.IsNullOrEmpty())
            {
                // Without addressing tables, the stage count is the number of center channels.
                return kp.Channels.Centers.Count();
            }
            return 0;
        }

        #endregion
    }
}
