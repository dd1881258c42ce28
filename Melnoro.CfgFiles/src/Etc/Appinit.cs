/*
 * Builds the controller's /etc/appinit shell script and a one-shot /TM/update.sh from a Controller
 * model, and reads an existing appinit back into that model. FromModel writes both files. The
 * generated appinit does first-start setup only when called without arguments, then always kills
 * and relaunches autodetect, tcp2serial and iec104. The launch lines come from the
 * transparent-mode RS interfaces and the IEC104 channels. ToModel reverses this by parsing those
 * same launch lines back into interface and channel settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Grid;
using Melnoro.CfgFiles.Common.Wrappers.Sh;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.Etc
{
	internal static class Appinit
	{
		/// <summary> Формат параметров "tcp2serial -p {0} -s {1} -b {2} -c {3} &" </summary>
		private const string Tcp2SerialTemplate = "./tcp2serial -p {0} -s {1} -b {2} -c {3} &";
		/// <summary> Местоположение данного сервиса </summary>
		private const string CurrentLocationPath = "./";

		//tcp2serial options
		private const string AttributePortNum = "-p";
		/// <summary>
		/// The iec104 parser also uses "-c", to pick out channel numbers.
		/// </summary>
		private const string AttributeSerialPortName = "-s";
		private const string AttributeBaudrate = "-b";
		private const string AttributeComPortSettings = "-c";
		private const string BackgroundMode = "&";
		private const char AttributeDelimeter = ' ';

		/// <summary>
		/// The appinit file is written before update.sh, whose only job is to rerun appinit with an
		/// argument.
		/// </summary>
		internal static void FromModel(Controller kp, string dir)
		{
			GenerateAppInitFile(kp, dir);
			GenerateAppInitScriptFile(dir);
		}

		internal static void GenerateAppInitFile(Controller kp, string dir)
		{
			// The output goes to dir/etc/appinit, with the file name taken from the target path.
			string appinitfilePath = Path.Combine(dir, "etc").CombineWin(Path.GetFileName("/etc/appinit"));
			//Autogenerate file. Not for editing

			StringBuilder builder = new StringBuilder();
			builder.AppendLine("#!/bin/sh");
			builder.AppendLine(ShellWrapper.HeaderFile(kp.Config.MACAddress, "Autogenerate file. Not for editing"));

			// The order matters: the cd /TM line must come before every later ./program line so
			// those relative paths resolve inside /TM.
			LoadSetup(builder);
			LoadLogicOnFirstStart(kp, builder);

			RestartingMainPrograms(kp, builder);
			
			builder.AppendLine("echo \"Script finished.\"");

			// Both writers replace CR characters and encode the text as code page 1251. AppendLine
			// may emit CRLF, and a CR at the end of a sh line would become part of each command.
			var cp1251 = Encoding.GetEncoding(1251); 
			var bytes = cp1251.GetBytes(builder.ToString().Replace("\r", String.Empty));
			File.WriteAllBytes(appinitfilePath, bytes);
		}

		/// <summary>
		///     Устанавливаем рабочую директорию в начале, чтобы пути были проще
		/// </summary>
		internal static void LoadSetup(StringBuilder builder)
		{
			if (builder == null) return;

			builder.AppendLine("# Устанавливаем рабочую директорию в начале, чтобы пути были проще");
			// If the script cannot change directory it exits with status 1 rather than starting
			// programs from the wrong place.
			builder.AppendLine("cd /TM || exit 1 # Выходим, если не можем перейти в директорию");
			builder.AppendLine();
		}

		/// <summary>
		///     Загрузка команд при первого запуска (т.е. без каких либо параметров)
		/// </summary>
		internal static void LoadLogicOnFirstStart(Controller kp, StringBuilder builder)
		{
			if (builder == null) return;

			builder.AppendLine("# --- Системные настройки при первом запуске ---");
			// The block runs only when the first argument is empty. update.sh passes "restart", so
			// an update run goes to the else branch and skips the system setup.
			builder.AppendLine("if [ -z \"$1\" ]; then");
			builder.AppendLine("\techo \"Initial Start of the controller script\"");
			builder.AppendLine();

			// CP and USPD controller types also run /etc/testMode. This line is written without
			// the tab indent used inside the block.
			if (kp.IsCPControllerType() || kp.IsUSPDControllerType())
			{
				builder.AppendLine("sh /etc/testMode");
				builder.AppendLine();
			}

			builder.AppendLine("\t# Настройка прав и директорий");
			builder.AppendLine("\tchmod 04755 /bin/sin /bin/netstat");
			// The work directories are removed before vdir recreates them at fixed sizes below.
			builder.AppendLine("\trm -rf /vlogs /vtm /tmp /TM/TM_TMP");
			builder.AppendLine("\trm -rf /vlogs /vtm /tmp /TM/TM_TMP");
			builder.AppendLine();

			builder.AppendLine("\t# Создание виртуальных директорий");
			builder.AppendLine("\tvdir -M -m10M -n /vlogs");
			builder.AppendLine("\tvdir -M -n /vtm");
			builder.AppendLine("\tvdir -M -m40M -n /tmp");
			builder.AppendLine();

			builder.AppendLine("\t# Запуск фоновых служб");
			builder.AppendLine("\t/test/detect > /ram/detect.txu &");
			builder.AppendLine("\t./ipse144 &");
			builder.AppendLine();

			builder.AppendLine("\t# Даем время на запуск ipse144 перед запуском зависимой службы");
			// The generated script waits two seconds between ipse144 and ASUTP, as its own comment
			// says.
			builder.AppendLine("\tsleep 2");
			builder.AppendLine("\t/InDev/ASUTP &");
			builder.AppendLine();
			builder.AppendLine("else");
			builder.AppendLine("\techo \"Restarting core services\"");
			builder.AppendLine("fi");
			builder.AppendLine();
		}

		/// <summary>
		/// The generated script runs appinit with the "restart" argument, appends its output to
		/// /TM/update.res, and then deletes itself through rm $0.
		/// </summary>
		internal static void GenerateAppInitScriptFile(string dir)
		{
			string source = "/etc/appinit";
			string destinationfile = "/TM/update.sh";
			string scriptFilePath = Path.Combine(dir, "TM").CombineWin(Path.GetFileName(destinationfile));
			StringBuilder sb = new StringBuilder();
			// Устанавливаем вывод в файл обновлений
			sb.AppendFormat("{0} restart >> {1}\n", source, @"/TM/update.res");
			// Автоудаление
			sb.Append("rm $0"); // команда rm нужна для уничтожения данного скрипта
			sb.AppendLine();

			var cp1251 = Encoding.GetEncoding(1251);
			var bytes = cp1251.GetBytes(sb.ToString().Replace("\r", String.Empty));
			File.WriteAllBytes(scriptFilePath, bytes);
		}

		//оставлено на случай нового формата работы с программами
		internal static void LoadWithoutArgumentsWork(StringBuilder builder)
		{
			//При отсутствии аргументов выполняется запуск контроллера
			//Если есть аргументы, то считать что сценарий перезапуска программ
			builder.AppendLine("# При отсутствии аргументов выполняется запуск контроллера");
			builder.AppendLine("# Если есть аргументы, то считать что сценарий перезапуска программ");
			// The emitted line sets the shell variable restart to 1 when any argument is given.
			// The $restart checks emitted by LoadRebootHandler and LoadResidencyPrograms depend on
			// this line coming first in the script.
			builder.AppendLine("if [ $1 ] ; then restart=1 ; else restart='' ; fi");
			builder.AppendLine();
		}

		/// <summary>
		/// This variant branches on $restart rather than $1, so it needs LoadWithoutArgumentsWork's
		/// output earlier in the script.
		/// </summary>
		internal static void LoadRebootHandler(StringBuilder builder)
		{
			builder.AppendLine("#-----------------------------");
			builder.AppendLine("# Настройка системы");
			builder.AppendLine("if [ $restart ] ; then");
			builder.AppendLine("\techo \"Restart $0\"");
			builder.AppendLine("else");
			builder.AppendLine("\techo \"Start $0\"");
			builder.AppendLine("\tchmod /bin/sin 04755");
			builder.AppendLine("\tchmod /bin/netstat 04755");
			builder.AppendLine("\trm -Rf /vlogs");
			builder.AppendLine("\trm -Rf /vtm");
			builder.AppendLine("\trm -Rf /tmp");
			builder.AppendLine("\trm -Rf /TM/TM_TMP");
			builder.AppendLine("\tvdir -M -m10M -n /vlogs");
			builder.AppendLine("\tvdir -M -n /vtm");
			builder.AppendLine("\tvdir -M -m40M -n /tmp");
			builder.AppendLine("\t/test/detect > /ram/detect.txu &"); //запуск программы-детектора
			builder.AppendLine("fi");
			builder.AppendLine();

			builder.AppendLine("cd /TM");
			builder.AppendLine();
		}

		/// <summary>
		/// These lines sit outside the first-start if block, so they run on every invocation, both
		/// at boot and on restart.
		/// </summary>
		internal static void RestartingMainPrograms(Controller kp, StringBuilder builder)
		{
			if (kp == null || builder == null) return;

			builder.AppendLine("# --- (Пере)запуск основных программ (выполняется всегда) ---");
			builder.AppendLine("echo \"Starting/Restarting main programs\"");
			builder.AppendLine();

			builder.AppendLine("# Убиваем старые процессы более надежным способом");
			// slay -f stops any running instances first, so the relaunch below does not leave
			// duplicate processes.
			builder.AppendLine("slay -f autodetect tcp2serial iec104");
			builder.AppendLine();

			builder.AppendLine("# Запускаем новые экземпляры");
			builder.AppendLine("./autodetect &");
			LoadTransparentModeData(kp, builder);
			LoadIEC104Data(kp, builder);
			
			builder.AppendLine();
		}

		/// <summary>
		/// Each program receives SIGABRT through its own slay line.
		/// </summary>
		internal static void DisablingMainPrograms(StringBuilder builder)
		{
			if (builder == null) return;

			builder.AppendLine("slay -f -s SIGABRT autodetect");
			builder.AppendLine("slay -f -s SIGABRT tcp2serial");
			builder.AppendLine("slay -f -s SIGABRT iec104");
		}

		internal static void LoadTransparentModeData(Controller kp, StringBuilder builder)
		{
			if (kp == null || builder == null) return;

			// Only interfaces that are InterfaceRS with transparent mode both present and active
			// produce a line. Each one becomes, for example, "./tcp2serial -p 4001 -s <name> -b
			// 9600 -c <settings> &".
			IEnumerable<InterfaceKP> intRS = kp.InterfacesRS();
			if (intRS.IsNullOrEmpty()) return;

			foreach (InterfaceKP intKP in intRS)
			{
				var intrs = intKP as InterfaceRS;
				if (intrs != null && intrs.TransparentMode.IsPresent && intrs.TransparentMode.Activity)
				{
					int port = intrs.TransparentMode.TCPIPPort;
					string nameInterface = intrs.NameInterface;
					int baudrate = intrs.TransparentMode.BaudRate;
					string serialPortSettings = intrs.TransparentMode.SerialPortSettings;
					string addedrow = string.Format(Tcp2SerialTemplate, port, nameInterface, baudrate, serialPortSettings);
					builder.AppendLine(addedrow);
				}
			}
		}

		internal static void LoadIEC104Data(Controller kp, StringBuilder builder)
		{
			if (kp == null || builder == null) return;

			// Channels are grouped by TCP port, and each group becomes one iec104 process.
			var channels = kp.Channels.CentersIEC104.ToArray();

			// группируем каналы по порту
			var groups = channels.GroupBy(c => c.TCPIPPort, c => c);

			// Lines are emitted only if at least one channel uses a port other than 2404. If every
			// channel is on 2404, nothing is appended here.
			if (channels.Any(pu => pu.TCPIPPort != 2404))
			{
				foreach (var group in groups)
				{
					// ReSharper disable once PossibleNullReferenceException
					int port = group.Key;
					var pusOnPort = group.ToList();

					// As an example, sections 1 and 2 on port 2405 and section 3 on 2406 produce
					// "./iec104 -c1 -c2 -p2405 &\t#<name of section 1>" and "./iec104 -c3 -p2406
					// &\t#<name of section 3>".
					if (pusOnPort.Count == 1)
					{
						// загоняем ПУ на отдельном порту в командную строку в формате
						// ./iec104 -c<Номер ТУ> -p<Порт TCP/IP> & // <Наименование ТУ>
						var pu = pusOnPort.FirstOrDefault();
						// ReSharper disable once PossibleNullReferenceException
						builder.AppendFormat("{0}{1} -c{2} -p{3} &\t#{4}\n", CurrentLocationPath, "iec104", pu.NumberSection, port, pu.Name);
					}
					else if (pusOnPort.Count > 1)
					{
						// загоняем несколько ПУ на одном порту в командную строку в формате
						// ./iec104 -c<Номер ТУ 1> -c<Номер ТУ 2> -p<Порт TCP/IP> & // <Наименование ТУ 1>
						string strCmdLine = "./iec104 ";
						// In the multi-channel line, the trailing comment carries only the first
						// channel's name.
						var pu = pusOnPort.FirstOrDefault();

						foreach (var center in pusOnPort)
						{
							strCmdLine += string.Format("-c{0} ", center.NumberSection);
						}
						// ReSharper disable once PossibleNullReferenceException
						strCmdLine += string.Format("-p{0} &\t#{1}\n", port, pu.Name);
						// strCmdLine already ends in "\n", so AppendLine adds a second line break
						// here.
						builder.AppendLine(strCmdLine);
					}   
				}
			}
		}

		internal static void LoadResidencyPrograms(Controller kp, StringBuilder builder)
		{
			builder.AppendLine("#-----------------------------");
			builder.AppendLine("# Запуск резидентных программ");
			// The block is guarded by the $restart variable that LoadWithoutArgumentsWork emits.
			builder.AppendLine("if [ not $restart ] ; then");
			builder.AppendLine("\t./ipse144 &");
			if (!kp.IsUSPDControllerType() && kp.IsNewQnxVersion14())
			{
				builder.AppendLine("\tsleep 2");
				builder.AppendLine("\tcd /InDev");
				builder.AppendLine("\t./ASUTP &");
			}

			if (kp.IsMPControllerType())
			{
				int wdn = kp.Log.DebugWatchdog;
				if (wdn > 0)
				{
					builder.AppendLine();
					// DebugWatchdog sets how many identical SIGUSR2 lines are written. A value of
					// 3 gives three lines, and zero or a negative value gives none.
					for (int i = 0; i < wdn; i++)
					{
						builder.AppendLine("slay -f -sSIGUSR2 Wdt");
					}
				}
			}

			builder.AppendLine("fi");
			builder.AppendLine();
		}

		//проверяет строку на пустоту, нуль или закомментированность
		internal static bool IsEmptyOrCommentLine(string line, out string comment)
		{
			comment = string.Empty;

			// Null and whitespace-only lines count as empty, and comment stays empty for them.
			if (string.IsNullOrWhiteSpace(line)) return true;
			if (line.TrimStart().StartsWith("#"))
			{
				// Every leading '#' is removed, so "  ## note" gives " note".
				comment = line.TrimStart().TrimStart('#');
				return true;
			}

			return false;
		}
		/// <summary>
		///     try to find the numberss wchich are contained in format {number1, number2, etc} use with shell {number1 number2 etc}
		/// </summary>
		/// <param name="line"></param>
		/// <param name="channelNumbers"></param>
		/// <param name="port"></param>
		/// <returns></returns>
		internal static bool TryParseIec104Port(string line, out List<int> channelNumbers, out int port)
		{
			channelNumbers = null;
			port = 0;

			// Until this check passes, both out values keep their reset values: null and 0.
			if (!ShellWrapper.ProcessDirTM(line, "iec104")) return false;

			channelNumbers = new List<int>();

			// default port
			port = 2404;

			// Values here are attached to their flag with no space between, the form
			// LoadIEC104Data writes. So "-c3" adds channel 3 and "-p2405" sets the port to 2405.
			foreach (string par in line.Split(AttributeDelimeter))
			{
				// A token that fails to parse is skipped. The line still returns true, keeping
				// whatever channels it has collected and the default port 2404.
				try
				{
					// числа незнаковые, знак не проверяемся
					if (par.StartsWith(AttributeComPortSettings)) channelNumbers.Add(int.Parse(par.Substring(2)));
					else if (par.StartsWith(AttributePortNum)) port = int.Parse(par.Substring(2));
				}
				catch (Exception)
				{
				}
			}

			return true;
		}

		/// <summary>
		///     Parse settings from tcp2serial line
		/// </summary>
		/// <param name="line"></param>
		/// <param name="port"></param>
		/// <param name="nameInterface"></param>
		/// <param name="baudrate"></param>
		/// <param name="serialPortSettings"></param>
		/// <returns></returns>
		internal static bool TryParseTcp2SerialSettings(string line, out int port, out string nameInterface, out int baudrate, out string serialPortSettings)
		{
			port = 0;
			nameInterface = string.Empty;
			baudrate = 0;
			serialPortSettings = string.Empty;

			// Unlike the iec104 form, the tcp2serial values are separate tokens after their flags.
			if (!ShellWrapper.ProcessDirTM(line, "tcp2serial")) return false;

			byte portindex = 0; //порт работы сервиса
			byte namestringindex = 0; //наименование com-порта
			byte baudrateindex = 0; //скорость работы
			byte settingsstringindex = 0; //настройки com-порта

			string[] sline = line.Split(AttributeDelimeter);

			// i is incremented before being stored, so each index points to the token after its
			// flag. In "./tcp2serial -p 4001 -s ...", the "-p" token at index 1 sets portindex to
			// 2, which selects "4001".
			byte i = 0;
			foreach (string s in sline)
			{
				if (s.StartsWith(AttributePortNum)) {i ++; portindex = i; }
				else if (s.StartsWith(AttributeSerialPortName)) {i ++; namestringindex = i; }
				else if (s.StartsWith(AttributeBaudrate)) {i ++; baudrateindex = i; }
				else if (s.StartsWith(AttributeComPortSettings)) {i ++; settingsstringindex = i; }
				else i ++;
			}

			if (namestringindex > 0) nameInterface = sline[namestringindex];
			if (settingsstringindex > 0) serialPortSettings = sline[settingsstringindex];
			// If the port or baud rate does not parse, it stays 0 and the method still returns
			// true.
			try
			{
				// числа незнаковые, знак не проверяемся
				if (portindex > 0) port = int.Parse(sline[portindex]);
			}
			catch (Exception)
			{
			}
			try
			{
				if (baudrateindex > 0) baudrate = int.Parse(sline[baudrateindex]);
			}
			catch (Exception)
			{
			}

			return true;
		}
		
		//импорт в khpzif
		internal static bool ToModel(Controller kp, string dir)
		{
			string appinitfilePath = dir.CombineWin("/etc/appinit");
			if (!File.Exists(appinitfilePath)) return false;

			// Transparent mode is first switched off on every RS interface that has it. Only
			// interfaces that still have a tcp2serial line in the file get switched back on below.
			IEnumerable<InterfaceKP> intRS = kp.InterfacesRS();
			if (!intRS.IsNullOrEmpty())
			{
				foreach (InterfaceKP intKP in intRS)
				{
					var inter = intKP as InterfaceRS;
					if (inter != null)
					{
						if (inter.TransparentMode.IsPresent) inter.TransparentMode.Activity = false;
					}
				}
			}

			// The array is materialised once, so the port assignments below change the same
			// channel objects on every line.
			var channelPU104s = kp.Channels.CentersIEC104.ToArray();

			foreach (var line in File.ReadAllLines(appinitfilePath, Encoding.GetEncoding(1251)))
			{
				var line1 = line.Trim();
				string comment;
				if (IsEmptyOrCommentLine(line1, out comment))
				{
					continue;
				}

				// попытаемся разобрать как линию запуска iec104
				List<int> numbers;
				int port;
				// A channel that appears in no iec104 line keeps its current port. A matching
				// channel gets the parsed port, or 2404 when the line has no -p.
				if (TryParseIec104Port(line1, out numbers, out port))
				{
					foreach (var channelPU104 in channelPU104s.Where(c => numbers.Contains(c.NumberSection)))
					{
						//установить порт
						channelPU104.TCPIPPort = port;
					}
				}

				// интерфейсы
				if (!intRS.IsNullOrEmpty())
				{
					// попытаемся разобрать как линию запуска tcp2serial
					string nameInterface;
					int baudrate;
					string serialPortSettings;

					// port is reused here, so a line that matches both parsers would have its
					// iec104 port overwritten. The match is by exact interface name.
					if (TryParseTcp2SerialSettings(line1, out port, out nameInterface, out baudrate, out serialPortSettings))
					{
						var interfaceKP = intRS.FirstOrDefault(rs => rs.NameInterface == nameInterface);
						var interfaceRS = interfaceKP as InterfaceRS;
						if (interfaceRS != null && interfaceRS.TransparentMode.IsPresent)
						{
							interfaceRS.TransparentMode.Activity = true; //transparentmode is found in appinit => it is enabled
							interfaceRS.TransparentMode.TCPIPPort = port;
							interfaceRS.TransparentMode.BaudRate = baudrate;
							interfaceRS.TransparentMode.SerialPortSettings = serialPortSettings;
						}
					}
				}
			}
			// True only means the file existed. Lines that fail to parse are skipped silently.
			return true;
		}
	} // class Appinit
}
