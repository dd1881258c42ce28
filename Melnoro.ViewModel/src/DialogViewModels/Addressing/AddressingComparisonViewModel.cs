using GalaSoft.MvvmLight;
using Grid;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles.Common.Addressing;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Addressing;
using Melnoro.Strings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Melnoro.Model.Services.Addressing.Interfaces;

namespace Melnoro.ViewModel.DialogViewModels.Addressing
{
    /// <summary>
    /// Сравнение блоков имен вариативной телеметрии
    /// </summary>
    public class AddressingComparisonViewModel : ViewModelBase
    {
        #region Поля и свойства

        /// <summary>
        /// Шаблон имени сравненного блока
        /// </summary>
        private const string ComparedBlockNameTemplate = "Информация по {0}";

        /// <summary>
        /// Шаблон краткого наименования типа блока телеметрии
        /// </summary>
        private const string TypeCenterShortTemplate = "К{0}";

        /// <summary>
        /// Шаблон наименования типа блока телеметрии
        /// </summary>
        private const string TypeCenterTemplate = "К{0} - {1}";

        /// <summary>
        /// Шаблон краткого обозначения типа блока вариативной телеметрии
        /// </summary>
        private const string TypeTableShortTemplate = "ID{0}";

        /// <summary>
        /// Шаблон наименования типа блока вариативной телеметрии
        /// </summary>
        private const string TypeTableTemplate = "ID{0} - {1}";

        /// <summary>
        /// Выключатель группового существования адресующего звена
        /// </summary>
        private bool _onlyUniqAddressingUnits;

        /// <summary>
        /// Блок адресации КП
        /// </summary>
        private readonly AddressingComparisonData KPAddressingData;

        /// <summary>
        /// Блок адресации, с которым производится сравнение
        /// </summary>
        private readonly AddressingComparisonData ToCompareAddressingData;

        /// <summary>
        /// Выбранный блок адресации КП
        /// </summary>
        private BlockOfAddressingUnitsForComparisonViewModel _selectedKPBlock;

        /// <summary>
        /// Выбранный блок адресации, с которым производится сравнение
        /// </summary>
        private BlockOfAddressingUnitsForComparisonViewModel _selectedToCompareBlock;

        /// <summary>
        /// Ссылка на сравниваемый блок в контексте КП
        /// </summary>
        private BlockOfAddressingUnitsForComparisonViewModel _comparedKPBlock;

        /// <summary>
        /// Ссылка на сравниваемый блок в контексте файла
        /// </summary>
        private BlockOfAddressingUnitsForComparisonViewModel _comparedToCompareBlock;

        /// <summary>
        /// Блок адресации для сравнения в контексте КП
        /// </summary>
        private ObservableCollection<UnitForComparisonViewModel> _srcComparisonAddressingUnits;

        /// <summary>
        /// Блок адресации для сравнения в контексте файла
        /// </summary>
        private ObservableCollection<UnitForComparisonViewModel> _toComparisonAddressingUnits;

        /// <summary>
        /// Команда сравнения блоков адресации
        /// </summary>
        private ICommand _compareBlockOfAddressingUnits;

        #region Info КП

        /// <summary>
        /// КП
        /// </summary>
        private readonly Controller _kp;

        /// <summary>
        /// КП
        /// </summary>
        public Controller KP => _kp;

        /// <summary>
        /// Имя КП
        /// </summary>
        public string KPName => _kp != null ? _kp.NameView : string.Empty;

        /// <summary>
        /// Путь к открытому файлу сравнения
        /// </summary>
        public string ToCompareFilePath { get; private set; }

        /// <summary>
        /// Имя КП открытого файла сравнения
        /// </summary>
        public string ToCompareKPName { get; private set; }

        /// <summary>
        /// Дата и время сохранения открытого файла сравнения
        /// </summary>
        public DateTime ToCompareDateTime { get; private set; }

        /// <summary>
        /// Дата и время сохранения открытого файла сравнения
        /// </summary>
        public string ToCompareDateValue => ToCompareDateTime == DateTime.MinValue ? string.Empty : ToCompareDateTime.ToString();

        #endregion

        #region Info KP Blocks

        /// <summary>
        /// Выбранный блок адресации КП
        /// </summary>
        public BlockOfAddressingUnitsForComparisonViewModel SelectedKPBlock
        {
            get => _selectedKPBlock;
            set
            {
                _selectedKPBlock = value;

                // The compared flag depends on the selection, so it is raised together with it.
                RaisePropertyChanged(() => SelectedKPBlock);
                RaisePropertyChanged(() => SelectedKPBlockCompared);
            }
        }

