// Stand-in for a telemechanics controller (KP): what the controller keeps: its parameters by IOA, its clock (read as
// parameter 1305, set by clock sync or '/TM/melnoro -set_time'), its
// files by number (journals, configuration files, the update, the command and its answer, in its file system as the
// program's filesrv.ini numbers them; the settings sent in iecsets.bin applied over those it holds; an update part applied as
// it comes, announced and reported by parameter 4431), the TU states (by IOA, and by object id from '/TM/melnoro -cmd_tu'), its channel users' passwords, its system passwords, the last authorisation, its meters' clocks (/TM/usettime), its network interfaces (MAC, address) and routes, all set
// from what it is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using lib60870;

namespace Controller
{
    public class ControllerState
    {
        private readonly object _lock = new object();
        private readonly Dictionary<int, ParamVariant> _parameters = new Dictionary<int, ParamVariant>();
        private readonly Dictionary<int, byte[]> _files = new Dictionary<int, byte[]>();
        private TimeSpan _clockOffset = TimeSpan.Zero;

        public ControllerState(string directory)
        {
            Directory = directory;
            System.IO.Directory.CreateDirectory(directory);
        }

        /// <summary>The controller's file system (FTP and Telnet work in it).</summary>
        public string Directory { get; }

        /// <summary>The MACs of its three network interfaces en1..en3 (locally administered).</summary>
        public byte[][] Macs { get; } = Enumerable.Range(1, 3).Select(i => new byte[] { 0x02, 0, 0, 0, 0x48, (byte)i }).ToArray();

        /// <summary>The IPv4 address and mask of each interface (set by ifconfig), empty when none.</summary>
        public string[] Addresses { get; } = { "127.0.0.1", string.Empty, string.Empty };
        public string[] Masks { get; } = { "255.0.0.0", string.Empty, string.Empty };

        /// <summary>The routes added ("SELF GATEWAY"), in order.</summary>
        public List<string> Routes { get; } = new List<string>();

        /// <summary>The TU commands run by '/TM/melnoro -cmd_tu': the last state (0/1) by object id.</summary>
        public Dictionary<string, int> TuCommands { get; } = new Dictionary<string, int>();

        /// <summary>The passwords of its communication channels' users (1..8: "#K1".."#K8") with their access level, changed by
        /// '/TM/melnoro -userN -accessA -pass'OLD' -e'NEW''; a channel's password is 000000 until changed.</summary>
        public Dictionary<int, KeyValuePair<string, int>> ChannelPasswords { get; } = new Dictionary<int, KeyValuePair<string, int>>();

        /// <summary>The system passwords changed by '/TM/melnoro -passwd', by login (the Telnet logon checks them).</summary>
        public Dictionary<string, string> SystemPasswords { get; } = new Dictionary<string, string>();

        /// <summary>A login's system password: the one set last, else the one it started with.</summary>
        public string SystemPassword(string login, string initial)
        {
            lock (_lock) return SystemPasswords.TryGetValue(login, out var changed) ? changed : initial;
        }

        /// <summary>The system line 'uname -a' answers with, as the kind of controller it plays names its system (e.g.
        /// "Linux MP04 4.9.88 armv7l" for an MP-04 on Linux, "QNX kp 4.25 ..." for a QNX one); 'uname' answers its first word.</summary>
        public string Uname { get; set; } = "Linux";

        public byte[] LastPassword { get; private set; }
        public int Restarts { get; private set; }

        public DateTime Now => DateTime.Now + _clockOffset;

        public void SetClock(DateTime time)
        {
            lock (_lock) _clockOffset = time - DateTime.Now;
        }

        public void Set(int ioa, ParamVariant value)
        {
            lock (_lock) _parameters[ioa] = value;
            // an oscillogram selected by its ID (1510 a sampled one, 1511 an RMS one) is put into file 101 / 102; the
            // recordings are kept as osc/smp_ID.bin and osc/rms_ID.bin in its file system
            if (ioa == 1510 || ioa == 1511)
            {
                var recording = Path.Combine(Directory, "osc", (ioa == 1510 ? "smp_" : "rms_") + value.ToUInt() + ".bin");
                lock (_lock)
                    if (File.Exists(recording)) _files[ioa == 1510 ? 101 : 102] = File.ReadAllBytes(recording);
                    else _files.Remove(ioa == 1510 ? 101 : 102);
            }
        }

        /// <summary>The controller's clock parameter: read, it answers with the clock's time (Unix seconds, time-tagged).</summary>
        public const int ClockIoa = 1305;

