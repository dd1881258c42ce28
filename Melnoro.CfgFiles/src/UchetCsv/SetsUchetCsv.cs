/*
 * Converts a controller's metering configuration to and from CSV files held in a package: a device
 * list devs.2.csv, one cee_<id>.2.csv per device, and, for the Medium accounting space, a
 * per-center ccee_<id>.2.csv. FromModel clears the package, writes each eligible meter's file
 * while recording its name, then builds the device list from those names. ToModel reads the device
 * list first and uses each row's DevFileParam to locate the per-device and per-center files. Both
 * directions run only when IsNewQnxVersion14 is true. All reading and writing goes through one
 * shared CsvSets table, so each file must be fully processed before the next is loaded or cleared.
 */
namespace Melnoro.CfgFiles.UchetCsv
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Grid;

    using NLog;

    using Melnoro.CfgFiles.Common;
    using Melnoro.CfgFiles.Common.Wrappers;
    using Melnoro.CfgFiles.Common.Wrappers.Csv;
    using Melnoro.IKPBasis.CEE;
    using Melnoro.IKPBasis.KP;
    using Melnoro.Model.Iec870.Uchet;
    using Melnoro.Model.KP;
    using Melnoro.Model.KP.Controllers.Extensions;
    using Melnoro.Model.KP.Task;
    using Melnoro.Model.KP.Task.Common;
    using Melnoro.Model.KP.Task.IU;

    /// <summary>
    /// Holds no per-call state beyond the shared CSV table and the calculator, so one instance can
    /// serve repeated ToModel and FromModel calls as long as they do not overlap.
    /// </summary>
    public class SetsUchetCsv
    {
        private readonly Logger _logger;

        private readonly Calculator _calc;

        /// <summary>
        /// The one table every method reads from and writes to; each FromArray or Clear replaces
        /// its whole content, which is why the order of loads in ToModel and FromModel matters.
        /// </summary>
        private readonly CsvSets _csv = new CsvSets();

        /// <summary>
        /// Fallback ratio for Ku, used when devs.2.csv lacks column 862 and by SetKoefs when the
        /// cell is blank, "0", "1" or unparsable.
        /// </summary>
        private readonly string _defaultKu;

        /// <summary>
        /// Fallback ratio for Ki, handled the same way as the Ku default but for column 863.
        /// </summary>
        private readonly string _defaultKi;

        public SetsUchetCsv()
        {
            this._logger = LogManager.GetCurrentClassLogger();
            this._calc = new Calculator();

            this._defaultKu = "100/100";
            this._defaultKi = "5/5";
        }

        private static string AddFileExtension(string filename)
        {
            return filename + ".2.csv";
        }

        public bool ToModel(Controller kp, IPackage package)
        {
            this._logger.Trace("Начало обработки");

            // The && short-circuits, so on other controller versions devs.2.csv is never loaded
            // and the method reports false.
            var result = kp.IsNewQnxVersion14() && this._csv.FromArray(package.GetFile("devs.2.csv"));
            if (result)
            {
                var info14 = new Dictionary<int, InfoModule>();
                // Row 0 holds the column type codes written by FromModel, so data rows start at 1.
                for (int r = 1; r <= this._csv.CountRows(); r++)
                {
                    var filename = this._csv.GetCellValue(r, "DevFileParam", string.Empty);
                    if (!string.IsNullOrWhiteSpace(filename))
                    {
                        // When the mask columns are missing, masks fall back to 1; these
                        // module-level masks later serve as defaults for every analog input of the
                        // device.
                        var info = new InfoModule
                                       {
                                           Devnum = this._csv.GetCellValue(r, "DevID", 0, false),
                                           TemplateCsv = this._csv.GetCellValue(r, "6010", string.Empty),
                                           MaskCenters = this._csv.GetMaskCenters(r, (uint)1),
                                           MaskGroup = this._csv.GetMaskGroups(r, (uint)1),
                                           Ku = this._csv.GetCellValue(r, "862", this._defaultKu),
                                           Ki = this._csv.GetCellValue(r, "863", this._defaultKi),
                                           Filename = AddFileExtension(filename)
                                       };
                        // Keyed by DevID, so a repeated DevID keeps only the last row.
                        info14[info.Devnum] = info;
                    }
                }

                foreach (var infoModule in info14)
                {
                    // Rows whose template and ID match no meter in the model are skipped without
                    // error.
                    var imeter = kp.Accounting.MeterByTemplateCsvAndIdCee(infoModule.Value.TemplateCsv, infoModule.Key);
                    if (imeter != null)
                    {
                        string filenameDeviceSets = infoModule.Value.Filename;
                        // Replaces the device list in the shared table; info14 already holds
                        // everything needed from it.
                        result = this._csv.FromArray(package.GetFile(filenameDeviceSets));
                        if (result)
                        {
                            var meter = imeter.Device as Meter;

                            if (meter.UseTelemechanicsCEE())
                            {
                                // The centers file name is the device file name with a leading
                                // "c", e.g. "cee_7.2.csv" becomes "ccee_7.2.csv", matching the
                                // name FromModel writes.
                                string filenameTithCenters = "c" + filenameDeviceSets;
                                byte[] filenameTithCentersBytes = package.GetFile(filenameTithCenters);
                                // Whether the centers file exists decides if inputs read from the
                                // device file are marked as having unique per-center settings.
                                bool existCentersSets = filenameTithCentersBytes != null;

                                // Collects every input except IuIODefCommon; inputs still in this
                                // list after both files are read get UniqueSets reset to false.
                                var ios = meter.InputOutputs().Where(i => !(i is IuIODefCommon)).ToList();
                                for (int r = 1; r <= this._csv.CountRows(); r++)
                                {
                                    var num = this._csv.GetCellValue(r, "Number", 0, false);

                                    var tit = meter.IuAnalogInputByFixedPinnumCEE(num);

                                    // GetValueTIT ignores a null input, so rows whose number
                                    // matches no analog input are skipped.
                                    this.GetValueTIT(tit, r, existCentersSets, infoModule.Value);
                                    if (existCentersSets)
                                    {
                                        ios.Remove(tit);
                                    }
                                }

                                // Must run after the device-file loop, because loading the centers
                                // file discards the device rows from the shared table.
                                result = this._csv.FromArray(filenameTithCentersBytes);
                                if (result)
                                {
                                    for (int r = 1; r <= this._csv.CountRows(); r++)
                                    {
                                        var num = this._csv.GetCellValue(r, "Number", 0, false);
                                        // Unlike the device file, the row's Number is passed to
                                        // InputByNumber with one added.
                                        var tit = meter.InputByNumber<IuAnalogInput>(num + 1);

                                        this.GetValuesCentersTIT(tit, r);
                                        ios.Remove(tit);
                                    }
                                }

                                foreach (var io in ios)
                                {
                                    // Clears unique settings on inputs that no row in either file
                                    // touched.
                                    io.UniqueSets = false;
                                }
                            }

                            // настройка коэффициентов Ku и Ki
                            SafeSetKoefs(
                                meter.Properties.KU_Numerator,
                                meter.Properties.KU_Denominator,
                                infoModule.Value.Ku,
                                this._defaultKu);
                            
                            // Ku and Ki are applied whenever the device file loaded, even when the
                            // centers file failed; SafeSetKoefs retries with the default ratio if
                            // the stored one throws.
                            SafeSetKoefs(
                                meter.Properties.KI_Numerator,
                                meter.Properties.KI_Denominator,
                                infoModule.Value.Ki,
                                this._defaultKi);
                        }
                    }
                }

                // The result is true once the device list loaded, whatever happened to individual
                // device or centers files.
                result = true;
            }
            else
            {
                result = false;
            }

            this._logger.Trace("Завершение обработки: Результат={0}", result);
            return result;
        }

        public bool FromModel(Controller kp, IPackage package)
        {
            // Materialised once so the count can be logged and the loop below does not enumerate
            // the source again.
            var meters = kp.Accounting.AllMeters().ToArray();
            this._logger.Trace(
                "Начало обработки: Устройств всего={0}",
                meters.Count());

            // Other controller versions produce no files and leave the package untouched.
            if (kp.IsNewQnxVersion14())
            {
                int rowCsv = 1;

                // Records every device file written, mapped from its meter; the devs.2.csv rows
                // are built only from this map.
                var filListMeter = new Dictionary<Meter, string>();
                package.Clear();
                foreach (var agentMeter in meters)
                {
                    // Only Meter devices with task accounting enabled get a file.
                    if (agentMeter.Device is Meter meter && meter.UseTaskAccounting())
                    {
                        var id = meter.CEE.ID_CEE;

                        this._logger.Trace(
                            "[{0}] Устройство {1}: {2}",
                            id,
                            meter.NameView,
                            agentMeter.SelectInterface);

                        // IDs of 0 or below, or above LimitMaxId, get no file and so no devs.2.csv
                        // row either.
                        if (id > 0 && id <= kp.Accounting.LimitMaxId())
                        {
                            string filenameDeviceSets = CreateFilename("cee_{0}.2.csv", meter, filListMeter);
                            NLog.LogManager.GetCurrentClassLogger().Info("Формируем файл " + filenameDeviceSets);
                            this._csv.Clear();
                            // Row 0 of each file carries the type code of each column rather than
                            // data.
                            this._csv.SetCellValue(0, "Number", "I2");
                            this._csv.SetCellValue(0, "Name", "STR");
                            this._csv.SetCellValue(0, "MaskCenters", "H1");
                            this._csv.SetCellValue(0, "MaskGroup", "H4");
                            this._csv.SetCellValue(0, "IzmPeriod", "U2");
                            this._csv.SetCellValue(0, "Kf", "R8");
                            this._csv.SetCellValue(0, "7541", "STR");
                            this._csv.SetCellValue(0, "ApertVal", "R8");
                            this._csv.SetCellValue(0, "TH1", "R8");
                            this._csv.SetCellValue(0, "TH2", "R8");
                            this._csv.SetCellValue(0, "TH3", "R8");
                            this._csv.SetCellValue(0, "TH4", "R8");
                            this._csv.SetCellValue(0, "Spec", "STR");

                            rowCsv = 1;
                            // Writes a fixed block of service rows first and returns the next free
                            // row, so input rows follow them.
                            rowCsv = this.SetCellConfig(rowCsv, meter);

                            // Must precede SetCellsTIT, whose coefficient string comes from the
                            // calculator loaded here with this meter's Ku and Ki.
                            this.SetupCalculator(meter);

                            // аналоговые входы
                            var inputsTits = meter.InputOutputs<IuAnalogInput>()
                                .Where(io => io.Activity)
                                .ToArray();
                            foreach (var tit in inputsTits)
                            {
                                // Inputs with a PinnumUchet of 0 or less are left out of the file.
                                if ((int)tit.PinnumUchet > 0)
                                {
                                    this.SetCellsTIT(rowCsv, tit);

                                    rowCsv++;
                                }
                            }

                            // импульсные входы
                            var inputsEnergy = meter.InputOutputs<IuEnergyOutput>()
                                .Where(io => io.Activity)
                                .ToArray();
                            // Energy outputs get rows after the analog inputs and follow the same
                            // PinnumUchet rule.
                            foreach (var output in inputsEnergy)
                            {
                                if ((int)output.PinnumUchet > 0)
                                {
                                    this.SetCellsEnergy(rowCsv, output);

                                    rowCsv++;
                                }
                            }

                            // Serialises the table before it is cleared for the next file.
                            this.SaveFile(filenameDeviceSets, package);

                            if (kp.Accounting.UchetSpace == UchetSpace.Medium)
                            {
                                // No dictionary is passed, so the centers file stays out of
                                // devs.2.csv; ToModel finds it from the device file name instead.
                                string filenameTithCenters = CreateFilename("ccee_{0}.2.csv", meter);
                                NLog.LogManager.GetCurrentClassLogger().Info("Формируем файл " + filenameTithCenters);

                                this._csv.Clear();
                                this._csv.SetCellValue(0, "Number", "I2");
                                // Each call adds eight columns with suffixes num to num+7, e.g.
                                // "TH",10 gives TH10 to TH17, which is what GetValuesCentersTIT
                                // reads as "TH1" plus a center index.
                                this.SetCellsCenters("IzmPeriod", "U2", 0);
                                this.SetCellsCenters("ApertVal", "R8", 0);
                                this.SetCellsCenters("TH", "R8", 10);
                                this.SetCellsCenters("TH", "R8", 20);
                                this.SetCellsCenters("TH", "R8", 30);
                                this.SetCellsCenters("TH", "R8", 40);

                                rowCsv = 1;
                                // Reuses the analog inputs already filtered by Activity; only
                                // those with centers and a positive PinnumUchet get a row.
                                foreach (var tit in inputsTits)
                                {
                                    var centers = tit.PUMain;
                                    if (centers.Any() && (int)tit.PinnumUchet > 0)
                                    {
                                        this._csv.SetCellValue(rowCsv, "Number", (int)tit.PinnumUchet);
                                        foreach (var pu in centers)
                                        {
                                            // Center values go into the same row, in columns
                                            // suffixed with each center's index.
                                            this.SetCellsCentersTIT(pu, pu.IndexCenter(), rowCsv);
                                        }

                                        rowCsv++;
                                    }
                                }

                                this.SaveFile(filenameTithCenters, package);
                            }
                        }
                    }
                }

                var filenameDevs = "devs.2.csv";
                NLog.LogManager.GetCurrentClassLogger().Info("Формируем файл " + filenameDevs);

                // Cleared after every per-device file is saved, since the device list is built
                // last from filListMeter.
                this._csv.Clear();
                this._csv.SetCellValue(0, "DevID", "I2");
                this._csv.SetCellValue(0, "DevType", "I1");
                this._csv.SetCellValue(0, "DevFileParam", "STR");
                this._csv.SetCellValue(0, "Name", "STR");
                this._csv.SetCellValue(0, "6010", "STR");
                this._csv.SetCellValue(0, "MaskCenters", "H1");
                this._csv.SetCellValue(0, "MaskGroup", "H4");
                this._csv.SetCellValue(0, "862", "STR");
                this._csv.SetCellValue(0, "863", "STR");

                rowCsv = 1;

                // Every device row gets the controller-wide center mask, not a per-meter one.
                var maskCenters = kp.MaskCenters();
                foreach (var item in filListMeter)
                {
                    var meter = item.Key;
                    if (meter != null)
                    {
                        this._csv.SetCellValue(rowCsv, "DevID", meter.CEE.ID_CEE);
                        this._csv.SetCellValue(rowCsv, "DevType", "1");
                        // Stripping the extension twice turns "cee_7.2.csv" into "cee_7"; ToModel
                        // appends ".2.csv" again to rebuild the name.
                        this._csv.SetCellValue(
                            rowCsv,
                            "DevFileParam",
                            Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(item.Value)));
                        this._csv.SetCellValue(rowCsv, "Name", meter.Name);
                        this._csv.SetCellValue(rowCsv, "6010", meter.TemplateCsvUpper);
                        this._csv.SetCellValue(rowCsv, "MaskCenters", maskCenters.ToString("X"));
                        this._csv.SetCellValue(rowCsv, "MaskGroup", "1");
                        // Stored as numerator/denominator text, the form SetKoefs splits on '/'
                        // when reading back.
                        this._csv.SetCellValue(
                            rowCsv,
                            "862",
                            meter.Properties.KU_Numerator.Get<string>(null) + "/" + meter.Properties.KU_Denominator.Get<string>(null));
                        this._csv.SetCellValue(
                            rowCsv,
                            "863",
                            meter.Properties.KI_Numerator.Get<string>(null) + "/" + meter.Properties.KI_Denominator.Get<string>(null));

                        rowCsv++;
                    }
                }

                this.SaveFile(filenameDevs, package);

                return true;
            }
            else
            {
                this._logger.Trace("Завершение обработки: Файлов всего=0");
                return false;
            }
        }

        /// <summary>
        /// Loads the meter's configured Ku and Ki into the shared calculator, replacing the
        /// previous meter's values.
        /// </summary>
        private void SetupCalculator(Meter device)
        {
            var dic = new Dictionary<string, object>
                          {
                              { "Ku", device.KU_CFG },
                              { "Ki", device.KI_CFG }
                          };
            this._calc.SetMeterParameters(dic);
        }

        /// <summary>
        /// Nothing is added when the table serialises to null.
        /// </summary>
        private void SaveFile(string filename, IPackage package)
        {
            var file = this._csv.ToArray(false);
            if (file != null)
            {
                package.AddFile(filename, file);
            }
        }

        /// <summary>
        /// Copies one device-file row onto an analog input, using the module's masks as defaults; a
        /// null input is ignored.
        /// </summary>
        private void GetValueTIT(IuAnalogInput io, int row, bool existCentersSets, InfoModule info)
        {
            if (io != null)
            {
                // Set from whether a centers file exists; ToModel sets it again per input
                // depending on the centers rows found.
                io.UniqueSets = existCentersSets;

                // описание
                var name = this._csv.GetCellValue(row, "Name", string.Empty);
                // Empty Name or Spec cells leave the existing description or unit unchanged.
                if (!string.IsNullOrEmpty(name))
                {
                    io.Description = name;
                }

                // маскируемые центра и маска групп
                io.MaskCenters = this._csv.GetMaskCenters(row, info.MaskCenters);
                io.MaskGroups = this._csv.GetMaskGroups(row, info.MaskGroup);

                // A missing IzmPeriod becomes -1.
                io.PeriodMeasure = this._csv.GetCellValue(row, "IzmPeriod", -1, false);

                // единицы измерения - размерность
                var spec = this._csv.GetCellValue(row, "Spec", string.Empty);
                if (!string.IsNullOrWhiteSpace(spec))
                {
                    io.MeasureUnit = spec;
                }

                // коэффициент пересчета
                var ktsvu = this._csv.GetCellValue(row, "7541", string.Empty);
                // Column 7541 wins when present; otherwise Kf is used, defaulting to "1". This
                // mirrors SetCellsTIT, which writes 7541 only when the coefficient differs from
                // the calculated Kf.
                io.Coefficient = !string.IsNullOrWhiteSpace(ktsvu)
                                     ? ktsvu
                                     : this._csv.GetCellValue(row, "Kf", "1");

                // пороги
                io.Properties.Threshold1.GetDoubleOrNull(this._csv.GetCellValue(row, "TH1", string.Empty));
                // Each threshold and ApertVal property receives the cell text, or an empty string
                // when the cell is absent.
                io.Properties.Threshold2.GetDoubleOrNull(this._csv.GetCellValue(row, "TH2", string.Empty));
                io.Properties.Threshold3.GetDoubleOrNull(this._csv.GetCellValue(row, "TH3", string.Empty));
                io.Properties.Threshold4.GetDoubleOrNull(this._csv.GetCellValue(row, "TH4", string.Empty));


                io.Properties.ApertVal.GetDoubleOrNull(this._csv.GetCellValue(row, "ApertVal", string.Empty));
            }
        }

        /// <summary>
        /// Fills the per-center values of one analog input from the current centers-file row and
        /// marks the input as having unique settings; a null input is ignored.
        /// </summary>
        private void GetValuesCentersTIT(IuAnalogInput tit, int row)
        {
            if (tit != null)
            {
                // выставляем уникальные уставки
                tit.UniqueSets = true;
                foreach (var center in tit.PUMain)
                {
                    var i = center.IndexCenter();

                    // Columns are named by suffixing each center's IndexCenter, e.g. index 3 reads
                    // IzmPeriod3 and TH13.
                    center.PeriodMeasure = this._csv.GetCellValue(row, "IzmPeriod" + i, -1, false);

                    // пороги
                    center.Properties.Threshold1.GetDoubleOrNull(this._csv.GetCellValue(row, "TH1" + i, string.Empty));
                    center.Properties.Threshold2.GetDoubleOrNull(this._csv.GetCellValue(row, "TH2" + i, string.Empty));
                    center.Properties.Threshold3.GetDoubleOrNull(this._csv.GetCellValue(row, "TH3" + i, string.Empty));
                    center.Properties.Threshold4.GetDoubleOrNull(this._csv.GetCellValue(row, "TH4" + i, string.Empty));

                    center.Properties.ApertVal.GetDoubleOrNull(this._csv.GetCellValue(row, "ApertVal" + i, string.Empty));
                }
            }
        }

        /// <summary>
        /// Substitutes the meter's CEE ID into the format and, when a dictionary is given, records
        /// the name under the meter; a null meter returns the format unchanged.
        /// </summary>
        private string CreateFilename(string format, Meter meter, Dictionary<Meter, string> filenames = null)
        {
            var filename = meter != null ? string.Format(format, meter.CEE.ID_CEE) : format;

            if (filenames != null && meter != null)
            {
                filenames[meter] = filename;
            }

            return filename;
        }

        /// <summary>
        /// Writes one energy output row: number, optional name and unit, and hex masks; no period,
        /// coefficient or thresholds are written for these rows.
        /// </summary>
        private void SetCellsEnergy(int row, IuEnergyOutput output)
        {
            this._csv.SetCellValue(row, "Number", (int)output.PinnumUchet);

            // описание
            var name = output.Description;
            if (!string.IsNullOrWhiteSpace(name))
            {
                this._csv.SetCellValue(row, "Name", name);
            }

            // маскируемые центра и маска групп
            this._csv.SetCellValue(row, "MaskCenters", output.MaskCenters.ToString("X"));
            // Masks are written in hex, e.g. 10 becomes "A".
            this._csv.SetCellValue(row, "MaskGroup", output.MaskGroups.ToString("X"));


            // единицы измерения - размерность
            var spec = output.MeasureUnit;
            if (!string.IsNullOrWhiteSpace(spec))
            {
                this._csv.SetCellValue(row, "Spec", spec);
            }
        }

        /// <summary>
        /// Writes one analog input row; optional cells are omitted so that ToModel's defaults
        /// reproduce the same values.
        /// </summary>
        private void SetCellsTIT(int row, IuAnalogInput input)
        {
            this._csv.SetCellValue(row, "Number", (int)input.PinnumUchet);

            // описание
            var name = input.Description;
            if (!string.IsNullOrWhiteSpace(name))
            {
                this._csv.SetCellValue(row, "Name", name);
            }

            // маскируемые центра и маска групп
            this._csv.SetCellValue(row, "MaskCenters", input.MaskCenters.ToString("X"));
            this._csv.SetCellValue(row, "MaskGroup", input.MaskGroups.ToString("X"));

            // Periods of 0 or below are not written.
            if (input.PeriodMeasure > 0)
            {
                this._csv.SetCellValue(row, "IzmPeriod", input.PeriodMeasure);
            }

            var kf = this._calc.CalcCoefficientString(input);
            // "1" is left out because ToModel uses "1" when Kf is missing.
            if (!string.IsNullOrWhiteSpace(kf) && kf != "1")
            {
                this._csv.SetCellValue(row, "Kf", kf);
            }

            // When the calculated string already equals the input's coefficient, 7541 is omitted
            // and ToModel recovers the value from Kf, e.g. kf "2.5" with coefficient "2.5" writes
            // only Kf.
            if (kf != input.Coefficient)
            {
                this._csv.SetCellValue(row, "7541", input.Coefficient);
            }

            // единицы измерения - размерность
            var spec = input.MeasureUnit;
            if (!string.IsNullOrWhiteSpace(spec))
            {
                this._csv.SetCellValue(row, "Spec", spec);
            }

            var io = input.Properties;

            // условные порговые значения
            if (io.ApertVal != null && io.ApertVal.Assigned)
            {
                // Each value is written only when its property exists and is Assigned, so
                // unassigned thresholds leave the cell empty.
                this._csv.SetCellValue(row, "ApertVal", input.ApertVal.ToStringCsv());
            }

            if (io.Threshold1 != null && io.Threshold1.Assigned)
            {
                this._csv.SetCellValue(row, "TH1", input.Threshold1.ToStringCsv());
            }

            if (io.Threshold2 != null && io.Threshold2.Assigned)
            {
                this._csv.SetCellValue(row, "TH2", input.Threshold2.ToStringCsv());
            }

            if (io.Threshold3 != null && io.Threshold3.Assigned)
            {
                this._csv.SetCellValue(row, "TH3", input.Threshold3.ToStringCsv());
            }

            if (io.Threshold4 != null && io.Threshold4.Assigned)
            {
                this._csv.SetCellValue(row, "TH4", input.Threshold4.ToStringCsv());
            }
        }

        /// <summary>
        /// Writes one center's values into an existing row of the centers file, with column names
        /// suffixed by the center index; unlike SetCellsTIT it does not check the properties for
        /// null.
        /// </summary>
        private void SetCellsCentersTIT(IuCenterInput pu, int center, int row)
        {
            var io = pu.Properties;

            // период измерения
            if (pu.PeriodMeasure > 0)
            {
                // Periods of 0 or below are not written.
                this._csv.SetCellValue(row, "IzmPeriod" + center, pu.PeriodMeasure);
            }

            // условные порговые значения
            if (io.ApertVal.Assigned)
            {
                this._csv.SetCellValue(row, "ApertVal" + center, pu.ApertVal.ToStringCsv());
            }

            if (io.Threshold1.Assigned)
            {
                this._csv.SetCellValue(row, "TH1" + center, pu.Threshold1.ToStringCsv());
            }

            if (io.Threshold2.Assigned)
            {
                this._csv.SetCellValue(row, "TH2" + center, pu.Threshold2.ToStringCsv());
            }

            if (io.Threshold3.Assigned)
            {
                this._csv.SetCellValue(row, "TH3" + center, pu.Threshold3.ToStringCsv());
            }

            if (io.Threshold4.Assigned)
            {
                this._csv.SetCellValue(row, "TH4" + center, pu.Threshold4.ToStringCsv());
            }
        }

        /// <summary>
        /// Adds header cells only, in row 0; num is copied, so the caller's value is unaffected.
        /// </summary>
        private void SetCellsCenters(string val, string type, int num)
        {
            for (int r = 0; r < 8; r++)
            {
                this._csv.SetCellValue(0, val + num, type);
                num++;
            }
        }

        /// <summary>
        /// Adds one row per fixed service pin, all using the controller's center mask, and returns
        /// the row after the last one written.
        /// </summary>
        private int SetCellConfig(int row, Meter device)
        {
            var maskCenters = device.Controller.MaskCenters();

            row = this.SetCellConfig(row, PinnumUchet.E234, maskCenters);
            row = this.SetCellConfig(row, PinnumUchet.E233, maskCenters);
            row = this.SetCellConfig(row, PinnumUchet.E232, maskCenters);
            row = this.SetCellConfig(row, PinnumUchet.E231, maskCenters);
            row = this.SetCellConfig(row, PinnumUchet.E230, maskCenters);
            // Only some pins get a 3600 period; the rest get 0.
            row = this.SetCellConfig(row, PinnumUchet.TIT5, maskCenters, 3600);
            row = this.SetCellConfig(row, PinnumUchet.E246, maskCenters);
            row = this.SetCellConfig(row, PinnumUchet.E248, maskCenters);
            row = this.SetCellConfig(row, PinnumUchet.E249, maskCenters);
            row = this.SetCellConfig(row, PinnumUchet.E250, maskCenters, 3600);
            row = this.SetCellConfig(row, PinnumUchet.E251, maskCenters, 3600);
            row = this.SetCellConfig(row, PinnumUchet.E252, maskCenters);
            row = this.SetCellConfig(row, PinnumUchet.E253, maskCenters);
            row = this.SetCellConfig(row, PinnumUchet.E254, maskCenters, 3600);
            row = this.SetCellConfig(row, PinnumUchet.E255, maskCenters, 3600);
            row = this.SetCellConfig(row, PinnumUchet.E256, maskCenters, 3600);
            row = this.SetCellConfig(row, PinnumUchet.E257, maskCenters);
            row = this.SetCellConfig(row, PinnumUchet.TIT13, maskCenters);
            row = this.SetCellConfig(row, PinnumUchet.TIT14, maskCenters);
            row = this.SetCellConfig(row, PinnumUchet.TIT15, maskCenters);
            row = this.SetCellConfig(row, PinnumUchet.TIT16, maskCenters);

            // Walks the enum values from TIT17 to TIT28 inclusive by their numeric value.
            for (var pin = PinnumUchet.TIT17; pin <= PinnumUchet.TIT28; pin++)
            {
                row = this.SetCellConfig(row, pin, maskCenters);
            }

            return row;
        }

        /// <summary>
        /// If the stored ratio throws while being parsed or set, the default ratio is applied
        /// instead; an exception from the default is not caught.
        /// </summary>
        private static void SafeSetKoefs(IPropertyBase numerator, IPropertyBase denominator, string koef, string defKoef)
        {
            try
            {
                SetKoefs(numerator, denominator, koef, defKoef);
            }
            catch (Exception)
            {
                SetKoefs(numerator, denominator, defKoef, defKoef);
            }
        }

        /// <summary>
        /// Splits a coefficient into numerator and denominator, accepting either "a/b" or a plain
        /// number.
        /// </summary>
        private static void SetKoefs(IPropertyBase numerator, IPropertyBase denominator, string koef, string defKoef)
        {
            // Blank, "0" and "1" are treated as unset and replaced by the default ratio.
            if (string.IsNullOrWhiteSpace(koef) || koef == "0" || koef == "1")
            {
                koef = defKoef;
            }

            // Normalises a plain number to a comma decimal separator before checking for a
            // fraction part.
            if (!koef.Contains('/'))
            {
                koef = koef.Replace('.', ',');
                var i = koef.IndexOf(',');
                if (i < 0)
                {
                    // A whole number becomes n/1, e.g. "200" gives 200 and 1.
                    numerator.Set(koef);
                    denominator.Set(1);
                    return;
                }

                double num;
                // double.TryParse uses the current culture, so the comma form must match its
                // decimal separator.
                if (double.TryParse(koef, out num))
                {
                    if (num < 1)
                    {
                        // Values below 1 become 1/(1/num), e.g. "0,5" gives numerator 1 and
                        // denominator 2.
                        num = 1 / num;
                        numerator.Set(1);
                        denominator.Set(num);
                    }
                    else
                    {
                        // Otherwise the denominator is 10 raised to the number of digits after the
                        // comma, e.g. "2,5" gives l=1, den=10, numerator 25.
                        var l = koef.Length - i - 1;
                        var den = Math.Pow(10, l);
                        numerator.Set(num * den);
                        denominator.Set(den);
                    }

                    return;
                }

                // An unparsable number falls through to the default ratio, which the split below
                // handles.
                koef = defKoef;
            }

            // Splits on '/', e.g. "100/100" gives 100 and 100; without a second part the
            // denominator is "1", and any further parts are ignored.
            var items = koef.Replace(',', '.').Split('/');
            numerator.Set(items[0]);
            denominator.Set(items.Count() >= 2 ? items[1] : "1");
        }

        /// <summary>
        /// Writes one service row with a fixed pin number, the given period, the controller's
        /// center mask and group "1", and returns the next row index.
        /// </summary>
        private int SetCellConfig(int row, PinnumUchet pinnum, int maskCenters, int period = 0)
        {
            this._csv.SetCellValue(row, "Number", (int)pinnum);
            this._csv.SetCellValue(row, "IzmPeriod", period);
            this._csv.SetCellValue(row, "MaskCenters", maskCenters.ToString("X"));
            this._csv.SetCellValue(row, "MaskGroup", "1");

            return row + 1;
        }

        // ReSharper disable NotAccessedField.Local
        private struct InfoModule
        {
            /// <summary>
            /// Holds one devs.2.csv row as read by ToModel, until its device and centers files are
            /// processed.
            /// </summary>
            public string TemplateCsv;

            public int Devnum;

            public byte MaskCenters;

            public uint MaskGroup;

            public string Filename;

            public string Ku;

            public string Ki;
        }

        // ReSharper restore NotAccessedField.Local
    }
}
