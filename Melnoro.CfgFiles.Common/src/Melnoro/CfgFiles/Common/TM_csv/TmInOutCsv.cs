/*
 * Writes the inputs/outputs of every module or subblock attached to an MP or CP controller into
 * inout.tm.csv, and reads titles and units back. FromModel walks each AgentModule's device and its
 * inputs. It writes one row per input from row 1 on, identifying each row by DevID, DevType,
 * Number, NumType and TypePin, and then adds a row-0 type header. ToModel finds the agent by
 * device number and type, then the input by number, type and optional pin type. It fills in the
 * description and unit.
 */
using NLog;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Csv;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.TM;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.KP.Task.TM.Subblocks;
using System;
using System.Linq;
using Grid;

namespace Melnoro.CfgFiles.Common.TM_csv
{
    /// <summary>
    /// Файл конфигурации входов телемеханики общий для проводных датчиков (Входы - телемеханика): inout.tm.csv
    /// Для создания, обработки и сохранения значений в файл формата csv
    /// Аналогичен файлу io_udmp.2uf.csv
    /// </summary>
    public class TmInOutCsv
    {
        #region Ссылки на переменные и свойства

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by both methods. FromModel clears it, so rows from a previous call do not carry
        /// over.
        /// </summary>
        private readonly CsvSets _csv = new CsvSets();

        #endregion

        #region Методы

        /// <summary>
        /// Обработка контроллера объектной модели КП
        /// </summary>
        /// <param name="kp">Контроллер</param>
        /// <param name="package">Пакет</param>
        public bool FromModel(Controller kp, IPackage package)
        {
            var agents = kp.Agents<AgentModule>();
            _logger.Trace("Начало обработки: Устройств всего={0}", agents.Count());
            // This stays false for controllers that are neither MP nor CP, and no file is written
            // for them.
            var ret = false;
            if (kp.IsMPControllerType() || kp.IsCPControllerType())
            {
                _logger.Info("Формируем файл inout.tm.csv");
                _csv.Clear();

                // Row 0 is left for the type header, so data starts at row 1.
                var numRows = 1;
                foreach (var agent in agents)
                {
                    var module = agent.Device;
                    // Agents without an attached device contribute no rows.
                    if (module == null) continue;
                    var devType = module.StrNumType();

                    foreach (var io in module.InputOutputs())
                    {
                        var s = io.Object;

                        // These five columns together form the key that ToModel uses to find the
                        // input again.
                        _csv.SetCellValue(numRows, "DevID", (int)module.Devnum);
                        _csv.SetCellValue(numRows, "DevType", devType);
                        _csv.SetCellValue(numRows, "Number", io.Pinnum);
                        _csv.SetCellValue(numRows, "NumType", io.StrNumType());
                        // TypePin is written as an integer. ToModel treats 0 as "any pin type".
                        _csv.SetCellValue(numRows, "TypePin", (int)io.GetToi().TypePin);
                        if (!string.IsNullOrWhiteSpace(io.Description)) _csv.SetCellValue(numRows, "Title", io.Description);
                        // Active is written only for active inputs.
                        if (io.Activity) _csv.SetCellValue(numRows, "Active", "1");
                        var spec = io.MeasureUnit;
                        if (!string.IsNullOrWhiteSpace(spec)) _csv.SetCellValue(numRows, "Spec", spec);
                        // -1 means the range property is absent, so the TypeRange cell is left
                        // empty.
                        var typeRange = s.Get(Grid.PropertyType.DTU_Input_TypeRange, -1);
                        if (typeRange >= 0)
                            _csv.SetCellValue(numRows, "TypeRange", typeRange);
                        numRows++;
                    }
                }

                // The header of column type codes is written only when at least one row exists;
                // otherwise no file is added, yet ret still becomes true.
                if (_csv.CountRows() >= 1)
                {
                    _csv.SetCellValue(0, "DevID", "I2");
                    _csv.SetCellValue(0, "DevType", "I2");
                    _csv.SetCellValue(0, "Number", "I2");
                    _csv.SetCellValue(0, "NumType", "U1");
                    _csv.SetCellValue(0, "TypePin", "I2");
                    _csv.SetCellValue(0, "Title", "STR");
                    _csv.SetCellValue(0, "Active", "BIT");
                    _csv.SetCellValue(0, "Spec", "STR");
                    _csv.SetCellValue(0, "TypeRange", "U1");

                    var data = _csv.ToArray(false);
                    package.AddFile("inout.tm.csv", data);
                }

                ret = true;
            }
            _logger.Trace("Завершение обработки");
            return ret;
        }

