/*
 * Drives an RF amplifier over a VISA message-based session by sending short text commands and
 * parsing the text replies. A model name, given to the constructor or to SetModel, is turned into
 * a CommandSetType through AmpModelList. Every operation then branches on that value to pick the
 * command spelling, to skip the operation, or to return a fixed 0 for families that lack it.
 * Initialize must run before any command: it opens the session, sets newline termination and
 * serial settings, and optionally resets the unit, while Close disposes the session. All traffic
 * goes through SendCommand, which writes one newline-terminated line, waits, and for queries reads
 * one line back.
 */
using System;
using Ivi.Visa;
using NationalInstruments.Visa;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Threading;

namespace DRAVIREL.Amplifier
{
    public class Amplifier
    {
        /// <summary>
        /// Only TWO_LINE sends AUTO as its own command. In the long and SHORT syntax, ConfigureBand
        /// treats anything other than HIGH as low band.
        /// </summary>
        public enum BandType { 
            LOW = 0,
            HIGH = 1,
            AUTO = 2
        }
        /// <summary>
        /// The numeric values are what goes over the wire. ConfigureVSWRLimit sends the number and
        /// QueryVSWRLimit maps a numeric reply back, so renumbering these members changes what the
        /// amplifier receives.
        /// </summary>
        public enum VSWRLimit { 
            NONE = 0,
            SIX_TO_ONE = 1,
            THREE_TO_ONE = 2,
            TWO_TO_ONE = 3 
        }
        /// <summary>
        /// FOUR_LINE has a single ALC mode command. Both ALC members send it, then pick internal or
        /// external detection with a second command.
        /// </summary>
        public enum ModeType { 
            MANUAL = 0, 
            PULSE = 1, 
            ALC_INTERNAL = 2, 
            ALC_EXTERNAL = 3
        }
        /// <summary>
        /// FOUR_LINE, SHORT and TWO_LINE use terse letter commands. The four LONG_* members use
        /// word commands and differ from each other only in RF_Output, where the LONG_OP_* pair
        /// sends OPERATE and STANDBY.
        /// </summary>
        internal enum CommandSetType { LONG_RF_MAN, LONG_RF_CW, LONG_OP_MAN, LONG_OP_CW, FOUR_LINE, SHORT, TWO_LINE }
        /// <summary>
        /// Null until Initialize opens it. Any call that reaches SendCommand or the status-byte
        /// read before then throws NullReferenceException.
        /// </summary>
        private MessageBasedSession mbSession;
        private string Amp_Model;
        /// <summary>
        /// Read by every operation to choose the syntax. A change through SetModel takes effect on
        /// the next call without reopening the session.
        /// </summary>
        private CommandSetType Amp_CommandSet;

