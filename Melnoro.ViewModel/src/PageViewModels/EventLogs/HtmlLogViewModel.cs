/*
 * Turns a parsed PKE journal into an HTML report and exposes the report file's path to the view. A
 * caller sets the report location with SetHtmlFile, which also places styles.css beside it and
 * notifies the view through HtmlFilePath and Visible. GetPKEHtmlFromJournalType writes the
 * document head and the journal header, then walks the journal items in order. It hands each
 * record to the type-switching PrintRecordIn, which forwards it to one overload per record class.
 * A single record counter is shared by reference between these steps, so the numbers shown depend
 * on the order in which breaks and records are visited.
 */
using System;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight;
using CommonServiceLocator;
using Kaitai;
using Valnevia.Melnoro.Journals;
using Melnoro.CfgFiles.Common.Journals.Entries;
using Melnoro.IKPBasis.Journals.Pke;
using Melnoro.Model.KP;
using System.IO;
using Grid;

namespace Melnoro.ViewModel.PageViewModels.EventLogs
{
    /// <summary>
    /// SetHtmlFile and GetPKEHtmlFromJournalType are protected, so derived classes reach them. The
    /// class itself holds only the report path and its service lookups.
    /// </summary>
    public class HtmlLogViewModel : ViewModelBase
    {
        /// <summary>
        /// Float format strings, applied with the current culture: "0.000" always gives three
        /// decimals (50 → "50.000"). "0.0###" gives one to four decimals (0.12345 → "0.1235", 2 →
        /// "2.0"). "0.00" gives two decimals and "0.0" gives one.
        /// </summary>
        private const string FloatStringTemplate = "0.000";
        private const string FloatStringLongTemplate = "0.0###";
        private const string FloatStringMiddleTemplate = "0.00";
        private const string FloatStringShortTemplate = "0.0";

        /// <summary>
        /// Set only through SetHtmlFile and null until then. While it is null, Visible is false,
        /// because File.Exists returns false for null.
        /// </summary>
        private string _htmlFilePath;

        #region ViewModels
        /// <summary>
        /// Resolved once at construction, so the service locator must already be configured when
        /// this object is created. KP resolves its own ViewModelState on each read instead of using
        /// this field.
        /// </summary>
        private readonly ViewModelState _viewState;
        #endregion

        #region Construction
        public HtmlLogViewModel()
        {
            _viewState = Locator().GetInstance<ViewModelState>();
        }
        #endregion

        /// <summary>
        /// Looks up the controller on every read. It takes the first selected object for which
        /// IsController() holds and maps it through the Workspace. It returns null when no selected
        /// object is a controller, and it fetches both services from the locator on each access.
        /// </summary>
        public Controller KP
        {
            get
            {
                Workspace ws = Locator().GetInstance<Workspace>();
                var objService = Locator().GetInstance<ViewModelState>();

                var kp = objService.SelectedObjects.Where(o => o.IsController()).FirstOrDefault();
                if (kp == null)
                    return null;

                return ws.ControllerByObject(kp);
            }
        }

        /// <summary>
        /// Recomputed from the file system on every read, so its value can change without any
        /// notification. SetHtmlFile raises PropertyChanged for it after the path changes.
        /// </summary>
        public bool Visible
        {
            get
            {
                return File.Exists(HtmlFilePath);
            }
        }

        public string HtmlFilePath
        {
            get
            {
                return _htmlFilePath;
            }
        }

        /// <summary>
        /// Stores the path, makes sure the stylesheet the generated HTML links to sits in the same
        /// folder, and then notifies the view. The copy runs before the notifications, so a view
        /// that reloads on HtmlFilePath finds the stylesheet already in place.
        /// </summary>
        protected void SetHtmlFile(string htmlFilePath)
        {
            _htmlFilePath = htmlFilePath;

            // папка Program Files примерно   "...\VALNEVIA\Melnoro\Files\Events\styles.css"
            string programFilesPath = Environment.Is64BitOperatingSystem ?
                   Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) :
                   Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // The stylesheet target is beside the HTML file because the generated head links to it
            // by the relative name "styles.css". On a 64-bit OS the installed source is looked up
            // under the x86 Program Files folder.
            string htmlDir = Path.GetDirectoryName(_htmlFilePath);
            string cssPath = Path.Combine(htmlDir, "styles.css");
            string cssSourceFile = Path.Combine(programFilesPath, @"VALNEVIA\Melnoro\Files\Events", "styles.css");
            // Copies only when the target is missing and the installed source exists, so an
            // existing stylesheet beside the report is left as is. If the source is absent, the
            // report simply has no stylesheet.
            if (!File.Exists(cssPath) && File.Exists(cssSourceFile))
            {
                // File.Copy does not create folders, so the report directory is created first when
                // it is missing.
                if (!Directory.Exists(htmlDir))
                {
                    Directory.CreateDirectory(htmlDir);
                }
                File.Copy(cssSourceFile, cssPath, true);
            }
            // Visible depends on whether the file at the new path exists, so it is raised together
            // with the path.
            RaisePropertyChanged(() => HtmlFilePath);
            RaisePropertyChanged(() => Visible);
        }

