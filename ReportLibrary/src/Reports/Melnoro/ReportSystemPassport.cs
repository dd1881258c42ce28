/*
 * Builds a one-sheet passport for a controller from a DataTable whose first row holds the
 * controller's name, type and IP, plus semicolon-separated MAC lists for the main unit and the
 * reserve unit. GetData first calls CreateSheetTop to place the creation time and the fixed
 * labels. It then fills the controller block and, when the table has more than one row, four
 * sections: meters, server channels, modules and other equipment. Each section is chosen by a
 * substring of the IS_TYPE column and gets a styled title, a header row from one of the private
 * header helpers and one row per matching record. curr_row is the single cursor carried from
 * section to section. Rows that need a bottom border are collected in a list and applied at the
 * end, after AutoFit and SetBorders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Media;
using Telerik.Windows.Documents.Spreadsheet.Model;
using NLog;

namespace ReportLibrary.Reports.Melnoro
{
    /// <summary>
    /// A SystemPassort report for the Melnoro app; its data arrives as a prepared DataTable passed
    /// to GetData rather than being loaded here.
    /// </summary>
    class ReportSystemPassport : ReportExtended
    {
        public int current_count_row;
        /// <summary>
        /// Sets the report type, the application it appears in and the communication-tree filter
        /// used to pick objects.
        /// </summary>
        public ReportSystemPassport()
        {
            ReportType = ReportsTypes.SystemPassort;
            AllowedApp = ReportsApp.Melnoro;
            ObjectFilter = new Tree.CommunicationFilter();
        }

        #region Abstract Methods

        /// <summary>
        /// table.Rows[0] is read unconditionally for the controller block, so the table needs at
        /// least one row. Every row, row 0 included, is scanned again in each section loop, so row
        /// 0 also lands in a section if its IS_TYPE matches.
        /// </summary>
        public override Workbook GetData(ReportHandler currentHandler, DataTable table)
        {
            LogManager.GetCurrentClassLogger().Info("Отчет \"" + ReportType.Description() + "\"");
            LogManager.GetCurrentClassLogger().Info("Подготовка данных отчетом");

            var ret = new Workbook();
            Worksheet sheet = ret.Worksheets.Add();
          
            #region Tops

            CreateSheetTop(sheet, currentHandler); // Создание верхней и левой части таблицы отчета

            int curr_row = sheet.UsedCellRange.RowCount;

            List<int> rowNumberForBorder = new List<int>();   // Номера строк для которых надо поставить нижнюю границу

            #endregion
			

            #region Данные

            DataRow row = table.Rows[0];   // Текущая строка данных

            // The size and the dark-blue colour below are shared by the "Комплектация" title and
            // the four section titles so they all look alike.
            int fontSize = 19;

            // Row 3 is the header row of the controller block: column 0 gets this title, column 1
            // already holds "Основной" from CreateSheetTop, and column 2 gets "Резервный" when hot
            // reserve is on.
            var topCell = sheet.Cells[3, 0];
            topCell.SetFontSize(fontSize);
            var dkcolor = new ThemableColor(Colors.DarkBlue);
            topCell.SetForeColor(dkcolor);
            topCell.SetIsBold(true);
            topCell.SetValue("Комплектация");

            // Rows 4–6 line up with the labels CreateSheetTop writes in column 0, so these rows
            // must stay in step with it.
            sheet.Cells[4, 1].SetValue(ValidCell(row["ControllerName"]));
            sheet.Cells[5, 1].SetValue(ValidCell(row["ControllerType"]));
            sheet.Cells[6, 1].SetValue(ValidCell(row["ControllerIP"]));
            int curr_row_temp;
            // MAC rows start at row 7, directly below the IP row.
            curr_row = 7;
            var arrayStr = row["ControllerMAC"].ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries); // Массив MAC LAN основного
            var arrayStrReserv = row["ControllerMACReserv"].ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries); // Массив MAC LAN резервного
            // Each MAC gets its own row; because empty parts were dropped in the split, "AA;;BB;"
            // gives two rows, 7 and 8, labelled LAN - 1 and LAN - 2.
            for (int i = 0; i < arrayStr.Length; i++)
            {
                sheet.Cells[curr_row, 0].SetValue("MAC адрес. LAN - " + (i + 1).ToString());
                sheet.Cells[curr_row++, 1].SetValue(ValidCell(arrayStr[i]));
            }
            // Remembers where the main column ended, since the reserve loop restarts curr_row at
            // 7.
            curr_row_temp = curr_row;
            // A case-sensitive substring match on the column's text.
            if (row["IS_HotReserveActive"].ToString().Contains("true")   // Если горячий резерв
                )
            {
                topCell = sheet.Cells[3, 2];
                topCell.SetValue("Резервный");
                topCell.SetIsBold(true);
                sheet.Cells[6, 2].SetValue(ValidCell(row["ControllerIPReserv"]));
                curr_row = 7;
                // Reserve MACs go into column 2 on the same rows as the main ones; the column-0
                // label is rewritten with the same text on shared rows and added on extra rows.
                for (int i = 0; i < arrayStrReserv.Length; i++)
                {
                    sheet.Cells[curr_row, 0].SetValue("MAC адрес. LAN - " + (i + 1).ToString());
                    sheet.Cells[curr_row++, 2].SetValue(ValidCell(arrayStrReserv[i]));
                }
            }
            // Keeps curr_row at the end of the longer MAC list: 2 main MACs (rows 7–8, temp 9) and
            // 3 reserve MACs (rows 7–9, curr_row 10) give 10; with 1 reserve MAC curr_row is 8 and
            // is raised to 9.
            if (curr_row < curr_row_temp)
            {
                curr_row = curr_row_temp;
            }

            // Underlines the controller header row and the last controller row; with no MACs
            // curr_row is 7, so the second border falls on the IP row 6.
            rowNumberForBorder.Add(3);
            rowNumberForBorder.Add(curr_row - 1);


            // Для приборов учета 
            if (table.Rows.Count > 1)
            {
                // This block reaches down to the brace just before the region end and so encloses
                // the server, module and other-equipment sections too; a one-row table produces
                // only the controller part. This increment leaves one empty row before the title.
                curr_row++;

                topCell = sheet.Cells[curr_row, 0];
                topCell.SetFontSize(fontSize);
                topCell.SetForeColor(dkcolor);
                topCell.SetIsBold(true);
                topCell.SetValue("Перечень приборов учета");
                curr_row++;
                // Title at row t, header at t+1, data from t+2; with curr_row 9 after the
                // controller block, the title lands on 10, the header on 11 and the meters start
                // on 12.
                CreateSheetTopPasp(sheet, curr_row);
                curr_row++;

                // These are the header row and the title row just written (11 and 10 in that
                // example).
                rowNumberForBorder.Add(curr_row - 1);
                rowNumberForBorder.Add(curr_row - 2);

                // IS_TYPE is matched as a substring, so any value containing "meter" qualifies.
                foreach (DataRow r in table.Rows)
                {
                    if (r["IS_TYPE"].ToString().Contains("meter"))
                    {
                        sheet.Cells[curr_row, 0].SetValue(ValidCell(r["ModuleName"]));     // ModuleName        
                        sheet.Cells[curr_row, 1].SetValue(ValidCell(r["ModuleChannel"]));   // ModuleChannel
                        sheet.Cells[curr_row, 2].SetValue(ValidCell(r["AddressDev"])); // AddressDev
                        sheet.Cells[curr_row, 3].SetValue(ValidCell(r["ModuleType"])); // ModuleType
                        sheet.Cells[curr_row, 4].SetValue(ValidCell(r["ModuleSerial"])); //ModuleSerial
                        sheet.Cells[curr_row, 5].SetValue(ValidCell(r["TT"])); // TT
                        sheet.Cells[curr_row, 6].SetValue(ValidCell(r["TH"])); // TH
                        // Column 7 is headed "ТТ * ТН" by CreateSheetTopPasp and receives CoeffIK.
                        sheet.Cells[curr_row, 7].SetValue(ValidCell(r["CoeffIK"])); // CoeffIK
                        curr_row++;
                    }
                }

                // Borders the last meter row; if nothing matched, curr_row - 1 is the header row,
                // which is then listed twice.
                rowNumberForBorder.Add(curr_row - 1);
            

            // Для каналов связи
            curr_row++;
            // Same title, header and data layout as the meter section, starting one blank row
            // further down.
            topCell = sheet.Cells[curr_row, 0];
            topCell.SetFontSize(fontSize);
            topCell.SetForeColor(dkcolor);
            topCell.SetIsBold(true);
            topCell.SetValue("Каналы связи с серверами");
            curr_row++;

            // Seven header columns, matching the seven values written per server row below.
            TableCreateTopServ(sheet, curr_row);
            curr_row++;

            rowNumberForBorder.Add(curr_row - 1);
            rowNumberForBorder.Add(curr_row - 2);

            foreach (DataRow r in table.Rows)
            {
                // Substring match on "server", as with "meter" above.
                if (r["IS_TYPE"].ToString().Contains("server"))
                {
                    sheet.Cells[curr_row, 0].SetValue(ValidCell(r["ModuleName"]));     // ModuleName        
                    sheet.Cells[curr_row, 1].SetValue(ValidCell(r["ModuleChannel"]));    // ModuleChannel
                    sheet.Cells[curr_row, 2].SetValue(ValidCell(r["ASDU"])); // ASDU
                    sheet.Cells[curr_row, 3].SetValue(ValidCell(r["TypeServ"])); // TypeServ
                    sheet.Cells[curr_row, 4].SetValue(ValidCell(r["IP_Centr"])); // IP_Centr
                    sheet.Cells[curr_row, 5].SetValue(ValidCell(r["IP_Centr2"])); // IP_Centr2
                    sheet.Cells[curr_row, 6].SetValue(ValidCell(r["IP_Port"])); // IP_Port
                    curr_row++;
                }
            }

            rowNumberForBorder.Add(curr_row - 1);

            // Для субблоков
            curr_row++;
            topCell = sheet.Cells[curr_row, 0];
            topCell.SetFontSize(fontSize);
            topCell.SetForeColor(dkcolor);
            topCell.SetIsBold(true);
            topCell.SetValue("Перечень модулей/субблоков");
            curr_row++;

            // Three columns: name, interface and module address, matching the loop below.
            TableCreateTopSubb(sheet, curr_row);
            curr_row++;

            rowNumberForBorder.Add(curr_row - 1);
            rowNumberForBorder.Add(curr_row - 2);

            foreach (DataRow r in table.Rows)
            {
                // Substring match on "module".
                if (r["IS_TYPE"].ToString().Contains("module"))
                {
                    sheet.Cells[curr_row, 0].SetValue(ValidCell(r["ModuleName"]));     // ModuleName        
                    sheet.Cells[curr_row, 1].SetValue(ValidCell(r["ModuleChannel"]));    // ModuleChannel
                    sheet.Cells[curr_row, 2].SetValue(ValidCell(r["AdressModul_Subb"])); // AdressModul_Subb
                    curr_row++;
                }
            }

            rowNumberForBorder.Add(curr_row - 1);


            // Для иного оборудования 
            curr_row++;
            topCell = sheet.Cells[curr_row, 0];
            topCell.SetFontSize(fontSize);
            topCell.SetForeColor(dkcolor);
            topCell.SetIsBold(true);
            topCell.SetValue("Перечень иного оборудования");
            curr_row++;

            // Only two columns: name and interface.
            TableCreateTopOther(sheet, curr_row);
            curr_row++;


            rowNumberForBorder.Add(curr_row - 1);
            rowNumberForBorder.Add(curr_row - 2);

            // Unlike the three sections above, no border entry is recorded after this loop.
            foreach (DataRow r in table.Rows)
            {
                if (r["IS_TYPE"].ToString().Contains("other"))
                {
                    sheet.Cells[curr_row, 0].SetValue(ValidCell(r["ModuleName"]));     // ModuleName        
                    sheet.Cells[curr_row, 1].SetValue(ValidCell(r["ModuleChannel"]));    // ModuleChannel
                    curr_row++;
                }
            }
            }
            #endregion

            sheet.AutoFit();   // Автоподборка ширины колонок
            sheet.SetBorders();

            // Runs after the general SetBorders call; rows are processed in list order, repeats
            // included.
            foreach (int row_num in rowNumberForBorder)
                sheet.SetBottomBorders(row_num);

            LogManager.GetCurrentClassLogger().Trace("Подготовлено " + sheet.Rows.Count + " строк в таблице данных");
            LogManager.GetCurrentClassLogger().Info("Подготовка данных для отчета \"" + ReportType.Description() + "\" окончена");
            return ret;
        }
        #endregion

        /// <summary>
        /// Bold headers in columns 0–6 of the given row; GetData writes server data into the same
        /// seven columns.
        /// </summary>
        private void TableCreateTopServ(Worksheet sheet, int curr_row)
        {
            sheet.Cells[curr_row, 0].SetValue("Наименование канала сервера");
            sheet.Cells[curr_row, 0].SetIsBold(true);
            sheet.Cells[curr_row, 1].SetValue("Интерфейс");
            sheet.Cells[curr_row, 1].SetIsBold(true);
            sheet.Cells[curr_row, 2].SetValue("Адрес КП");
            sheet.Cells[curr_row, 2].SetIsBold(true);
            sheet.Cells[curr_row, 3].SetValue("Тип");
            sheet.Cells[curr_row, 3].SetIsBold(true);
            sheet.Cells[curr_row, 4].SetValue("IP-адрес");
            sheet.Cells[curr_row, 4].SetIsBold(true);
            sheet.Cells[curr_row, 5].SetValue("IP-адрес 2");
            sheet.Cells[curr_row, 5].SetIsBold(true);
            sheet.Cells[curr_row, 6].SetValue("Порт");
            sheet.Cells[curr_row, 6].SetIsBold(true);
        }
        /// <summary>
        /// Bold headers in columns 0–1 for the other-equipment rows.
        /// </summary>
        private void TableCreateTopOther(Worksheet sheet, int curr_row)
        {
            sheet.Cells[curr_row, 0].SetValue("Наименование оборудования");
            sheet.Cells[curr_row, 0].SetIsBold(true);
            sheet.Cells[curr_row, 1].SetValue("Интерфейс");
            sheet.Cells[curr_row, 1].SetIsBold(true);
        }
        /// <summary>
        /// Bold headers in columns 0–2 for the module rows.
        /// </summary>
        private void TableCreateTopSubb(Worksheet sheet, int curr_row)
        {
            sheet.Cells[curr_row, 0].SetValue("Наименование модулей");
            sheet.Cells[curr_row, 0].SetIsBold(true);
            sheet.Cells[curr_row, 1].SetValue("Интерфейс");
            sheet.Cells[curr_row, 1].SetIsBold(true);
            sheet.Cells[curr_row, 2].SetValue("Адрес");
            sheet.Cells[curr_row, 2].SetIsBold(true);
        }

        /// <summary>
        /// Дополняет левую верхнюю часть таблицы.
        /// </summary>
        private void CreateSheetTop(Worksheet sheet, ReportHandler handler)
        {
            // Pattern for the creation stamp; the cell holds a DateTime value and displays it
            // through this format.
            var formatDate = new CellValueFormat("dd.mm.yyyy hh:mm:ss");

            // Это для имени отчета
            sheet.SetName(handler);
            sheet.Cells[1, 0].SetValue("Создан:");
            sheet.Cells[1, 0].SetIsBold(true);
            sheet.Cells[1, 1].SetFormat(formatDate);
            sheet.Cells[1, 1].SetValue(DateTime.Now);

            // Labels for rows 4–6; GetData puts the values in column 1, and the reserve IP in
            // column 2.
            sheet.Cells[4, 0].SetValue("Имя контроллера:");
            sheet.Cells[5, 0].SetValue("Тип контроллера");
            sheet.Cells[6, 0].SetValue("IP-адрес");

            // Main-unit header on row 3, beside the title GetData later writes in column 0.
            sheet.Cells[3, 1].SetValue("Основной");
            sheet.Cells[3, 1].SetIsBold(true);
        }
        /// <summary>
        /// Создает шапку таблицы приборов учета
        /// </summary>
        /// <param name="sheet">Страница таблицы данных</param>
        private void CreateSheetTopPasp(Worksheet sheet, int curr_row)
        {
            // Eight bold headers in columns 0–7 of curr_row, matching the eight per-meter values
            // GetData writes.
            sheet.Cells[curr_row, 0].SetValue("Место установки (наименование присоединения)");
            sheet.Cells[curr_row, 0].SetIsBold(true);
            sheet.Cells[curr_row, 1].SetValue("Интерфейс");
            sheet.Cells[curr_row, 1].SetIsBold(true);
            sheet.Cells[curr_row, 2].SetValue("Адрес");
            sheet.Cells[curr_row, 2].SetIsBold(true);
            sheet.Cells[curr_row, 3].SetValue("Тип устройства");
            sheet.Cells[curr_row, 3].SetIsBold(true);
            sheet.Cells[curr_row, 4].SetValue("Серийный номер");
            sheet.Cells[curr_row, 4].SetIsBold(true);
            sheet.Cells[curr_row, 5].SetValue("TT");
            sheet.Cells[curr_row, 5].SetIsBold(true);
            sheet.Cells[curr_row, 6].SetValue("TH");
            sheet.Cells[curr_row, 6].SetIsBold(true);
            sheet.Cells[curr_row, 7].SetValue("ТТ * ТН");
            sheet.Cells[curr_row, 7].SetIsBold(true);
        }
    }
}
