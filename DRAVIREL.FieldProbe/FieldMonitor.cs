using System;
using System.Globalization;
using Ivi.Visa;
using NationalInstruments.Visa;
using System.Threading;

namespace DRAVIREL.FieldProbe
{
   #region structs
   public struct ProbeID
   {
      public string model;
      public string serial;
      public string firmware;
      public string linearization;
      public bool statusOK;
   }

   public struct InterfaceID
   {
      public string model;
      public string serial;
      public string firmware;
   }

   /// <summary>
   /// Fields not filled by a given driver stay at their defaults; the probe's D reply has no range
   /// flags.
   /// </summary>
   public struct ProbeData
   {
      public double x;
      public double y;
      public double z;
      public double c;
      public bool inRange;    // Probe in range
      public bool freqInRange;  // Probe frequency in range
      public bool statusOK;
   }

   /// <summary>
   /// Which fields are filled depends on the number of fields in the RD? reply; the rest stay 0.
   /// </summary>
   public struct DisplayData
   {
      public double c1;    // XYZ operation only
      public double c2;    // XYZ operation only
      public double c3;    // XYZ operation only
      public double c4;    // XYZ operation only
      public double min;   // MMA/MMH operation only
      public double max;   // MMA/MMH operation only
      public double avg;   // MMA/MMH operation only
      public double minHold;  // MMH operation only
      public double maxHold;  // MMH operation only
   }

   public struct ErrorLog
   {
      public int number;
      public int channel;
      public string error;
   }
   #endregion

   #region enums
   public enum DisplayMode
   {
     XYZ = 0,
     MMA = 1,
     MMH = 2
   }
   #endregion

   /// <summary>
   /// This is the controller class for the 
   /// <c>FS375-x</c> and <c>FS390-x</c> field monitors.
   /// </summary>

   public class FieldMonitor
   {
      MessageBasedSession mbSession;	// VISA interface

      #region Connection setup

      /// <summary>
      /// Initializes the monitor.  The VISA resource is the
      /// only required parameter and MUST BE CORRECT for proper
      /// communication.  Little error checking is
      /// performed.
      /// </summary>
      /// <param name="VisaResourceName">e.g. COM1</param>
      /// <param name="reset"></param>
      /// <param name="BaudRate">1200 .. 115200 (default is 19200) </param>
      /// <param name="FlowControl">XOnXOff .. </param>
      /// <param name="Parity">None .. </param>
      /// <param name="DataBits">8 .. </param>
      /// <param name="StopBits">1 .. </param>
      /// <returns></returns>

      public int Initialize(string VisaResourceName, bool reset = true,
         int BaudRate = 19200, SerialFlowControlModes FlowControl = SerialFlowControlModes.None, 
         SerialParity Parity = SerialParity.None, short DataBits = 8, SerialStopBitsMode StopBits = SerialStopBitsMode.One)
      {
         // The resource manager is released straight away; this object owns the opened session
         // until Close.
         using (ResourceManager rmSession = new ResourceManager())
            mbSession = (MessageBasedSession)rmSession.Open(VisaResourceName);

         // Remote monitor needs the CR
         mbSession.TerminationCharacterEnabled = true;
         // The monitor uses CR both as the command terminator and as the read terminator.
         mbSession.TerminationCharacter = (byte)13;

         // Serial parameters only apply to a serial port
         if (mbSession.HardwareInterfaceType == HardwareInterfaceType.Serial)
         {
            // Cast session to SerialSession type 
            // to get access to serial specific parameters. 
            SerialSession serSessionRef = (SerialSession)mbSession;

            // config serial port
            switch (BaudRate)
            {
               // Only these standard rates are accepted. Any other rate closes the session and
               // returns -1 before reset.
               case 1200:
               case 2400:
               case 4800:
               case 9600:
               case 19200:
               case 38400:
               case 57600:
               case 115200: serSessionRef.BaudRate = BaudRate; break;
               default: mbSession.Dispose(); return -1;
            }

            // These are applied only on a serial interface; on other interfaces the serial
            // arguments are ignored.
            serSessionRef.DataBits = DataBits;
            serSessionRef.FlowControl = FlowControl;
            serSessionRef.StopBits = StopBits;
            serSessionRef.Parity = Parity;
         }
         if (reset)
            Reset();
         return 0;
      }

