// Stand-in for an instrument: no instrument is attached to these machines. It knows no command
// set; it keeps what it is told. Each command received is printed as "> COMMAND" and answered
// by a "COMMAND => REPLY" entry of its state, else, for a query, by the last command stored under
// the same key, else it is stored under its key. Run: mono Instrument.exe PORT [STATE-FILE]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIn
{
    public class Instrument : IDisposable
    {
        readonly TcpListener listener;
        readonly Dictionary<string, string> replies = new Dictionary<string, string>();
        readonly Dictionary<string, string> stored = new Dictionary<string, string>();
        readonly List<string> received = new List<string>();
        readonly List<Socket> connections = new List<Socket>();

        /// <summary>Listens on 127.0.0.1:port (0: any free port, told by Port).</summary>
        public Instrument(int port, string stateFile = null)
        {
            if (stateFile != null)
                foreach (string line in File.ReadAllLines(stateFile))
                    Take(line);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>Takes one state entry: "COMMAND => REPLY", or a plain command as if received.</summary>
        public void Take(string entry)
        {
            int hash = entry.IndexOf('#');
            if (hash >= 0)
                entry = entry.Substring(0, hash);
            int arrow = entry.IndexOf("=>");
            lock (replies)
            {
                if (arrow >= 0)
                    replies[entry.Substring(0, arrow).Trim()] = entry.Substring(arrow + 2).Trim();
                else if (entry.Trim() != "")
                    Answer(entry.Trim());
            }
        }

        /// <summary>The commands received so far, in order: it first waits (2 seconds at most)
        /// until no connection waits to be accepted and no open one has unread input.</summary>
        public string[] Received()
        {
            DateTime end = DateTime.Now.AddSeconds(2);
            lock (replies)
            {
                while (Unread() && DateTime.Now < end)
                    Monitor.Wait(replies, 10);
                return received.ToArray();
            }
        }

        bool Unread()
        {
            try
            {
                return listener.Pending() || connections.Exists(socket => socket.Available > 0);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client;
                    lock (replies)
                    {
                        while (!listener.Pending())
                            Monitor.Wait(replies, 10);
                        client = listener.AcceptTcpClient();
                        connections.Add(client.Client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (InvalidOperationException) { }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                Socket socket = client.Client;
                StringBuilder line = new StringBuilder();
                byte[] buffer = new byte[4096];
                try
                {
                    // A read and the commands it completes are taken under the lock, so that
                    // Received() sees either unread input or every command it held.
                    while (socket.Poll(-1, SelectMode.SelectRead))
                        lock (replies)
                        {
                            int count = socket.Receive(buffer);
                            if (count == 0)
                                return;
                            for (int i = 0; i < count; i++)
                                Receive(socket, line, buffer[i]);
                        }
                }
                catch (SocketException) { }
                finally
                {
                    lock (replies)
                        connections.Remove(socket);
                }
            }
        }

        void Receive(Socket socket, StringBuilder line, int b)
        {
            if (b != '\n' && b != '\r')
            {
                line.Append((char)b);
                return;
            }
            foreach (string command in line.ToString().Split(';'))
            {
                if (command.Trim() == "")
                    continue;
                received.Add(command.Trim());
                string reply = Answer(command.Trim());
                if (reply == null)
                    continue;
                bool asWritten = reply.EndsWith("\\r") || reply.EndsWith("\\n");
                reply = reply.Replace("\\r", "\r").Replace("\\n", "\n") + (asWritten ? "" : ((char)b).ToString());
                socket.Send(Encoding.ASCII.GetBytes(reply));
            }
            line.Clear();
        }

        string Answer(string command)
        {
            Console.WriteLine("> " + command);
            string reply;
            if (replies.TryGetValue(command, out reply))
                return reply;
            if (command.EndsWith("?"))
            {
                stored.TryGetValue(command.Substring(0, command.Length - 1), out reply);
                return reply;
            }
            stored[Key(command)] = command;
            return null;
        }

        /// <summary>The command less its trailing value: the text after its last '-', ',', ' ' or
        /// '=', else its trailing number.</summary>
        static string Key(string command)
        {
            int at = command.LastIndexOfAny(new[] { '-', ',', ' ', '=' });
            if (at >= 0)
                return command.Substring(0, at);
            return command.TrimEnd("0123456789.".ToCharArray());
        }

        static void Main(string[] args)
        {
            Instrument instrument = new Instrument(int.Parse(args[0]), args.Length > 1 ? args[1] : null);
            Console.WriteLine("Listening on 127.0.0.1:" + instrument.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
