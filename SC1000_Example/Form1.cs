using System;
using System.Windows.Forms;

namespace SC1000_Example
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Creates an instance of the SC1000 class. A 'using' statement was intentionally not used.
        /// </summary>
        DRAVIREL.SystemController.SC1000 sc;

        /// <summary>
        /// Creates the class and calls the InitializeComponent() method.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // One instance serves every connection attempt; each Initialize click closes it first
            // and then initializes this same object again.
            sc = new DRAVIREL.SystemController.SC1000();
        }

        /// <summary>
        /// Calls the Close() method if you clicked this button before, which allows you to run the initialization function as many times as you want.
        /// Then the initialization happens using the VISA address from txtAddress.Text, and the remainder of the arguments are defaulted. In-line comments follow <see cref="AR.SystemController.SystemController.Initialize(string, bool, int, Ivi.Visa.SerialFlowControlModes, Ivi.Visa.SerialParity, short, Ivi.Visa.SerialStopBitsMode)"/>
        /// to show you how to replace each with your own value.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInitialize_Click(object sender, EventArgs e)
        {
            try
            {
                sc.Close();
            }
            catch (NullReferenceException) { } // do nothing, because if you haven't initialized yet then no need to close the instrument
            try
            {
                // The finally block restores the default cursor even when initialization throws.
                Cursor.Current = Cursors.WaitCursor;
                // Only a return of 0 enables Set All and loads the device state; any other value
                // disables Set All, since the earlier session is already closed.
                if (sc.Initialize(txtAddress.Text) == 0) // use baud rate = true, 1200 'baud rate', flow control mode = none, parity = none, data bits = 7, default stop bits
                {
                    btnSetAll.Enabled = true; // enable the other controls

                    // query the current settings and update the form to reflect that
                    numSw1.Value = sc.QuerySwitch(1);
                    numSw2.Value = sc.QuerySwitch(2);
                    numSw3.Value = sc.QuerySwitch(3);
                    numSw4.Value = sc.QuerySwitch(4);
                    chkOC1.Checked = sc.QueryOpenCollector(1);
                    chkOC2.Checked = sc.QueryOpenCollector(2);
                    chkOC3.Checked = sc.QueryOpenCollector(3);
                    chkOC4.Checked = sc.QueryOpenCollector(4);
                    chk12V.Checked = sc.Query12V();
                }
                else
                    btnSetAll.Enabled = false;
            }
            catch (Ivi.Visa.NativeVisaException)
            {
                // Set All is disabled after a failed connection, even if an earlier initialization
                // had enabled it.
                btnSetAll.Enabled = false;
                MessageBox.Show("Error initializing. Check the VISA address and try again."); // error box
            }
            finally
            {
                // change the cursor back to the default
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Calls all of the SC1000 methods relating to each individual control in the form.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetAll_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // The spin boxes only allow whole values from 1 to 4, so the cast drops nothing.
            sc.SetSwitch(1, (int)numSw1.Value);
            sc.SetSwitch(2, (int)numSw2.Value);
            sc.SetSwitch(3, (int)numSw3.Value);
            sc.SetSwitch(4, (int)numSw4.Value);
            sc.SetOpenCollector(1, chkOC1.Checked);
            sc.SetOpenCollector(2, chkOC2.Checked);
            sc.SetOpenCollector(3, chkOC3.Checked);
            sc.SetOpenCollector(4, chkOC4.Checked);
            sc.Set12V(chk12V.Checked);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Call the Close() method when the form closes, in case you forget to do it yourself.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Every exception is swallowed so that a failing Close, including one made before
                // any connection, cannot stop the form from closing.
                sc.Close();
            }
            catch { }
        }
    }
}
