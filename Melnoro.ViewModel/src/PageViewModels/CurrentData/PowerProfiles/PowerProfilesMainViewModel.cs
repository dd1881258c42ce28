/*
 * Builds and shows two power profiles, one for the controller's commercial accounting period and
 * one for its technical period, from archive records keyed by minute. The query commands ask the
 * file service to read profile data for the selected controller. AddPowerProfiles turns a
 * dictionary of UTC-minute records into the two row lists, replaces whatever Profiles held and
 * selects the first profile. Its first pass over the minutes collects gaps that have no record. A
 * second pass emits rows at period boundaries and collapses runs of empty records to their first
 * and last slot. The private helpers scan a UTC window [start, end), clipped to the filter range,
 * for flags, states, coefficients or the last valid energy.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Melnoro.Model.Services.PowerProfiles;
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using Melnoro.Dictionary;
using Melnoro.Model.KP;
using Melnoro.Model;
using System.Collections.Generic;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.Model.Services;
using System.Collections.ObjectModel;

namespace Melnoro.ViewModel.PageViewModels.CurrentData.PowerProfiles
{
    public class PowerProfilesMainViewModel : PowerProfilesViewModelBase
    {
        #region Fields

        private ICommand _queryPowerProfilesByDay;
        private ICommand _queryPowerProfilesByMonth;
        private ICommand _queryPowerProfilesByInterval;
        /// <summary>
        /// Rebuilt by AddPowerProfiles: cleared, then filled with the commercial and technical
        /// profiles in that order.
        /// </summary>
        private readonly ObservableCollection<PowerProfilesViewModelBase> _profiles;
        private PowerProfilesViewModelBase _selectedProfile;

        private readonly ComponentsConfigViewModel _components;
        /// <summary>
        /// The same instance is passed to every interval query made from this page.
        /// </summary>
        private readonly SetTimeRangeViewModel _setTimeRangeVM = null;
        #endregion

        #region Constructors

        public PowerProfilesMainViewModel(IServiceLocator services,
            IMessenger messenger)
            : base(services, messenger)
        {

            Title = "Профили мощности";
            _components = Service.GetInstance<ComponentsConfigViewModel>();

            _profiles = new ObservableCollection<PowerProfilesViewModelBase>();
            _setTimeRangeVM = new SetTimeRangeViewModel();
        }

        #endregion

        /// <summary>
        /// Refreshes before showing, so bindings to Profiles and SelectedProfile read their values
        /// again first.
        /// </summary>
        public override void Show()
        {
            Refresh();
            base.Show();
        }

        #region Methods
        public override void Refresh()
        {
            this.RaisePropertyChanged(() => Profiles);
            this.RaisePropertyChanged(() => SelectedProfile);
            base.Refresh();
        }
        #endregion

        #region Public Members
        public ObservableCollection<PowerProfilesViewModelBase> Profiles
        {
            get
            {
                return _profiles;
            }
        }

        /// <summary>
        /// Selected value.
        /// </summary>
        public PowerProfilesViewModelBase SelectedProfile
        {
            get
            {
                return _selectedProfile;
            }
            // Keeps the IsSelected flags in step: the previous profile is cleared and the new one
            // is set. Assigning the current value does nothing.
            set
            {
                if (_selectedProfile == value)
                    return;

                if (_selectedProfile != null)
                    _selectedProfile.IsSelected = false;

                _selectedProfile = value;

                if (_selectedProfile != null)
                    _selectedProfile.IsSelected = true;

                this.RaisePropertyChanged(() => SelectedProfile);
            }
        }

        #endregion
        #region Overrides of ViewModelBase
        public override bool FunctionSupported(TagID tagID = TagID.Unknown)
        {
            return tagID == this.Function;
        }

        #endregion
        #region Overrides of CurrentDataViewModelBase

        public override TagID Function
        {
            get { return TagID.FunctionPowerProfiles; }
        }

        public ICommand QueryPowerProfilesByDay
        {
            get
            {
                // Created on first access and cached; when no controller is selected, running the
                // command does nothing.
                return _queryPowerProfilesByDay ?? (_queryPowerProfilesByDay = new MelnoroCommand(() =>
                {
                    var controller = _components.SelectedController;
                    if (controller == null)
                        return;

                    Utils.FileService.ReadPowerProfiles(controller.Agent);
                }));
            }
        }
        public ICommand QueryPowerProfilesByMonth
        {
            get
            {
                // Cached like the daily query and likewise ignored when no controller is selected.
                return _queryPowerProfilesByMonth ?? (_queryPowerProfilesByMonth = new MelnoroCommand(() =>
                {
                    var controller = _components.SelectedController;
                    if (controller == null)
                        return;

                    Utils.FileService.ReadPowerProfilesByMonth(controller.Agent);
                }));
            }
        }
        public ICommand QueryPowerProfilesByInterval
        {
            get
            {
                return _queryPowerProfilesByInterval ?? (_queryPowerProfilesByInterval = new MelnoroCommand(() =>
                {
                    var controller = _components.SelectedController;
                    if (controller == null)
                        return;

                    // Same as the other queries, but also passes this page's time-range view
                    // model.
                    Utils.FileService.ReadPowerProfilesAtTheRequestedInterval(controller.Agent, _setTimeRangeVM);
                }));
            }
        }
        #endregion
 
        public int GetProfMin(IDictionary<DateTime, IList<ArchRecord>> profilesData, int next_min, int period_prof_1, int period_prof_2)
        {
            int prof_min = 0; // только целые минуты
            int _SECCOUNT_ = 60;
            int _MINCOUNT_ = 1440 * _SECCOUNT_;

            int tod = (next_min % _MINCOUNT_) / _SECCOUNT_;
            return prof_min;
        }

        public bool GetRec(IDictionary<DateTime, IList<ArchRecord>> profilesData, int next_min, int idx_first_rec, int period_prof_1, int period_prof_2)
        {
            bool exists = false;
            int _DAYCOUNT_ = 24 * 3600;

            UInt64 j = Convert.ToUInt64(next_min) / Convert.ToUInt64(_DAYCOUNT_);
            int tmp = GetProfMin(profilesData, next_min, period_prof_1, period_prof_2);

            return exists;
        }

        /// <summary>
        /// Rebuilds both profiles from records keyed by UTC minute. filterDate is in local time,
        /// and timeZone is the offset in hours that is added to UTC to get local time. With
        /// timeZone 3, a local range of 12:00 to 15:00 is walked as 09:00 to 12:00 UTC. Returns
        /// without touching Profiles if no controller is selected.
        /// </summary>
        public void AddPowerProfiles(IDictionary<DateTime, ArchRecord> profilesData, RangeDate filterDate, int timeZone)
        {
            var controller = _components.SelectedController;
            if (controller == null)
                return;

            // Period lengths in minutes; a period of 0 produces no rows for that profile, because
            // rows are emitted only when the period is non-zero.
            int period1 = controller.Accounting.IntegrationCommercialAccountingPeriod;
            int period2 = controller.Accounting.IntegrationTechnicalAccountingPeriod;

            // Cleared only after the controller check, so a call with no controller leaves the old
            // profiles in place.
            _profiles.Clear();

            string profileTitle1 = "Профиль 1";
            string profileTitle2 = "Профиль 2";
            var powerProfile1_Comm = new PowerProfileViewModel(Service, MessengerInstance, profileTitle1);
            var powerProfile2_Tech = new PowerProfileViewModel(Service, MessengerInstance, profileTitle2);

            // это учет того, что в ПП из FileReadCommand диапазон даты включает целый час (конец часа)
            var usedProfilesData = new Dictionary<DateTime, ArchRecord>();

            // filterDate stays local and is used for the range checks on neighbouring slots;
            // usedFilterDate is the UTC copy that drives both loops and clips every helper window.
            var usedFilterDate = new RangeDate(filterDate);
            usedFilterDate.AddHours(-timeZone);  // переходим в UTC

            var packDateCalc = DateTime.MinValue;
            var packDateShow = DateTime.MinValue;
            // The last non-null energy group emitted for each profile; a row whose energy cannot
            // be found otherwise reuses it.
            Group_Energy recordEnergyGroup_Comm = null;
            Group_Energy recordEnergyGroup_Tech = null;
            // True from the first to the last slot of a run whose previous period held only
            // EmptyData records; slots in between are skipped.
            bool emptyDataCommStarted = false;
            bool emptyDataTechStarted = false;

            // Set at a slot that has no record. While set, slots with a record are skipped, and an
            // empty slot clears it only if the next slot has a record or the minute is the final
            // one.
            bool showEmptyCommItemInProgress = false;
            bool showEmptyTechItemInProgress = false;

            // Gaps of consecutive minutes with no record, in local time. The first loop builds
            // them, and they are read when an empty run opens or closes.
            var batch = new List<RangeDate>();

            var checkEmptyDataStarted = false;
            var emptyDataStartTime = DateTime.MinValue;
            // A gap opens at the first missing minute and closes one minute before the next minute
            // that has a record, or at the last minute of the range. E.g. with timeZone 3, records
            // missing from 10:05 to 10:09 UTC and present at 10:10 give the gap 13:05 to 13:09. A
            // gap that only begins on the last minute is not recorded.
            for (var dt = usedFilterDate.Begin; dt <= usedFilterDate.End; dt = dt.AddMinutes(1))
            {
                // проверяем наличе данных
                ArchRecord currentRecord;

                profilesData.TryGetValue(dt, out currentRecord);
                if (currentRecord == null && !checkEmptyDataStarted)
                {
                    emptyDataStartTime = dt.AddHours(timeZone);
                    checkEmptyDataStarted = true;
                }
                else
                {
                    if (checkEmptyDataStarted)
                    {
                        if (currentRecord != null || dt == usedFilterDate.End)
                        {
                            batch.Add(new RangeDate(emptyDataStartTime, dt.AddHours(timeZone).AddMinutes(-1)));
                            checkEmptyDataStarted = false;
                        }
                    }
                }

            }
            // Walks the same UTC minutes. Each profile handles a minute only when its local
            // minute-of-hour is a multiple of its period, e.g. :00 and :30 for a period of 30.
            // Profile 1 skips its row by jumping to processProfile2, and profile 2 uses continue.
            for (var dt = usedFilterDate.Begin; dt <= usedFilterDate.End; dt = dt.AddMinutes(1))
            {
                // Lets an open missing run close on the final minute even when no later record
                // follows.
                bool isLastItemInCycle = (dt == usedFilterDate.End);

                // проверяем наличе данных
                ArchRecord currentRecord;

                profilesData.TryGetValue(dt, out currentRecord);

                // recordDT is local time and both profiles read it; profile 1 may shift it by one
                // second and restores it before profile 2 uses it.
                var recordDT = dt.AddHours(timeZone); // не вычитаем часовой пояс для правильного расчета наличия данных на всех кривых, а потом вычитаем, чтобы увидеть нормальное время
                
                // обработка Профиль1               
                if (period1 != 0 && recordDT.Minute % period1 == 0)
                {
                    // dt1minusComm is the current minute back in UTC, equal to dt; dt2minus30 is
                    // the previous slot in local time, and its UTC key is used for the lookup.
                    var dt1minusComm = recordDT.AddHours(-timeZone);
                    var dt2minus30 = recordDT.AddMinutes(-period1);
                    
                    var dt2minus30bezTZ = dt2minus30.AddHours(-timeZone);


                    ArchRecord record_minus30_Comm;
                    profilesData.TryGetValue(dt2minus30bezTZ, out record_minus30_Comm);
                    // Neighbours are checked against the local filterDate, so a slot outside the
                    // requested range counts as having no record.
                    if (!filterDate.Contains(dt2minus30))  // вот тут происходит то, что учтено в usedProfilesData
                        record_minus30_Comm = null;


                    var dt2plus30 = recordDT.AddMinutes(period1);

                    var dt2plus30bezTZ = dt2plus30.AddHours(-timeZone);
                    ArchRecord record_plus30_Comm;
                    profilesData.TryGetValue(dt2plus30bezTZ, out record_plus30_Comm);
                    if (!filterDate.Contains(dt2plus30))  // вот тут происходит то, что учтено в usedProfilesData
                        record_plus30_Comm = null;

                    // If the next slot has no usable record, the lookup is retried one minute
                    // earlier, at the last minute of the current period. E.g. for the 14:00 slot
                    // with a period of 30, 14:29 is tried after 14:30. The retry skips the
                    // filterDate check, and dt2plus30bezTZ keeps the unshifted time.
                    if (record_plus30_Comm == null)
                    {
                        // The fallback lookup converts dt2plus30 back to a UTC key, as
                        // profilesData is keyed by UTC minute.
                        dt2plus30 = dt2plus30.AddMinutes(-1);
                        profilesData.TryGetValue(dt2plus30.AddHours(-timeZone), out record_plus30_Comm);
                    }
										
                    // A slot with no record opens a missing run and is still emitted, labelled as
                    // the start of bad data.
                    if (currentRecord == null && !showEmptyCommItemInProgress)
                    {
                        showEmptyCommItemInProgress = true;
                    }
                    else
                    {
                        if (currentRecord == null && showEmptyCommItemInProgress)
                        {
                            // Inside a missing run, an empty slot is emitted, labelled as the end
                            // of bad data, only on the final minute or when the next slot has a
                            // record; otherwise it is skipped.
                            if (isLastItemInCycle || record_plus30_Comm != null)
                            {
                                showEmptyCommItemInProgress = false;
                            }
                            else
                            {
                              goto processProfile2;
                            }
                        }
                        else
                        {
                            // A slot with a record is skipped while a missing run is still open.
                            if (showEmptyCommItemInProgress)
                                goto processProfile2;
                        }
                    }
                   
                    bool anyNew_minus30_comm_NotFull = false;  // для проверки, что предыдущие ПЯТЬ получасов не полные
                    bool anyNew_minus30_comm_NotEmpty = false; // для проверки, что предыдущие ПЯТЬ получасов не пустые

                    var commPowerOnIntervalState = showEmptyCommItemInProgress ? "начало плохих. данных" : (currentRecord == null ? "конец плохих. данных" : string.Empty);
                    if (currentRecord != null)
                    {
                        // The first row of a profile gets only its change against the next slot.
                        // Later rows get FindState over the previous period's minutes, which also
                        // reports whether that period had records and whether all of them were
                        // EmptyData.
                        commPowerOnIntervalState = (powerProfile1_Comm.Powers.Count == 0)
                            ? currentRecord.GetChangedState(null, record_plus30_Comm)
                            : FindState(dt2minus30bezTZ, dt1minusComm, profilesData, usedFilterDate, out anyNew_minus30_comm_NotFull, out anyNew_minus30_comm_NotEmpty);
                    }
                    bool isEmptyComm = false;
                    // Marks the slot that has just opened an empty run, so the skip check further
                    // down lets it through.
                    bool isEmptyItemAdded = false;
                    Group_Energy profPowerEnergy_Comm = null;

                    if (currentRecord != null)
                    {
                        profPowerEnergy_Comm = currentRecord.Energy;


                    }

                    // anyNotFull without anyNotEmpty means the previous period had at least one
                    // record and all of them were EmptyData, because EmptyData also sets
                    // anyNotFull. Such a slot belongs to an empty run and takes the remembered
                    // energy group instead of its own.
                    if (currentRecord != null && !anyNew_minus30_comm_NotEmpty && anyNew_minus30_comm_NotFull)
                    {
                        profPowerEnergy_Comm = recordEnergyGroup_Comm;
                        bool result_0_30_anyItemNotFull = false;
                        bool result_0_30_anyItemNotEmpty = false;
                        CheckItemState(dt1minusComm, dt2plus30bezTZ, profilesData, usedFilterDate, out result_0_30_anyItemNotFull, out result_0_30_anyItemNotEmpty); // здесь надо учитывать ПРЕДупер. и первый получас - неб. один из них не заполнен и не полностью пустой
                        // True when the current period, up to the next slot, has records and all
                        // of them are EmptyData.
                        bool result_0_30 = !result_0_30_anyItemNotEmpty && result_0_30_anyItemNotFull;
                        // The slot ends an empty run when it and the previous slot are EmptyData
                        // and the next period has no record or is not all EmptyData.
                        isEmptyComm = currentRecord.EmptyData && (record_minus30_Comm != null && record_minus30_Comm.EmptyData)
                                       && (record_plus30_Comm == null || !result_0_30);
                        
                        // The first slot that meets the condition opens the run and is emitted;
                        // later slots are emitted only when they end it, which also resets the
                        // flag.
                        if (!emptyDataCommStarted)
                        {
                            emptyDataCommStarted = true;
                            isEmptyItemAdded = true;
                            var changedState = currentRecord.GetChangedState(record_minus30_Comm, record_plus30_Comm, emptyDataCommStarted, isEmptyComm);
                            // The change state goes in front of the existing label, with a comma
                            // between them when the label is non-blank, e.g. "A" and "B" give
                            // "A,B".
                            commPowerOnIntervalState = (string.IsNullOrWhiteSpace(changedState) ? string.Empty : changedState) + (string.IsNullOrWhiteSpace(commPowerOnIntervalState) ? string.Empty : ",") + commPowerOnIntervalState; // ==> 7
                        }
                        else
                        {
                            if (isEmptyComm)
                            {
                                emptyDataCommStarted = false;
                                var changedState = currentRecord.GetChangedState(record_minus30_Comm, record_plus30_Comm, emptyDataCommStarted, isEmptyComm);
                                commPowerOnIntervalState = (string.IsNullOrWhiteSpace(changedState) ? string.Empty : changedState) + (string.IsNullOrWhiteSpace(commPowerOnIntervalState) ? string.Empty : ",") + commPowerOnIntervalState; // ==> 7
                            }
                        }
                    }
                    // проверяем предыдущие получасы для многоточия
                    if (emptyDataCommStarted && isEmptyItemAdded || isEmptyComm)  // если начался неполный до этого интервал, то это означает, что найдена первая пачка пустых итемов
                    {
                        // When a run opens or closes, the row is kept if there are no gaps. It is
                        // skipped only when every gap starts after the current minute and the
                        // minutes up to each gap hold at least one record, all of them EmptyData;
                        // any other gap keeps the row.
                        bool needBreakBeforeAdded = batch.Count == 0;
                        foreach (var b in batch)
                        {
                            bool result_0_30_anyItemNotFull = false;
                            bool result_0_30_anyItemNotEmpty = false;

                            var dtFrom = b.Begin.AddHours(-timeZone);

                            CheckItemState(dt1minusComm, dtFrom, profilesData, usedFilterDate, out result_0_30_anyItemNotFull, out result_0_30_anyItemNotEmpty); // здесь надо учитывать ПРЕДупер. и первый получас - неб. один из них не заполнен и не полностью пустой
                            if (result_0_30_anyItemNotEmpty || !result_0_30_anyItemNotFull)
                            {
                                needBreakBeforeAdded = true;
                                break;
                            }
                        }
                        if (!needBreakBeforeAdded)
                        {
                            goto processProfile2;
                        }
                    }

                    // ситуация, когда пришел разрыв (начался неполный интервал), но это не первый интервал (ненадо обрабатывать следующие интервалы, если был неполный)
                    if (currentRecord != null && !showEmptyCommItemInProgress && !(isEmptyComm) && emptyDataCommStarted && !isEmptyItemAdded)  // если начался неполный до этого интервал, то это означает, что найдена первая пачка пустых итемов
                    {
                        goto processProfile2;
                    }

                    var dtPowerOnInterval = new TypeIntervalProfile(profileTitle1, period1);
                    // A zero or missing coefficient is replaced by the last non-zero one in the
                    // previous period.
                    long profPowerCoeff = (currentRecord == null) ? 0 : currentRecord.Coeff;
                    if (profPowerCoeff == 0)
                        profPowerCoeff = GetLastCoeff(dt2minus30bezTZ, dt1minusComm, profilesData, usedFilterDate);
                    // срез на пустой записи не является полным
                    if ((isEmptyComm || (!showEmptyCommItemInProgress && (currentRecord == null))) && filterDate.End == recordDT) // если была 1 пустая запись и конец диапазона время начала пустых записей, то убираем секунду
                        recordDT = recordDT.AddSeconds(-1);
                    // An energy group flagged as empty is replaced by the energy of the nearest
                    // earlier record whose group is not empty, searched backwards from the current
                    // minute.
                    if (profPowerEnergy_Comm != null && profPowerEnergy_Comm.IsEmpty)
                        profPowerEnergy_Comm = GetLastGroupEnergy(dt1minusComm,profilesData);
                    // Order matters: the current record's energy is tried first, the result is
                    // then remembered for later rows, and only after that does a still-null energy
                    // take the remembered group.
                    if (profPowerEnergy_Comm == null && currentRecord != null)
                        profPowerEnergy_Comm = currentRecord.Energy;

                    // A slot with no record gets tariff 0.
                    var profPowerTarif = (currentRecord == null) ? 0 : currentRecord.Tarif;
                    if (profPowerEnergy_Comm != null)
                        recordEnergyGroup_Comm = profPowerEnergy_Comm;

                    if (profPowerEnergy_Comm == null)
                        profPowerEnergy_Comm = recordEnergyGroup_Comm;

                    // If this row closes an empty run, or is an empty slot after a missing run,
                    // and its time equals the end of filterDate, recordDT was moved back one
                    // second just above, e.g. 15:00 becomes 14:59:59; it is restored after the row
                    // is added.
                    var comm30PowerInterval0024 = new PowerOnIntervalViewModel(dtPowerOnInterval, recordDT, profPowerEnergy_Comm, profPowerTarif, commPowerOnIntervalState, profPowerCoeff);
                    powerProfile1_Comm.AddPower(comm30PowerInterval0024);
                    // восстанавливаем 1 секунду
                    if ((isEmptyComm || (!showEmptyCommItemInProgress && (currentRecord == null))) && filterDate.End == recordDT.AddSeconds(1)) // вернули как было
                        recordDT = recordDT.AddSeconds(1);
                }

                // обработка Профиль2
                processProfile2:
                if (period2 != 0 && recordDT.Minute % period2 == 0)
                {
                    // As in profile 1, the neighbour lookups convert local times back to UTC
                    // keys, and DT1/DT2/DT3 are converted afterwards.
                    var dt1minusTech = recordDT.AddMinutes(-period2);

                    // Profile 2 repeats the profile 1 steps with period2, its own flags and its
                    // own remembered energy; here dt1minusTech is the previous slot in local time,
                    // not the current minute.
                    ArchRecord record_minus30_Tech;
                    profilesData.TryGetValue(dt1minusTech.AddHours(-timeZone), out record_minus30_Tech);
                    if (!filterDate.Contains(dt1minusTech))  // вот тут происходит то, что учтено в usedProfilesData
                        record_minus30_Tech = null;

                    var dt2plus30 = recordDT.AddMinutes(period2);
                    ArchRecord record_plus30_Tech;
                    profilesData.TryGetValue(dt2plus30.AddHours(-timeZone), out record_plus30_Tech);
                    if (!filterDate.Contains(dt2plus30))  // вот тут происходит то, что учтено в usedProfilesData
                        record_plus30_Tech = null;

                    if (record_plus30_Tech == null)
                    {
                        dt2plus30 = dt2plus30.AddMinutes(-1);
                        profilesData.TryGetValue(dt2plus30.AddHours(-timeZone), out record_plus30_Tech);
                    }
                    // DT2 is taken after the one-minute retry, so it can be one minute before the
                    // next slot, unlike dt2plus30bezTZ in profile 1.
                    var DT1 = dt1minusTech.AddHours(-timeZone);
                    var DT2 = dt2plus30.AddHours(-timeZone);
                    var DT3 = recordDT.AddHours(-timeZone);

                    if (currentRecord == null && !showEmptyTechItemInProgress)
                    {
                        showEmptyTechItemInProgress = true;
                    }
                    else
                    {
                        if (currentRecord == null && showEmptyTechItemInProgress)
                        {
                            if (isLastItemInCycle || record_plus30_Tech != null)
                            {
                                showEmptyTechItemInProgress = false;
                            }
                            else
                            {
                                // continue skips the rest of this minute, because profile 2 is the
                                // last step of the loop body.
                                continue;
                            }
                        }
                        else
                        {
                            if (showEmptyTechItemInProgress)
                                continue;
                        }
                    }
                    bool anyNew_minus30_tech_NotFull = false;  // для проверки, что предыдущие ПЯТЬ получасов не полные
                    bool anyNew_minus30_tech_NotEmpty = false; // для проверки, что предыдущие ПЯТЬ получасов не пустые
                    var techPowerOnIntervalState = showEmptyTechItemInProgress ? "начало плохих. данных" : (currentRecord == null ? "конец плохих. данных" : string.Empty);
                    if (currentRecord != null)
                    {
                        // FindState covers DT1 up to DT3, the previous period in UTC.
                        techPowerOnIntervalState = powerProfile2_Tech.Powers.Count == 0
                            ? currentRecord.GetChangedState(null, record_plus30_Tech)
                            : FindState(DT1, DT3, profilesData, usedFilterDate, out anyNew_minus30_tech_NotFull, out anyNew_minus30_tech_NotEmpty);
                    }
                    bool isEmptyTech = false;
                    bool isEmptyTechAdded = false;
                    Group_Energy profPowerEnergy_Tech = null;
                    if (currentRecord != null)
                    {
                        profPowerEnergy_Tech = currentRecord.Energy;
                    }

                    if (currentRecord != null && !anyNew_minus30_tech_NotEmpty && anyNew_minus30_tech_NotFull)
                    {

                        profPowerEnergy_Tech = recordEnergyGroup_Tech;
                        bool result_0_30_anyItemNotFull = false;
                        bool result_0_30_anyItemNotEmpty = false;
                        // The current period for profile 2 ends at DT2.
                        CheckItemState(DT3, DT2, profilesData, usedFilterDate, out result_0_30_anyItemNotFull, out result_0_30_anyItemNotEmpty); // здесь надо учитывать ПРЕДупер. и первый получас - неб. один из них не заполнен и не полностью пустой
                        bool result_0_30 = !result_0_30_anyItemNotEmpty && result_0_30_anyItemNotFull;
                        isEmptyTech = currentRecord.EmptyData && (record_minus30_Tech != null && record_minus30_Tech.EmptyData)
                                       && (record_plus30_Tech == null || !result_0_30);
                        if (!emptyDataTechStarted)
                        {
                            emptyDataTechStarted = true;
                            isEmptyTechAdded = true;
                            var changedState = currentRecord.GetChangedState(record_minus30_Tech, record_plus30_Tech, emptyDataTechStarted, isEmptyTech);
                            techPowerOnIntervalState = (string.IsNullOrWhiteSpace(changedState) ? string.Empty : changedState) + (string.IsNullOrWhiteSpace(techPowerOnIntervalState) ? string.Empty : ",") + techPowerOnIntervalState; // ==> 7
                        }
                        else
                        {
                            if (isEmptyTech)
                            {
                                emptyDataTechStarted = false;
                                var changedState = currentRecord.GetChangedState(record_minus30_Tech, record_plus30_Tech, emptyDataTechStarted, isEmptyTech);
                                techPowerOnIntervalState = (string.IsNullOrWhiteSpace(changedState) ? string.Empty : changedState) + (string.IsNullOrWhiteSpace(techPowerOnIntervalState) ? string.Empty : ",") + techPowerOnIntervalState; // ==> 7
                            }
                        }
                    }
                    // проверяем предыдущие получасы для многоточия
                    if (emptyDataTechStarted && isEmptyTechAdded || isEmptyTech)  // если начался неполный до этого интервал, то это означает, что найдена первая пачка пустых итемов
                    {
                        bool needBreakBeforeAdded = batch.Count == 0;
                        foreach (var b in batch)
                        {
                            bool result_0_30_anyItemNotFull = false;
                            bool result_0_30_anyItemNotEmpty = false;
                            var dtFrom = b.Begin.AddHours(-timeZone);


                            CheckItemState(DT3, dtFrom, profilesData, usedFilterDate, out result_0_30_anyItemNotFull, out result_0_30_anyItemNotEmpty); // здесь надо учитывать ПРЕДупер. и первый получас - неб. один из них не заполнен и не полностью пустой
                            if (result_0_30_anyItemNotEmpty || !result_0_30_anyItemNotFull)
                            {
                                needBreakBeforeAdded = true;
                                break;
                            }
                        }
                        if (!needBreakBeforeAdded)
                        {
                            continue;
                        }
                    }

                    // ситуация, когда пришел разрыв (начался неполный интервал), но это не первый интервал (ненадо обрабатывать следующие интервалы, если был неполный)
                    if (currentRecord != null && !showEmptyTechItemInProgress && !isEmptyTech && emptyDataTechStarted && !isEmptyTechAdded)  // если начался неполный до этого интервал, то это означает, что найдена первая пачка пустых итемов
                    {
                        continue;
                    }

                    var dtPowerOnInterval2 = new TypeIntervalProfile(profileTitle2, period2);
                    var profPowerCoeff2 = (currentRecord == null) ? 0 : currentRecord.Coeff;
                    if (profPowerCoeff2 == 0)
                        profPowerCoeff2 = GetLastCoeff(DT1, DT3, profilesData, usedFilterDate);

                    // срез на пустой записи не является полным
                    if ((isEmptyTech || (!showEmptyTechItemInProgress && (currentRecord == null))) && filterDate.End == recordDT) // если была 1 пустая запись и конец диапазона время начала пустых записей, то убираем секунду
                        recordDT = recordDT.AddSeconds(-1);

                    if (profPowerEnergy_Tech != null && profPowerEnergy_Tech.IsEmpty)
                        profPowerEnergy_Tech = GetLastGroupEnergy(DT3, profilesData);
                    if (profPowerEnergy_Tech == null && currentRecord != null)
                        profPowerEnergy_Tech = currentRecord.Energy;

                    var profPowerTarif2 = (currentRecord == null) ? 0 : currentRecord.Tarif;
                    if (profPowerEnergy_Tech != null)
                        recordEnergyGroup_Tech = profPowerEnergy_Tech;

                    if (profPowerEnergy_Tech == null)
                        profPowerEnergy_Tech = recordEnergyGroup_Tech;

                    // recordDT follows the same one-second rule here as in profile 1.
                    var tech30PowerInterval0024 = new PowerOnIntervalViewModel(dtPowerOnInterval2, recordDT, profPowerEnergy_Tech, profPowerTarif2, techPowerOnIntervalState, profPowerCoeff2);
                    powerProfile2_Tech.AddPower(tech30PowerInterval0024);
                    // восстанавливаем 1 секунду
                    if ((isEmptyTech || (!showEmptyTechItemInProgress && (currentRecord == null))) && filterDate.End == recordDT.AddSeconds(1)) // вернули как было
                        recordDT = recordDT.AddSeconds(1);
                }
            }
            // Profile 2 is unflagged first; selecting profile 1 through the setter then flags it
            // and unflags whatever was selected before.
            powerProfile2_Tech.IsSelected = false;
            _profiles.Add(powerProfile1_Comm);
            _profiles.Add(powerProfile2_Tech);
            SelectedProfile = powerProfile1_Comm;
            RaisePropertyChanged(() => Profiles);
        }

        /// <summary>
        /// Returns the last non-zero Coeff among records in [startDT, endDT), clipped to
        /// filterDate, or 0 if there is none. E.g. coefficients 0 at 10:05 and 40 at 10:12 give 40.
        /// Callers pass UTC keys and the UTC range.
        /// </summary>
        private long GetLastCoeff(DateTime startDT, DateTime endDT, IDictionary<DateTime, ArchRecord> allRecords, RangeDate filterDate)
        {
            long resultCoeff = 0;
            var realStartDT = startDT < filterDate.Begin ? filterDate.Begin : startDT;
            var realEndDT = endDT > filterDate.End ? filterDate.End : endDT;
            for (var dt = realStartDT; dt < realEndDT; dt = dt.AddMinutes(1))
            {
                ArchRecord currentRecord;
                allRecords.TryGetValue(dt, out currentRecord);
                if (currentRecord == null)
                    continue;
                if (currentRecord.Coeff != 0)
                    resultCoeff = currentRecord.Coeff;

            }
            return resultCoeff;
        }
        /// <summary>
        /// Walks back one minute at a time from endDT to the first key the dictionary enumerates.
        /// Returns the energy of the first record whose group is not empty. Returns null when the
        /// dictionary is empty, when endDT is before that key, or when no record qualifies.
        /// </summary>
        private Group_Energy GetLastGroupEnergy(DateTime endDT, IDictionary<DateTime, ArchRecord> allRecords)
        {
            if (allRecords.Count == 0)
                return  null;

            ArchRecord firstCorrectItem = null;
            var firstDT = allRecords.Keys.First();
            for (var dt = endDT; dt >= firstDT; dt = dt.AddMinutes(-1))
            {
                ArchRecord currentRecord;
                allRecords.TryGetValue(dt, out currentRecord);

                if (currentRecord == null)
                    continue;
                if (currentRecord.Energy.IsEmpty)
                    continue;
                firstCorrectItem = currentRecord;
                break;
            }

            if (firstCorrectItem == null)
            {
                return null;
            }
            return firstCorrectItem.Energy;
        }

        /// <summary>
        /// Sets anyNotFull if any record in [startDT, endDT), clipped to filterDate, is NotFull or
        /// EmptyData, and anyNotEmpty if any is not EmptyData. Minutes without a record are
        /// ignored, so an empty window, or one whose start is at or after its end, leaves both
        /// false.
        /// </summary>
        private void CheckItemState(DateTime startDT, DateTime endDT, IDictionary<DateTime, ArchRecord> allRecords, RangeDate filterDate, out bool anyNotFull, out bool anyNotEmpty)
        {
            anyNotFull = false;
            anyNotEmpty = false;

            var realStartDT = startDT < filterDate.Begin ? filterDate.Begin : startDT;
            var realEndDT = endDT > filterDate.End ? filterDate.End : endDT;
            for (var dt = realStartDT; dt < realEndDT; dt = dt.AddMinutes(1))
            {
                ArchRecord currentRecord;
                allRecords.TryGetValue(dt, out currentRecord);
                if (currentRecord == null)
                    continue;
                if (currentRecord.NotFull || currentRecord.EmptyData)
                    anyNotFull = true;
                if (!currentRecord.EmptyData)
                    anyNotEmpty = true;
            }
        }

        /// <summary>
        /// Sets the same flags as CheckItemState and also returns a state string, which is
        /// non-empty only when the window mixes not-full and non-empty records. The string is the
        /// fixed label first, then each distinct comma-separated part of the records' GetState
        /// values in order of first appearance, joined by ", ".
        /// </summary>
        private string FindState(DateTime startDT, DateTime endDT,
                                        IDictionary<DateTime, ArchRecord> allRecords, RangeDate filterDate, 
                                        out bool anyNotFull, out bool anyNotEmpty)
        {
            var tmp = string.Empty;

            var states = new List<string>();

            anyNotFull = false;
            anyNotEmpty = false;
            var allStates = new List<string>();

            var realStartDT = startDT < filterDate.Begin ? filterDate.Begin : startDT;
            var realEndDT = endDT > filterDate.End ? filterDate.End : endDT;
            for (var dt = realStartDT; dt < realEndDT; dt = dt.AddMinutes(1))
            {
                ArchRecord item;
                allRecords.TryGetValue(dt, out item);
                if (item == null)
                    continue;

                if (item.NotFull || item.EmptyData)
                    anyNotFull = true;
                if (!item.EmptyData)
                    anyNotEmpty = true;

                var subString = item.GetState();
                if (!subString.IsNullOrEmpty())
                {
                    var splittedSubstring = subString.Split(',');
                    foreach (var ss in splittedSubstring)
                        if (!ss.IsNullOrEmpty() && !allStates.Contains(ss))
                            allStates.Add(ss);
                }
            }
            if (anyNotFull && anyNotEmpty)
            {
                var tmpNew = "неполный срез";
                states.Add(tmpNew);
                foreach (var s in allStates)
                {
                    if (s.IsNullOrEmpty() || states.Contains(s))
                        continue;

                    states.Add(s);
                }
            }

            return String.Join(", ", states.ToArray());
        }

        /// <summary>
        /// Returns an empty string for negative, reversed or out-of-range positions. Otherwise it
        /// compares each element from startPos+1 to nextPos with the one before it and joins the
        /// distinct comma-separated change parts with ", ". E.g. positions 2 to 4 compare 3 with 2
        /// and 4 with 3; equal positions give an empty string.
        /// </summary>
        private string FindState(int startPos, int nextPos, IEnumerable<ArchRecord> allRecords, string prevState, bool lastItem = false)
        {
            var resultState = string.Empty;
            if (startPos < 0 || nextPos < 0 || nextPos < startPos || allRecords.Count() <= startPos || allRecords.Count() <= nextPos)
                return resultState;

            var states = new List<string>();
            // подсчитываем
            var lastArchState = allRecords.ElementAt(startPos);
            for (var pos = startPos+1; pos <= nextPos; pos++)
            {
                var currentArchState = allRecords.ElementAt(pos);
                var subString = currentArchState.GetChangedState(lastArchState, null);
                if (!subString.IsNullOrEmpty())
                {
                    var splittedSubstring = subString.Split(',');
                    foreach (var ss in splittedSubstring)
                        if (!ss.IsNullOrEmpty() && !states.Contains(ss))
                            states.Add(ss);
                }
                lastArchState = currentArchState;
            }
            resultState = String.Join(", ", states.ToArray());

            return resultState;
        }
    }
}
