using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Strings;
using ObjId = Melnoro.IKPBasis.ObjId;

namespace Melnoro.Logic.KP.Commands
{
    /// <summary>
    /// Builds shell scripts for QNX controllers as strings. Most scripts start with a #!/bin/sh
    /// header or end with "rm $0" so they delete themselves after running. Uploaded files are
    /// staged under /tmp/MelnoroCfg, mirroring their target paths.
    /// </summary>
    public static class QNXCommands
    {
        /// <summary>
        /// Путь к утилите melnoro
        /// </summary>
        public const string UtilMelnoro = "/TM/melnoro";

        /// <summary>
        /// Путь к утилите runcmd
        /// </summary>
        public const string UtilMelnoroLink = "/TM/runcmd";

        /// <summary>
        /// Путь к утилите hotserver
        /// </summary>
        public const string UtilHotServer = "/TM/hotserver";

        /// <summary>
        /// Путь к утилите nice
        /// </summary>
        public const string UtilNice = "/TM/nice";

        /// <summary>
        /// Файл с результатом выполнения команд получения состояния КП (результат getCurrentModeKP)
        /// </summary>
        public const string CurrentDataResultFileName = "/ram/current.data";

        /// <summary>
        /// Строка, передаваемая при выполнении команд с помощью копии melnoro, если команда выполнена успешно
        /// </summary>
        public const string ResultCommandOK = "Result=OK";

        /// <summary>
        /// Шаблон для любого RO-диска
        /// </summary>
        public const string PatternAnyReadOnly = @":\s+(R|r){1}ead-only";

        /// <summary>
        /// Шаблон для RO-диска /tmp
        /// </summary>
        public const string PatternTMPReadOnly = @"/tmp:\s+(R|r){1}ead-only";

        /// <summary>
        /// Временная папка с отчетами на контроллере в /tmp
        /// </summary>
        public const string ReportDir = "/tmp/MelnoroRep";

        /// <summary>
        /// Файл с отчетом о сбросе настроек КП
        /// </summary>
        public const string ReportFactoryConfig = "/tmp/MelnoroRep/factoryConfig.txt";

        /// <summary>
        /// Начальная папка с файлами на контроллере
        /// </summary>
        private const string ConfigDir = "/tmp/MelnoroCfg";

        /// <summary>
        /// Файл с отчетом о загрузке конфигурации
        /// </summary>
        private const string ReportWriteConfig = ReportDir + "/writeConfig.txt";

        /// <summary>
        /// Файл с результатом копирования или перемещения любого файла
        /// </summary>
        private const string ResultCopyOrMoveFileName = "/tmp/log_mv_cp";

        /// <summary>
        /// Префикс замененных файлов
        /// </summary>
        private const string PrefixReplacedFiles = ConfigDir;

        /// <summary>
        /// Главный в горячем резерве
        /// </summary>
        private const int MainInHotReserveType = 1;

        /// <summary>
        /// Резервный в горячем резерве
        /// </summary>
        private const int ReserveInHotReserveType = 2;

        /// <summary>
        /// Получить скрипт создания разделов на старте xxxx.cmd - x.x.0
        /// </summary>
        /// <param name="deviceCode">Устройство</param>
        /// <param name="usbPort">USB-порт</param>
        public static string GetCreatePartitionsScript(string deviceCode, string usbPort)
        {
            // deviceCode and usbPort are inserted unquoted. A value with spaces would reach
            // _image.cmd as several arguments.
            var script = new StringBuilder();

            script.Append("cd /OBRAZE;");
            script.Append("/OBRAZE/_image.cmd " + deviceCode + " " + usbPort);

            return script.ToString();
        }

        /// <summary>
        /// Получить команду очищения после работы скрипта старта
        /// </summary>
        /// <param name="vdirUtilFilePath"></param>
        public static string ClearAfterCreatePartitionsScript(string vdirUtilFilePath, bool isVirtualTMP)
        {
            // Конвертировать новый путь в старый (обновление - сохранить совместимость ревизия - 29.09.18)
            var vdirUtilFileName = vdirUtilFilePath.StartsWith("/bin/") ? Path.GetFileName(vdirUtilFilePath) : vdirUtilFilePath;

            // All parts are joined with ';' and no newlines, so the result is one command line.
            // The last part carries no trailing ';'.
            var script = new StringBuilder();

            // Running vdir instances are stopped before a new virtual /tmp is created.
            script.Append("slay -f vdir;");

            if (isVirtualTMP)
            {
                script.Append(vdirUtilFileName + " -D -m40M -n /tmp;");
            }

            script.Append("rm -fR /ReFo;");
            script.Append("rm -fR /tmp");

            return script.ToString();
        }

        /// <summary>
        /// Получить скрипт создания разделов
        /// </summary>
        /// <param name="deviceCode">Устройство</param>
        public static string CreatePartitionsScript(string deviceCode)
        {
            var script = new StringBuilder();
            // /etc/netstart is parked in /ReFo before _image.cmd runs and copied back afterwards.
            // This keeps the old IP settings across imaging.
            script.Append("cd /ReFo;");
            // melnoro is copied into the image tree before _image.cmd runs.
            script.Append("cp /TM/melnoro /ReFo/MAIN/TM;");
            // Сохранить старые настройки IP в файл
            script.Append("cp /etc/netstart /ReFo;");
            script.Append("/ReFo/_image.cmd " + deviceCode + " /dev/hd0;");
            script.Append("cp /ReFo/netstart /etc");

            return script.ToString();
        }

        /// <summary>
        /// Получить скрипт получения состояния горячего резерва
        /// </summary>
        /// <returns></returns>
        public static string GetHSStateKPScript()
        {
            // Each command string ends with a newline so that calls can be joined into one script.
            return UtilMelnoro + " -get_hs\n";
        }