        /// <summary>
        /// Builds the whole report as one string and returns an empty string for a null journal or
        /// a journal without a header. The output order is: the head with charset and stylesheet
        /// link, the body opened with the journal type, the record count, and the report range.
        /// Then, for UrmsV1 only, a table header; then one block per item; then the UrmsV1 table
        /// end; and finally the body close.
        /// </summary>
        protected string GetPKEHtmlFromJournalType(PkeJournal journal)
        {
            if (journal == null || journal.Header == null)
                return string.Empty;

            StringBuilder builder = new StringBuilder();

            builder.AppendLine(CfgFiles.Common.Journals.Entries
                .HTMLExtensions.StartTagHtml("<head>"));

            // The meta tag tells the browser to decode the page as windows-1251, which covers the
            // Cyrillic labels. The string has to be written to disk in that encoding for them to
            // display correctly.
            builder.AppendLine("<meta http-equiv=Content-Type content =\"text/html; charset=windows-1251\">");
            // This relative link resolves against the report's own folder, which is where
            // SetHtmlFile places styles.css.
            builder.AppendLine("<link href=\"styles.css\" type=text/css rel=stylesheet>");
            builder.AppendLine("</head>");

            builder.AppendLine(CfgFiles.Common.Journals.Entries.
                HTMLExtensions.LineBreak(CfgFiles.Common.Journals.Entries
                .HTMLExtensions.OpenTagBody("Тип журнала: " +
            PKE_Tasks_CompatibilityExtensions.TypeName(journal.Header.Type))));

            builder.AppendLine(CfgFiles.Common.Journals.Entries
                .HTMLExtensions.LineBreak("Число записей (включая записи о перерывах): " + journal.Header.NumRec));

            builder.AppendLine(CfgFiles.Common.Journals.Entries
                .HTMLExtensions.LineHorizont($"Диапазон отчета c {journal.Header.StartTime} по {journal.Header.EndTime}"));

            // For UrmsV1 the whole journal is a single seven-column table. It is opened here, each
            // record adds one row in PrintRecordIn, and it is closed after the loop. The other
            // types open their own tables inside each record's block.
            if (journal.Header.Type == PKE_Tasks_Compatibility.PKE_Type_Compatibility_UrmsV1)
            {
                builder.AppendLine(CfgFiles.Common.Journals.Entries
                .HTMLExtensions.StartTableVariant1());
                string[] columns = { "N", "Время фиксации", "Фаза", "Отклонение", "Номинал", "Тип записи", "Тип события" };
                builder.AppendLine(CfgFiles.Common.Journals.Entries
                .HTMLExtensions.GenereateTableHeader(columns));
            }
            // Counts the items that are not PkeHeaderStatReport, break records included, and
            // numbers records downward from that count. Example: items [record, break, record]
            // give 3. The first record is labelled 3 and the counter drops to 2, the break drops
            // it to 1, and the second record is labelled 1.
            int index = journal.Items.IsNullOrEmpty() ? 0 : journal.Items.Where(jrn => (jrn is PkeHeaderStatReport) == false).Count();

            foreach (var rec in journal.Items)
            {
                // A break record prints its time range as a separated line, uses up one number
                // from the counter, and skips the record dispatch below.
                var @break = rec as PkeStatRecordBreak;
                if (@break != null)
                {
                    builder.AppendLine(CfgFiles.Common.Journals.Entries
                        .HTMLExtensions.LineHorizont($"Перерыв в работе c {@break.StartTime} по {@break.EndTime}"));
                    --index;
                    continue;
                }
                else
                {
                    // For the four statistic types, each non-break item gets a bold heading with
                    // the current number, and the counter then drops by one. UrmsV1 items get no
                    // heading here; their counter is decremented inside PrintRecordIn, where it
                    // becomes the row number.
                    switch (journal.Header.Type)
                    {
                        case PKE_Tasks_Compatibility.PKE_Type_Compatibility_FU:
                        case PKE_Tasks_Compatibility.PKE_Type_Compatibility_dU:
                        case PKE_Tasks_Compatibility.PKE_Type_Compatibility_KU:
                        case PKE_Tasks_Compatibility.PKE_Type_Compatibility_KU2:
                            builder.AppendLine(CfgFiles.Common.Journals.Entries
                                .HTMLExtensions.LineBreak(CfgFiles.Common.Journals.Entries
                                .HTMLExtensions.TaggedB($"Запись {index--}")));
                            break;
                        default: break;
                    }
                }

                // All supported types go to the same dispatcher together with the journal type,
                // and the dispatcher checks the record's class against that type. An item of a
                // non-matching class produces nothing beyond any heading already written. For an
                // unsupported type, every non-break item prints a notice with the numeric type
                // value.
                switch (journal.Header.Type)
                {
                    case PKE_Tasks_Compatibility.PKE_Type_Compatibility_FU:
                        {
                            PrintRecordIn(journal.Header.Type, builder, rec, ref index);
                            break;
                        }
                    case PKE_Tasks_Compatibility.PKE_Type_Compatibility_dU:
                        {
                            PrintRecordIn(journal.Header.Type, builder, rec, ref index);
                            break;
                        }
                    case PKE_Tasks_Compatibility.PKE_Type_Compatibility_KU:
                        {
                            PrintRecordIn(journal.Header.Type, builder, rec, ref index);
                            break;
                        }
                    case PKE_Tasks_Compatibility.PKE_Type_Compatibility_KU2:
                        {
                            PrintRecordIn(journal.Header.Type, builder, rec, ref index);
                            break;
                        }
                    case PKE_Tasks_Compatibility.PKE_Type_Compatibility_UrmsV1:
                        {
                            PrintRecordIn(journal.Header.Type, builder, rec, ref index);
                            break;
                        }
                    default:
                        {
                            builder.AppendLine(CfgFiles.Common.Journals.Entries
                                .HTMLExtensions.LineBreak(string.Format("Неподдерживаемый тип журнала ({0})", (int)journal.Header.Type)));
                            break;
                        }
                }
            }
            // Closes the single table opened before the loop and wraps the end in a horizontal
            // rule.
            if (journal.Header.Type == PKE_Tasks_Compatibility.PKE_Type_Compatibility_UrmsV1)
            {
                builder.AppendLine(CfgFiles.Common.Journals.Entries
                .HTMLExtensions.LineHorizont(CfgFiles.Common.Journals.Entries
                .HTMLExtensions.EndOfTable(String.Empty)));
            }
            builder.AppendLine(CfgFiles.Common.Journals.Entries
                .HTMLExtensions.CloseTagBody(String.Empty));

            return builder.ToString();
        }

