/*
 * Holds one addressing block on a comparison screen: the block's own addressing data plus two maps
 * filled by a comparison pass. One map has a single unit per address, real or empty placeholder,
 * and the other has the extra units that share an address. A refresh calls
 * PrepareToRefreshComparisonData to clear both maps and the compared-block link, then refills them
 * with the Add… methods. GetSortedAddressingUnits gives the block's own data ordered and split
 * into first and repeated entries for that pass. The Get… methods return copies typed to the
 * comparison interfaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Melnoro.CfgFiles.Common.Addressing;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
using Melnoro.Model.Services.Addressing.Interfaces;

namespace Melnoro.ViewModel.DialogViewModels.Addressing
{
    public class BlockOfAddressingUnitsForComparisonViewModel : ViewModelBase, IBlockOfAddressingUnitsForComparison
    {
        /// <summary>
        /// Address to the one unit shown at that address.
        /// </summary>
        private Dictionary<uint, UnitForComparisonViewModel> _addressingUnitsData;
        /// <summary>
        /// Address to every further unit that shares that address, in the order it was added.
        /// </summary>
        private Dictionary<uint, IList<UnitForComparisonViewModel>> _duplicateAddressingUnitsData;
        private readonly AddressingBlockData _blockData;
        /// <summary>
        /// Block this one is being compared against; set by SetComparedBlock and cleared on
        /// refresh.
        /// </summary>
        private BlockOfAddressingUnitsForComparisonViewModel _comparedBlock;

        public BlockOfAddressingUnitsForComparisonViewModel(AddressingBlockData blockData)
        {
            _blockData = blockData;
            _addressingUnitsData = new Dictionary<uint, UnitForComparisonViewModel>();
            _duplicateAddressingUnitsData = new Dictionary<uint, IList<UnitForComparisonViewModel>>();
        }

        public int? Id
        {
            get { return _blockData.IdBlock; }
        }

        public int? Center
        {
            get { return _blockData.Center; }
        }

        public string Name
        {
            get { return _blockData.Name; }
        }

        public string Protocol
        {
            get { return _blockData.Protocol; }
        }

        public string Type
        {
            get { return _blockData.Type; }
        }

        public Dictionary<uint, UnitForComparisonViewModel> AddressingUnitsData
        {
            get { return _addressingUnitsData; }
        }

        public Dictionary<uint, IList<UnitForComparisonViewModel>> DuplicateAddressingUnitsData
        {
            get { return _duplicateAddressingUnitsData; }
        }

        public void PrepareToRefreshComparisonData()
        {
            _comparedBlock = null;
            _addressingUnitsData.Clear();
            _duplicateAddressingUnitsData.Clear();
        }

        public Dictionary<uint, IUnitForComparison> GetAddressingUnitsData()
        {
            // Builds a new dictionary each time, so callers can change the result without touching
            // this block's state.
            return _addressingUnitsData.IsNullOrEmpty()
                ? new Dictionary<uint, IUnitForComparison>()
                : _addressingUnitsData.ToDictionary(a => a.Key, a => (IUnitForComparison) a.Value);
        }

        public Dictionary<uint, IList<IUnitForComparison>> GetDuplicateAddressingUnitsData()
        {
            return _duplicateAddressingUnitsData.IsNullOrEmpty()
                ? new Dictionary<uint, IList<IUnitForComparison>>()
                : _duplicateAddressingUnitsData.ToDictionary(a => a.Key, a => (IList<IUnitForComparison>) a.Value.Cast<IUnitForComparison>().ToList());
        }

        /// <summary>
        /// Wraps the measurement data in a unit view model and puts it at the address, replacing
        /// any unit already there.
        /// </summary>
        public void AddComparisonUnit(uint address, uint id, MeasurementAddressingData data, bool uniq)
        {
            var unitData = new AddressingUnitForComparisonViewModel(id, data, uniq);
            AddComparisonUnit(address, unitData);
        }

        public void AddComparisonDuplicateUnit(uint address, uint id, MeasurementAddressingData data)
        {
            var unitData = new AddressingUnitForComparisonViewModel(id, data, true, true);
            AddDuplicateOfComparisonUnit(address, unitData);
        }

        /// <summary>
        /// Empty units keep the address they stand for, so the placeholder still shows where a gap
        /// is.
        /// </summary>
        public void AddComparisonEmptyUnit(uint address ,uint id)
        {
            var unitData = new EmptyUnitForComparisonViewModel(id ,address);
            AddComparisonUnit(address, unitData);
        }

        public void AddComparisonEmptyDuplicateUnit(uint address, uint id)
        {
            var unitData = new EmptyUnitForComparisonViewModel(id, address);
            AddDuplicateOfComparisonUnit(address, unitData);
        }

        /// <summary>
        /// Counts every entry that has an address, duplicates included, so it can be larger than
        /// the number of distinct addresses.
        /// </summary>
        public int CountAddressingUnits()
        {
            if (_blockData == null || _blockData.AddressingDatas.IsNullOrEmpty())
            {
                return 0;
            }
            var totalItems = _blockData.AddressingDatas.Where(x => x.Address.HasValue);
            return totalItems.IsNullOrEmpty() 
                ? 0 
                : totalItems.Count();
        }

        public int CountComparisonAddressingUnits()
        {
            return _addressingUnitsData.IsNullOrEmpty()
                ? 0
                : _addressingUnitsData.Count;
        }

        /// <summary>
        /// Returns the first entry for each address and puts later entries with the same address
        /// into Duplicates. Example: addresses 5, 3, 5 are ordered to 3, 5, 5, giving a result with
        /// 3 and 5 and Duplicates holding {5: [the second 5]}. OrderBy keeps equal addresses in
        /// source order, so the first entry in the block's data is the one kept.
        /// </summary>
        public Dictionary<uint, MeasurementAddressingData> GetSortedAddressingUnits(
            out Dictionary<uint, List<MeasurementAddressingData>> Duplicates)
        {
            // Duplicates is assigned before any early return, so callers always get a dictionary,
            // empty when there is nothing to sort.
            Duplicates = new Dictionary<uint, List<MeasurementAddressingData>>();
            var result = new Dictionary<uint, MeasurementAddressingData>();
            if (_blockData == null || _blockData.AddressingDatas.IsNullOrEmpty())
            {
                return new Dictionary<uint, MeasurementAddressingData>();
            }
            var totalItems = _blockData.AddressingDatas.Where(x => x.Address.HasValue);
            if (totalItems.IsNullOrEmpty())
            {
                return new Dictionary<uint, MeasurementAddressingData>();
            }
            foreach (var item in totalItems.OrderBy(x => x.Address))
            {
                // Items without an address were filtered out above, so the 0 fallback is not
                // reached here.
                var currentAddr = item.Address ?? 0;
                if (result.ContainsKey(currentAddr))
                {
                    List<MeasurementAddressingData> list;
                    if (Duplicates.TryGetValue(currentAddr, out list))
                    {
                        list.Add(item);
                    }
                    else
                    {
                        Duplicates[currentAddr] = new List<MeasurementAddressingData> { item };
                    }
                }
                else
                {
                    result[currentAddr] = item;
                }
            }
            return result;
        }

        public void SetComparedBlock(IBlockOfAddressingUnitsForComparison block)
        {
            // Blocks of any other implementation are ignored and the previous link is kept.
            var vm = block as BlockOfAddressingUnitsForComparisonViewModel;
            if (vm != null)
            {
                _comparedBlock = vm;
            }
        }

        /// <summary>
        /// False for null even when no block has been compared yet.
        /// </summary>
        public bool IsCompared(BlockOfAddressingUnitsForComparisonViewModel blockData)
        {
            return blockData != null && _comparedBlock == blockData;
        }

        public void AddComparisonUnit(uint number, UnitForComparisonViewModel item)
        {
            if (_addressingUnitsData == null)
            {
                _addressingUnitsData = new Dictionary<uint, UnitForComparisonViewModel>();
            }
            // Indexer assignment: a second unit at the same number replaces the first instead of
            // throwing.
            _addressingUnitsData[number] = item;
        }

        public void AddDuplicateOfComparisonUnit(uint number, UnitForComparisonViewModel item)
        {
            if (_duplicateAddressingUnitsData == null)
            {
                _duplicateAddressingUnitsData = new Dictionary<uint, IList<UnitForComparisonViewModel>>();
            }
            IList<UnitForComparisonViewModel> list;
            // Starts a new list for an address seen for the first time, otherwise appends to the
            // existing list.
            if (_duplicateAddressingUnitsData.TryGetValue(number, out list))
            {
                list.Add(item);
            }
            else
            {
                _duplicateAddressingUnitsData[number] = new List<UnitForComparisonViewModel>{item};
            }
        }
    }
}