        /// <summary>
        /// Class constructor.
        /// </summary>
        public Amplifier() {
            // With no model given, the default matches what an unknown model name yields.
            Amp_CommandSet = CommandSetType.LONG_RF_MAN;
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="Model">The amplifier model.</param>
        public Amplifier(string Model) {
            // A null model throws from the table lookup before a command set is chosen.
            SetModel(Model);
        }

        /// <summary>
        /// Sets the amplifier model.
        /// </summary>
        /// <param name="Model">Choose the appropriate amplifier model.</param>
        public void SetModel(string Model) {
            this.Amp_Model = Model;
            AmpModelList modelList = new AmpModelList();
            // This may be called after Initialize. The open session is kept and only the syntax of
            // later commands changes.
            Amp_CommandSet = modelList.GetCommandSet(Model);
        }      

        /// <summary>
        /// Initializes the session for the given communication resource.
        /// </summary>
        public int Initialize(string VisaResourceName, bool reset = true, int BaudRate = 1200, SerialFlowControlModes FlowControl = SerialFlowControlModes.None, SerialParity Parity = SerialParity.None, short DataBits = 7, SerialStopBitsMode StopBits = SerialStopBitsMode.One) {

            // The manager is disposed once the resource is open, but the session it returned is
            // used afterwards and stays with this object until Close. The cast throws
            // InvalidCastException if the resource is not message-based.
            using (var resMgr = new ResourceManager()) {
                mbSession = (MessageBasedSession)resMgr.Open(VisaResourceName);
            }

            // Only TCP and serial sessions get explicit settings. Any other interface type keeps
            // the session defaults, including its termination setup.
            switch (mbSession.HardwareInterfaceType) {
                case HardwareInterfaceType.Tcp:
                    // Reads end at the newline, the same terminator SendCommand appends to every
                    // write, so ReadString returns one reply line at a time.
                    mbSession.TerminationCharacterEnabled = true;
                    mbSession.TerminationCharacter = (byte)'\n';
                    break;
                case HardwareInterfaceType.Serial:
                    // The cast holds here because the session reported a serial interface type.
                    SerialSession serSession = (SerialSession)mbSession;
                    serSession.TerminationCharacterEnabled = true;
                    serSession.TerminationCharacter = (byte)'\n';
                    // Only the listed standard rates are accepted. Any other rate closes the
                    // session and returns -1 before data bits, flow control, stop bits or parity
                    // are applied, and the unit is not reset.
                    switch (BaudRate) {
                        case 1200:
                        case 2400:
                        case 4800:
                        case 9600:
                        case 19200:
                        case 38400:
                        case 57600:
                        case 115200:
                            serSession.BaudRate = BaudRate;
                            break;
                        default:
                            mbSession.Dispose();
                            return -1;
                    }
                    // These settings are applied only after the baud rate check passes. Unless the
                    // caller overrides them, the defaults are 7 data bits, no parity, one stop bit
                    // and no flow control.
                    serSession.DataBits = DataBits;
                    serSession.FlowControl = FlowControl;
                    serSession.StopBits = StopBits;
                    serSession.Parity = Parity;
                    break;
            }

            // Reset picks its command from Amp_CommandSet, so the model must be set before
            // Initialize for the right reset string to go out.
            if (reset)
                Reset();
            // Errors from opening the resource propagate as exceptions. The only case that returns
            // -1 is an unsupported baud rate.
            return 0;
        }

        /// <summary>
        /// Resets the amplifier.
        /// </summary>
        public void Reset()
        {
            const int WAITAFTERSEND = 20;
            string cmd;
            // FOUR_LINE, SHORT and TWO_LINE reset with a single letter. Every other set, including
            // all LONG_* members, uses the word command.
            switch (Amp_CommandSet) {
                case CommandSetType.FOUR_LINE:
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    cmd = "R";
                    break;
                default:
                    cmd = "RESET";
                    break;
            }
            string ignored;
            // This is write-only. No reply is read, and the call returns after the fixed 20 ms
            // pause.
            SendCommand(cmd, out ignored, false, WAITAFTERSEND);
        }

        /// <summary>
        /// Turns the amplifier power ON or OFF.
        /// </summary>
        /// <param name="State">The state of amplifier.</param>
        public void Power(bool State)
        {
            const int WAITAFTERSEND = 20;
            string cmd;
            // Follows the same split as Reset: P1/P0 for the letter families and
            // POWER:ON/POWER:OFF for all others.
            switch (Amp_CommandSet) {
                case CommandSetType.FOUR_LINE:
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    if (State)
                        cmd = "P1";
                    else
                        cmd = "P0";
                    break;
                default:
                    if (State)
                        cmd = "POWER:ON";
                    else
                        cmd = "POWER:OFF";
                    break;
            }
            string ignored;
            SendCommand(cmd, out ignored, false, WAITAFTERSEND);
        }

        /// <summary>
        /// Turns the RF output ON or OFF
        /// </summary>
        /// <param name="State">The state of RF output.</param>
        public void RF_Output(bool State)
        {
            const int WAITAFTERSEND = 20;
            string cmd;
            // SHORT and TWO_LINE have no RF on/off command here, so the call returns without
            // touching the session.
            switch (Amp_CommandSet) {
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    return;
                case CommandSetType.FOUR_LINE:
                    if (State)
                        cmd = "O";
                    else
                        cmd = "S";
                    break;
                case CommandSetType.LONG_OP_MAN:
                case CommandSetType.LONG_OP_CW:
                    if (State)
                        cmd = "OPERATE";
                    else
                        cmd = "STANDBY";
                    break;
                // Reached by LONG_RF_MAN and LONG_RF_CW.
                default:
                    if (State)
                        cmd = "RF:ON";
                    else
                        cmd = "RF:OFF";
                    break;
            }
            string ignored;
            SendCommand(cmd, out ignored, false, WAITAFTERSEND);
        }

        /// <summary>
        /// Returns the fault status.
        /// </summary>
        /// <returns>The fault value. Bit 0: cooling fail, 1: reverse power fail, 2: VSWR fail, 3: overheat fail, 4: module fail, 5: reserved, 6: reserved, 7: share fail</returns>
        public int ReadFault()
        {
            const int WAITAFTERSEND = 20;
            // FOUR_LINE and TWO_LINE report faults through the VISA status byte instead of a text
            // query. SHORT falls through and uses the FSTA? query with the long families.
            switch (Amp_CommandSet) {
                case CommandSetType.FOUR_LINE:
                case CommandSetType.TWO_LINE:
                    return mbSession.ReadStatusByte();
            }
            string Response;
            SendCommand("FSTA?", out Response, true, WAITAFTERSEND);
            // The reply must start with the 5-character prefix, and the rest is read as hex. For
            // example, "FSTA=06" gives 6, with bits 1 and 2 set. Any other prefix yields -1, while
            // hex text that fails to parse throws FormatException.
            if (Response.StartsWith("FSTA="))
                return int.Parse(Response.Substring(5), NumberStyles.HexNumber);
            else return -1;
        }

        /// <summary>
        /// Reads the number of entries in the fault log.
        /// </summary>
        /// <returns>Number of entries in the fault log.</returns>
        public int ReadFaultLogCount() {
            const int WAITAFTERSEND = 20;
            string Response;
            int count = 0;
            // Only the LONG_* sets have a fault log. A result of 0 can mean an empty log, an
            // unsupported family, or a reply that is not a plain integer.
            switch (Amp_CommandSet) {
                case CommandSetType.LONG_RF_MAN:
                case CommandSetType.LONG_RF_CW:
                case CommandSetType.LONG_OP_MAN:
                case CommandSetType.LONG_OP_CW:
                    SendCommand("FSTA:LOG:COUNT?", out Response, true, WAITAFTERSEND);
                    if (int.TryParse(Response, out count))
                        return count;
                    break;
            }
            return 0;
        }
        /// <summary>
        /// Reads one log entry by its index. The outputs start at zero and stay zero for non-LONG
        /// families, or when the reply does not have exactly three comma-separated fields.
        /// </summary>
        public void ReadFaultLog(int faultNumber, out int faultCode, out int PowerOnHours, out int RF_OnHours) {
            const int WAITAFTERSEND = 20;
            string Response;
            faultCode = 0;
            PowerOnHours = 0;
            RF_OnHours = 0;
            switch (Amp_CommandSet) {
                case CommandSetType.LONG_RF_MAN:
                case CommandSetType.LONG_RF_CW:
                case CommandSetType.LONG_OP_MAN:
                case CommandSetType.LONG_OP_CW:
                    SendCommand(String.Format("FSTA:LOG? {0}", faultNumber), out Response, true, WAITAFTERSEND);
                    // The expected reply is the fault code in hex, then power-on hours, then RF-on
                    // hours. For example, "1A,120,45" gives faultCode 26, PowerOnHours 120 and
                    // RF_OnHours 45. Three fields that are not numbers throw FormatException.
                    string[] parts = Response.Split(',');
                    if (parts.Length == 3) {
                        faultCode = Int32.Parse(parts[0], NumberStyles.HexNumber);
                        PowerOnHours = Int32.Parse(parts[1]);
                        RF_OnHours = Int32.Parse(parts[2]);
                    }
                    break;
            }
        }
        public void ClearFaultLog() {
            const int WAITAFTERSEND = 20;
            string Response;
            // Families without a fault log return without sending anything.
            switch (Amp_CommandSet) {
                case CommandSetType.LONG_RF_MAN:
                case CommandSetType.LONG_RF_CW:
                case CommandSetType.LONG_OP_MAN:
                case CommandSetType.LONG_OP_CW:
                    SendCommand("FSTA:LOG:CLEAR", out Response, false, WAITAFTERSEND);
                    // This pause adds to the 20 ms in SendCommand, so the call returns about 270
                    // ms after the clear command is written.
                    Thread.Sleep(250); // wait 250 ms
                    return;
            }
        }
        /// <summary>
        /// Returns the instantaneous state of the amplifier.
        /// </summary>
        /// <returns>The state value. Bit 0: cooling fail, 1: reverse power fail, 2: VSWR fail, 3: overheat fail, 4: module fail, 5: reserved, 6: reserved, 7: share fail</returns>
        public int ReadState()
        {
            const int WAITAFTERSEND = 20;
            // FOUR_LINE and TWO_LINE return 0, which reads as no state bits set, without querying.
            // SHORT uses the STATE? query.
            switch (Amp_CommandSet) {
                case CommandSetType.FOUR_LINE:
                case CommandSetType.TWO_LINE:
                    return 0;
            }
            string Response;
            SendCommand("STATE?", out Response, true, WAITAFTERSEND);
            // Parsed by the same rule as ReadFault, with a 6-character prefix: the text after it
            // is hex, and any other prefix gives -1.
            if (Response.StartsWith("STATE="))
                return int.Parse(Response.Substring(6), NumberStyles.HexNumber);
            else return -1;
        }

        /// <summary>
        /// Configures the amplifier gain.
        /// </summary>
        /// <param name="Gain">Integer that specifies the amplifier gain in percent.  Valid values are 0 to 100.</param>
        public void ConfigureRFGain(uint Gain)
        {
            const int WAITAFTERSEND = 20;
            // Values above 100 are cut to 100.
            if (Gain < 0)
                Gain = 0;
            else if (Gain > 100)
                Gain = 100;
            string cmd;
            switch (Amp_CommandSet) {
                case CommandSetType.FOUR_LINE:
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    // Letter families take a 12-bit count, zero-padded to four digits. For
                    // example, 50% gives 2047.5, truncated to "G2047"; 5% gives 204.75, sent as
                    // "G0204"; 100% gives "G4095".
                    uint gainCount = (uint)(Gain / 100.0 * 4095);
                    cmd = "G" + gainCount.ToString("D4");
                    break;
                default:
                    // Long families take the percentage itself, for example "LEVEL:GAIN50".
                    cmd = "LEVEL:GAIN" + Gain.ToString();
                    break;
            }
            string ignored;
            SendCommand(cmd, out ignored, false, WAITAFTERSEND);
        }

        /// <summary>
        /// Configures the amplifier mode.
        /// </summary>
        /// <param name="Mode">One of the ModeType enumeration (MANUAL, PULSE, ALC_INTERNAL, ALC_EXTERNAL)</param>
        public void ConfigureMode(ModeType Mode)
        {
            const int WAITAFTERSEND = 20;
            string cmd;
            string ignored;
            // For FOUR_LINE the mode letters go out first. For either ALC mode, a second command
            // then selects external (DE) or internal (DI) detection, and each command gets its own
            // 20 ms pause.
            switch (Amp_CommandSet) {
                case CommandSetType.FOUR_LINE:
                    switch (Mode) {
                        case ModeType.MANUAL:
                            cmd = "MM";
                            break;
                        case ModeType.PULSE:
                            cmd = "MP";
                            break;
                        default:
                            cmd = "MA";
                            break;
                    }
                    SendCommand(cmd, out ignored, false, WAITAFTERSEND);
                    if (Mode == ModeType.ALC_INTERNAL || Mode == ModeType.ALC_EXTERNAL) {
                        if (Mode == ModeType.ALC_EXTERNAL)
                            cmd = "DE";
                        else
                            cmd = "DI";
                        SendCommand(cmd, out ignored, false, WAITAFTERSEND);
                    }
                    return;
                // SHORT and TWO_LINE have no mode command, so the request is dropped.
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    return;
                default:
                    break;
            }
            // Any value other than the first three, including undefined casts, is sent as external
            // ALC.
            switch (Mode) {
                case ModeType.MANUAL:
                    cmd = "MODE:MANUAL";
                    break;
                case ModeType.PULSE:
                    cmd = "MODE:PULSE";
                    break;
                case ModeType.ALC_INTERNAL:
                    cmd = "MODE:ALC INT";
                    break;
                default:
                    cmd = "MODE:ALC EXT";
                    break;
            }
            SendCommand(cmd, out ignored, false, WAITAFTERSEND);
        }
        /// <summary>
        /// Configures the amplifier to work in high or low band.
        /// </summary>
        /// <param name="BandSetting">High or low band.</param>
        public void ConfigureBand(BandType BandSetting)
        {
            const int WAITAFTERSEND = 20;
            string ignored;
            string cmd;
            // FOUR_LINE ignores band selection. TWO_LINE is the only family with an automatic band
            // command.
            switch (Amp_CommandSet) {
                case CommandSetType.FOUR_LINE:
                    return;
                case CommandSetType.TWO_LINE:
                    switch (BandSetting) {
                        case BandType.LOW:
                            cmd = "BL";
                            break;
                        case BandType.HIGH:
                            cmd = "BH";
                            break;
                        default:
                            cmd = "BA";
                            break;
                    }
                    SendCommand(cmd, out ignored, false, WAITAFTERSEND);
                    return;
                default:
                    break;
            }
            // The long families and SHORT have only two band commands, so AUTO is sent as BANDL.
            if (BandSetting == BandType.HIGH) {
                cmd = "BANDH";
            }
            else {
                cmd = "BANDL";
            }
            SendCommand(cmd, out ignored, false, WAITAFTERSEND);
        }
        /// <summary>
        /// Sets the ALC response.
        /// </summary>
        /// <param name="ALC_response">Integer value representing the ALC response (slowest 1-7 fastest).</param>
        public void Configure_ALC_Response(uint ALC_response)
        {
            const int WAITAFTERSEND = 20;
            string cmd, ignored;
            // FOUR_LINE uses a 0-6 scale and the long families use 1-7, each clamped to its own
            // range. The same argument can therefore send different settings: 7 becomes "LR6" on
            // FOUR_LINE but "LEVEL:RESP7" on the long families.
            switch (Amp_CommandSet) {
                case CommandSetType.FOUR_LINE:
                    if (ALC_response < 0) {
                        ALC_response = 0;
                    }
                    if (ALC_response > 6) {
                        ALC_response = 6;
                    }
                    cmd = "LR" + ALC_response.ToString();
                    SendCommand(cmd, out ignored, false, WAITAFTERSEND);
                    return;
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    return;
                default:
                    break;
            }
            // 0 is raised to 1, and anything above 7 is lowered to 7.
            if (ALC_response < 1) {
                ALC_response = 1;
            }
            if (ALC_response > 7) {
                ALC_response = 7;
            }
            cmd = "LEVEL:RESP" + ALC_response.ToString();
            SendCommand(cmd, out ignored, false, WAITAFTERSEND);
        }
        /// <summary>
        /// Sets the ALC_TVA Threshold.
        /// </summary>
        /// <param name="threshold">Threshold (0to100) (%).</param>
        public void Configure_ALC_Threshold(uint threshold)
        {
            const int WAITAFTERSEND = 20;
            string cmd, ignored;
            switch (Amp_CommandSet) {
                case CommandSetType.FOUR_LINE:
                    if (threshold < 0) {
                        threshold = 0;
                    }
                    if (threshold > 100) {
                        threshold = 100;
                    }
                    // Uses the same 12-bit scaling as the gain command, but without zero padding.
                    // For example, 25% gives 1023.75, sent as "T1023", and 1% gives 40.95, sent as
                    // "T40".
                    threshold = (uint)(threshold / 100.0 * 4095.0);
                    cmd = "T" + threshold.ToString();
                    SendCommand(cmd, out ignored, false, WAITAFTERSEND);
                    return;
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    return;
                default:
                    if (threshold < 0) {
                        threshold = 0;
                    }
                    if (threshold > 100) {
                        threshold = 100;
                    }
                    // Long families take the clamped percentage directly, for example
                    // "LEVEL:THR25".
                    cmd = "LEVEL:THR" + threshold.ToString();
                    SendCommand(cmd, out ignored, false, WAITAFTERSEND);
                    break;
            }
        }

        /// <summary>
        /// Configures the ALC detector gain for both low and high bands.
        /// </summary>
        /// <param name="Gain">Gain (0 to 100) (%).</param>
        public void Configure_ALC_DetectorGain(uint Gain)
        {
            const int WAITAFTERSEND = 20;
            if (Gain < 0)
                Gain = 0;
            else if (Gain > 100)
                Gain = 100;
            string cmd, ignored;
            switch (Amp_CommandSet) {
                case CommandSetType.FOUR_LINE:
                    // FOUR_LINE detector gain is 8-bit. For example, 50% gives 127.5, truncated to
                    // "D127". The matching query divides by 255 as well.
                    Gain = (uint)(Gain / 100.0 * 255.0);
                    cmd = "D" + Gain.ToString();
                    SendCommand(cmd, out ignored, false, WAITAFTERSEND);
                    return;
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    return;
                default:
                    // Long families take the percentage directly, for example "LEVEL:DET50".
                    cmd = "LEVEL:DET" + Gain.ToString();
                    SendCommand(cmd, out ignored, false, WAITAFTERSEND);
                    break;
            }
        }
        /// <summary>
        /// Configures the VSWR fault limit.
        /// </summary>
        /// <param name="limit">6:1, 3:1, 2:1, NONE (ignored)</param>
        public void ConfigureVSWRLimit(VSWRLimit limit)
        {
            const int WAITAFTERSEND = 20;
            string cmd, ignored;
            switch (Amp_CommandSet) {
                // The letter families have no VSWR limit command, so nothing is sent.
                case CommandSetType.FOUR_LINE:
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    // do nothing
                    break;
                default:
                    // The D format writes the enum's number, so THREE_TO_ONE goes out as "VSWR:LIM
                    // 2" and NONE as "VSWR:LIM 0".
                    cmd = String.Format("VSWR:LIM {0:D}", limit);
                    SendCommand(cmd, out ignored, false, WAITAFTERSEND);
                    break;
            }
        }

        /// <summary>
        /// Sets the frequency to which the amplifier forward and reverse power readings (in Watts) are corrected.
        /// </summary>
        /// <param name="frequency">The frequency of the RF signal in Hertz.</param>
        public void SetFrequency(double frequency)
        {
            const int WAITAFTERSEND = 20;
            switch (Amp_CommandSet) {
                case CommandSetType.FOUR_LINE:
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    // Function not present
                    return;
                default:
                    string cmd, ignored;
                    string units;
                    // The unit is chosen so that the number sent is below 1000. For example, 150e6
                    // Hz becomes "150.000MHZ", 2.45e9 Hz becomes "2.450GHZ", and 500 Hz becomes
                    // "0.500KHZ". Three decimals round away finer detail, so 1234.5678 Hz is sent
                    // as "1.235KHZ".
                    if (frequency < 1e6) {
                        frequency = frequency / 1e3;
                        units = "KHZ";
                    }
                    else if (frequency < 1e9) {
                        frequency = frequency / 1e6;
                        units = "MHZ";
                    }
                    else {
                        frequency = frequency / 1e9;
                        units = "GHZ";
                    }
                    // The invariant culture keeps the decimal point a period, even on machines
                    // whose locale uses a comma.
                    cmd = string.Format(System.Globalization.CultureInfo.InvariantCulture, "CORR:POW:FREQ {0:F3}{1}", frequency, units);
                    SendCommand(cmd, out ignored, false, WAITAFTERSEND);
                    break;
            }
        }

        /// <summary>
        /// Queries the ALC detector gain for the High & Low bands.
        /// </summary>
        /// <returns>Detector gain (0-100%) (%).</returns>
        public uint Query_ALC_DetectorGain()
        {
            const int WAITAFTERSEND = 20; // milliseconds
            string[] split;
            string cmd, Response;
            // SHORT and TWO_LINE have no detector gain query and return 0, which cannot be told
            // apart from a real 0% reading.
            switch (Amp_CommandSet) {
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    return 0;
                case CommandSetType.FOUR_LINE:
                    cmd = "D?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    // The reply is a letter followed by an 8-bit count. For example, "D127" gives
                    // 49%, because the result is truncated.
                    return (uint)(double.Parse(Response.Substring(1)) / 255.0 * 100.0);
                default:
                    // The long families return detector gain, threshold and response together in
                    // one comma-separated MSB? reply. This query and the two ALC queries below
                    // each pick a field by position and skip a fixed number of leading characters,
                    // so any change in that reply's layout affects all three.
                    cmd = "MSB?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    split = Response.Split(',');
                    return uint.Parse(split[1].Substring(8)); // D=XXX
            }
        }

        /// <summary>
        /// Queries the amplifier's attenuation gain.
        /// </summary>
        /// <returns>Gain (0to100) (%).</returns>
        public uint QueryRFGain()
        {
            const int WAITAFTERSEND = 20;
            string cmd, Response;
            switch (Amp_CommandSet) {
                // TWO_LINE has no gain query. SHORT shares the FOUR_LINE G? query here, unlike the
                // ALC queries, where SHORT returns 0.
                case CommandSetType.TWO_LINE:
                    return 0;
                case CommandSetType.FOUR_LINE:
                case CommandSetType.SHORT:
                    cmd = "G?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    // This inverts the count scaling in ConfigureRFGain, with truncation. For
                    // example, setting 50% sends 2047, which reads back as 49.98 and returns 49.
                    return (uint)(double.Parse(Response.Substring(1)) / 4095.0 * 100.0);
                default:
                    cmd = "RFG?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    // Skips the 4-character prefix and parses the rest as a whole percentage.
                    return uint.Parse(Response.Substring(4)); // RFG=XXX
            }
        }

        /// <summary>
        /// Queries the ALC response count.
        /// </summary>
        /// <returns>ALC responses (slowest=1 to fastest=7).(1-7)</returns>
        public uint Query_ALC_Response()
        {
            const int WAITAFTERSEND = 20;
            string[] split;
            string cmd, Response;
            switch (Amp_CommandSet) {
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    return 0;
                // The FOUR_LINE reply is returned on its own 0-6 scale, not converted to the 1-7
                // range the long families use.
                case CommandSetType.FOUR_LINE:
                    cmd = "LR?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    return uint.Parse(Response.Substring(2));// LR=X
                default:
                    cmd = "MSB?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    split = Response.Split(',');
                    // Reads the fourth field of the shared MSB? reply.
                    return uint.Parse(split[3].Substring(5));// RESP=X
            }
        }

        /// <summary>
        /// Queries the ALC threshold count.
        /// </summary>
        /// <returns>ALC Threshold(0-100) (%).</returns>
        public uint Query_ALC_Threshold()
        {
            const int WAITAFTERSEND = 20;
            string[] split;
            string cmd, Response;
            switch (Amp_CommandSet) {
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    return 0;
                case CommandSetType.FOUR_LINE:
                    cmd = "T?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    // Converts the threshold count back, truncated. "T1023" gives 24.98, so a
                    // threshold set to 25% reads back as 24.
                    return (uint)(double.Parse(Response.Substring(1)) / 4095.0 * 100.0);
                default:
                    cmd = "MSB?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    split = Response.Split(',');
                    // Reads the third field of the shared MSB? reply.
                    return uint.Parse(split[2].Substring(6));// THR=XXX
            }
        }

        /// <summary>
        /// Returns forward power.
        /// </summary>
        /// <returns>Forward power (Watts).</returns>
        public float QueryForwardPower()
        {
            const int WAITAFTERSEND = 20;
            string cmd, Response;
            switch (Amp_CommandSet) {
                // SHORT and TWO_LINE have no power readback and return 0 W.
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    return 0;
                case CommandSetType.FOUR_LINE:
                    cmd = "FP?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    // Parsing uses the invariant culture, so a period decimal point is read the
                    // same on every locale. The default float styles also accept exponent
                    // notation.
                    return float.Parse(Response.Substring(2), CultureInfo.InvariantCulture); // FP=YYYY x
                default:
                    cmd = "FPOW?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    // Skips the 5-character prefix. Exponent values such as "1.5E+02" parse to
                    // 150.
                    return float.Parse(Response.Substring(5), CultureInfo.InvariantCulture); // FPOW=Expdds x
            }
        }

        /// <summary>
        /// Returns reverse power.
        /// </summary>
        /// <returns>Reverse power (Watts).</returns>
        public float QueryReversePower()
        {
            const int WAITAFTERSEND = 20;
            string cmd, Response;
            switch (Amp_CommandSet) {
                case CommandSetType.SHORT:
                case CommandSetType.TWO_LINE:
                    return 0;
                case CommandSetType.FOUR_LINE:
                    cmd = "RP?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    // Parsed the same way as the forward power reading, with the reverse-power
                    // prefix.
                    return float.Parse(Response.Substring(2), CultureInfo.InvariantCulture); // RP=YYYY x
                default:
                    cmd = "RPOW?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    return float.Parse(Response.Substring(5), CultureInfo.InvariantCulture); // RPOW=Expdds x
            }
        }

        /// <summary>
        /// Returns the operating hours.
        /// </summary>
        /// <param name="PowerOnHours">Time in hours that power has been on.</param>
        /// <param name="RF_OnHours">Time in hours that the RF output has been on.</param>
        public void QueryOperatingHours(out int PowerOnHours, out int RF_OnHours)
        {
            const int WAITAFTERSEND = 20;
            PowerOnHours = 0;
            RF_OnHours = 0;
            // Only the LONG_* families have hour counters. Others leave both outputs at 0.
            switch (Amp_CommandSet) {
                case CommandSetType.LONG_RF_MAN:
                case CommandSetType.LONG_RF_CW:
                case CommandSetType.LONG_OP_MAN:
                case CommandSetType.LONG_OP_CW:
                    string cmd = "OH?";
                    string Response;
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    // OH? answers with RF-on hours and OHP? with power-on hours. Each reply prefix
                    // is skipped by its length, 3 and 4 characters.
                    RF_OnHours = Int32.Parse(Response.Substring(3));
                    cmd = "OHP?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    PowerOnHours = Int32.Parse(Response.Substring(4));
                    return;
                default:
                    return;
            }
        }

        public VSWRLimit QueryVSWRLimit() {
            const int WAITAFTERSEND = 20;
            switch (Amp_CommandSet) {
                case CommandSetType.LONG_RF_MAN:
                case CommandSetType.LONG_RF_CW:
                case CommandSetType.LONG_OP_MAN:
                case CommandSetType.LONG_OP_CW:
                    string cmd = "VSWR:LIM?";
                    string Response;
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    // Enum.Parse accepts either a member name or a number, so "2" gives
                    // THREE_TO_ONE, matching the numeric form ConfigureVSWRLimit sends. A number
                    // with no matching member still parses to an undefined value, and an
                    // unrecognized name throws ArgumentException.
                    return (VSWRLimit)Enum.Parse(typeof(VSWRLimit), Response);
            }
            // Other families report NONE without querying.
            return VSWRLimit.NONE;
        }

        /// <summary>
        /// Gets the frequency (in Hertz) to which the amplifier forward and reverse power readings (in Watts) are corrected.
        /// </summary>
        /// <returns>The frequency of the RF signal in Hertz.</returns>
        public double QueryFrequency() {
            const int WAITAFTERSEND = 20;
            switch (Amp_CommandSet) {
                case CommandSetType.LONG_RF_MAN:
                case CommandSetType.LONG_RF_CW:
                case CommandSetType.LONG_OP_MAN:
                case CommandSetType.LONG_OP_CW:
                    string cmd = "CORR:POW:FREQ?";
                    string Response;
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    // The pattern takes the first number directly followed by an uppercase unit,
                    // so "150.000MHZ" gives 150e6 Hz. A reply without such a pair makes
                    // double.Parse throw FormatException.
                    Match m = Regex.Match(Response, @"([0-9\.]+)([KMG]HZ)");
                    double f = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                    string unit = m.Groups[2].Value;
                    if (unit == "GHZ") {
                        f *= 1e9;
                    } else if (unit == "MHZ") {
                        f *= 1e6;
                    } else {
                        // KHZ is the only remaining unit the pattern allows.
                        f *= 1e3;
                    }
                    return f;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns series-dependent info to identify the amplifier model.
        /// </summary>
        /// <returns>Model info.</returns>
        public string QueryID()
        {
            const int WAITAFTERSEND = 20; // milliseconds
            string cmd, Response;
            switch (Amp_CommandSet) {
                // FOUR_LINE has its own ID query. SHORT and the long families send the IEEE 488.2
                // *IDN? query.
                case CommandSetType.FOUR_LINE:
                    cmd = "I?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    return Response;
                case CommandSetType.TWO_LINE:
                    // There is no model ID command in 2 line programming
                    return "";
                default:
                    cmd = "*IDN?";
                    SendCommand(cmd, out Response, true, WAITAFTERSEND);
                    return Response;
            }
        }

        /// <summary>
        /// Close down the interface to the amplifier
        /// </summary>
        public void Close() {
            // After this, Initialize must run again before any further commands.
            mbSession.Dispose();
        }

        /// <summary>
        /// Get list of all valid amp models
        /// </summary>
        /// <returns>String Array that contains all valid models</returns>
        public string[] GetValidModels() {
            // Needs no open session, so it can be called before Initialize.
            AmpModelList modelList = new AmpModelList();
            return modelList.GetAllModels();
        }

        #region Private
        // Private method to send a command to the instrument and receive a response.
        private void SendCommand(string command, out string Response, bool Query = false, int WaitAfterSend = 20) {
            // Appends the same newline that Initialize sets as the read terminator.
            mbSession.RawIO.Write(command + '\n');
            // The pause runs after every write, queries included, so each call takes at least
            // WaitAfterSend milliseconds before any reply is read.
            Thread.Sleep(WaitAfterSend);
            // Only queries read a reply. Commands return an empty Response, which callers discard.
            if (Query)
                Response = mbSession.RawIO.ReadString();
            else
                Response = "";
        }
        #endregion
    }
}