        /// <summary>
        /// Forwards a record to the overload for the journal type only when its runtime class
        /// matches that type; otherwise it writes nothing. Only the UrmsV1 branch uses the counter.
        /// It passes the current value as the row number and decrements the caller's counter
        /// through ref, and this happens only when the record is a PkeURms.
        /// </summary>
        void PrintRecordIn(PKE_Tasks_Compatibility tasks_Compatibility, StringBuilder htmlSB, KaitaiStruct record, ref int index)
        {
            if (htmlSB == null)
                return;

            switch (tasks_Compatibility)
            {
                case PKE_Tasks_Compatibility.PKE_Type_Compatibility_FU:
                    if (record is PkeFrequency)
                    {
                        PrintRecordIn(htmlSB, (PkeFrequency)record);
                    }
                    break;
                case PKE_Tasks_Compatibility.PKE_Type_Compatibility_dU:
                    if (record is PkeDiffU)
                    {
                        PrintRecordIn(htmlSB, (PkeDiffU)record);
                    }
                    break;
                case PKE_Tasks_Compatibility.PKE_Type_Compatibility_KU:
                    if (record is PkeUnSin)
                    {
                        PrintRecordIn(htmlSB, (PkeUnSin)record);
                    }
                    break;
                case PKE_Tasks_Compatibility.PKE_Type_Compatibility_KU2:
                    if (record is PkeUnSymmetry)
                    {
                        PrintRecordIn(htmlSB, (PkeUnSymmetry)record);
                    }
                    break;
                case PKE_Tasks_Compatibility.PKE_Type_Compatibility_UrmsV1:
                    if (record is PkeURms)
                    {
                        // index-- passes the value from before the decrement: with index 5 the row
                        // shows 5 and the caller continues with 4.
                        PrintRecordIn(htmlSB, index: index--, record: (PkeURms)record);
                    }
                    break;
                default:
                    break;
            }
        }

