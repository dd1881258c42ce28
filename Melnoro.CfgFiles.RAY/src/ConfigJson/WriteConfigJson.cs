/*
 * Writes the parameter values to set into writeconfig.json, and later reads the same file back as
 * per-parameter result codes. Both directions go through ConfigJsonExtensions, and both resolve
 * the same relative path under the given directory, so the two calls must receive the same base
 * directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grid;
using lib60870;
using NLog;
using Melnoro.IKPBasis.KP;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.RAY.ConfigJson
{
    public class WriteConfigJson
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public IEnumerable<string> GenerateWriteConfig(IDictionary<int, ParamVariant> configurationPairs, string dir)
        {
            var filePath = @"/KPR/BASE/CFG/writeconfig.json";
            var path = dir.CombineWin(filePath);
            _logger.Info("Формируем файл " + filePath);
            var iecs = new List<JsonIecParameter>();
            ConfigJsonExtensions.LoadIecParameters(configurationPairs, false, null, ref iecs);
            var data = ConfigJsonExtensions.GenerateJsonConfigFile(iecs);
            // When serialization yields no bytes, no file is written and an empty list is
            // returned, so the caller gets no path to transfer.
            if (data.IsNullOrEmpty())
                return new List<string>();
            var path2 = Path.GetDirectoryName(path);
            if (!Directory.Exists(path2))
                Directory.CreateDirectory(path2);
            File.WriteAllBytes(path, data);
            return new[] { filePath };
        }

        /// <summary>
        /// Returns null rather than an empty map when the file can't be read or yields no
        /// parameters, and logs an error in either case.
        /// </summary>
        public IDictionary<int, spec_result> GetResultWritedConfig(string dir)
        {
            var filePath = @"/KPR/BASE/CFG/writeconfig.json";
            var jsonString = dir.CombineWin(filePath);
            _logger.Info("Читаем из файла " + filePath);
            byte[] sourceData = null;
            try
            {
                sourceData = System.IO.File.ReadAllBytes(jsonString);
            }
            catch (Exception ex)
            {
                _logger.Error("Не удалось загрузить файл {0}: {1}", filePath, ex.Message);
                return null;
            }
            var allParametrs = ConfigJsonExtensions.LoadParametersFrom(sourceData);
            if (allParametrs.IsNullOrEmpty())
            {
                _logger.Error("Не удалось загрузить результаты записи параметров по адресам");
                return null;
            }
            var countAllParams = allParametrs.Count();
            // A value of 0 counts as success in the logged tally; null values count toward the
            // total but not as successes.
            var countSuccessParams = allParametrs.Count(p => p.Value != null && p.Value.ToInt() == 0);
            _logger.Info("Параметры успешно записаны в количестве {0} из {1}", countSuccessParams, countAllParams);

            var asdu1 = new Dictionary<int, spec_result>();
            // Only entries with a value are mapped, each cast from its integer to spec_result, so
            // a key with a null value is absent from the result.
            foreach (var item in allParametrs)
            {
                if (item.Value == null)
                    continue;
                var code = (spec_result)item.Value.ToInt();
                asdu1[item.Key] = code;
            }
            return asdu1;
        }
    }
}
