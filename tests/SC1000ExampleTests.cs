using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRAVIREL.SystemController;
using SC1000_Example;
using StandIn;
using Xunit;

/// <summary>Drives Form1 as Program.Main starts it, on its own thread, under X.</summary>
public class SC1000ExampleTests : IDisposable
{
    readonly Instrument instrument = SystemControllerTests.StandInFrom("sc1000.txt");
    Thread thread;
    Exception failure;
    Form1 form;

    public SC1000ExampleTests()
    {
        Start();
    }

    void Start()
    {
        // Exceptions from the entry point are stored in failure so a test can check them after
        // Join; an unhandled exception on this thread would otherwise end the test process.
        thread = new Thread(() => { try { typeof(Form1).Assembly.EntryPoint.Invoke(null, null); } catch (Exception e) { failure = e; } });
        thread.Start();
        // The application shows its form asynchronously, so this polls OpenForms until a Form1
        // appears or Wait times out.
        form = (Form1)Wait(() => Application.OpenForms.OfType<Form1>().FirstOrDefault());
    }

    public void Dispose()
    {
        if (thread.IsAlive)
            On(() => form.Close());
        instrument.Dispose();
    }

    static object Wait(Func<object> found)
    {
        // Polls up to 100 times, sleeping 100 ms after each miss, so it gives up after about ten
        // seconds; found is called again to produce the returned value.
        for (int i = 0; i < 100; i++, Thread.Sleep(100))
            if (found() != null)
                return found();
        throw new TimeoutException();
    }

    /// <summary>
    /// Invoke blocks until the action has run on the form's UI thread, where the controls must be
    /// touched.
    /// </summary>
    void On(Action action) { form.Invoke(action); }

    /// <summary>
    /// The name must match a private instance field of Form1, or GetField returns null and the call
    /// fails.
    /// </summary>
    T Get<T>(string name) { return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form); }

    void Click(string button) { On(() => Get<Button>(button).PerformClick()); }

    /// <summary>
    /// The closure writes enabled on the UI thread, and it is returned only after Invoke has
    /// finished.
    /// </summary>
    bool SetAllEnabled { get { bool enabled = false; On(() => enabled = Get<Button>("btnSetAll").Enabled); return enabled; } }

    [Fact]
    public void Initialize_ShowsTheControllersStateAndEnablesSetAll()
    {
        Click("btnInitialize");
        On(() =>
        {
            Assert.Equal(new decimal[] { 1, 3, 2, 4 }, new[] { "numSw1", "numSw2", "numSw3", "numSw4" }.Select(n => Get<NumericUpDown>(n).Value));
            Assert.Equal(new[] { true, false, true, false, true }, new[] { "chkOC1", "chkOC2", "chkOC3", "chkOC4", "chk12V" }.Select(n => Get<CheckBox>(n).Checked));
        });
        Assert.True(SetAllEnabled);
        // The default Initialize sends "R" first; the tests below that pass reset: false record no
        // "R".
        Assert.Equal("R", instrument.Received()[0]);
    }

    [Fact]
    public void Initialize_WrongAddress_ShowsTheErrorAndDisablesSetAll()
    {
        Click("btnInitialize");
        On(() => Get<TextBox>("txtAddress").Text = "GPIB0::NOWHERE");
        // BeginInvoke is used because the click shows a modal error box that keeps the UI thread
        // busy, and Invoke would wait until that box closed.
        form.BeginInvoke((Action)(() => Get<Button>("btnInitialize").PerformClick()));
        // The error box is the first open form that is not Form1.
        Form box = (Form)Wait(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form));
        object text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        box.Invoke((Action)box.Close);
        Assert.Equal("Error initializing. Check the VISA address and try again.", text);
        Assert.False(SetAllEnabled);
    }

    [Fact]
    public void SetAll_SendsChangedSwitchesCollectorsAnd12V()
    {
        Click("btnInitialize");
        On(() =>
        {
            Get<NumericUpDown>("numSw2").Value = 1;
            Get<CheckBox>("chkOC2").Checked = true;
            Get<CheckBox>("chk12V").Checked = false;
        });
        int before = instrument.Received().Length;
        Click("btnSetAll");
        string[] sent = instrument.Received().Skip(before).Where(c => !c.EndsWith("?")).ToArray();
        // Only switch 2 changed, so it is the only switch command sent, while all four collectors
        // and 12V are sent.
        Assert.Equal(new[] { "SW2-1", "OCT1-1", "OCT2-1", "OCT3-1", "OCT4-0", "+12V0" }, sent);
    }

    [Fact]
    public void Close_ClosesTheSession_AndClosesQuietlyWhenNothingWasOpened()
    {
        // Closes a form on which Initialize was never clicked; the thread must end within five
        // seconds with no stored exception.
        On(() => form.Close());
        Assert.True(thread.Join(5000));
        Assert.Null(failure);

        Start();
        Click("btnInitialize");
        // The session object is kept so that, after closing, a query on it throwing
        // NativeVisaException shows Close shut the session.
        SC1000 sc = Get<SC1000>("sc");
        On(() => form.Close());
        Assert.True(thread.Join(5000));
        Assert.Throws<Ivi.Visa.NativeVisaException>(() => sc.QuerySwitch(1));
    }
}
