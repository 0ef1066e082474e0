using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace DRAVIREL.SystemController
{
    /// <summary>
    /// Semi-complete class only includes functions that are applicable to the SC2000.
    /// </summary>
    public class SC2000 : SystemController
    {
        /// <summary>
        /// Names of the stored switch configurations
        /// </summary>
        public enum ConfigName
        {
            /// <summary>
            /// Commands send the member name through ToString and never the number. Renaming a
            /// member changes the text sent to the instrument.
            /// </summary>
            USER1 = 0,
            USER2 = 1,
            USER3 = 2,
            USER4 = 3,
            USER5 = 4,
            USER6 = 5,
            USER7 = 6,
            USER8 = 7,
            INT1 = 8,
            INT2 = 9,
            INT3 = 10,
            SAFE = 11,
        }

        /// <summary>
        /// Retrieves the identification string from the SC2000
        /// </summary>
        /// <returns>the SC2000's identification string</returns>
        public string QueryID()
        {
            string response;
            SendCommand("*IDN?", out response, true);
            return response;
        }

        /// <summary>
        /// Returns the current state of the four switch movement and save/load flags on the SC2000
        /// </summary>
        /// <returns>Array of switch movement and save/load flags</returns>
        public bool[] ReadState()
        {
            string response;
            SendCommand("STATE?", out response, true);

            if (response.StartsWith("STATE="))
            {
                // The text after '=' is parsed as hex. Example: "STATE=4000" gives 0x4000, which
                // sets bit 14, so element 0 is true. Text that is not hex throws FormatException.
                int state = Int32.Parse(response.Split('=')[1], System.Globalization.NumberStyles.HexNumber);
                // The element order is bits 14, 13, 11, 7. Element 0 is the flag that
                // WaitForSwitching polls, so keep it first.
                return new bool[4] { ParseState(state, 14), ParseState(state, 13), ParseState(state, 11), ParseState(state, 7) };
            }
            else
            {
                // An unrecognised reply gives an empty array, and indexing [0] on it throws
                // IndexOutOfRangeException.
                return new bool[0];
            }
        }

        /// <summary>
        /// Reads the fault state off the SC2000
        /// </summary>
        /// <returns>A int where different bits represent different fault states</returns>
        public int ReadFault()
        {
            string response;
            SendCommand("FSTA?", out response, true);
            if (response.StartsWith("FSTA="))
            {
                // Hex parse, as in ReadState. Example: "FSTA=1F" returns 31.
                return Int32.Parse(response.Split('=')[1], System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                // Returns 0 both when no fault is set and when the reply was not recognised.
                return 0x00;
            }
        }

        /// <summary>
        /// Puts the SC2000 into local mode
        /// </summary>
        public void LocalMode()
        {
            string response;
            SendCommand("LOCL", out response);
        }

        /// <summary>
        /// Set which front panel IO controlls the SC2000
        /// </summary>
        /// <param name="controller">Controlling IO option</param>
        public void SetController(int controller)
        {
            string response;
            SendCommand(string.Format("CTRLR{0}", controller), out response);
        }

        /// <summary>
        /// Sets the coil status of the given relay
        /// </summary>
        /// <param name="bank">Relay bank number, 1-8</param>
        /// <param name="relay">Relay number, 1-16</param>
        /// <param name="position">Desired coil status, non-zero = energized, 0 = unenergized</param>
        public void SetRelay(int bank, int relay, int position)
        {
            // Any non-zero value becomes 1, so the command only ever carries 0 or 1.
            if (position != 0)
                position = 1;

            string response;

            // Values out of range are clamped, not rejected. Example: bank 0 becomes 1 and relay
            // 20 becomes 16, so a different relay is driven.
            SendCommand(string.Format("RB{0}-{1}-{2}", Clamp(bank, 1, 8), Clamp(relay, 1, 16), position), out response);
        }

        /// <summary>
        /// Sets the desired Open Drain to active or inactive state
        /// </summary>
        /// <param name="openDrain">Open Drain number</param>
        /// <param name="active">Desired state, true = active, false = inactive</param>
        public void SetOpenDrain(int openDrain, bool active)
        {
            string response;

            // Pauses 100 ms after the write instead of the default 20 ms.
            SendCommand(string.Format("OD{0}-{1}", openDrain, (active ? 1 : 0)), out response, false, 100);
        }

        /// <summary>
        /// Sets the desired TTL to high or low state
        /// </summary>
        /// <param name="ttl">TTL number</param>
        /// <param name="state">Desired state, true = High, false = Low</param>
        public void SetTTL(int ttl, bool state)
        {
            string response;

            SendCommand(string.Format("TTL{0}-{1}", ttl, (state ? 1 : 0)), out response, false, 100);
        }

        /// <summary>
        /// Sets a list of switches. Sends a command containing the list, the SC2000
        /// then processes the command sets all the switches at once.
        /// </summary>
        /// <param name="switches">switch number to switch position pairs in a Array form {{x,y}, {x,y}}</param>
        public void SetSwitches(int[,] switches, bool waitForComplete = true, int timeout = 10)
        {
            // Example: {{1,2},{3,4}} builds "SW1-2;SW3-4;" and sends it as one write. An array
            // with no rows sends only the newline.
            string input = "";
            string response;
            for (int i = 0; i < switches.GetLength(0); i++)
            {
                input += string.Format("SW{0}-{1};", switches[i, 0], switches[i, 1]);
            }
            SendCommand(input, out response);

            if (waitForComplete)
            {
                // The timeout is in seconds and is passed on unchanged.
                WaitForSwitching(timeout);
            }
        }


        /// <summary>
        /// Sets a list of open drains. Sends a command containing the list, the SC2000
        /// then processes the command sets all the open drains at once.
        /// </summary>
        /// <param name="openDrains">open drain number to state pairs in a Array form {{x,y}, {x,y}}</param>
        /// <param name="waitForComplete">waits for switch movement to complete before returning</param>
        public void SetOpenDrains(int[,] openDrains, bool waitForComplete = true, int timeout = 10)
        {
            string input = "";
            string response;
            for (int i = 0; i < openDrains.GetLength(0); i++)
            {
                input += string.Format("OD{0}-{1};", openDrains[i, 0], openDrains[i, 1]);
            }
            SendCommand(input, out response);

            if (waitForComplete)
            {
                WaitForSwitching(timeout);
            }
        }

        /// <summary>
        /// Sets a list of TTLs. Sends a command containing the list, the SC2000
        /// then processes the command sets all the TTLs at once.
        /// </summary>
        /// <param name="ttls">TTL number to state pairs in a Array form {{x,y}, {x,y}}</param>
        /// <param name="waitForComplete">waits for switch movement to complete before returning</param>
        public void SetTTLs(int[,] ttls, bool waitForComplete = true, int timeout = 10)
        {
            string input = "";
            string response;
            for (int i = 0; i < ttls.GetLength(0); i++)
            {
                input += string.Format("TTL{0}-{1};", ttls[i, 0], ttls[i, 1]);
            }
            SendCommand(input, out response);

            if (waitForComplete)
            {
                WaitForSwitching(timeout);
            }
        }

        /// <summary>
        /// Returns which front panel IO controls the SC2000
        /// </summary>
        /// <returns>Controlling IO option, 0 if no response</returns>
        public int QueryController()
        {
            string response;
            SendCommand("CTRLR?", out response, true);
            // Returns 0 when the reply does not match, so 0 cannot be told apart from no response.
            Match regexp = Regex.Match(response, "CTRLR(\\d+)");
            if (regexp.Success)
            {
                return int.Parse(regexp.Groups[1].Value);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Queries the capability of the given switch
        /// </summary>
        /// <param name="sw">switch number</param>
        /// <returns>reported switch capability, 0 no response</returns>
        public int QuerySwitchCapability(int sw)
        {
            string response;
            SendCommand(string.Format("SWC{0}?", sw), out response, true);
            Match regexp = Regex.Match(response, String.Format("SWC{0}-(\\d+)", sw));
            if (regexp.Success)
            {
                return int.Parse(regexp.Groups[1].Value);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the coil status of the relay
        /// </summary>
        /// <returns>coil status, 1 energized, 0 unenergized, -1 no response</returns>
        public int QueryRelay(int bank, int relay)
        {
            string response;
            SendCommand(string.Format("RB{0}-{1}?", bank, relay), out response, true);
            // Returns -1 on no match, which keeps "no response" apart from 0, unenergized.
            Match regexp = Regex.Match(response, String.Format("RB{0}-{1}-(\\d+)", bank, relay));
            if (regexp.Success)
            {
                return int.Parse(regexp.Groups[1].Value);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the state of the specified Open Drain
        /// </summary>
        /// <param name="openDrain">Open Drain number</param>
        /// <returns>State of the Open Drain. true = active, false = inactive</returns>
        public bool QueryOpenDrain(int openDrain)
        {
            string response;
            SendCommand(string.Format("OD{0}?", openDrain), out response, true);
            Match regexp = Regex.Match(response, String.Format("OD{0}-(\\d+)", openDrain));
            if (regexp.Success && int.Parse(regexp.Groups[1].Value) != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the state of the specified TTL
        /// </summary>
        /// <param name="ttl">TTL number</param>
        /// <returns>State of the TTL. true = High, false = Low</returns>
        public bool QueryTTL(int ttl)
        {
            string response;
            SendCommand(string.Format("TTL{0}?", ttl), out response, true);
            Match regexp = Regex.Match(response, String.Format("TTL{0}-(\\d+)", ttl));
            if (regexp.Success && int.Parse(regexp.Groups[1].Value) != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Save the current switch configuration to one of the defined names
        /// </summary>
        /// <param name="name">Name</param>
        public void SaveConfiguration(ConfigName name)
        {
            string response;
            // Example: ConfigName.USER1 sends "SAVE USER1".
            SendCommand(string.Format("SAVE {0}", name.ToString()), out response, false, 100);
        }

        /// <summary>
        /// Loads a switch configuration by defined name
        /// </summary>
        /// <param name="name">configuration name</param>
        /// <param name="waitForComplete">waits for switch movement to complete before returning</param>
        public void LoadConfiguration(ConfigName name, bool waitForComplete = true, int timeout = 10)
        {
            string response;
            // Sent the same way as SAVE, with the 100 ms pause.
            SendCommand(string.Format("LOAD {0}", name.ToString()), out response, false, 100);
            if (waitForComplete)
            {
                WaitForSwitching(timeout);
            }
        }

        /// <summary>
        ///  Waits for switch movement to complete or until timeout is reached.
        /// </summary>
        /// <param name="timeout">timeout in seconds</param>
        public void WaitForSwitching(int timeout)
        {
            DateTime then = DateTime.Now;
            // Measured by wall clock. On timeout the method returns with no signal, so the caller
            // cannot tell a timeout from completion. Each pass is one query plus a 500 ms sleep,
            // so the real wait can run past the timeout by up to one pass.
            while ((DateTime.Now - then).TotalSeconds < timeout)
            {
                if (ReadState()[0])
                    return;
                Thread.Sleep(500);
            }
        }

        private bool ParseState(int state, int bit)
        {
            // Example: state 0x0080 with bit 7 gives true.
            return (state & (1 << bit)) != 0;
        }

        /// <summary>
        /// Both bounds are inclusive. Example: Clamp(5, 1, 8) returns 5 and Clamp(9, 1, 8) returns
        /// 8.
        /// </summary>
        private int Clamp(int input, int min, int max)
        {
            if (input < min)
                return min;
            else if (input > max)
            {
                return max;
            }
            else
            {
                return input;
            }
        }

    }
}