        /// <summary>
        /// Выбранный блок адресации, с которым производится сравнение
        /// </summary>
        public BlockOfAddressingUnitsForComparisonViewModel SelectedToCompareBlock
        {
            get => _selectedToCompareBlock;
            set
            {
                _selectedToCompareBlock = value;

                RaisePropertyChanged(() => SelectedToCompareBlock);
                RaisePropertyChanged(() => SelectedToCompareBlockCompared);
            }
        }

        /// <summary>
        /// Выбранный блок адресации КП был сравнен
        /// </summary>
        public bool SelectedKPBlockCompared => SelectedKPBlock == _comparedKPBlock;

        /// <summary>
        /// Выбранный блок адресации, с которым производится сравнение, был сравнен
        /// </summary>
        public bool SelectedToCompareBlockCompared => SelectedToCompareBlock == _comparedToCompareBlock;

        /// <summary>
        /// Имя блока адресации КП, который был сравнен
        /// </summary>
        public string ComparedKPBlockName
        {
            get
            {
                // Empty until the first successful comparison.
                if (_comparedKPBlock == null)
                {
                    return string.Empty;
                }

                return string.Format(ComparedBlockNameTemplate, _comparedKPBlock.Name);
            }
        }

        /// <summary>
        /// Имя блока адресации, который был сравнен
        /// </summary>
        public string ComparedToCompareBlockName
        {
            get
            {
                if (_comparedToCompareBlock == null)
                {
                    return string.Empty;
                }

                return string.Format(ComparedBlockNameTemplate, _comparedToCompareBlock.Name);
            }
        }

        #endregion

        #region Statistics KP

        /// <summary>
        /// Тип протокола КП
        /// </summary>
        public string KPProtocol => _comparedKPBlock?.Protocol ?? string.Empty;

        /// <summary>
        /// Тип КП, разновидность
        /// </summary>
        public string KPType => GetType(_comparedKPBlock);

        /// <summary>
        /// Количество адресов блока адресации КП
        /// </summary>
        public int KPAddressesCount => GetValidAddressesCount(SrcComparisonAddressingUnits);

        /// <summary>
        /// Количество пробелов в адресации блока адресации КП
        /// </summary>
        public int KPCountMissingAddresses => GetEmptyAddressesCount(SrcComparisonAddressingUnits);

        /// <summary>
        /// Имеются ли дубли адресов блока адресации КП
        /// </summary>
        public bool KPDuplicateAddressesExist => KPCountDuplicateAddresses != 0;

        /// <summary>
        /// Количество дублей адресов блока адресации КП
        /// </summary>
        public int KPCountDuplicateAddresses => GetDuplicateAddressesCount(SrcComparisonAddressingUnits);

        #endregion

        #region Statistics ToCompare

        /// <summary>
        /// Тип протокола, для которого был сделан файл сравнения
        /// </summary>
        public string ToCompareProtocol => _comparedToCompareBlock?.Protocol ?? string.Empty;

        /// <summary>
        /// Тип КП, разновидность, для которого был сделан файл сравнения
        /// </summary>
        public string ToCompareType => GetType(_comparedToCompareBlock);

        /// <summary>
        /// Количество адресов блока адресации сравнения
        /// </summary>
        public int ToCompareAddressesCount => GetValidAddressesCount(ToComparisonAddressingUnits);

        /// <summary>
        /// Количество пробелов в адресации блока адресации сравнения
        /// </summary>
        public int ToCompareCountMissingAddresses => GetEmptyAddressesCount(ToComparisonAddressingUnits);

        /// <summary>
        /// Имеются ли дубли адресов блока адресации сравнения
        /// </summary>
        public bool ToCompareDuplicateAddressesExist => ToCompareCountDuplicateAddresses != 0;

        /// <summary>
        /// Количество дублей адресов блока адресации сравнения
        /// </summary>
        public int ToCompareCountDuplicateAddresses => GetDuplicateAddressesCount(ToComparisonAddressingUnits);

        /// <summary>
        /// Выключатель группового существования адресующего звена
        /// </summary>
        public bool OnlyUniqAddressingUnits
        {
            get => _onlyUniqAddressingUnits;
            set
            {
                _onlyUniqAddressingUnits = value;

                RaisePropertyChanged(() => OnlyUniqAddressingUnits);

                // Toggling the filter re-runs the whole comparison service for the compared pair
                // rather than filtering the existing lists in place.
                if (SelectedKPBlockCompared && SelectedToCompareBlockCompared)
                {
                    RefreshComparisonData();
                }
            }
        }

