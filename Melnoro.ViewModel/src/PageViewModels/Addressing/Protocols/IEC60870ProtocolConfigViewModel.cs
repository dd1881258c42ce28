/*
 * Assigns controller measurements to survey groups for the IEC 60870 page: a general group and
 * groups 1 to 16, each mirrored in its own ObservableCollection. Membership lives in each
 * measurement's MaskGroups bit mask, indexed by the GroupsSurvey value. Refresh rebuilds the list
 * of measurements that have a mask, plus the collection for the selected group, from those masks.
 * The add and remove commands change a mask bit and the selected group's collection together, so
 * the two stay in step. The controller is read from the component view model on every access, so
 * it can change between calls.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Grid;
using Melnoro.IKPBasis.TM;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.ProtocolsConfig;
using Melnoro.Model.Services;
using Melnoro.Common.Maths;

namespace Melnoro.ViewModel.PageViewModels.Addressing.Protocols
{
    public class IEC60870ProtocolConfigViewModel : PageViewModel
    {
        /// <summary>
        /// Source of SelectedController, which every measurement query goes through.
        /// </summary>
        protected readonly ComponentsConfigViewModel Component;

        public IEC60870ProtocolConfigViewModel(ComponentsConfigViewModel component)
        {
            Title = "МЭК 60870";
            Component = component;
            GeneralGroupMeasurements = new ObservableCollection<InputOutput>();
            Group1Measurements = new ObservableCollection<InputOutput>();
            Group2Measurements = new ObservableCollection<InputOutput>();
            Group3Measurements = new ObservableCollection<InputOutput>();
            Group4Measurements = new ObservableCollection<InputOutput>();
            Group5Measurements = new ObservableCollection<InputOutput>();
            Group6Measurements = new ObservableCollection<InputOutput>();
            Group7Measurements = new ObservableCollection<InputOutput>();
            Group8Measurements = new ObservableCollection<InputOutput>();
            Group9Measurements = new ObservableCollection<InputOutput>();
            Group10Measurements = new ObservableCollection<InputOutput>();
            Group11Measurements = new ObservableCollection<InputOutput>();
            Group12Measurements = new ObservableCollection<InputOutput>();
            Group13Measurements = new ObservableCollection<InputOutput>();
            Group14Measurements = new ObservableCollection<InputOutput>();
            Group15Measurements = new ObservableCollection<InputOutput>();
            Group16Measurements = new ObservableCollection<InputOutput>();
            SelectedMeasurements = new List<InputOutput>();
            SelectedGroupMeasurements = new List<InputOutput>();
            // Assigned through the field, so no notification or refresh fires yet. The Refresh
            // call below does the first load.
            _selectedGroup = GroupsSurvey.GENERAL;

            AllGroupsSurvey = new Dictionary<GroupsSurvey, string>();
            // Walks enum values from GENERAL up to but not including ALL, relying on their
            // contiguous ordering, and maps each group to its display name.
            for (GroupsSurvey gs = GroupsSurvey.GENERAL; gs < GroupsSurvey.ALL; gs++)
            {
                AllGroupsSurvey.Add(gs, gs.Name());
            }

            Refresh();
        }

        public bool OnLinux => ExtensionsModel.OnLinux(Controller);

        #region Objects

        public IEC60870Config Configuration => Controller?.IEC60870;

        #endregion Objects

        public IPropertyBase IECObjAddrSize => Configuration?.Properties?.IECObjAddrSize;

        public IPropertyBase UseRAMQueue => Configuration?.Properties?.UseRAMQueue;

        public ICommand AddMeasurementToSelectedGroupCommand
        {
            get
            {
                // Created once on first access. Both delegates read SelectedGroup when invoked, so
                // they act on whichever group is selected at that moment.
                return _addMeasurementToSelectedGroupCommand ?? (_addMeasurementToSelectedGroupCommand =
                           new MelnoroCommand(() => AddMeasurementToGroup(SelectedGroup), () => CanAddMeasurementToGroup(SelectedGroup)));
            }
        }

        public ICommand RemoveMeasurementFromSelectedGroupCommand
        {
            get
            {
                return _removeMeasurementFromSelectedGroupCommand ?? (_removeMeasurementFromSelectedGroupCommand =
                    new MelnoroCommand(() => RemoveMeasurementFromGroup(SelectedGroup), () => CanRemoveMeasurementFromGroup(SelectedGroup)));
            }
        }

        internal override PageID ID
        {
            get { return PageID.IEC60870ProtocolConfig; }
        }

        public override TagID Function
        {
            get { return TagID.cot_Establish; }
        }
        /// <summary>
        /// True only for cot_Establish, so the default TagID.None gives false.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = TagID.None)
        {
            return tagID == Function;
        }
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        /// <summary>
        /// Read fresh each time, so a controller change in the component is picked up without extra
        /// wiring.
        /// </summary>
        public Model.KP.Controller Controller => Component.SelectedController;

        public List<InputOutput> SelectedMeasurements { get; private set; }

        public List<InputOutput> SelectedGroupMeasurements { get; set; }

        public string SelectedGroupName => SelectedGroup.Name();

        private GroupsSurvey _selectedGroup;

        public GroupsSurvey SelectedGroup
        {
            get { return _selectedGroup; }
            // On a real change, the picks made in the old group are cleared and only the new
            // group's collection is reloaded from the masks. The full measurement list is left as
            // it was.
            set
            {
                if (_selectedGroup == value)
                    return;

                _selectedGroup = value;

                SelectedGroupMeasurements.Clear();

                Refresh(true);
                RaisePropertyChanged(() => SelectedGroup);
                RaisePropertyChanged(() => SelectedGroupName);
            }
        }

        public ObservableCollection<InputOutput> Measurements { get; private set; }

        /// <summary>
        /// Returns the selected group's collection instance, and Refresh raises a change for it so
        /// the view rebinds after the group switches.
        /// </summary>
        public ObservableCollection<InputOutput> GroupMeasurements => GetElementsInGroup(SelectedGroup);

        public ObservableCollection<InputOutput> GeneralGroupMeasurements { get; private set; }

        public ObservableCollection<InputOutput> Group1Measurements { get; private set; }

        public ObservableCollection<InputOutput> Group2Measurements { get; private set; }

        public ObservableCollection<InputOutput> Group3Measurements { get; private set; }

        public ObservableCollection<InputOutput> Group4Measurements { get; private set; }
        
        public ObservableCollection<InputOutput> Group5Measurements { get; private set; }
        
        public ObservableCollection<InputOutput> Group6Measurements { get; private set; }
        
        public ObservableCollection<InputOutput> Group7Measurements { get; private set; }
        
        public ObservableCollection<InputOutput> Group8Measurements { get; private set; }

        public ObservableCollection<InputOutput> Group9Measurements { get; private set; }

        public ObservableCollection<InputOutput> Group10Measurements { get; private set; }

        public ObservableCollection<InputOutput> Group11Measurements { get; private set; }

        public ObservableCollection<InputOutput> Group12Measurements { get; private set; }

        public ObservableCollection<InputOutput> Group13Measurements { get; private set; }

        public ObservableCollection<InputOutput> Group14Measurements { get; private set; }

        public ObservableCollection<InputOutput> Group15Measurements { get; private set; }

        public ObservableCollection<InputOutput> Group16Measurements { get; private set; }

        /// <summary>
        /// Passing true reloads only the selected group. In both modes the other groups'
        /// collections keep whatever they last held.
        /// </summary>
        public void Refresh(bool onlySelectedGroup = false)
        {
            if(!onlySelectedGroup)
            {
                RefreshMeasurements();
            }
            RefreshSurveyGroup(GetElementsInGroup(SelectedGroup), SelectedGroup);

            RaisePropertyChanged(() => GroupMeasurements);
        }

        private void RefreshMeasurements()
        {
            // Created on the first refresh and then reused, so bindings to Measurements keep
            // seeing the same instance.
            if (Measurements == null)
            {
                Measurements = new ObservableCollection<InputOutput>();
            }

            // Cleared before any early return, so a missing controller or empty result leaves the
            // list empty rather than stale.
            Measurements.Clear();

            if (Controller == null)
            {
                return;
            }

            var allMeasurements = Controller.GetAnyMeasurements();

            if (allMeasurements.IsNullOrEmpty())
            {
                return;
            }

            // Only measurements whose Properties.MaskGroups is not null can take part in group
            // assignment.
            var notAddressesMeasurements = allMeasurements.Where(i => i.Properties.MaskGroups != null);

            if (notAddressesMeasurements.IsNullOrEmpty())
            {
                return;
            }

            foreach (var measurement in notAddressesMeasurements)
            {
                Measurements.Add(measurement);
            }
        }

        private bool CanAddMeasurementToGroup(GroupsSurvey groupsSurvey)
        {
            var groupElements = GetElementsInGroup(groupsSurvey);

            // True when the group has a collection, something is selected, and at least one
            // selected measurement is not in the group yet. ALL maps to no collection, so it is
            // always false for ALL.
            return groupElements != null && !SelectedMeasurements.IsNullOrEmpty() &&
                   SelectedMeasurements.Any(m => !groupElements.Contains(m));
        }

        private void SetMaskGroupBitValue(InputOutput inputOutput, GroupsSurvey groupsSurvey, bool value)
        {
            // ALL names no single group, so it is ignored rather than used as an index.
            if (inputOutput == null || groupsSurvey == GroupsSurvey.ALL)
                return;

            // The mask is expanded to a bool array indexed by GroupsSurvey. Only this group's
            // element is changed before the array is converted back and stored.
            var maskGroupArray = MasksCenters.ArrayToMaskGroups(inputOutput.MaskGroups);
            maskGroupArray[(int)groupsSurvey] = value;
            inputOutput.MaskGroups = MasksCenters.MaskGroupsFromArray(maskGroupArray);
        }

        private void AddMeasurementToGroup(GroupsSurvey groupsSurvey)
        {
            if (SelectedMeasurements.IsNullOrEmpty())
            {
                return;
            }

            var groupElements = GetElementsInGroup(groupsSurvey);

            foreach (var measurement in SelectedMeasurements)
            {
                // Measurements already in the group are skipped, so adding the same selection
                // twice changes nothing.
                if (groupElements == null || groupElements.Contains(measurement)) continue;
                
                // The mask bit is set before the collection is updated, so the model and the view
                // agree after each step.
                SetMaskGroupBitValue(measurement, groupsSurvey, true);
                groupElements.Add(measurement);
            }
        }

        private bool CanRemoveMeasurementFromGroup(GroupsSurvey survey)
        {
            // Checks only that something is selected. The remove step tolerates picks that are not
            // in the group.
            return !SelectedGroupMeasurements.IsNullOrEmpty();
        }

        private ObservableCollection<InputOutput> GetElementsInGroup(GroupsSurvey groupsSurvey)
        {
            // ALL and any value without a case map to null, which callers treat as having no group
            // collection.
            switch (groupsSurvey)
            {
                case GroupsSurvey.GENERAL:
                    return GeneralGroupMeasurements;
                case GroupsSurvey.GROUP1:
                    return Group1Measurements;
                case GroupsSurvey.GROUP2:
                    return Group2Measurements;
                case GroupsSurvey.GROUP3:
                    return Group3Measurements;
                case GroupsSurvey.GROUP4:
                    return Group4Measurements;
                case GroupsSurvey.GROUP5:
                    return Group5Measurements;
                case GroupsSurvey.GROUP6:
                    return Group6Measurements;
                case GroupsSurvey.GROUP7:
                    return Group7Measurements;
                case GroupsSurvey.GROUP8:
                    return Group8Measurements;
                case GroupsSurvey.GROUP9:
                    return Group9Measurements;
                case GroupsSurvey.GROUP10:
                    return Group10Measurements;
                case GroupsSurvey.GROUP11:
                    return Group11Measurements;
                case GroupsSurvey.GROUP12:
                    return Group12Measurements;
                case GroupsSurvey.GROUP13:
                    return Group13Measurements;
                case GroupsSurvey.GROUP14:
                    return Group14Measurements;
                case GroupsSurvey.GROUP15:
                    return Group15Measurements;
                case GroupsSurvey.GROUP16:
                    return Group16Measurements;
                default:
                    return null;
            }
        }

        private void RemoveMeasurementFromGroup(GroupsSurvey groupsSurvey)
        {
            var groupElements = GetElementsInGroup(groupsSurvey);

            // Returns early when nothing is picked or the group currently has no entries.
            if (SelectedGroupMeasurements.IsNullOrEmpty() || groupElements.IsNullOrEmpty())
            {
                return;
            }

            // Indices are collected first and then removed in descending order, so earlier
            // removals don't shift later positions. For example, removing indices 1 and 3 from [a,
            // b, c, d] removes d and then b. Ascending order would remove b, then fail at index 3
            // of the three-item list.
            var removeIndexes = new Stack<int>();

            foreach (var measurement in SelectedGroupMeasurements)
            {
                // A pick not found in the group gives -1 and is skipped, and its mask is left
                // untouched.
                var index = groupElements.IndexOf(measurement);
                if (index >= 0)
                {
                    removeIndexes.Push(index);
                    // The bit is cleared as soon as the measurement is found, while the collection
                    // change waits for the ordered removal below.
                    SetMaskGroupBitValue(measurement, groupsSurvey, false);
                }
            }

            if (!removeIndexes.IsNullOrEmpty())
            {
                foreach (var index in removeIndexes.OrderByDescending(i => i).ToList())
                {
                    groupElements.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Returns null when there is no controller or no measurements. Otherwise it returns a lazy
        /// filter of measurements that have a mask with this group's bit set.
        /// </summary>
        private IEnumerable<InputOutput> GetInputOutputsBy(GroupsSurvey survey)
        {
            if (Controller == null)
            {
                return null;
            }

            var all = Controller.GetAnyMeasurements();

            if (all.IsNullOrEmpty())
            {
                return null;
            }

            return all.Where(i => i.Properties.MaskGroups != null && i.MaskGroups.GetBitValueByIndex((int)survey));
        }

        private void RefreshSurveyGroup(ObservableCollection<InputOutput> measurements, GroupsSurvey survey)
        {
            if (measurements == null)
            {
                return;
            }

            // Cleared up front, so a missing controller or no matches leave the group empty
            // instead of showing old members.
            measurements.Clear();

            if (Controller == null)
            {
                return;
            }

            var all = GetInputOutputsBy(survey);

            if (all.IsNullOrEmpty())
            {
                return;
            }

            foreach (var measurement in all)
            {
                measurements.Add(measurement);
            }
        }

        /// <summary>
        /// Group-to-name map filled in the constructor for every group except ALL.
        /// </summary>
        public Dictionary<GroupsSurvey, string> AllGroupsSurvey { get; private set; }

        private ICommand _addMeasurementToSelectedGroupCommand;
        private ICommand _removeMeasurementFromSelectedGroupCommand;
    }
}