        /// <summary>
        /// Получить скрипт идентификации КП
        /// </summary>
        public static string IdentificateKPScript()
        {
            return UtilMelnoro + "\n";
        }

        /// <summary>
        /// Получить скрипт с информацией о КП и занятости разделов
        /// </summary>
        public static string GetMetricsScript()
        {
            var script = new StringBuilder();

            script.Append(IdentificateKPScript());
            // Each -du/-dud option has its path glued on, in the same form as -md5.
            script.Append(UtilMelnoro + " -dud/TM -dud/InDev -du/InDev/sav -dud/");

            return script.ToString();
        }

        /// <summary>
        /// Получить скрипт подготовки (запись конфигурационных файлов photoenix и ini)
        /// </summary>
        /// <param name="vdirUtilFilePath">Путь к утилите дисковой виртуализации</param>
        /// <param name="isVirtualTMP">True - использовать viTMP</param>
        public static string PrepareScript(string vdirUtilFilePath, bool isVirtualTMP)
        {
            var script = new StringBuilder();

            // Конвертировать новый путь в старый (обновление - сохранить совместимость ревизия - 29.09.18)
            var vdirUtilFileName = vdirUtilFilePath.StartsWith("/bin/") ? Path.GetFileName(vdirUtilFilePath) : vdirUtilFilePath;

            if (isVirtualTMP)
            {
                script.Append("chmod +x " + vdirUtilFilePath + "\n");
                script.Append(vdirUtilFileName + " -D -m40M -n /tmp\n");
            }

            script.Append("cd /TM\n");
            script.Append("mkdir -p " + ConfigDir + "\n");
            script.Append("mkdir -p " + ReportDir + "\n");
            script.Append("chmod 0777 /TM/melnoro\n");
            // Создать файл с информацией о разделах до записи информационных файлов (для диагностики)
            script.Append(GetMetricsScript() + " > " + ReportDir + "/diskInfo.txt\n");
            // "rm $0" deletes this script from the controller. It is the last line so no command
            // comes after the deletion.
            script.Append("rm $0\n");

            return script.ToString();
        }

        public static string PrepareNotSafeScript()
        {
            var script = new StringBuilder();

            // $NODE is expanded by the shell on the controller. The node-specific sysinit replaces
            // the generic one.
            script.Append("mv -f /etc/config/sysinit.$NODE /etc/config/sysinit\n");
            script.Append("rm $0\n");

            return script.ToString();
        }

        /// <summary>
        /// Получить скрипт подсчета CRC
        /// </summary>
        /// <param name="fileNames">Имена файлов</param>
        /// <param name="filePath">Путь к файлу с результатом</param>
        /// <param name="numberSession">Номер сеанса записи</param>
        public static string GenerateCRCScript(IEnumerable<string> fileNames, string filePath, int numberSession)
        {
            var script = new StringBuilder();

            HeadScript(script, "CRCScript", numberSession, false);

            // Перейти в папку с файлами при подсчете md5
            script.Append("cd /tmp\n");

            var isFirst = true;
            foreach (var p in fileNames)
            {
                // Создавать новый файл при первом обращении
                script.Append(UtilMelnoro + " -md5" + p + (isFirst ? ">" : ">>") + filePath + "\n");

                if (isFirst) isFirst = false;
            }

            return script.ToString();
        }