        #region Tools

        /// <summary>
        /// Signed overload for duration values read as int. It converts them to uint and reuses the
        /// unsigned formatting.
        /// </summary>
        private string GetSecondsString(int ms)
        {
            return GetSecondsString((uint)ms);
        }

        /// <summary>
        /// Integer division truncates to whole seconds: 2999 ms gives "2 с" and 999 ms gives "0 с".
        /// </summary>
        private string GetSecondsString(uint ms)
        {
            return (ms / 1000).ToString("0") + " с";
        }

        /// <summary>
        /// Returns the data-duration line and, only when Marked is non-zero, the marked-break line,
        /// each ending in a line break, plus a trailing newline. What Total means is up to the
        /// caller. The frequency report passes computed time minus marked time, while the other
        /// reports pass computed time as is.
        /// </summary>
        private string GetDurationsString(uint Total, uint Marked)
        {
            string result = "Длительность данных в периоде: " + HTMLExtensions.LineBreak(GetSecondsString(Total));
            if (Marked > 0)
                result += "Перерыв маркированных данных: " + HTMLExtensions.LineBreak(GetSecondsString(Marked));
            return result + "\n";
        }

        #region Pke/PkeFrequency

        /// <summary>
        /// Writes frequency statistics: settings lines, then durations, then a per-phase table with
        /// min/max and the two threshold ranges with their durations, then the 95% range. The table
        /// is closed by EndOfTable, which wraps the total-duration row, so the three phase rows
        /// come before it.
        /// </summary>
        private void PrintRecordIn(StringBuilder htmlSB, PkeFrequency record)
        {
            if (htmlSB == null || record == null)
                return;

            htmlSB.AppendLine(CfgFiles.Common.Journals.Entries.HTMLExtensions.LineBreak(
                $"Начало статистики: {record.SheduleStartTime}, длительность: {record.SetsDuration} ч."));
            htmlSB.AppendLine(CfgFiles.Common.Journals.Entries.HTMLExtensions.LineBreak(
                "Номинал частоты: " + record.Nominal.ToString(FloatStringShortTemplate) + " Гц"));
            htmlSB.AppendLine(CfgFiles.Common.Journals.Entries.HTMLExtensions.LineBreak(
                "Порог отклонения 1: " + record.SetsThr1Val.ToString(FloatStringShortTemplate)
                + " Гц, допустимая длительность отклонения: " + record.SetsThr1Duration.ToString(FloatStringShortTemplate) + "%"));
            htmlSB.AppendLine(CfgFiles.Common.Journals.Entries.HTMLExtensions.LineBreak(
                "Порог отклонения 2: " + record.SetsThr2Val.ToString(FloatStringShortTemplate)
                + " Гц, допустимая длительность отклонения: " + record.SetsThr2Duration.ToString(FloatStringShortTemplate) + "%"
                ));
            // Example: DurationCalc 3600000 and DurationMarked 600000 show 3000 s of data and a
            // 600 s marked break.
            htmlSB.AppendLine(GetDurationsString(record.DurationCalc - record.DurationMarked, record.DurationMarked));

            htmlSB.AppendLine(CfgFiles.Common.Journals.Entries
                .HTMLExtensions.StartTableVariant1());
            htmlSB.AppendLine(CfgFiles.Common.Journals.Entries
                .HTMLExtensions.GenereateTableHeader(new string[] { "Фаза", "Мин/макс", "Порог 1", "Порог 2" }));

            // Phases 0..2 become the letters A, B, C through character codes 65..67. MinVal and
            // MaxVal are read by position, and Thr[phase, 0] and Thr[phase, 1] hold the first and
            // second thresholds.
            for (int phase = 0; phase < 3; phase++)
            {
                string sPhase = Convert.ToChar(65 + phase).ToString();
                string sMinMax = record.MinVal.ElementAt(phase).ToString(FloatStringTemplate) + "..." + record.MaxVal.ElementAt(phase).ToString(FloatStringTemplate);
                string sThr1 = record.Thr[phase, 0].MinVal.ToString(FloatStringTemplate) + "..." + record.Thr[phase, 0].MaxVal.ToString(FloatStringTemplate)
                    + " (" + GetSecondsString(record.Thr[phase, 0].Duration) + ")";
                string sThr2 = record.Thr[phase, 1].MinVal.ToString(FloatStringTemplate) + "..." + record.Thr[phase, 1].MaxVal.ToString(FloatStringTemplate)
                    + " (" + GetSecondsString(record.Thr[phase, 1].Duration) + ")";
                string row = CfgFiles.Common.Journals.Entries.HTMLExtensions.GenereateTableRow(new string[] { sPhase, sMinMax, sThr1, sThr2 });
                htmlSB.AppendLine(row);
            }
            // The summed durations of both thresholds form the closing row. Its first cell is a
            // blank so the values line up under the threshold columns.
            htmlSB.AppendLine(CfgFiles.Common.Journals.Entries
                .HTMLExtensions.EndOfTable(CfgFiles.Common.Journals.Entries
                .HTMLExtensions.GenereateTableRow(new string[] { " ", "Длительность суммарная:", GetSecondsString(record.Thr1SummDuration), GetSecondsString(record.Thr2SummDuration) })));

            htmlSB.AppendLine(CfgFiles.Common.Journals.Entries.HTMLExtensions.LineHorizont(CfgFiles.Common.Journals.Entries.HTMLExtensions.LineBreak(
                "95% диапазон: " + record.Min95.ToString(FloatStringTemplate) + "…" + record.Max95.ToString(FloatStringTemplate))));

        }
        #endregion Pke/PkeFrequency

