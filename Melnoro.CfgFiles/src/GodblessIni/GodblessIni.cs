/*
 * Builds and reads the TM/godbless.ini process list, held in memory as a dictionary from process
 * name to an optional argument string. LoadFile fills the dictionary from an existing file,
 * parsing plain lines and '#~' delayed-start lines; ToModel only supplies the standard path.
 * FromModel clears the dictionary and picks the old or new scheme by the controller's software
 * generation. The scheme adds processes according to the controller type, channels and meters,
 * then SaveToFile writes the names out. Because AddProcess assigns by key, adding the same process
 * twice keeps one entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.GodblessIni
{
    public class GodblessIni
    {
        /// <summary>
        /// Maps each process name to its argument string, with null meaning no arguments. Loading,
        /// both builders and saving share it, so each builder clears it first.
        /// </summary>
        private readonly Dictionary<string, string> _process = new Dictionary<string, string>();

        public void AddProcess(string nameProcess, string arguments = null)
        {
            // The indexer overwrites an existing entry instead of throwing, so repeated calls with
            // the same name keep one entry and the last arguments win.
            _process[nameProcess] = arguments;
        }

        public bool ExistProcess(string name)
        {
            return _process.ContainsKey(name);
        }

        public string Arguments(string name)
        {
            string result;
            // Returns null both for an unknown name and for a process stored without arguments;
            // ExistProcess tells the two apart.
            return _process.TryGetValue(name, out result) ? result : null;
        }

        public bool LoadFile(string filename)
        {
            // Cleared before reading so earlier content does not mix in. On an exception, the
            // entries parsed before it remain.
            _process.Clear();

            try
            {
                var fileRows = File.ReadAllLines(filename);

                foreach (var row in fileRows)
                {
                    var source = row.Trim();
                    // Lines starting with '#' are comments and are skipped. The exception is '#~'
                    // lines, which carry a process with a start delay and are kept.
                    var skiped = source.StartsWith("#~");
                    if (!(source.StartsWith("#")) || skiped)
                    {
                        string args = null;
                        if (skiped)
                        {
                            // The first form uses two tildes. '#~30~spvis -x' gives delay group
                            // '30', name 'spvis' and rest ' -x', stored as 'spvis' with arguments
                            // '-x $Delay$=30'.
                            var match = Regex.Match(source, @"#~([0-9]{1,10})~(\w*)(.+){0,1}");
                            if (!match.Success)
                            {
                                // The fallback form has exactly three digits and no second tilde:
                                // '#~030spvis' yields name 'spvis' and, after TrimStart, arguments
                                // '$Delay$=030'. If neither pattern matches, the whole trimmed
                                // line is stored as the name with null arguments.
                                match = Regex.Match(source, @"#~([0-9]{3})(\w*)(.+){0,1}");
                            }
                            if (match.Success)
                            {
                                source = match.Groups[2].Value;
                                args = (match.Groups[3].Value + " $Delay$=" + match.Groups[1].Value).TrimStart();
                            }
                        }
                        else
                        {
                            // Plain lines split at the first space: 'prdata 1 2' becomes name
                            // 'prdata' with arguments '1 2'. Without a space, the whole line is
                            // the name and the arguments stay null. A blank line becomes an
                            // empty-string key.
                            var index = source.IndexOf(' ');

                            args = index > 0 ? source.Substring(index, source.Length - index).TrimStart() : null;

                            if (index > 0)
                            {
                                source = source.Substring(0, index);
                            }
                        }
                        _process[source] = args;
                    }
                }
            }

            catch (Exception)
            {
                // Any read or parse exception is reported as false instead of being propagated.
                return false;
            }

            return true;
        }

        public void SaveToFile(string filename)
        {
            try
            {
                // Creates the target directory when it is missing, so the write does not fail on a
                // fresh output tree.
                var path = Path.GetDirectoryName(filename);
                if ((path != null) && !Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                var wrapper = new StringWrapper();
                // Only the dictionary keys are passed, so the written file lists process names.
                wrapper.WriteAllBytes(_process.Keys, filename);
            }
            catch (Exception)
            {
                throw;
            }
        }



        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            // IsOldApplicationSoftware chooses between the old (OS) and new (NS) process scheme;
            // both write the same file name.
            return kp.IsOldApplicationSoftware() ? FromModelOS(kp, dir) : FromModelNS(kp, dir);
        }

        public bool ToModel(string dir)
        {
            // Fills only the process dictionary; the controller model is not touched here.
            return LoadFile(ExtensionsPath.CombineWin(dir, "/TM/godbless.ini"));
        }

        public IEnumerable<string> FromModelOS(Controller kp, string dir)
        {
            // Clearing first makes the result depend only on this controller, not on a previous
            // load or build.
            _process.Clear();

            const string fileName = "/TM/godbless.ini";
            NLog.LogManager.GetCurrentClassLogger().Info("Формируем файл " + fileName);

            //Работает на всех платформах под обычной ОС
            AddProcess("auth");
            AddProcess("accsrv_os");
            AddProcess("gt_shst");
            AddProcess("transfil");
            AddProcess("filesrv");
            AddProcess("fscn");
            AddProcess("svcon");
            //в зависимости от проекта
            if (kp.Channels.Centers.Any(ch => ch is ChannelPU_104))
            {
                // Added only when some center channel is a ChannelPU_104.
                AddProcess("iecdisp");
                AddProcess("tmiec");
            }
            //под управлением ОС
            ControllerCP2 kpCp;
            if (kp.IsCPControllerType(out kpCp))
            {//Больше ТМ-71 работает в кампакт2 
                // prii41 and xi41 are needed only when at least one TM subblock is not linked to a
                // serial port; tm is added for every CP2 controller.
                if (kpCp.TM.GetSubblocs().Any(sub => !sub.LinkToSerialPort()))
                {
                    AddProcess("prii41");
                    AddProcess("xi41");
                }
                AddProcess("tm");
            }
            else
            {
                ControllerUSPD kpUspd;
                if (kp.IsUSPDControllerType(out kpUspd))
                {
                    // For a USPD controller, emb and tm start only if at least one input from
                    // InputsTS_CTS is active.
                    if (kpUspd.InputsTS_CTS().Any(ts => ts.Activity))
                    {
                        AddProcess("emb");
                        AddProcess("tm");
                    }
                }
            }
            var channelsOM = kp.Channels.CentersOM;//Из них верхние центры заставляют поднимать процесс
            foreach (var channelOm in channelsOM)
            {
                // A center adds trm only when it has a station type and its primary task is
                // OperativeMethodology. Several such centers still produce a single trm entry.
                if (channelOm.TypeStation != Types.ClientServerTypes.None)
                {
                    if (channelOm.PrimaryTaskName == Types.ChannelTask.OperativeMethodology)
                    {
                        AddProcess("trm");
                    }
                }
            }
            //в любом случае:
            AddProcess("spvis");
            //watchdog - для всех проектов одинаково
            if (kp.Accounting.AllMeters().Any(m => (m.Device as Meter)?.IsTemplateIu("АИИС_АЛЬФА_А1800") == true))
            {
                // sparkwdt is added when any meter's device is a Meter built on the named
                // template. Devices of other types give null and count as false.
                AddProcess("sparkwdt");
            }
            //всегда
            AddProcess("runcmd");
            // Saving is the last step, so every AddProcess call must come before it.
            SaveToFile(ExtensionsPath.CombineWin(dir, fileName));
            return new[] { fileName };
        }

        /// <summary>
        /// Новая схема запуска процессов, включает в себя работу кемпактов, МП, УСПД
        /// </summary>
        /// <param name="kp"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        public IEnumerable<string> FromModelNS(Controller kp, string dir)
        {
            _process.Clear();

            const string fileName = "/TM/godbless.ini";

            NLog.LogManager.GetCurrentClassLogger().Info("Формируем файл " + fileName);

            AddProcess("eventmq");
            AddProcess("accsrv_ns");

            ControllerCP2 cp2;
            // prdata is skipped only for a CP2 controller whose TM_prdata flag is off; every other
            // controller type gets it.
            if (!kp.IsCPControllerType(out cp2) || cp2.TM_prdata)
            {
                AddProcess("prdata");
            }

            AddProcess("msgdt");//всем прописывать
            AddProcess("archmq");
            AddProcess("fscn");

            // hotserver and rsync are added together whenever hot reserve is active.
            if (kp.HotReserveActive)
            {
                AddProcess("hotserver");
                AddProcess("rsync");
            }

            // All returns true for an empty sequence, so a controller with no IEC 104 centers also
            // gets iec104. A single center on another port, such as 2405, drops it.
            var channelsIec104 = kp.Channels.CentersIEC104.ToArray();
            //если у всех ПУ порт 2404 - поднять iec104
            if (channelsIec104.All(pu => pu.TCPIPPort == 2404))
            {
                AddProcess("iec104");
            }

            //Под управлением Линукс: КП "Мастер" и УСПД.
            ControllerMP04 kpMp;
            // The branches are exclusive: MP controller first, then CP2, then USPD. A controller
            // therefore gets at most one of these sets.
            if (kp.IsMPControllerType(out kpMp))
            {//Мастер Пакет - расширенный список процессов
                if (kpMp.Config.TeploEnergetic)
                {
                    AddProcess("Teplo2");
                }
                //в любом случае:
                AddProcess("stacan");
                //в зависимости от типа станции
                if (kpMp.GetPanelsOperator().Any())
                {
                    // jcd starts only when the controller has at least one operator panel.
                    AddProcess("jcd");
                }
            }
            else
            {
                ControllerCP2 kpCp;
                if (kp.IsCPControllerType(out kpCp))
                {//Больше ТМ-71 работает в кампакт2 
                    if (kpCp.Config.TeploEnergetic)
                    {
                        AddProcess("Teplo2");
                    }
                    AddProcess("prii41");
                    AddProcess("xi41");
                    AddProcess("tmm");
                    if (kpCp.ARK2Forever)
                    {
                        AddProcess("ark2frvr");
                    }
                }
                else if (kp.IsUSPDControllerType())
                {//управляется под операционкой линукс: поднимать rtc_dff
                    // Standard and Nevsky USPD modifications get no rtc_dff; any other
                    // modification adds it.
                    switch (kp.ModificationType)
                    {
                        case KP_Modif.Standard:
                        case KP_Modif.Nevsky:
                            break;
                        default:
                            AddProcess("rtc_dff");
                            break;
                    }
                }
            }
            var channelsOM = kp.Channels.CentersOM;//Верх/нижний центр заставляют поднимать процесс
            foreach (var channelOm in channelsOM)
            {
                if (channelOm.TypeStation != Types.ClientServerTypes.None)
                {
                    // Unlike the old scheme, OperativeMethodology centers also add svcon here, and
                    // Teletraining centers add trdt.
                    if (channelOm.PrimaryTaskName == Types.ChannelTask.OperativeMethodology)
                    {
                        AddProcess("svcon");
                        AddProcess("trm");
                    }
                    else if (channelOm.PrimaryTaskName == Types.ChannelTask.Teletraining)
                    {
                        AddProcess("trdt");
                    }
                }
            }
            //если есть канал RCH - поднимать
            if (kp.Channels.ChannelsTotal.Any(ch => ch is ChannelRCH))
            {
                AddProcess("rch");
            }
            //в любом случае:
            if (kp.SOEV.ActiveNTP)
            {
                // Added only when kp.SOEV.ActiveNTP is set.
                AddProcess("ntpclient");
            }

            AddProcess("spvis");
            //watchdog - для всех проектов одинаково
            if (kp.Accounting.AllMeters().Any(m => (m.Device as Meter)?.IsTemplateIu("АИИС_АЛЬФА_А1800") == true))
            {
                AddProcess("sparkwdt");
            }
            //всегда
            AddProcess("runcmd");
            SaveToFile(ExtensionsPath.CombineWin(dir, fileName));
            return new[] { fileName };
        }
    }
}