        public static string GeneratePostScriptNS(Controller kp, IEnumerable<string> fileNames, QNXConfigurationActivity settings, int numberSession)
        {
            var script = new StringBuilder();

            HeadScript(script, "PostScript", numberSession, false);

            // Перейти в рабочую папку КП
            script.Append("cd /TM\n");

            // Если настройки КП
            if (settings.HasFlag(QNXConfigurationActivity.Config_IU))
            {
                // For IU, the old udiu.uf/udiu.ufb pair is removed in both cases: by the first
                // call when none is uploaded, and by the second when a new one is.
                RemoveCsvIfEmptyUf(fileNames, script, "/TM/udiu.uf", ObjId.ETask.IED);
                RemoveCsvUf(fileNames, script, "/TM/udiu.uf", ObjId.ETask.IED);
            }

            // Если настройки ИЭК
            if (settings.HasFlag(QNXConfigurationActivity.Config_CEE))
            {
                RemoveCsvIfEmptyUf(fileNames, script, "/TM/uduchet.uf", ObjId.ETask.CEE);

                // When cnt.cfg is not uploaded, its versioned variants cnt_v*.cfg are removed with
                // it.
                if (RemoveIfEmpty(fileNames, script, "/TM/cnt.cfg"))
                {
                    script.AppendFormat("rm /TM/cnt_v*.cfg\n");
                }

                // Covers utstii1.cfg through utstii24.cfg inclusive.
                for (var i = 1; i <= 24; i++)
                {
                    RemoveIfEmpty(fileNames, script, string.Format("/TM/utstii{0}.cfg", i));
                }
            }

            // Если настройки ТМ
            if (settings.HasFlag(QNXConfigurationActivity.Config_TM))
            {
                RemoveCsvIfEmptyUf(fileNames, script, "/TM/udmp2.uf", ObjId.ETask.Module);
                RemoveIfEmpty(fileNames, script, "/TM/setsmp02.uf");

                RemoveCsvIfEmptyUf(fileNames, script, "/TM/udcp2.uf", ObjId.ETask.Subbloc);

                RemoveIfEmpty(fileNames, script, "/TM/utit.uf");
                RemoveIfEmpty(fileNames, script, "/TM/uts3.uf");
                RemoveIfEmpty(fileNames, script, "/TM/uts.uf");
                RemoveIfEmpty(fileNames, script, "/TM/utu.uf");
                RemoveIfEmpty(fileNames, script, "/TM/uti.uf");
                RemoveIfEmpty(fileNames, script, "/TM/utii2.uf");

                RemoveIfEmpty(fileNames, script, "/TM/in_event.ini");

                RemoveIfEmpty(fileNames, script, "/TM/inout.tm.csv");
                RemoveIfEmpty(fileNames, script, "/TM/calculate.csv");
            }

            RemoveIfEmpty(fileNames, script, "/TM/melnoro.tgz");

            RemoveIfEmpty(fileNames, script, "/TM/devs.ied.csv");
            RemoveIfEmpty(fileNames, script, "/TM/inout.ied.csv");
            RemoveIfEmpty(fileNames, script, "/TM/inout.kp.csv");

            RemoveIfEmpty(fileNames, script, "/TM/ieccfg.ini");

            if (settings.HasFlag(QNXConfigurationActivity.RducfgIni))
            {
                RemoveIfEmpty(fileNames, script, "/TM/rducfg.ini");
            }

            if (settings.HasFlag(QNXConfigurationActivity.AddrconvIni))
            {
                RemoveIfEmpty(fileNames, script, "/TM/addrconv.ini");
            }

            RemoveIfEmpty(fileNames, script, "/TM/jcd.ini");

            RemoveIfEmpty(fileNames, script, "/TM/config.dat.arh");

            var sysinit = !string.IsNullOrWhiteSpace(kp.Config.SysinitFilePath)
                ? kp.Config.SysinitFilePath
                : "/etc/config/sysinit";

            /* Поместить все фалы в папки:
            *  /etc/userinit => /TM
            *  /etc/appinit => /TM
            *  /etc/netstart => <адрес>
            *  Остальные без изменения              
            */
            GenerateMoveFromTmp(fileNames, script, ResultCopyOrMoveFileName, sysinit);

            // Обновить прошивку на ходу (считать версии, рестартануть сервиса получения параметров)
            script.Append("chmod 0777 " + UtilMelnoro + "\n");
            // The melnoro output is appended to the write report after melnoro is made executable.
            script.Append(UtilMelnoro + " -ufa >> " + ReportDir + "/writeConfig.txt\n");

            ChmodEtcFiles(script);

            // Permissions are set after the files have been moved into place, so the new files get
            // them.
            script.Append("chmod 0666 /TM/*.csv\n");
            script.Append("chmod -R 0666 /TM/*.ini\n");
            script.Append("chmod -R 0666 /InDev/*.ini\n");

            // Matched by suffix, so a staged /tmp/MelnoroCfg/TM/udiu.uf counts. The signal sent to
            // ASUTP depends only on this.
            var inevAseutpExistUfModification = fileNames.Any(f => f.EndsWith("/TM/udiu.uf"));
            // ASEUTP можно перезагружать только при изменении конфигурационного файла по ИНУ
            if (inevAseutpExistUfModification)
            {
                // SIGUSR2 is sent when a new udiu.uf is uploaded; otherwise ASUTP is killed.
                script.Append("slay -f -sSIGUSR2 ASUTP\n");
            }
            else
            {
                script.Append("slay -f -sSIGKILL ASUTP\n");
            }

            // msgdt and the controller-specific processes are signalled first. The 2-second sleep
            // gives them time to act before msgdt is terminated with slay's default signal.
            script.Append("slay -f -sSIGUSR2 msgdt\n");

            // MP controllers get their CAN processes killed, and CP controllers get SIGUSR2 sent
            // to tmm. Other types get neither.
            if (kp.IsMPControllerType())
            {
                script.Append("slay -f -sSIGKILL stacan ctask rxcan\n");
            }
            else if (kp.IsCPControllerType())
            {
                script.Append("slay -f -sSIGUSR2 tmm\n");
            }

            script.Append("sleep 2\n");

            script.Append("slay -f msgdt\n");

            // Перезапуск программы IEC-104
            script.Append("slay -f iec104\n");

            script.Append("rm $0\n");
            // This line is appended after "rm $0". The shell has already read the script, so the
            // line still runs.
            script.Append(EchoSession(numberSession) + " End PostScript >> " +
                ReportDir + "/writeConfig.txt\n");

            return script.ToString();
        }