        #region Pke/PkeDiffU
        /// <summary>
        /// Writes voltage deviation statistics as two tables: negative deviation first from
        /// Check[0], then positive from Check[1]. The settings lines come from Check[0] only, using
        /// the second entry of SetsThrVal and of SetsThr. The tables index Check[0] and Check[1]
        /// directly, so both entries are needed.
        /// </summary>
        private void PrintRecordIn(StringBuilder htmlSB, PkeDiffU record)
        {
            if (htmlSB == null || record == null)
                return;

            // The null-conditional chain falls back to 0f when Check is null or empty, when a list
            // is null, or when a list has fewer than two entries.
            var check = record.Check?.Length > 0 ? record.Check[0] : null;
            var thrVal = check?.SetsThrVal?.Count > 1 ? check.SetsThrVal.ElementAt<float>(1) : 0f;
            var thrDuration = check?.SetsThr?.Count > 1 ? check.SetsThr.ElementAt<float>(1) : 0f;

            htmlSB.AppendLine(CfgFiles.Common.Journals.Entries.HTMLExtensions.LineBreak(
                $"Начало статистики: {record.SheduleStartTime}, длительность: {record.SetsDuration} ч."));
            htmlSB.AppendLine(CfgFiles.Common.Journals.Entries.HTMLExtensions.LineBreak(
                "Порог отклонения: " + thrVal.ToString(FloatStringShortTemplate) + "%"));
            htmlSB.AppendLine(CfgFiles.Common.Journals.Entries.HTMLExtensions.LineBreak(
                "Допустимая длительность отклонения: " + thrDuration.ToString(FloatStringShortTemplate) + "%"));
            htmlSB.AppendLine(GetDurationsString(record.DurationCalc, record.DurationMarked));

            for (int iSign = 0; iSign < 2; iSign++)
            {
                string headSignString = iSign == 0 ? "Отрицательное отклонение" : "Положительное отклонение";
                htmlSB.AppendLine(CfgFiles.Common.Journals.Entries.HTMLExtensions.TaggedH3(headSignString));

                htmlSB.AppendLine(CfgFiles.Common.Journals.Entries
                    .HTMLExtensions.StartTableVariant1());
                htmlSB.AppendLine(CfgFiles.Common.Journals.Entries
                 .HTMLExtensions.GenereateTableHeader(new string[] { "Фаза", "Макс", "Макс 95%", "Порог", "Длит. порога" }));

                for (int phase = 0; phase < 3; phase++)
                {
                    string sPhase = Convert.ToChar(65 + phase).ToString();
                    // Only the second threshold (Thr[phase, 1]) is reported, and its MaxVal is
                    // shown as the threshold.
                    string sMax = record.Check[iSign].Max[phase].ToString(FloatStringShortTemplate);
                    string sMax95 = record.Check[iSign].Max95[phase].ToString(FloatStringShortTemplate);
                    string sThr = record.Check[iSign].Thr[phase, 1].MaxVal.ToString(FloatStringShortTemplate);
                    string sDurtn = GetSecondsString(record.Check[iSign].Thr[phase, 1].Duration);
                    string row = CfgFiles.Common.Journals.Entries.HTMLExtensions.GenereateTableRow(new string[] { sPhase, sMax, sMax95, sThr, sDurtn });
                    // The third phase row is passed to EndOfTable so the table closes with it.
                    if (phase == 2)
                        htmlSB.AppendLine(HTMLExtensions.EndOfTable(row));
                    else
                        htmlSB.AppendLine(row);
                }

                // Duration[0] holds the summed deviation time shown under each sign's table.
                string sMaxDuration = "Длительность отклонения в сумме: " +
                    GetSecondsString(record.Check[iSign].Duration.ElementAt<int>(0));
                // Only the positive block, the last one, ends with a horizontal rule, which
                // separates this record from the next.
                if (iSign != 1)
                    htmlSB.AppendLine(sMaxDuration);
                else
                    htmlSB.AppendLine(CfgFiles.Common.Journals.Entries.HTMLExtensions.LineHorizont(sMaxDuration));
            }
        }
        #endregion Pke/PkeDiffU

