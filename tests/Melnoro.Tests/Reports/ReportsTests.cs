using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using ReportLibrary;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.TextBased.Csv;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Xunit;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Melnoro.Tests.Reports
{
    /// <summary>
    /// Reports (ReportLibrary) built from tables made here, exported as the report dialog exports them (xlsx and csv), read back.
    /// </summary>
    public class ReportsTests
    {
        private class Exported
        {
            public readonly Dictionary<string, Dictionary<string, string>> Cells = new Dictionary<string, Dictionary<string, string>>();
            public readonly Dictionary<string, Dictionary<string, string>> FontColors = new Dictionary<string, Dictionary<string, string>>();
            public string[] Csv;
        }

        private static DataTable Table(string columns, params string[][] rows)
        {
            var table = new DataTable();
            foreach (var c in columns.Split(','))
                table.Columns.Add(c);
            foreach (var row in rows)
                table.Rows.Add(row.Select(v => (object)v ?? DBNull.Value).ToArray());
            return table;
        }

        /// <summary>
        /// The report of this type and application, found as the dialog's list finds it (ReportHelper.GetReportList:
        /// every direct subclass of ReportExtended); under Mono Assembly.GetTypes fails on the WPF types, so the
        /// loadable ones are taken.
        /// </summary>
        private static Exported Build(ReportsApp app, ReportsTypes type, DataTable table)
        {
            System.Type[] types;
            try
            {
                types = typeof(ReportExtended).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            var report = types.Where(t => t.BaseType == typeof(ReportExtended))
                .Select(t => (ReportExtended)Activator.CreateInstance(t))
                .Single(r => r.ReportType == type && r.AllowedApp == app);
            return Export(report.GetData(new ReportHandler(report), table));
        }

        /// <summary>Exports as ReportDialogViewModel.ExportReport does and reads both files back.</summary>
        private static Exported Export(Workbook workbook)
        {
            WorkbookFormatProvidersManager.RegisterFormatProvider(new XlsxFormatProvider());
            WorkbookFormatProvidersManager.RegisterFormatProvider(new CsvFormatProvider());
            var xlsx = new MemoryStream();
            WorkbookFormatProvidersManager.Export(workbook, "xlsx", xlsx);
            var csv = new MemoryStream();
            WorkbookFormatProvidersManager.Export(workbook, "csv", csv);

            var result = new Exported();
            xlsx.Position = 0;
            using (var document = SpreadsheetDocument.Open(xlsx, false))
            {
                var part = document.WorkbookPart;
                var styles = part.WorkbookStylesPart.Stylesheet;
                var formats = styles.CellFormats.Elements<X.CellFormat>().ToList();
                var fonts = styles.Fonts.Elements<X.Font>().ToList();
                foreach (var sheet in part.Workbook.Descendants<X.Sheet>())
                {
                    var cells = new Dictionary<string, string>();
                    var colors = new Dictionary<string, string>();
                    foreach (var cell in ((WorksheetPart)part.GetPartById(sheet.Id)).Worksheet.Descendants<X.Cell>())
                    {
                        cells[cell.CellReference] = cell.InlineString != null ? cell.InlineString.InnerText
                            : cell.CellValue != null ? cell.CellValue.Text : null;
                        var style = cell.StyleIndex == null ? 0 : (int)cell.StyleIndex.Value;
                        var color = fonts[(int)formats[style].FontId.Value].Elements<X.Color>().FirstOrDefault();
                        if (color != null)
                            colors[cell.CellReference] = color.Rgb;
                    }
                    result.Cells.Add(sheet.Name, cells);
                    result.FontColors.Add(sheet.Name, colors);
                }
            }
            result.Csv = new StreamReader(new MemoryStream(csv.ToArray())).ReadToEnd().Split(new[] { "\r\n" }, StringSplitOptions.None);
            return result;
        }

        private static string[] Row(Dictionary<string, string> cells, int row, string columns)
        {
            return columns.Select(c => cells.TryGetValue(c.ToString() + row, out var v) ? v : null).ToArray();
        }

        [Fact]
        public void AddressingTablesReportListsEachTableAndItsAddresses()
        {
            var result = Build(ReportsApp.Melnoro, ReportsTypes.TableAddressing, Table(
                "TableID,TableFullName,IO_Type,IO_Src,IO_Name,IO_OID,IO_Address",
                new[] { "5", "Таблица 5 (ЦППС)", "ТС", "КП 1", "Выключатель", "1.2.3", "100" },
                new[] { "3", "Таблица 3", "ТУ", "КП 2", "Команда", "2.1", "7" },
                new[] { "5", "Таблица 5 (ЦППС)", "ТИ", "КП 1", "Ток фазы A", "1.2.4", "101" },
                new[] { "-", "без таблицы", "ТС", "КП 1", "x", "0", "0" }));

            Assert.Equal(new[] { "Таблицы адресаций", "Таблица адресации №3", "Таблица адресации №5" }, result.Cells.Keys);
            var summary = result.Cells["Таблицы адресаций"];
            Assert.Equal(new[] { "3", "Таблица 3", "1" }, Row(summary, 5, "ABC"));
            Assert.Equal(new[] { "5", "Таблица 5 (ЦППС)", "2" }, Row(summary, 6, "ABC"));
            Assert.False(summary.ContainsKey("A7"));
            var five = result.Cells["Таблица адресации №5"];
            Assert.Equal("Таблица 5 (ЦППС)", five["A3"]);
            Assert.Equal(new[] { "ТС", "КП 1", "Выключатель", "1.2.3", "100" }, Row(five, 5, "ABCDE"));
            Assert.Equal("Ток фазы A", five["C6"]);

            // The csv holds the first sheet: the summary.
            Assert.Equal("Идентификатор,Имя таблицы,Количество адресов", result.Csv[3]);
            Assert.Equal("3,Таблица 3,1", result.Csv[4]);
            Assert.Equal("5,Таблица 5 (ЦППС),2", result.Csv[5]);
        }

        private const string ChannelColumns = "IP_Centr,NameChannel,IS_COLOR,AdressObInf,NameIO,NoteIO,InverseIO,KoefIO,Device,Task";

        [Fact]
        public void AddressReportSumsUpChannelsAndMarksOverlappingAddresses()
        {
            var result = Build(ReportsApp.Melnoro, ReportsTypes.UsingAddress, Table(ChannelColumns,
                new[] { "192.0.2.1", "МЭК-104 ЦППС", "", "1001", "ТС 1", "Выключатель", "", "", "КП 1", "ТС" },
                new[] { null, null, "yes", "1001", "ТС 2", "", "", "", "КП 1", "ТС" },
                new[] { "192.0.2.2", "Резерв", "", "2001", "ТИ 1", "Ток", "", "", "КП 1", "ТИ" }));

            Assert.Equal(new[] { "Адреса объектов информации", "МЭК-104 ЦППС", "Резерв" }, result.Cells.Keys);
            var summary = result.Cells["Адреса объектов информации"];
            Assert.Equal(new[] { "МЭК-104 ЦППС", "2", "192.0.2.1" }, Row(summary, 5, "ABC"));
            Assert.Equal(new[] { "Резерв", "1", "192.0.2.2" }, Row(summary, 6, "ABC"));
            Assert.Equal("МЭК-104 ЦППС,2,192.0.2.1", result.Csv[4]);

            var first = result.Cells["МЭК-104 ЦППС"];
            Assert.Equal("Есть пересечение адресов", first["A4"]);
            Assert.Equal("МЭК-104 ЦППС", first["A9"]);
            Assert.Equal(new[] { "1001", "ТС 2", "", "КП 1", "ТС" }, Row(first, 12, "ABCDE"));
            // The overlapping address is red on its own row; the row before and the one after stay plain.
            Assert.Equal("FFFF0000", result.FontColors["МЭК-104 ЦППС"]["B12"]);
            Assert.False(result.FontColors["МЭК-104 ЦППС"].ContainsKey("B11"));
            Assert.False(result.FontColors["МЭК-104 ЦППС"].ContainsKey("B13"));
            Assert.Equal(new[] { "2001", "ТИ 1", "Ток", "КП 1", "ТИ" }, Row(result.Cells["Резерв"], 6, "ABCDE"));
        }

        [Fact]
        public void AddressReportKeepsANameWithQuotes()
        {
            var result = Build(ReportsApp.Melnoro, ReportsTypes.UsingAddress, Table(ChannelColumns,
                new[] { "192.0.2.1", "МЭК-104 ЦППС", "", "1001", "ТС 1", "", "", "", "КП 1", "ТС" },
                new[] { "192.0.2.2", "Резерв", "", "2001", "Выключатель \"Q1\"", "", "", "", "КП 1", "ТС" }));

            Assert.Equal(new[] { "2001", "Выключатель \"Q1\"", "", "КП 1", "ТС" }, Row(result.Cells["Резерв"], 6, "ABCDE"));
        }

        [Fact]
        public void AddressReportGivesALaterChannelNamedAsTheFirstASheetOfItsOwn()
        {
            var result = Build(ReportsApp.Melnoro, ReportsTypes.UsingAddress, Table(ChannelColumns,
                new[] { "192.0.2.1", "Резерв", "", "1001", "ТС 1", "", "", "", "КП 1", "ТС" },
                new[] { "192.0.2.2", "ЦППС", "", "2001", "ТИ 1", "", "", "", "КП 1", "ТИ" },
                new[] { "192.0.2.3", "Резерв", "", "3001", "ТУ 1", "", "", "", "КП 1", "ТУ" }));

            Assert.Equal(new[] { "Адреса объектов информации", "Резерв", "ЦППС", "Резерв(0)" }, result.Cells.Keys);
            Assert.Equal(new[] { "1001", "ТС 1", "", "КП 1", "ТС" }, Row(result.Cells["Резерв"], 12, "ABCDE"));
            Assert.Equal(new[] { "3001", "ТУ 1", "", "КП 1", "ТУ" }, Row(result.Cells["Резерв(0)"], 6, "ABCDE"));
        }

        [Fact]
        public void MeasuresReportDropsInversionAndFactorForCommands()
        {
            var result = Build(ReportsApp.Melnoro, ReportsTypes.Measures, Table(ChannelColumns,
                new[] { "192.0.2.1", "Измерения", "", "3001", "Ia", "Ток A", "нет", "0.5", "КП 1", "ТИ" },
                new[] { null, null, "", "3002", "Ib", "Ток B", "нет", "0.5", "КП 1", "ТИ" },
                new[] { "192.0.2.2", "Команды", "", "4001", "ТУ 1", "Отключить", "", "", "КП 1", "ТУ" }));

            Assert.Equal(new[] { "Измерения", "2", "192.0.2.1" }, Row(result.Cells["Информационные каналы"], 5, "ABC"));
            Assert.Equal(new[] { "Команды", "1", "192.0.2.2" }, Row(result.Cells["Информационные каналы"], 6, "ABC"));
            Assert.Equal(new[] { "3002", "Ib", "Ток B", "нет", "0.5", "КП 1", "ТИ" }, Row(result.Cells["Измерения"], 12, "ABCDEFG"));
            Assert.Equal(new[] { "4001", "ТУ 1", "Отключить", "КП 1", "ТУ", null }, Row(result.Cells["Команды"], 6, "ABCDEF"));
        }

        [Fact]
        public void MeasuresReportGivesALaterChannelNamedAsTheFirstASheetOfItsOwn()
        {
            var result = Build(ReportsApp.Melnoro, ReportsTypes.Measures, Table(ChannelColumns,
                new[] { "192.0.2.1", "Измерения", "", "3001", "Ia", "Ток A", "нет", "0.5", "КП 1", "ТИ" },
                new[] { "192.0.2.2", "Команды", "", "4001", "ТУ 1", "Отключить", "", "", "КП 1", "ТУ" },
                new[] { "192.0.2.3", "Измерения", "", "5001", "Ib", "Ток B", "нет", "0.5", "КП 2", "ТИ" }));

            Assert.Equal(new[] { "Информационные каналы", "Измерения", "Команды", "Измерения(0)" }, result.Cells.Keys);
            Assert.Equal(new[] { "5001", "Ib", "Ток B", "нет", "0.5", "КП 2", "ТИ" }, Row(result.Cells["Измерения(0)"], 6, "ABCDEFG"));
        }

        [Fact]
        public void AccuracyFormatShowsTheChosenNumberOfDecimals()
        {
            // The metering reports put this format on their value cells; "." and "," read there as in .NET.
            var handler = new ReportHandler { Accuracy = 2 };
            Assert.Equal("1234.57", 1234.567.ToString(handler.GetStringAccuracyFormat(), CultureInfo.InvariantCulture));
            handler.Accuracy = 0;
            Assert.Equal("1235", 1234.567.ToString(handler.GetStringAccuracyFormat(), CultureInfo.InvariantCulture));
        }

        [Fact]
        public void SystemPassportListsControllerAndItsEquipment()
        {
            var result = Build(ReportsApp.Melnoro, ReportsTypes.SystemPassort, Table(
                "ControllerName,ControllerType,ControllerIP,ControllerMAC,ControllerMACReserv,IS_HotReserveActive,ControllerIPReserv," +
                "IS_TYPE,ModuleName,ModuleChannel,AddressDev,ModuleType,ModuleSerial,TT,TH,CoeffIK,ASDU,TypeServ,IP_Centr,IP_Centr2,IP_Port,AdressModul_Subb",
                new[] { "КП Подстанция", "KP-7", "192.0.2.10", "00:11;;00:12;", "00:21", "true", "192.0.2.11",
                    "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" },
                new[] { "", "", "", "", "", "", "", "meter", "Счетчик 1", "RS-485", "17", "CE303", "0042", "100/5", "10000/100", "2000",
                    "", "", "", "", "", "" },
                new[] { "", "", "", "", "", "", "", "server", "ЦППС", "LAN 1", "", "", "", "", "", "", "1", "МЭК-104", "192.0.2.20", "", "2404", "" }));

            var sheet = result.Cells["Паспорт системы"];
            Assert.Equal(new[] { "КП Подстанция", "KP-7", "192.0.2.10" }, new[] { sheet["B5"], sheet["B6"], sheet["B7"] });
            Assert.Equal("192.0.2.11", sheet["C7"]);
            Assert.Equal(new[] { "MAC адрес. LAN - 1", "00:11", "00:21" }, Row(sheet, 8, "ABC"));
            Assert.Equal(new[] { "MAC адрес. LAN - 2", "00:12", null }, Row(sheet, 9, "ABC"));
            var cells = sheet.Values.ToList();
            Assert.Contains("Счетчик 1", cells);
            Assert.Contains("0042", cells);
            Assert.Contains("2404", cells);
        }

        [Fact]
        public void DeviceConfigurationAndPlcImportReportsWriteTheirRows()
        {
            var conf = Build(ReportsApp.VELRENIA, ReportsTypes.DeviceConf, Table("Name,Obis,Value,DeviceType,MeterNumber",
                new[] { "Коэффициент", "1.0.0.4.2.255", "1", "CE303", "007" },
                new[] { "Дата", "0.0.1.0.0.255", "01.01.2026", "CE303", "007" })).Cells["Отчет по конфигурации устройств"]; // the sheet name is cut to 31 characters
            Assert.Equal(new[] { "Тип:", "CE303", null, "Серийный номер:", "007" }, Row(conf, 1, "ABCDE"));
            Assert.Equal(new[] { "Коэффициент", "1.0.0.4.2.255", "1" }, Row(conf, 3, "ABC"));
            Assert.Equal(new[] { "Дата", "0.0.1.0.0.255", "01.01.2026" }, Row(conf, 4, "ABC"));

            var plc = Build(ReportsApp.VELRENIA, ReportsTypes.PLCimport, Table("Serial,Address,Status",
                new[] { "0001", "12", "Добавлен" },
                new[] { "0002", "13", "Ошибка" }));
            var sheet = plc.Cells["Отчет импорт устройств по PLC"];
            Assert.Equal(new[] { "0001", "12", "Добавлен" }, Row(sheet, 3, "ABC"));
            Assert.Equal(new[] { "0002", "13", "Ошибка" }, Row(sheet, 4, "ABC"));
            Assert.Equal("0001,12,Добавлен", plc.Csv[2]);
        }

        [Fact]
        public void PlcImportReportWritesASingleRow()
        {
            var sheet = Build(ReportsApp.VELRENIA, ReportsTypes.PLCimport, Table("Serial,Address,Status",
                new[] { "0001", "12", "Добавлен" })).Cells["Отчет импорт устройств по PLC"];
            Assert.Equal(new[] { "0001", "12", "Добавлен" }, Row(sheet, 3, "ABC"));
        }
    }
}