      /// <summary>
      /// Closes the device
      /// </summary>

      public void Close()
      {
         this.mbSession.Dispose();
      }

      /// <summary>
      /// Reset the monitor.  Sends command ("*RST") to the device.
      /// </summary>

      public void Reset()
      {
         // *RST is followed by a 5-second wait.
         SendCommand("*RST", false, 5000);
      }

      /// <summary>
      ///  Issues local command.
      /// </summary>

      public void LocalMode()
      {
         SendCommand("LOCL", false);
      }

      #endregion

      #region Configuration

      /// <summary>
      /// Sets the field display mode
      /// Drives DISP command
      /// </summary>
      /// <param name="mode"></param>
      public void ConfigureDisplayMode(DisplayMode mode)
      {
         // MMH only arms hold mode; RunMMH and StopMMH control the accumulation. Each DISP change
         // waits 500 ms.
         if (mode == DisplayMode.MMH)
         {
            // Display Min/Max/Avg with Hold enabled, use RunMMH and StopMMH after this command
            SendCommand("DISP,MMH", Query: false, WaitAfterSend: 500);
         }
         else if (mode == DisplayMode.MMA)
            SendCommand("DISP,MMA", Query: false, WaitAfterSend: 500);         // show Min Max Avg only mode
         else
            SendCommand("DISP,XYZ", Query: false, WaitAfterSend: 500);         // show XYZ mode
      }

      /// <summary>
      /// Sets the Peak Amplitude correction on or off
      /// Drives CORR command
      /// </summary>
      /// <param name="state"></param>
      public void ConfigureFrequencyCorrection(bool state)
      {
         if (state)
            SendCommand("CORR,ON", Query: false, WaitAfterSend: 100);
         else
            SendCommand("CORR,OFF", Query: false, WaitAfterSend: 100);
      }

      /// <summary>
      /// Sets the monitor to the given frequency in Hz
      /// Drives FREQ command
      /// </summary>
      /// <param name="frequency"></param>
      public void SetFrequency(double frequency)
      {
         // Values above 999.999 GHz are clamped. Negative values and values below 1 kHz fall
         // through to the K branch.
         if (frequency > 999999000000.0)                      // Freq not above 999.999 GHz       
            frequency = 999999000000.0;                       // truncate if too big.
         string unit;
         if (frequency >= 1E9)
         {
            frequency /= 1E9;
            unit = "G";
         }
         else if (frequency >= 1E6)
         {
            frequency /= 1E6;
            unit = "M";
         }
         else
         {
            frequency /= 1E3;
            unit = "K";
         }
         // Sends three integer digits and three decimals. For example, 2.45e9 becomes
         // "FREQ,002.450G" and 915e6 becomes "FREQ,915.000M".
         SendCommand(string.Format(CultureInfo.InvariantCulture, "FREQ,{0:000.000}{1}", frequency, unit), Query: false, WaitAfterSend: 100);
      }

      /// <summary>
      /// Starts MMH mode
      /// Drives MMH,RUN command
      /// </summary>
      public void RunMMH()
      {
         SendCommand("MMH,RUN", Query: false);
      }

      /// <summary>
      /// Stops MMH mode
      /// Drives MMH,STOP command
      /// </summary>
      public void StopMMH()
      {
         SendCommand("MMH,STOP", Query: false);
      }

      /// <summary>
      /// Sets the given 
      /// channel ON
      /// (CH,n,ST,ON command)
      /// or OFF
      /// (CH,n,ST,OFF command)
      /// </summary>
      /// <param name="channel">The channel (1-4)</param>
      /// <param name="state"></param>
      public void ConfigureChannelState(int channel, bool state)
      {
         if (state)
            SendCommand(string.Format("CH,{0},ST,ON", channel), Query: false, WaitAfterSend: 1000);         // turn channel n on
         else
            SendCommand(string.Format("CH,{0},ST,OFF", channel), Query: false);               // turn channel n off
      }

