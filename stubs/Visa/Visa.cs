// Stand-in for the vendor's VISA assemblies (Ivi.Visa and NationalInstruments.Visa), which no
// registry reached here serves. Only the types and members that the drivers call. It carries the
// drivers' bytes to an instrument and back over TCP: TCPIP sockets go to their own host and port,
// GPIB and serial resources to the instrument named by the setting VISA_STANDIN=HOST:PORT.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Ivi.Visa
{
    public enum HardwareInterfaceType { Gpib, Serial, Tcp }

    public enum SerialFlowControlModes { None }

    public enum SerialParity { None }

    public enum SerialStopBitsMode { One = 10 }

    public class NativeVisaException : Exception
    {
        public NativeVisaException(string message, Exception inner = null) : base(message, inner) { }
    }
}

namespace NationalInstruments.Visa
{
    using Ivi.Visa;

    public class ResourceManager : IDisposable
    {
        public MessageBasedSession Open(string resourceName)
        {
            Match tcp = Regex.Match(resourceName, @"^TCPIP\d*::([^:]+)::(\d+)::SOCKET$", RegexOptions.IgnoreCase);
            if (tcp.Success)
                return new MessageBasedSession(HardwareInterfaceType.Tcp, tcp.Groups[1].Value, int.Parse(tcp.Groups[2].Value));
            bool gpib = Regex.IsMatch(resourceName, @"^GPIB\d*::\d+(::INSTR)?$", RegexOptions.IgnoreCase);
            bool serial = Regex.IsMatch(resourceName, @"^(ASRL\d*(::INSTR)?|COM\d+)$", RegexOptions.IgnoreCase);
            if (!gpib && !serial)
                throw new NativeVisaException("Unknown VISA resource: " + resourceName);
            Match standIn = Regex.Match(Environment.GetEnvironmentVariable("VISA_STANDIN") ?? "", @"^(.+):(\d+)$");
            if (!standIn.Success)
                throw new NativeVisaException("VISA_STANDIN=HOST:PORT is not set, so " + resourceName + " reaches no instrument");
            string host = standIn.Groups[1].Value;
            int port = int.Parse(standIn.Groups[2].Value);
            if (gpib)
                return new MessageBasedSession(HardwareInterfaceType.Gpib, host, port);
            return new SerialSession(host, port);
        }

        /// <summary>
        /// Empty in this stub, unlike VISA's ResourceManager, which releases its underlying
        /// resource manager session when disposed.
        /// </summary>
        public void Dispose() { }
    }

    public class MessageBasedSession : IDisposable
    {
        readonly TcpClient client;
        readonly MemoryStream unread = new MemoryStream();

        internal MessageBasedSession(HardwareInterfaceType type, string host, int port)
        {
            HardwareInterfaceType = type;
            try
            {
                client = new TcpClient(host, port);
            }
            catch (SocketException e)
            {
                throw new NativeVisaException("Cannot connect to " + host + ":" + port, e);
            }
            RawIO = new MessageBasedRawIO(this);
        }

        public HardwareInterfaceType HardwareInterfaceType { get; private set; }
        public bool TerminationCharacterEnabled { get; set; }
        public byte TerminationCharacter { get; set; }
        public MessageBasedRawIO RawIO { get; private set; }

        /// <summary>Drops whatever input has not been read.</summary>
        public void Clear()
        {
            // This stub only discards pending input; VISA's Clear also sends a device clear to the
            // instrument, which never happens here.
            unread.SetLength(0);
            NetworkStream stream = client.GetStream();
            byte[] buffer = new byte[4096];
            while (stream.DataAvailable)
                stream.Read(buffer, 0, buffer.Length);
        }

        /// <summary>TCP has no serial poll: asks the instrument with *STB? instead.</summary>
        public byte ReadStatusByte()
        {
            RawIO.Write("*STB?\n");
            return byte.Parse(RawIO.ReadString().Trim());
        }

        public void Dispose()
        {
            client.Close();
        }

        internal void Write(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            try
            {
                client.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                throw new NativeVisaException("Write failed", e);
            }
        }

        internal string ReadString()
        {
            // Without the termination character, a '\n' stands for GPIB's end-of-message line.
            byte end = TerminationCharacterEnabled ? TerminationCharacter : (byte)'\n';
            // The wait is fixed at 2 seconds here, whereas a VISA session takes it from its
            // TimeoutMilliseconds setting and reports a timeout with IOTimeoutException, not
            // NativeVisaException.
            DateTime deadline = DateTime.Now.AddSeconds(2);
            while (true)
            {
                byte[] held = unread.ToArray();
                int at = Array.IndexOf(held, end);
                if (at >= 0)
                {
                    unread.SetLength(0);
                    unread.Write(held, at + 1, held.Length - at - 1);
                    return Encoding.ASCII.GetString(held, 0, at + 1);
                }
                byte[] buffer = new byte[4096];
                int count;
                try
                {
                    int wait = Math.Max(0, (int)(deadline - DateTime.Now).TotalMilliseconds);
                    if (!client.Client.Poll(wait * 1000, SelectMode.SelectRead))
                        throw new NativeVisaException("No reply within 2 seconds");
                    count = client.GetStream().Read(buffer, 0, buffer.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException || e is SocketException)
                {
                    throw new NativeVisaException("Read failed", e);
                }
                if (count == 0)
                    throw new NativeVisaException("The instrument closed the connection");
                unread.Write(buffer, 0, count);
            }
        }
    }

    public class MessageBasedRawIO
    {
        readonly MessageBasedSession session;

        internal MessageBasedRawIO(MessageBasedSession session)
        {
            this.session = session;
        }

        /// <summary>Sends the text as it is.</summary>
        public void Write(string text)
        {
            session.Write(text);
        }

        /// <summary>Reads up to and including the termination character.</summary>
        public string ReadString()
        {
            return session.ReadString();
        }
    }

    public class SerialSession : MessageBasedSession
    {
        internal SerialSession(string host, int port) : base(HardwareInterfaceType.Serial, host, port) { }

        /// <summary>
        /// These serial settings are only stored by this stub and change nothing on the connection;
        /// on a VISA serial session, setting them configures the port.
        /// </summary>
        public int BaudRate { get; set; }
        public short DataBits { get; set; }
        public SerialFlowControlModes FlowControl { get; set; }
        public SerialStopBitsMode StopBits { get; set; }
        public SerialParity Parity { get; set; }
    }
}