        /// <summary>
        /// Обработка контроллера объектной модели КП
        /// </summary>
        /// <param name="kp">Контроллер</param>
        /// <param name="package">Пакет</param>
        public void ToModel(Controller kp, IPackage package)
        {
            var agents = kp.Agents<AgentModule>();
            _logger.Trace("Начало обработки: Устройств всего={0}", agents.Count());
            // Only MP and CP controllers are processed, matching the check in FromModel.
            if (!kp.IsMPControllerType() && !kp.IsCPControllerType())
            {
                _logger.Trace("Завершение обработки");
                return;
            }

            // A missing or unreadable file leaves every input unchanged.
            if (_csv.FromArray(package.GetFile("inout.tm.csv")))
            {
                var countRows = _csv.CountRows();
                _logger.Trace(" Входов загружено={0}", countRows);

                // Index 0 holds the type header, so data rows start at 1.
                for (var i = 1; i <= countRows; i++)
                {
                    var devNum = _csv.GetCellValue<int>(i, "DevID");
                    // DevType and NumType text is parsed into EOType. Missing cells give
                    // EOType.None, which then has to match the model's type.
                    var devType = _csv.GetCellValue<EOType>(i, "DevType", EOType.None);
                    var ioN = _csv.GetCellValue<int>(i, "Number");
                    var numType = _csv.GetCellValue<EOType>(i, "NumType", EOType.None);
                    var typePin = _csv.GetCellValue<int>(i, "TypePin");
                    var activ = _csv.GetCellValue<bool>(i, "Active");
                    var title = _csv.GetCellValue(i, "Title", string.Empty);
                    var typeRange = _csv.GetCellValue<ESensor>(i, "TypeRange", default(ESensor));
                    var spec = _csv.GetCellValue(i, "Spec", string.Empty);

                    AgentModule m;
                    // MP controllers search ModuleBase devices and CP controllers search
                    // SubblocBase devices, so a row matches only devices of the controller's own
                    // kind.
                    if (kp.IsMPControllerType())
                        m = agents.FirstOrDefault(a => a.Device is ModuleBase && a.Device.Devnum == devNum && a.Device.NumType() == devType);
                    else
                        m = agents.FirstOrDefault(a => a.Device is SubblocBase && a.Device.Devnum == devNum && a.Device.NumType() == devType);
                    if (m == null)
                    {
                        _logger.Warn(" Не нашел устройства {0}={1} с входом {2}={3}",
                                    devType, devNum, numType, ioN);
                        continue;
                    }

                    // A TypePin of 0 acts as a wildcard. Otherwise the pin type must match too,
                    // which tells apart inputs that share a number and NumType.
                    var io = m.InputOutputs().FirstOrDefault(i1 => i1.NumType() == numType && i1.Pinnum == ioN && (typePin == 0 || (int)(i1.GetToi().TypePin) == typePin));
                    if (io == null)
                    {
                        // The pin type is prefixed to the type only when it was given.
                        var strTypePin = typePin != 0 ? $"{typePin}.{numType}" : $"{numType}";
                        _logger.Warn(" Не нашел вход {0}={1} для устройства {2} {3}={4}",
                                    strTypePin, ioN, m.NameView, devType, devNum);
                        continue;
                    }
                    // An existing description is kept, and the file's title only fills a blank
                    // one. KpInOutCsv, by contrast, always overwrites.
                    if (string.IsNullOrWhiteSpace(io.Description))
                        io.Description = title;
                    // The unit is always replaced, so an empty Spec cell clears it.
                    io.MeasureUnit = spec;
                }
            }
            _logger.Trace("Завершение обработки");
        }

        #endregion
    }
}
