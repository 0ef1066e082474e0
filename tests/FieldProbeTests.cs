/*
 * Checks the three field-instrument drivers against an Instrument loaded from a state file of
 * replies: serial resources such as COM3 and ASRL1::INSTR travel through VISA_STANDIN, the others
 * through a TCP resource for the instrument. Each test either configures a driver and reads the
 * settings back, or parses readings from canned replies, and some compare the commands received in
 * order. Take adds or replaces a reply between steps, since a later entry for the same command
 * overwrites the earlier one.
 */
using System.Linq;
using System.Reflection;
using DRAVIREL.FieldProbe;
using Ivi.Visa;
using NationalInstruments.Visa;
using StandIn;
using Xunit;

public class FieldProbeTests
{
    /// <summary>The serial session that a driver opened.</summary>
    static SerialSession Session(object driver)
    {
        // The field must be a non-public instance field named mbSession; the cast throws
        // InvalidCastException unless the driver opened a serial resource.
        return (SerialSession)driver.GetType().GetField("mbSession", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(driver);
    }

    [Fact]
    public void FieldProbe_OverSerial_ReadsItsIDsAndData()
    {
        using (Instrument instrument = SystemControllerTests.StandInFrom("fieldprobe.txt"))
        {
            FieldProbe probe = new FieldProbe();
            Assert.Equal(0, probe.Initialize("COM3"));
            // The property starts at 0 and One is 10, so this passes only if the driver set the
            // stop bits.
            Assert.Equal(SerialStopBitsMode.One, Session(probe).StopBits);
            ProbeID id = probe.QueryProbeID();
            Assert.Equal(new[] { "FP300", "12345", "1.02", "LIN1" }, new[] { id.model, id.serial, id.firmware, id.linearization });
            Assert.True(id.statusOK);
            InterfaceID box = probe.QueryInterfaceID();
            Assert.Equal(new[] { "FP300I", "1.0", "SN4567" }, new[] { box.model, box.firmware, box.serial });
            ProbeData data = probe.ReadData();
            Assert.Equal(new[] { 12.3, 4.5, 6.7, 14.6 }, new[] { data.x, data.y, data.z, data.c });
            Assert.True(data.statusOK);
            probe.Close();
        }
    }

    [Fact]
    public void FieldAnalyzer_SettingsAreSentAndReadBack()
    {
        using (Instrument instrument = SystemControllerTests.StandInFrom("fieldanalyzer.txt"))
        {
            // Added after the state file is read, this entry replaces any IPM? reply the file
            // gives.
            instrument.Take("IPM? => IPM,S,127.0.0.5");
            FieldAnalyzer analyzer = new FieldAnalyzer();
            // Without reset: false, Initialize sends *RST first, as the last assertion checks.
            analyzer.Initialize(SystemControllerTests.Tcp(instrument));
            analyzer.ConfigureAmplitudeScale(0.3, Units.mWcm2);
            analyzer.ConfigureTimeBase(30);
            analyzer.ConfigureTriggerMode(TriggerMode.EXTERNAL);
            analyzer.ConfigureTriggerThreshold(1.5);
            analyzer.ConfigureTriggerEdge(TriggerEdge.FALLING);
            analyzer.ConfigureOffsetFromTrigger(-12.345);
            analyzer.ConfigureUnits(Units.Wm2);
            analyzer.ConfigureIPAddressMode(AddressMode.STATIC);
            analyzer.ConfigureStaticIPAddress("127.0.0.5");
            // Ranges and time bases read back as indexes: 0.3 in mWcm2 is range 8 and 30 is time
            // base 5.
            Assert.Equal(new[] { 8, 5 }, new[] { analyzer.QueryAmplitudeScale(), analyzer.QueryTimeBase() });
            Assert.Equal(TriggerMode.EXTERNAL, analyzer.QueryTriggerMode());
            // The offset keeps two decimals, so -12.345 reads back as -12.35.
            Assert.Equal(new[] { 1.5, -12.35 }, new[] { analyzer.QueryTriggerThreshold(), analyzer.QueryOffsetFromTrigger() });
            Assert.Equal(TriggerEdge.FALLING, analyzer.QueryTriggerEdge());
            Assert.Equal(Units.Wm2, analyzer.QueryUnits());
            AddressInfo mode = analyzer.QueryIPAddressMode();
            Assert.Equal(AddressMode.STATIC, mode.mode);
            StaticIP ip = analyzer.QueryStaticIPAddress();
            Assert.Equal(new[] { "127.0.0.5", "255.255.000.000" }, new[] { ip.address, ip.subnetMask });
            analyzer.Close();
            Assert.Equal("*RST", instrument.Received()[0]);
            Assert.Contains("IPM,S", instrument.Received());
        }
    }

    [Fact]
    public void FieldAnalyzer_Readings()
    {
        using (Instrument instrument = SystemControllerTests.StandInFrom("fieldanalyzer.txt"))
        {
            FieldAnalyzer analyzer = new FieldAnalyzer();
            analyzer.Initialize(SystemControllerTests.Tcp(instrument), reset: false);
            Assert.Equal("DRAVIREL,NBM550,A-0101,2.4\n", analyzer.QueryID());
            ProbeID id = analyzer.QueryProbeID();
            Assert.Equal(new[] { "EF0391", "B-0202", "1.2", "LIN2" }, new[] { id.model, id.serial, id.firmware, id.linearization });
            Assert.True(id.statusOK);
            Status status = analyzer.QueryStatus();
            Assert.Equal(new[] { true, false, true, false, true, true, false },
                new[] { status.fault, status.laser, status.keyPosition, status.triggered, status.webActive, status.syncError, status.internalCommError });
            Assert.Equal(27.5, analyzer.ReadCompositeField());
            MMAData mma = analyzer.ReadMMA();
            Assert.Equal(new[] { 1.5, 9.5, 4.25 }, new[] { mma.min, mma.max, mma.avg });
            analyzer.Close();
        }
    }

    [Fact]
    public void FieldMonitor_SettingsAreSentAndReadBack()
    {
        using (Instrument instrument = SystemControllerTests.StandInFrom("fieldmonitor.txt"))
        {
            FieldMonitor monitor = new FieldMonitor();
            Assert.Equal(0, monitor.Initialize("ASRL1::INSTR"));
            Assert.Equal(SerialStopBitsMode.One, Session(monitor).StopBits);
            monitor.LocalMode();
            monitor.ConfigureDisplayMode(DisplayMode.MMA);
            monitor.ConfigureFrequencyCorrection(true);
            monitor.SetFrequency(2.45e9);
            monitor.RunMMH();
            monitor.StopMMH();
            monitor.ConfigureChannelState(1, true);
            monitor.ConfigureSampleRate(1, 25);
            monitor.ConfigureAxes(1, true, false, true);
            monitor.ZeroProbe(1);
            // A query the state file does not answer gets the last set command with the same
            // prefix: CH,1,SR,25 is stored under CH,1,SR and returned for CH,1,SR?.
            Assert.Equal(DisplayMode.MMA, monitor.QueryDisplayMode());
            Assert.True(monitor.QueryFrequencyCorrection());
            Assert.Equal(2.45e9, monitor.QueryFrequency());
            Assert.False(monitor.Query_MMH_State());
            Assert.True(monitor.QueryChannelState(1));
            Assert.Equal(25, monitor.QuerySampleRate(1));
            Assert.Equal(new[] { true, false, true }, monitor.QueryAxes(1));
            monitor.Close();
            // Axes go out as one digit each for x, y and z (true, false, true gives 101), the
            // frequency as three integer digits, three decimals and a unit letter (2.45e9 gives
            // 002.450G), and *RST comes first because reset is left on.
            Assert.Equal(new[] { "*RST", "LOCL", "DISP,MMA", "CORR,ON", "FREQ,002.450G", "MMH,RUN", "MMH,STOP", "CH,1,ST,ON", "CH,1,SR,25", "CH,1,AX,101", "CH,1,ZP" },
                instrument.Received().Where(c => !c.EndsWith("?")));
        }
    }

    [Fact]
    public void FieldMonitor_Readings()
    {
        using (Instrument instrument = SystemControllerTests.StandInFrom("fieldmonitor.txt"))
        {
            FieldMonitor monitor = new FieldMonitor();
            monitor.Initialize(SystemControllerTests.Tcp(instrument), reset: false);
            // The monitor's reply ends in '\r' where the analyzer's ended in '\n', and QueryID
            // keeps that terminator.
            Assert.Equal("DRAVIREL,FS375,M-0303,3.1\r", monitor.QueryID());
            ErrorLog error = monitor.QueryErrorLog();
            Assert.Equal(new object[] { 1, "COMM LOST", 2 }, new object[] { error.number, error.error, error.channel });
            ProbeID probe = monitor.QueryProbeStatus(1);
            Assert.Equal(new[] { "EP-602", "1234", "2.0" }, new[] { probe.model, probe.serial, probe.firmware });
            Assert.True(probe.statusOK);
            ProbeData data = monitor.ReadData(1);
            Assert.Equal(new[] { 1.1, 2.2, 3.3, 4.4 }, new[] { data.x, data.y, data.z, data.c });
            Assert.True(data.inRange && data.freqInRange && data.statusOK);
            DisplayData display = monitor.ReadDisplay();
            Assert.Equal(new[] { 1.0, 2.0, 3.0, 4.0 }, new[] { display.c1, display.c2, display.c3, display.c4 });
            monitor.Close();
        }
    }

    [Fact]
    public void Analyzer_ChoosesRangesTimeBasesAndLimitsTheOffset_AndReadsZeroOnAFailedRead()
    {
        using (Instrument instrument = SystemControllerTests.StandInFrom("fieldanalyzer.txt"))
        {
            // Set before Initialize, this makes the composite-field read fail, and
            // ReadCompositeField then gives 0.
            instrument.Take("SMP? => ERR");
            FieldAnalyzer analyzer = new FieldAnalyzer();
            analyzer.Initialize(SystemControllerTests.Tcp(instrument), reset: false);
            analyzer.ConfigureAmplitudeScale(0.1);
            analyzer.ConfigureAmplitudeScale(0.11);
            analyzer.ConfigureAmplitudeScale(10, Units.Wm2);
            analyzer.ConfigureAmplitudeScale(2001);
            analyzer.ConfigureTimeBase(1);
            analyzer.ConfigureTimeBase(400);
            analyzer.ConfigureTimeBase(500);
            analyzer.ConfigureOffsetFromTrigger(5000);
            analyzer.ConfigureOffsetFromTrigger(-5000);
            Assert.Equal(0, analyzer.ReadCompositeField());
            analyzer.Close();
            // Scales pick the first range at or above the value (0.1 gives SL00, 0.11 gives SL01)
            // and stop at SL14; time bases stop at TB08; the offset is held to ±2000. Initialize
            // with reset: false sends nothing, so the list starts at SL00.
            Assert.Equal(new[] { "SL00", "SL01", "SL09", "SL14", "TB00", "TB08", "TB08", "SO2000", "SO-2000", "SMP?" }, instrument.Received());
        }
    }

    [Fact]
    public void Monitor_ClampsAndRoundsSampleRates_AndReadsEachDisplayLayout()
    {
        using (Instrument instrument = SystemControllerTests.StandInFrom("fieldmonitor.txt"))
        {
            FieldMonitor monitor = new FieldMonitor();
            monitor.Initialize(SystemControllerTests.Tcp(instrument), reset: false);
            foreach (int rate in new[] { 1, 12, 13, 99 })
                monitor.ConfigureSampleRate(2, rate);
            // Only the RD? reply changes between the three reads, so the layout comes from the
            // reply: four values fill c1..c4 with --- read as 0, three fill min, max and avg, and
            // two fill the holds; fields a layout lacks stay 0.
            instrument.Take("RD? => RD,---,2.5,---,4.5");
            DisplayData xyz = monitor.ReadDisplay();
            instrument.Take("RD? => RD,1.5,9.5,4.5");
            DisplayData mma = monitor.ReadDisplay();
            instrument.Take("RD? => RD,0.5,8.5");
            DisplayData mmh = monitor.ReadDisplay();
            monitor.Close();
            // Rates are clamped to 5..40 and rounded to the nearest multiple of 5: 1 gives 5, 12
            // gives 10, 13 gives 15 and 99 gives 40.
            Assert.Equal(new[] { "CH,2,SR,5", "CH,2,SR,10", "CH,2,SR,15", "CH,2,SR,40" }, instrument.Received().Take(4));
            Assert.Equal(new[] { 0, 2.5, 0, 4.5 }, new[] { xyz.c1, xyz.c2, xyz.c3, xyz.c4 });
            Assert.Equal(new[] { 1.5, 9.5, 4.5, 0, 0 }, new[] { mma.min, mma.max, mma.avg, mma.minHold, mma.maxHold });
            Assert.Equal(new[] { 0.5, 8.5, 0 }, new[] { mmh.minHold, mmh.maxHold, mmh.min });
        }
    }
}
