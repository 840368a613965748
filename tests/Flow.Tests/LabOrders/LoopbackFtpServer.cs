// Stands in for a lab's FTP server on 127.0.0.1: one user, passive mode, files kept in memory.
// Enough of the protocol for an upload client: log in, look at and make directories, file sizes,
// delete and store files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Flow.Tests.LabOrders
{
    public sealed class LoopbackFtpServer : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly string user, password;

        /// <summary>Stored files by remote path, and the paths in the order they were stored.</summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly List<string> StoreOrder = new List<string>();
        readonly HashSet<string> dirs = new HashSet<string> { "/" };

        public LoopbackFtpServer(string user, string password)
        {
            this.user = user;
            this.password = password;
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Session(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Session(TcpClient client)
        {
            using (client)
            {
                NetworkStream net = client.GetStream();
                StreamReader reader = new StreamReader(net, Encoding.ASCII);
                Action<string> reply = text => { byte[] b = Encoding.ASCII.GetBytes(text + "\r\n"); net.Write(b, 0, b.Length); };
                reply("220 ready");
                string cwd = "/", givenUser = null;
                bool loggedIn = false;
                TcpListener pasv = null;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int sp = line.IndexOf(' ');
                    string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToUpperInvariant();
                    string arg = sp < 0 ? "" : line.Substring(sp + 1);
                    string path = Resolve(cwd, arg);
                    if (!loggedIn && cmd != "USER" && cmd != "PASS" && cmd != "QUIT" && cmd != "FEAT" && cmd != "SYST")
                    {
                        reply("530 not logged in");
                        continue;
                    }
                    switch (cmd)
                    {
                        case "USER": givenUser = arg; reply("331 password please"); break;
                        case "PASS":
                            loggedIn = givenUser == user && arg == password;
                            reply(loggedIn ? "230 logged in" : "530 login incorrect");
                            break;
                        case "SYST": reply("215 UNIX Type: L8"); break;
                        case "FEAT": reply("211-Features:"); reply(" SIZE"); reply("211 End"); break;
                        case "OPTS": case "TYPE": case "NOOP": reply("200 ok"); break;
                        case "PWD": reply("257 \"" + cwd + "\""); break;
                        case "CWD":
                            lock (Files)
                            {
                                if (dirs.Contains(path)) { cwd = path; reply("250 ok"); }
                                else reply("550 no such directory");
                            }
                            break;
                        case "MKD":
                            lock (Files) { dirs.Add(path); }
                            reply("257 \"" + path + "\" created");
                            break;
                        case "SIZE":
                            lock (Files)
                            {
                                if (Files.ContainsKey(path)) reply("213 " + Files[path].Length);
                                else reply("550 no such file");
                            }
                            break;
                        case "DELE":
                            lock (Files) { Files.Remove(path); }
                            reply("250 deleted");
                            break;
                        case "PASV":
                            pasv = new TcpListener(IPAddress.Loopback, 0);
                            pasv.Start();
                            int p = ((IPEndPoint)pasv.LocalEndpoint).Port;
                            reply("227 Entering Passive Mode (127,0,0,1," + (p / 256) + "," + (p % 256) + ")");
                            break;
                        case "EPSV":
                            pasv = new TcpListener(IPAddress.Loopback, 0);
                            pasv.Start();
                            reply("229 Entering Extended Passive Mode (|||" + ((IPEndPoint)pasv.LocalEndpoint).Port + "|)");
                            break;
                        case "STOR":
                        case "APPE":
                            if (pasv == null) { reply("425 use PASV first"); break; }
                            reply("150 sending");
                            MemoryStream data = new MemoryStream();
                            using (TcpClient dc = pasv.AcceptTcpClient())
                                dc.GetStream().CopyTo(data);
                            pasv.Stop();
                            pasv = null;
                            lock (Files)
                            {
                                byte[] old = cmd == "APPE" && Files.ContainsKey(path) ? Files[path] : new byte[0];
                                byte[] all = new byte[old.Length + data.Length];
                                Buffer.BlockCopy(old, 0, all, 0, old.Length);
                                Buffer.BlockCopy(data.ToArray(), 0, all, old.Length, (int)data.Length);
                                Files[path] = all;
                                StoreOrder.Add(path);
                            }
                            reply("226 stored");
                            break;
                        case "QUIT": reply("221 bye"); return;
                        default: reply("502 not implemented"); break;
                    }
                }
            }
        }

        static string Resolve(string cwd, string arg)
        {
            if (arg == "")
                return cwd;
            string p = arg.StartsWith("/") ? arg : cwd.TrimEnd('/') + "/" + arg;
            return p.Length > 1 ? p.TrimEnd('/') : p;
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