      /// <summary>
      /// Sets the sample rate of the given channel
      /// Drives CH,n,SR,xx command
      /// </summary>
      /// <param name="channel"></param>
      /// <param name="rate"></param>
      /// <returns></returns>
      public void ConfigureSampleRate(int channel, int rate)
      {
         // The rate is clamped to 5-40 and then rounded to the nearest multiple of 5. For example,
         // 12 gives 10 and 13 gives 15. Math.Round rounds halves to even, but whole-number input
         // never produces a half.
         rate = Math.Max(5, Math.Min(40, rate));
         rate = (Convert.ToInt32(Math.Round(rate / 5.0) * 5));         // results in 5, 10, 15, 20, 25, 30, 35, or 40 only

         SendCommand(string.Format("CH,{0},SR,{1}", channel, rate), false, 100);   // set channel n sample rate to xx
      }

      /// <summary>
      /// Configures the axes of the given channel
      /// Drives CH,n,AX,xyz command
      /// </summary>
      /// <param name="channel"></param>
      /// <param name="x"></param>
      /// <param name="y"></param>
      /// <param name="z"></param>
      public void ConfigureAxes(int channel, bool x, bool y, bool z)
      {
         // Each axis becomes one digit, so x and z without y sends "AX,101".
         string c1 = x ? "1" : "0";
         string c2 = y ? "1" : "0";
         string c3 = z ? "1" : "0";

         // x, y, and z are 0 for negligible or 1 for included.
         SendCommand(string.Format("CH,{0},AX,{1}{2}{3}", channel, c1, c2, c3), false, 100);   // change channel n axes to xyz  
      }

      /// <summary>
      /// Resets the given probe to factory zero-field reference
      /// Drives CH,n,ZP command
      /// </summary>
      /// <param name="channel"></param>
      public void ZeroProbe(int channel)

      {
         // Zeroing waits 1 second before the next command can be sent.
         SendCommand(string.Format("CH,{0},ZP", channel), Query: false, WaitAfterSend: 1000);             // probe zero setting
      }
      #endregion

      #region Queries
      /// <summary>
      /// Queries the instrument for the identification string.
      /// Drives *IDN? command
      /// </summary>
      /// <returns></returns>
      public string QueryID()
      {
         return SendCommand("*IDN?", Query: true);
      }

      /// <summary>
      /// Queries the currently displayed data mode
      /// Drives DISP? command
      /// </summary>
      /// <returns></returns>

      public DisplayMode QueryDisplayMode()
      {
         string str = SendCommand("DISP?", Query: true);
         // MMH is checked before MMA. Any reply that contains neither, including an empty one, is
         // read as XYZ.
         if (str.Contains("MMH"))
            return DisplayMode.MMH;
         if (str.Contains("MMA"))
            return DisplayMode.MMA;
         return DisplayMode.XYZ;
      }

      /// <summary>
      /// Queries peak ammplitude correction on or off
      /// Drives CORR? command
      /// </summary>
      /// <returns></returns>

      public bool QueryFrequencyCorrection()
      {
         return (SendCommand("CORR?", Query: true).Contains("CORR,ON"));
      }

      /// <summary>
      /// Queries operating frequency setting
      /// Drives FREQ? command
      /// </summary>
      /// <returns></returns>
      public double QueryFrequency()
      {
         string reply = SendCommand("FREQ?", Query: true);
         if (reply.Contains("FREQ"))
         {
            // This assumes a fixed layout "FREQ,ddd.dddU": the number is at offsets 5-11 and the
            // unit letter at 12, matching what SetFrequency sends. A reply shorter than 13
            // characters throws.
            double freq = double.Parse(reply.Substring(5, 7), System.Globalization.CultureInfo.InvariantCulture);
            // Anything other than G or M is taken as kHz.
            if (reply[12] == 'G') freq *= 1E9; else if (reply[12] == 'M') freq *= 1E6; else freq *= 1E3;
            return freq;
         }
         else
            return 0;
      }

