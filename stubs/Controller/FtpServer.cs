// Stand-in for a QNX controller's FTP server: user/password log-in and the commands an FTP client uses to list,
// fetch, store and delete the controller's files (passive data connections only), rooted at the state directory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Controller
{
    public class FtpServer : IDisposable
    {
        private readonly string _root;
        private readonly string _user;
        private readonly string _password;
        private TcpListener _listener;

        public FtpServer(string root, string user, string password)
        {
            _root = Path.GetFullPath(root);
            _user = user;
            _password = password;
        }

        public int Start(int port, IPAddress address = null)
        {
            _listener = SessionListener.Start(port, "ftp accept", Session, address);
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void Dispose()
        {
            _listener?.Stop();
        }

        private void Session(TcpClient client)
        {
            using (client)
            using (var s = client.GetStream())
            {
                var r = new StreamReader(s, Encoding.UTF8);
                var w = new StreamWriter(s, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                string cwd = "/", user = null, renameFrom = null, stored = null;
                bool logged = false;
                TcpListener pasv = null;
                try
                {
                    w.WriteLine("220 controller FTP ready");
                    string line;
                    while ((line = r.ReadLine()) != null)
                    {
                        var sp = line.IndexOf(' ');
                        var cmd = (sp < 0 ? line : line.Substring(0, sp)).ToUpperInvariant();
                        // the file the command before this one stored, if it was a store
                        var justStored = stored;
                        stored = null;
                        var arg = sp < 0 ? string.Empty : line.Substring(sp + 1);
                        if (!logged && cmd != "USER" && cmd != "PASS" && cmd != "QUIT" && cmd != "FEAT" && cmd != "AUTH" && cmd != "SYST")
                        {
                            w.WriteLine("530 Please login with USER and PASS");
                            continue;
                        }
                        switch (cmd)
                        {
                            case "USER": user = arg; w.WriteLine("331 Password required"); break;
                            case "PASS":
                                logged = user == _user && arg == _password;
                                w.WriteLine(logged ? "230 Logged in" : "530 Login incorrect");
                                break;
                            case "AUTH": w.WriteLine("502 Not implemented"); break;
                            case "SYST": w.WriteLine("215 UNIX Type: L8"); break;
                            case "FEAT": w.WriteLine("211-Features:"); w.WriteLine(" SIZE"); w.WriteLine(" MDTM"); w.WriteLine(" EPSV"); w.WriteLine(" UTF8"); w.WriteLine("211 End"); break;
                            case "OPTS": w.WriteLine("200 OK"); break;
                            case "SITE":
                            {
                                // SITE CHMOD mode path: the stand-in's files keep no modes; the file must exist, or be the one
                                // this session has just stored (the runcmd service may have run and removed its script meanwhile)
                                var a = arg.Split(new[] { ' ' }, 3);
                                bool chmod = a.Length == 3 && a[0].Equals("CHMOD", StringComparison.OrdinalIgnoreCase);
                                w.WriteLine(chmod && (File.Exists(Local(Combine(cwd, a[2]))) || Combine(cwd, a[2]) == justStored) ? "200 SITE CHMOD command successful" : "550 SITE command failed");
                                break;
                            }
                            case "NOOP": w.WriteLine("200 OK"); break;
                            case "TYPE": w.WriteLine("200 Type set to " + arg); break;
                            case "MODE": case "STRU": w.WriteLine("200 OK"); break;
                            case "PWD": case "XPWD": w.WriteLine("257 \"" + cwd + "\" is the current directory"); break;
                            case "CWD":
                            {
                                var p = Combine(cwd, arg);
                                if (Directory.Exists(Local(p))) { cwd = p; w.WriteLine("250 OK"); } else w.WriteLine("550 No such directory");
                                break;
                            }
                            case "CDUP": cwd = Combine(cwd, ".."); w.WriteLine("250 OK"); break;
                            case "PASV":
                            {
                                pasv?.Stop();
                                pasv = new TcpListener(((IPEndPoint)_listener.LocalEndpoint).Address, 0);
                                pasv.Start();
                                int port = ((IPEndPoint)pasv.LocalEndpoint).Port;
                                w.WriteLine($"227 Entering Passive Mode ({((IPEndPoint)_listener.LocalEndpoint).Address.ToString().Replace('.', ',')},{port >> 8},{port & 0xff})");
                                break;
                            }
                            case "EPSV":
                            {
                                pasv?.Stop();
                                pasv = new TcpListener(((IPEndPoint)_listener.LocalEndpoint).Address, 0);
                                pasv.Start();
                                w.WriteLine($"229 Entering Extended Passive Mode (|||{((IPEndPoint)pasv.LocalEndpoint).Port}|)");
                                break;
                            }
                            case "LIST":
                            case "NLST":
                            case "MLSD":
                            {
                                var dir = Local(Combine(cwd, arg.StartsWith("-") ? string.Empty : arg));
                                if (!Directory.Exists(dir)) { w.WriteLine("550 No such directory"); break; }
                                var text = new StringBuilder();
                                foreach (var e in Directory.GetFileSystemEntries(dir).OrderBy(x => x))
                                {
                                    var name = Path.GetFileName(e);
                                    if (cmd == "NLST") text.Append(name).Append("\r\n");
                                    else if (cmd == "MLSD")
                                    {
                                        bool isDir = Directory.Exists(e);
                                        text.Append($"type={(isDir ? "dir" : "file")};size={(isDir ? 0 : new FileInfo(e).Length)};modify={File.GetLastWriteTimeUtc(e):yyyyMMddHHmmss}; {name}\r\n");
                                    }
                                    else text.Append(ListLine(e)).Append("\r\n");
                                }
                                Data(w, pasv, Encoding.UTF8.GetBytes(text.ToString()), null);
                                break;
                            }
                            case "RETR":
                            {
                                var f = Local(Combine(cwd, arg));
                                if (!File.Exists(f)) { w.WriteLine("550 No such file"); break; }
                                byte[] bytes;
                                // the shell may remove the file meanwhile (the runcmd service its script): then it is not there
                                try
                                {
                                    using (var fs = Open(f, FileMode.Open, FileAccess.Read))
                                    using (var ms = new MemoryStream()) { fs.CopyTo(ms); bytes = ms.ToArray(); }
                                }
                                catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException) { w.WriteLine("550 No such file"); break; }
                                Data(w, pasv, bytes, null);
                                break;
                            }
                            case "STOR":
                            case "APPE":
                            {
                                var f = Local(Combine(cwd, arg));
                                stored = Combine(cwd, arg);
                                Directory.CreateDirectory(Path.GetDirectoryName(f));
                                Data(w, pasv, null, data =>
                                {
                                    using (var fs = Open(f, cmd == "APPE" ? FileMode.Append : FileMode.Create, FileAccess.Write)) fs.Write(data, 0, data.Length);
                                });
                                break;
                            }
                            case "SIZE":
                            {
                                var f = Local(Combine(cwd, arg));
                                w.WriteLine(File.Exists(f) ? "213 " + new FileInfo(f).Length : "550 No such file");
                                break;
                            }
                            case "MDTM":
                            {
                                var f = Local(Combine(cwd, arg));
                                w.WriteLine(File.Exists(f) ? "213 " + File.GetLastWriteTimeUtc(f).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) : "550 No such file");
                                break;
                            }
                            case "DELE":
                            {
                                var f = Local(Combine(cwd, arg));
                                if (File.Exists(f)) { File.Delete(f); w.WriteLine("250 Deleted"); } else w.WriteLine("550 No such file");
                                break;
                            }
                            case "MKD": case "XMKD":
                                Directory.CreateDirectory(Local(Combine(cwd, arg)));
                                w.WriteLine("257 \"" + Combine(cwd, arg) + "\" created");
                                break;
                            case "RMD": case "XRMD":
                            {
                                var d = Local(Combine(cwd, arg));
                                if (Directory.Exists(d)) { Directory.Delete(d, true); w.WriteLine("250 Removed"); } else w.WriteLine("550 No such directory");
                                break;
                            }
                            case "RNFR": renameFrom = Local(Combine(cwd, arg)); w.WriteLine(File.Exists(renameFrom) || Directory.Exists(renameFrom) ? "350 Ready" : "550 No such file"); break;
                            case "RNTO":
                                if (renameFrom != null && File.Exists(renameFrom)) File.Move(renameFrom, Local(Combine(cwd, arg)));
                                else if (renameFrom != null && Directory.Exists(renameFrom)) Directory.Move(renameFrom, Local(Combine(cwd, arg)));
                                renameFrom = null;
                                w.WriteLine("250 Renamed");
                                break;
                            case "QUIT": w.WriteLine("221 Bye"); return;
                            default: w.WriteLine("502 Command not implemented"); break;
                        }
                    }
                }
                catch (Exception)
                {
                    // a dropped client ends its session, never the server
                }
                finally
                {
                    pasv?.Stop();
                }
            }
        }

        private static void Data(StreamWriter w, TcpListener pasv, byte[] send, Action<byte[]> received)
        {
            if (pasv == null) { w.WriteLine("425 Use PASV first"); return; }
            w.WriteLine("150 Opening data connection");
            using (var d = pasv.AcceptTcpClient())
            using (var ds = d.GetStream())
            {
                if (send != null) ds.Write(send, 0, send.Length);
                else
                {
                    var ms = new MemoryStream();
                    ds.CopyTo(ms);
                    received(ms.ToArray());
                }
            }
            pasv.Stop();
            w.WriteLine("226 Transfer complete");
        }

        /// <summary>
        /// A file opened as the controller's own file system has it: its shell (the runcmd service's script on another
        /// thread) may write, replace or remove the file meanwhile. (Mono checks share modes inside one process: a
        /// plain read would make the script's write of the same file fail.)
        /// </summary>
        private static FileStream Open(string path, FileMode mode, FileAccess access)
        {
            return new FileStream(path, mode, access, FileShare.ReadWrite | FileShare.Delete);
        }

        private static string ListLine(string path)
        {
            bool isDir = Directory.Exists(path);
            long size = isDir ? 0 : new FileInfo(path).Length;
            var t = File.GetLastWriteTime(path);
            return string.Format(CultureInfo.InvariantCulture, "{0}rw-r--r-- 1 root root {1,10} {2} {3}",
                isDir ? "d" : "-", size, t.ToString("MMM dd HH:mm", CultureInfo.InvariantCulture), Path.GetFileName(path));
        }

        private static string Combine(string cwd, string arg)
        {
            var p = arg.StartsWith("/") ? arg : cwd.TrimEnd('/') + "/" + arg;
            var parts = new List<string>();
            foreach (var x in p.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (x == ".") continue;
                if (x == "..") { if (parts.Count > 0) parts.RemoveAt(parts.Count - 1); continue; }
                parts.Add(x);
            }
            return "/" + string.Join("/", parts);
        }

        private string Local(string ftpPath)
        {
            return Path.Combine(_root, ftpPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
