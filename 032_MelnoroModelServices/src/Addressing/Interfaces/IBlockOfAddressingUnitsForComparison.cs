using System.Collections.Generic;
using Melnoro.CfgFiles.Common.Addressing;

namespace Melnoro.Model.Services.Addressing.Interfaces
{
    /// <summary>
    /// Блок элементов адресации, который AddressingComparisonService сравнивает с другим блоком.
    /// </summary>
    public interface IBlockOfAddressingUnitsForComparison
    {
        /// <summary> Очистить результаты прошлого сравнения </summary>
        void PrepareToRefreshComparisonData();

        /// <summary> Элементы сравнения по адресам </summary>
        Dictionary<uint, IUnitForComparison> GetAddressingUnitsData();

        /// <summary> Повторы адресов: элементы сравнения по адресам </summary>
        Dictionary<uint, IList<IUnitForComparison>> GetDuplicateAddressingUnitsData();

        /// <summary> Добавить элемент сравнения </summary>
        void AddComparisonUnit(uint address, uint id, MeasurementAddressingData data, bool uniq);

        /// <summary> Добавить повтор адреса </summary>
        void AddComparisonDuplicateUnit(uint address, uint id, MeasurementAddressingData data);

        /// <summary> Добавить пустой элемент (адреса нет в этом блоке) </summary>
        void AddComparisonEmptyUnit(uint address, uint id);

        /// <summary> Добавить пустой элемент для повтора адреса в другом блоке </summary>
        void AddComparisonEmptyDuplicateUnit(uint address, uint id);

        /// <summary> Число элементов адресации блока </summary>
        int CountAddressingUnits();

        /// <summary> Число элементов сравнения блока </summary>
        int CountComparisonAddressingUnits();

        /// <summary> Элементы адресации по адресам, повторы адресов отдельно </summary>
        Dictionary<uint, MeasurementAddressingData> GetSortedAddressingUnits(out Dictionary<uint, List<MeasurementAddressingData>> Duplicates);

        /// <summary> Блок, с которым сравнивается этот </summary>
        void SetComparedBlock(IBlockOfAddressingUnitsForComparison block);
    }
}