        public static string GeneratePostScriptOS(Controller kp, IEnumerable<string> fileNames, QNXConfigurationActivity settings, int numberSession)
        {
            var script = new StringBuilder();

            HeadScript(script, "PostScript", numberSession, false);

            // Перейти в рабочую папку КП
            script.Append("cd /TM\n");

            // Если настройки КП
            if (settings.HasFlag(QNXConfigurationActivity.Config_IU))
            {
                RemoveCsvIfEmptyUf(fileNames, script, "/TM/udiu.uf", ObjId.ETask.IED);
                RemoveCsvUf(fileNames, script, "/TM/udiu.uf", ObjId.ETask.IED);
            }

            // Если настройки ИЭК
            if (settings.HasFlag(QNXConfigurationActivity.Config_CEE))
            {
                RemoveCsvIfEmptyUf(fileNames, script, "/TM/uduchet.uf", ObjId.ETask.CEE);

                if (RemoveIfEmpty(fileNames, script, "/TM/cnt.cfg"))
                {
                    script.AppendFormat("rm /TM/cnt_v*.cfg\n");
                }

                for (var i = 1; i <= 24; i++)
                {
                    RemoveIfEmpty(fileNames, script, string.Format("/TM/utstii{0}.cfg", i));
                }
            }

            // Если настройки ТМ
            if (settings.HasFlag(QNXConfigurationActivity.Config_TM))
            {
                RemoveCsvIfEmptyUf(fileNames, script, "/TM/udmp2.uf", ObjId.ETask.Module);
                RemoveCsvIfEmptyUf(fileNames, script, "/TM/udcp2.uf", ObjId.ETask.Subbloc);

                RemoveIfEmpty(fileNames, script, "/TM/setsmp02.uf");

                RemoveIfEmpty(fileNames, script, "/TM/utit.uf");
                RemoveIfEmpty(fileNames, script, "/TM/uts3.uf");
                RemoveIfEmpty(fileNames, script, "/TM/uts.uf");
                RemoveIfEmpty(fileNames, script, "/TM/utu.uf");
                RemoveIfEmpty(fileNames, script, "/TM/uti.uf");
                RemoveIfEmpty(fileNames, script, "/TM/utii2.uf");

                RemoveIfEmpty(fileNames, script, "/TM/in_event.ini");
                RemoveIfEmpty(fileNames, script, "/TM/calculate.csv");
                RemoveIfEmpty(fileNames, script, "/TM/inout.tm.csv");
            }

            RemoveIfEmpty(fileNames, script, "/TM/melnoro.tgz");

            RemoveIfEmpty(fileNames, script, "/TM/devs.ied.csv");
            RemoveIfEmpty(fileNames, script, "/TM/inout.ied.csv");
            RemoveIfEmpty(fileNames, script, "/TM/inout.kp.csv");

            if (settings.HasFlag(QNXConfigurationActivity.RducfgIni))
            {
                RemoveIfEmpty(fileNames, script, "/TM/rducfg.ini");
            }

            if (settings.HasFlag(QNXConfigurationActivity.AddrconvIni))
            {
                RemoveIfEmpty(fileNames, script, "/TM/addrconv.ini");
            }

            RemoveIfEmpty(fileNames, script, "/TM/jcd.ini");

            RemoveIfEmpty(fileNames, script, "/TM/config.dat.arh");

            // Поместить все фалы в папки:
            // /etc/userinit => /TM
            // /etc/appinit => /TM
            // /etc/netstart => <адрес>
            // Остальные без изменения
            GenerateMoveFromTmp(fileNames, script, ResultCopyOrMoveFileName, "/etc/config/sysinit");

            // Обновить прошивку на ходу (считать версии, рестартануть сервиса получения параметров)
            script.Append("chmod 0777 " + UtilMelnoro + "\n");
            // The melnoro output is appended to the write report after melnoro is made executable.
            script.Append(UtilMelnoro + " -ufa >> " + ReportDir + "/writeConfig.txt\n");

            ChmodEtcFiles(script);

            script.Append("chmod 0666 /TM/*.csv\n");
            script.Append("chmod -R 0666 /TM/*.ini\n");
            script.Append("chmod -R 0666 /InDev/*.ini\n");

            var inevAseutpExistUfModification = fileNames.Any(f => f.EndsWith("/TM/udiu.uf"));
            // ASEUTP можно перезагружать только при изменении конфигурационного файла по ИНУ
            if (inevAseutpExistUfModification)
            {
                script.Append("slay -f -sSIGUSR2 ASUTP\n");
            }
            else
            {
                script.Append("slay -f -sSIGKILL ASUTP\n");
            }

            // Перезапуск программы IEC-104
            script.Append("slay -f iec104\n");

            // Unlike the NS variant, this script adds no end marker to the report.
            script.Append("rm $0\n");

            return script.ToString();
        }

        /// <summary>
        /// Copies or moves each staged file from under /tmp/MelnoroCfg to the same path with that
        /// prefix cut off. For example, /tmp/MelnoroCfg/TM/udiu.uf goes to /TM/udiu.uf. Substring
        /// assumes every handled path starts with the prefix; a path shorter than it throws
        /// ArgumentOutOfRangeException. Paths that match no branch produce no command.
        /// </summary>
        private static void GenerateMoveFromTmp(IEnumerable<string> fileNames, StringBuilder scriptPost, string filePathResult,
            string sysinitFilePath)
        {
            var isFirst = true;

            var sysinit = !string.IsNullOrWhiteSpace(sysinitFilePath) ? sysinitFilePath : "/etc/config/sysinit";

            // Поместить все фалы в папки:
            // /etc/userinit => /TM
            // /etc/appinit => /TM
            // /etc/netstart => <адрес>
            // Остальные без изменения
            foreach (var f in fileNames)
            {
                // The first file's command truncates the log with ">", and later ones append with
                // ">>". "2>&1" sends errors to the same log. With an empty filePathResult, nothing
                // is redirected.
                var resultFilePathOperation = !string.IsNullOrEmpty(filePathResult) 
                    ? (isFirst ? ">" : ">>") + filePathResult + " 2>&1"
                    : string.Empty;

                if (isFirst)
                {
                    isFirst = false;
                }

                // Matching is by suffix, so the sysinit path and the /etc start-up files are
                // recognised wherever they were staged. These are copied rather than moved, after
                // chmod 0777, so the staged copy stays in /tmp/MelnoroCfg.
                if (f.EndsWith(sysinit) || f.EndsWith("/etc/userinit") || f.EndsWith("/etc/appinit")
                    || f.EndsWith("/etc/netstart") || f.EndsWith("/etc/netstartOptions"))
                {
                    scriptPost.Append("chmod 0777 " + f + "\n");
                    // Перемещение в исходную папку
                    scriptPost.AppendFormat("cp {0} {1}{2}\n", f, f.Substring(PrefixReplacedFiles.Length),
                        resultFilePathOperation);
                }
                else if (f.StartsWith(PrefixReplacedFiles))
                {
                    // The old /TM copy of a .uf file and its "b" companion are removed before the
                    // new file is moved in. This stops the companion of the previous version from
                    // staying next to the new file.
                    if (f.EndsWith(".uf"))
                    {
                        // Удалить файлы *.uf и *.ufb
                        var ufPath = ExtensionsPath.CombineUnix("/TM/", Path.GetFileName(f));

                        scriptPost.AppendFormat("rm " + ufPath + "\n");

                        scriptPost.AppendFormat("rm " + ufPath + "b\n");
                    }

                    scriptPost.AppendFormat("mv -v -f {0} {1}{2}\n", f, f.Substring(PrefixReplacedFiles.Length), resultFilePathOperation);
                }
            }
        }

