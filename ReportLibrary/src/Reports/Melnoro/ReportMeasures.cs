/*
 * Builds the measures workbook in the same two passes as the address report; only the per-row
 * columns differ. The first pass groups rows under each non-null NameChannel, lists each group on
 * the summary sheet with its row count and last IP, and creates a worksheet per group, the first
 * group going to the passport sheet. The second pass walks the rows again, resolves each group's
 * sheet through the keys the first pass stored, and writes a titled table per group. A group
 * titled exactly "Команды" drops the inversion and coefficient columns from both its headings and
 * its data rows.
 */
namespace ReportLibrary.Reports.Melnoro
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Telerik.Windows.Documents.Spreadsheet.Model;
    using System.Windows.Media;
    using ReportLibrary;
    using NLog;

    /// <summary>
    /// Measures report; all of its layout is produced in GetData.
    /// </summary>
    internal class ReportMeasures : ReportExtended
    {
        public ReportMeasures()
        {
            this.ReportType = ReportsTypes.Measures;
            this.AllowedApp = ReportsApp.Melnoro;
            this.ObjectFilter = new Tree.CommunicationFilter();
        }

        public override Workbook GetData(ReportHandler currentHandler, DataTable table)
        {
            LogManager.GetCurrentClassLogger().Info("Отчет \"" + this.ReportType.Description() + "\"");
            LogManager.GetCurrentClassLogger().Info("Подготовка данных отчетом");

            // Maps sheet keys to worksheets. The second pass finds channel sheets only through the
            // keys added here during the first pass.
            Dictionary<string, Worksheet> sheets = new Dictionary<string, Worksheet>();
            Workbook workbook = new Workbook();

            Worksheet sheet = workbook.Worksheets.Add();
            Worksheet passport = workbook.Worksheets.Add();
            sheets.Add("start", sheet);
            sheets.Add("Паспорт", passport);
            // Collision suffix counter, shared by both passes. Each pass restarts it at 0 so
            // repeated names get matching "(n)" keys.
            int count = 0;

            //Формируем шапку
            bool first = false;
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
            // Carried across channels, because it changes only when a row has a non-null IP_Centr.
            string current_ip = "";
            // An empty table skips both passes. Only a zero count and an empty IP are written.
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
                            // A new header row flushes the previous group's IP and row count, then
                            // moves to the next summary line. Example: a group of a header plus
                            // two rows writes count 3.
                            sheet.Cells[currentRow++, 1].SetValue(addrCount.ToString());
                            addrCount = 0;
                            sheet.Cells[currentRow, 0].SetValue(name);

                            Worksheet current_sheet = workbook.Worksheets.Add();
                            name = ValidWorksheets(name);
                            // Sanitized names already stored as keys, or equal to the passport's
                            // name, get "(count)". Example: channels X, Y, Y create sheets X (the
                            // passport), Y and Y(0).
                            if (sheets.ContainsKey(name) || name == passport.Name)
                            {
                                current_sheet.Name = name + "(" + count.ToString() + ")";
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
                            // The first group renames the passport sheet instead of adding a
                            // worksheet; that name also takes part in later collision checks.
                            addrCount = 0;
                            sheet.Cells[currentRow, 0].SetValue(name);
                            passport.Name = name;
                        }
                        first = true;
                    }
                    // The header row itself is included in the group's count.
                    addrCount++;

                    // Фиксируем наличие пересечений на паспорте
                    if (row["IS_COLOR"].ToString().Contains("yes"))
                    {
                        has_color = true;
                    }

                    // Сохраняем IP адрес
                    if (!row.IsNull("IP_Centr"))
                    {
                        // The last non-null IP of the group is what the next flush writes.
                        current_ip = ip;
                    }
                }
            }
            sheet.Cells[currentRow, 2].SetValue(current_ip);
            // Writes the final group's totals. With a null or empty table, row 4 gets 0 and an
            // empty IP.
            sheet.Cells[currentRow++, 1].SetValue(addrCount.ToString());

            // Заполняем шапку
            this.CreateSheetTopTest(sheet, currentHandler);

            // The passport block starts from the summary sheet's used row count. Each later
            // channel sheet resets to 0 before its own block.
            int curr_row = sheet.UsedCellRange.RowCount;

            if (table != null && table.Rows.Count > 0)
            {
                bool first_load_sheet = true;

                var fore_blue = new ThemableColor(Colors.DarkBlue);
                var fore_red = new ThemableColor(Colors.Red);
                // Marks the passport with a red warning on row 3 if any row had IS_COLOR
                // containing "yes".
                if (has_color)
                {
                    passport.Cells[3, 0].SetForeColor(fore_red);
                    passport.Cells[3, 0].SetIsBold(true);
                    passport.Cells[3, 0].SetValue("Есть пересечение адресов");
                }
                // Restarted so the suffixes repeat the first pass's sequence: the n-th collision
                // again maps to "(n)".
                count = 0;
                HashSet<string> has_sheet = new HashSet<string>();

                // Set at each header row and kept for all rows of that group, so the column layout
                // switches only at a new channel.
                bool is_commands = false;
                foreach (DataRow row in table.Rows)
                {
                    if (!row.IsNull("NameChannel"))
                    {
                        if (!first_load_sheet)
                        {
                            // Закрывает рамку
                            sheet.SetBottomBorders(curr_row - 1);
                            curr_row = 0; // Начало листа
                        }

                        var name = row["NameChannel"].ToString();
                        // Tested on the raw name before sanitizing; it must be exactly "Команды".
                        is_commands = name == "Команды";
                        if (!first_load_sheet)
                        {
                            name = ValidWorksheets(name);

                            // Repeats the first pass's collision rule so that the sheets lookup
                            // hits an existing key. A key that was never added makes the indexer
                            // throw KeyNotFoundException.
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
                            // The first group is written to the passport under its fixed key.
                            sheet = sheets["Паспорт"];
                            has_sheet.Add("Паспорт");
                        }

                        // The title goes three rows further down, for example on row 3 of a fresh
                        // channel sheet, with the headings on row 4.
                        curr_row += 3;
                        int fontSize = 19;
                        sheet.Cells[curr_row, 0].SetFontSize(fontSize);
                        
                        sheet.Cells[curr_row, 0].SetForeColor(fore_blue);
                        sheet.Cells[curr_row, 0].SetIsBold(true);
                        sheet.Cells[curr_row, 0].SetValue(name);
                        curr_row++;

                        // Heading columns must follow the same is_commands choice as the data rows
                        // below, or the columns would not line up.
                        this.CreateSheetTopAddress(sheet, curr_row, is_commands);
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
                        // Column cursor. Ordinary groups end at 7 written cells, "Команды" groups
                        // at 5, so Device and Task move two columns left for commands.
                        int i = 0;
                        sheet.Cells[curr_row, i++].SetValue(ValidCell(row["AdressObInf"]));
                        sheet.Cells[curr_row, i++].SetValue(ValidCell(row["NameIO"]));
                        sheet.Cells[curr_row, i++].SetValue(ValidCell(row["NoteIO"]));
                        // InverseIO and KoefIO are written only for groups other than "Команды",
                        // which shifts the following columns right.
                        if (!is_commands)
                        {
                            sheet.Cells[curr_row, i++].SetValue(ValidCell(row["InverseIO"]));
                            sheet.Cells[curr_row, i++].SetValue(ValidCell(row["KoefIO"]));
                        }
                        sheet.Cells[curr_row, i++].SetValue(ValidCell(row["Device"]));
                        sheet.Cells[curr_row, i++].SetValue(row["Task"].ToString());

                        // закрасим строку красным, в случае совпадения переменных
                        if (row["IS_COLOR"].ToString().Contains("yes"))
                        {
                            // Reddens exactly the cells written for this row, whichever layout was
                            // used, since i ends at the count of written columns.
                            for (int j = 0; j < i; j++)
                                sheet.Cells[curr_row, j].SetForeColor(fore_red);
                        }
                        curr_row++;
                    }
                }

                // Закрывает рамку
                sheet.SetBottomBorders(curr_row - 1);
            }

            // Every sheet, summary and passport included, is passed to AutoFit and SetBorders
            // after all rows are placed.
            foreach (KeyValuePair<string, Worksheet> s in sheets)
            {
                s.Value.AutoFit();
                s.Value.SetBorders();
            }

            // The count logged comes from sheet, which is now the last channel sheet rather than
            // the summary sheet whenever the table had rows.
            LogManager.GetCurrentClassLogger().Trace("Подготовлено " + sheet.Rows.Count + " строк в таблице данных");
            LogManager.GetCurrentClassLogger().Info("Подготовка данных для отчета \"" + this.ReportType.Description() + "\" окончена");
            return workbook;
        }
        /// <summary>
        /// Labels row 1 with "Создан:" and the current local time, and names the summary sheet
        /// through the handler. It runs after the summary lines are written.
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
        /// Writes the bold headings with the same column cursor the data rows use: 7 headings
        /// normally, or 5 when commands is true.
        /// </summary>
        private void CreateSheetTopAddress(Worksheet sheet, int curr_row, bool commands)
        {
            int i = 0;
            sheet.Cells[curr_row, i].SetValue("Адрес МЭК");
            // The index increments only after bolding, so the value and the bold setting land on
            // the same cell.
            sheet.Cells[curr_row, i++].SetIsBold(true);
            sheet.Cells[curr_row, i].SetValue("Наименование входа/выхода");
            sheet.Cells[curr_row, i++].SetIsBold(true);
            sheet.Cells[curr_row, i].SetValue("Описание");
            sheet.Cells[curr_row, i++].SetIsBold(true);
            if (!commands)
            {
                sheet.Cells[curr_row, i].SetValue("Инверсия");
                sheet.Cells[curr_row, i++].SetIsBold(true);
                sheet.Cells[curr_row, i].SetValue("Коэффициент");
                sheet.Cells[curr_row, i++].SetIsBold(true);
            }
            sheet.Cells[curr_row, i].SetValue("Устройство");
            sheet.Cells[curr_row, i++].SetIsBold(true);
            sheet.Cells[curr_row, i].SetValue("Задача");
            sheet.Cells[curr_row, i++].SetIsBold(true);
        }
    }
}