      /// <summary>
      /// Query MMH State
      /// </summary>
      /// <returns></returns>
      public bool Query_MMH_State()
      {
         // The check is case-insensitive and looks for "RUNNING" anywhere in the reply.
         return (SendCommand("MMH?", Query: true).ToUpper().Contains("RUNNING"));
      }

      /// <summary>
      /// Queries for the last device error number and name.
      /// Drives ERR? command
      /// </summary>
      /// <returns></returns>
      public ErrorLog QueryErrorLog()
      {
         ErrorLog value = new ErrorLog();

         var str = SendCommand("ERR?", Query: true);

         // Substring(0, 5) throws if the reply is shorter than five characters.
         if (str.Substring(0, 5) == "ERR,E")                                                // an error is reported
         {
            // Only a single-digit error number is read. Code 1 maps to COMM LOST, and every other
            // code maps to I/O ERROR.
            value.number = int.Parse(str.Substring(5, 1));
            if (value.number == 1)
               value.error = "COMM LOST";
            else
               value.error = "I/O ERROR";

            // The channel is read as the single character at offset 9 of the fixed-width reply.
            value.channel = int.Parse(str.Substring(9, 1));                           // channel error is on
         }
         else
         {
            value.number = 0;
            value.error = "NONE";
            value.channel = 0;
         }

         return value;
      }

      /// <summary>
      /// Queries the active state of the given channel
      /// Drives CH,n,ST? command
      /// </summary>
      /// <param name="channel"></param>
      /// <returns></returns>
      public bool QueryChannelState(int channel)
      {
         // Any reply containing "ON" counts as on, including an error text that happens to contain
         // it.
         return (SendCommand(string.Format("CH,{0},ST?", channel), Query: true).Contains("ON"));
      }

      /// <summary>
      /// Queries the sample rate of the given channel
      /// Drives CH,n,SR? command
      /// </summary>
      /// <param name="channel"></param>
      /// <returns></returns>
      public int QuerySampleRate(int channel)
      {
         // Offset 8 follows "CH,n,SR," and assumes a single-digit channel number.
         var val = SendCommand(string.Format("CH,{0},SR?", channel), Query: true).Trim();
         if (val.Contains(string.Format("CH,{0},SR", channel)))
            return int.Parse(val.Substring(8));

         return 0;
      }

      /// <summary>
      /// Queries which axes are currently active on the 
      /// given channel
      /// Drives CH,n,AX? command
      /// </summary>
      /// <param name="channel"></param>
      /// <returns></returns>
      public bool[] QueryAxes(int channel)
      {
         var val = SendCommand(string.Format("CH,{0},AX?", channel), Query: true).Trim();
         // Offsets 8-10 are the three axis flags after "CH,n,AX,", which assumes a single-digit
         // channel. An unmatched reply returns an empty array, not three false values.
         if (val.Contains(string.Format("CH,{0},AX", channel)))
            return new bool[]
            { 
               val[8] == '1',
               val[9] =='1',
               val[10] == '1'
            };
         return new bool[0];
      }

      /// <summary>
      /// Queries the model, serial number, firmware version and 
      /// operation status of the probe attached to the given channel
      /// Drives CH,n,PS? command
      /// </summary>
      /// <param name="channel"></param>
      /// <returns></returns>
      public ProbeID QueryProbeStatus(int channel)
      {
         ProbeID value = new ProbeID();
         string attached = SendCommand(string.Format("CH,{0},PS?", channel), Query: true);
         if (attached.Contains(string.Format("CH,{0},PS", channel)))
         {
            // Fields 3-6 are model, serial, firmware and status. A reply with fewer than seven
            // fields throws.
            var values = attached.Split(',');
            value.model = values[3];
            value.serial = values[4];
            value.firmware = values[5];
            value.statusOK = values[6].Contains("OK");
         }
         return value;
      }

