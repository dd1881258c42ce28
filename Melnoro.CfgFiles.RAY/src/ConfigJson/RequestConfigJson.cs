/*
 * Writes and later reads back reqconfig.json under a given base directory. GenerateRequestFileFor
 * writes the requested addresses as a JSON array. LoadedRequestedParametersToModel reads the same
 * path and passes its bytes to ConfigJson for loading into a controller model. FilterRequestedData
 * lets a read handler drop string results that start with ERR:.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Grid;
using lib60870;
using NLog;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.RAY.ConfigJson
{
    public class RequestConfigJson
    {
        private readonly ConfigJson Json = new ConfigJson();

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private const string StartRequestParameters = "[\n";

        private const string EndRequestParameters = "]";

        private const string TemplateItemParameters = "{0},\n";

        private const string TemplateLastItemParameters = "{0}\n";

        private const string ErrResultRequest = "ERR:";

        /// <summary>
        /// Drops every StringZ entry whose trimmed text starts with ERR:, and leaves other types
        /// and null values in place. Keys are gathered first and removed after the loop, because
        /// removing from a Dictionary while enumerating it throws.
        /// </summary>
        public static void FilterRequestedData(Dictionary<int, ParamVariant> data)
        {
            if (data.IsNullOrEmpty())
                return;
            var stackIds = new Stack<int>();
            foreach (var param in data)
            {
                if (param.Value == null)
                    continue;
                if (param.Value.Type != PVType.StringZ)
                    continue;
                if (IsErrorResultValue(param.Value.ToString()))
                    stackIds.Push(param.Key);
            }
            if (stackIds.IsNullOrEmpty())
                return;
            foreach (var id in stackIds)
                data.Remove(id);
        }

        public static bool IsErrorResultValue(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
                return false;
            return value.Trim().StartsWith(ErrResultRequest);
        }

        /// <summary>
        /// Writes the addresses deduplicated and in ascending order, one per line, with a comma
        /// after all but the last. For example {5, 3, 5} gives "[\n3,\n5\n]", and null or empty
        /// input gives "[\n]". Text uses code page 1251, a missing directory is created, and the
        /// relative path is returned.
        /// </summary>
        public IEnumerable<string> GenerateRequestFileFor(IEnumerable<int> addresses, string dir)
        {
            var filePath = @"/KPR/BASE/CFG/reqconfig.json";
            var path = dir.CombineWin(filePath);
            _logger.Info("Формируем файл " + filePath);
            var listString = new List<byte>();
            listString.AddRange(Encoding().GetBytes(StartRequestParameters));
            if (!addresses.IsNullOrEmpty())
            {
                var orderedAddresses = addresses.Distinct().OrderBy(a => a);
                foreach (var addr in orderedAddresses)
                {
                    var template = orderedAddresses.Last() == addr ? TemplateLastItemParameters : TemplateItemParameters;
                    var currentParameter = string.Format(template, addr);
                    listString.AddRange(Encoding().GetBytes(currentParameter));
                }
            }
            listString.AddRange(Encoding().GetBytes(EndRequestParameters));
            var path2 = Path.GetDirectoryName(path);
            if (!Directory.Exists(path2))
                Directory.CreateDirectory(path2);

            File.WriteAllBytes(path, listString.ToArray());

            return new[] { filePath };
        }

        /// <summary>
        /// Returns false when the controller or its agent is null, or when the file can't be read
        /// (with a warning logged). Otherwise it returns what ConfigJson.LoadedDataToModel reports
        /// under the full quick filter.
        /// </summary>
        public bool LoadedRequestedParametersToModel(Controller kp, KitNumber kit, string dir, Action<Dictionary<int, ParamVariant>> readDataHandler = null)
        {
            if (kp == null || kp.Agent == null)
                return false;
            var jsonString = dir.CombineWin(@"/KPR/BASE/CFG/reqconfig.json");
            byte[] sourceData = null;
            try
            {
                sourceData = File.ReadAllBytes(jsonString);
            }
            catch (Exception ex)
            {
                _logger.Warn("Не удалось загрузить файл {0}: {1}", jsonString, ex.Message);
                return false;
            }
            // Carriage-return bytes are stripped before parsing, so CRLF and LF files load alike.
            sourceData = sourceData.Where(c => c != 0x0d).ToArray();
            _logger.Info("Загружаем уставки из файла " + jsonString);
            return Json.LoadedDataToModel(sourceData, kp, kit, null, null, QuickFilters.Full(), readDataHandler);
        }

        private Encoding Encoding()
        {
            return System.Text.Encoding.GetEncoding(1251);
        }
    }
}