        #region Pke/PkeUnSin
        /// <summary>
        /// Writes harmonic statistics as one table with a three-row header. In the first row, N
        /// spans three rows, the measurement group spans twelve columns, and the normative group
        /// spans two columns and two rows. The second row splits the twelve columns into three
        /// phases of four, and the third names the fourteen leaf columns. Each data row therefore
        /// has 15 cells: the label plus 14 values.
        /// </summary>
        private void PrintRecordIn(StringBuilder htmlSB, PkeUnSin record)
        {
            if (htmlSB == null || record == null)
                return;

            htmlSB.AppendLine(HTMLExtensions.LineBreak(
            $"Начало статистики: {record.SheduleStartTime}, длительность: {record.SetsDuration} ч."));
            htmlSB.AppendLine(GetDurationsString(record.DurationCalc, record.DurationMarked));

            htmlSB.AppendLine(HTMLExtensions.StartTableVariant1());

            string[] header = new string[]
            {
                HTMLExtensions.TaggedTr(
                    HTMLExtensions.TaggedThForRows("N", 3) +
                    HTMLExtensions.TaggedThForColumns("Результат измерений", 12) +
                    HTMLExtensions.TaggedThForColumnsAnRows("Нормативные значения", 2, 2)
                ),
                HTMLExtensions.TaggedTr(
                    HTMLExtensions.TaggedThForColumns("Фаза А", 4) +
                    HTMLExtensions.TaggedThForColumns("Фаза В", 4) +
                    HTMLExtensions.TaggedThForColumns("Фаза С", 4)
                ),
                HTMLExtensions.GenereateTableHeader(new string[]
                {
                    "KU(n)в", "KU(n)нб", "T1", "T2",
                    "KU(n)в", "KU(n)нб", "T1", "T2",
                    "KU(n)в", "KU(n)нб", "T1", "T2",
                    "KU(n)нд", "KU(n)пд"
                })
            };
            for (int i = 0; i < header.Length; ++i)
                htmlSB.AppendLine(header[i]);

            // Covers every HARM_INDEX from Summ up to, but not including, End. The Summ row gets
            // the sum caption; the other rows are labelled with the enum value plus one.
            for (var index = HARM_INDEX.Summ; index < HARM_INDEX.End; ++index)
            {
                string sKunum = index == HARM_INDEX.Summ ? "Сумма" : ((int)index + 1).ToString();
                var cells = new string[15];
                cells[0] = sKunum;
                for (int i = 0; i < 3; ++i)
                {
                    // A phase's four cells for this harmonic are shown in bold when its T1 plus T2
                    // is above zero.
                    bool otherUsed = record.T1[i][index] + record.T2[i][index] > 0;
                    string sKuV = HTMLExtensions.TaggedBIf(record.KuV[i][index].ToString(FloatStringShortTemplate), otherUsed);
                    string sKuNb = HTMLExtensions.TaggedBIf(record.KuNb[i][index].ToString(FloatStringShortTemplate),otherUsed);
                    string sT1 = HTMLExtensions.TaggedBIf(GetSecondsString(record.T1[i][index]),otherUsed);
                    string sT2 = HTMLExtensions.TaggedBIf(GetSecondsString(record.T2[i][index]),otherUsed);
                    // Phase i fills cells 4i+1 to 4i+4, so phase 0 takes 1–4, phase 1 takes 5–8
                    // and phase 2 takes 9–12, matching the header order. Cells 13 and 14 hold the
                    // normative values.
                    cells[i * 4 + 1] = sKuV;
                    cells[i * 4 + 2] = sKuNb;
                    cells[i * 4 + 3] = sT1;
                    cells[i * 4 + 4] = sT2;
                }
                string sKuNd = record.KuSets[index].ToString(FloatStringShortTemplate);
                // The second normative value is 1.5 times the set value: a KuSets value of 2.0
                // gives "3.0".
                string sKuPd = (record.KuSets[index] * 1.5).ToString(FloatStringShortTemplate);
                cells[13] = sKuNd;
                cells[14] = sKuPd;

                string row = HTMLExtensions.GenereateTableRow(cells);
                // The row for the last index before End closes the table inside a horizontal rule.
                if (((int)index + 1) == (int)HARM_INDEX.End)
                {
                    htmlSB.AppendLine(HTMLExtensions.LineHorizont(HTMLExtensions.EndOfTable(row)));
                }
                else
                {
                    htmlSB.AppendLine(row);
                }
            }
        }
        #endregion Pke/PkeUnSin