      /// <summary>
      /// Queries the XYZ EMF and especially composite (c) value of
      /// the probe attached to the given channel
      /// Drives DS,n? command
      /// </summary>
      /// <param name="channel"></param>
      /// <returns></returns>
      public ProbeData ReadData(int channel)
      {
         ProbeData value = new ProbeData();
         string attached = SendCommand(string.Format("DS,{0}?", channel), Query: true).Trim();
         // Expected form: "DS,n,x,y,z,c,inRange,freqInRange,status". Flags are true only when they
         // equal exactly "1"; the trailing terminator is trimmed off first.
         if (attached.Contains(string.Format("DS,{0},", channel)))
         {
            var results = attached.Split(',');
            value.x = double.Parse(results[2], CultureInfo.InvariantCulture);
            value.y = double.Parse(results[3], CultureInfo.InvariantCulture);
            value.z = double.Parse(results[4], CultureInfo.InvariantCulture);
            value.c = double.Parse(results[5], CultureInfo.InvariantCulture);
            value.inRange = (results[6] == "1");                                           // probe in range
            value.freqInRange = (results[7] == "1");                                       // probe frequency in range
            value.statusOK = (results[8] == "1");                                           // probe status is okay
         }
         return value;
      }

      /// <summary>
      /// Queries the display state of the analyser
      /// Drives RD? command
      /// </summary>
      /// <returns></returns>
      public DisplayData ReadDisplay()
      {
         DisplayData value = new DisplayData();
         string[] results = (SendCommand("RD?", Query: true)).Trim().Split(',');

         // The reply's field count decides the display layout: 5 means XYZ, 4 means MMA and 3
         // means MMH hold. Any other count leaves everything at 0.
         if (results.Length == 5)                     // display has 4 channels displayed XYZ
         {
            // "---" marks a blank reading in XYZ mode and is stored as 0. The other modes have no
            // such guard and throw on it.
            value.c1 = results[1].Contains("---") ? 0 : double.Parse(results[1], System.Globalization.CultureInfo.InvariantCulture);   //  X field - for allow blank results of --- 
            value.c2 = results[2].Contains("---") ? 0 : double.Parse(results[2], System.Globalization.CultureInfo.InvariantCulture);   //  Y field
            value.c3 = results[3].Contains("---") ? 0 : double.Parse(results[3], System.Globalization.CultureInfo.InvariantCulture);   //  Z field
            value.c4 = results[4].Contains("---") ? 0 : double.Parse(results[4], System.Globalization.CultureInfo.InvariantCulture);   //  Comp field    
         }
         else if (results.Length == 4)                // display has 3 channels only MMA
         {
            value.min = double.Parse(results[1], System.Globalization.CultureInfo.InvariantCulture);   // Min = results[1] as double;
            value.max = double.Parse(results[2], System.Globalization.CultureInfo.InvariantCulture);   // Max = results[2] as double;
            value.avg = double.Parse(results[3], System.Globalization.CultureInfo.InvariantCulture);   // Avg = results[3] as double;
         }
         else if (results.Length == 3)                // display has 2 channels only
         {
            value.minHold = double.Parse(results[1], System.Globalization.CultureInfo.InvariantCulture);   // Min hold = results[1] as double;
            value.maxHold = double.Parse(results[2], System.Globalization.CultureInfo.InvariantCulture);   // Max hold = results[2] as double;
         }
         return value;
      }
      #endregion

      #region Utility methods

      /// <summary>
      /// The monitor takes CR-terminated commands. The sleep runs even for queries, before the
      /// reply is read.
      /// </summary>
      private string SendCommand(string command, bool Query = false,int WaitAfterSend = 50)
      {
         // send command
         mbSession.RawIO.Write(command + "\r");
         Thread.Sleep(WaitAfterSend);

         // queries may not have a return
         string results = "";
         if (Query)
            results = mbSession.RawIO.ReadString();
         return results;
      }
      #endregion
   }
}
