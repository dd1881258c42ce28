using Melnoro.View.Controls.InOutPut;
using Xunit;

namespace Melnoro.Tests.Views
{
    /// <summary>
    /// "By default" of the input/output grids' cells (Melnoro.View CopyPasteLogic, called by BaseGridInputView's
    /// context menu): a cell is named by its column's mapping name. (Copy and paste carry the grid's
    /// cells, whose Syncfusion column holds WPF templates that Mono cannot load.)
    /// </summary>
    public class CopyPasteLogicTests
    {
        public class Row
        {
            public string Name { get; set; }
            public int PeriodPolling { get; set; }
            public int PeriodPolling2ValueUnit { get; set; }
            public string Comment { get; set; }
        }

        [Fact]
        public void ByDefaultSetsAColumnAsTextOrAsItIsButNeverANameAndRefusesAWrongType()
        {
            var row = new Row { Name = "ТС 1", PeriodPolling = 3 };

            Assert.True(CopyPasteLogic.SetDefaultValue(row, "PeriodPolling", 10));
            Assert.Equal(10, row.PeriodPolling);
            Assert.True(CopyPasteLogic.SetDefaultValue(row, "Comment", 5));
            Assert.Equal("5", row.Comment);
            // A centre's column ("...2ValueUnit") is its own property.
            Assert.True(CopyPasteLogic.SetDefaultValue(row, "PeriodPolling2ValueUnit", 7));
            Assert.Equal(7, row.PeriodPolling2ValueUnit);

            Assert.False(CopyPasteLogic.SetDefaultValue(row, "Name", "x"));
            Assert.Equal("ТС 1", row.Name);
            Assert.False(CopyPasteLogic.SetDefaultValue(row, "PeriodPolling", "текст"));
            Assert.Equal(10, row.PeriodPolling);
            Assert.False(CopyPasteLogic.SetDefaultValue(row, "NoSuchColumn", 1));
        }

        [Fact]
        public void ColumnNamesGiveTheCentreNumberAndThePropertyName()
        {
            Assert.Equal(4, CopyPasteLogic.GetNumberCenterPu("PeriodPolling[4].ValueUnit"));
            Assert.Equal(2, CopyPasteLogic.GetNumberCenterPu("PeriodPolling2ValueUnit"));
            Assert.Equal(-1, CopyPasteLogic.GetNumberCenterPu("PeriodPolling"));
            Assert.Equal("PeriodPolling", CopyPasteLogic.GetPuPropertyName("PeriodPolling[4].ValueUnit"));
            Assert.True(CopyPasteLogic.IsPu("PeriodPolling[4].ValueUnit"));
            Assert.False(CopyPasteLogic.IsPu("PeriodPolling2ValueUnit"));
        }
    }
}
