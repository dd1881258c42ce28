/*
 * Reads and writes an INI configuration that binds DTU commands to their off and on command
 * sources and assigns command addresses in a controller model. ToModelAddressing reads it from
 * bytes on Linux controllers, and ToModel reads it from dir/TM/ieccfg.ini when IsNewQnxVersion14
 * holds. Both walk the TU_<address> sections, find or create the matching DTU, link its sources
 * and activate it. Module and subblock DTUs no section bound are then deactivated, and
 * Device-owned DTUs no IED section bound are deleted. The MAIN section carries TU address
 * overrides and the TI meter address; on the byte path MainSectionLoaded first turns its numeric
 * entries into a map from default to real address, which feeds the addressing tables. FromModel
 * builds the same layout back from the model, and GetDataFromModel or the dir overload turn it
 * into bytes or a saved file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Grid;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.Strings;
using ObjId = Melnoro.IKPBasis.ObjId;

namespace Melnoro.CfgFiles.IeccfgIni
{
    /// <summary>
    /// Класс, который отвечает за чтение и формирование файла конфигурации < ieccfg.ini >
    /// </summary>
    public class IeccfgIni
    {
        /// <summary>
        /// Prefix of command sections; GetSectionAddress reads the DTU command address from the
        /// text after its underscore.
        /// </summary>
        private const string PrefixSection = "TU_";

        /// <summary>
        /// Section that holds TU address overrides and the TI meter address.
        /// </summary>
        private const string MainSection = "MAIN";

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Applies ini bytes to the model and to the addressing tables. Each TU_ section yields a
        /// DTU bound to its off source (key 0) and on source (key 1). The DTU, off and on commands
        /// then go into every non-default addressing table.
        /// </summary>
        public Boolean ToModelAddressing(Controller kp, Byte[] ieccfgConfigData)
        {
            // Stays false on every path that reaches the final return; the path that processes the
            // ini returns true directly.
            var isLoad = false;
            this._logger.Trace("Начало обработки данных конфигурации ieccfg.ini для таблиц адресации");
            // Only Linux controllers read the configuration here; for others the method returns
            // false without touching the model.
            if (kp.OnLinux())
            {
                var ini = new IniWrapper(ieccfgConfigData, IniWrapper.TypeSort.ByValueString);
                if (!ini.IsEmpty())
                {
                    // The model's inputs and outputs are taken once. DTUs created inside the loop
                    // are not added to this array, so the final table pass below does not see
                    // them.
                    var ios = kp.TotalInputOutputs().ToArray();
                    var iosTuDtu = ios.OfType<IuOutputTU>().ToArray();
                    var dtus = ios.OfType<IOutputDtu>().ToArray();
                    // Starts as every DTU, and IED sections remove the DTU they bind. Whatever
                    // remains is deleted after the loop when its parent is a Device.
                    var dtusFree = dtus.ToList();
                    // Module and subblock DTUs. TM sections remove the ones they bind, and the
                    // rest are deactivated after the loop rather than deleted.
                    var dtusDelete = ios.Where(o => o is ModOutputDTU || o is SubOutputDTU).Cast<IOutputDtu>().ToList();

                    Dictionary<TOI, int> tuAddressesBeforeImport;
                    Dictionary<Int32, Int32> tuBaseAddressesBeforeImport;
                    // MAIN overrides are collected before the section loop, so the off and on
                    // addresses of any TU_ section can be translated whatever order the sections
                    // come in. For a non-null ini the result is true even when MAIN is absent.
                    var parsedMain = MainSectionLoaded(kp, ini, out tuAddressesBeforeImport, out tuBaseAddressesBeforeImport);

                    foreach (var section in ini.Sections())
                    {
                        // MAIN is applied in place (TU addresses and the TI meter) and then
                        // skipped as a command section; any other name falls through.
                        if (MainSectionParse(kp, ini, section))
                        {
                            continue;
                        }
                        if (!section.StartsWith(PrefixSection))
                        {
                            continue;
                        }

                        // The DTU command address comes from the section name, e.g. TU_120 gives
                        // 120. A name with no number after the underscore gives 0 and is skipped.
                        int adrCommandNormal = this.GetSectionAddress(section);
                        if (adrCommandNormal <= 0)
                        {
                            continue;
                        }

                        uint? adrCommandOffReal = null;
                        // Key 0 is the off source. A value that is neither a plain number nor a
                        // convertible dotted object id leaves Ioa 0 and Toi null, and the whole
                        // section is dropped; key 1 below follows the same rule.
                        var adrOff = ParseAdr(ini.ReadValue(section, "0", "0"));
                        if (adrOff.Ioa == 0 && adrOff.Toi == null)
                        {
                            continue;
                        }

                        uint? adrCommandOnReal = null;
                        var adrOn = ParseAdr(ini.ReadValue(section, "1", "0"));
                        if (adrOn.Ioa == 0 && adrOn.Toi == null)
                        {
                            continue;
                        }


                        // Maps a source's configured address to the real one recorded in MAIN. For
                        // example, MAIN 305=410 with key 0=305 puts the off command into the
                        // tables as 410. A source given as an object id has Ioa 0 and finds an
                        // entry only if MAIN maps 0.
                        if (parsedMain)
                        {
                            var num = 0;
                            if (tuBaseAddressesBeforeImport.TryGetValue(adrOff.Ioa, out num))
                            {
                                adrCommandOffReal = (uint)num;
                            }
                            var num1 = 0;
                            if (tuBaseAddressesBeforeImport.TryGetValue(adrOn.Ioa, out num1))
                            {
                                adrCommandOnReal = (uint)num1;
                            }
                        }

                        // obj names the DTU by object id. A missing or unconvertible value gives a
                        // null toi.
                        var objName = ini.ReadValue(section, "obj", String.Empty);
                        var toi = TObjId.ConvertToToi(objName);

                        IOutputDtu iodtu = null;
                        IuOutputDTU newIoDtu = null;
                        IOutputTu normalTuOn = null;
                        IOutputTu normalTuOff = null;

                        // The DTU is looked up by its command object id.
                        if (toi != null)
                        {
                            iodtu = dtus.FirstOrDefault(o => o.GetToiCommand().Equals(toi));
                        }

                        var adr = 0;
                        if (iodtu == null && int.TryParse(section, out adr))
                        {
                            iodtu = dtus.FirstOrDefault(o => o.Self.GetIoaCommandDefault(-1) == adr);
                        }

                        // The owning task picks the branch. IED DTUs are bound to IU TU outputs,
                        // and module or subblock DTUs to their own base sources. Any other task,
                        // or no object id at all (cast -1), binds nothing; a found DTU still
                        // reaches the table pass.
                        ETask module;
                        if (iodtu != null)
                        {
                            var toiModule = iodtu.GetToiCommand();
                            module = (toiModule == null) ? (ETask)(-1) : toiModule.Module.TObjId_Task();
                        }
                        else
                        {
                            var toiModule = toi;
                            module = (toiModule == null) ? (ETask)(-1) : toiModule.Module.TObjId_Task();
                        }


                        #region IU

                        if (module == ETask.IED)
                        {
                            // Among IU TU outputs that match the on address, a single match is
                            // taken as is. With several, the first active one wins, and none is
                            // chosen if none is active. The off source is chosen the same way.
                            var iosTuOn = iosTuDtu
                                .Where(o => MatchesAdr(o, adrOn))
                                .ToArray();
                            IuOutputTU on = iosTuOn.FirstOrDefault(o => iosTuOn.Count() <= 1 || o.Activity);
                            var iosTuOff = iosTuDtu
                                .Where(o => MatchesAdr(o, adrOff))
                                .ToArray();
                            IuOutputTU off = iosTuOff.FirstOrDefault(o => iosTuOff.Count() <= 1 || o.Activity);

                            // Both sources must exist and share the same parent Device, because
                            // the DTU is created under that device.
                            if (on == null || off == null || !(on.Parent is Device) || on.Parent != off.Parent)
                            {
                                continue; // не совпадают источники
                            }

                            normalTuOff = off;
                            normalTuOn = on;

                            var mDevice = on.Parent as Device;

                            // если dtu пуст и присутствует описание toi
                            if (iodtu == null && toi != null)
                            {
                                // A DTU named in obj but missing from the model is created under
                                // the sources' device. Its Number is Pinnum + 1, e.g. Pinnum 0
                                // gives 1.
                                newIoDtu = kp.Config.AddIuOutputDTU(mDevice);

                                newIoDtu.Number = toi.Pinnum + 1;
                                mDevice.Children.Add(newIoDtu);

                                iodtu = newIoDtu;
                            }

                            // A DTU found by its object id may be of a kind other than
                            // IuOutputDTU; such a section is skipped.
                            var dtu = ((iodtu != null ? iodtu.Self : null)) as IuOutputDTU;
                            if (dtu == null)
                            {
                                continue; // не совпадают источники
                            }


                            // параметры в dtu
                            dtu.Activity = true;
                            // Removing it from dtusFree keeps it from being deleted after the
                            // loop.
                            dtusFree.Remove(dtu);
                            dtu.IoaCommand = adrCommandNormal;
                            // normalTuOn and normalTuOff keep these sources for the table pass
                            // below.
                            if (normalTuOn != null)
                            {
                                var lead = normalTuOn as IuOutputTU;
                                if (lead != null)
                                {
                                    dtu.SourceOn = lead;
                                }
                            }
                            if (normalTuOff != null)
                            {
                                var lag = normalTuOff as IuOutputTU;
                                if (lag != null)
                                {
                                    dtu.SourceOff = lag;
                                }
                            }

                        }
                        #endregion
                        #region TM
                        else if (module == ETask.Subbloc || module == ETask.Module)
                        {
                            // Module and subblock DTUs are never created here, so a section whose
                            // DTU is absent is ignored.
                            if (iodtu == null)
                            {
                                continue;
                            }

                            iodtu.Activity = true;
                            // Keeps this DTU active when unclaimed DTUs are deactivated after the
                            // loop.
                            dtusDelete.Remove(iodtu);
                            iodtu.IoaCommand = adrCommandNormal;
                            // Sources are chosen only among the DTU's own base sources. If none
                            // matches, the previous BaseSourceOn or BaseSourceOff is left
                            // unchanged.
                            normalTuOn = iodtu.BaseSources.FirstOrDefault(o => MatchesAdr(o, adrOn));
                            normalTuOff = iodtu.BaseSources.FirstOrDefault(o => MatchesAdr(o, adrOff));

                            if (normalTuOn != null)
                            {
                                iodtu.BaseSourceOn = normalTuOn;
                            }

                            if (normalTuOff != null)
                            {
                                iodtu.BaseSourceOff = normalTuOff;
                            }

                        }
                        #endregion

                        // Each table except the default one gets three command entries: the DTU at
                        // its section address, and the off and on sources. A source uses its
                        // MAIN-translated address, or else its ini address. A source given by
                        // object id and not translated therefore gets address 0.
                        if (iodtu != null && !kp.Addressing.Tables.IsNullOrEmpty())
                        {
                            foreach (var address in kp.Addressing.Tables)
                            {
                                if (address.IsDefaultTable)
                                {
                                    continue;
                                }
                                var addDTU = address.AddIOCommand(iodtu != null ? iodtu.Self : null);
                                if (addDTU != null)
                                {
                                    addDTU.AddressObjInf = (uint)adrCommandNormal;
                                }

                                var addLag = address.AddIOCommand(normalTuOff != null ? normalTuOff.Self : null);
                                if (addLag != null)
                                {
                                    addLag.AddressObjInf = (uint)(adrCommandOffReal.HasValue ? (int)adrCommandOffReal.Value : adrOff.Ioa);
                                }

                                var addLead = address.AddIOCommand(normalTuOn != null ? normalTuOn.Self : null);
                                if (addLead != null)
                                {
                                    addLead.AddressObjInf = (uint)(adrCommandOnReal.HasValue ? (int)adrCommandOnReal.Value : adrOn.Ioa);
                                }
                            }
                        }
                    }


                    // Module and subblock DTUs that no TM section bound are switched off but stay
                    // in the model.
                    foreach (var dt in dtusDelete)
                    {
                        dt.Activity = false;
                    }
                    // DTUs that no IED section bound are removed from the config when their parent
                    // is a Device. DTUs with another parent are kept.
                    foreach (var dt in dtusFree)
                    {
                        var mDevice = dt.Self.Parent as Device;
                        if (mDevice != null)
                        {
                            kp.Config.DeleteIuOutputDTU(dt.Self.Object, mDevice);
                        }
                    }

                    // Writes each TU's current command address, including addresses just set from
                    // MAIN, into the non-default tables. This runs after the section loop, so
                    // MAIN's position in the file does not matter.
                    var iosTu = ios.OfType<IOutputTu>().ToArray();
                    // запись адресов ТУ в таблицы адресации
                    if (!iosTu.IsNullOrEmpty())
                    {
                        foreach (var io in iosTu)
                        {
                            // An inactive TU is skipped only when it carries a non-zero address;
                            // an inactive TU with address 0 is still written, with 0.
                            if (!io.Activity && io.IoaCommand != 0)
                            {
                                continue;
                            }
                            if (!kp.Addressing.Tables.IsNullOrEmpty())
                            {
                                foreach (var address in kp.Addressing.Tables)
                                {
                                    if (address.IsDefaultTable)
                                    {
                                        continue;
                                    }
                                    var addDTU = address.AddIOCommand(io != null ? io.Self : null);
                                    if (addDTU != null)
                                    {
                                        addDTU.AddressObjInf = (uint)io.IoaCommand;
                                    }
                                }
                            }
                        }
                    }

                    // Reached whenever the ini had content, however many sections applied.
                    return true;

                }
            }
            return isLoad;
        }

        /// <summary>
        /// Runs the same binding pass as ToModelAddressing, but reads dir/TM/ieccfg.ini and does no
        /// MAIN address translation or addressing-table updates. Returns false when the version
        /// check fails, the file is missing or it does not load; otherwise returns true after
        /// processing.
        /// </summary>
        public Boolean ToModel(Controller kp, String dir)
        {
            if (kp.IsNewQnxVersion14())
            {
                var fileName = ExtensionsPath.CombineWin(dir, "/TM/ieccfg.ini");
                if (File.Exists(fileName))
                {
                    var ini = new IniWrapper(fileName, IniWrapper.TypeSort.ByValueString);
                    if (ini.LoadFile())
                    {
                        // Старт
                        var ios = kp.TotalInputOutputs().ToArray();
                        var iosTuDtu = ios.OfType<IuOutputTU>().ToArray();
                        var dtus = ios.OfType<IOutputDtu>().ToArray();
                        var dtusFree = dtus.ToList();
                        var dtusDelete = ios.Where(o => o is ModOutputDTU || o is SubOutputDTU).Cast<IOutputDtu>().ToList();

                        // MAIN is applied by MainSectionParse here as well, so TU addresses and
                        // the TI meter are set from the file.
                        foreach (var section in ini.Sections())
                        {
                            if (MainSectionParse(kp, ini, section))
                            {
                                continue;
                            }
                            if (!section.StartsWith(PrefixSection))
                            {
                                continue;
                            }

                            int adrCommandNormal = this.GetSectionAddress(section);
                            if (adrCommandNormal <= 0)
                            {
                                continue;
                            }

                            var adrOff = ParseAdr(ini.ReadValue(section, "0", "0"));
                            if (adrOff.Ioa == 0 && adrOff.Toi == null)
                            {
                                continue;
                            }
                            var adrOn = ParseAdr(ini.ReadValue(section, "1", "0"));
                            if (adrOn.Ioa == 0 && adrOn.Toi == null)
                            {
                                continue;
                            }

                            var objName = ini.ReadValue(section, "obj", String.Empty);
                            var toi = TObjId.ConvertToToi(objName);

                            IOutputDtu iodtu = null;
                            IuOutputDTU newIoDtu = null;
                            IOutputTu normalOn = null;
                            IOutputTu normalOff = null;

                            #region Search IODTU
                            if (toi != null)
                            {
                                iodtu = dtus.FirstOrDefault(o => o.GetToiCommand().Equals(toi));
                            }

                            var adr = 0;
                            if (iodtu == null && int.TryParse(section, out adr))
                            {
                                iodtu = dtus.FirstOrDefault(o => o.Self.GetIoaCommandDefault(-1) == adr);
                            }
                            #endregion

                            ETask module;
                            if (iodtu != null)
                            {
                                var toiModule = iodtu.GetToiCommand();
                                module = (toiModule == null) ? (ETask)(-1) : toiModule.Module.TObjId_Task();
                            }
                            else
                            {
                                var toiModule = toi;
                                module = (toiModule == null) ? (ETask)(-1) : toiModule.Module.TObjId_Task();
                            }

                            #region IU
                            if (module == ETask.IED)
                            {
                                // MatchesAdrOnLoad applies the same test as MatchesAdr. The
                                // selection rule is unchanged: a lone match, or else the first
                                // active one.
                                var iosTuOn = iosTuDtu
                                    .Where(o => MatchesAdrOnLoad(o, adrOn))
                                    .ToArray();
                                IuOutputTU on = iosTuOn.FirstOrDefault(o => iosTuOn.Count() <= 1 || o.Activity);
                                var iosTuOff = iosTuDtu
                                    .Where(o => MatchesAdrOnLoad(o, adrOff))
                                    .ToArray();
                                IuOutputTU off = iosTuOff.FirstOrDefault(o => iosTuOff.Count() <= 1 || o.Activity);

                                if (on == null || off == null || !(on.Parent is Device) || on.Parent != off.Parent)
                                {
                                    continue; // не совпадают источники
                                }

                                var mDevice = on.Parent as Device;

                                // если dtu пуст и присутствует описание toi
                                if (iodtu == null && toi != null)
                                {
                                    // As on the byte path, a DTU named in obj but missing is
                                    // created under the sources' device with Number = Pinnum + 1.
                                    newIoDtu = kp.Config.AddIuOutputDTU(mDevice);

                                    newIoDtu.Number = toi.Pinnum + 1;
                                    mDevice.Children.Add(newIoDtu);

                                    iodtu = newIoDtu;
                                }

                                var dtu = ((iodtu != null ? iodtu.Self : null)) as IuOutputDTU;
                                if (dtu == null)
                                {
                                    continue; // не совпадают источники
                                }


                                // параметры в dtu
                                dtu.Activity = true;
                                dtusFree.Remove(dtu);
                                dtu.IoaCommand = adrCommandNormal;

                                // on and off are non-null here after the check above, so both
                                // sources are always assigned.
                                if (on != null)
                                {
                                    var lead = on;
                                    dtu.SourceOn = lead;
                                }
                                if (off != null)
                                {
                                    var lag = off;
                                    dtu.SourceOff = lag;
                                }
                            }
                            #endregion
                            #region TM
                            else if (module == ETask.Subbloc || module == ETask.Module)
                            {
                                if (iodtu == null)
                                {
                                    continue;
                                }

                                iodtu.Activity = true;
                                // Removing it here spares it from the deactivation pass after the
                                // loop.
                                dtusDelete.Remove(iodtu);
                                iodtu.IoaCommand = adrCommandNormal;
                                // If no base source matches, the current BaseSourceOn or
                                // BaseSourceOff is kept.
                                normalOn = iodtu.BaseSources.FirstOrDefault(o => MatchesAdrOnLoad(o, adrOn));
                                normalOff = iodtu.BaseSources.FirstOrDefault(o => MatchesAdrOnLoad(o, adrOff));

                                if (normalOn != null)
                                {
                                    iodtu.BaseSourceOn = normalOn;
                                }

                                if (normalOff != null)
                                {
                                    iodtu.BaseSourceOff = normalOff;
                                }
                            }
                            #endregion
                        }

                        // сброс неиспользованнных ДТУ
                        foreach (var dt in dtusDelete)
                        {
                            // Module and subblock DTUs that no TM section named lose Activity but
                            // are not deleted.
                            dt.Activity = false;
                        }

                        // удалиение неиспользованнных ДТУ
                        foreach (var dt in dtusFree)
                        {
                            // DTUs that no IED section bound are deleted when their parent is a
                            // Device.
                            var mDevice = dt.Self.Parent as Device;
                            if (mDevice != null)
                            {
                                kp.Config.DeleteIuOutputDTU(dt.Self.Object, mDevice);
                            }
                        }

                        // Returns true once the file loaded, whether or not any section matched.
                        return true;
                    }
                }
            }
            return false;
        }

        #region Support

        /// <summary>
        /// One parsed source entry of a TU_ section; Ioa 0 with Toi null means no usable source.
        /// </summary>
        struct InfoAdr
        {
            /// <summary>
            /// Raw ini value as read.
            /// </summary>
            internal String Source;

            /// <summary>
            /// Numeric address when the value has no dot; 0 otherwise or when it does not parse.
            /// </summary>
            internal Int32 Ioa;

            /// <summary>
            /// Object id when the value has one or five dots and converts; null otherwise.
            /// </summary>
            internal TOI Toi;

            /// <summary>
            /// Number after '|', or 0 when it is absent or does not fit a byte.
            /// </summary>
            internal Byte Idt;
        }

        /// <summary>
        /// A TU matches by command object id when the entry has one. Otherwise it matches by its
        /// default command address, which is read with -1 as the fallback value.
        /// </summary>
        static bool MatchesAdr(IOutputTu tu, InfoAdr info)
        {
            if (info.Toi != null)
            {
                return tu.GetToiCommand().Equals(info.Toi);
            }
            return tu.Self.GetIoaCommandDefault(-1) == info.Ioa;
        }
        /// <summary>
        /// Same test as MatchesAdr; ToModel uses this one.
        /// </summary>
        static bool MatchesAdrOnLoad(IOutputTu tu, InfoAdr info)
        {
            if (info.Toi != null)
            {
                return tu.GetToiCommand().Equals(info.Toi);
            }
            return tu.Self.GetIoaCommandDefault(-1) == info.Ioa;
        }

        /// <summary>
        /// Splits a source value such as 1234|3 into Ioa 1234 and Idt 3. The part before '|' is
        /// read as a number when it has no dot, or converted to an object id when it has one or
        /// five dots. Any other shape returns Ioa 0 and Toi null, which callers treat as no source.
        /// </summary>
        private InfoAdr ParseAdr(String adr)
        {
            var result = new InfoAdr
            {
                Source = adr,
                Ioa = 0
            };

            var args = adr.Split(new Char[] { '|' });
            if (args.Length >= 2)
            {
                // Idt is kept only if the second part fits a byte; for example, 300 gives 0.
                if (!Byte.TryParse(args[1], out result.Idt))
                {
                    result.Idt = 0;
                }
            }

            var sod = args[0].Split(new Char[] { '.' });
            switch (sod.Length)
            {
                case 1:
                    // A failed parse leaves Ioa at 0, so text such as abc counts as no address.
                    Int32.TryParse(args[0], out result.Ioa);
                    return result;
                case 2:
                case 6:
                    // A failed conversion leaves Toi null, and with Ioa 0 the caller then skips
                    // the section.
                    result.Toi = TObjId.ConvertToToi(args[0]);
                    return result;
                default:
                    return result;
            }
        }

        /// <summary>
        /// Reads the number after the first underscore: TU_120 gives 120, TU_12_5 gives 12, and TU
        /// or TU_x gives 0. A negative result such as TU_-5 is returned as is, and callers reject
        /// it.
        /// </summary>
        private int GetSectionAddress(String section)
        {
            var result = 0;
            var args1 = section.Split(new Char[] { '_' });
            if (args1.Count() > 1)
            {
                if (!Int32.TryParse(args1[1], out result))
                {
                    result = 0;
                }
            }
            return result;
        }

        #endregion

        #region Export / Saving

        /// <summary>
        /// Returns null when no section would be written, so callers can tell an empty
        /// configuration from file data.
        /// </summary>
        public byte[] GetDataFromModel(Controller kp)
        {
            var ini = this.FromModel(kp);
            if (ini == null || !ini.Sections().Any())
            {
                return null;
            }

            return ini.GetFileData();
        }



        /// <summary>
        /// Writes sources whose object id belongs to the input/output module as a short object id,
        /// and all others as their default command address. The loaders read a dotted value as an
        /// object id and a plain one as an address.
        /// </summary>
        private String IoaObject(IOutputTu source)
        {
            var toi = source.GetToiCommand();
            return (toi != null && toi.Module == EModule.INPUT_OUTPUT)
                 ? toi.ToStringShortTObjId()
                 : source.Self.GetIoaCommandDefault(-1).ToString();
        }

        /// <summary>Создает ini-файл из заданной модели с помощью заранее установленных правил</summary>
        /// <param name="kp">Модель из которой будет создан ini-файл.</param>
        public IniWrapper FromModel(Controller kp)
        {
            // Produces one TU_<address> section per written DTU, plus MAIN for changed TU
            // addresses and the TI meter.
            var ini = new IniWrapper(IniWrapper.TypeSort.ByValueString);

            var ios = kp.TotalInputOutputs().ToArray();
            foreach (var io in ios.OfType<IOutputDtu>())
            {
                if (io.Activity)
                {
                    var lag = io.BaseSourceOff;
                    var lead = io.BaseSourceOn;
                    // A DTU is written only when it is active and has both base sources and a
                    // command object id. Otherwise it is skipped, with a warning in the last case.
                    if (lag == null || lead == null)
                    {
                        continue;
                    }

                    var ioa = io.IoaCommand;
                    // The section name carries the DTU's command address, e.g. 120 gives TU_120,
                    // which GetSectionAddress parses back.
                    var section = PrefixSection + ioa;

                    var toi = io.GetToiCommand();
                    if (toi == null)
                    {
                        this._logger.Warn("Не найден универсальный идентификатор для измерения ДТУ: {0}", io.Self.FullName());
                        continue;
                    }

                    // Key 0 is the off source and key 1 the on source, each with its full name as
                    // comment. obj is the DTU's own object id, which the loaders use to find it.
                    ini.WriteValueAndComment(section, "0", this.IoaObject(lag), lag.Self.NameFully());
                    ini.WriteValueAndComment(section, "1", this.IoaObject(lead), lead.Self.NameFully());
                    ini.WriteValueAndComment(section, "obj", toi.ToStringShortTObjId(), io.Self.NameFully());
                }
            }
            // The second pass covers active TUs that are not DTUs.
            foreach (var io in ios.OfType<IOutputTu>())
            {
                // работаем с ТУ, которые назначены не для ДТУ (попавших в предыдущий цикл)
                if (io.Activity && !(io is IOutputDtu))
                {
                    var nIoaCommand = io.Self.GetIoaCommand();
                    var nIoaCommandDefalut = io.Self.GetIoaCommandDefault(-1);

                    // Only addresses changed from their default are written, so an unchanged TU
                    // adds nothing to MAIN.
                    if (nIoaCommand != nIoaCommandDefalut) // Если не соответствует дефолтному значению
                    {
                        var iu = io as IuOutputTU;
                        var value = nIoaCommand.ToString();
                        if (iu != null)
                        {
                            var toi = iu.GetToiCommand();
                            if (toi == null)
                            {
                                this._logger.Warn("Не найден универсальный идентификатор для измерения ТУ: {0}", iu.FullName());
                                continue;
                            }
                            // IU TUs are keyed by short object id, which MainSectionParse resolves
                            // back to the TU. A TU without an object id is skipped with a warning.
                            ini.WriteValueAndComment(MainSection, toi.ToStringShortTObjId(), value, io.Self.NameFully());
                        }
                        else
                        {
                            // Other TUs are keyed by their default address with the current one as
                            // value, e.g. 305=410. On the byte path, MainSectionLoaded turns this
                            // entry into a translation from 305 to 410.
                            var section = nIoaCommandDefalut.ToString();
                            ini.WriteValueAndComment(MainSection, section, value, io.Self.NameFully());
                        }
                    }
                }
            }

            // The TI meter entry is written last, into the same MAIN section.
            this.MainSectionWrite(kp, ini);

            return ini;
        }

        /// <summary>Создает ini-файл с именем по умолчанию в папке tm заданной модели с помощью заранее установленных правил </summary>
        /// <param name="kp">Модель из которой будет создан ini-файл.</param>
        /// <param name="dir">Путь</param>
        public IEnumerable<String> FromModel(Controller kp, String dir)
        {
            // Nothing is written unless IsNewQnxVersion14 holds. A model that produces no section
            // also leaves no file and returns an empty list.
            if (kp.IsNewQnxVersion14())
            {
                var fileName = "/TM/ieccfg.ini";
                this._logger.Info("Формируем файл " + fileName);
                var ini = this.FromModel(kp);
                // The returned name is the relative path, not the combined path the file is saved
                // to.
                ini.SetFileName(ExtensionsPath.CombineWin(dir, fileName));
                if (ini.Sections().Any())
                {
                    ini.SaveFile();
                    return new String[] { fileName };
                }
            }

            return Enumerable.Empty<String>();
        }

        #endregion

        #region MainSection (Измеритель ТИ)

        /// <summary>
        /// Only the first meter is written, and only if its address is positive. The key is the
        /// meter's internal object ("1", as the loader reads it) and the value is the meter address.
        /// </summary>
        private void MainSectionWrite(Controller kp, IniWrapper ini)
        {
            var recs = kp.TotalInputOutputs().ToArray().OfType<Input_MeterTI>().ToArray();
            if (!recs.Any())
            {
                return;
            }
            var rec = recs.First();
            // The address comes from element 0 of the meter's object-info address; zero or
            // negative means unset and writes nothing.
            var adr = rec.AddressObjectInfo().Get(0);
            if (adr <= 0)
            {
                return;
            }

            ini.WriteValueAndComment(MainSection, this.RecieveMeterTIAddress, adr.ToString(), rec.NameFully());
        }

        private string RecieveMeterTIAddress => 1.ToString();

        /// <summary>
        /// Builds two maps from MAIN. Numeric keys map a default TU address to its configured one,
        /// and other keys that convert map an object id to its address. Values that are not
        /// integers after trimming are skipped, and a numeric key equal to its value is left out:
        /// 305=305 adds nothing, while 305=410 adds 305 to 410. Returns false only for a null ini;
        /// a missing MAIN still returns true with empty maps.
        /// </summary>
        private bool MainSectionLoaded(Controller kp, IniWrapper ini,
            out Dictionary<TOI, Int32> iuTUAddresses, out Dictionary<Int32, Int32> baseTUAddresses)
        {
            iuTUAddresses = new Dictionary<TOI, int>();
            baseTUAddresses = new Dictionary<int, int>();

            if (ini == null)
            {
                return false;
            }

            var values = ini.GetSectionValues(MainSection);
            if (!values.IsNullOrEmpty())
            {
                foreach (var item in values)
                {
                    var key = item.Key;
                    var value = 0;
                    if (!Int32.TryParse(item.Value.Trim(), out value))
                    {
                        continue;
                    }

                    var task = 0;
                    if (Int32.TryParse(key, out task))
                    {
                        if (task != value)
                        {
                            baseTUAddresses[task] = value;
                        }
                        continue;
                    }

                    var toi = TObjId.ConvertToToi(key);
                    if (toi != null)
                    {
                        iuTUAddresses[toi] = value;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Applies MAIN to the model and returns true so the caller skips the section; any other
        /// name returns false. Keys without a dot are checked against the TI meter key and set the
        /// meter's address and Activity. Keys with one or five dots name a TU by object id and set
        /// its Activity and command address.
        /// </summary>
        private bool MainSectionParse(Controller kp, IniWrapper ini, String section)
        {
            if (section != MainSection)
            {
                return false;
            }
            var ios = kp.TotalInputOutputs().ToArray();
            var tus = ios.OfType<IOutputTu>().ToArray();

            var values = ini.GetSection(section);
            if (!values.IsNullOrEmpty())
            {
                foreach (var item in values)
                {
                    // The key is padded to width 5 only to align the log output.
                    var objAdr = item.Key.PadLeft(5);
                    var intValue = 0;
                    // Item1 holds the value part of the entry. A negative address is rejected like
                    // an unparsable one.
                    if (!Int32.TryParse(item.Value.Item1, out intValue) || intValue < 0)
                    {
                        this._logger.Error("  {0}: Ошибка преобразования внешнего адреса {1}", objAdr, item.Value);
                        continue;
                    }

                    // The dot count picks the key kind: 0 for a plain number, 1 or 5 for an object
                    // id. Any other count is ignored.
                    var countDot = item.Key.Count(sym => sym == '.');
                    switch (countDot)
                    {
                        // Адрес одним числом
                        case 0:
                            {
                                var intObj = 0;
                                if (!Int32.TryParse(item.Key, out intObj))
                                {
                                    this._logger.Error("  {0}: Ошибка преобразования внутреннего адреса {1}", objAdr, item.Key);
                                    continue;
                                }
                                else
                                {
                                    // Numeric keys other than the meter's object type are ignored
                                    // here; on the byte path MainSectionLoaded still uses them as
                                    // address translations.
                                    if (intObj != (int)ETask_Iu_OType.br_indParams_indssv)
                                    {
                                        continue;
                                    }
                                    var recs = ios.OfType<Input_MeterTI>().ToArray();
                                    if (!recs.Any())
                                    {
                                        // Without a meter in the model the method returns false at
                                        // once, so MAIN entries after this one are not applied.
                                        // The caller then skips MAIN anyway, because it lacks the
                                        // TU_ prefix.
                                        return false;
                                    }
                                    // Only the first meter receives the address, matching
                                    // MainSectionWrite, which writes only the first.
                                    var rec = recs.First();
                                    rec.Activity = true;
                                    rec.AddressObjectInfo().Set(intValue);
                                }
                                continue;

                            }
                        // Адрес не установлен (ТИ, Состояние АРПВ)
                        case 1:
                        case 5:
                            {
                                var toi = TObjId.ConvertToToi(item.Key);
                                if (toi == null)
                                {
                                    this._logger.Error("  {0}: Ошибка преобразования внутреннего объекта {1}", objAdr, item.Key);
                                    continue;
                                }
                                else
                                {
                                    // TUs are matched by their own object id (GetToi), not by
                                    // their command id. When several match, only the first is
                                    // updated.
                                    var setted = tus.Where(io => io.GetToi().Equals(toi)).ToArray();
                                    if (!setted.IsNullOrEmpty())
                                    {
                                        var io = setted.First();
                                        io.Activity = true;
                                        io.IoaCommand = intValue;
                                    }
                                }
                                continue;
                            }

                        default:
                            continue;
                    }
                }
            }
            // Returns true even when MAIN has no entries.
            return true;
        }

        #endregion
    }
}
