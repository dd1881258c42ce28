/*
 * Moves DTS measurement and DTU command settings between a controller model and a package's
 * calculate.csv table, in both directions. LoadPackageCalculateCsv copies TM/calculate.csv from
 * disk into the package when it is absent; after that, ToModelCalculates and
 * LoadOrderDevicesByDTSElements read the package copy. ToModelCalculates matches each DTS or DTU
 * row to a model input/output through several fallback searches, then writes its input numbers,
 * masks, period, priority and title. GetCsvSetsWithModulesData builds the table from the model for
 * MP controllers. GetCalculateModulesData and FromModel serialize that table, and FromModel also
 * stores it in the package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grid;
using Grid.Logic;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers.Csv;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Strings;
using ObjId = Melnoro.IKPBasis.ObjId;

namespace Melnoro.CfgFiles.Common.TM_csv_udmp2uf
{
    /// <summary>
    /// Pairs a device number with its module kind, taken from the Data1 identifier of a DTS row in
    /// calculate.csv.
    /// </summary>
    public struct DeviceInfoInTOI
    {
        public int Devnum { get; set; }
        public EModule Devtype { get; set; }
    }

    public static class CalculateCsv
    {
        /// <summary>
        /// Value of the Action column that marks a DTS row; FieldDtu marks a DTU row. Both the
        /// reader and the writer use these constants, so changing one changes the file format in
        /// both directions.
        /// </summary>
        private const string FieldDts = "TS3";
        private const string FieldDtu = "DTU";

        ///<summary>
        /// Загрузить файл TM/calculate.csv в пакет, если он там отсутствует
        ///</summary>
        public static bool LoadPackageCalculateCsv(IPackage package, string dir)
        {
            // Never replaces a calculate.csv already in the package. The method returns true
            // whether or not a file was found on disk.
            if (package.GetFile(@"calculate.csv") == null)
            {
                string fileName = ExtensionsPath.CombineWin(dir, @"/TM/calculate.csv");

                if (File.Exists(fileName))
                {
                    package.AddFile(@"calculate.csv", File.ReadAllBytes(fileName));
                }
            }

            return true;
        }

        /// <summary>
        /// Returns one entry per distinct (Devnum, Module) pair found in the Data1 column of DTS
        /// rows whose Data1 and Data2 agree. The entries are sorted by the row's Dest identifier.
        /// The first qualifying row for a pair wins; a later row with a different Dest but the same
        /// pair is ignored. An empty list results when the package has no readable calculate.csv.
        /// </summary>
        public static IEnumerable<DeviceInfoInTOI> LoadOrderDevicesByDTSElements(IPackage package)
        {
            var orderedByToiData = new Dictionary<TOI, DeviceInfoInTOI>();

            var csv = new CsvSets();
            if (csv.FromArray(package.GetFile(@"calculate.csv")))
            {
                // Row 0 holds the column type markers written by GetCsvSetsWithModulesData, so
                // data rows run from 1 up to CountRows inclusive.
                for (int i = 1; i <= csv.CountRows(); i++)
                {
                    if (csv.GetCellValue(i, "Action", string.Empty) == FieldDts)
                    {
                        csv.GetCellValue(i, "Dest", string.Empty);
                        TOI toiDest = TObjId.ConvertToToi(csv.GetCellValue(i, "Dest", string.Empty));
                        TOI toiData1 = TObjId.ConvertToToi(csv.GetCellValue(i, "Data1", string.Empty));
                        TOI toiData2 = TObjId.ConvertToToi(csv.GetCellValue(i, "Data2", string.Empty));
                        
                        // EqualObject returns false when either identifier failed to convert, so
                        // such rows are dropped. The Any scan keeps each device pair from
                        // appearing twice even when its rows have different Dest keys.
                        if (EqualObject(toiData1, toiData2) && orderedByToiData.Any(deviceInfoPair => deviceInfoPair.Value.Devnum == toiData1.Devnum && deviceInfoPair.Value.Devtype == toiData1.Module) == false)
                        {
                            orderedByToiData[toiDest] = new DeviceInfoInTOI()
                                                            {
                                                                Devnum = toiData1.Devnum,
                                                                Devtype = toiData1.Module
                                                            };
                        }
                    }
                }
            }

            // The dictionary is already filled, so the deferred OrderBy/Select only sorts and
            // projects it when the caller enumerates the result.
            return orderedByToiData.OrderBy(calcData => calcData.Key).Select(orderedData => orderedData.Value);
        }

        ///<summary>
        /// Загрузить данные из файла calculate.csv пакета в модель
        ///</summary>
        public static void ToModelCalculates(Controller kp, IPackage package)
        {
            kp.OnLinux();
            NLog.Logger logger = LogManager.GetCurrentClassLogger();

            logger.Info(@"Загружаем файл уставок calculate.csv");

            var csv = new CsvSets();
            if (csv.FromArray(package.GetFile(@"calculate.csv")))
            {
                // Получим объекты-логические элементы ДТС из модели КП
                InputOutput[] io = kp.Agents<AgentModule>().SelectMany(a => ((AgentDevice)a).InputOutputs(), (a, b) => b).ToArray();
                // Отфильтруем только ДТС
                ModInputDTS[] dts = io.OfType<ModInputDTS>().ToArray();
                // Collects every DTS that received settings from a row.
                List<ModInputDTS> readedDTS = new List<ModInputDTS>();
                IOutputDtu[] dtu = io.OfType<IOutputDtu>().ToArray();

                // Чтение и установка каждого из параметров файла уставок. Тупостратегия. Будем перебирать все объекты,
                // создавая из них TOI и сравнивая с TOI из стро файла уставок
                if (dts.Any() || dtu.Any())
                {
                    for (int i = 1; i <= csv.CountRows(); i++)
                    {
                        string action = csv.GetCellValue(i, "Action", string.Empty);

                        // Rows with any other Action value are ignored.
                        if (action == FieldDts || action == FieldDtu)
                        {
                            TOI toiData1 = TObjId.ConvertToToi(csv.GetCellValue(i, "Data1", string.Empty));
                            TOI toiData2 = TObjId.ConvertToToi(csv.GetCellValue(i, "Data2", string.Empty));
                            
                            //Если data1 и data2 разняться
                            //пишем в лог
                            if(!EqualObject(toiData1, toiData2))
                            {
                                logger.Info(string.Format("Обнаружено несоответствие между Data1 {0} и Data2 {1}",toiData1, toiData2));
                                continue;
                            }

                            UInt16 devNumData = toiData1.Devnum;
                            EModule devTDevice = toiData1.Module;
                            var destPin = csv.GetCellValue(i, "Dest", string.Empty);
                            var toiDest = TObjId.ConvertToToi(csv.GetCellValue(i, "Dest", string.Empty));

                            InputOutput io1 = null;

                            if (action == FieldDts)
                            {
                                // A DTS row is applied only when its Dest identifier belongs to
                                // the Algorithm module.
                                if (toiDest.Module != EModule.Algorithm)
                                {
                                    continue;
                                }
                                int pinnum = toiDest.AlgorithmPinnum();
                                // First search: a DTS whose PrdataPinnum equals the Dest algorithm
                                // pin. When Data1 names a TIT, TS, TU or USO module, the DTS's
                                // parent must be that same module class. For any other module
                                // kind, any parent is accepted.
                                io1 = dts.FirstOrDefault(ts =>
                                {
                                    if (ts.PrdataPinnum == pinnum)
                                    {
                                        if (devTDevice == EModule.ModuleTIT && ts.Parent is ModuleTIT) return true;
                                        if (devTDevice == EModule.ModuleTS && ts.Parent is ModuleTS) return true;
                                        if (devTDevice == EModule.ModuleTU && ts.Parent is ModuleTU) return true;
                                        if (devTDevice == EModule.ModuleUSO && ts.Parent is ModuleUSO) return true;
                                        return devTDevice != EModule.ModuleUSO && devTDevice != EModule.ModuleTU &&
                                               devTDevice != EModule.ModuleTS && devTDevice != EModule.ModuleTIT;
                                    }
                                    return false;
                                });

                                // если измерение не найдено или номер модуля в объекте не совпадает с номером модуля из файла
                                bool needLookForObj = false;
                                if (io1 == null)
                                {
                                    logger.Info(string.Format("Не найден ДТС с Pinnum {0}", pinnum));

                                    if (devTDevice != EModule.ModuleUSO && devTDevice != EModule.ModuleTU && devTDevice != EModule.ModuleTS && devTDevice != EModule.ModuleTIT)
                                    {
                                        needLookForObj = true;
                                    }
                                }
                                else
                                {
                                    ModuleBase m = io1.Parent as ModuleBase;
                                    if (m != null)
                                    {
                                        // A module with manual data keeps its own settings: the
                                        // DTS is deactivated, left out of readedDTS and the row
                                        // ends here.
                                        if(m.ManualData)
                                        {
                                            io1.Activity = false;
                                            continue;
                                        }
                                        if (m.Devnum != devNumData)
                                        {
                                            logger.Info(string.Format("Обнаружено несоответствие между номером модуля объекта {0} {1} и номером модуля из файла конфигурации {2}", io1.NameView, m.DeviceAddress, devNumData));
                                            needLookForObj = true;
                                        }
                                    }
                                }

                                if (needLookForObj)
                                {
                                    // создадим одну маску по входам из двух
                                    int minPinnum = (toiData1.Pinnum > toiData2.Pinnum ? toiData2.Pinnum : toiData1.Pinnum) + 1;
                                    int maxPinnum = (toiData2.Pinnum > toiData1.Pinnum ? toiData2.Pinnum : toiData1.Pinnum) + 1;

                                    // если не определилось - ищем по номеру входа файла уставок
                                    io1 = dts.FirstOrDefault(ts =>
                                    {
                                        ModuleBase m = ts.Parent as ModuleBase;

                                        // Second search: the DTS's module DeviceAddress must equal
                                        // Data1's Devnum, and either its off or its on input
                                        // number must equal minPinnum (or the inputs must match
                                        // the min/max pair in either order).
                                        if (m != null && m.DeviceAddress == devNumData)
                                        {
                                            if ((ts.NumberInputOff == minPinnum && ts.NumberInputOn == maxPinnum) ||
                                                (ts.NumberInputOff == maxPinnum && ts.NumberInputOn == minPinnum) ||
                                                (ts.NumberInputOff == minPinnum || ts.NumberInputOn == minPinnum))
                                            {
                                                return true;
                                            }
                                        }
                                        return false;
                                    });

                                    if (io1 == null)
                                    {
                                        logger.Info(string.Format("Не найден ДТС с входами N1 и Pinnum={0} и N2 и Pinnum={1}", toiData1.Pinnum, toiData2.Pinnum));
                                    }
                                }


                                // Third search: a DTS whose own identifier equals the Dest
                                // identifier. It runs whenever the earlier searches left io1
                                // empty, including rows where needLookForObj was never set.
                                if (io1 == null)
                                {
                                    io1 = dts.FirstOrDefault(ts => ts.GetToi().Equals(toiDest));
                                }

                                if (io1 == null)
                                {
                                    logger.Error(string.Format("Не удалось найти измерение ДТС с идентификатором {0}", toiDest));
                                    continue;
                                }
                            }
                            else
                            {
                                // A DTU row must match a DTU object by its exact identifier. The
                                // object's own module and device number must then agree with both
                                // Data1 and Data2, or the row is silently skipped.
                                io1 = dtu.FirstOrDefault(tu => tu.GetToi().Equals(toiDest)) as InputOutput;

                                if (io1 == null)
                                {
                                    continue;
                                }

                                TOI toi = io1.GetToi();
                                if (!EqualObject(toi, toiData1) || !EqualObject(toi, toiData2))
                                {
                                    continue;
                                }
                            }
                            
                            // io1 may be a DTS input, a module DTU output or a subblock DTU
                            // output, and each type receives its own fields. Pinnum values are
                            // converted to one-based input or source numbers with +1, so Data1
                            // always sets the "off" side and Data2 the "on" side.
                            ModInputDTS dtsInput = io1 as ModInputDTS;
                            if (dtsInput != null)
                            {
                                if (toiData1 != null)
                                {
                                    dtsInput.NumberInputOff = toiData1.Pinnum + 1;
                                    if (toiData2 != null)
                                    {
                                        dtsInput.NumberInputOn = toiData2.Pinnum + 1;
                                    }
                                }
                                dtsInput.MaskGroups = csv.GetMaskGroups(i);
                                // Missing Prio and IzmPeriod cells fall back to
                                // PriorityQueueQnx.Common and 0.
                                dtsInput.PriorityQueue = csv.GetCellValue(i, "Prio", PriorityQueueQnx.Common);
                                dtsInput.PeriodMeasure = csv.GetCellValue(i, @"IzmPeriod", 0);
                                
                                readedDTS.Add(dtsInput);
                            }
                            else
                            {
                                // команда или вывод устройства DTU
                                ModOutputDTU dtuModule = io1 as ModOutputDTU;
                                if (dtuModule != null)
                                {
                                    if (toiData1 != null)
                                    {
                                        dtuModule.NumberSourceOff = toiData1.Pinnum + 1;
                                        if (toiData2 != null)
                                        {
                                            dtuModule.NumberSourceOn = toiData2.Pinnum + 1;
                                        }
                                    }
                                    dtuModule.PeriodMeasure = csv.GetCellValue(i, @"IzmPeriod", 0);
                                }
                                else
                                {
                                    // Subblock DTU outputs get the same source numbers and period
                                    // as module DTU outputs, but neither kind of DTU reads
                                    // MaskGroups or Prio.
                                    Melnoro.Model.KP.Task.TM.Subblocks.SubOutputDTU dtuSub = io1 as Melnoro.Model.KP.Task.TM.Subblocks.SubOutputDTU;
                                    if (dtuSub != null)
                                    {
                                        if (toiData1 != null)
                                        {
                                            dtuSub.NumberSourceOff = toiData1.Pinnum + 1;
                                            if(toiData2 != null)
                                            {
                                                dtuSub.NumberSourceOn = toiData2.Pinnum + 1;
                                            }
                                        }
                                        dtuSub.PeriodMeasure = csv.GetCellValue(i, @"IzmPeriod", 0);
                                    }
                                }
                            }
                            // Every object matched by a row is switched on, whatever its previous
                            // Activity.
                            io1.Activity = true;
                            // The current Description is the default, so a missing Title keeps it.
                            // Description is rewritten only when the title differs from the
                            // object's Name.
                            string title = csv.GetCellValue(i, @"Title", io1.Description);
                            if (title != io1.Name)
                            {
                                io1.Description = title;
                            }
                            // MaskCenters is applied to DTS and both kinds of DTU alike.
                            io1.MaskCenters = csv.GetMaskCenters(i);
                        }
                    }
                }

                dts.Where(d => !readedDTS.Any(r => r == d));
            }
            logger.Info(@"Обработка файла уставок calculate.csv завершена");
        }

        /// <summary>
        /// Builds the calculate.csv table from the model. It returns null for controllers that are
        /// not of the MP type; that check also guards the cast to ControllerMP04 below.
        /// </summary>
        public static CsvSets GetCsvSetsWithModulesData(Controller kp)
        {
            if (!kp.IsMPControllerType())
            {
                return null;
            }

            var logger = LogManager.GetCurrentClassLogger();

            ModuleBase[] submodules = ((ControllerMP04)kp).TM.GetModules()
                                                 .ToArray();
            CsvSets csv = new CsvSets();
            csv.Clear();
            // Row 0 carries a type code for each column instead of data. Readers of this table
            // start at row 1.
            csv.SetCellValue(0, "Dest", "STR");
            csv.SetCellValue(0, "Action", "STR");
            csv.SetCellValue(0, "Data1", "STR");
            csv.SetCellValue(0, "Data2", "STR");
            csv.SetCellValue(0, "IzmPeriod", "U2");
            csv.SetCellValue(0, "MaskCenters", "H1");
            csv.SetCellValue(0, "MaskGroup", "H4");
            csv.SetCellValue(0, "Prio", "U1");
            csv.SetCellValue(0, "Title", "STR");
            // Next data row to write. DTS rows come first, then DTU rows, in model enumeration
            // order.
            int row = 1;

            // Modules with manual data are excluded from DTS rows only. The DTU loop below still
            // walks every module.
            var submodulesFiltered = submodules.Where(m => !m.ManualData).ToArray();

            if (!submodulesFiltered.IsNullOrEmpty())
            {
                foreach (var dts in submodulesFiltered
                    .SelectMany(m => m.InputOutputs<ModInputDTS>())
                    .ToArray())
                {
                    // Inactive DTS inputs and those lacking either source produce no row.
                    if (!dts.Activity ||
                        dts.SourceOff == null ||
                        dts.SourceOn == null)
                    {
                        continue;
                    }

                    // A row needs identifiers for the measurement and both its sources. If any one
                    // is missing, a warning is logged and the DTS is left out.
                    var toi = dts.GetToi();
                    var toiOff = dts.SourceOff.GetToi();
                    var toiOn = dts.SourceOn.GetToi();

                    if (toi == null)
                    {
                        logger.Warn("Не найден универсальный идентификатор для измерения ДТС: {0}",
                                    dts.FullName());
                        continue;
                    }
                    if (toiOff == null)
                    {
                        logger.Warn("Не найден универсальный идентификатор для входа Отключение измерения ДТС: {0} - {1}",
                                    dts.FullName(), dts.SourceOff.FullName());
                        continue;
                    }
                    if (toiOn == null)
                    {
                        logger.Warn("Не найден универсальный идентификатор для входа Включение измерения ДТС: {0} - {1}",
                                    dts.FullName(), dts.SourceOn.FullName());
                        continue;
                    }

                    // Identifiers are written in numeric form. Data1 is the off source and Data2
                    // the on source, the same mapping ToModelCalculates uses when reading back.
                    csv.SetCellValue(row, "Dest", toi.ToStringNumericTObjId());
                    csv.SetCellValue(row, "Action", FieldDts);
                    csv.SetCellValue(row, "Data1", toiOff.ToStringNumericTObjId());
                    csv.SetCellValue(row, "Data2", toiOn.ToStringNumericTObjId());
                    csv.SetCellValue(row, "IzmPeriod", dts.PeriodMeasure);
                    // Masks are written as hexadecimal text, matching the H1 and H4 column types
                    // declared in row 0.
                    csv.SetCellValue(row, "MaskCenters", dts.MaskCenters.ToString("X"));
                    csv.SetCellValue(row, "MaskGroup", dts.MaskGroups.ToString("X"));
                    csv.SetCellValue(row, "Prio", (int)dts.PriorityQueue);
                    // A blank or whitespace-only Description is replaced by the bound object's
                    // name, so the Title column is not left empty by the description.
                    csv.SetCellValue(row, "Title", string.IsNullOrWhiteSpace(dts.Description)
                                             ? dts.Object.GetName()
                                             : dts.Description);
                    row++;
                }
            }

            foreach (var dtu in submodules
                .SelectMany(m => m.InputOutputs<ModOutputDTU>())
                .ToArray())
            {
                if (!dtu.Activity ||
                    dtu.SourceOff == null ||
                    dtu.SourceOn == null)
                {
                    continue;
                }

                // DTU rows use command identifiers (GetToiCommand) rather than measurement
                // identifiers. A missing one is logged as an error, not a warning.
                var toi = dtu.GetToiCommand();
                var toiOff = dtu.SourceOff.GetToiCommand();
                var toiOn = dtu.SourceOn.GetToiCommand();

                if (toi == null)
                {
                    logger.Error("Не найден универсальный идентификатор для команды ДТУ: {0}",
                                dtu.FullName());
                    continue;
                }
                if (toiOff == null)
                {
                    logger.Error("Не найден универсальный идентификатор для команды выхода Отключение ДТУ: {0} - {1}",
                                dtu.FullName(), dtu.SourceOff.FullName());
                    continue;
                }
                if (toiOn == null)
                {
                    logger.Error("Не найден универсальный идентификатор для команды выхода Включение ДТУ: {0} - {1}",
                            dtu.FullName(), dtu.SourceOn.FullName());
                    continue;
                }

                csv.SetCellValue(row, "Dest", toi.ToStringNumericTObjId());
                // DTU rows leave the MaskGroup and Prio cells unset.
                csv.SetCellValue(row, "Action", FieldDtu);
                csv.SetCellValue(row, "Data1", toiOff.ToStringNumericTObjId());
                csv.SetCellValue(row, "Data2", toiOn.ToStringNumericTObjId());
                csv.SetCellValue(row, "IzmPeriod", dtu.PeriodMeasure);
                csv.SetCellValue(row, "MaskCenters", dtu.MaskCenters.ToString("X"));
                csv.SetCellValue(row, "Title", string.IsNullOrWhiteSpace(dtu.Description)
                                        ? dtu.Object.GetName()
                                        : dtu.Description);
                row++;
            }

            return csv;
        }

        /// <summary>
        /// Returns the serialized table, or null for non-MP controllers or when no table is built.
        /// </summary>
        public static byte[] GetCalculateModulesData(Controller kp)
        {
            if (!kp.IsMPControllerType())
            {
                return null;
            }

            var csv = GetCsvSetsWithModulesData(kp);
            if (csv == null)
            {
                return null;
            }

            return csv.ToArray();
        }

        ///<summary>
        /// Загрузить данные из модели в файл TM/calculate.csv пакета
        ///</summary>
        public static bool FromModel(Controller kp, IPackage package)
        {
            // Returns false only for non-MP controllers or when no table is built. It returns true
            // even when serialization yields null and nothing is added to the package.
            if (!kp.IsMPControllerType())
            {
                return false;
            }

            var csv = GetCsvSetsWithModulesData(kp);
            if (csv == null)
            {
                return false;
            }

            byte[] data = csv.ToArray();
            if (data != null)
            {
                package.AddFile(@"calculate.csv", data);
            }

            return true;
        }
        /// <summary>
        /// Compares only module kind and device number, ignoring Pinnum, so the two halves of an
        /// off/on pair on one device count as equal. Either argument being null gives false.
        /// </summary>
        private static bool EqualObject(TOI obj1, TOI obj2)
        {
            if (obj1 == null || obj2 == null)
            {
                return false;
            }

            return obj1.Module == obj2.Module && obj1.Devnum == obj2.Devnum;
        }
    }
}
