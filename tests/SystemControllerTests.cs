using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using NationalInstruments.Visa;
using DRAVIREL.SystemController;
using StandIn;
using Xunit;

// The tests share the process-wide setting VISA_STANDIN, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SystemControllerTests
{
    /// <summary>Starts a stand-in with the given state and points VISA_STANDIN at it.</summary>
    internal static Instrument StandIn(params string[] state)
    {
        // Entries are either a plain command or a "query => reply" pair, and each is applied in
        // order.
        Instrument instrument = PointAt(new Instrument(0));
        foreach (string entry in state)
            instrument.Take(entry);
        return instrument;
    }

    /// <summary>A stand-in with one of the state files that the README's runs use.</summary>
    internal static Instrument StandInFrom(string stateFile)
    {
        // The path is relative to the test's working directory, four levels up to the stubs
        // folder.
        return PointAt(new Instrument(0, "../../../../stubs/" + stateFile));
    }

    static Instrument PointAt(Instrument instrument)
    {
        Environment.SetEnvironmentVariable("VISA_STANDIN", "127.0.0.1:" + instrument.Port);
        return instrument;
    }

    [Fact]
    public void SC1000_SwitchesCollectorsAnd12V_OverTcpAndGpib()
    {
        // Switch 1 already reports 2, so SetSwitch(1, 2) queries "SW1?" and sends nothing, while
        // SetSwitch(2, 3) queries "SW2?" and then sends "SW2-3".
        using (Instrument instrument = StandIn("SW1-2", "SW2-1", "OCT4-0", "*STB? => 4"))
        {
            SC1000 sc = new SC1000();
            Assert.Equal(0, sc.Initialize(Tcp(instrument)));
            sc.SetSwitch(1, 2);
            sc.SetSwitch(2, 3);
            sc.SetOpenCollector(3, true);
            sc.Set12V(true);
            Assert.Equal(3, sc.QuerySwitch(2));
            Assert.True(sc.QueryOpenCollector(3));
            Assert.False(sc.QueryOpenCollector(4));
            Assert.True(sc.Query12V());
            sc.Close();
            Assert.DoesNotContain("SW1-2", instrument.Received());
            Assert.Equal(new[] { "R", "SW1?", "SW2?", "SW2-3" }, instrument.Received().Take(4));

            Assert.Equal(0, sc.Initialize("GPIB0::1::INSTR", reset: false));
            Assert.True(sc.ReadFault());
            sc.Close();
        }
    }

    internal static string Tcp(Instrument instrument)
    {
        return "TCPIP0::127.0.0.1::" + instrument.Port + "::SOCKET";
    }

    [Fact]
    public void SC2000_RelaysIOSwitchesConfigurationsAndStatus()
    {
        using (Instrument instrument = StandIn("*IDN? => DRAVIREL,SC2000,1234,1.0", "STATE? => STATE=0", "FSTA? => FSTA=1F"))
        {
            SC2000 sc = new SC2000();
            sc.Initialize(Tcp(instrument), reset: false);
            // The reply keeps its trailing newline.
            Assert.Equal("DRAVIREL,SC2000,1234,1.0\n", sc.QueryID());
            sc.SetRelay(2, 5, 1);
            Assert.Equal(1, sc.QueryRelay(2, 5));
            sc.SetOpenDrain(3, true);
            Assert.True(sc.QueryOpenDrain(3));
            sc.SetTTL(1, true);
            sc.SetTTL(1, false);
            Assert.False(sc.QueryTTL(1));
            sc.SetController(2);
            Assert.Equal(2, sc.QueryController());

            // STATE stays 0 until this thread changes it after 700 ms, and SetSwitches must take
            // between 0.5 and 5 seconds, so it waits for the STATE reply to change.
            new Thread(() => { Thread.Sleep(700); instrument.Take("STATE? => STATE=4880"); }).Start();
            Stopwatch watch = Stopwatch.StartNew();
            sc.SetSwitches(new int[,] { { 1, 2 }, { 3, 4 } });
            Assert.InRange(watch.Elapsed.TotalSeconds, 0.5, 5);
            Assert.Equal(new[] { true, false, true, true }, sc.ReadState());
            // The FSTA reply 1F is read as hexadecimal, giving 31.
            Assert.Equal(31, sc.ReadFault());

            sc.SaveConfiguration(SC2000.ConfigName.USER3);
            sc.LoadConfiguration(SC2000.ConfigName.SAFE);
            sc.Close();
            Assert.Contains("SW3-4", instrument.Received());
            Assert.Contains("SAVE USER3", instrument.Received());
            Assert.Contains("LOAD SAFE", instrument.Received());
        }
    }

    [Fact]
    public void SC2000_ClampsRelays_AndReportsUnrecognisedReplies()
    {
        using (Instrument instrument = StandIn("STATE? => BUSY", "RB2-2? => ERR"))
        {
            SC2000 sc = new SC2000();
            sc.Initialize(Tcp(instrument), reset: false);
            // Out-of-range arguments are clamped: bank 0 becomes 1, relay 20 becomes 16 and value
            // 5 becomes 1, giving "RB1-16-1"; bank 9 becomes 8, giving "RB8-3-0".
            sc.SetRelay(0, 20, 5);
            sc.SetRelay(9, 3, 0);
            Assert.Equal(new[] { "RB1-16-1", "RB8-3-0" }, instrument.Received());
            // An unrecognised STATE reply gives an empty array, and an unrecognised relay reply
            // gives -1.
            Assert.Empty(sc.ReadState());
            Assert.Equal(-1, sc.QueryRelay(2, 2));
            sc.Close();
        }
    }

    /// <summary>
    /// Exposes the protected session as a SerialSession so the test can read the serial settings
    /// that Initialize applied.
    /// </summary>
    class Serial : SystemController
    {
        public SerialSession Session { get { return (SerialSession)mbSession; } }
    }

    [Fact]
    public void Initialize_OverSerial_AppliesTheSettings_AndRefusesAnUnsupportedBaudRate()
    {
        using (Instrument instrument = StandIn())
        {
            Serial serial = new Serial();
            Assert.Equal(0, serial.Initialize("ASRL1::INSTR", BaudRate: 9600, DataBits: 8));
            // Expects 9600 baud, 8 data bits, termination on line feed (10) and one stop bit.
            Assert.Equal(new object[] { 9600, (short)8, true, (byte)10, Ivi.Visa.SerialStopBitsMode.One },
                new object[] { serial.Session.BaudRate, serial.Session.DataBits, serial.Session.TerminationCharacterEnabled, serial.Session.TerminationCharacter, serial.Session.StopBits });
            serial.Close();
            Assert.Equal(-1, serial.Initialize("COM3", BaudRate: 300));
            serial.Close();
            Assert.Equal(new[] { "R" }, instrument.Received());
        }
    }

    [Fact]
    public void SC1000_ReadFault_IsFalseOffGpib()
    {
        using (Instrument instrument = StandIn("*STB? => 4"))
        {
            SC1000 sc = new SC1000();
            sc.Initialize(Tcp(instrument), reset: false);
            // Over TCP, ReadFault is false even though "*STB?" would reply 4.
            Assert.False(sc.ReadFault());
            sc.Close();
        }
    }
}