        public ParamVariant Get(int ioa)
        {
            if (ioa == ClockIoa)
            {
                var clock = new ParamVariant();
                clock.SetValue((uint)(Now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
                return clock;
            }
            lock (_lock) return _parameters.TryGetValue(ioa, out var v) ? v : null;
        }

        public List<KeyValuePair<int, ParamVariant>> All()
        {
            lock (_lock) return _parameters.OrderBy(p => p.Key).ToList();
        }

        public void Authorize(byte[] password)
        {
            LastPassword = password;
        }

        /// <summary>
        /// The files its file server keeps in the file system by number (the numbering of the program's Files\filesrv.ini):
        /// journals, power-quality files, configuration files, the software update, the transfer file through which its shell
        /// copies or moves a file moved by name, the command and its answer.
        /// </summary>
        private static readonly Dictionary<int, string> NumberedFiles = new Dictionary<int, string>
        {
            { 38, "/KPR/BASE/JRN/eventsIVKE.tbl" }, { 39, "/KPR/BASE/JRN/tdiffIVKE.tbl" }, { 44, "/KPR/BASE/JRN/tu.tar.gz" },
            { 150, "/KPR/BASE/JRN/tdiff.tgz" }, { 151, "/KPR/BASE/JRN/events.tgz" },
            { 180, "/KPR/BASE/JRN/freq.bin" }, { 181, "/KPR/BASE/JRN/diff.bin" }, { 182, "/KPR/BASE/JRN/sin.bin" },
            { 183, "/KPR/BASE/JRN/symm.bin" }, { 184, "/KPR/BASE/JRN/rms.bin" }, { 187, "/KPR/BASE/JRN/protocol.html" },
            { 40, "/KPR/BASE/CFG/ring.xml" }, { 42, "/KPR/BASE/CFG/melnoro.tar.gz" }, { 43, "/KPR/BASE/CFG/table_addr.tar.gz" },
            { 50, "/KPR/BASE/CFG/iecsets.bin" }, { 51, "/KPR/BASE/CFG/config.json" }, { 52, "/KPR/BASE/CFG/reqconfig.json" },
            { 53, "/KPR/BASE/CFG/writeconfig.json" }, { 55, "/KPR/BASE/CFG/iu_sets.tar.gz" }, { 60, "/KPR/BASE/CFG/uchet_sets.tar.gz" },
            { 61, "/KPR/BASE/CFG/net.conf" }, { 62, "/KPR/BASE/CFG/gsm.conf" },
            { 806, "/KPR/BASE/CFG/udmp2.uf" }, { 815, "/KPR/BASE/CFG/setsmp02.uf" },
            { UpdateFile, "/tmp/update.tgz" }, { 249, "/tmp/transfer.bin" }, { 250, "/tmp/cmd" }, { 251, "/tmp/cmd_result.txt" },
        };

        public const int UpdateFile = 200;

        /// <summary>The settings file iecsets.bin: a 16-byte header, 8-byte records (IOA, type, value), a CRC-16.</summary>
        public const int SettingsFile = 50;

        /// <summary>
        /// The settings sent (iecsets.bin, a part of them: common, network or hot-standby settings) are applied over the
        /// ones the controller holds, record by IOA, the sent one winning; the file read back carries them all.
        /// </summary>
        private static byte[] ApplySettings(byte[] held, byte[] sent)
        {
            const int header = 16, record = 8;
            var records = new Dictionary<ushort, byte[]>();
            foreach (var file in new[] { held, sent })
                for (var i = header; i + record <= file.Length - 2; i += record)
                    records[BitConverter.ToUInt16(file, i)] = file.Skip(i).Take(record).ToArray();
            var result = sent.Take(header).Concat(records.Values.SelectMany(r => r)).ToList();
            ushort crc = 0xFFFF;
            foreach (var b in result)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            result.AddRange(BitConverter.GetBytes(crc));
            return result.ToArray();
        }

        public void PutFile(int number, byte[] data)
        {
            if (NumberedFiles.TryGetValue(number, out var path))
            {
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(Local(path)));
                if (number == SettingsFile && File.Exists(Local(path))) data = ApplySettings(File.ReadAllBytes(Local(path)), data);
                File.WriteAllBytes(Local(path), data);
            }
            else
                lock (_lock) _files[number] = data;
            if (number == 250) RunSystemCommand(data);
            if (number == UpdateFile) ApplyUpdate(data);
        }

        public byte[] GetFile(int number)
        {
            if (NumberedFiles.TryGetValue(number, out var path))
                return File.Exists(Local(path)) ? File.ReadAllBytes(Local(path)) : null;
            lock (_lock) return _files.TryGetValue(number, out var d) ? d : null;
        }

        /// <summary>
        /// File 250 carries a shell command line (code page 1251), run as 'sh /tmp/cmd &gt; /tmp/cmd_result.txt': the answer
        /// file (251) is emptied, the command runs (it may write the answer file itself) and its output is added to it.
        /// </summary>
        private void RunSystemCommand(byte[] data)
        {
            var enc = ParamVariant.TextEncoding;
            var answer = Local(NumberedFiles[251]);
            File.WriteAllBytes(answer, new byte[0]);
            string output = Shell(enc.GetString(data).Trim());
            File.AppendAllText(answer, output, enc);
        }

        /// <summary>The parameter by which an update part is announced (its number) and reported (the number when applied, minus it while in progress).</summary>
        public const int UpdateStatusIoa = 4431;

        /// <summary>The update parts applied, in order (the entries each unpacked).</summary>
        public List<string[]> AppliedUpdates { get; } = new List<string[]>();

        /// <summary>A parameter written by a command: an announced update part is in progress until its file is applied.</summary>
        public void Write(int ioa, ParamVariant value)
        {
            if (ioa == UpdateStatusIoa && value.ToInt() > 0)
            {
                var progress = new ParamVariant();
                progress.SetValue(-value.ToInt());
                value = progress;
            }
            Set(ioa, value);
        }

        /// <summary>
        /// The software update (file 200, a tar.gz): unpacked into the file system, the files of its KPR/UPDATE folder
        /// taking their place in /KPR (the installed versions /KPR/versionN.txt); an announced part is then reported done.
        /// </summary>
        private void ApplyUpdate(byte[] data)
        {
            var entries = new List<string>();
            using (var tar = new System.IO.Compression.GZipStream(new MemoryStream(data), System.IO.Compression.CompressionMode.Decompress))
                foreach (var entry in TarEntries(tar))
                {
                    if (entry.Item2 != '0' && entry.Item2 != 0) continue;
                    var name = entry.Item1;
                    var installed = name.StartsWith("KPR/UPDATE/") ? "KPR/" + name.Substring(11) : name;
                    var target = Local("/" + installed);
                    System.IO.Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.WriteAllBytes(target, entry.Item3);
                    entries.Add(installed);
                }
            lock (_lock)
            {
                AppliedUpdates.Add(entries.ToArray());
                var announced = Get(UpdateStatusIoa);
                if (announced != null && announced.ToInt() < 0)
                {
                    var done = new ParamVariant();
                    done.SetValue(-announced.ToInt());
                    _parameters[UpdateStatusIoa] = done;
                }
            }
        }

        /// <summary>The entries of a tar stream: name, type flag ('0' or 0 a file, '5' a directory) and content.</summary>
        private static IEnumerable<Tuple<string, byte, byte[]>> TarEntries(Stream tar)
        {
            var header = new byte[512];
            while (ReadBlock(tar, header) && header[0] != 0)
            {
                var name = System.Text.Encoding.ASCII.GetString(header, 0, 100).TrimEnd('\0');
                var size = Convert.ToInt64(System.Text.Encoding.ASCII.GetString(header, 124, 12).Trim('\0', ' '), 8);
                var content = new byte[size];
                var block = new byte[512];
                for (long off = 0; off < size; off += 512)
                {
                    ReadBlock(tar, block);
                    Array.Copy(block, 0, content, off, Math.Min(512, size - off));
                }
                yield return Tuple.Create(name, header[156], content);
            }
        }

        private static bool ReadBlock(Stream s, byte[] block)
        {
            int r = 0;
            while (r < block.Length)
            {
                int k = s.Read(block, r, block.Length - r);
                if (k <= 0) return false;
                r += k;
            }
            return true;
        }

        /// <summary>The shell's working directory (cd), each session's (thread's) own, as each shell keeps its own.</summary>
        private readonly System.Threading.ThreadLocal<string> _cwd = new System.Threading.ThreadLocal<string>(() => "/");

        /// <summary>Where a path of the controller (absolute, or from the working directory) is kept.</summary>
        private string Local(string path)
        {
            if (!path.StartsWith("/")) path = _cwd.Value.TrimEnd('/') + "/" + path;
            return Path.Combine(Directory, path.TrimStart('/'));
        }

        /// <summary>
        /// ls of a directory (PATH its name on the controller): with -l each entry's mode, links, owner, size and date, a
        /// file named by its full path (as the configurator reads the listing), with -p a directory's name ending in '/',
        /// with -R each directory below under its own "PATH:" line.
        /// </summary>
        private void List(System.Text.StringBuilder listing, string path, bool details, bool recursive, bool slash)
        {
            listing.Append(path + ":\n");
            var entries = System.IO.Directory.GetFileSystemEntries(Local(path)).OrderBy(e => e, StringComparer.Ordinal).ToArray();
            foreach (var entry in entries)
            {
                bool isDirectory = System.IO.Directory.Exists(entry);
                var name = Path.GetFileName(entry) + (isDirectory && slash ? "/" : string.Empty);
                if (details)
                    listing.AppendFormat("{0} 1 root root {1,8} Jan 01 00:00 {2}\n", isDirectory ? "drwxr-xr-x" : "-rw-r--r--",
                        isDirectory ? 0 : new FileInfo(entry).Length, isDirectory ? name : path + "/" + name);
                else
                    listing.Append(name + "\n");
            }
            if (recursive)
                foreach (var entry in entries.Where(System.IO.Directory.Exists))
                    List(listing, path + "/" + Path.GetFileName(entry), details, recursive, slash);
        }

        /// <summary>The processes it runs, by PID: their command lines.</summary>
        private readonly Dictionary<int, string> _processes = new Dictionary<int, string>();
        private int _lastPid = 100;
        private System.Threading.Thread _runcmd;
        private volatile bool _stopped;

        /// <summary>
        /// The runcmd service: every 100 ms a background script (/tmp/script.run, or /script.run) that stands there is run
        /// in the background, line by line with $0 its path, once: a script that did not remove itself is removed after.
        /// </summary>
        private void StartRuncmd()
        {
            lock (_lock)
            {
                if (_runcmd != null) return;
                _processes[++_lastPid] = "/TM/runcmd";
                _runcmd = new System.Threading.Thread(() =>
                {
                    while (!_stopped)
                    {
                        foreach (var script in new[] { "/tmp/script.run", "/script.run" })
                        {
                            string[] lines;
                            try { lines = File.Exists(Local(script)) ? ReadScript(Local(script)) : new string[0]; }
                            catch (IOException) { continue; }
                            // still being written: run when it is whole
                            if (lines.Length == 0) continue;
                            try
                            {
                                foreach (var line in lines) Shell(line.Replace("$0", script));
                                if (File.Exists(Local(script)) && ReadScript(Local(script)).SequenceEqual(lines)) File.Delete(Local(script));
                            }
                            catch (Exception)
                            {
                                // a failing line ends its script, never the service
                                File.Delete(Local(script));
                            }
                        }
                        System.Threading.Thread.Sleep(100);
                    }
                }) { IsBackground = true, Name = "runcmd" };
                _runcmd.Start();
            }
        }

        /// <summary>
        /// A script's lines, read while the FTP server may be storing the next one (a plain read would make that store
        /// fail, or fail itself and so remove the new script as a failed one).
        /// </summary>
        private static string[] ReadScript(string path)
        {
            var lines = new List<string>();
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                for (string line; (line = reader.ReadLine()) != null;) lines.Add(line);
            return lines.ToArray();
        }

        /// <summary>Stops its services (the runcmd service).</summary>
        public void Stop()
        {
            _stopped = true;
        }

        [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkPath);

        [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
        private static extern int link(string target, string linkPath);

        /// <summary>The clocks of the meters (electricity meters, CEE) it polls, by meter id: the offset from the PC's clock.</summary>
        public Dictionary<int, TimeSpan> MeterClocks { get; } = new Dictionary<int, TimeSpan>();

        /// <summary>The season of each meter's clock ("winter", "summer", "none") and its season transitions ("on", "off").</summary>
        public Dictionary<int, string> MeterSeasons { get; } = new Dictionary<int, string>();
        public Dictionary<int, string> MeterTransitions { get; } = new Dictionary<int, string>();

        public DateTime MeterTime(int id)
        {
            lock (_lock) return DateTime.Now + (MeterClocks.TryGetValue(id, out var offset) ? offset : _clockOffset);
        }

        /// <summary>
        /// The meters' time utility (/TM/usettime): -tYYMMDDhhmmss[w|s] sets the time (and season) of the meters named
        /// by -iID, -shH shifts it by H hours, -SMm -Sn -TMm -Tn sets the season transitions (-T0 switches them off);
        /// each meter answers "CEE_ID ERRnn" and its new state; -gID reads a meter's time and season.
        /// </summary>
        private string Usettime(string[] args)
        {
            var answer = new System.Text.StringBuilder();
            var ids = args.Where(a => a.StartsWith("-i")).Select(a => int.Parse(a.Substring(2))).ToArray();
            var set = args.FirstOrDefault(a => a.StartsWith("-t"));
            var shift = args.FirstOrDefault(a => a.StartsWith("-sh"));
            var transition = args.FirstOrDefault(a => a.StartsWith("-T") && !a.StartsWith("-TM"));
            foreach (var id in ids)
            {
                lock (_lock)
                {
                    if (set != null)
                    {
                        var value = set.Substring(2);
                        var season = char.IsLetter(value[value.Length - 1]) ? value[value.Length - 1] : ' ';
                        var digits = value.TrimEnd('w', 's');
                        if (digits.Length < 11) { answer.AppendFormat("CEE_{0} ERR30\n", id); continue; }
                        var at = digits.Length - 10;
                        var time = new DateTime(2000 + int.Parse(digits.Substring(0, at)), int.Parse(digits.Substring(at, 2)), int.Parse(digits.Substring(at + 2, 2)),
                            int.Parse(digits.Substring(at + 4, 2)), int.Parse(digits.Substring(at + 6, 2)), int.Parse(digits.Substring(at + 8, 2)));
                        MeterClocks[id] = time - DateTime.Now;
                        MeterSeasons[id] = season == 'w' ? "winter" : season == 's' ? "summer" : "none";
                    }
                    if (shift != null)
                        MeterClocks[id] = (MeterClocks.TryGetValue(id, out var offset) ? offset : _clockOffset) + TimeSpan.FromHours(int.Parse(shift.Substring(3)));
                    if (transition != null)
                        MeterTransitions[id] = transition == "-T0" ? "off" : "on";
                }
                answer.AppendFormat("CEE_{0} ERR00\n", id);
                answer.Append(MeterState(id, "NewTime"));
                if (transition != null) answer.AppendFormat("State=Set transition {0}\n", MeterTransitions[id]);
            }
            foreach (var read in args.Where(a => a.StartsWith("-g")))
            {
                var id = int.Parse(read.Substring(2));
                answer.AppendFormat("CEE_{0}\n", id).Append(MeterState(id, "NowTime"));
            }
            return answer.ToString();
        }

        /// <summary>A meter's time as "NAME=dd.MM HH:mm:ss(w)" and its season.</summary>
        private string MeterState(int id, string name)
        {
            string season;
            lock (_lock) season = MeterSeasons.TryGetValue(id, out var s) ? s : "none";
            return string.Format("{0}={1:dd.MM HH:mm:ss}({2})\nSetSeason={3}\n", name, MeterTime(id), season == "none" ? string.Empty : season.Substring(0, 1), season);
        }

        /// <summary>The few commands of the controller's shell that the stand-in knows.</summary>
        public string Shell(string line)
        {
            // if [ -f FILE ]; then A; else B; fi: the branch that the file's being there picks
            var test = System.Text.RegularExpressions.Regex.Match(line, @"^\s*if \[ -([fde]) (\S+) \]; then (.*?);(?: else (.*?);)? fi\s*$");
            if (test.Success)
            {
                var tested = Local(test.Groups[2].Value.Trim('\''));
                bool holds = test.Groups[1].Value == "f" ? File.Exists(tested)
                    : test.Groups[1].Value == "d" ? System.IO.Directory.Exists(tested) : File.Exists(tested) || System.IO.Directory.Exists(tested);
                return holds ? Shell(test.Groups[3].Value) : test.Groups[4].Success ? Shell(test.Groups[4].Value) : string.Empty;
            }
            // a list of commands (a; b; c) runs one after another
            if (line.Contains(";"))
                return string.Concat(line.Split(';').Select(Shell));
            // output piped into grep: the lines that hold the pattern
            int pipe = line.IndexOf(" | grep ");
            if (pipe > 0)
            {
                var pattern = line.Substring(pipe + 8).Trim().Trim('\'', '"');
                return string.Concat(Shell(line.Substring(0, pipe)).Split('\n').Where(l => l.Contains(pattern)).Select(l => l + "\n"));
            }
            // output sent to a file: CMD >FILE, CMD >> FILE, errors with it (2>&1)
            line = line.Replace("2>&1", string.Empty);
            int redirect = line.IndexOf('>');
            if (redirect > 0)
            {
                bool append = redirect + 1 < line.Length && line[redirect + 1] == '>';
                var target = Local(line.Substring(redirect + (append ? 2 : 1)).Trim());
                // '1>' names the standard output itself
                var redirected = line.Substring(0, redirect);
                var output = Shell(redirected.EndsWith(" 1") ? redirected.Substring(0, redirected.Length - 2) : redirected);
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (append) File.AppendAllText(target, output); else File.WriteAllText(target, output);
                return string.Empty;
            }
            var parts = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) return string.Empty;
            string arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            // the operands of a command, its options (-v, -f, -p, -R) left out
            var operands = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(a => !a.StartsWith("-")).Select(a => a.Trim('\'')).ToArray();
            var options = string.Concat(arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(a => a.StartsWith("-")).Select(a => a.Substring(1)));
            if (Path.GetFileName(parts[0]) == "usettime")
                return Usettime(arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            switch (parts[0])
            {
                case "nice":
                    // nice -nN CMD: the command run (the stand-in keeps no priorities)
                    return Shell(System.Text.RegularExpressions.Regex.Replace(arg, @"^-n\s*-?\d+\s+", string.Empty));
                case "sh":
                    // a script: its lines in turn, $0 its own name
                    if (operands.Length == 0) return string.Empty;
                    var script = Local(operands[0]);
                    if (!File.Exists(script)) return "sh: " + operands[0] + ": No such file or directory\n";
                    return string.Concat(File.ReadAllLines(script).Select(l => Shell(l.Replace("$0", operands[0]))));
                case "cd":
                    _cwd.Value = operands.Length > 0 ? (operands[0].StartsWith("/") ? operands[0] : _cwd.Value.TrimEnd('/') + "/" + operands[0]) : "/";
                    return string.Empty;
                case "mv":
                case "cp":
                    // a pattern (DIR/*.ini) names each file it matches, put into the directory named last
                    if (operands.Length == 2 && operands[0].Contains("*"))
                    {
                        var from = Path.GetDirectoryName(Local(operands[0]));
                        var matched = System.IO.Directory.Exists(from) ? System.IO.Directory.GetFiles(from, Path.GetFileName(operands[0])) : new string[0];
                        if (matched.Length == 0) return parts[0] + ": " + operands[0] + ": No such file or directory\n";
                        return string.Concat(matched.Select(f => Shell(parts[0] + " " + operands[0].Substring(0, operands[0].LastIndexOf('/') + 1) + Path.GetFileName(f) + " " + operands[1])));
                    }
                    // cp -r DIR TARGET: the directory's tree copied over the target (as the update copies its new
                    // system over the root), directories created as needed
                    if (parts[0] == "cp" && operands.Length == 2 && options.IndexOf("r", StringComparison.OrdinalIgnoreCase) >= 0 && System.IO.Directory.Exists(Local(operands[0])))
                    {
                        var tree = Local(operands[0]).TrimEnd('/');
                        foreach (var file in System.IO.Directory.GetFiles(tree, "*", SearchOption.AllDirectories))
                        {
                            var copy = Path.Combine(Local(operands[1]), file.Substring(tree.Length + 1));
                            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(copy));
                            File.Copy(file, copy, true);
                        }
                        return string.Empty;
                    }
                    if (operands.Length != 2 || !File.Exists(Local(operands[0])))
                        return parts[0] + ": " + (operands.Length > 0 ? operands[0] : string.Empty) + ": No such file or directory\n";
                    var to = Local(operands[1]);
                    if (System.IO.Directory.Exists(to)) to = Path.Combine(to, Path.GetFileName(operands[0]));
                    System.IO.Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(Local(operands[0]), to, true);
                    if (parts[0] == "mv") File.Delete(Local(operands[0]));
                    // -v: QNX's mv tells each move as "mv: Moving SRC to DST" (the CRC calculation checks for it)
                    return arg.Contains("-v") ? (parts[0] == "mv" ? "mv: Moving " + operands[0] + " to " + operands[1] : operands[0] + " -> " + operands[1]) + "\n" : string.Empty;
                case "rm":
                    var removed = new System.Text.StringBuilder();
                    foreach (var name in operands)
                    {
                        var local = Local(name);
                        // rm -r: a directory named (or matched) goes with all it holds
                        bool recursive = options.IndexOf("r", StringComparison.OrdinalIgnoreCase) >= 0;
                        if (System.IO.Directory.Exists(local))
                        {
                            if (recursive) System.IO.Directory.Delete(local, true);
                            else removed.Append("rm: " + name + ": is a directory\n");
                            continue;
                        }
                        var dir = Path.GetDirectoryName(local);
                        if (recursive && System.IO.Directory.Exists(dir))
                            foreach (var d in System.IO.Directory.GetDirectories(dir, Path.GetFileName(local)))
                                System.IO.Directory.Delete(d, true);
                        if (System.IO.Directory.Exists(dir))
                            foreach (var f in System.IO.Directory.GetFiles(dir, Path.GetFileName(local)))
                                File.Delete(f);
                    }
                    return removed.ToString();
                case "slay":
                case "sleep":
                    // the controller's processes and their restart are not kept here
                    return string.Empty;
                case "echo": return arg + "\n";
                case "date": return Now.ToString("ddd MMM d HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture) + "\n";
                case "reboot": Restarts++; return string.Empty;
                case "uname": return (options.Contains("a") ? Uname : Uname.Split(' ')[0]) + "\n";
                case "pwd": return "/\n";
                case "ls":
                    var lsOptions = string.Concat(arg.Split(' ').Where(a => a.StartsWith("-")).Select(a => a.Substring(1)));
                    if (lsOptions.Length > 0)
                    {
                        var listing = new System.Text.StringBuilder();
                        foreach (var name in operands)
                            if (System.IO.Directory.Exists(Local(name)))
                                List(listing, name.TrimEnd('/'), lsOptions.Contains("l"), lsOptions.Contains("R"), lsOptions.Contains("p"));
                            else
                                listing.Append("ls: " + name + ": No such file or directory\n");
                        return listing.ToString();
                    }
                    // each operand: a directory's entries, a file's name as given, else QNX's error naming it
                    return string.Concat((operands.Length == 0 ? new[] { "/" } : operands).Select(name =>
                        System.IO.Directory.Exists(Path.Combine(Directory, name.TrimStart('/')))
                            ? string.Concat(System.IO.Directory.GetFileSystemEntries(Path.Combine(Directory, name.TrimStart('/'))).Select(f => Path.GetFileName(f) + "\n"))
                            : File.Exists(Local(name)) ? name + "\n" : "ls: No such file or directory (" + name + ")\n"));
                case "cat":
                    var path = Local(arg);
                    return File.Exists(path) ? File.ReadAllText(path) : "cat: " + arg + ": No such file or directory\n";
                case "route":
                    // route add|delete SELF GATEWAY
                    var route = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (route.Length != 3) return "route: bad arguments\n";
                    lock (_lock)
                    {
                        if (route[0] == "add") Routes.Add(route[1] + " " + route[2]);
                        else Routes.Remove(route[1] + " " + route[2]);
                    }
                    return string.Empty;
                case "ifconfig":
                    // ifconfig enN ADDRESS netmask MASK
                    var conf = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    int n;
                    if (conf.Length != 4 || !conf[0].StartsWith("en") || !int.TryParse(conf[0].Substring(2), out n) || n < 1 || n > 3)
                        return "ifconfig: bad arguments\n";
                    lock (_lock)
                    {
                        Addresses[n - 1] = conf[1];
                        Masks[n - 1] = conf[3];
                    }
                    return string.Empty;
                case "netstat":
                    // netstat -ni: a link line (MAC) and an address line per interface
                    var net = new System.Text.StringBuilder("Name  Mtu   Network       Address            Ipkts Ierrs Opkts Oerrs Coll\n");
                    lock (_lock)
                        for (int i = 0; i < Macs.Length; i++)
                        {
                            net.AppendFormat("en{0}  1500  <Link#{0}>  {1}  0 0 0 0 0\n", i + 1, string.Join(":", Macs[i].Select(b => b.ToString("x2"))));
                            if (Addresses[i].Length > 0)
                                net.AppendFormat("en{0}  1500  {1}  {2}  0 0 0 0 0\n", i + 1, Addresses[i].Substring(0, Addresses[i].LastIndexOf('.')), Addresses[i]);
                        }
                    return net.ToString();
                case "mkdir":
                    foreach (var name in operands) System.IO.Directory.CreateDirectory(Local(name));
                    return string.Empty;
                case "gzip":
                    // gzip -d FILE.gz: FILE unpacked beside it, the .gz removed
                    foreach (var name in operands)
                    {
                        if (!File.Exists(Local(name))) return "gzip: " + name + ": No such file or directory\n";
                        using (var packed = new System.IO.Compression.GZipStream(File.OpenRead(Local(name)), System.IO.Compression.CompressionMode.Decompress))
                        using (var unpacked = File.Create(Local(name.Substring(0, name.Length - 3))))
                            packed.CopyTo(unpacked);
                        File.Delete(Local(name));
                    }
                    return string.Empty;
                case "tar":
                    // tar -xf FILE: its directories and files put under the working directory
                    if (operands.Length == 0 || !File.Exists(Local(operands[0]))) return "tar: " + (operands.Length > 0 ? operands[0] : string.Empty) + ": No such file or directory\n";
                    using (var archive = File.OpenRead(Local(operands[0])))
                        foreach (var entry in TarEntries(archive))
                        {
                            var target = Local(entry.Item1.TrimEnd('/'));
                            if (entry.Item2 == '5') System.IO.Directory.CreateDirectory(target);
                            if (entry.Item2 != '0' && entry.Item2 != 0) continue;
                            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(target));
                            File.WriteAllBytes(target, entry.Item3);
                        }
                    return string.Empty;
                case "ln":
                    // ln [-f] -s TARGET LINK: a symbolic link in the file system (-f: an existing LINK replaced)
                    if (operands.Length != 2) return "ln: bad arguments\n";
                    if (options.Contains("f") && File.Exists(Local(operands[1]))) File.Delete(Local(operands[1]));
                    return (options.Contains("s") ? symlink(Local(operands[0]), Local(operands[1])) : link(Local(operands[0]), Local(operands[1]))) == 0
                        ? string.Empty : "ln: " + operands[1] + ": cannot link\n";
                case "sin":
                case "ps":
                    // the stand-in's processes (the runcmd service, vdir disks): sin -P NAME those of the name
                    var processes = new System.Text.StringBuilder(parts[0] == "ps" ? "  PID TTY          TIME CMD\n" : "   PID PROGRAM\n");
                    var named = parts[0] == "sin" && options == "P" && operands.Length > 0 ? operands[0] : null;
                    lock (_lock)
                        foreach (var process in _processes.Where(pr => named == null || Path.GetFileName(pr.Value.Split(' ')[0]) == named))
                            processes.AppendFormat(parts[0] == "ps" ? "{0,5} ?        00:00:00 {1}\n" : "{0,6} {1}\n", process.Key, process.Value);
                    return processes.ToString();
                case "chmod":
                    return string.Empty;
                case "df":
                    // the system disk (KB: blocks, used, free, free for users; use, mount point): its partition on /, and
                    // where the controller has the partitioned layout (/bin/safe) the additional partition on /mnt/2
                    var disk = "Filesystem  1K-blocks  Used  Available  Free  Use%  Mounted on\n/dev/hd0t77  1048576  262144  786432  786432  25%  /\n";
                    return File.Exists(Local("/bin/safe")) ? disk + "/dev/hd0t78  1048576  262144  786432  786432  25%  /mnt/2\n" : disk;
                case "/tmp/detect":
                    // the hardware detector the configurator sends (backup): the controller's hardware as the detector
                    // reports it, kept as detect.txt in its file system
                    var hardware = Path.Combine(Directory, "detect.txt");
                    return !File.Exists(Local("/tmp/detect")) ? "sh: /tmp/detect: not found\n"
                        : File.Exists(hardware) ? File.ReadAllText(hardware) : "detect: unknown board\n";
                case "/TM/melnoro":
                    // -set_time yyyyMMddTHHmmss+zz:zz sets the clock and answers Result=OK, as the service program
                    // answers a command it has carried out
                    if (arg.StartsWith("-set_time "))
                    {
                        DateTimeOffset time;
                        if (!DateTimeOffset.TryParseExact(arg.Substring(10).Trim(), "yyyyMMdd'T'HHmmsszzz", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out time))
                            return "melnoro: bad time\n";
                        SetClock(time.LocalDateTime);
                        return "Result=OK\n";
                    }
                    // -uname'USER' -pc:'PC' -cmd_tu'OBJID'=STATE sends a TU command to the object
                    var tu = System.Text.RegularExpressions.Regex.Match(arg, @"-cmd_tu'([^']*)'=([01])");
                    if (tu.Success)
                    {
                        lock (_lock) TuCommands[tu.Groups[1].Value] = tu.Groups[2].Value == "1" ? 1 : 0;
                        return "Result=OK\n";
                    }
                    // -ver: the version of the service program sent to the controller (its "Version:" line)
                    var program = Local("/TM/melnoro");
                    if (arg.StartsWith("-ver"))
                    {
                        var version = File.Exists(program) ? System.Text.RegularExpressions.Regex.Match(File.ReadAllText(program), @"Version:\s*[\d.]+") : null;
                        return version != null && version.Success ? version.Value + "\n" : "sh: /TM/melnoro: not found\n";
                    }
                    // -userN -accessA -pass'OLD' -e'NEW': the channel user's password, changed when the old one is given
                    var channel = System.Text.RegularExpressions.Regex.Match(arg, @"^-user(\d+) -access(\d+) -pass'((?:[^']|'\\'')*)' -e'((?:[^']|'\\'')*)'$");
                    if (channel.Success)
                    {
                        int user = int.Parse(channel.Groups[1].Value);
                        lock (_lock)
                        {
                            var current = ChannelPasswords.TryGetValue(user, out var set) ? set.Key : "000000";
                            if (user < 1 || user > 8 || channel.Groups[3].Value.Replace("'\\''", "'") != current)
                                return "Change pass: access denied\n";
                            ChannelPasswords[user] = new KeyValuePair<string, int>(channel.Groups[4].Value.Replace("'\\''", "'"), int.Parse(channel.Groups[2].Value));
                        }
                        return "Change pass: OK\n";
                    }
                    // -passwd 'LOGIN' 'NEW': the system password of a login (its Telnet logon from then on)
                    var passwd = System.Text.RegularExpressions.Regex.Match(arg, @"^-passwd '((?:[^']|'\\'')*)' '((?:[^']|'\\'')*)'$");
                    if (passwd.Success)
                    {
                        lock (_lock) SystemPasswords[passwd.Groups[1].Value.Replace("'\\''", "'")] = passwd.Groups[2].Value.Replace("'\\''", "'");
                        return "Change pass: OK\n";
                    }
                    // -runcmd: the service that runs the background script (/tmp/script.run, of an older service
                    // /script.run) once it stands there is (re)started
                    if (arg.StartsWith("-runcmd"))
                    {
                        StartRuncmd();
                        return string.Empty;
                    }
                    if (arg.StartsWith("-ufa"))
                        return string.Empty;
                    // -duPATH, -dudPATH: the disk use of a folder of its file system (-dud: the folder, then each folder in it),
                    // a line "-du: Dir=PATH Size=BYTES" for each that exists
                    if (arg.StartsWith("-du"))
                        return string.Concat(arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(o => o.StartsWith("-du")).SelectMany(o =>
                        {
                            var path = o.Substring(o.StartsWith("-dud") ? 4 : 3);
                            if (!System.IO.Directory.Exists(Local(path))) return Enumerable.Empty<string>();
                            var folders = new[] { path }.Concat(o.StartsWith("-dud") ? System.IO.Directory.GetDirectories(Local(path)).Select(d => path.TrimEnd('/') + "/" + Path.GetFileName(d)) : Enumerable.Empty<string>());
                            return folders.Select(f => "-du: Dir=" + f + " Size=" + new DirectoryInfo(Local(f)).GetFiles("*", SearchOption.AllDirectories).Sum(i => i.Length) + "\n");
                        }));
                    if (arg.StartsWith("-md5"))
                    {
                        // the checksum of a file: "md5 NAME HASH"
                        var file = Local(arg.Substring(4).Trim());
                        if (!File.Exists(file)) return "md5 " + arg.Substring(4).Trim() + ": No such file\n";
                        using (var md5 = System.Security.Cryptography.MD5.Create())
                            return "md5 " + arg.Substring(4).Trim() + " " + string.Concat(md5.ComputeHash(File.ReadAllBytes(file)).Select(b => b.ToString("x2"))) + "\n";
                    }
                    // the controller's description (INI, section [Main]), kept as melnoro.ini in its file system
                    var description = Path.Combine(Directory, "melnoro.ini");
                    return File.Exists(description) ? File.ReadAllText(description) : "melnoro: no description\n";
                case "shutdown":
                    // shutdown -f: the controller restarts
                    Restarts++;
                    return string.Empty;
                default:
                    // the virtual disk utility (vdir) of its file system: without arguments its usage; -D|-M [-mSIZE]
                    // -n DIR makes the disk DIR and keeps running (listed by ps and sin)
                    if (Path.GetFileName(parts[0]) == "vdir" && File.Exists(Local(parts[0].Contains("/") ? parts[0] : "/bin/vdir")))
                    {
                        var mount = System.Text.RegularExpressions.Regex.Match(arg, @"-n\s+(\S+)");
                        if (!mount.Success) return "usage: vdir -D|-M [-mSIZE] -n DIR\n";
                        System.IO.Directory.CreateDirectory(Local(mount.Groups[1].Value));
                        lock (_lock) _processes[++_lastPid] = parts[0] + " " + arg;
                        return string.Empty;
                    }
                    // a script of its file system run by its path: its lines in turn, $0 its name, $1.. its arguments
                    var runnable = Local(parts[0]);
                    if (!File.Exists(runnable)) return "sh: " + parts[0] + ": not found\n";
                    var args = new[] { parts[0] }.Concat(arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
                    return string.Concat(File.ReadAllLines(runnable).Select(l =>
                        Shell(System.Text.RegularExpressions.Regex.Replace(l, @"\$(\d)", m => int.Parse(m.Groups[1].Value) < args.Length ? args[int.Parse(m.Groups[1].Value)] : string.Empty))));
            }
        }
    }
}