        /// <summary>
        /// Блок адресации КП
        /// </summary>
        public ObservableCollection<UnitForComparisonViewModel> SrcComparisonAddressingUnits => _srcComparisonAddressingUnits;

        /// <summary>
        /// Блок адресации для сравнения
        /// </summary>
        public ObservableCollection<UnitForComparisonViewModel> ToComparisonAddressingUnits => _toComparisonAddressingUnits;

        /// <summary>
        /// Блоки адресации КП
        /// </summary>
        public List<BlockOfAddressingUnitsForComparisonViewModel> KPAddressingBlocks { get; private set; }

        /// <summary>
        /// Блоки адресации, с которыми произодиться сравнение
        /// </summary>
        public List<BlockOfAddressingUnitsForComparisonViewModel> ToCompareAddressingBlocks { get; private set; }

        #endregion

        /// <summary>
        /// Команда сравнения блоков адресации
        /// </summary>
        public ICommand CompareBlockOfAddressingUnits =>
            _compareBlockOfAddressingUnits ?? (_compareBlockOfAddressingUnits = new MelnoroCommand(Compare, CanCompare));

        private IServiceLocator Locator => ServiceLocator.Current;

        #endregion

        public AddressingComparisonViewModel(Controller kp, string toCompareFilePath, AddressingComparisonData kpAddressingData, AddressingComparisonData toCompareAddressingData)
        {
            _kp = kp;

            ToCompareFilePath = toCompareFilePath;

            KPAddressingData = kpAddressingData;
            ToCompareAddressingData = toCompareAddressingData;

            Init();
        }

        #region Команды

        /// <summary>
        /// Comparing is allowed only when a KP block is selected and it has not already been
        /// compared with the currently selected file block. Compare itself still returns early when
        /// no file block is selected.
        /// </summary>
        private bool CanCompare() => SelectedKPBlock != null && !SelectedKPBlock.IsCompared(SelectedToCompareBlock);

        private void Compare()
        {
            if (SelectedKPBlock == null || SelectedToCompareBlock == null)
            {
                return;
            }

            // This service overload reports the compared pair through RefreshComparisonBlocks. It
            // never fills the unit lists, which is why RefreshComparisonData runs afterwards as a
            // second pass.
            var addressingComparisonService = new AddressingComparisonService(Locator, SelectedKPBlock, SelectedToCompareBlock,
                RefreshComparisonBlocks);

            var progressDialog = string.Format("{0} <-> {1}", SelectedKPBlock.Name, SelectedToCompareBlock.Name);
            var vm = new ServiceWorkProgressViewModel("Сравнение выбранных блоков адресации", progressDialog,
                addressingComparisonService, false);


            var result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM,
                vm, vm.Title, MessageBoxButton.OK, new Dialogs.Config
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true,
                    CancelHandler = () => vm.StopService()
                });

            // A cancelled comparison leaves the displayed units untouched. Only a completed run
            // goes on to rebuild them with the current unique-only setting.
            if (result == MessageBoxResult.Cancel)
            {
                return;
            }