        /// <summary>
        /// Удалить файл csv (0...255), если не было соответствующего uf-файла
        /// </summary>
        /// <param name="fileNames">Все файлы</param>
        /// <param name="scriptPost">Скрипт</param>
        /// <param name="fileUf">Uf-файл</param>
        /// <param name="task">Задача</param>
        private static void RemoveCsvIfEmptyUf(IEnumerable<string> fileNames, StringBuilder scriptPost, string fileUf,
            ObjId.ETask task)
        {
            if (!fileNames.Any(f => f.EndsWith(fileUf)))
            {
                // AppendFormat treats the built text as a format string, so a path containing { or
                // } would throw FormatException.
                scriptPost.AppendFormat("rm " + fileUf + "\n");

                if (fileUf.EndsWith(".uf"))
                {
                    scriptPost.AppendFormat("rm " + fileUf + "b\n");
                }
            }

            scriptPost.AppendFormat(string.Format("rm /TM/*.{0}.csv\n", (int)task));
        }

        /// <summary>
        /// Удалить uf-файл, если не было uf-файла
        /// </summary>
        /// <param name="fileNames">Все файлы</param>
        /// <param name="scriptPost">Скрипт</param>
        /// <param name="fileUf">Uf-файл</param>
        /// <param name="task">Задача</param>
        private static void RemoveCsvUf(IEnumerable<string> fileNames, StringBuilder scriptPost, string fileUf,
            ObjId.ETask task)
        {
            // This is the opposite case to RemoveCsvIfEmptyUf: it removes the old uf/ufb only when
            // a new uf is being uploaded. Calling both for the same file means the old pair is
            // removed whether or not a new one comes. Names that don't end in .uf are ignored.
            if (!fileUf.EndsWith(".uf") || !fileNames.Any(f => f.EndsWith(fileUf))) return;

            scriptPost.AppendFormat("rm " + fileUf + "\n");
            scriptPost.AppendFormat("rm " + fileUf + "b\n");
        }

        /// <summary>
        /// Удалить файл, если не было соответствующего конфигурационного файла
        /// </summary>
        /// <param name="fileNames">Все файлы</param>
        /// <param name="scriptPost">Скрипт</param>
        /// <param name="filename">Имя файла</param>
        private static bool RemoveIfEmpty(IEnumerable<string> fileNames, StringBuilder scriptPost, string filename)
        {
            // Returns true only when a rm was emitted, meaning no uploaded file ends with
            // filename. Callers use this to remove related files as well.
            if (fileNames.Any(f => f.EndsWith(filename)))
            {
                return false;
            }

            if (filename.EndsWith(".uf"))
            {
                scriptPost.AppendFormat("rm " + filename + "b\n");
            }

            scriptPost.AppendFormat("rm " + filename + "\n");

            return true;
        }

        public static string GeneratePredScript(int numberSession, Controller kp, KP_HotReserveType type, bool isNetworkSettings = false, bool isHotStandbySettings = false)
        {
            var script = new StringBuilder();

            // The report file is truncated on sessions whose number is a multiple of 10 (0, 10,
            // 20…) and appended to otherwise. This keeps writeConfig.txt from growing without
            // bound.
            HeadScript(script, "PredScript", numberSession, numberSession%10 == 0);

            script.Append("mkdir -p /TM\n");
            script.Append("mkdir -p /InDev\n");
            script.Append("mkdir -p /home\n");
            script.Append("mkdir -p /home/dalridex\n");
            script.Append("mkdir -p /home/www\n");

            // Остановить все действия и перезапустить 
            script.Append(UtilMelnoro + " -runcmd\n");

            // Создать новую папку /tmp/MelnoroCfg для хранения файлов на время настройки
            script.Append("rm -r " + ConfigDir + "/*\n");
            // mkdir -p runs after the rm, so the staging tree exists whether or not the rm found
            // anything.
            script.Append("mkdir -p " + ConfigDir + "\n");
            script.Append("mkdir -p " + ConfigDir + "/bin\n");
            script.Append("mkdir -p " + ConfigDir + "/etc\n");
            script.Append("mkdir -p " + ConfigDir + "/etc/config\n");
            script.Append("mkdir -p " + ConfigDir + "/TM\n");
            script.Append("mkdir -p " + ConfigDir + "/InDev\n");

            // The non-short-circuit | on two bools gives the same result as ||. The number is
            // written only for active hot reserve when network or hot-standby settings are sent.
            if (kp.HotReserveActive && (isNetworkSettings | isHotStandbySettings))
            {
                // НЕ присваивать типу КП - отменит действия
                // Записать номер в /etc/mp
                script.Append(SetNumberMPInHotStandby(type));
            }

            // КП идет работает в обычном режиме
            if (!kp.HotReserveActive && isHotStandbySettings)
            {
                script.Append(SetNumberMPInHotStandby(KP_HotReserveType.MainController));
            }

            script.Append("rm $0\n");

            return script.ToString();
        }

        /// <summary>
        /// Генерация скрипта настроек системы
        /// </summary>
        /// <param name="kp">КП</param>
        /// <param name="fileNames">Файлы</param>
        /// <param name="hasSysFile">Есть ли файл системы</param>
        public static string GenerateSystemSettingsPostScript(Controller kp, IEnumerable<string> fileNames, bool hasSysFile = false)
        {
            var script = new StringBuilder();

            var sysinit = !string.IsNullOrWhiteSpace(kp.Config.SysinitFilePath)
                ? kp.Config.SysinitFilePath
                : "/etc/config/sysinit";

            if (hasSysFile)
            {
                // Управление в QNX необходимо, чтобы не создавалась новая конфигурация из сценария - используется для
                // создания настроек поставки - сначала нужно прошить настройки временно (без /etc/config/sysinit), 
                // а уж затем конфигурацию с sysinit без сценария. Иначе сценарий всегда попадает в конфигурацию. То 
                // же касается сетевых параметров!
                script.AppendFormat("cp -f {0} {0}.bak\n", sysinit);
            }

            // Поместить все фалы в папки:
            // /etc/userinit => /TM
            // /etc/appinit => /TM
            // /etc/netstart => <адрес>
            // Остальные без изменения
            GenerateMoveFromTmp(fileNames, script, ResultCopyOrMoveFileName, sysinit);

            // Runs after the copy so the permissions apply to the new sysinit.
            script.Append("chmod 0777 " + sysinit + "\n");
            script.Append("rm $0\n");

            return script.ToString();
        }

