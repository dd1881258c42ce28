/*
 * Moves controller start-up shell scripts between disk and the Controller model. It reads user
 * commands from /etc/userinit and IEC104 ports from /etc/config/sysinit, delegates /etc/appinit to
 * Appinit, and hands the model to Appinit and Userinit for output. IsOldSysinitFile and
 * ConvertToCurrentFormat share one header test: a Version line of at least 1 plus a MAC line equal
 * to the controller's. Conversion produces output only when that test fails. Every file here is
 * read as code page 1251.
 */
namespace Melnoro.CfgFiles.Etc
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using NLog;
    using Melnoro.CfgFiles.Common;
    using Melnoro.CfgFiles.Common.Wrappers.Sh;
    using Melnoro.Model.KP;
    using Melnoro.Model.KP.Channels;
    using Melnoro.Model.KP.Controllers.Extensions;
    using Melnoro.Strings;

    /// <summary>
    /// Описывает файл /etc/sysinit.
    /// </summary>
    public class Sysinit
    {
        /// <summary>
        /// Поддерживаемая версия файла sysinit
        /// </summary>
        private const int SupportSysinitVersion = 1;

        /// <summary>
        /// Logger
        /// </summary>
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Преобразует файл /etc/userinit в настройки контроллера.
        /// </summary>
        /// <param name="kp">Ссылка на объект контроллера.</param>
        /// <param name="dir">Путь к конфигурации.</param>
        /// <returns>true, если данные были считаны в объект контроллера.</returns>
        public bool ToModelUserinit(Controller kp, string dir)
        {
            string path = ExtensionsPath.CombineWin(dir, "/etc/userinit");
            if (File.Exists(path))
            {
                string commands = string.Empty;
                // Each line is trimmed only for the tests below and appended untrimmed, so
                // indentation survives.
                string[] lines = File.ReadAllLines(path, System.Text.Encoding.GetEncoding(1251));
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();
                    {
                        // Lines starting with #### or the #!/bin shebang are dropped; other
                        // comments are kept as user text.
                        if (!line.StartsWith("####") && !line.StartsWith("#!/bin"))
                        {
                            // Blank lines are skipped until the first kept non-blank line and are
                            // kept after it, and trailing newlines are cut at the end:
                            // "#!/bin/sh", "", "echo a", "", "  run b", "" gives "echo a\n\n  run
                            // b".
                            if ((!String.IsNullOrWhiteSpace(lines[i])) || (!String.IsNullOrWhiteSpace(commands)))
                            {
                                commands += lines[i] + "\n";
                            }
                        }
                    }
                }

                kp.Config.UserinitCommands = commands.TrimEnd('\n', '\r');
            }

            return false;
        }

        /// <summary>
        /// Преобразует файл /etc/appinit в настройки контроллера.
        /// </summary>
        /// <param name="kp">Ссылка на объект контроллера.</param>
        /// <param name="dir">Путь к конфигурации.</param>
        /// <returns>true, если данные были считаны в объект контроллера.</returns>
        public bool ToModelAppinit(Controller kp, string dir)
        {
            return Appinit.ToModel(kp, dir);
        }

        /// <summary>
        /// Преобразует файл /etc/config/sysinit в настройки контроллера.
        /// </summary>
        /// <param name="kp">Ссылка на объект контроллера.</param>
        /// <param name="dir">Путь к конфигурации.</param>
        /// <returns>true, если данные были считаны в объект контроллера.</returns>
        public bool ToModelSysinit(Controller kp, string dir)
        {
            string path = ExtensionsPath.CombineWin(dir, "/etc/config/sysinit");
            if (!File.Exists(path))
            {
                return false;
            }

            // The IEC104 centres are snapshotted once, and every sysinit line is matched against
            // that same set.
            ChannelPU_104[] iec104Centers = kp.Channels.CentersIEC104.ToArray();
            foreach (var itemLine in File.ReadAllLines(path, System.Text.Encoding.GetEncoding(1251)))
            {
                List<int> channelNumbers;
                int port;
                var line = itemLine.Trim();
                string comment;
                // Blank and comment lines, as Appinit.IsEmptyOrCommentLine judges them, are
                // skipped, and its comment output is unused. A parsed port line yields a list of
                // section numbers and one port.
                if (!Appinit.IsEmptyOrCommentLine(line, out comment) && Appinit.TryParseIec104Port(line, out channelNumbers, out port))
                {
                    foreach (var c in iec104Centers.Where(c => channelNumbers.Contains(c.NumberSection)))
                    {
                        // Every centre whose NumberSection is listed takes the port; when several
                        // lines name the same section, the last one wins.
                        c.TCPIPPort = port;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true when dir + fileName needs regenerating: the Version header is missing or
        /// below 1, the MAC header is missing or differs from the controller's, or the file has 10
        /// lines or fewer. A missing file returns false.
        /// </summary>
        public bool IsOldSysinitFile(Controller kp, string dir, string fileName)
        {
            _logger.Trace("Начало проверки файла " + fileName);
            // A header needs one or more #, whitespace, then the label, as in "## Version: 2";
            // "#Version: 2" does not match. The MAC must be 6 to 12 word characters with no
            // separators, since \w excludes ':'.
            var versionRegex = new Regex(@"^#+\s+Version:\s*(\d+)");
            var macRegex = new Regex(@"^#+\s+MAC:\s*(\w{6,12})");
            var sourcePath = ExtensionsPath.CombineWin(dir, fileName);

            bool result = false;
            string status = string.Empty;
            try
            {

                if (!File.Exists(sourcePath))
                {
                    status = "Файл отсутствует";
                    return result;
                }

                var lines = File.ReadAllLines(sourcePath, System.Text.Encoding.GetEncoding(1251));

                string text = lines.Aggregate(string.Empty, (s, s1) => s + s1 + "\n");
                _logger.Trace("{0}:\n{1}", sourcePath, text);

                bool versionOk = false;
                bool macOk = false;

                // Short files are logged as errors and not scanned, leaving both flags false so
                // the result is true.
                if (lines.Count() <= 10)
                {
                    _logger.Error("Подозрительно мало строк={0}", lines.Count());
                }
                else
                {
                    foreach (var line in lines)
                    {
                        var script = line.Trim();
                        var cmatch = versionRegex.Match(script);
                        if (cmatch.Success)
                        {
                            // int.Parse throws on a version too large for int; the exception
                            // leaves the method, and the finally block then logs an empty status.
                            int version = int.Parse(cmatch.Groups[1].Value);
                            _logger.Trace("File version={0}", version);
                            // Each matching line overwrites its flag, so with several Version or
                            // MAC lines the last one decides.
                            versionOk = version >= 1;
                        }

                        cmatch = macRegex.Match(script);
                        if (cmatch.Success)
                        {
                            var fm = cmatch.Groups[1].Value;
                            _logger.Trace("File MAC={0}", fm);
                            _logger.Trace("Controller MAC={0}", kp.Config.MACAddress);

                            macOk = ExtensionsModel.IsEqualMac(fm, kp.Config.MACAddress);
                        }
                    }
                }

                result = !versionOk || !macOk;
                status = result ? "Требуется обновление системного файла" : "Файл актуален";
                return result;
            }
            finally
            {
                _logger.Trace("Завершение проверки файла {0}: Результат={1}", fileName, status);
            }
        }

        /// <summary>
        /// Builds rewritten sysinit content for an outdated file using the same header test as
        /// IsOldSysinitFile. Returns null when the file is missing, when the test passes, or when
        /// the rebuilt text has 10 lines or fewer. The short-input check only logs here, so a short
        /// file still goes through conversion.
        /// </summary>
        public FileData ConvertToCurrentFormat(Controller kp, string dir, string fileName)
        {
            _logger.Trace("Начало обработки файла " + fileName);

            // chapterRegex takes three numbers after one non-digit, as in "## X1.2-3";
            // modifiedRegex takes two dot-separated numbers after a colon. usbRegex matches chmod
            // 0777 /ram or mount /dev/ram /ram, with or without /bin/.
            var chapterRegex = new Regex(@"^#+\s+\D(\d+)\.(\d+)-(\d+)");
            var modifiedRegex = new Regex(@"^#+\D+:\s+(\d+)\.(\d+)");
            var noExportRegex = new Regex(@"^export\s+TZ=");
            var macRegex = new Regex(@"^#+\s+MAC:\s*(\w{6,12})");
            var versionRegex = new Regex(@"^#+\s+Version:\s*(\d+)");
            var usbRegex = new Regex(@"((^chmod|^/bin/chmod)\s+0777\s+/ram)|((^mount|^/bin/mount)\s+/dev/ram\s+/ram)");

            string chapter = string.Empty;
            int code = 0, subcode = 0;
            FileData fd = null;
            var sysinit = new List<string>();
            var interactive = new List<string>();
            // Set by the first cd /TM or cd /InDev line and never cleared; from then on, most
            // lines go to interactive instead of sysinit.
            bool interactiveFlag = false;
            // Set by a /ram setup line so that one chkfsys command is inserted before the next
            // line of any other kind.
            bool usbFlag = false;

            var sourcePath = ExtensionsPath.CombineWin(dir, fileName);

            if (File.Exists(sourcePath))
            {
                var lines = File.ReadAllLines(sourcePath, System.Text.Encoding.GetEncoding(1251));
                string text = lines.Aggregate(string.Empty, (s, s1) => s + s1 + "\n");
                _logger.Trace("{0}:\n{1}", sourcePath, text);

                bool versionOk = false;
                bool macOk = false;

                if (lines.Count() <= 10)
                {
                    _logger.Error("Подозрительно мало строк={0}", lines.Count());
                }
                else
                {
                    foreach (var line in lines)
                    {
                        var script = line.Trim();
                        var cmatch = versionRegex.Match(script);
                        if (cmatch.Success)
                        {
                            int version = int.Parse(cmatch.Groups[1].Value);
                            _logger.Trace("File version={0}", version);
                            versionOk = version >= 1;
                        }

                        cmatch = macRegex.Match(script);
                        if (cmatch.Success)
                        {
                            var fm = cmatch.Groups[1].Value;
                            _logger.Trace("File MAC={0}", fm);
                            macOk = ExtensionsModel.IsEqualMac(fm, kp.Config.MACAddress);
                        }
                    }
                }

                if (!versionOk || !macOk)
                {
                    _logger.Trace("Good: Version={0} MAC={1}", versionOk, macOk);

                    foreach (var line in lines)
                    {
                        var script = line.Trim();
                        if (String.IsNullOrWhiteSpace(script))
                        {
                            ShellWrapper.AddEmpty(interactiveFlag ? interactive : sysinit);
                            continue;
                        }

                        var cmatch = noExportRegex.Match(script);
                        if (cmatch.Success)
                        {
                            // Any export TZ= line is replaced with a value chosen by
                            // IsNewQnxVersion14 and always lands in sysinit, even after the
                            // interactive switch.
                            sysinit.Add("export TZ=" + (kp.IsNewQnxVersion14() ? "0" : "EST5"));
                            continue;
                        }

                        cmatch = usbRegex.Match(script);
                        if (cmatch.Success)
                        {
                            sysinit.Add(script);
                            usbFlag = true;
                            continue;
                        }

                        // Blank, TZ and further /ram lines never reach this point, so the chkfsys
                        // line follows the last /ram line; if the file ends first, none is
                        // inserted.
                        if (usbFlag)
                        {
                            usbFlag = false;
                            sysinit.Add("chkfsys -urP / > /ram/chkfsys.txt");
                        }

                        // Sleep lines are re-emitted through AddEmpty and AddSleep into the
                        // current list rather than copied as they are.
                        if (ShellWrapper.ProcessSystem(script, "sleep"))
                        {
                            ShellWrapper.AddEmpty(interactiveFlag ? interactive : sysinit);
                            ShellWrapper.AddSleep(interactiveFlag ? interactive : sysinit, script);
                            continue;
                        }

                        // Existing chkfsys lines are dropped, so the only one left is the line
                        // inserted after the /ram setup.
                        if (script.Contains("chkfsys"))
                        {
                            continue;
                        }

                        // Old Version and MAC header lines are dropped, and a header built by
                        // HeaderFile from the controller's MAC is appended at the end.
                        cmatch = versionRegex.Match(script);
                        if (cmatch.Success)
                        {
                            continue;
                        }

                        cmatch = macRegex.Match(script);
                        if (cmatch.Success)
                        {
                            continue;
                        }

                        cmatch = chapterRegex.Match(script);
                        if (cmatch.Success)
                        {
                            // Only the last chapter line is kept, and it is moved to the tail: "##
                            // X1.2-3" gives the numbers 1, 2 and 3.
                            chapter = String.Format("М{0}.{1}-{2}", cmatch.Groups[1].Value, cmatch.Groups[2].Value, cmatch.Groups[3].Value);
                            continue;
                        }

                        cmatch = modifiedRegex.Match(script);
                        if (cmatch.Success)
                        {
                            // Both parts are parsed as int and re-emitted zero-padded to two
                            // digits, so "#### code: 7.3" becomes 07.03; the last match wins.
                            code = int.Parse(cmatch.Groups[1].Value);
                            subcode = int.Parse(cmatch.Groups[2].Value);
                            continue;
                        }

                        if (!script.StartsWith("#"))
                        {
                            // moxattyd and apachectl lines and direct /etc/userinit or
                            // /etc/appinit calls are dropped; the last two are re-added with &
                            // after the loop.
                            if (ShellWrapper.ProcessSystem(script, "moxattyd")
                                || script.Contains("apachectl")
                                || script.StartsWith("/etc/userinit")
                                || script.StartsWith("/etc/appinit"))
                            {
                                _logger.Trace("skip: " + script);
                                continue;
                            }

                            // tinit and ticksize always stay in sysinit, even after the
                            // interactive switch.
                            if (ShellWrapper.ProcessSystem(script, "tinit") || ShellWrapper.ProcessSystem(script, "ticksize"))
                            {
                                sysinit.Add(script);
                                continue;
                            }

                            if (script.StartsWith("cd /TM") || script.StartsWith("cd /InDev"))
                            {
                                interactiveFlag = true;
                                interactive.Add(script);
                                continue;
                            }
                        }

                        if (interactiveFlag)
                        {
                            interactive.Add(script);
                        }
                        else
                        {
                            sysinit.Add(script);
                        }
                    }

                    // The tail is fixed: a blank line, appinit and userinit started with &, an
                    // empty line, then chapter and code lines when present, then the header.
                    ShellWrapper.AddEmpty(sysinit);
                    sysinit.Add("/etc/appinit &");
                    sysinit.Add("/etc/userinit &");
                    sysinit.Add(string.Empty);

                    if (!String.IsNullOrWhiteSpace(chapter))
                    {
                        sysinit.Add("#### " + chapter);
                    }

                    // A code line is written when either number is non-zero; a 0 and 0 pair counts
                    // as absent.
                    if (code != 0 || subcode != 0)
                    {
                        sysinit.Add(String.Format("#### code, subcode: {0:D2}.{1:D2}", code, subcode));
                    }

                    sysinit.Add(ShellWrapper.HeaderFile(kp.Config.MACAddress));

                    text = sysinit.Aggregate(string.Empty, (s, s1) => s + s1 + "\n");
                    _logger.Trace("{0}:\n{1}", fileName, text);


                    // The lines collected in interactive are only written to the trace log; the
                    // returned content holds sysinit alone.
                    var s2 = interactive.Aggregate(string.Empty, (s, s1) => s + s1 + "\n");
                    _logger.Trace("{0}:\n{1}", "/etc/appinit", s2);

                    if (sysinit.Count() <= 10)
                    {
                        _logger.Error("Подозрительно мало строк={0}", sysinit.Count());
                    }
                    else
                    {
                        // Content is the sysinit text with every \r removed, encoded as code page
                        // 1251; CacheName keeps the full source path, while Name keeps fileName as
                        // passed.
                        fd = new FileData()
                        {
                            Content = System.Text.Encoding.GetEncoding(1251).GetBytes(text.Replace("\r", string.Empty)),
                            Name = fileName,
                            CacheName = sourcePath
                        };
                    }
                }
            }

            _logger.Trace("Завершение обработки: Результат={0}", fd != null ? fd.Name : string.Empty);

            return fd;
        }

        /// <summary>
        /// Passes the model to Appinit.FromModel with the configuration root and to
        /// Userinit.FromModel with the etc folder, creating that folder first if it is absent. The
        /// returned list of three relative names is fixed and does not depend on those calls.
        /// </summary>
        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            const string fileNameAppinit = "/etc/appinit";
            const string fileNameUpdate = "/TM/update.sh";
            const string fileNameUserinit = "/etc/userinit";

            var output = new List<string>() { fileNameAppinit, fileNameUpdate, fileNameUserinit };

            foreach (string fileName in output)
            {
                LogManager.GetCurrentClassLogger().Info("Формируем файл " + fileName);
            }

            string etcDir = Path.Combine(dir, "etc");
            if (!Directory.Exists(etcDir))
            {
                Directory.CreateDirectory(etcDir);
            }

            Appinit.FromModel(kp, dir);
            Userinit.FromModel(kp, etcDir);

            return output;
        }
    }
}
