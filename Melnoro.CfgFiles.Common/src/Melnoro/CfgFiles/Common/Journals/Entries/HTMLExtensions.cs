/*
 * Builds HTML report text from small string helpers. Most helpers are extension methods that wrap
 * or extend a string with one tag, so calls can be chained. The table starters and row builders
 * are plain static methods. A document is assembled as follows. StartTableVariant1 opens a table.
 * GenereateTableHeader, GenereateTableRow and the Tagged helpers add rows and cells. EndOfTable
 * closes the table. OpenTagBody, CloseTagBody and StartTagHtml wrap the result. Cell and heading
 * content is appended exactly as given.
 */
using System.Text;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;

namespace Melnoro.CfgFiles.Common.Journals.Entries
{
    /// <summary>
    /// Класс методов расширений формата HTML
    /// </summary>
    public static class HTMLExtensions
    {
        private const string TagTableVariant1Open = "<table border=\"1\" cellspacing=\"1\" cellpadding=\"2\">";
        private const string TagTableClose = "</table>";
        /// <summary>
        /// The span templates are filled through string.Format: {0} takes the span count, and in
        /// the combined template {1} takes the row count.
        /// </summary>
        private const string TagThRowSpanOpen = "<th rowspan=\"{0}\">";
        private const string TagThColumnSpanOpen = "<th colspan=\"{0}\">";
        private const string TagThColumnRowSpansOpen = "<th colspan=\"{0}\" rowspan=\"{1}\">";
        private const string TagThOpen = "<th>";
        private const string TagThClose = "</th>";
        private const string TagTrOpen = "<tr>";
        private const string TagTrClose = "</tr>";
        private const string TagTdColumnSpanOpen = "<td colspan=\"{0}\">";
        private const string TagTdOpen = "<td>";
        private const string TagTdClose = "</td>";
        private const string TagBodyOpen = "<body>";
        private const string TagBodyClose = "</body>";
        private const string TagH3Open = "<h3>";
        private const string TagH3Close = "</h3>";
        private const string TagBOpen = "<b>";
        private const string TagBClose = "</b>";
        private const string TagHtml = "<html>";
        private const string TagLineBreak = "<br>";
        private const string TagLineHorizont = "<hr>";


        /// <summary>
        /// добавление метки таблицы
        /// </summary>
        public static string OpenTagBody(this string value)
        {
            // Produces "<body>" followed by the value and a line break. The closing tag is added
            // separately by CloseTagBody.
            StringBuilder sb = new StringBuilder(TagBodyOpen);
            sb.AppendLine(value);
            return sb.ToString();
        }

        /// <summary>
        /// добавление метки таблицы
        /// </summary>
        public static string CloseTagBody(this string value)
        {
            StringBuilder sb = new StringBuilder(value);
            // AppendLine adds Environment.NewLine after "</body>", so the closing tags produced by
            // this and EndOfTable each end a line.
            sb.AppendLine(TagBodyClose);
            return sb.ToString();
        }

        /// <summary>
        /// добавление метки "жирный шрифт"
        /// </summary>
        public static string TaggedBIf(this string value, bool needTag)
        {
            // Lets callers make bold optional inline. With needTag false, the same string comes
            // back unchanged.
            if (needTag)
                return TaggedB(value);

            return value;
        }

        /// <summary>
        /// добавление метки "жирный шрифт"
        /// </summary>
        public static string TaggedB(this string value)
        {
            StringBuilder sb = new StringBuilder(TagBOpen);
            sb.Append(value);
            sb.Append(TagBClose);
            return sb.ToString();
        }

        /// <summary>
        /// добавление метки "столбец таблицы"
        /// </summary>
        public static string TaggedTh(this string value)
        {
            StringBuilder sb = new StringBuilder(TagThOpen);
            sb.Append(value);
            sb.Append(TagThClose);
            return sb.ToString();
        }

        /// <summary>
        /// добавление метки "столбец таблицы"
        /// </summary>
        public static string TaggedThForRows(this string value, int countRows)
        {
            // For example, "A".TaggedThForRows(2) gives <th rowspan="2">A</th>, a header cell
            // spanning two rows.
            StringBuilder sb = new StringBuilder(string.Format(TagThRowSpanOpen, countRows));
            sb.Append(value);
            sb.Append(TagThClose);
            return sb.ToString();
        }

        /// <summary>
        /// добавление метки "столбец таблицы"
        /// </summary>
        public static string TaggedThForColumns(this string value, int countColumns)
        {
            StringBuilder sb = new StringBuilder(string.Format(TagThColumnSpanOpen, countColumns));
            sb.Append(value);
            sb.Append(TagThClose);
            return sb.ToString();
        }

