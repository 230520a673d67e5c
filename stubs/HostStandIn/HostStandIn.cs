// Stand-in for the AS/400 host on port 5000, which cannot be had here. It is not the host: it answers
// the LaPo lines that the library sends (../shared/HOST.md), from users.txt and programs.txt beside it,
// and keeps sessions, ID numbers and paused programs in memory. Start: HostStandIn.exe PORT [FOLDER].
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace HostStandIn
{
    public class Host
    {
        sealed class User
        {
            public string Name, Password, WindowsLogin;
            public HashSet<string> Permissions;
            public List<string> Companies = [];
        }

        sealed class BatchProgram
        {
            public int ClientFields;
            public List<string> Layouts = [];
        }

        static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        readonly TcpListener listener;
        readonly Dictionary<string, User> users = [];
        readonly Dictionary<string, BatchProgram> programs = [];
        readonly Dictionary<string, User> sessions = [];
        readonly Dictionary<string, HashSet<string>> paused = [];
        readonly Dictionary<string, long> numbers = [];
        int counter;

        public static void Main(string[] args)
        {
            Host host = new(int.Parse(args[0]), args.Length > 1 ? args[1] : AppDomain.CurrentDomain.BaseDirectory);
            Console.WriteLine("Host stand-in listening on 127.0.0.1:" + host.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        public Host(int port, string folder)
        {
            foreach (string line in Data(Path.Combine(folder, "users.txt")))
            {
                string[] f = line.Split(';');
                User user = new() { Name = f[0], Password = f[1], WindowsLogin = f[2], Permissions = new HashSet<string>(f[3].Split(',')) };
                foreach (string company in f[4].Split(','))
                {
                    string[] nr = company.TrimStart('*').Split('=');
                    string entry = int.Parse(nr[0]).ToString("000") + (company.StartsWith("*") ? "X" : " ") + nr[1];
                    user.Companies.Add(entry);
                }
                users.Add(user.Name, user);
            }
            BatchProgram program = null;
            foreach (string line in Data(Path.Combine(folder, "programs.txt")))
            {
                if (line.StartsWith("*PGM"))
                {
                    string[] f = line.Split(' ');
                    program = new BatchProgram { ClientFields = f.Length > 2 ? int.Parse(f[2]) : 0 };
                    programs.Add(f[1], program);
                }
                else
                    program.Layouts.Add(line);
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        static IEnumerable<string> Data(string file)
        {
            return File.ReadAllLines(file).Where(l => l.Trim() != "" && !l.StartsWith("#"));
        }

        void Accept()
        {
            for (; ; )
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new(stream, Ansi);
                StreamWriter writer = new(stream, Ansi) { NewLine = "\r\n", AutoFlush = true };
                try
                {
                    writer.WriteLine("OK LaPo host stand-in");
                    Dispatch(reader.ReadLine(), reader, writer, ((IPEndPoint)client.Client.RemoteEndPoint).Address);
                }
                catch (Exception) { }
            }
        }

        void Dispatch(string first, StreamReader reader, StreamWriter writer, IPAddress peer)
        {
            if (first == null)
                return;
            if (first == "MYIP")
            {
                writer.WriteLine("OK");
                writer.WriteLine(peer.ToString());
            }
            else if (first == "T002")
            {
                writer.WriteLine("OK");
                Login(null, reader, writer);
            }
            else if (first == "T000")
            {
                writer.WriteLine("OK Benutzer und Passwort");
                string name = reader.ReadLine();
                string password = reader.ReadLine();
                if (name != null && users.TryGetValue(name, out User user) && EncodePassword(user.Password) == password)
                {
                    writer.WriteLine("OK");
                    Login(user, reader, writer);
                }
                else
                    writer.WriteLine("FEBenutzer oder Passwort falsch");
            }
            else if (first.StartsWith("*RESUME"))
            {
                string token = first.Substring(7);
                HashSet<string> types;
                lock (this)
                {
                    if (paused.TryGetValue(token, out types))
                        paused.Remove(token);
                }
                if (types == null)
                    writer.WriteLine("FEUnbekannte Wiederaufnahme " + token);
                else
                {
                    writer.WriteLine("OK");
                    RunBatch(types, reader, writer);
                }
            }
            else if (first == "T001" || first == "T004" || first == "T820")
            {
                writer.WriteLine("OK");
                User user = null;
                for (string line; (line = reader.ReadLine()) != null && line != "99";)
                {
                    if (line.StartsWith("00"))
                    {
                        string session = line.Substring(2).Trim();
                        lock (this)
                        {
                            sessions.TryGetValue(session, out user);
                            if (first == "T004")
                                sessions.Remove(session);
                        }
                    }
                    else if (first == "T001" && line.StartsWith("80"))
                        writer.WriteLine(user != null && user.Permissions.Contains(line.Substring(2).Trim().ToUpper()) ? "OK" : "FEKeine Berechtigung " + line.Substring(2));
                    else if (first == "T820" && line.StartsWith("10"))
                        Numbers(line.PadRight(17), writer);
                }
            }
            else if (programs.TryGetValue(first, out BatchProgram program))
            {
                writer.WriteLine("OK");
                HashSet<string> types = [];
                if (program.ClientFields > 0)
                {
                    // The session line, if any, comes first; then one description per field.
                    for (int n = 0; n < program.ClientFields;)
                    {
                        string line = reader.ReadLine();
                        if (line == null)
                            return;
                        if (line.Length >= 22 && line.Substring(13, 9).All(char.IsDigit))
                        {
                            types.Add(line.Substring(0, 2));
                            n++;
                        }
                    }
                }
                else
                {
                    // 00 + session, 00 + session and version, or 00*CURRENT on a running program.
                    if (reader.ReadLine() == null)
                        return;
                    foreach (string layout in program.Layouts)
                    {
                        writer.WriteLine(layout);
                        if (layout.StartsWith("01"))
                            types.Add(layout.Substring(2, 2));
                    }
                    writer.WriteLine("OK");
                }
                RunBatch(types, reader, writer);
            }
            else
                writer.WriteLine("FEProgramm " + first + " ist nicht bekannt");
        }

        void Login(User verified, StreamReader reader, StreamWriter writer)
        {
            string line;
            do
            {
                line = reader.ReadLine();
                if (line == null)
                    return;
            } while (!line.StartsWith("10"));
            string name = line.Substring(2).Trim().ToUpper();
            if (!users.TryGetValue(name, out User user) || (verified != null && verified != user))
            {
                writer.WriteLine("FEBenutzer " + name + " ist nicht bekannt");
                return;
            }
            foreach (string company in user.Companies)
                writer.WriteLine("19" + company);
            writer.WriteLine("18" + user.WindowsLogin);
            string id;
            lock (this)
            {
                id = "S" + (++counter).ToString("000000000");
                sessions.Add(id, user);
            }
            writer.WriteLine("OK" + id);
        }

        void Numbers(string line, StreamWriter writer)
        {
            string key = line.Substring(2, 10).Trim();
            string count = line.Substring(12, 5);
            int negative = "üJKLMNOPQR".IndexOf(count[4]);
            if (negative >= 0)
                count = "-" + count.Substring(0, 4) + negative;
            if (key == "" || !int.TryParse(count, out int anzahl) || anzahl < 1)
            {
                writer.WriteLine("FE" + new string(' ', 15) + "Schluessel leer oder Anzahl kleiner 1");
                return;
            }
            List<string> answer = [];
            lock (this)
            {
                numbers.TryGetValue(key, out long last);
                for (int i = 0; i < anzahl; i++)
                    answer.Add("11" + (++last).ToString("000000000000000") + new string(' ', 30));
                numbers[key] = last;
            }
            answer.ForEach(writer.WriteLine);
            writer.WriteLine("OK");
        }

        void RunBatch(HashSet<string> types, StreamReader reader, StreamWriter writer)
        {
            for (string line; (line = reader.ReadLine()) != null && line != "99";)
            {
                if (line == "*PAUSE")
                {
                    string token;
                    lock (this)
                    {
                        token = "PA" + (++counter).ToString("000000");
                        paused.Add(token, types);
                    }
                    writer.WriteLine(token);
                }
                else if (line.Length >= 2 && types.Contains(line.Substring(0, 2)))
                    writer.WriteLine(line);
                else
                    writer.WriteLine("FESatzart " + line.Substring(0, Math.Min(2, line.Length)) + " ist nicht vereinbart");
            }
        }

        /// <summary>
        /// The password as the login sends it: ten characters, blank-padded, each split into its two
        /// halves, spread over twenty letters from 'A'.
        /// </summary>
        static string EncodePassword(string password)
        {
            char[] letters = new char[20];
            string padded = password.PadRight(10).Substring(0, 10);
            for (int i = 0; i < 10; i++)
            {
                int high = i < 5 ? i * 2 : (i - 5) * 2 + 1;
                int low = i < 5 ? 19 - i * 2 : 18 - (i - 5) * 2;
                letters[high] = (char)('A' + padded[i] / 16);
                letters[low] = (char)('A' + padded[i] % 16);
            }
            return new string(letters);
        }
    }
}
