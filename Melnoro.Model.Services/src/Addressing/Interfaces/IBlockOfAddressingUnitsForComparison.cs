using System.Collections.Generic;
using Melnoro.CfgFiles.Common.Addressing;

namespace Melnoro.Model.Services.Addressing.Interfaces
{
    /// <summary>
    /// Блок данных адресации, который сравнивается с другим блоком.
    /// </summary>
    public interface IBlockOfAddressingUnitsForComparison
    {
        void PrepareToRefreshComparisonData();

        Dictionary<uint, IUnitForComparison> GetAddressingUnitsData();

        Dictionary<uint, IList<IUnitForComparison>> GetDuplicateAddressingUnitsData();

        void AddComparisonUnit(uint address, uint id, MeasurementAddressingData data, bool uniq);

        void AddComparisonDuplicateUnit(uint address, uint id, MeasurementAddressingData data);

        void AddComparisonEmptyUnit(uint address, uint id);

        void AddComparisonEmptyDuplicateUnit(uint address, uint id);

        int CountAddressingUnits();

        int CountComparisonAddressingUnits();

        Dictionary<uint, MeasurementAddressingData> GetSortedAddressingUnits(out Dictionary<uint, List<MeasurementAddressingData>> Duplicates);

        void SetComparedBlock(IBlockOfAddressingUnitsForComparison block);
    }
}