        #region Pke/PkeUnSymmetry
        /// <summary>
        /// Writes asymmetry statistics: four threshold setting lines, then durations, then a table
        /// with one row per ePkeSymm kind from K0u up to Max, with total-duration rows inserted
        /// after two of the kinds. Table rows are added with Append, so no line breaks separate
        /// them.
        /// </summary>
        private void PrintRecordIn(StringBuilder htmlSB, PkeUnSymmetry record)
        {
            if (htmlSB == null || record == null)
                return;

            htmlSB.AppendLine(HTMLExtensions.LineBreak(
            $"Начало статистики: {record.SheduleStartTime}, длительность: {record.SetsDuration} ч."));

            // i selects voltage (0) or current (1) and j selects the threshold. id = i*2 + j runs
            // 0..3 over SetsThrVal and SetsThrDuration; for example, current threshold 2 uses
            // entry 3. Entries missing from either list are shown as 0.
            for (int i = 0; i < 2; ++i)
            {
                for (int j = 0; j < 2; ++j)
                {
                    int id = i * 2 + j;
                    int iThr = j + 1;
                    string sTypeThr = i > 0 ? "тока" : "напряжения";
                    var thrVal = record.Check.SetsThrVal?.Count > id ? record.Check.SetsThrVal.ElementAt(id) : 0f;
                    var nDurationThr = record.Check.SetsThrDuration?.Count > id ? record.Check.SetsThrDuration.ElementAt(id) : 0;
                    htmlSB.AppendLine(HTMLExtensions.LineBreak(
                            $"Порог {iThr} отклонения {sTypeThr}: {thrVal.ToString(FloatStringMiddleTemplate)}, допустимая длительность отклонения: {nDurationThr}%"));
                }
            }
            htmlSB.AppendLine(GetDurationsString(record.DurationCalc, record.DurationMarked));

            htmlSB.AppendLine(HTMLExtensions.StartTableVariant1());
            htmlSB.AppendLine(HTMLExtensions.GenereateTableHeader(new string[]
            {
                "Тип", "Максимум", "Максимум 95", "Порог 1 / Длительность", "Порог 2 / Длительность"
            }
            ));
            for (var index = ePkeSymm.K0u; index < ePkeSymm.Max; ++index)
            {
                // Thr holds two entries per kind: Thr[2k] is threshold 1 and Thr[2k+1] is
                // threshold 2 for kind k. Max and Max95 show 0 when they have no entry for kind k.
                int i = (int)index * 2;
                string name = index.Name();
                var max = record.Check.Max?.Count > (int)index ? record.Check.Max.ElementAt<PkeUnSymmetry.PkeSymmData>((int)index).KX : 0f;
                var max95 = record.Check.Max95?.Count > (int)index ? record.Check.Max95.ElementAt((int)index) : 0f; 
                string sMax = max.ToString(FloatStringLongTemplate);
                string sMax95 = max95.ToString(FloatStringLongTemplate);
                string sThrVal = record.Check.Thr.ElementAt(i).Val.KX.ToString(FloatStringLongTemplate);
                string sThrDuration = GetSecondsString(record.Check.Thr.ElementAt(i).Duration);
                string sThr = sThrVal + " / " + sThrDuration;
                string sThr2Val = record.Check.Thr.ElementAt(i + 1).Val.KX.ToString(FloatStringLongTemplate);
                string sThr2Duration = GetSecondsString(record.Check.Thr.ElementAt(i + 1).Duration);
                string sThr2 = sThr2Val + " / " + sThr2Duration;
                string row = HTMLExtensions.GenereateTableRow(new string[]
                {
                    name, sMax, sMax95, sThr, sThr2
                });
                htmlSB.Append(row);
                // After the K2u and K2i rows a total-duration row is added,
                // using Duration[0..1] for zero and Duration[2..3] for phase; the phase row also
                // closes the table, so K2i is expected to be the last kind before Max.
                if (index == ePkeSymm.K2u || index == ePkeSymm.K2i)
                {
                    bool bIsPhase = index == ePkeSymm.K2i;
                    int iDurationIndex = bIsPhase ? 1 * 2 : 0 * 2;
                    // The title cell spans three columns so the two total durations sit under the
                    // two threshold columns.
                    string sTitle = HTMLExtensions.TaggedTdForColumns("Общая длительность:", 3);
                    string sThr1 = HTMLExtensions.TaggedTd(GetSecondsString(record.Check.Duration.ElementAt<int>(iDurationIndex)));
                    string sThr2Common = HTMLExtensions.TaggedTd(GetSecondsString(record.Check.Duration.ElementAt<int>(iDurationIndex + 1)));
                    string rowDuration = sTitle + sThr1 + sThr2Common;
                    if (bIsPhase)
                        htmlSB.Append(HTMLExtensions.LineHorizont(HTMLExtensions.EndOfTable(HTMLExtensions.TaggedTr(rowDuration))));
                    else
                        htmlSB.Append(HTMLExtensions.TaggedTr(rowDuration));
                }
            }
        }
        #endregion Pke/PkeUnSymmetry