        /// <summary>
        /// добавление метки "столбец таблицы"
        /// </summary>
        public static string TaggedThForColumnsAnRows(this string value, int countColumns, int countRows)
        {
            // Column span comes first, then row span. For example, (2, 3) gives <th colspan="2"
            // rowspan="3">.
            StringBuilder sb = new StringBuilder(string.Format(TagThColumnRowSpansOpen, countColumns, countRows));
            sb.Append(value);
            sb.Append(TagThClose);
            return sb.ToString();
        }

        /// <summary>
        /// добавление метки "строка таблицы"
        /// </summary>
        public static string TaggedTr(this string value)
        {
            StringBuilder sb = new StringBuilder(TagTrOpen);
            sb.Append(value);
            sb.Append(TagTrClose);
            return sb.ToString();
        }

        /// <summary>
        /// добавление метки "ячейка таблицы таблицы"
        /// </summary>
        public static string TaggedTdForColumns(this string value, int countColumns)
        {
            // Same as TaggedTd, but the cell spans countColumns columns, for example colspan="3"
            // for 3.
            StringBuilder sb = new StringBuilder(string.Format(TagTdColumnSpanOpen, countColumns));
            sb.Append(value);
            sb.Append(TagTdClose);
            return sb.ToString();
        }

        /// <summary>
        /// добавление метки "ячейка таблицы таблицы"
        /// </summary>
        public static string TaggedTd(this string value)
        {
            StringBuilder sb = new StringBuilder(TagTdOpen);
            sb.Append(value);
            sb.Append(TagTdClose);
            return sb.ToString();
        }

        /// <summary>
        /// добавление метки Заголовок
        /// </summary>
        public static string TaggedH3(this string value)
        {
            StringBuilder sb = new StringBuilder(TagH3Open);
            sb.Append(value);
            sb.Append(TagH3Close);
            return sb.ToString();
        }

        /// <summary>
        /// Открытие метки таблицы
        /// </summary>
        public static string StartTableVariant1()
        {
            // Returns only the opening tag with fixed border, spacing and padding. Rows are
            // appended to it, and EndOfTable closes it.
            return TagTableVariant1Open;
        }

        /// <summary>
        /// Заголовок таблицы
        /// </summary>
        public static string GenereateTableHeader(params string[] headers)
        {
            // When IsNullOrEmpty reports no headers, an empty row "<tr></tr>" is returned, so the
            // table still gets a header row.
            if (headers.IsNullOrEmpty())
                return TaggedTr(string.Empty);
            StringBuilder sb = new StringBuilder();
            sb.Append(TagTrOpen);
            // For example, ("A", "B") gives <tr><th>A</th><th>B</th></tr>. Cells appear in
            // argument order.
            foreach (string header in headers)
            {
                sb.Append(TagThOpen);
                sb.Append(header);
                sb.Append(TagThClose);
            }
            sb.Append(TagTrClose);
            return sb.ToString();
        }

        /// <summary>
        /// Строка таблицы
        /// </summary>
        public static string GenereateTableRow(params string[] columns)
        {
            // Same empty-row fallback as the header builder, but the cells are <td> instead of
            // <th>.
            if (columns.IsNullOrEmpty())
                return TaggedTr(string.Empty);
            StringBuilder sb = new StringBuilder();
            sb.Append(TagTrOpen);
            foreach (string column in columns)
            {
                sb.Append(TagTdOpen);
                sb.Append(column);
                sb.Append(TagTdClose);
            }
            sb.Append(TagTrClose);
            return sb.ToString();
        }

        /// <summary>
        /// Закрытие метки таблицы
        /// </summary>
        public static string EndOfTable(this string value)
        {
            StringBuilder sb = new StringBuilder(value);
            sb.AppendLine(TagTableClose);
            return sb.ToString();
        }

        /// <summary>
        /// Начало тела Html
        /// </summary>
        public static string StartTagHtml(this string value)
        {
            // Only prepends "<html>" with no line break. No closing html tag is produced by these
            // helpers.
            StringBuilder sb = new StringBuilder(TagHtml);
            sb.Append(value);
            return sb.ToString();
        }

        /// <summary>
        /// Линия
        /// </summary>
        public static string LineHorizont(this string value)
        {
            StringBuilder sb = new StringBuilder(value);
            // Appends the rule after the value, so the line follows the content.
            sb.Append(TagLineHorizont);
            return sb.ToString();
        }


        /// <summary>
        /// Перевод на новую строку
        /// </summary>
        public static string LineBreak(this string value)
        {
            StringBuilder sb = new StringBuilder(value);
            // Appends <br> after the value without adding a newline to the text.
            sb.Append(TagLineBreak);
            return sb.ToString();
        }
    }
}
