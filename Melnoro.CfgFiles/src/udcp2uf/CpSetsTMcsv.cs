/*
 * Converts a CP controller's telemechanics setup between the model and a set of CSV files. The set
 * is a device list, devs.8.csv, whose rows each name one per-device file, plus an optional file
 * for the controller's own inputs. ToModel reads the device list from the TM folder, or failing
 * that the Extract folder. For each row it finds the subblock by type and address, loads that
 * row's file, and fills the inputs through GetInfoTi, GetInfoTit, GetInfoModule or GetInputsCP02.
 * ToModelSensorsTit reads the same files for TIT and TI devices only and builds a sensor list,
 * while FromModel writes every device file into a package and the device list last. All methods
 * share the base class's single _csv table, so each helper works on whichever file was last loaded
 * or is being built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Csv;
using Melnoro.Function.KP;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.ObjId;
using Melnoro.IKPBasis.TM;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.udcp2uf
{
    /// <summary>
    /// Работа с файлами *.8.csv набора файлов TM
    /// </summary>
    public class CpSetsTMcsv : CsvSetsTM
    {
        /// <summary>
        /// Holds one device-list row: the device address, its type, and the default center and
        /// group masks that an input row falls back to when it has no mask of its own.
        /// </summary>
        private struct InfoModule
        {
            /// <summary>
            /// In ToModel this is DevID plus one, so DevID 2 selects the subblock at address 3; in
            /// ToModelSensorsTit it is DevID as stored and becomes each sensor's Devnum.
            /// </summary>
            public int Address;
            public EOType Devtype;
            /// <summary>
            /// Both masks are read with a default of 1 when the device row has none, and are later
            /// handed to GetMaskCenters and GetMaskGroups as the per-row default.
            /// </summary>
            public uint MaskCenters;
            public uint MaskGroup;
        }

        /// <summary>
        /// NumType codes written for TS3, TI and TII rows.
        /// </summary>
        private const string NumtypeTs3 = "8";
        private const string NumtypeTi = "9";
        private const string NumtypeTii = "7";

        /// <summary>
        /// Restores a device file's full name from its DevFileParam cell, which FromModel writes
        /// with both extensions stripped: "s_ti_3" becomes "s_ti_3.8.csv".
        /// </summary>
        private static string AddFileExtension(string filename)
        {
            return filename + ".8.csv";
        }

        /// <summary>
        /// Формирование из файла списка датчиков ТИТ
        /// </summary>
        public IList<Sensor> ToModelSensorsTit(Controller kp, string dir, Action<string> addProblem, Action<string> fixProblem)
        {
            // A non-CP controller gets null rather than an empty list, so callers must check for
            // null.
            if (!kp.IsCPControllerType())
                return null;

            // dirOld keeps the root for the fallback paths, while dir becomes the TM folder used
            // for per-device files.
            var dirOld = dir;
            dir = dir.CombineWin("/TM");

            var retLoad = _csv.LoadFile(dirOld.CombineWin("/TM/inout.tm.csv"));

            // Without inout.tm.csv the list starts empty, but the device files are still read into
            // it.
            var listTit = retLoad ? LoadSensors(_csv) : new List<Sensor>();

            // The device list is tried in TM first and Extract second; if both fail, only the
            // sensors from inout.tm.csv are returned.
            retLoad = _csv.LoadFile(dirOld.CombineWin("/TM/devs.8.csv"));
            if (!retLoad) retLoad = _csv.LoadFile(dirOld.CombineWin("/Extract/", "devs.8.csv"));
            if (!retLoad) return listTit;

            var dicInfo = new Dictionary<string, InfoModule>();
            // Data rows run from 1 up to and including CountRows(), matching FromModel, which
            // keeps row 0 for column type codes.
            for (int row = 1; row <= _csv.CountRows(); row++)
            {
                var filename = _csv.GetCellValue(row, "DevFileParam", string.Empty);
                // A row with a blank DevFileParam names no device file and is skipped.
                if (!string.IsNullOrWhiteSpace(filename))
                {
                    var info = new InfoModule
                    {
                        Address = _csv.GetCellValue<int>(row, "DevID"),
                        Devtype = _csv.GetCellValue(row, "DevType", EOType.None),
                        MaskCenters = _csv.GetMaskCenters(row, 1),
                        MaskGroup = _csv.GetMaskGroups(row, 1)
                    };
                    // Only TIT and TI devices carry sensors here; Dictionary.Add throws
                    // ArgumentException if two of them name the same file.
                    if (info.Devtype == EOType.TIT || info.Devtype == EOType.TI)
                    {
                        dicInfo.Add(AddFileExtension(filename), info);
                    }
                }
            }

            const string strProblem = ", отсутствие типов датчиков ТИТ. Обновите OPC Сервер до V3.3.0.54 или выше";
            // Becomes true once any TIT file has loaded; if none did, the final fixProblem call
            // clears the OPC problem.
            var existProblemOpc = false;
            foreach (var file in dicInfo)
            {
                // Each device file is tried in TM, then in Extract; a file found in neither is
                // skipped with no problem reported.
                retLoad = _csv.LoadFile(Path.Combine(dir, file.Key));
                if (!retLoad) retLoad = _csv.LoadFile(dirOld.CombineWin("/Extract/", file.Key));
                if (!retLoad) continue;

                // dicInfo holds only TIT and TI entries, so this runs for TIT files.
                // OldestOpcServer checks the file just loaded, and each TIT file calls addProblem
                // or fixProblem in turn.
                if (file.Value.Devtype != EOType.TI)
                {
                    existProblemOpc = true;
                    //если старая версия OPC сервера добавляем проблему в список, иначе убираем
                    if (_csv.OldestOpcServer()) addProblem(strProblem);
                    else fixProblem(strProblem);
                }

                for (int row = 1; row <= _csv.CountRows(); row++)
                {
                    var numtype = _csv.GetCellValue(row, "NumType", EOType.None);
                    // Each sensor takes its device type from the device-list row rather than from
                    // this row, so a TIT row in a TI file is stored as a TI sensor.
                    if (numtype == EOType.TIT || numtype == EOType.TI)
                    {
                        var sens = new Sensor()
                        {
                            Devnum = file.Value.Address,
                            Devtype = file.Value.Devtype
                        };
                        LoadSensor(_csv, sens, row);
                        Sensor.AddSensor(listTit, sens);
                    }
                }
            }

            if (!existProblemOpc) fixProblem(strProblem);
            return listTit;
        }

        public bool ToModel(Controller kp, string dir, IList<Sensor> listSensors)
        {
            ControllerCP2 cp2;
            // Only a ControllerCP2 is filled; any other controller returns false before anything
            // changes.
            if (!kp.IsCPControllerType(out cp2))
                return false;

            // Every controller input starts inactive. GetInputsCP02 turns back on only those
            // listed in the controller's own file, so unlisted inputs stay off, and all of them do
            // if that file is absent.
            foreach (var input in cp2.InputsTS_CP2())
            {
                input.Activity = false;
            }

            var tm = cp2.TM;

            var dirOld = dir;
            dir = dir.CombineWin("/TM");

            var retLoad = _csv.LoadFile(dirOld.CombineWin("/TM/devs.8.csv"));
            if (!retLoad) retLoad = _csv.LoadFile(dirOld.CombineWin("/Extract/", "devs.8.csv"));
            // Without a device list, false is returned, but the inputs have already been made
            // inactive above.
            if (!retLoad) return false;

            var dicInfo = new Dictionary<string, InfoModule>();
            for (int row = 1; row <= _csv.CountRows(); row++)
            {
                var filename = _csv.GetCellValue(row, "DevFileParam", string.Empty);
                if (!string.IsNullOrWhiteSpace(filename))
                {
                    // The stored DevID is shifted up by one to give the subblock address: DevID 0
                    // looks up address 1.
                    var info = new InfoModule
                    {
                        Address = _csv.GetCellValue<int>(row, "DevID") + 1,
                        Devtype = _csv.GetCellValue(row, "DevType", EOType.None),
                        MaskCenters = _csv.GetMaskCenters(row, 1),
                        MaskGroup = _csv.GetMaskGroups(row, 1)
                    };
                    // Unlike ToModelSensorsTit, every device type is kept here, so any repeated
                    // DevFileParam makes Dictionary.Add throw.
                    dicInfo.Add(AddFileExtension(filename), info);
                }
            }

            foreach (var file in dicInfo)
            {
                SubblocBase module;

                // This switch only finds the subblock. Sbor has none and maps to null, and any
                // type not listed skips the device.
                switch (file.Value.Devtype)
                {
                    case EOType.Sbor:
                        module = null;
                        break;
                    case EOType.TIT:
                        module = tm.SubblocTITbyAdr(file.Value.Address);
                        break;
                    case EOType.TS:
                        module = tm.SubblocTS2byAdr(file.Value.Address);
                        break;
                    case EOType.TS3:
                        module = tm.SubblocTS3byAdr(file.Value.Address);
                        break;
                    case EOType.TU:
                        module = tm.SubblocTUbyAdr(file.Value.Address);
                        break;
                    case EOType.TI:
                        module = tm.SubblocTIbyAdr(file.Value.Address);
                        break;
                    case EOType.TII:
                        module = tm.SubblocTII2byAdr(file.Value.Address);
                        break;
                    default:
                        continue;
                }

                // A Sbor device has no subblock and stands for the controller's own inputs, so a
                // null module is allowed only for it; any other type with no subblock at that
                // address is skipped.
                if (module == null && file.Value.Devtype != EOType.Sbor) continue;

                // The file is read only after a subblock was found, so a device with no subblock
                // at its address costs no load.
                retLoad = _csv.LoadFile(Path.Combine(dir, file.Key));
                if (!retLoad) retLoad = _csv.LoadFile(dirOld.CombineWin("/Extract/", file.Key));
                if (!retLoad) continue;

                switch (file.Value.Devtype)
                {
                    case EOType.Sbor:
                        GetInputsCP02(cp2, file.Value);
                        break;
                    case EOType.TIT:
                        GetInfoTit(module, listSensors, file.Value);
                        break;
                    case EOType.TS:
                        GetInfoModule<SubInputTS2>(module, EOType.TS, file.Value);
                        break;
                    case EOType.TS3:
                        GetInfoModule<SubInputTS3>(module, EOType.TS3, file.Value);
                        break;
                    case EOType.TU:
                        GetInfoModule<SubOutputTU>(module, EOType.TU, file.Value);
                        break;
                    case EOType.Pb:
                        GetInfoModule<SubStateTU>(module, EOType.Pb, file.Value);
                        break;
                    case EOType.TI:
                        GetInfoTi(module, listSensors, file.Value);
                        break;
                    case EOType.TII:
                        GetInfoModule<SubInputTII>(module, EOType.TII, file.Value);
                        break;
                    default:
                        continue;
                }
            }
            // This is the result of the last LoadFile call. It is true when the device list loaded
            // and the last module file tried also loaded, or when no module file was tried; a
            // failure earlier in the loop does not show.
            return retLoad;
        }

        /// <summary>
        /// Reads the controller's own file from _csv. Each TS row activates the input numbered
        /// Number plus one (Number 0 is input 1), sets its description only when Memo is not empty,
        /// and takes masks from the row or else from the device-list row. Rows of other types, and
        /// numbers with no input, are ignored.
        /// </summary>
        private void GetInputsCP02(ControllerCP2 cp2, InfoModule info)
        {
            for (var row = 1; row <= _csv.CountRows(); row++)
            {
                var type = _csv.GetCellValue(row, "NumType", EOType.None);
                if (type == EOType.TS)
                {
                    var pinnum = _csv.GetCellValue<int>(row, "Number");

                    var input = cp2.InputByNumber<InputTS_CP2>(pinnum + 1);
                    if (input != null)
                    {
                        input.Activity = true;
                        var description = _csv.GetCellValue(row, "Memo", string.Empty);
                        if (!string.IsNullOrEmpty(description))
                        {
                            input.Description = description;
                        }
                        input.MaskCenters = _csv.GetMaskCenters(row, info.MaskCenters);
                        input.MaskGroups = _csv.GetMaskGroups(row, info.MaskGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the current _csv table and adds it to the package under filename; when
        /// ToArray returns null, nothing is added and no error is raised.
        /// </summary>
        private void SaveFile(string filename, IPackage package, bool maybeEmptyCsv = true)
        {
            var data = _csv.ToArray(maybeEmptyCsv);
            if (data != null)
                package.AddFile(filename, data);
        }

        /// <summary>
        /// Rebuilds _csv for one subblock and adds it to the package, choosing the layout by the
        /// subblock's runtime type and returning after the first match. Channel rows are written
        /// only when UseTelemechanics is set, and only for active entries, followed by the active
        /// states. The name is formed from Devnum and recorded in filenames while the SaveFile
        /// argument is built, so it is recorded whether or not SaveFile adds data.
        /// </summary>
        private void GenerateSubblocsToFileInPackage(SubblocBase subbloc, byte maskCenters, bool convertMu, IPackage package, Dictionary<SubblocBase, string> filenames = null)
        {
            int rowNum = 1;
            // NewHeaderCsv runs even for a null subblock, which then returns with no file written
            // or name recorded.
            NewHeaderCsv();

            if (subbloc == null)
                return;
            var titModule = subbloc as SubblocTIT;
            if (titModule != null)
            {
                TitHeaderCsv();
                if (titModule.UseTelemechanics)
                {
                    foreach (var input in titModule.AnalogInputs().Where(input => input.Activity))
                        SetCellsTit(rowNum++, input, convertMu);

                    foreach (var input in titModule.States())
                        if (input.Activity)
                            SetCellsState(rowNum++, input);
                }

                // The DateTimeTM configuration row is added even when UseTelemechanics is off, so
                // a TIT file always has at least this row.
                rowNum = SetCellConfig(rowNum, PinnumEventTM.DateTimeTM, maskCenters);

                SaveFile(CreateFilename("s_tit_{0}.8.csv", subbloc, filenames), package);
                return;
            }

            var ts2Module = subbloc as SubblocTS2;
            if (ts2Module != null)
            {
                TsHeaderCsv();
                if (ts2Module.UseTelemechanics)
                {
                    foreach (var input in ts2Module.InputsTS().Where(input => input.Activity))
                    {
                        SetCellsIO(rowNum, input, "3");
                        // Prio is 1 only for high priority and 0 otherwise; Change is always 1.
                        _csv.SetCellValue(rowNum, "Prio", (input.PrioritySignal == DicPriority31.High).ToInt());
                        _csv.SetCellValue(rowNum, "Change", 1);
                        _csv.SetCellValue(rowNum, "Inverse", input.Inversion);
                        // CInverse is written only for a non-negative InversionOPC, and
                        // GetInfoModule reads a missing cell back as -1, so the unset value
                        // survives a save and load.
                        if (input.InversionOPC >= 0) _csv.SetCellValue(rowNum, "CInverse", input.InversionOPC);
                        rowNum++;
                    }
                    foreach (var input in ts2Module.States())
                        if (input.Activity)
                            SetCellsState(rowNum++, input);
                }

                SaveFile(CreateFilename("s_ts_{0}.8.csv", subbloc, filenames), package);
                return;
            }


            var tuModule = subbloc as SubblocTU;
            if (tuModule != null)
            {
                // The TU branch calls no type-specific header. Outputs are written with NumType
                // "4", then TU states with "24", then the common states.
                if (tuModule.UseTelemechanics)
                {
                    foreach (var input in tuModule.OutputsTU().Where(input => input.Activity))
                    {
                        SetCellsIO(rowNum, input, "4");
                        rowNum++;
                    }
                    foreach (var input in tuModule.StatesTU().Where(input => input.Activity))
                    {
                        SetCellsIO(rowNum, input, "24");
                        rowNum++;
                    }
                    foreach (var input in tuModule.States())
                        if (input.Activity)
                            SetCellsState(rowNum++, input);
                }
                SaveFile(CreateFilename("s_tu_{0}.8.csv", subbloc, filenames), package);
                return;
            }

            var ts3Module = subbloc as SubblocTS3;
            if (ts3Module != null)
            {
                TsHeaderCsv();
                if (ts3Module.UseTelemechanics)
                {
                    foreach (var input in ts3Module.InputsTS().Where(input => input.Activity))
                    {
                        SetCellsIO(rowNum, input, NumtypeTs3);
                        _csv.SetCellValue(rowNum, "Prio", (input.PrioritySignal == DicPriority31.High).ToInt());
                        _csv.SetCellValue(rowNum, "Change", 1);
                        _csv.SetCellValue(rowNum, "Inverse", input.Inversion);
                        if (input.InversionOPC >= 0) _csv.SetCellValue(rowNum, "CInverse", input.InversionOPC);
                        rowNum++;
                    }
                    foreach (var input in ts3Module.States())
                        if (input.Activity)
                            SetCellsState(rowNum++, input);
                }
                SaveFile(CreateFilename("s_ts3_{0}.8.csv", subbloc, filenames), package);
                return;
            }

            var tiModule = subbloc as SubblocTI;
            if (tiModule != null)
            {
                TiHeaderCsv();

                if (tiModule.UseTelemechanics)
                {
                    foreach (var input in tiModule.AnalogInputs().Where(input => input.Activity))
                        SetCellsTi(rowNum++, input, convertMu);

                    foreach (var input in tiModule.States())
                        if (input.Activity)
                            SetCellsState(rowNum++, input);
                }

                SaveFile(CreateFilename("s_ti_{0}.8.csv", subbloc, filenames), package);
                return;
            }

            var tii2Module = subbloc as SubblocTII2;
            if (tii2Module != null)
            {
                if (tii2Module.UseTelemechanics)
                {
                    // A TII2 file lists its discrete inputs, followed by the active states.
                    foreach (var input in tii2Module.DiscreteInputs().Where(input => input.Activity))
                        SetCellsIO(rowNum++, input, NumtypeTii);

                    foreach (var input in tii2Module.States())
                        if (input.Activity)
                            SetCellsState(rowNum++, input);
                }

                SaveFile(CreateFilename("s_tii_{0}.8.csv", subbloc, filenames), package);
            }
        }

        /// <summary>
        /// Fills the package from a ControllerCP2, clearing both the package and _csv first; any
        /// other controller returns false. The controller-input file is saved first, then one file
        /// per subblock, and finally the device list, which needs the names recorded along the way.
        /// Returns true once the device list has been handed to SaveFile.
        /// </summary>
        public bool FromModel(Controller kp, IPackage package)
        {
            ControllerCP2 cp2;

            if (!kp.IsCPControllerType(out cp2))
                return false;

            int rowNum = 1;
            var filenames = new Dictionary<SubblocBase, string>();
            package.Clear();
            _csv.Clear();

            #region cp02file

            // Row 0 holds a type code for each column; data rows follow from row 1.
            _csv.SetCellValue(0, "Number", "I2");
            _csv.SetCellValue(0, "Memo", "STR");
            _csv.SetCellValue(0, "NumType", "U1");
            _csv.SetCellValue(0, "MaskCenters", "H1");
            _csv.SetCellValue(0, "MaskGroup", "H4");
            _csv.SetCellValue(0, "Prio", "U1");
            _csv.SetCellValue(0, "IzmPeriod", "U2");
            _csv.SetCellValue(0, "Inverse", "BIT");

            foreach (var input in cp2.InputsTS_CP2())
            {
                if (input.Activity)
                {
                    _csv.SetCellValue(rowNum, "Number", input.Pinnum);
                    _csv.SetCellValue(rowNum, "Memo", input.Description);
                    // Masks are written as uppercase hex, so 26 becomes "1A".
                    _csv.SetCellValue(rowNum, "MaskCenters", input.MaskCenters.ToString("X"));
                    _csv.SetCellValue(rowNum, "MaskGroup", input.MaskGroups.ToString("X"));
                    _csv.SetCellValue(rowNum, "NumType", "3");
                    rowNum++;
                }
            }

            string filenameCp02 = string.Empty;
            // The controller file is saved only if at least one active input filled a NumType
            // cell. Otherwise filenameCp02 stays empty and the device list gets no controller row.
            if (_csv.CountRows("NumType") >= 1)
            {
                filenameCp02 = "m_cp_0.8.csv";
                SaveFile(filenameCp02, package);
            }
            #endregion

            // True when any center channel's TypeServer is not NotUsed. It is passed as convertMu,
            // which makes every TI and TIT row write TypeRange as its sensor range plus 2.
            var maskCenters = kp.Channels.Centers.Any(ch => ch.TypeServer != Melnoro.IKPBasis.TypeServer.NotUsed);
            // Passed as the maskCenters argument, and also written in hex as every device row's
            // MaskCenters.
            var maskCentersCP01 = kp.MaskCenters();

            var listSubblocs = cp2.TM.GetSubblocs().ToArray();
            foreach (var subbloc in listSubblocs)
            {
                // Each call rebuilds _csv, so the controller file has to be saved before this
                // loop, as it is.
                GenerateSubblocsToFileInPackage(subbloc, maskCentersCP01, maskCenters, package, filenames);
            }

            #region devCsvFile

            // The indexer on filenames throws KeyNotFoundException for any subblock that
            // GenerateSubblocsToFileInPackage did not name.
            _csv.Clear();
            _csv.SetCellValue(0, "DevID", "I2");
            _csv.SetCellValue(0, "DevType", "I1");
            _csv.SetCellValue(0, "DevFileParam", "STR");
            _csv.SetCellValue(0, "MaskCenters", "H1");
            _csv.SetCellValue(0, "MaskGroup", "H4");
            rowNum = 1;
            foreach (var subbloc in listSubblocs)
            {
                _csv.SetCellValue(rowNum, "DevID", (int)subbloc.Devnum);
                _csv.SetCellValue(rowNum, "DevType", subbloc.StrNumType());
                // Both extensions are stripped: "s_ti_3.8.csv" gives "s_ti_3.8" and then "s_ti_3",
                // which AddFileExtension restores on load.
                _csv.SetCellValue(rowNum, "DevFileParam", Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(filenames[subbloc])));
                _csv.SetCellValue(rowNum, "MaskCenters", maskCentersCP01.ToString("X"));
                _csv.SetCellValue(rowNum, "MaskGroup", "1");
                rowNum++;
            }
            // The controller's own file is listed last with DevID and DevType 0; on load, DevType
            // 0 is read as Sbor and sent to GetInputsCP02.
            if (!string.IsNullOrWhiteSpace(filenameCp02))
            {
                _csv.SetCellValue(rowNum, "DevID", "0");
                // This row also fills DevAdr, ComID and MaskTII, columns that have no type code in
                // row 0.
                _csv.SetCellValue(rowNum, "DevAdr", "0");
                _csv.SetCellValue(rowNum, "DevType", 0);
                _csv.SetCellValue(rowNum, "ComID", "0");
                var cp002 = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(filenameCp02));
                _csv.SetCellValue(rowNum, "DevFileParam", cp002);
                _csv.SetCellValue(rowNum, "MaskCenters", maskCentersCP01.ToString("X"));
                _csv.SetCellValue(rowNum, "MaskGroup", "1");
                _csv.SetCellValue(rowNum, "MaskTII", "0");
            }
            // Path.GetFileName yields "devs.8.csv", and with no module CreateFilename returns the
            // text unformatted, so the list is added at the package root under that name.
            SaveFile(CreateFilename(Path.GetFileName("/TM/devs.8.csv"), null), package);

            #endregion
            return true;
        }

        /// <summary>
        /// Writes a configuration row with the given pin number as Number, NumType MelnoroPar and
        /// both masks set to "1", and returns the next free row number.
        /// </summary>
        private int SetCellConfig(int row, PinnumEventTM pinnum, int maskCenters)
        {
            _csv.SetCellValue(row, "Number", (int)pinnum);
            _csv.SetCellValue(row, "NumType", (int)EOType.MelnoroPar);

            _csv.SetCellValue(row, "MaskCenters", "1");
            _csv.SetCellValue(row, "MaskGroup", "1");
            return row + 1;
        }

        /// <summary>
        /// Applies the loaded TI file to a TI subblock; module must be a SubblocTI, which ToModel
        /// gets from SubblocTIbyAdr. A TI row sets analog input Number plus one, while the sensor
        /// is looked up with the raw Number, the subblock's Devnum and type TI. MelnoroPar and
        /// MelnoroSys rows go to the state with the raw Number and that type, matching
        /// SetCellsState, which writes Pinnum as Number. Other rows are ignored.
        /// </summary>
        private void GetInfoTi(SubblocBase module, IList<Sensor> listSensors, InfoModule info)
        {
            var ti = module as SubblocTI;
            for (int rowNum = 1; rowNum <= _csv.CountRows(); rowNum++)
            {
                var pinnum = _csv.GetCellValue<int>(rowNum, "Number");
                var type = _csv.GetCellValue(rowNum, "NumType", EOType.None);
                if (type == EOType.TI)
                {
                    var input = ti.AnalogInputByNumber(pinnum + 1);
                    if (input != null)
                    {
                        var description = _csv.GetCellValue(rowNum, "Memo", string.Empty);
                        if (!string.IsNullOrEmpty(description))
                        {
                            input.Description = description;
                        }
                        input.MaskCenters = _csv.GetMaskCenters(rowNum, info.MaskCenters);
                        input.MaskGroups = _csv.GetMaskGroups(rowNum, info.MaskGroup);

                        var sens = Sensor.FindSensor(listSensors, ti.Devnum, EOType.TI, pinnum);
                        input.SetSensorInput(sens);
                    }
                }
                else if (type == EOType.MelnoroPar || type == EOType.MelnoroSys)
                {
                    GetValueIo(module.StateByNumber(pinnum, type), rowNum, info);
                }
            }
        }

        /// <summary>
        /// Applies the loaded TIT file to a TIT subblock the same way GetInfoTi does for TI. A TIT
        /// row sets input Number plus one and attaches the sensor found with the raw Number, while
        /// state rows go through GetValueIo. module must be a SubblocTIT.
        /// </summary>
        private void GetInfoTit(SubblocBase module, IList<Sensor> listSensors, InfoModule info)
        {
            var tit = module as SubblocTIT;
            for (int rowNum = 1; rowNum <= _csv.CountRows(); rowNum++)
            {
                var pinnum = _csv.GetCellValue<int>(rowNum, "Number");
                var type = _csv.GetCellValue(rowNum, "NumType", EOType.None);
                if (type == EOType.TIT)
                {
                    var input = tit.AnalogInputByNumber(pinnum + 1);
                    if (input != null)
                    {
                        var description = _csv.GetCellValue(rowNum, "Memo", string.Empty);
                        if (!string.IsNullOrEmpty(description))
                        {
                            input.Description = description;
                        }
                        input.MaskCenters = _csv.GetMaskCenters(rowNum, info.MaskCenters);
                        input.MaskGroups = _csv.GetMaskGroups(rowNum, info.MaskGroup);

                        var sens = Sensor.FindSensor(listSensors, tit.Devnum, EOType.TIT, pinnum);
                        // Plain TIT modules are passed false here, a flag that other modifications get
                        // as true.
                        input.SetSensorInput(tit.Modification != TITModification.TIT, sens);
                    }
                }
                else if (type == EOType.MelnoroPar || type == EOType.MelnoroSys)
                {
                    GetValueIo(module.StateByNumber(pinnum, type), rowNum, info);
                }
            }
        }

        /// <summary>
        /// Fills a TS2, TS3, TU or TII subblock from the loaded file. Rows of the given type set
        /// the input of type T numbered Number plus one, and state rows use the raw Number. When
        /// InputByNumber returns null, GetValueIo does nothing and the inversion casts fail, so the
        /// row has no effect.
        /// </summary>
        private void GetInfoModule<T>(SubblocBase module, EOType type, InfoModule info) 
            where T : InputOutput
        {
            for (int rowNum = 1; rowNum <= _csv.CountRows(); rowNum++)
            {
                var pinnum = _csv.GetCellValue<int>(rowNum, "Number");
                var numtype = _csv.GetCellValue(rowNum, "NumType", EOType.None);
                if (numtype == type)
                {
                    var io = module.InputByNumber<T>(pinnum + 1);
                    GetValueIo(io, rowNum, info);

                    var inputTs2 = io as SubInputTS2;
                    if (inputTs2 != null)
                    {
                        // Any nonzero Inverse means inverted; a missing CInverse gives -1, which
                        // SetCells in GenerateSubblocsToFileInPackage then leaves out.
                        inputTs2.Inversion = _csv.GetCellValue<int>(rowNum, "Inverse") != 0;
                        inputTs2.InversionOPC = _csv.GetCellValue<int>(rowNum, "CInverse", -1);
                    }
                    else
                    {
                        var inputTs3 = io as SubInputTS3;
                        if (inputTs3 != null)
                        {
                            inputTs3.Inversion = _csv.GetCellValue<int>(rowNum, "Inverse") != 0;
                            inputTs3.InversionOPC = _csv.GetCellValue<int>(rowNum, "CInverse", -1);
                        }
                    }
                }
                else if (numtype == EOType.MelnoroPar || numtype == EOType.MelnoroSys)
                {
                    GetValueIo(module.StateByNumber(pinnum, numtype), rowNum, info);
                }
            }
        }

        /// <summary>
        /// Copies Memo only when it is not empty, so an empty cell keeps the existing description.
        /// Masks come from the row or else the device-row defaults, and a null io is ignored.
        /// </summary>
        private void GetValueIo(InputOutput io, int row, InfoModule info)
        {
            if (io != null)
            {
                var description = _csv.GetCellValue(row, "Memo", string.Empty);
                if (!string.IsNullOrEmpty(description))
                {
                    io.Description = description;
                }
                io.MaskCenters = _csv.GetMaskCenters(row, info.MaskCenters);
                io.MaskGroups = _csv.GetMaskGroups(row, info.MaskGroup);
            }
        }

        /// <summary>
        /// Fills {0} with the module's Devnum, so "s_ts_{0}.8.csv" and Devnum 4 give
        /// "s_ts_4.8.csv". With no module, the format is returned as is. The name is recorded per
        /// subblock only when both filenames and module are given.
        /// </summary>
        private string CreateFilename(string format, SubblocBase module, Dictionary<SubblocBase, string> filenames = null)
        {
            var filename = module != null ? string.Format(format, module.Devnum) : format;
            if (filenames != null && module != null) filenames[module] = filename;
            return filename;
        }

        /// <summary>
        /// Writes a TI row: the common cells, coefficient, input range, sensor range code,
        /// TypeRange and six thresholds. When convertMu or TransformationEU is set, TypeRange is
        /// the range plus 2, so range 1 gives 3. Otherwise it is "1" when the coefficient differs
        /// from 1.0 and "0" when it equals it.
        /// </summary>
        private void SetCellsTi(int row, SubInputTI input, bool convertMu)
        {
            SetCellsIO(row, input, NumtypeTi);

            _csv.SetCellValue(row, "Kf", input.Coefficient.ToStringCsv());
            _csv.SetCellValue(row, "ValueMin", input.MinimumInput.ToStringCsv());
            _csv.SetCellValue(row, "ValueMax", input.MaximumInput.ToStringCsv());
            var range = (int)input.OutputRangeOfSensor;
            _csv.SetCellValue(row, "Sensor", range);
            if (convertMu || input.TransformationEU)
                _csv.SetCellValue(row, "TypeRange", range + 2);
            else
                _csv.SetCellValue(row, "TypeRange", input.Coefficient != 1.0 ? "1" : "0");

            _csv.SetCellValue(row, "CTH1", input.Threshold1.ToStringCsv());
            _csv.SetCellValue(row, "CTH2", input.Threshold2.ToStringCsv());
            _csv.SetCellValue(row, "CTH3", input.Threshold3.ToStringCsv());
            _csv.SetCellValue(row, "CTH4", input.Threshold4.ToStringCsv());
            _csv.SetCellValue(row, "CTH5", input.Threshold5.ToStringCsv());
            _csv.SetCellValue(row, "CTH6", input.Threshold6.ToStringCsv());
        }

        /// <summary>
        /// Writes a TIT row like SetCellsTi, but with four thresholds. The sensor cells go through
        /// SetCellsSensor with Inaccuracy, and the OPC inversion and coefficient are added at the
        /// end through SetCellsOPC.
        /// </summary>
        private void SetCellsTit(int row, SubInputTIT input, bool convertMu)
        {
            SetCellsIO(row, input, "5");

            _csv.SetCellValue(row, "Kf", input.Coefficient.ToStringCsv());
            _csv.SetCellValue(row, "ValueMin", input.MinimumInput.ToStringCsv());
            _csv.SetCellValue(row, "ValueMax", input.MaximumInput.ToStringCsv());
            var range = input.OutputRangeOfSensor;
            SetCellsSensor(row, input.Inaccuracy, range, CP_TIT_UData.SensorXRangeTit12);
            if (convertMu || input.TransformationEU)
                _csv.SetCellValue(row, "TypeRange", (int)(range) + 2);
            else
                _csv.SetCellValue(row, "TypeRange", input.Coefficient != 1.0 ? "1" : "0");

            _csv.SetCellValue(row, "CTH1", input.Threshold1.ToStringCsv());
            _csv.SetCellValue(row, "CTH2", input.Threshold2.ToStringCsv());
            _csv.SetCellValue(row, "CTH3", input.Threshold3.ToStringCsv());
            _csv.SetCellValue(row, "CTH4", input.Threshold4.ToStringCsv());

            SetCellsOPC(row, input.InversionOPC, input.CoefficientOPC);
        }
        /// <summary>
        /// Writes the common cells with NumType taken from the state's own NumType, then overwrites
        /// Number with the raw Pinnum. That is the number the loaders pass to StateByNumber without
        /// adding one.
        /// </summary>
        private void SetCellsState(int row, DevState input)
        {
            SetCellsIO(row, input, ((int)input.NumType).ToString());
            _csv.SetCellValue(row, "Number", input.Pinnum);
        }
    }
}
