/*
 * Converts controller telemetry settings between the in-memory model and a package of CSV files,
 * in both directions. Reading starts from the device list (devs.0.csv), then loads each device's
 * own file and an optional companion file named "c" plus that device file's name. These fill
 * modules, inputs, outputs and states by their Number and NumType cells. Writing rebuilds the same
 * set of files: the MP controller's own inputs, one or two files per module, then the device list
 * and the CAN channel list. Every method works on the single inherited _csv buffer, so each file
 * must be loaded or cleared and filled right before it is read or saved.
 */
namespace Melnoro.CfgFiles.Common.TM_csv_udmp2uf
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Grid;
    using Melnoro.CfgFiles.Common.Wrappers;
    using Melnoro.CfgFiles.Common.TM_МП_Setsmp02uf;
    using Melnoro.CfgFiles.Common.Wrappers.Csv;
    using Melnoro.IKPBasis;
    using Melnoro.IKPBasis.KP;
    using Melnoro.IKPBasis.ObjId;
    using Melnoro.Model.KP;
    using Melnoro.Model.KP.Channels;
    using Melnoro.Model.KP.InternalMeasurements;
    using Melnoro.Model.KP.Interfaces;
    using Melnoro.Model.KP.Task.Common;
    using Melnoro.Model.KP.Task.TM;
    using Melnoro.Model.KP.Task.TM.Modules;
    using Melnoro.IKPBasis.TM;

    using static Extensions;

    public class MpSetsTMcsv: CsvSetsTM
    {
        /// <summary>
        /// CAN baud rates in the model's units, filled by ToModelCan; zero means no row for that
        /// port was found.
        /// </summary>
        public int BaudrateCan1 = 0, BaudrateCan2 = 0;

        /// <summary>
        /// One row of devs.0.csv, keyed in ToModelDevices by the device file name; it carries
        /// device-wide defaults that per-row cells may override.
        /// </summary>
        private struct InfoModule
        {
            /// <summary>
            /// ComId comes from the ComID cell and Devnum from DevID, both defaulting to 0 when the
            /// cell is missing.
            /// </summary>
            public int ComId, Devnum;
            /// <summary>
            /// Zero leaves the module's current address untouched in ToModel.
            /// </summary>
            public byte Address;
            public EOType Devtype;
            /// <summary>
            /// Default center and group masks for the device's rows; ToModelDevices reads them with
            /// a fallback of 1.
            /// </summary>
            public uint MaskCenters, MaskGroup;
            /// <summary>
            /// Taken from the Virtual cell and copied to ModuleBase.ManualData.
            /// </summary>
            public bool ManualData;
        }

        /// <summary>
        /// Reads chans.0.csv and sets the two CAN baud rates from it; returns false when the file
        /// cannot be loaded, in which case both rates stay 0.
        /// </summary>
        public bool ToModelCan(IPackage package)
        {
            // Reset first so that a port with no row ends at 0 and does not keep a rate from an
            // earlier package.
            BaudrateCan2 = BaudrateCan1 = 0;
            // The file stores the rate divided by 1000, the same scale FromModel writes with
            // item.Baudrate / 1000.
            var isOk = _csv.FromArray(package.GetFile("chans.0.csv"));
            if (isOk)
            {
                // Data rows start at 1; row 0 of the buffer is the column-type header that
                // FromModel writes.
                for (int i = 1; i <= _csv.CountRows(); i++)
                {
                    // A missing ComBaud counts as 1000, so it becomes 1,000,000 after scaling. A
                    // cell of 125 becomes 125,000.
                    var baudrate = _csv.GetCellValue(i, "ComBaud", 1000);
                    var com = _csv.GetCellValue(i, "ComNum", 0);
                    // Only ComNum 1 and 2 are used; other port numbers are ignored. A later row
                    // for the same port overwrites an earlier one.
                    if (com == 1) BaudrateCan1 = baudrate * 1000;
                    else if (com == 2) BaudrateCan2 = baudrate * 1000;
                }
            }

            return isOk;
        }

        /// <summary>
        /// Builds the sensor list used later by ToModel. It starts from inout.tm.csv in the TM
        /// package and adds one sensor for each TIT row found in the TIT and USO device files of
        /// the CSV package.
        /// </summary>
        public IList<Sensor> ToModelSensorsTit(Controller kp, IPackage packageTm, IPackage packageCsv,
            Action<string> addProblem, Action<string> fixProblem)
        {
            // A non-MP controller returns null instead of an empty list.
            if (!kp.IsMPControllerType()) return null;
            // LoadSensors must run before ToModelDevices, because that call reloads the shared
            // buffer with devs.0.csv.
            var typeSensors = _csv.FromArray(packageTm.GetFile("inout.tm.csv")) ? LoadSensors(_csv) : new List<Sensor>();
            // With onlyTit set, the dictionary holds both TIT and USO devices, since both can
            // carry analog rows.
            var devices = ToModelDevices(packageCsv, true);
            foreach (var device in devices)
            {
                // A device whose file is absent or unreadable adds nothing.
                if (_csv.FromArray(packageCsv.GetFile(device.Key)))
                {
                    // Checked once per loaded device file, so the same message can be raised or
                    // cleared several times. The result of the last file decides which callback
                    // fires last.
                    if (_csv.OldestOpcServer()) addProblem(", отсутствие типов датчиков ТИТ. Обновите OPC Сервер до V3.3.0.54 или выше");
                    else fixProblem(", отсутствие типов датчиков ТИТ. Обновите OPC Сервер до V3.3.0.54 или выше");
                    for (int i = 1; i <= _csv.CountRows(); i++)
                    {
                        // A missing NumType defaults to Any, which never equals
                        // TIT, so rows without a type are skipped.
                        var numType = _csv.GetCellValue(i, nameof(DevState.NumType), EOType.Any);
                        if (numType == EOType.TIT)
                        {
                            // The sensor is tagged with the owning device's number and type, which
                            // is what Sensor.FindSensor matches on in GetValueTit.
                            var sensor = new Sensor() { Devnum = device.Value.Devnum, Devtype = device.Value.Devtype };
                            LoadSensor(_csv, sensor, i);
                            // Sensor.AddSensor decides how a sensor for an existing key is merged
                            // into the list.
                            Sensor.AddSensor(typeSensors, sensor);
                        }
                    }
                }
            }

            // Returns the list from inout.tm.csv extended by the device rows, or only the device
            // rows when that file is missing.
            return typeSensors;
        }

        /// <summary>
        /// Fills the MP controller model from the CSV package. It works device by device from
        /// devs.0.csv: it finds or creates the module, applies the device row, then reads the
        /// device file and, if present, its centers file. The return value is the outcome of the
        /// last file load attempted for a module. A non-MP controller returns false.
        /// </summary>
        public bool ToModel(Controller kp, IPackage package, IList<Sensor> typeSensors, bool createModules = false)
        {
            // IsMPControllerType also hands back the controller as mp04, used for its own TS
            // inputs and its TM modules.
            if (!kp.IsMPControllerType(out var mp04)) return false;
            // Every controller input is first marked inactive; only those listed in the Sbor
            // device file are switched back on in GetInputsMp04.
            foreach (var io in mp04.InputsTS_KP()) io.Activity = false;

            bool isOk = true;
            var tm = mp04.TM;
            // Reads devs.0.csv into the buffer and releases it into a dictionary, so the buffer
            // can be reused for each device file below.
            var devices = ToModelDevices(package, false);
            foreach (var device in devices)
            {
                var info = device.Value;
                ModuleBase module;
                // Only Sbor, TIT, TS, TU and USO devices are handled; any other type is skipped.
                switch (info.Devtype)
                {
                    // The Sbor row describes the controller's own inputs, not a module, so it
                    // skips the module steps and does not change isOk.
                    case EOType.Sbor:
                        if (!_csv.FromArray(package.GetFile(device.Key))) continue;
                        GetInputsMp04(mp04, info);
                        continue;
                    case EOType.TIT:
                        // With createModules false, a devnum that has no module returns null and
                        // the device is skipped below.
                        module = tm.ModuleTITbyDevnum(info.Devnum, createModules);
                        break;
                    case EOType.TS:
                        module = tm.ModuleTSbyDevnum(info.Devnum, createModules);
                        break;
                    case EOType.TU:
                        module = tm.ModuleTUbyDevnum(info.Devnum, createModules);
                        break;
                    case EOType.USO:
                        module = tm.ModuleUSObyDevnum(info.Devnum, createModules);
                        break;
                    default:
                        continue;
                }

                // This is reached only when no module matched and none was created.
                if (module == null) continue;
                // The stored interface value is the ComID offset by 100, so ComID 1 gives value
                // 101.
                module.SelectInterface = (KP_Interface)(info.ComId + 100);
                module.ManualData = info.ManualData;
                // A zero address is taken as "not given", and the module keeps what it had.
                if (info.Address > 0) module.DeviceAddress = info.Address;

                // The device file replaces devs.0.csv in the buffer; this is safe because the
                // device rows were already copied out.
                isOk = _csv.FromArray(package.GetFile(device.Key));
                if (isOk)
                {
                    // This list is snapshotted before reading. The centers readers remove every
                    // item they find a row for, so the items left afterwards are those with no
                    // centers row.
                    var ios = module.InputOutputs().Where(i => !(i is IuIODefCommon)).ToList();
                    // The key already carries ".0.csv", so a device file m_ti_5.0.csv pairs with
                    // cm_ti_5.0.csv, the same name FromModel writes.
                    var filenameCenters = $"c{device.Key}";
                    var dataCenters = package.GetFile(filenameCenters);
                    // The flag is passed into the per-type readers, which copy it to UniqueSets on
                    // TIT and TS items before the centers file is consulted.
                    var existCentersSets = dataCenters != null;
                    switch (info.Devtype)
                    {
                        case EOType.TS:
                            GetInfoTs(module, existCentersSets, info);
                            break;
                        case EOType.TU:
                            GetInfoTu(module, existCentersSets, info);
                            break;
                        case EOType.USO:
                            GetInfoUso(module, existCentersSets, info, typeSensors);
                            break;
                        case EOType.TIT:
                            GetInfoTit(module, existCentersSets, info, typeSensors);
                            break;
                    }

                    //Задание межконтрольного времени
                    if (existCentersSets)
                    {
                        // Loading the centers file overwrites the device file in the buffer, so
                        // the per-type readers above must finish first.
                        isOk = _csv.FromArray(dataCenters);
                        if (isOk)
                        {
                            switch (info.Devtype)
                            {
                                case EOType.TIT:
                                    GetInfoCentersTit(module, ios);
                                    break;
                                case EOType.TS:
                                    GetInfoCentersTs(module, ios);
                                    break;
                                case EOType.TU:
                                    GetInfoCentersTu(module, ios);
                                    break;
                                case EOType.USO:
                                    GetInfoCentersUso(module, ios);
                                    break;
                            }
                        }
                    }

                    // Items without a centers row lose UniqueSets even if the flag above set it.
                    // Items that had a row were removed from the list and keep true.
                    foreach (var io in ios) io.UniqueSets = false;
                }
            }

            return isOk;
        }

        /// <summary>
        /// Reads devs.0.csv into a dictionary keyed by the device file name with ".0.csv" appended.
        /// It returns an empty dictionary when the file cannot be loaded. With onlyTit set, only
        /// TIT and USO devices are kept.
        /// </summary>
        private Dictionary<string, InfoModule> ToModelDevices(IPackage package, bool onlyTit)
        {
            var devices = new Dictionary<string, InfoModule>();
            // Leaves the buffer holding devs.0.csv, or in whatever state a failed load left it.
            if (!_csv.FromArray(package.GetFile("devs.0.csv"))) return devices;
            for (int i = 1; i <= _csv.CountRows(); i++)
            {
                var devtype = _csv.GetCellValue<EOType>(i, "DevType");
                // With the filter off, every device type is kept here; ToModel decides later which
                // types it handles.
                if (onlyTit && devtype != EOType.TIT && devtype != EOType.USO) continue;
                var filename = _csv.GetCellValue(i, "DevFileParam", string.Empty);
                // Rows with no file name are dropped, because the name is the only key and a
                // module without a file has nothing to read.
                if (string.IsNullOrWhiteSpace(filename)) continue;
                // Dictionary.Add throws if two rows name the same file, so file names must be
                // unique in devs.0.csv.
                devices.Add(AddFileExtension(filename), new InfoModule
                {
                    Devtype = devtype,
                    Devnum = _csv.GetCellValue(i, "DevID", 0),
                    Address = _csv.GetCellValue<byte>(i, "DevAdr"),
                    ComId = _csv.GetCellValue(i, "ComID", 0),
                    ManualData = _csv.GetCellValue(i, "Virtual", false),
                    MaskCenters = _csv.GetMaskCenters(i, 1u),
                    MaskGroup = _csv.GetMaskGroups(i, 1u)
                });
            }

            return devices;
        }

        /// <summary>
        /// Applies the rows of the controller's own input file, already in the buffer, to mp04's TS
        /// inputs. Only rows whose NumType is TS are used.
        /// </summary>
        private void GetInputsMp04(ControllerMP04 mp04, InfoModule info)
        {
            for (int i = 1; i <= _csv.CountRows(); i++)
            {
                var numType = _csv.GetCellValue<EOType>(i, nameof(DevState.NumType));
                if (numType != EOType.TS) continue;
                var pin = _csv.GetCellValue(i, "Number", 0);
                // The file numbers inputs from 0 and the model from 1: Number 0 selects input 1.
                // An unknown input is skipped.
                var input = mp04.InputByNumber<InputTS_MP>(pin + 1);
                if (input == null) continue;
                input.Activity = true;
                var comment = _csv.GetCellValue(i, "Memo", string.Empty);
                // An empty Memo keeps the existing description instead of clearing it.
                if (!string.IsNullOrEmpty(comment)) input.Description = comment;
                // Row masks fall back to the masks from the Sbor device row when the cells are
                // empty.
                input.MaskCenters = _csv.GetMaskCenters(i, info.MaskCenters);
                input.MaskGroups = _csv.GetMaskGroups(i, info.MaskGroup);
                // The same Prio cell is read into a different enum, depending on whether the
                // controller runs Linux.
                if (mp04.OnLinux()) input.PriorityQueueLinux = _csv.GetCellValue<PriorityQueueLinux>(i, "Prio");
                else input.PriorityQueue = _csv.GetCellValue<PriorityQueueQnx>(i, "Prio");
                input.PeriodMeasure = _csv.GetCellValue(i, "IzmPeriod", 0);
                input.Inversion = _csv.GetCellValue(i, "Inverse", false);
            }
        }
        #region FromModel

        /// <summary>
        /// Writes the current buffer into the package under the given name; nothing is added when
        /// ToArray returns null.
        /// </summary>
        private void SaveFile(string filename, IPackage package)
        {
            var arrBytes = _csv.ToArray();
            if (arrBytes != null) package.AddFile(filename, arrBytes);
        }

        /// <summary>
        /// Rebuilds the whole package from the MP controller model. It writes the controller input
        /// file, then the device and centers files for each TM module, then devs.0.csv and
        /// chans.0.csv. It returns false only for a non-MP controller.
        /// </summary>
        public bool FromModel(Controller kp, UfPackage package)
        {
            if (!kp.IsMPControllerType(out var mp04)) return false;

            // Maps each module to its main file name. The devs section below reads it back to fill
            // DevFileParam.
            var filenames = new Dictionary<ModuleBase, string>();
            package.Clear();
            // Any center in use makes SetCellsTit write TypeRange from the sensor range rather
            // than from the coefficient.
            bool existCenters = kp.Channels.Centers.Any(ch => ch.TypeServer != TypeServer.NotUsed);
            var iosAnalog = new List<ModInputTIT>();

            int row = 1;
            _csv.Clear();
            // Row 0 holds the column type codes; data rows start at 1.
            _csv.SetCellValue(0, "Number", "I2");
            _csv.SetCellValue(0, "Memo", "STR");
            _csv.SetCellValue(0, nameof(DevState.NumType), "U1");
            _csv.SetCellValue(0, "MaskCenters", "H1");
            _csv.SetCellValue(0, "MaskGroup", "H4");
            _csv.SetCellValue(0, "Prio", "U1");
            _csv.SetCellValue(0, "IzmPeriod", "U2");
            _csv.SetCellValue(0, "Inverse", "BIT");
            foreach (var input in mp04.InputsTS_KP())
            {
                // Inactive inputs get no row, so the file lists only the inputs that ToModel
                // reactivates.
                if (!input.Activity) continue;
                //номер сплошной
                _csv.SetCellValue(row, "Number", input.Pinnum);

                //comment
                _csv.SetCellValue(row, "Memo", input.Description);

                //маска по центрам
                _csv.SetCellValue(row, "MaskCenters", input.MaskCenters.ToString("X"));

                //group маска по группам обмена
                _csv.SetCellValue(row, "MaskGroup", input.MaskGroups.ToString("X"));

                _csv.SetCellValue(row, nameof(DevState.NumType), "3");
                //очередь
                if (mp04.OnLinux()) _csv.SetCellValue(row, "Prio", (int)input.PriorityQueueLinux);
                else _csv.SetCellValue(row, "Prio", (int)input.PriorityQueue);

                _csv.SetCellValue(row, "IzmPeriod", input.PeriodMeasure);

                //инверсия
                _csv.SetCellValue(row, "Inverse", input.Inversion ? "1" : "0");
                row++;
            }

            var filenameMp04 = string.Empty;
            // The file is saved only when at least one active input wrote a NumType cell. An empty
            // filenameMp04 also suppresses the Sbor row in devs.0.csv.
            if (_csv.CountRows(nameof(DevState.NumType)) >= 1)
            {
                filenameMp04 = "m_mp_0.0.csv";
                SaveFile(filenameMp04, package);
            }

            var tm = mp04.TM;
            foreach (var module in tm.GetModules())
            {
                // Each module starts its own row count. The base-class header helpers reset the
                // buffer for the new file, and CInverse is added to every module header.
                row = 1;
                NewHeaderCsv();
                PrdataHeaderCsv();
                _csv.SetCellValue(0, "CInverse", "BIT");
                switch (module)
                {
                    case ModuleTIT moduleTit:
                        TitHeaderCsv();
                        var analogs = moduleTit.AnalogInputs();
                        foreach (var input in analogs)
                        {
                            // Inactive analogs get no row, but all of them, active or not, go into
                            // iosAnalog.
                            if (input.Activity) SetCellsTit(row++, input, existCenters);
                            iosAnalog.Add(input);
                        }

                        foreach (var state in moduleTit.States())
                        {
                            if (state.Activity) SetCellsState(row++, state);
                        }

                        // The main file name is recorded in filenames; the centers file name below
                        // is not, because devs.0.csv refers only to main files.
                        var filenameTit = CreateFilename("m_ti_{0}.0.csv", moduleTit, filenames);
                        SaveFile(filenameTit, package);

                        //Задание межконтрольного времени начало                                        

                        SetHeaderCentersTit();
                        // The centers file always gets a header, but rows only for active inputs
                        // with at least one center entry. SaveFile still writes it when there are
                        // no rows.
                        SetCellsCentersTit(moduleTit, 1);
                        // With Devnum 5 this gives cm_ti_5.0.csv, which is "c" plus the main file
                        // name, the pairing ToModel expects.
                        var filenameCTit = CreateFilename("cm_ti_{0}.0.csv", moduleTit);
                        SaveFile(filenameCTit, package);
                        break;
                    case ModuleTS moduleTs:
                        var sins = moduleTs.InputsTS();
                        foreach (var input in sins)
                        {
                            if (input.Activity) SetCellsTs(row++, input);
                        }

                        foreach (var state in moduleTs.States())
                        {
                            if (state.Activity) SetCellsState(row++, state);
                        }

                        var filenameTs = CreateFilename("m_ts_{0}.0.csv", moduleTs, filenames);
                        SaveFile(filenameTs, package);

                        //Задание межконтрольного времени начало                    
                        SetHeaderCentersTsTu();
                        // Only TS inputs appear in a TS module's centers file.
                        SetCellsCentersTsTu<ModInputTS>(moduleTs, 1);
                        var filenameCTs = CreateFilename("cm_ts_{0}.0.csv", moduleTs);
                        SaveFile(filenameCTs, package);
                        break;
                    case ModuleTU moduleTu:
                        var inputs = moduleTu.InputsTS();
                        foreach (var input in inputs)
                        {
                            if (input.Activity) SetCellsTs(row++, input);
                        }

                        var outputs = moduleTu.OutputsTU();
                        foreach (var output in outputs)
                        {
                            if (output.Activity) SetCellsTu(row++, output, "4");
                        }

                        var states = moduleTu.StatesTU();
                        foreach (var state in states)
                        {
                            if (state.Activity) SetCellsTu(row++, state, NumtypeStateTU);
                        }

                        foreach (var state in moduleTu.States())
                        {
                            if (state.Activity) SetCellsState(row++, state);
                        }

                        var filenameTu = CreateFilename("m_tu_{0}.0.csv", moduleTu, filenames);
                        SaveFile(filenameTu, package);

                        //Задание межконтрольного времени начало                    
                        SetHeaderCentersTsTu();
                        // Outputs and TU states are written one after the other, and
                        // SetCellsCentersTsTu only writes pin and type cells for them.
                        row = SetCellsCentersTsTu<ModInputTS>(moduleTu, 1);
                        // Each call returns the next free row, so outputs follow inputs without
                        // gaps.
                        row = SetCellsCentersTsTu<ModOutputTU>(moduleTu, row);
                        SetCellsCentersTsTu<ModStateTU>(moduleTu, row);
                        var filenameCTu = CreateFilename("cm_tu_{0}.0.csv", moduleTu);
                        SaveFile(filenameCTu, package);
                        break;
                    case ModuleUSO moduleUso:
                        TitHeaderCsv();
                        var analogsUso = moduleUso.AnalogInputs();
                        foreach (var input in analogsUso)
                        {
                            if (input.Activity) SetCellsTit(row++, input, existCenters);
                            iosAnalog.Add(input);
                        }

                        var sinsUso = moduleUso.InputsTS();
                        foreach (var input in sinsUso)
                        {
                            if (input.Activity) SetCellsTs(row++, input);
                        }

                        var outputsUso = moduleUso.OutputsTU();
                        foreach (var output in outputsUso)
                        {
                            if (output.Activity) SetCellsTu(row++, output, "4");
                        }

                        var statesUso = moduleUso.StatesTU();
                        foreach (var state in statesUso)
                        {
                            if (state.Activity) SetCellsTu(row++, state, NumtypeStateTU);
                        }

                        foreach (var state in moduleUso.States())
                        {
                            if (state.Activity) SetCellsState(row++, state);
                        }

                        var filenameUso = CreateFilename("m_us_{0}.0.csv", moduleUso, filenames);
                        SaveFile(filenameUso, package);

                        //Задание межконтрольного времени начало                        
                        SetHeaderCentersTit();
                        // USO centers rows run analogs, then TS inputs, then TU outputs, then TU
                        // states, under the TIT header. That header has no Inverse columns, so TS
                        // center inversion has no matching header column here.
                        row = SetCellsCentersTit(moduleUso, 1);
                        row = SetCellsCentersTsTu<ModInputTS>(moduleUso, row);
                        row = SetCellsCentersTsTu<ModOutputTU>(moduleUso, row);
                        SetCellsCentersTsTu<ModStateTU>(moduleUso, row);
                        var filenameCUso = CreateFilename("cm_us_{0}.0.csv", moduleUso);
                        SaveFile(filenameCUso, package);
                        break;
                }
            }

            // --------------------------- devices ------------------

            _csv.Clear();
            // The buffer is cleared again because it still holds the last module's centers file.
            _csv.SetCellValue(0, "DevID", "I2");
            _csv.SetCellValue(0, "DevAdr", "U2");
            _csv.SetCellValue(0, "DevType", "I1");
            _csv.SetCellValue(0, "ComID", "U1");
            _csv.SetCellValue(0, "Title", "STR");
            _csv.SetCellValue(0, "DevFileParam", "STR");
            _csv.SetCellValue(0, "MaskCenters", "H1");
            _csv.SetCellValue(0, "MaskGroup", "H4");
            _csv.SetCellValue(0, "MaskTII", "H1");
            _csv.SetCellValue(0, "Virtual", "U1");

            // One row per module attached to a CAN interface. ComID is that interface's number,
            // which ToModel turns back into SelectInterface by adding 100.
            row = 1;
            // The controller's center mask is written for every device row, rather than each
            // module's own mask.
            var masktii = mp04.MaskCenters();
            foreach (var can in mp04.InterfacesCAN())
            {
                foreach (var agentModule in can.ChildrenOfType<AgentModule>())
                {
                    // Agents holding a device other than a ModuleBase are skipped.
                    if (!(agentModule.Device is ModuleBase)) continue;
                    var module = agentModule.Device as ModuleBase;
                    _csv.SetCellValue(row, "DevID", module.Devnum);
                    _csv.SetCellValue(row, "DevAdr", module.DeviceAddress);
                    _csv.SetCellValue(row, "DevType", module.StrNumType());
                    _csv.SetCellValue(row, "ComID", can.SelectInterface.Number());
                    // Two extensions are stripped: m_ti_5.0.csv becomes m_ti_5.0, then m_ti_5.
                    // AddFileExtension adds ".0.csv" back on read.
                    var filename = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileNameWithoutExtension(filenames[module]));
                    _csv.SetCellValue(row, "DevFileParam", filename);
                    _csv.SetCellValue(row, "MaskCenters", masktii.ToString("X"));
                    _csv.SetCellValue(row, "MaskGroup", "1");
                    _csv.SetCellValue(row, "MaskTII", "1");
                    _csv.SetCellValue(row, "Virtual", module.ManualData);
                    row++;
                }
            }

            // The controller's own input file gets a Sbor row with DevID 0 after the module rows,
            // only if that file was written.
            if (!string.IsNullOrWhiteSpace(filenameMp04))
            {
                _csv.SetCellValue(row, "DevID", "0");
                _csv.SetCellValue(row, "DevAdr", "0");
                _csv.SetCellValue(row, "DevType", (int)EOType.Sbor);
                _csv.SetCellValue(row, "ComID", "0");
                var filename = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileNameWithoutExtension(filenameMp04));
                _csv.SetCellValue(row, "DevFileParam", filename);
                _csv.SetCellValue(row, "MaskCenters", masktii.ToString("X"));
                _csv.SetCellValue(row, "MaskGroup", "1");
                _csv.SetCellValue(row, "MaskTII", "0");
            }

            // CreateFilename with no module returns the name unchanged.
            SaveFile(CreateFilename("devs.0.csv"), package);

            // --------------------------- channels ------------------

            _csv.Clear();
            _csv.SetCellValue(0, "ComID", "U1");
            _csv.SetCellValue(0, "ComType", "U1");
            _csv.SetCellValue(0, "ComNum", "U1");
            _csv.SetCellValue(0, "ComBaud", "U4");

            row = 1;
            // One row per CAN interface. ComID and ComNum both carry the interface number, which
            // ToModelCan reads as port 1 or 2.
            foreach (var item in mp04.InterfacesCAN())
            {
                var com = item.SelectInterface.Number().ToString();
                _csv.SetCellValue(row, "ComID", com);
                _csv.SetCellValue(row, "ComType", "3");
                _csv.SetCellValue(row, "ComNum", com);
                // Stored divided by 1000; ToModelCan multiplies by 1000 to restore it.
                _csv.SetCellValue(row, "ComBaud", item.Baudrate / 1000);
                row++;
            }

            SaveFile(CreateFilename("chans.0.csv"), package);

            return true;
        }

        /// <summary>
        /// Starts a TS/TU centers file. The header has Number, NumType and Inverse0 to Inverse7;
        /// SetCellsCentersTsTu also writes IzmPeriod columns, which have no header entry.
        /// </summary>
        private void SetHeaderCentersTsTu()
        {
            //Задание межконтрольного времени начало            
            _csv.Clear();
            _csv.SetCellValue(0, "Number", "I2");
            _csv.SetCellValue(0, nameof(DevState.NumType), "U1");
            SetCellsCenters("Inverse", "BIT", 0);
            //Задание межконтрольного времени конец
        }

        /// <summary>
        /// Writes one centers row for each active item of type T that has at least one center
        /// entry, starting at row. It returns the next free row so calls can be chained.
        /// </summary>
        private int SetCellsCentersTsTu<T>(ModuleBase device, int row)
            where T : InputOutputPU8<IO_CenterIED>
        {
            var ios = device.InputOutputs<T>();
            foreach (var input in ios)
            {
                if (!input.Activity) continue;
                var pumain = input.PUMain;
                // Items with no center entries get no row, so ToModel's centers readers leave them
                // out and clear their UniqueSets.
                if (!pumain.Any()) continue;
                _csv.SetCellValue(row, "Number", input.Pinnum);
                // The row type comes from the runtime class: ModStateTU is checked before
                // ModOutputTU.
                _csv.SetCellValue(row, "NumType", input is ModStateTU ? NumtypeStateTU : input is ModOutputTU ? "4" : "3");
                // Per-center cells are written only for TS inputs; output and state rows carry
                // just pin and type.
                if (input is ModInputTS)
                {
                    foreach (var pu in pumain)
                    {
                        if (!pu.Active) continue;
                        var index = pu.IndexCenter();
                        SetCellsCentersTsTu(pu, index, row);
                    }
                }

                row++;
            }

            return row;
        }

        /// <summary>
        /// Starts a TIT centers file. SetCellsCenters makes eight columns per setting, so the
        /// header has IzmPeriod0 to IzmPeriod7, Kf0 to Kf7, ApertVal0 to ApertVal7, and TH10 to
        /// TH47.
        /// </summary>
        private void SetHeaderCentersTit()
        {
            //Задание межконтрольного времени начало            
            _csv.Clear();
            _csv.SetCellValue(0, "Number", "I2");
            _csv.SetCellValue(0, nameof(DevState.NumType), "U1");
            SetCellsCenters("IzmPeriod", "U2", 0);
            SetCellsCenters("Kf", "R8", 0);
            SetCellsCenters("ApertVal", "R8", 0);

            // A base of 10 gives TH10 to TH17, which matches "TH1" plus a center index 0 to 7 in
            // SetCellsCentersTit.
            SetCellsCenters("TH", "R8", 10);
            SetCellsCenters("TH", "R8", 20);
            SetCellsCenters("TH", "R8", 30);
            SetCellsCenters("TH", "R8", 40);
            //Задание межконтрольного времени конец
        }

        /// <summary>
        /// Writes one row for each active analog input that has center entries, with per-center
        /// cells for the active entries only. It returns the next free row for chaining.
        /// </summary>
        private int SetCellsCentersTit(ModuleBase device, int row)
        {
            var ios = device.InputOutputs<ModInputTIT>();
            foreach (var input in ios)
            {
                if (!input.Activity) continue;
                var pumain = input.PUMain;
                if (!pumain.Any()) continue;
                _csv.SetCellValue(row, "Number", input.Pinnum);
                _csv.SetCellValue(row, nameof(DevState.NumType), "5");
                foreach (var pu in pumain)
                {
                    if (!pu.Active) continue;
                    var index = pu.IndexCenter();
                    SetCellsCentersTit(pu, index, row);
                }

                row++;
            }

            return row;
        }

        /// <summary>
        /// Reads a TIT device file, already in the buffer, into the module. Analog rows and
        /// telemetry string or message state rows are handled; other NumTypes are ignored.
        /// </summary>
        private void GetInfoTit(ModuleBase module, bool existCentersSets, InfoModule info, IList<Sensor> typeSensors)
        {
            var moduleTit = module as ModuleTIT;
            // The module polling period is zeroed before any row is applied.
            moduleTit.PollingPeriodTIT.Set(0);
            for (int i = 1; i <= _csv.CountRows(); i++)
            {
                var num = _csv.GetCellValue(i, "Number", 0);
                var type = _csv.GetCellValue<EOType>(i, nameof(DevState.NumType));
                switch (type)
                {
                    case EOType.TIT:
                        // Analogs use Number plus one, while states below are looked up by the raw
                        // Number.
                        var analog = moduleTit.AnalogInputByNumber(num + 1);
                        GetValueTit(analog, i, existCentersSets, typeSensors, module, info);
                        break;
                    case EOType.TelemetryStrings:
                    case EOType.TelemetryMessage:
                        // StateByNumber also receives the row type, since strings and messages are
                        // looked up by both number and type.
                        var state = module.StateByNumber(num, type);
                        GetValueIo(state, i, info);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads a TS device file, already in the buffer: TS input rows and telemetry state rows.
        /// </summary>
        private void GetInfoTs(ModuleBase module, bool existCentersSets, InfoModule info)
        {
            var moduleTs = module as ModuleTS;
            moduleTs.PollingPeriodTS.Set(0);
            for (int i = 1; i <= _csv.CountRows(); i++)
            {
                var num = _csv.GetCellValue(i, "Number", 0);
                var type = _csv.GetCellValue<EOType>(i, nameof(DevState.NumType));
                switch (type)
                {
                    case EOType.TS:
                        var input = moduleTs.InputsTSByNumber(num + 1);
                        GetValueTs(input, i, existCentersSets, info);
                        break;
                    case EOType.TelemetryStrings:
                    case EOType.TelemetryMessage:
                        var state = module.StateByNumber(num, type);
                        GetValueIo(state, i, info);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads a TU device file, already in the buffer: TS inputs, TU outputs, TU states and
        /// telemetry states. Both TU and TS polling periods are zeroed first.
        /// </summary>
        private void GetInfoTu(ModuleBase module, bool existCentersSets, InfoModule info)
        {
            var moduleTu = module as ModuleTU;
            moduleTu.PollingPeriodTU.Set(0);
            moduleTu.PollingPeriodTS.Set(0);
            for (int i = 1; i <= _csv.CountRows(); i++)
            {
                var num = _csv.GetCellValue(i, "Number", 0);
                var type = _csv.GetCellValue<EOType>(i, nameof(DevState.NumType));
                switch (type)
                {
                    case EOType.TS:
                        var input = moduleTu.InputsTSByNumber(num + 1);
                        GetValueTs(input, i, existCentersSets, info);
                        break;
                    case EOType.TU:
                        var output = moduleTu.OutputTUByNumber(num + 1);
                        GetValueTu(output, i, existCentersSets, info);
                        break;
                    case EOType.StateTU:
                        var stateTu = moduleTu.StateTUByNumber(num + 1);
                        GetValueTu(stateTu, i, existCentersSets, info);
                        break;
                    case EOType.TelemetryStrings:
                    case EOType.TelemetryMessage:
                        var state = module.StateByNumber(num, type);
                        GetValueIo(state, i, info);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads a USO device file, already in the buffer, which can mix every row kind. All three
        /// module polling periods are zeroed before the rows are applied.
        /// </summary>
        private void GetInfoUso(ModuleBase module, bool existCentersSets, InfoModule info, IList<Sensor> typeSensors)
        {
            var moduleUso = module as ModuleUSO;
            moduleUso.PollingPeriodTIT.Set(0);
            moduleUso.PollingPeriodTU.Set(0);
            moduleUso.PollingPeriodTS.Set(0);
            for (int i = 1; i <= _csv.CountRows(); i++)
            {
                var num = _csv.GetCellValue(i, "Number", 0);
                var type = _csv.GetCellValue<EOType>(i, nameof(DevState.NumType));
                switch (type)
                {
                    case EOType.TIT:
                        var analog = moduleUso.AnalogInputByNumber(num + 1);
                        GetValueTit(analog, i, existCentersSets, typeSensors, module, info);
                        break;
                    case EOType.TS:
                        var input = moduleUso.InputsTSByNumber(num + 1);
                        GetValueTs(input, i, existCentersSets, info);
                        break;
                    case EOType.TU:
                        var output = moduleUso.OutputTUByNumber(num + 1);
                        GetValueTu(output, i, existCentersSets, info);
                        break;
                    case EOType.StateTU:
                        var stateTu = moduleUso.StateTUByNumber(num + 1);
                        GetValueTu(stateTu, i, existCentersSets, info);
                        break;
                    case EOType.TelemetryStrings:
                    case EOType.TelemetryMessage:
                        var state = module.StateByNumber(num, type);
                        GetValueIo(state, i, info);
                        break;
                }
            }
        }

        /// <summary>
        /// Applies one analog row to an input, then attaches the matching sensor. A null input,
        /// from a Number with no analog, is ignored.
        /// </summary>
        private void GetValueTit(ModInputTIT io, int row, bool existCentersSets, IEnumerable<Sensor> typeSensors, ModuleBase module, InfoModule info)
        {
            if (io == null) return;
            var onLinux = io.Controller.OnLinux();
            GetValueIo(io, row, info);
            io.UniqueSets = existCentersSets;
            // A missing Prio defaults to 2 for analogs, unlike 0 for TS inputs and TU states. The
            // value is always stored through the QNX queue enum.
            io.PriorityQueue = (PriorityQueueQnx)_csv.GetCellValue(row, "Prio", 2);
            io.PeriodMeasure = _csv.GetCellValue(row, "IzmPeriod", 0);
            if (!onLinux)
                io.PeriodPollingTIT = GetPollPeriod(io.PeriodPollingTIT, _csv.GetCellValue(row, "PollPeriod", 1));
            // CKf is kept as text and CInverse as a number, with -1 when the cell is missing.
            io.CoefficientOPC = _csv.GetCellValue(row, "CKf", string.Empty, true);
            io.InversionOPC = _csv.GetCellValue(row, "CInverse", -1);

            EOType typeDevice = EOType.None;
            if (module is ModuleTIT) typeDevice = EOType.TIT;
            else if (module is ModuleUSO) typeDevice = EOType.USO;
            // The sensor is matched by device number, device type and the zero-based input index:
            // input 1 looks for index 0.
            var sensor = Sensor.FindSensor(typeSensors, module.Devnum, typeDevice, io.Number - 1);
            int xmax = 0;
            // The sensor type indexes SensorXRangeTit16. A missing sensor, or a type beyond the
            // table, leaves xmax at 0.
            if (sensor != null && (int)sensor.Type < SetsTMuf.SensorXRangeTit16.Length) xmax = SetsTMuf.SensorXRangeTit16[(int)sensor.Type].xmax;
            io.SetSensorInput(sensor, xmax);
        }

        /// <summary>
        /// Applies a TU state row: masks and memo, the polling period on non-Linux controllers, and
        /// a priority defaulting to 0.
        /// </summary>
        private void GetValueTu(ModStateTU io, int row, bool existCentersSets, InfoModule info)
        {
            if (io == null) return;
            var onLinux = io.Controller.OnLinux();
            GetValueIo(io, row, info);
            if (!onLinux) io.PeriodPolling = GetPollPeriod(io.PeriodPolling, _csv.GetCellValue(row, "PollPeriod", 1));
            io.PriorityQueue = (PriorityQueueQnx)_csv.GetCellValue(row, "Prio", 0);
        }

        /// <summary>
        /// Applies a TU output row. Only masks, memo and, on non-Linux controllers, the polling
        /// period are read.
        /// </summary>
        private void GetValueTu(ModOutputTU io, int row, bool existCentersSets, InfoModule info)
        {
            if (io == null) return;
            var onLinux = io.Controller.OnLinux();
            GetValueIo(io, row, info);
            if (!onLinux) io.PeriodPollingTU = GetPollPeriod(io.PeriodPollingTU, _csv.GetCellValue(row, "PollPeriod", 1));
        }

        /// <summary>
        /// Applies a TS input row, including priority, measuring period, inversion, the OPC
        /// inversion flag and, on non-Linux controllers, the polling period.
        /// </summary>
        private void GetValueTs(ModInputTS io, int row, bool existCentersSets, InfoModule info)
        {
            if (io == null) return;
            var onLinux = io.Controller.OnLinux();
            GetValueIo(io, row, info);
            io.UniqueSets = existCentersSets;
            io.PriorityQueue = (PriorityQueueQnx)_csv.GetCellValue(row, "Prio", 0);
            io.PeriodMeasure = _csv.GetCellValue(row, "IzmPeriod", 0);
            if (!onLinux)
                io.PeriodPollingTS = GetPollPeriod(io.PeriodPollingTS, _csv.GetCellValue(row, "PollPeriod", 1));
            // Any nonzero Inverse counts as inverted. A missing cell reads as 0, matching
            // SetCellsTs, which writes the cell only when set.
            io.Inversion = _csv.GetCellValue(row, "Inverse", 0) != 0;
            io.InversionOPC = _csv.GetCellValue(row, "CInverse", -1);
        }

        /// <summary>
        /// Reads the cells shared by every row kind. A null item is ignored, so callers may pass
        /// failed lookups straight in.
        /// </summary>
        private void GetValueIo(InputOutput io, int row, InfoModule info)
        {
            if (io == null) return;
            var comment = _csv.GetCellValue(row, "Memo", string.Empty);
            if (!string.IsNullOrEmpty(comment)) io.Description = comment;
            // Empty mask cells fall back to the device's masks from devs.0.csv.
            io.MaskCenters = _csv.GetMaskCenters(row, info.MaskCenters);
            io.MaskGroups = _csv.GetMaskGroups(row, info.MaskGroup);
        }

        /// <summary>
        /// Combines the item's current period with the file value. A positive current value keeps
        /// the smaller of the two: current 5 and cell 3 give 3. Zero or a negative value takes the
        /// cell as is.
        /// </summary>
        private int GetPollPeriod(int periodPolling, int getCellValue)
        {
            return periodPolling > 0 ? Math.Min(periodPolling, getCellValue) : getCellValue;
        }

        /// <summary>
        /// Builds a name from a format and the module's Devnum: "m_ts_{0}.0.csv" with Devnum 7
        /// gives m_ts_7.0.csv. The name is recorded when a dictionary is passed.
        /// </summary>
        private string CreateFilename(string format, ModuleBase module = null, IDictionary<ModuleBase, string> filenames = null)
        {
            // Without a module the format is returned as is, so it must contain no placeholder.
            var result = module != null ? string.Format(format, module.Devnum) : format;
            if (filenames != null && module != null) filenames[module] = result;
            return result;
        }

        /// <summary>
        /// Writes a telemetry state row. NumType is the state's own type code, and Number is its
        /// pin, which ToModel reads back without an offset.
        /// </summary>
        private void SetCellsState(int row, DevState input)
        {
            SetCellsIO(row, input, ((int)input.NumType).ToString());
            _csv.SetCellValue(row, "Number", input.Pinnum);
        }

        /// <summary>
        /// Writes one analog row. The convertMu argument makes TypeRange come from the sensor
        /// output range even when the input itself has no EU transformation.
        /// </summary>
        private void SetCellsTit(int row, ModInputTIT input, bool convertMu)
        {
            if (input == null) return;
            var onLinux = input.Controller.OnLinux();
            SetCellsIO(row, input, "5");
            _csv.SetCellValue(row, "IzmPeriod", input.PeriodMeasure);
            if (!onLinux) _csv.SetCellValue(row, "PollPeriod", input.PeriodPollingTIT);
            _csv.SetCellValue(row, "Prio", (int)input.PriorityQueue);
            _csv.SetCellValue(row, "Kf", input.Coefficient.ToStringCsv());
            _csv.SetCellValue(row, "ValueMin", input.MinimumInput.ToStringCsv());
            _csv.SetCellValue(row, "ValueMax", input.MaximumInput.ToStringCsv());
            var range = input.OutputRangeOfSensor;
            SetCellsSensor(row, input.Inaccuracy, range, SetsTMuf.SensorXRangeTit16);
            // In range mode TypeRange is the range's integer value plus 2. Otherwise it is 1 for a
            // coefficient other than 1 and 0 for exactly 1.
            if (convertMu || input.TransformationEU)
                _csv.SetCellValue(row, "TypeRange", (int)range + 2);
            else
                _csv.SetCellValue(row, "TypeRange", input.Coefficient != 1 ? "1" : "0");
            // Each threshold column is written only when assigned, so unassigned thresholds stay
            // empty.
            if (input.Properties.Threshold1.Assigned) _csv.SetCellValue(row, "CTH1", input.Threshold1.ToStringCsv());
            if (input.Properties.Threshold2.Assigned) _csv.SetCellValue(row, "CTH2", input.Threshold2.ToStringCsv());
            if (input.Properties.Threshold3.Assigned) _csv.SetCellValue(row, "CTH3", input.Threshold3.ToStringCsv());
            if (input.Properties.Threshold4.Assigned) _csv.SetCellValue(row, "CTH4", input.Threshold4.ToStringCsv());
            SetCellsOPC(row, input.InversionOPC, input.CoefficientOPC);
        }

        /// <summary>
        /// Writes one TS input row. The polling period is written only on non-Linux controllers,
        /// mirroring GetValueTs, which reads it only there.
        /// </summary>
        private void SetCellsTs(int row, ModInputTS input)
        {
            if (input == null) return;
            var onLinux = input.Controller.OnLinux();
            SetCellsIO(row, input, "3");
            _csv.SetCellValue(row, "IzmPeriod", input.PeriodMeasure);
            if (!onLinux) _csv.SetCellValue(row, "PollPeriod", input.PeriodPollingTS);
            _csv.SetCellValue(row, "Prio", (int)input.PriorityQueue);
            // Inverse is written only when set; false is left empty, which reads back as 0.
            if (input.Inversion) _csv.SetCellValue(row, "Inverse", "1");
            SetCellsOPC(row, input.InversionOPC, null);
        }

        /// <summary>
        /// Writes a TU output row under the caller's NumType. Prio is always written as 1.
        /// </summary>
        private void SetCellsTu(int row, ModOutputTU input, string numType)
        {
            if (input == null) return;
            var onLinux = input.Controller.OnLinux();
            SetCellsIO(row, input, numType);
            if (!onLinux) _csv.SetCellValue(row, "PollPeriod", input.PeriodPollingTU);
            // GetValueTu for outputs reads no Prio, so this value is not read back into the model.
            _csv.SetCellValue(row, "Prio", 1);
        }

        /// <summary>
        /// Writes a TU state row with the state's own priority, which GetValueTu for states reads
        /// back.
        /// </summary>
        private void SetCellsTu(int row, ModStateTU input, string numType)
        {
            if (input == null) return;
            var onLinux = input.Controller.OnLinux();
            SetCellsIO(row, input, numType);
            if (!onLinux)
                _csv.SetCellValue(row, "PollPeriod", input.PeriodPolling);
            _csv.SetCellValue(row, "Prio", (int)input.PriorityQueue);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Inverse of the two-step extension stripping in FromModel: m_ti_5 becomes m_ti_5.0.csv.
        /// </summary>
        private static string AddFileExtension(string filename) => $"{filename}.0.csv";

        /// <summary>
        /// Writes one center entry's settings into columns suffixed by its center index. With index
        /// 3 these are IzmPeriod3, Kf3, ApertVal3 and TH13 to TH43.
        /// </summary>
        private void SetCellsCentersTit(CenterInputTIT pu, int center, int row)
        {
            var properties = pu.Properties;
            _csv.SetCellValue(row, "IzmPeriod" + center, pu.PeriodMeasure);
            _csv.SetCellValue(row, "Kf" + center, pu.Coefficient.ToStringCsv());
            _csv.SetCellValue(row, "ApertVal" + center, pu.Deviation.ToStringCsv());
            if (properties.Threshold1.Assigned) _csv.SetCellValue(row, "TH1" + center, pu.Threshold1.ToStringCsv());
            if (properties.Threshold2.Assigned) _csv.SetCellValue(row, "TH2" + center, pu.Threshold2.ToStringCsv());
            if (properties.Threshold3.Assigned) _csv.SetCellValue(row, "TH3" + center, pu.Threshold3.ToStringCsv());
            if (properties.Threshold4.Assigned) _csv.SetCellValue(row, "TH4" + center, pu.Threshold4.ToStringCsv());
        }

        /// <summary>
        /// Writes one TS center entry as Inverse and IzmPeriod columns with the center's index.
        /// </summary>
        private void SetCellsCentersTsTu(IO_CenterIED pu, int center, int row)
        {
            _csv.SetCellValue(row, "Inverse" + center, pu.Inversion ? "1" : "0");
            _csv.SetCellValue(row, "IzmPeriod" + center, pu.PeriodMeasure);
        }

        /// <summary>
        /// Adds eight header columns named val followed by num, num+1, up to num+7, all with the
        /// same type code.
        /// </summary>
        private void SetCellsCenters(string val, string type, int num)
        {
            for (int i = 0; i <= 7; i++)
            {
                // Only row 0 is written, so this shapes the header and nothing else.
                _csv.SetCellValue(0, val + num, type);
                num++;
            }
        }
        /// <summary>
        /// Applies TIT centers rows, already in the buffer, to the module's analogs. Each analog
        /// found is removed from iosNotUniqueSets so ToModel keeps its UniqueSets flag.
        /// </summary>
        private void GetInfoCentersTit(ModuleBase module, List<InputOutput> iosNotUniqueSets)
        {
            var moduleTit = module as ModuleTIT;
            for (int i = 1; i <= _csv.CountRows(); i++)
            {
                var num = _csv.GetCellValue(i, "Number", 0);
                var type = _csv.GetCellValue<EOType>(i, nameof(DevState.NumType));
                if (type == EOType.TIT)
                {
                    var analog = moduleTit.AnalogInputByNumber(num + 1);
                    GetValuesCentersTit(analog, i);
                    // A null analog from an unknown Number is passed to Remove, which then removes
                    // nothing.
                    iosNotUniqueSets.Remove(analog);
                }
            }
        }

        private void GetInfoCentersTs(ModuleBase module, List<InputOutput> iosNotUniqueSets)
        {
            var moduleTs = module as ModuleTS;
            for (int i = 1; i <= _csv.CountRows(); i++)
            {
                var num = _csv.GetCellValue(i, "Number", 0);
                var type = _csv.GetCellValue<EOType>(i, nameof(DevState.NumType));
                if (type == EOType.TS)
                {
                    var input = moduleTs.InputsTSByNumber(num + 1);
                    GetValuesCentersTs(input, i);
                    iosNotUniqueSets.Remove(input);
                }
            }
        }

        /// <summary>
        /// Only TS rows are applied for a TU module; output and state rows in the centers file are
        /// ignored.
        /// </summary>
        private void GetInfoCentersTu(ModuleBase module, List<InputOutput> iosNotUniqueSets)
        {
            var moduleTu = module as ModuleTU;
            for (int i = 1; i <= _csv.CountRows(); i++)
            {
                var num = _csv.GetCellValue(i, "Number", 0);
                var type = _csv.GetCellValue<EOType>(i, nameof(DevState.NumType));
                if (type == EOType.TS)
                {
                    var input = moduleTu.InputsTSByNumber(num + 1);
                    GetValuesCentersTs(input, i);
                    iosNotUniqueSets.Remove(input);
                }
            }
        }

        /// <summary>
        /// USO centers files can hold both TS and TIT rows; each kind goes to its own reader.
        /// </summary>
        private void GetInfoCentersUso(ModuleBase module, List<InputOutput> iosNotUniqueSets)
        {
            var moduleUso = module as ModuleUSO;
            for (int i = 1; i <= _csv.CountRows(); i++)
            {
                var num = _csv.GetCellValue(i, "Number", 0);
                var type = _csv.GetCellValue<EOType>(i, nameof(DevState.NumType));
                if (type == EOType.TS)
                {
                    var input = moduleUso.InputsTSByNumber(num + 1);
                    GetValuesCentersTs(input, i);
                    iosNotUniqueSets.Remove(input);
                }
                else if (type == EOType.TIT)
                {
                    var input = moduleUso.AnalogInputByNumber(num + 1);
                    GetValuesCentersTit(input, i);
                    iosNotUniqueSets.Remove(input);
                }
            }
        }

        /// <summary>
        /// Marks the input as having per-center settings, then fills every center entry, active or
        /// not, from the cells with its index.
        /// </summary>
        private void GetValuesCentersTs(InputOutputPU8<IO_CenterIED> input, int row)
        {
            if (input == null) return;
            input.UniqueSets = true;
            foreach (var pu in input.PUMain)
            {
                var index = pu.IndexCenter();
                // Missing cells give 0, so a center with no columns gets period 0 and no
                // inversion.
                pu.PeriodMeasure = _csv.GetCellValue(row, "IzmPeriod" + index, 0);
                pu.Inversion = _csv.GetCellValue(row, "Inverse" + index, 0) != 0;
            }
        }

        /// <summary>
        /// Marks the analog as having per-center settings and fills every center entry from the
        /// columns with its index.
        /// </summary>
        private void GetValuesCentersTit(ModInputTIT tit, int row)
        {
            if (tit == null) return;
            tit.UniqueSets = true;
            foreach (var pu in tit.PUMain)
            {
                var index = pu.IndexCenter();
                pu.PeriodMeasure = _csv.GetCellValue(row, "IzmPeriod" + index, 0);
                // A missing Kf cell gives 1 and a missing ApertVal cell gives 0, the neutral
                // values for coefficient and deviation.
                pu.Coefficient = _csv.GetCellValue(row, "Kf" + index, 1d);
                pu.Deviation = _csv.GetCellValue(row, "ApertVal" + index, 0d);
                //Centers
                pu.Properties.Threshold1.GetDoubleOrNull(_csv.GetCellValue(row, "TH1" + index, string.Empty));
                pu.Properties.Threshold2.GetDoubleOrNull(_csv.GetCellValue(row, "TH2" + index, string.Empty));
                pu.Properties.Threshold3.GetDoubleOrNull(_csv.GetCellValue(row, "TH3" + index, string.Empty));
                pu.Properties.Threshold4.GetDoubleOrNull(_csv.GetCellValue(row, "TH4" + index, string.Empty));
            }
        }

        #endregion
    }
}