        public static string GenerateNetworkPostScript(Controller kp, IEnumerable<string> fileNames, bool hasSysFile = false)
        {
            var script = new StringBuilder();

            var sysinit = !string.IsNullOrWhiteSpace(kp.Config.SysinitFilePath)
                ? kp.Config.SysinitFilePath
                : "/etc/config/sysinit";

            if (hasSysFile)
            {
                // Управление в QNX необходимо, чтобы не создавалась новая конфигурация из сценария - используется для
                // создания настроек поставки - сначала нужно прошить настройки временно (без /etc/config/sysinit), 
                // а уж затем конфигурацию с sysinit без сценария. Иначе сценарий всегда попадает в конфигурацию. То 
                // же касается сетевых параметров!
                script.AppendFormat("cp -f {0} {0}.bak\n", sysinit);
            }

            // Поместить все фалы в папки:
            // /etc/userinit => /TM
            // /etc/appinit => /TM
            // /etc/netstart => <адрес>
            // Остальные без изменения
            GenerateMoveFromTmp(fileNames, script, ResultCopyOrMoveFileName, sysinit);

            ChmodEtcFiles(script);
            script.Append("chmod 0777 " + sysinit + "\n");

            //Удалить номер в папке /etc/ при наличии файлов /etc/mp1 и /etc/mp2 или если КП в горячем резерве нет возможности обновлять /etc/mp1 и /etc/mp2 - старые исключить
            script.Append(DeleteObsoleteNumbersInHotStandby());

            // The "None" number is written only for controllers that support hot reserve on QNX
            // and are not currently in it.
            if (!kp.HotReserveActive && kp.SupportHotReserveOnQNX())
            {
                script.Append(SetNumberMPInHotStandby(KP_HotReserveType.MainController));
            }

            script.Append("rm $0\n");

            return script.ToString();
        }

        /// <summary>
        /// Получить предварительный скрипт сброса настроек на состояние фабрики
        /// </summary>
        public static string GenerateFactoryPredScript(int numberSession)
        {
            var script = new StringBuilder();

            script.AppendLine("#!/bin/sh");
            // noArg is set only when the script is run without an argument. Only that case clears
            // /tmp, starts a new report and saves the ini/csv files.
            script.AppendLine("if [ $1 ] ; then noArg='' ; else noArg='arg' ; fi");
            // Services are killed before their files are deleted, so they cannot rewrite them
            // during cleanup.
            script.AppendLine("slay -f -s SIGKILL ipse144 iu_god msgdt fscn iec104 ASUTP device spvis sbor* accsrv accsrv_ns accsrv_os");
            script.AppendLine("slay -f -s SIGKILL stacan rxcan ctask DaemonC DaemonT prdata");
            script.AppendLine("slay -f -s SIGKILL eventmq archmq archbufer xrcfrm xdispprh prii41 xi41 tmm iu_queue iu_timer");
            script.AppendLine("slay -f -s SIGABRT sbor*");
            script.AppendLine("if [ $noArg ] ; then");
            script.AppendLine("rm -r /tmp/*");
            script.AppendLine("mkdir -p /tmp");
            script.AppendLine("mkdir -p /tmp/MelnoroRep");
            script.AppendLine("mkdir -p /tmp/MelnoroCfg");
            script.AppendLine(EchoSession(numberSession) + " Factory pred script > /tmp/MelnoroRep/factoryConfig.txt");
            script.AppendLine("mv -f /TM/filesrv.ini /tmp/MelnoroCfg/filesrv.ini");
            script.AppendLine("mv -f /TM/hardware.ini /tmp/MelnoroCfg/hardware.ini");
            script.AppendLine("mv -f /TM/updater.ini /tmp/MelnoroCfg/updater.ini");
            script.AppendLine("mv -f /TM/info.csv /tmp/MelnoroCfg/info.csv");
            script.AppendLine("fi");
            // These deletions run in both cases. info.csv is restored right after, from whatever
            // copy exists in /tmp/MelnoroCfg.
            script.AppendLine("rm -f /TM/*.ini");
            script.AppendLine("rm -f /TM/*.csv");
            script.AppendLine("mv -f /tmp/MelnoroCfg/info.csv /TM/info.csv");
            script.AppendLine("rm -rd /tmp/MelnoroRep");
            script.AppendLine("rm -rd /Reports");
            script.AppendLine("rm -rd /Rescue");
            script.AppendLine("rm -rd /Rep");
            script.AppendLine("rm -f /*.sh");
            script.AppendLine("rm -f /*.cmd");
            script.AppendLine("rm -f /*.res");
            script.AppendLine("rm -f /*.tar");
            script.AppendLine("rm -f /*.gz");
            script.AppendLine("rm -f /*.tx?");
            script.AppendLine("rm -f /TM/*.bak");
            script.AppendLine("rm -f /TM/*.bk");
            script.AppendLine("rm -f /TM/*.tmp");
            script.AppendLine("rm -f /TM/*.tx?");
            script.AppendLine("rm -f /TM/*.tbl");
            script.AppendLine("rm -f /TM/*.log");
            script.AppendLine("rm -f /TM/*.dat");
            script.AppendLine("rm -f /TM/*.sh");
            script.AppendLine("rm -f /TM/*.ion");
            script.AppendLine("rm -f /TM/*.runcd");
            script.AppendLine("rm -f /TM/*.bin");
            script.AppendLine("rm -f /TM/*.old");
            script.AppendLine("rm -f /TM/cnt*.cfg");
            script.AppendLine("rm -f /TM/utstii*.cfg");
            script.AppendLine("rm -f /TM/offile.b");
            script.AppendLine("rm -f /TM/_*");
            script.AppendLine("rm -f /TM/*_");
            script.AppendLine("rm -f /TM/*.st");
            script.AppendLine("rm -f /TM/*.cls");
            script.AppendLine("rm -f /TM/acquisitio.n");
            script.AppendLine("rm -f /TM/task.off");
            script.AppendLine("rm -f /TM/*.task");
            script.AppendLine("rm -f /TM/*.mp02");
            script.AppendLine("rm -f /TM/config.dat.arh");
            script.AppendLine("rm -f /TM/file0*");
            script.AppendLine("rm -f /TM/file1*");
            script.AppendLine("rm -f /TM/*.uf*");
            script.AppendLine("rm -f /TM/*$");
            script.AppendLine("rm -f /TM/*.tar");
            script.AppendLine("rm -f /TM/*.gz");
            script.AppendLine("rm -f /InDev/*.log");
            script.AppendLine("rm -f /InDev/*$");
            script.AppendLine("rm -f /InDev/*.tar");
            script.AppendLine("rm -f /InDev/*.gz");
            script.AppendLine("rm -f /InDev/*.sin");
            script.AppendLine("rm -f /TM/JRN/*");
            script.AppendLine("rm -r /InDev/sav/*");
            script.AppendLine("rm -r /InDev/tmp/*");
            script.AppendLine("rm -r /InDev/logs/*");
            script.AppendLine("rm -r /TM/base/*");
            script.AppendLine("rm -r /TM/i104/*");
            script.AppendLine("rm -r /TM/logs/*");
            script.AppendLine("rm -r /TM/uchet.dir/*");
            script.AppendLine("rm -rd /TM/TM");
            script.AppendLine("rm -rd /TM/InDev");
            script.AppendLine("rm -rd /TM/home");
            script.AppendLine("rm -rd /TM/bin");
            script.AppendLine("rm -rd /logs");
            script.AppendLine("echo '  End script' >> /tmp/MelnoroRep/factoryConfig.txt");
            script.AppendLine("rm $0");

            // AppendLine ends lines with the platform newline. Carriage returns are stripped
            // because sh would read a trailing \r as part of each command.
            return script.ToString().Replace("\r", string.Empty);
        }

