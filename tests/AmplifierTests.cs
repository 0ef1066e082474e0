/*
 * Checks the Amplifier driver against an Instrument on the loopback: each test drives the driver
 * over a TCP, GPIB or serial resource and then compares the parsed results of canned replies, or
 * the commands the instrument received, in order. Most of it covers how one call is spelled per
 * model, as long colon-separated words or as short letter codes, and which calls a model sends
 * nothing for.
 */
using System;
using System.Linq;
using System.Reflection;
using DRAVIREL.Amplifier;
using StandIn;
using Xunit;

public class AmplifierTests
{
    /// <summary>No model in AmpModelList picks the LONG_OP sets, so a test sets one directly.</summary>
    static Amplifier Amp(string model, string commandSet = null)
    {
        Amplifier amp = new Amplifier(model);
        if (commandSet != null)
        {
            // Reflection reaches the private instance field Amp_CommandSet; Enum.Parse turns a
            // name such as LONG_OP_MAN into a value of that field's enum type and throws
            // ArgumentException for a name the enum lacks.
            FieldInfo field = typeof(Amplifier).GetField("Amp_CommandSet", BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(amp, Enum.Parse(field.FieldType, commandSet));
        }
        return amp;
    }

    static Amplifier Connect(Instrument instrument, string model, string commandSet = null)
    {
        Amplifier amp = Amp(model, commandSet);
        // reset: false keeps Initialize from sending its reset command, so Received() holds only
        // the test's own commands.
        amp.Initialize(SystemControllerTests.Tcp(instrument), reset: false);
        return amp;
    }

    [Fact]
    public void Models_PickTheCommandSet_AndAnUnknownModelFallsBackToTheLongSet()
    {
        using (Instrument instrument = SystemControllerTests.StandIn())
        {
            foreach (string model in new[] { "100A400A", "no such model", "250W1000C" })
            {
                Amplifier amp = Connect(instrument, model);
                amp.Reset();
                amp.SetModel("2 Line Display");
                amp.Reset();
                amp.Close();
            }
            // Read per model in pairs: 100A400A sends R before and after SetModel, while the
            // unknown model and 250W1000C send RESET and then R, so an unknown name takes the long
            // set and SetModel switches sets on an open connection.
            Assert.Equal(new[] { "R", "R", "RESET", "R", "RESET", "R" }, instrument.Received());
            string[] models = new Amplifier().GetValidModels();
            Assert.Equal(77, models.Length);
            Assert.Contains("4 Line Display", models);
        }
    }

    /// <summary>
    /// Percentages go out as given in the long sets but scaled in 4 Line Display: 50 % of 4095 is
    /// 2047.5, sent as G2047; 25 % gives T1023 and 50 % of 255 gives D127. Response 9 goes out as
    /// RESP7 or LR6, a two-to-one VSWR limit as 3, and calls a model lacks send nothing, so
    /// 100A400A sends four commands.
    /// </summary>
    [Theory]
    [InlineData("250W1000C", null, "RESET|POWER:ON|RF:ON|MODE:ALC EXT|BANDL|LEVEL:GAIN50|LEVEL:RESP7|LEVEL:THR25|LEVEL:DET50|VSWR:LIM 3|CORR:POW:FREQ 2.450GHZ")]
    [InlineData("250W1000C", "LONG_OP_MAN", "RESET|POWER:ON|OPERATE|MODE:ALC EXT|BANDL|LEVEL:GAIN50|LEVEL:RESP7|LEVEL:THR25|LEVEL:DET50|VSWR:LIM 3|CORR:POW:FREQ 2.450GHZ")]
    [InlineData("4 Line Display", null, "R|P1|O|MA|DE|G2047|LR6|T1023|D127")]
    [InlineData("100A400A", null, "R|P1|BANDL|G2047")]
    [InlineData("2 Line Display", null, "R|P1|BA|G2047")]
    public void Control_IsSpelledInTheModelsCommandSet(string model, string commandSet, string expected)
    {
        using (Instrument instrument = SystemControllerTests.StandIn())
        {
            Amplifier amp = Amp(model, commandSet);
            // Returns 0 on success; the GPIB resource reaches the instrument only through
            // VISA_STANDIN, which must name this instrument for Received() to see the commands.
            Assert.Equal(0, amp.Initialize("GPIB0::3::INSTR"));
            amp.Power(true);
            amp.RF_Output(true);
            amp.ConfigureMode(Amplifier.ModeType.ALC_EXTERNAL);
            amp.ConfigureBand(Amplifier.BandType.AUTO);
            amp.ConfigureRFGain(50);
            amp.Configure_ALC_Response(9);
            amp.Configure_ALC_Threshold(25);
            amp.Configure_ALC_DetectorGain(50);
            amp.ConfigureVSWRLimit(Amplifier.VSWRLimit.TWO_TO_ONE);
            amp.SetFrequency(2.45e9);
            amp.Close();
            Assert.Equal(expected, string.Join("|", instrument.Received()));
        }
    }

    [Fact]
    public void Queries_AreParsedFromTheReplies()
    {
        using (Instrument instrument = SystemControllerTests.StandIn("*IDN? => DRAVIREL,250W1000C,1.0", "RFG? => RFG=75",
            "MSB? => MSB=ALC,DETGAIN=45,THRES=30,RESP=4", "FPOW? => FPOW=125.5", "RPOW? => RPOW=2.5",
            "OH? => OH=120", "OHP? => OHP=300", "VSWR:LIM? => 3", "I? => 4LINE", "FP? => FP12.5"))
        {
            Amplifier amp = Connect(instrument, "250W1000C");
            Assert.Equal("DRAVIREL,250W1000C,1.0\n", amp.QueryID());
            Assert.Equal(75u, amp.QueryRFGain());
            // These are parsed from the DETGAIN, THRES and RESP fields of the MSB? reply.
            Assert.Equal(new uint[] { 45, 30, 4 }, new[] { amp.Query_ALC_DetectorGain(), amp.Query_ALC_Threshold(), amp.Query_ALC_Response() });
            Assert.Equal(new[] { 125.5f, 2.5f }, new[] { amp.QueryForwardPower(), amp.QueryReversePower() });
            int powerOn, rfOn;
            amp.QueryOperatingHours(out powerOn, out rfOn);
            Assert.Equal(new[] { 300, 120 }, new[] { powerOn, rfOn });
            Assert.Equal(Amplifier.VSWRLimit.TWO_TO_ONE, amp.QueryVSWRLimit());
            amp.SetFrequency(915e6);
            // No reply is set for this query, so the instrument returns the stored CORR:POW:FREQ
            // 915.000MHZ command, which the driver parses back into hertz.
            Assert.Equal(915e6, amp.QueryFrequency());
            amp.Close();

            amp = Connect(instrument, "4 Line Display");
            Assert.Equal("4LINE\n", amp.QueryID());
            amp.ConfigureRFGain(50);
            amp.Configure_ALC_Threshold(25);
            amp.Configure_ALC_Response(3);
            amp.Configure_ALC_DetectorGain(50);
            // Each set command comes back as the reply to its query, and the 4 Line Display scale
            // loses precision on the way: G2047 reads as 49 (2047/4095 is 49.99 %), T1023 as 24
            // and D127 as 49 (127/255 is 49.8 %).
            Assert.Equal(new uint[] { 49, 24, 3, 49 }, new[] { amp.QueryRFGain(), amp.Query_ALC_Threshold(), amp.Query_ALC_Response(), amp.Query_ALC_DetectorGain() });
            Assert.Equal(12.5f, amp.QueryForwardPower());
            amp.Close();
        }
    }

    [Fact]
    public void Faults_FromFstaOrTheStatusByte_StateAndTheFaultLog()
    {
        using (Instrument instrument = SystemControllerTests.StandIn("FSTA? => FSTA=04", "STATE? => STATE=1A",
            "FSTA:LOG:COUNT? => 2", "FSTA:LOG? 1 => 1F,300,120", "*STB? => 8"))
        {
            Amplifier amp = Connect(instrument, "250W1000C");
            // FSTA=04 gives 4, STATE=1A gives 0x1A and the log code 1F gives 0x1F, so these fields
            // are read as hexadecimal.
            Assert.Equal(4, amp.ReadFault());
            Assert.Equal(0x1A, amp.ReadState());
            Assert.Equal(2, amp.ReadFaultLogCount());
            int code, powerOn, rfOn;
            amp.ReadFaultLog(1, out code, out powerOn, out rfOn);
            Assert.Equal(new[] { 0x1F, 300, 120 }, new[] { code, powerOn, rfOn });
            amp.ClearFaultLog();
            Assert.Equal("FSTA:LOG:CLEAR", instrument.Received().Last());
            amp.Close();

            amp = Connect(instrument, "4 Line Display");
            // This model reads faults from the status byte, answered here by *STB? => 8, and its
            // ReadState gives 0.
            Assert.Equal(8, amp.ReadFault());
            Assert.Equal(0, amp.ReadState());
            amp.Close();
        }
    }

    [Fact]
    public void Clamps_And12BitScaling()
    {
        using (Instrument instrument = SystemControllerTests.StandIn())
        {
            Amplifier amp = Connect(instrument, "250W1000C");
            amp.ConfigureRFGain(150);
            amp.Configure_ALC_Response(0);
            amp.Configure_ALC_Threshold(250);
            amp.Configure_ALC_DetectorGain(101);
            amp.Close();
            amp = Connect(instrument, "4 Line Display");
            amp.ConfigureRFGain(100);
            amp.ConfigureRFGain(0);
            amp.Configure_ALC_Threshold(250);
            amp.Configure_ALC_DetectorGain(101);
            amp.Close();
            // Out-of-range values are clamped: 150, 250 and 101 go out as 100 in the long set and
            // response 0 as 1, while 4 Line Display maps 100 % to 4095 (255 for the detector) and
            // 0 % to G0000, padded to four digits.
            Assert.Equal("LEVEL:GAIN100|LEVEL:RESP1|LEVEL:THR100|LEVEL:DET100|G4095|G0000|T4095|D255", string.Join("|", instrument.Received()));
        }
    }

    [Fact]
    public void SetFrequency_ChoosesTheUnit()
    {
        using (Instrument instrument = SystemControllerTests.StandIn())
        {
            Amplifier amp = Connect(instrument, "250W1000C");
            amp.SetFrequency(150e3);
            Assert.Equal(150e3, amp.QueryFrequency());
            amp.SetFrequency(80e6);
            amp.SetFrequency(1e9);
            amp.Close();
            // The unit follows the size of the value, written with three decimals; the Where drops
            // the query that QueryFrequency sent.
            Assert.Equal(new[] { "CORR:POW:FREQ 150.000KHZ", "CORR:POW:FREQ 80.000MHZ", "CORR:POW:FREQ 1.000GHZ" },
                instrument.Received().Where(c => !c.EndsWith("?")));
        }
    }

    [Fact]
    public void UnrecognisedReplies_AndAnUnsupportedBaudRate_ReturnMinusOne()
    {
        using (Instrument instrument = SystemControllerTests.StandIn("FSTA? => ERR", "STATE? => ERR"))
        {
            Amplifier amp = Connect(instrument, "250W1000C");
            Assert.Equal(-1, amp.ReadFault());
            Assert.Equal(-1, amp.ReadState());
            amp.Close();
            // A baud rate of 300 is refused with -1, and no RESET reaches the instrument.
            Assert.Equal(-1, amp.Initialize("ASRL2::INSTR", BaudRate: 300));
            amp.Close();
            Assert.DoesNotContain("RESET", instrument.Received());
        }
    }
}
