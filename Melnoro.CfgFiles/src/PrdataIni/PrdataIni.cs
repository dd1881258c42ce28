/*
 * Handles TM/prdata.ini only for controllers where IsNewQnxVersion14 holds. For other controllers,
 * FromModel writes nothing and returns an empty list, and ToModel returns false.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.PrdataIni
{
    public class PrdataIni
    {
        private const string SectionLogs = "LOGS";
        private const string SectionMain = "MAIN";

        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            // Every value written is a constant, so no controller setting reaches this file and
            // the content is the same for every such controller.
            if (kp.IsNewQnxVersion14())
            {
                const string file = "/TM/prdata.ini";
                LogManager.GetCurrentClassLogger().Info("Формируем файл " + file);
                var prdata = new IniWrapper(ExtensionsPath.CombineWin(dir, file));
                prdata.WriteValue(SectionMain, "term_enabled", 0);
                prdata.WriteValue(SectionMain, "prio", 11);
                prdata.WriteValue(SectionMain, "buffer_size", 16);
                prdata.WriteValue(SectionMain, "task1", 0);
                prdata.WriteValue(SectionLogs, "cot_change", 3);
                prdata.WriteValue(SectionLogs, "level_debug", 0);
                prdata.WriteValue(SectionLogs, "file_con", "logs/prdata_con.txt");
                prdata.WriteValue(SectionLogs, "file_err", "logs/prdata_err.txt");
                prdata.WriteValue(SectionLogs, "file_log", "logs/prdata_prot.txt");
                prdata.WriteValue(SectionLogs, "file_var", "logs/prdata_var.txt");
                prdata.WriteValue(SectionLogs, "file_his", "logs/prdata_hist.txt");
                prdata.WriteValue(SectionLogs, "size_con", 100);
                prdata.WriteValue(SectionLogs, "size_err", 100);
                prdata.WriteValue(SectionLogs, "size_log", 100);
                prdata.WriteValue(SectionLogs, "size_var", 100);
                prdata.WriteValue(SectionLogs, "size_his", 100);
                // The relative name is returned whether or not SaveFile succeeds.
                prdata.SaveFile();
                return new List<string> { file };
            }
            // The returned list names the files produced and is empty when none were written.
            return Enumerable.Empty<string>();
        }

        public bool ToModel(Controller kp, string dir)
        {
            if (!kp.IsNewQnxVersion14())
                return false;

            var prdata = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/prdata.ini"));
            // Reads no values: true means only that the file loaded, and nothing is copied into
            // kp.
            return prdata.LoadFile();
        }
    }
}
