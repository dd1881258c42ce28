using System.Linq;
using Melnoro.CfgFiles.Common.Addressing;
using Melnoro.ViewModel.DialogViewModels.Addressing;
using Newtonsoft.Json;
using Xunit;

namespace Melnoro.Tests.ViewModel
{
    /// <summary>
    /// Addressing comparison, the side of the file: a controller's addressing saved as JSON (as
    /// AddressingComparisonService writes it and ServiceViewModel.AddressingComparisonCommand reads it)
    /// becomes the comparison blocks of the dialog.
    /// </summary>
    public class AddressingComparisonTests
    {
        [Fact]
        public void SavedAddressingIsSortedByAddressWithRepeatsApart()
        {
            var block = new AddressingBlockData { IdBlock = 2, Center = 1, Name = "Таблица 2", Protocol = "104" };
            block.AddressingDatas.Add(new MeasurementAddressingData { Name = "Ua", Address = 4002 });
            block.AddressingDatas.Add(new MeasurementAddressingData { Name = "Ub", Address = 4001 });
            block.AddressingDatas.Add(new MeasurementAddressingData { Name = "Uc", Address = 4002 });
            block.AddressingDatas.Add(new MeasurementAddressingData { Name = "не адресовано" });
            var saved = new AddressingComparisonData { Name = "КП 1" };
            saved.AddBlockData(block);
            var json = JsonConvert.SerializeObject(saved, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            var read = JsonConvert.DeserializeObject<AddressingComparisonData>(json);
            var vm = new BlockOfAddressingUnitsForComparisonViewModel(read.BlockDatas.Single());

            Assert.Equal("Таблица 2", vm.Name);
            Assert.Equal(3, vm.CountAddressingUnits());
            var sorted = vm.GetSortedAddressingUnits(out var duplicates);
            Assert.Equal(new uint[] { 4001, 4002 }, sorted.Keys.ToArray());
            // The first entry at an address is compared; the later ones are repeats.
            Assert.Equal("Ua", sorted[4002].Name);
            Assert.Equal("Uc", duplicates[4002].Single().Name);

            vm.AddComparisonUnit(4001, 0, sorted[4001], true);
            vm.AddComparisonEmptyUnit(4003, 1);
            var units = vm.GetAddressingUnitsData();
            Assert.True(units[4001].IsUniq());
            Assert.False(units[4001].IsEmptyData());
            Assert.True(units[4003].IsEmptyData());
        }
    }
}
