using System;
using System.Linq;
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
        Instrument instrument = new Instrument(0);
        foreach (string entry in state)
            instrument.Take(entry);
        Environment.SetEnvironmentVariable("VISA_STANDIN", "127.0.0.1:" + instrument.Port);
        return instrument;
    }

    [Fact]
    public void SC1000_SwitchesCollectorsAnd12V_OverTcpAndGpib()
    {
        using (Instrument instrument = StandIn("SW1-2", "SW2-1", "OCT4-0", "*STB? => 4"))
        {
            SC1000 sc = new SC1000();
            Assert.Equal(0, sc.Initialize("TCPIP0::127.0.0.1::" + instrument.Port + "::SOCKET"));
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
}
