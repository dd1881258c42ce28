/*
 * Writes a controller's own inputs/outputs into inout.kp.csv inside a package, and reads titles
 * and units back from it. FromModel puts one data row per input from row 1 on, then puts a row-0
 * header with column type codes. ToModel does nothing unless the controller is an MP or CP type.
 * For the other controllers, it reads the file, matches each row to an input by NumType and
 * Pinnum, and copies Description and MeasureUnit onto the model.
 */
using NLog;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Csv;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using System;
using System.Linq;
using Grid;

namespace Melnoro.CfgFiles.Common.TM_csv
{
    public class KpInOutCsv
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A single CsvSets instance is shared by both methods. FromModel clears it before filling
        /// it.
        /// </summary>
        private readonly CsvSets _csv = new CsvSets();

        public bool FromModel(Controller kp, IPackage package)
        {
            var inputOutputs = kp.InputOutputs();
            _logger.Trace("Начало обработки: Входов всего={0}", inputOutputs.IsNullOrEmpty() ? 0 : inputOutputs.Count());
            // A controller with no inputs produces no file and still reports success.
            if (inputOutputs.IsNullOrEmpty())
            {
                _logger.Trace("Завершение обработки");
                return true;
            }

            _logger.Info("Формируем файл inout.kp.csv");
            _csv.Clear();

            // Row 0 is kept free for the column type header, which is written after the data.
            var countRows = 1;
            foreach (var io in kp.InputOutputs())
            {
                var s = io.Object;

                _csv.SetCellValue(countRows, "Number", io.Pinnum);
                _csv.SetCellValue(countRows, "NumType", io.StrNumType());
                // Active is written only for active inputs, so inactive rows leave the cell empty.
                if (io.Activity) _csv.SetCellValue(countRows, "Active", "1");
                if (!string.IsNullOrWhiteSpace(io.Description)) _csv.SetCellValue(countRows, "Title", io.Description);
                var spec = io.MeasureUnit;
                if (!string.IsNullOrWhiteSpace(spec)) _csv.SetCellValue(countRows, "Spec", spec);
                // -1 is the default when the property is absent; only non-negative ranges get a
                // TypeRange cell.
                var typeRange = s.Get(Grid.PropertyType.DTU_Input_TypeRange, -1);
                if (typeRange >= 0)
                    _csv.SetCellValue(countRows, "TypeRange", typeRange);
                countRows++;
            }

            if (_csv.CountRows() >= 1)
            {
                // These codes fix each column's type. The header is written only when there are
                // rows, so no file is added otherwise.
                _csv.SetCellValue(0, "Number", "I2");
                _csv.SetCellValue(0, "Active", "BIT");
                _csv.SetCellValue(0, "Title", "STR");
                _csv.SetCellValue(0, "NumType", "U1");
                _csv.SetCellValue(0, "Spec", "STR");
                _csv.SetCellValue(0, "TypeRange", "U1");

                var data = _csv.ToArray(false);
                package.AddFile("inout.kp.csv", data);
            }

            _logger.Trace("Завершение обработки");
            return true;
        }

        public void ToModel(Controller kp, IPackage package)
        {
            var inputOutputs = kp.InputOutputs().ToArray();
            _logger.Trace("Начало обработки: Входов всего={0}", inputOutputs.Count());
            // Unlike FromModel, this direction checks the controller type first and leaves other
            // types untouched.
            if (!kp.IsMPControllerType() && !kp.IsCPControllerType())
            {
                _logger.Trace("Завершение обработки");
                return;
            }

            // If the file is missing or cannot be parsed, the model is left unchanged.
            if (_csv.FromArray(package.GetFile("inout.kp.csv")))
            {
                var countRows = _csv.CountRows();
                _logger.Trace(" Входов загружено={0}", countRows);

                // Data rows are read from index 1 on, skipping the row-0 type header written by
                // FromModel.
                for (var i = 1; i <= countRows; i++)
                {
                    var pinNum = _csv.GetCellValue<int>(i, "Number");
                    var numType = _csv.GetCellValue<EOType>(i, "NumType", EOType.None);
                    var activ = _csv.GetCellValue<bool>(i, "Active");
                    var title = _csv.GetCellValue(i, "Title", string.Empty);
                    var spec = _csv.GetCellValue(i, "Spec", string.Empty);

                    // The first input with the same NumType and Pinnum is used. Rows with no such
                    // input are logged and skipped.
                    var io = inputOutputs.FirstOrDefault(i1 => i1.NumType() == numType && i1.Pinnum == pinNum);
                    if (io == null)
                    {
                        _logger.Warn(" Не нашел вход {0}={1}", numType, pinNum);
                        continue;
                    }
                    // Description is overwritten unconditionally. An empty or missing Title cell
                    // sets it to an empty string, and the same holds for Spec.
                    io.Description = title;
                    io.MeasureUnit = spec;
                }
            }
            _logger.Trace("Завершение обработки");
        }
    }
}
