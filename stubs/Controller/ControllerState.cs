// Stand-in for a telemechanics controller (KP): what the controller keeps: its parameters by IOA, its clock, its
// files by number, the TU states, the last authorisation, its network interfaces (MAC, address) and routes, all set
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
        }

        public ParamVariant Get(int ioa)
        {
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

        public void PutFile(int number, byte[] data)
        {
            lock (_lock) _files[number] = data;
            if (number == 250) RunSystemCommand(data);
        }

        public byte[] GetFile(int number)
        {
            lock (_lock) return _files.TryGetValue(number, out var d) ? d : null;
        }

        /// <summary>File 250 carries a shell command line (code page 1251); its output goes to file 251.</summary>
        private void RunSystemCommand(byte[] data)
        {
            var enc = ParamVariant.TextEncoding;
            string output = Shell(enc.GetString(data).Trim());
            lock (_lock) _files[251] = enc.GetBytes(output);
        }

        /// <summary>The few commands of the controller's shell that the stand-in knows.</summary>
        public string Shell(string line)
        {
            // commands joined by ';' run one after the other, their output joined
            if (line.Contains(";"))
                return string.Concat(line.Split(';').Select(c => Shell(c.Trim())));
            var parts = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return string.Empty;
            string arg = parts.Length > 1 ? parts[1] : string.Empty;
            switch (parts[0])
            {
                case "echo": return arg + "\n";
                case "date": return Now.ToString("ddd MMM d HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture) + "\n";
                case "reboot": Restarts++; return string.Empty;
                case "uname": return "Linux\n";
                case "pwd": return "/\n";
                case "ls":
                    return string.Concat(System.IO.Directory.GetFileSystemEntries(Path.Combine(Directory, arg.TrimStart('/')))
                        .Select(f => Path.GetFileName(f) + "\n"));
                case "cat":
                    var path = Path.Combine(Directory, arg.TrimStart('/'));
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
                    System.IO.Directory.CreateDirectory(Path.Combine(Directory, arg.Replace("-p ", string.Empty).Trim().TrimStart('/')));
                    return string.Empty;
                case "chmod": return string.Empty;
                case "df":
                    // the partition of the file system (QNX's /dev/hd0t78): size, used, available, free (KB), use %
                    var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(Directory)));
                    long size = drive.TotalSize / 1024, free = drive.AvailableFreeSpace / 1024;
                    return "Filesystem  Size  Used  Avail  Free  Capacity\n" + string.Format("/dev/hd0t78  {0}  {1}  {2}  {2}  {3}%\n",
                        size, size - free, free, size == 0 ? 0 : (size - free) * 100 / size);
                case "/TM/melnoro":
                    // the helper program the configurator puts in /TM: "-ver" gives the "Version:" line it carries,
                    // "-runcmd" starts its command service (no output); without options the controller's description
                    // (INI, section [Main]), kept as melnoro.ini in its file system
                    var helper = Path.Combine(Directory, "TM", "melnoro");
                    if (arg.StartsWith("-ver"))
                    {
                        if (!File.Exists(helper)) return "sh: /TM/melnoro: not found\n";
                        var version = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(helper), @"Version:\s*[\d.]+");
                        return version.Success ? version.Value + "\n" : string.Empty;
                    }
                    if (arg.StartsWith("-runcmd")) return string.Empty;
                    var description = Path.Combine(Directory, "melnoro.ini");
                    return File.Exists(description) ? File.ReadAllText(description) : "melnoro: no description\n";
                default: return "sh: " + parts[0] + ": not found\n";
            }
        }
    }
}