        public static string GenerateFactoryPostScript(int numberSession)
        {
            var script = new StringBuilder();

            script.AppendLine("#!/bin/sh");
            script.AppendLine(EchoSession(numberSession) + " Factory post script >> /tmp/MelnoroRep/factoryConfig.txt");
            // This undoes the moves in the pred script. info.csv and the saved ini files return to
            // /TM after cleanup.
            script.AppendLine("mv -f /tmp/MelnoroCfg/info.csv /TM/info.csv");
            script.AppendLine("mv -f /tmp/MelnoroCfg/*.ini /TM");
            script.AppendLine("echo '  Folder /' >> /tmp/MelnoroRep/factoryConfig.txt");
            script.AppendLine("ls / >> /tmp/MelnoroRep/factoryConfig.txt");
            script.AppendLine("echo '  Folder /TM' >> /tmp/MelnoroRep/factoryConfig.txt");
            script.AppendLine("ls /TM >> /tmp/MelnoroRep/factoryConfig.txt");
            script.AppendLine("echo '  Folder /InDev' >> /tmp/MelnoroRep/factoryConfig.txt");
            script.AppendLine("ls /InDev >> /tmp/MelnoroRep/factoryConfig.txt");
            script.AppendLine(UtilMelnoro + " -runcmd");
            script.AppendLine("echo '  End script' >> /tmp/MelnoroRep/factoryConfig.txt");
            script.AppendLine("rm $0");
            // This kills every sh process, including the one running this script. It must stay
            // last, because nothing after it would run.
            script.AppendLine("slay -f -s SIGKILL sh");

            return script.ToString().Replace("\r", string.Empty);
        }

        #region FlashDisk

        public static string GenerateCreateFlashDiskScript()
        {
            var script = new StringBuilder();

            // Old image folders are removed before unpacking so that nothing left over from a
            // previous image mixes with the new one.
            script.Append("mkdir -p /OBRAZE" + "\n");
            script.Append("rm -fR /OBRAZE/ETC" + "\n");
            script.Append("rm -fR /OBRAZE/TM" + "\n");
            script.Append("rm -fR /OBRAZE/FS" + "\n");
            script.Append("rm -fR /OBRAZE/CONTROLLER" + "\n");
            script.Append("rm -fR /OBRAZE/BOOTS" + "\n");
            script.Append("rm -fR /OBRAZE/CP2" + "\n");
            script.Append("rm -fR /OBRAZE/USPD" + "\n");
            script.Append("rm -fR /OBRAZE/MP04" + "\n");
            // Распаковать систему в папку (tgz - игнорирует системные файлы устройства)
            script.Append("mv /tmp/system.tar.gz /OBRAZE/system.tar.gz" + "\n");
            script.Append("cd /OBRAZE" + "\n");
            // gzip -d replaces system.tar.gz with system.tar. tar then extracts into /OBRAZE,
            // which is why the cd comes first.
            script.Append("nice -n2 gzip -df system.tar.gz" + "\n");
            script.Append("nice -n2 tar -xf system.tar" + "\n");
            script.Append("rm $0" + "\n");

            return script.ToString();
        }

