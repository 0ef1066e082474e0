using System;
using NationalInstruments.Visa;
using System.Threading;
using System.Text.RegularExpressions;

namespace DRAVIREL.SystemController
{
    /*
     * Portable class that defines the functions that are present in all SystemControllers
     */
    public class SystemController
    {
        /// <summary>
        /// Null until Initialize runs. Every command method dereferences it.
        /// </summary>
        protected MessageBasedSession mbSession;

        /// <summary>
        /// Initializes a SystemController instance and attempts to provide error handling.
        /// </summary>
        /// <param name="VisaResourceName">Visa resource name such as GPIB0::10::INSTR</param>
        /// <param name="reset">Should we reset after connecting?</param>
        /// <param name="BaudRate">Serial Baud rate (default 1200)</param>
        /// <param name="FlowControl">Serial flow control (default none)</param>
        /// <param name="Parity">serial parity (default none)</param>
        /// <param name="DataBits">serial data bits (default 7)</param>
        /// <param name="StopBits">Serial stop bits</param>
        /// <returns>0 on success, -1 for an unsupported baud rate</returns>
        public int Initialize(string VisaResourceName, bool reset = true, int BaudRate = 1200, Ivi.Visa.SerialFlowControlModes FlowControl = Ivi.Visa.SerialFlowControlModes.None, Ivi.Visa.SerialParity Parity = Ivi.Visa.SerialParity.None, short DataBits = 7, Ivi.Visa.SerialStopBitsMode StopBits = Ivi.Visa.SerialStopBitsMode.One)
        {
            // Only the resource manager is disposed here. The opened session stays live in
            // mbSession until Close.
            using (ResourceManager rm = new ResourceManager())
            {
                mbSession = (MessageBasedSession)rm.Open(VisaResourceName);
            }

            // Throw out any data lingering on the bus
            mbSession.Clear();

            // Determine session type
            if (mbSession.HardwareInterfaceType == Ivi.Visa.HardwareInterfaceType.Tcp)
            {
                // Replies over TCP end in LF. With the termination character enabled, reads stop
                // at that character.
                mbSession.TerminationCharacterEnabled = true;
                mbSession.TerminationCharacter = 0x0A; // \n
            }

            if (mbSession.HardwareInterfaceType == Ivi.Visa.HardwareInterfaceType.Serial)
            {
                SerialSession serial = (SerialSession)mbSession;
                mbSession.TerminationCharacterEnabled = true;
                mbSession.TerminationCharacter = 0x0A;
                // An unsupported rate closes the session that is already open and returns -1. In
                // that case no reset is sent, and the data bits, flow control, stop bits and parity
                // stay unset.
                switch (BaudRate)
                {
                    case 1200:
                    case 2400:
                    case 4800:
                    case 9600:
                    case 19200:
                    case 38400:
                    case 57600:
                    case 115200:
                        serial.BaudRate = BaudRate;
                        break;
                    default:
                        mbSession.Dispose();
                        return -1;
                }

                // These are set only after the baud rate has been accepted.
                serial.DataBits = DataBits;
                serial.FlowControl = FlowControl;
                serial.StopBits = StopBits;
                serial.Parity = Parity;
            }

            // Ensure switch is in a known state
            if (reset)
                Reset();

            return 0;
        }

        /// <summary>
        /// Sends a command to resets the switch, all switches return to unenergized state.
        /// </summary>
        public void Reset()
        {
            string response;
            SendCommand("R", out response);
        }

        /// <summary>
        /// Move the switch to the defined position.
        /// </summary>
        /// <param name="sw">Which switch to move</param>
        /// <param name="position">New switch position</param>
        public void SetSwitch(int sw, int position)
        {
            string response;
            // Pauses 100 ms so the switch command is taken before the next write.
            SendCommand(String.Format("SW{0}-{1}", sw, position), out response, false, 100);
        }

        /// <summary>
        /// Retrieves the current switch position
        /// </summary>
        /// <param name="sw">switch number</param>
        /// <returns>Returns the switch position, 0 if no response</returns>
        public int QuerySwitch(int sw)
        {
            string response;
            SendCommand(String.Format("SW{0}?", sw), out response, true);
            // A missing or malformed reply returns 0. Callers such as SC1000.SetSwitch will then
            // treat the switch as being at position 0.
            Match regexp = Regex.Match(response, String.Format("SW{0}-(\\d+)", sw));
            if (regexp.Success)
                return int.Parse(regexp.Groups[1].Value);
            else
                return 0;
        }

        /// <summary>
        /// Close the VISA session to the instrument.
        /// </summary>
        public void Close()
        {
            mbSession.Dispose();
        }

        /// <summary>
        /// Sends command wait response and returns respone.
        /// </summary>
        /// <param name="command">Command to send</param>
        /// <param name="WaitAfterSend">Milliseconds to wait after sending, before any response is read</param>
        protected void SendCommand(string command, out string Response, bool Query = false, int WaitAfterSend = 20)
        {
            // Send the command, appending a termination char.
            mbSession.RawIO.Write(command + "\n");

            // This pause runs for every command, query or not, and gives the instrument time to
            // reply before the read.
            Thread.Sleep(WaitAfterSend);

            if (Query)
            {
                // Reads until the termination character or the session timeout. This is the only
                // path where a reply is read.
                Response = mbSession.RawIO.ReadString();
            }
            else
            {
                // Non-query commands always return an empty string, so callers must not parse it.
                Response = "";
            }
        }
    }
}