            RefreshComparisonData();
        }

        /// <summary>
        /// The existing collections are cleared and refilled instead of being replaced, so bindings
        /// keep the same instances. A null or empty input leaves that side empty.
        /// </summary>
        private void UpdateComparisonUnits(IList<IUnitForComparison> firstComparison, IList<IUnitForComparison> secondComparison)
        {
            _srcComparisonAddressingUnits.Clear();
            if (firstComparison.IsNullOrEmpty() == false)
            {
                // Cast throws if the service returns units that are not
                // UnitForComparisonViewModel. Every statistic is recomputed from these lists, so
                // all of them are raised below.
                foreach (var unit in firstComparison.Cast<UnitForComparisonViewModel>())
                {
                    _srcComparisonAddressingUnits.Add(unit);
                }
            }

            _toComparisonAddressingUnits.Clear();
            if (secondComparison.IsNullOrEmpty() == false)
            {
                foreach (var unit in secondComparison.Cast<UnitForComparisonViewModel>())
                {
                    _toComparisonAddressingUnits.Add(unit);
                }
            }

            RaisePropertyChanged(() => SrcComparisonAddressingUnits);
            RaisePropertyChanged(() => ToComparisonAddressingUnits);

            RaisePropertyChanged(() => KPProtocol);
            RaisePropertyChanged(() => KPType);
            RaisePropertyChanged(() => KPAddressesCount);

            RaisePropertyChanged(() => KPCountMissingAddresses);
            RaisePropertyChanged(() => KPDuplicateAddressesExist);
            RaisePropertyChanged(() => KPCountDuplicateAddresses);

            RaisePropertyChanged(() => ToCompareProtocol);
            RaisePropertyChanged(() => ToCompareType);
            RaisePropertyChanged(() => ToCompareAddressesCount);

            RaisePropertyChanged(() => ToCompareCountMissingAddresses);
            RaisePropertyChanged(() => ToCompareDuplicateAddressesExist);
            RaisePropertyChanged(() => ToCompareCountDuplicateAddresses);
        }

        /// <summary>
        /// Does nothing without both selections. It is also run on each toggle of
        /// OnlyUniqAddressingUnits while the compared pair is selected, opening a modal progress dialog.
        /// </summary>
        private void RefreshComparisonData()
        {
            if (SelectedKPBlock == null || SelectedToCompareBlock == null)
            {
                return;
            }

            // This overload passes the unique-only flag and delivers the unit lists through
            // UpdateComparisonUnits. The compared-block references are not changed here.
            var addressingComparisonService = new AddressingComparisonService(Locator,
                SelectedKPBlock, SelectedToCompareBlock, OnlyUniqAddressingUnits, UpdateComparisonUnits);

            var progressDialog = string.Format("{0} <-> {1}", SelectedKPBlock.Name, SelectedToCompareBlock.Name);
            var vm = new ServiceWorkProgressViewModel("Идет обновление сравниваемых адресов", progressDialog,
                addressingComparisonService, false);

            Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM,
                vm, vm.Title, MessageBoxButton.OK, new Dialogs.Config
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true,
                    CancelHandler = () => vm.StopService()
                });
        }

        /// <summary>
        /// Both arguments must be the view model type; if either is not, neither reference is
        /// updated, so the two compared blocks always change together.
        /// </summary>
        private void RefreshComparisonBlocks(IBlockOfAddressingUnitsForComparison first, IBlockOfAddressingUnitsForComparison second)
        {
            var firstBlock = first as BlockOfAddressingUnitsForComparisonViewModel;
            if (firstBlock == null)
            {
                return;
            }

            var secondBlock = second as BlockOfAddressingUnitsForComparisonViewModel;
            if (secondBlock == null)
            {
                return;
            }

            // These references identify which pair the statistics describe. The selections may
            // later move away, and the *Compared flags then become false.
            _comparedKPBlock = firstBlock;
            _comparedToCompareBlock = secondBlock;

            RaisePropertyChanged(() => SelectedKPBlockCompared);
            RaisePropertyChanged(() => SelectedToCompareBlockCompared);

            RaisePropertyChanged(() => ComparedKPBlockName);
            RaisePropertyChanged(() => ComparedToCompareBlockName);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Инициализация свойств
        /// </summary>
        private void Init()
        {
            _srcComparisonAddressingUnits = new ObservableCollection<UnitForComparisonViewModel>();
            _toComparisonAddressingUnits = new ObservableCollection<UnitForComparisonViewModel>();

            // Missing file data gives an empty name and DateTime.MinValue, which
            // ToCompareDateValue shows as an empty string.
            ToCompareKPName = ToCompareAddressingData != null ? ToCompareAddressingData.Name : string.Empty;
            ToCompareDateTime = ToCompareAddressingData != null ? ToCompareAddressingData.DateTime : DateTime.MinValue;

            KPAddressingBlocks = new List<BlockOfAddressingUnitsForComparisonViewModel>();
            ToCompareAddressingBlocks = new List<BlockOfAddressingUnitsForComparisonViewModel>();

            if (KPAddressingData != null && !KPAddressingData.BlockDatas.IsNullOrEmpty())
            {
                foreach (var addressingBlockData in KPAddressingData.BlockDatas)
                {
                    var block = new BlockOfAddressingUnitsForComparisonViewModel(addressingBlockData);
                    KPAddressingBlocks.Add(block);

                    // The first block of each source becomes the initial selection, so CanCompare
                    // is true at once when the KP data has any blocks.
                    if (SelectedKPBlock == null)
                    {
                        SelectedKPBlock = block;
                    }
                }
            }

            if (ToCompareAddressingData != null && !ToCompareAddressingData.BlockDatas.IsNullOrEmpty())
            {
                foreach (var compareAddressingBlockData in ToCompareAddressingData.BlockDatas)
                {
                    var block = new BlockOfAddressingUnitsForComparisonViewModel(compareAddressingBlockData);
                    ToCompareAddressingBlocks.Add(block);

                    if (SelectedToCompareBlock == null)
                    {
                        SelectedToCompareBlock = block;
                    }
                }
            }
        }

        /// <summary>
        /// Проверка видимости адресующего звена
        /// </summary>
        /// <param name="unit">Адресующее звено сравнения</param>
        /// <returns>Отображать ли адресующее звено</returns>
        private bool IsVisibleAddressingUnit(UnitForComparisonViewModel unit)
        {
            // When unique-only is on, empty gap units still stay visible so that gaps in the
            // addressing remain shown.
            return OnlyUniqAddressingUnits == false || unit.IsUniq() || unit.IsEmptyData();
        }

        /// <summary>
        /// Получить количество "действительных" адресов блока адресации для сравнения
        /// </summary>
        /// <param name="addresses">Список адресов</param>
        /// <returns>Количество адресов</returns>
        private static int GetValidAddressesCount(IEnumerable<UnitForComparisonViewModel> addresses)
        {
            if (addresses.IsNullOrEmpty())
            {
                return 0;
            }

            // Only real addressing units are counted; gap placeholders are excluded, so address
            // count plus gap count equals the list size only when no other unit subtypes are
            // present.
            var validAddresses =
                addresses.Where(u => u is AddressingUnitForComparisonViewModel);
            if (!validAddresses.IsNullOrEmpty())
            {
                return validAddresses.Count();
            }

            return 0;
        }

        /// <summary>
        /// Получить количество "пробелов" в адресации
        /// </summary>
        /// <param name="addresses">Список адресов</param>
        /// <returns>Количество пробелов</returns>
        private static int GetEmptyAddressesCount(IEnumerable<UnitForComparisonViewModel> addresses)
        {
            if (addresses.IsNullOrEmpty())
            {
                return 0;
            }

            var validAddresses =
                addresses.Where(u => u is EmptyUnitForComparisonViewModel);
            if (!validAddresses.IsNullOrEmpty())
            {
                return validAddresses.Count();
            }

            return 0;
        }

        /// <summary>
        /// Получить количество "дублей" адресов в адресации
        /// </summary>
        /// <param name="addresses">Список адресов</param>
        /// <returns>Количество дублей</returns>
        private static int GetDuplicateAddressesCount(IEnumerable<UnitForComparisonViewModel> addresses)
        {
            if (addresses.IsNullOrEmpty())
            {
                return 0;
            }

            // Counts every unit flagged as a duplicate, not the number of distinct duplicated
            // addresses: two units sharing one address count as 2.
            var validAddresses =
                addresses.Where(u => u is AddressingUnitForComparisonViewModel && u.Duplicate);
            if (!validAddresses.IsNullOrEmpty())
            {
                return validAddresses.Count();
            }

            return 0;
        }

        /// <summary>
        /// Получить краткое описание типа блока адресации
        /// </summary>
        /// <param name="block">Блок адресации</param>
        /// <returns>Описание блока адресации телеметрии</returns>
        private static string GetType(BlockOfAddressingUnitsForComparisonViewModel block)
        {
            if (block == null)
            {
                return string.Empty;
            }

            var originalType = block.Type;
            // With neither Id nor Center set, the block's own type string is returned unchanged,
            // which may be null or empty.
            if (!block.Id.HasValue && !block.Center.HasValue)
            {
                return originalType;
            }

            // Center is stored zero-based and shown one-based, so Center 0 with an empty type
            // yields "К1", and Center 4 with type "X" yields "К5 - X". Center takes precedence
            // over Id when both are set.
            var center = block.Center.HasValue ? block.Center.Value + 1 : 0;
            var id = block.Id.HasValue ? block.Id.Value : 0;

            // Only Id is set here, so the table templates apply: Id 7 with an empty type yields
            // "ID7", and with type "X" it yields "ID7 - X".
            if (!block.Center.HasValue)
            {
                return string.IsNullOrWhiteSpace(originalType)
                    ? string.Format(TypeTableShortTemplate, id)
                    : string.Format(TypeTableTemplate, id, originalType);
            }

            return string.IsNullOrWhiteSpace(originalType)
                ? string.Format(TypeCenterShortTemplate, center)
                : string.Format(TypeCenterTemplate, center, originalType);
        }

        #endregion
    }
}
