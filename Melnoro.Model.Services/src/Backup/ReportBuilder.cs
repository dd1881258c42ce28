/*
 * Collects report text one line at a time in a single StringBuilder; GetReport returns everything
 * added since creation or the last Clear.
 */
using System.Text;

namespace Melnoro.Model.Services.Backup
{
    internal class ReportBuilder
    {
        public void AddReportLine(string reportLine)
        {
            // Each line ends with the environment's newline.
            _sb.AppendLine(reportLine);
        }

        public void Clear()
        {
            _sb.Clear();
        }

        public string GetReport()
        {
            return _sb.ToString();
        }

        private StringBuilder _sb = new StringBuilder();
    }
}
