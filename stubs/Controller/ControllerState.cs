// Stand-in for a telemechanics controller (KP): what the controller keeps: its parameters by IOA, its clock, its
// files by number, the TU states, the last authorisation, all set from what it is sent.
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
                default: return "sh: " + parts[0] + ": not found\n";
            }
        }
    }
}
