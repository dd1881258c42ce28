/*
 * Builds a spreadsheet workbook from a table of channel rows, reading the same rows twice. A row
 * with a non-null NameChannel starts a channel group, and every row after it belongs to that group
 * until the next such row. The first pass writes one summary line per channel (name, row count,
 * last IP) and creates a worksheet for each channel; the first channel reuses the passport sheet.
 * The second pass finds those sheets again by the same derived names and writes each row's address
 * data into them. Both passes must derive identical keys, because the second pass can only index
 * the dictionary the first pass filled.
 */
namespace ReportLibrary.Reports.Melnoro
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Windows.Media;

    using Telerik.Windows.Documents.Spreadsheet.Model;

    /// <summary>
    /// Address report whose whole workbook layout is produced by GetDataByDefaultPath.
    /// </summary>
    internal class ReportAddrComp : ReportExtended
    {
        public ReportAddrComp()
        {
            this.ReportType = ReportsTypes.UsingAddress;
            this.AllowedApp = ReportsApp.Melnoro;
            this.ObjectFilter = new Tree.CommunicationFilter();
        }

        public override Workbook GetData(ReportHandler currentHandler, DataTable table)
        {
            return this.GetDataByDefaultPath(currentHandler, table);
        }

        private Workbook GetDataByDefaultPath(ReportHandler currentHandler, DataTable table)
        {
            NLog.LogManager.GetCurrentClassLogger().Info("Отчет \"" + this.ReportType.Description() + "\"");
            NLog.LogManager.GetCurrentClassLogger().Info("Подготовка данных отчетом");

            // Keys are the sheet names chosen in the first pass, plus the fixed keys "start" and
            // "Паспорт". The second pass reaches channel sheets only through these keys.
            Dictionary<string, Worksheet> sheets = new Dictionary<string, Worksheet>();
            Workbook workbook = new Workbook();

            Worksheet sheet = workbook.Worksheets.Add();
            // Holds the first channel's block, and is renamed to that channel's name during the
            // first pass.
            Worksheet passport = workbook.Worksheets.Add();
            sheets.Add("start", sheet);
            sheets.Add("Паспорт", passport);
            // Suffix counter for colliding sheet names. It rises once per collision and is reset
            // to 0 before the second pass, so both passes hand out the same suffixes in the same
            // order.
            int count = 0;

            //Формируем шапку
            bool first = false;
            // Set if any row's IS_COLOR contains "yes"; read later to put the overlap warning on
            // the passport.
            bool has_color = false;
            sheet.Cells[3, 0].SetValue("Имена каналов");
            sheet.Cells[3, 0].SetIsBold(true);
            sheet.Cells[3, 1].SetValue("Количество адресов");
            sheet.Cells[3, 1].SetIsBold(true);
            sheet.Cells[3, 2].SetValue("IP - адрес");
            sheet.Cells[3, 2].SetIsBold(true);
            sheet.SetBottomBorders(4);

            int currentRow = 4; //Текущая строка
            int addrCount = 0; //Количество адресов в каждом коммуникационном порте
            // Not reset between channels, so a channel whose rows all have a null IP_Centr reports
            // the IP carried over from an earlier channel.
            string current_ip = "";
            // An empty table is skipped. In that case only the final summary line with a zero
            // count and an empty IP is written.
            if (table != null && table.Rows.Count > 0)
            {
                foreach (DataRow row in table.Rows)
                {
                    var ip = row["IP_Centr"].ToString();

                    if (!row.IsNull("NameChannel"))
                    {
                        var name = row["NameChannel"].ToString();

                        if (first)
                        {
                            sheet.Cells[currentRow, 2].SetValue(current_ip);
                            // Flushes the previous channel's IP and count onto its summary line,
                            // then moves down. Example: rows A(header), r, r, B(header), r write
                            // count 3 on row 4 and put B on row 5; after the loop, row 5 gets 2.
                            sheet.Cells[currentRow++, 1].SetValue(addrCount.ToString());
                            addrCount = 0;
                            sheet.Cells[currentRow, 0].SetValue(name);

                            Worksheet current_sheet = workbook.Worksheets.Add();
                            name = ValidWorksheets(name);
                            // A sanitized name that is already a key, or that equals the
                            // passport's channel name, gets the suffix "(count)". Example:
                            // channels A, B, B give sheets A (the passport), B and B(0).
                            if (sheets.ContainsKey(name) || name == passport.Name)
                            {
                                current_sheet.Name = name + "(" + count.ToString() + ")";
                                // Name and key both use the counter value from before the
                                // post-increment, so they stay equal.
                                sheets.Add(name + "(" + (count++).ToString() + ")", current_sheet);
                            }
                            else
                            {
                                current_sheet.Name = name;
                                sheets.Add(name, current_sheet);
                            }
                        }
                        else
                        {
                            // For the first channel no worksheet is created: its unsanitized name
                            // goes on the summary sheet and becomes the passport sheet's name.
                            addrCount = 0;
                            sheet.Cells[currentRow, 0].SetValue(name);
                            passport.Name = name;
                        }
                        first = true;
                    }
                    // Counts every row of the group, the channel header row included.
                    addrCount++;

                    // Фиксируем наличие пересечений на паспорте
                    if (row["IS_COLOR"].ToString().Contains("yes"))
                    {
                        has_color = true;
                    }

                    // Сохраняем IP адрес
                    if (!row.IsNull("IP_Centr"))
                    {
                        // Only non-null values overwrite, so the last non-null IP within the group
                        // wins.
                        current_ip = ip;
                    }
                }
            }
            // Closes the last group. The loop never flushes it, since only a following header row
            // triggers that write.
            sheet.Cells[currentRow, 2].SetValue(current_ip);
            sheet.Cells[currentRow++, 1].SetValue(addrCount.ToString());

            // Заполняем шапку
            this.CreateSheetTopTest(sheet, currentHandler);

            // The passport's block starts from the summary sheet's used row count. Later channel
            // sheets restart from 0.
            int curr_row = sheet.UsedCellRange.RowCount;

            if (table != null && table.Rows.Count > 0)
            {
                bool first_load_sheet = true;

                var fore_blue = new ThemableColor(Colors.DarkBlue);
                var fore_red = new ThemableColor(Colors.Red);
                // The warning occupies passport row 3, above the first channel's block.
                if (has_color)
                {
                    passport.Cells[3, 0].SetForeColor(fore_red);
                    passport.Cells[3, 0].SetIsBold(true);
                    passport.Cells[3, 0].SetValue("Есть пересечение адресов");
                }
                count = 0;
                // Records names already visited in this pass, so that a repeated name maps to the
                // suffixed key the first pass created for it.
                HashSet<string> has_sheet = new HashSet<string>();

                // Формирование листов импорта
                foreach (DataRow row in table.Rows)
                {
                    if (!row.IsNull("NameChannel"))
                    {
                        // Before switching sheets, the previous sheet's last written row gets a
                        // bottom border.
                        if (!first_load_sheet)
                        {
                            // Закрывает рамку
                            sheet.SetBottomBorders(curr_row - 1);
                            curr_row = 0; // Начало листа
                        }

                        var name = row["NameChannel"].ToString();

                        if (!first_load_sheet)
                        {
                            name = ValidWorksheets(name);

                            // Mirrors the first pass's collision test so that sheets[key] resolves
                            // to the worksheet created there. A key that was never added makes the
                            // indexer throw KeyNotFoundException.
                            if (has_sheet.Contains(name) || name == passport.Name)
                            {
                                string key = name + "(" + (count++).ToString() + ")";
                                sheet = sheets[key];
                                has_sheet.Add(key);
                            }
                            else
                            {
                                sheet = sheets[name];
                                has_sheet.Add(name);
                            }
                        }
                        else
                        {
                            // The first channel always goes to the passport sheet, keyed by the
                            // fixed name rather than the channel name.
                            sheet = sheets["Паспорт"];
                            has_sheet.Add("Паспорт");
                        }

                        // Leaves three rows above each channel title, so on a fresh channel sheet
                        // the title lands on row 3.
                        curr_row += 3;
                        int fontSize = 19;
                        sheet.Cells[curr_row, 0].SetFontSize(fontSize);

                        sheet.Cells[curr_row, 0].SetForeColor(fore_blue);
                        sheet.Cells[curr_row, 0].SetIsBold(true);
                        sheet.Cells[curr_row, 0].SetValue(name);
                        curr_row++;

                        this.CreateSheetTopAddress(sheet, curr_row);
                        // Borders the heading row and the title row above it; data starts on the
                        // next row.
                        sheet.SetBottomBorders(curr_row);
                        sheet.SetBottomBorders(curr_row - 1);
                        curr_row++;
                        first_load_sheet = false;
                    }

                    // пустые строки
                    if ((row["AdressObInf"].ToString() != string.Empty) 
                        || (row["NameIO"].ToString() != string.Empty) 
                        || (row["Device"].ToString() != string.Empty))
                    {
                        // Reached only if at least one of AdressObInf, NameIO or Device is
                        // non-empty (a DBNull value converts to an empty string). Skipped rows
                        // take no sheet row, and a channel header row that carries data is written
                        // too.
                        sheet.Cells[curr_row, 0].SetValue(ValidCell(row["AdressObInf"]));
                        sheet.Cells[curr_row, 1].SetValue(ValidCell(row["NameIO"]));
                        sheet.Cells[curr_row, 2].SetValue(ValidCell(row["NoteIO"]));
                        sheet.Cells[curr_row, 3].SetValue(ValidCell(row["Device"]));
                        sheet.Cells[curr_row, 4].SetValue(row["Task"].ToString());

                        // закрасим строку красным, в случае совпадения переменных
                        if (row["IS_COLOR"].ToString().Contains("yes"))
                        {
                            // Colors all five cells the row has just written.
                            sheet.Cells[curr_row, 0].SetForeColor(fore_red);
                            sheet.Cells[curr_row, 1].SetForeColor(fore_red);
                            sheet.Cells[curr_row, 2].SetForeColor(fore_red);
                            sheet.Cells[curr_row, 3].SetForeColor(fore_red);
                            sheet.Cells[curr_row, 4].SetForeColor(fore_red);
                        }
                        curr_row++;
                    }
                }

                // Закрывает рамку
                sheet.SetBottomBorders(curr_row - 1);
            }

            // Every sheet in the dictionary, summary and passport included, goes through AutoFit
            // and SetBorders once all content is in place.
            foreach (KeyValuePair<string, Worksheet> s in sheets)
            {
                s.Value.AutoFit();
                s.Value.SetBorders();
            }

            // At this point sheet is the last sheet filled by the second pass, or the summary
            // sheet if the table had no rows.
            NLog.LogManager.GetCurrentClassLogger().Trace("Подготовлено " + sheet.Rows.Count + " строк в таблице данных");
            NLog.LogManager.GetCurrentClassLogger().Info("Подготовка данных для отчета \"" + this.ReportType.Description() + "\" окончена");
            return workbook;
        }

        /// <summary>
        /// Names the summary sheet from the handler and writes the "Создан:" label with the current
        /// local time on row 1. It runs after the summary lines, so the used row range read
        /// afterwards covers both.
        /// </summary>
        private void CreateSheetTopTest(Worksheet sheet, ReportHandler handler)
        {
            CellValueFormat dateTimeFormat = new CellValueFormat("dd.mm.yyyy hh:mm:ss");
            sheet.SetName(handler);

            sheet.Cells[1, 0].SetValue("Создан:");
            sheet.Cells[1, 0].SetIsBold(true);
            sheet.Cells[1, 1].SetFormat(dateTimeFormat);
            sheet.Cells[1, 1].SetValue(DateTime.Now);
        }

        /// <summary>
        /// Writes five bold headings on the given row, in the same column order as the five cells
        /// of each data row.
        /// </summary>
        private void CreateSheetTopAddress(Worksheet sheet, int curr_row)
        {
            sheet.Cells[curr_row, 0].SetValue("Адрес МЭК");
            sheet.Cells[curr_row, 0].SetIsBold(true);
            sheet.Cells[curr_row, 1].SetValue("Наименование входа/выхода");
            sheet.Cells[curr_row, 1].SetIsBold(true);
            sheet.Cells[curr_row, 2].SetValue("Описание входа/выхода");
            sheet.Cells[curr_row, 2].SetIsBold(true);
            sheet.Cells[curr_row, 3].SetValue("Устройство");
            sheet.Cells[curr_row, 3].SetIsBold(true);
            sheet.Cells[curr_row, 4].SetValue("Задача");
            sheet.Cells[curr_row, 4].SetIsBold(true);
        }
    }
}