        /// <summary>
        /// Скрипт до создания дисковой виртуализации
        /// </summary>
        public static string GenerateCreateFlashDiskOnControllerPredScript(string vdirUtilFilePath, bool isVirtualTMP)
        {
            // Конвертировать новый путь в старый (обновление - сохранить совместимость ревизия - 29.09.18)
            var vdirUtilFileName = vdirUtilFilePath.StartsWith("/bin/") ? Path.GetFileName(vdirUtilFilePath) : vdirUtilFilePath;

            var script = new StringBuilder();

            script.Append("rm -f /TM/eventmq\n");
            // eventmq is removed before the software is stopped.
            script.Append(UtilMelnoro + " -killsoft\n");
            // Only vdir processes whose command line mentions /ReFo are killed.
            script.Append("kill $(ps aux | grep 'vdir.*/ReFo' | awk '{print $1}')\n");
            script.Append("chmod +xwr /bin\n");

            if (isVirtualTMP)
            {
                script.Append("chmod +x " + vdirUtilFilePath + "\n");
                script.Append(vdirUtilFileName + " -D -m40M -n /tmp\n");
            }

            script.Append("rm $0\n");

            return script.ToString();
        }

        /// <summary>
        /// Получить скрипт создания дисковой виртуализации на ОС
        /// </summary>
        public static string GenerateCreateFlashDiskOnControllerScript(string vdirUtilFilePath)
        {
            // Конвертировать новый путь в старый (обновление - сохранить совместимость ревизия - 29.09.18)
            var vdirUtilFileName = vdirUtilFilePath.StartsWith("/bin/") ? Path.GetFileName(vdirUtilFilePath) : vdirUtilFilePath;

            var script = new StringBuilder();

            // d is a shell variable on the controller. The vdir target, the archive copy and the
            // extraction all use it, so changing it here moves all of them.
            script.Append("d=/ReFo" + "\n");
            script.Append("chmod +x " + vdirUtilFilePath + "\n");
            script.Append(vdirUtilFileName + " -D -m40M -n $d" + "\n");

            // Подготовка к распаковке Flash-диска (upgrade.srv уже записал файл)
            // Переместить файлы относительно корневой папки для ее очистки (управление очисткой)
            script.Append("cp -f /tmp/TM/CFG/system.tar.gz $d" + "\n");
            // Очистить корневую папку - ведь вдруг на диске vdir будут файлы - все их удалить (exec)
            script.Append("rm -fR /tmp/*" + "\n");
            // gzip -d replaces system.tar.gz with system.tar in $d. The cd comes before tar so
            // extraction lands in $d.
            script.Append("nice -n2 gzip -df $d/system.tar.gz" + "\n");
            script.Append("cd $d" + "\n");
            script.Append("nice -n2 tar -xf $d/system.tar" + "\n");
            // Удалить все файлы, чтобы не занимали место (это всегда action из updater)
            script.Append("rm $d/system.tar" + "\n");
            script.Append("rm $0" + "\n");

            return script.ToString();
        }

        #endregion

        #region SyncBufferState

        /// <summary>
        /// Получить скрипт удаления обработанных номеров в горячем резерве  (после определения роли КП)
        /// </summary>
        public static string DeleteObsoleteNumbersInHotStandby()
        {
            return "rm /etc/mp1 /etc/mp2\n";
        }

        /// <summary>
        /// Получить скрипт удаления обработанного номера в горячем резерве  (после определения роли КП)
        /// </summary>
        public static string DeleteNumberInHotStandby()
        {
            return "rm /etc/mp\n";
        }

        /// <summary>
        /// Получить скрипт о получении номера MP в /etc/mp
        /// </summary>
        public static string GetContentMPInHotStandbyNumber()
        {
            return "cat /etc/mp\n";
        }

        /// <summary>
        /// Получить скрипт о записи номера MP в /etc/mp
        /// </summary>
        public static string SetNumberMPInHotStandby(KP_HotReserveType type)
        {
            // The file holds a single number with a newline; echo writes over any earlier value.
            var kitNumber = (int)type.ToKitNumber();
            // 0 no HotStandby, 1 main in ReserveGroup, 2 reserve in ReserveGroup

            return string.Format("echo \"{0}\" > {1}\n", kitNumber, "/etc/mp");
        }

        /// <summary>
        /// Записать роль КП
        /// </summary>
        public static string SetRoleInHotStandby(KP_HotReserveType type)
        {
            // Any type not recognised as reserve, including None, maps to -main.
            return UtilHotServer + (type.IsReserveController() ? " -reserve\n" : " -main\n");
        }

        /// <summary>
        /// Веключить/выключить сервисный режим
        /// </summary>
        public static string SetServiceMode(bool enable)
        {
            return UtilHotServer + (enable ? " -service\n" : " -work\n");
        }
        #endregion

        #region Текстовые поля

        /// <summary>
        /// Получить строку - номер сеанса связи
        /// </summary>
        private static string EchoSession(int session)
        {
            // `date` is in backticks, so the time is taken on the controller when the line runs.
            // Session 7 gives "echo [Session 7, `date`]".
            return string.Format("echo [Session {0}, `date`]", session);
        }

        /// <summary>
        /// Добавить запись обновления прав
        /// </summary>
        private static void ChmodEtcFiles(StringBuilder scriptPost)
        {
            scriptPost.Append("chmod 0777 /etc/userinit /etc/appinit /etc/netstart\n");
        }

        /// <summary>
        /// Скрипт начала программы
        /// </summary>
        private static void HeadScript(StringBuilder script, string text, int numberSession, bool newReport)
        {
            // The shebang must be the first line. The report directory is created before the echo
            // so the redirect target exists.
            script.Append("#!/bin/sh\n");
            // Создать папку для хранения отчетов (при получении настроек из /tmp/скрипт уничтожается и гасится)
            script.Append("mkdir -p " + ReportDir + "\n");
            // With newReport the report is truncated with ">"; otherwise the line is appended.
            script.Append(EchoSession(numberSession) + " " + text + " " + (newReport ? ">" : ">>") +
                " /tmp/MelnoroRep/writeConfig.txt\n");
        }

        #endregion
    }
}