        #region Pke/PkeURms
        /// <summary>
        /// Writes one seven-cell row of the single UrmsV1 table, laid out by record version.
        /// Version 1 describes an event, version 2 an off/on interval, and any other version gives
        /// a notice spanning all seven columns. A blank line follows every row.
        /// </summary>
        private void PrintRecordIn(StringBuilder htmlSB, int index, PkeURms record)
        {
            if (htmlSB == null || record == null)
                return;

            string sIndex = index.ToString();

            switch (record.Ver)
            {
                case 1:
                    if (record.RmsV1 != null)
                    {
                        string sFixTime = record.RmsV1.FixTime.ToString();
                        string sPhase = Convert.ToChar(65 + record.RmsV1.Phase).ToString();
                        string sVal = record.RmsV1.Val.ToString(FloatStringTemplate);
                        string sNominal = record.RmsV1.Nominal.ToString(FloatStringTemplate);
                        // TypeRec above 0 marks the end of an event; otherwise it is the start.
                        // TypeEvent 0 is a dip, 1 is an interruption, and any other value is an
                        // overvoltage.
                        string sType = record.RmsV1.TypeRec > 0 ? "окончание" : "старт";
                        string sEvent = record.RmsV1.TypeEvent > 0 ? (record.RmsV1.TypeEvent == 1 ? "перерыв" : "перенапряжение") : "провал";
                        htmlSB.AppendLine(
                            HTMLExtensions.GenereateTableRow(new string[] { sIndex, sFixTime, sPhase, sVal, sNominal, sType, sEvent }));
                    }
                    break;
                case 2:
                    {
                        string sOffTime = HTMLExtensions.TaggedTd(record.RmsV2.OffTime.ToString());
                        // The on time spans four columns so the row still totals seven cells:
                        // index, off time, on time across four, and the off-state label.
                        string sOnTime = HTMLExtensions.TaggedTdForColumns(record.RmsV2.OnTime.ToString(), 4);
                        string sRow = HTMLExtensions.TaggedTd(sIndex) + sOffTime + sOnTime + HTMLExtensions.TaggedTd("выключен");
                        htmlSB.AppendLine(HTMLExtensions.TaggedTr(sRow));
                        break;
                    }
                default:
                    htmlSB.AppendLine(HTMLExtensions.TaggedTr(HTMLExtensions.TaggedTdForColumns("Неизвестная версия", 7)));
                    break;
            }
            htmlSB.AppendLine();
        }
        #endregion Pke/PkeURms
        
        #endregion Tools

        /// <summary>
        /// Returns ServiceLocator.Current on each call, so every lookup uses whatever locator is
        /// current at that moment.
        /// </summary>
        private IServiceLocator Locator()
        {
            return ServiceLocator.Current;
        }
    }
}
