using System;
using System.Globalization;
using NationalInstruments.Visa;
using Ivi.Visa;
using System.Threading;

namespace DRAVIREL.FieldProbe
{
   #region structs
   public struct Status
   {
      public bool fault; // The analyzer experiences a problem during last power up
      public bool laser; // The laser pulse is encountered (pulse is permitted only when front key is locked)
      public bool keyPosition; // The front panel key at lock position 
      public bool triggered; // The last measurement is triggered (false = freerun)
      public bool webActive; // The web server is active (TCPIP only)
      public bool syncError; // The interface board and analyzer board do not synchronize 
      public bool internalCommError; // Communication error between interface board 
   }

   public struct MMAData
   {
      public double min;
      public double max;
      public double avg;
   }

   public struct AddressInfo
   {
      public AddressMode mode;
      public string address;
   }

   public struct StaticIP
   {
      public string address;
      public string subnetMask;
   }
   #endregion

   #region enums
   public enum AddressMode
   {
      DYNAMIC = 0,
      STATIC = 1
   }

   public enum Units
   {
      Vm = 0,
      mWcm2 = 1,
      Wm2 = 2
   }

   public enum TriggerMode
   {
      FREERUN = 0,
      INTERNAL = 1,
      EXTERNAL = 2
   }

   public enum TriggerEdge
   {
      RISING = 0,
      FALLING = 1
   }
   #endregion

   /// <summary>
   /// This is the controller class for the 
   /// NBM550/570 series field analyzers
   /// </summary>

   public class FieldAnalyzer
   {
      MessageBasedSession mbSession;  // VISA interface

      #region Connection setup

      /// <summary>
      /// Initializes the analyzer.  
      /// </summary>
      /// <param name="VisaResourceName"></param>
      /// <param name="reset"></param>
      /// <returns></returns>

      public int Initialize(string VisaResourceName, bool reset = true)
      {
         // The resource manager is disposed right after opening; the session it returned stays
         // open and is owned by this object until Close.
         using (ResourceManager rmSession = new ResourceManager())
            mbSession = (MessageBasedSession)rmSession.Open(VisaResourceName);

         // Replies end in LF, so reads stop at byte 10; QueryProbeID switches this to CR for one
         // reply and then restores LF.
         mbSession.TerminationCharacterEnabled = true;
         mbSession.TerminationCharacter = (byte)10;
         // Reset waits 5 seconds after *RST, so Initialize with the default reset takes at least
         // that long.
         if (reset)
            Reset();
         return 0;
      }

      /// <summary>
      /// Closes the device
      /// </summary>

      public void Close()
      {
         // Throws if Initialize was never called, because the session is still null.
         this.mbSession.Dispose();
      }

      /// <summary>
      /// Reset the analyzer.  Sends command ("*RST") to the device.
      /// </summary>

      public void Reset()
      {
         SendCommand("*RST", false, 5000);
      }

      public string QueryID()
      {
         return SendCommand("*IDN?", true, 50);
      }

      #endregion

      #region Configuration
      /// <summary>
      /// Sets the amplitude scale of the measurement to the given limit
      /// Drives SLxx command
      /// </summary>
      /// <param name="scale"></param>
      /// <param name="units"></param>
      /// <returns></returns>
      public void ConfigureAmplitudeScale(double scale, Units units = Units.Vm)
      {
         // Converts the requested scale into V/m before choosing a range. For example, 0.3 mW/cm2
         // becomes 30 V/m, which selects SL08 (up to 50).
         double scale_volts;

         if (units == Units.mWcm2)
            scale_volts = scale * 100.0;  // units of mW/cm2
         else if (units == Units.Wm2)
            scale_volts = scale * 10.0;  // units of W/m2
         else
            scale_volts = scale;  // units of V/m

         // SL00 for scales up to 0.1
         // SL01 for scales up to 0.2
         // SL02 for scales up to 0.5
         // SL03 for scales up to 1
         // SL04 for scales up to 2
         // SL05 for scales up to 5
         // SL06 for scales up to 10
         // SL07 for scales up to 20
         // SL08 for scales up to 50
         // SL09 for scales up to 100
         // SL10 for scales up to 200
         // SL11 for scales up to 500
         // SL12 for scales up to 1000
         // SL13 for scales up to 2000
         // SL14 for scales up to 5000 and above

         for (int i = 0; i < 5; i++)
         {
            // The ranges follow a 1-2-5 sequence per decade, starting at 0.1. Code i*3+j counts up
            // from SL00; for example, i=2, j=1 gives 20 V/m and SL07.
            double[] test = new double[] {
               0.1 * Math.Pow(10, i),
               0.2 * Math.Pow(10, i),
               0.5 * Math.Pow(10, i)
            };

            // Takes the first range that is greater than or equal to the request, so a value that
            // lands exactly on a limit stays in that range. Zero and negative values pick SL00.
            for (int j = 0; j < 3; j++)
               if (scale_volts <= test[j])
               {
                  SendCommand(string.Format("SL{0:D2}",i * 3 + j), false, 100);
                  return;
               }
         }
         // Anything above 2000 V/m, and NaN, which fails every comparison, falls through to the
         // top range.
         SendCommand("SL14", false, 100);
      }

      /// <summary>
      /// Sets the timebase for measurement integration.
      /// system integrates each measurement across this value
      /// Drives TBxx command
      /// </summary>
      /// <param name="timebase"></param>
      public void ConfigureTimeBase(int timebase)
      {
         // TB00 corresponds to 1 microsecond
         // TB01 corresponds to 2 microseconds
         // TB02 corresponds to 4 microseconds 
         // TB03 corresponds to 10 microseconds 
         // TB04 corresponds to 20 microseconds 
         // TB05 corresponds to 40 microseconds
         // TB06 corresponds to 100 microseconds 
         // TB07 corresponds to 200 microseconds 
         // TB08 corresponds to 400 microseconds

         for (int i = 0; i < 3; i++)
         {
            // Ranges follow a 1-2-4 sequence per decade in microseconds. For example, a timebase
            // of 30 fails 20 and passes 40, giving TB05.
            double[] test = new double[] {
               1 * Math.Pow(10, i),
               2 * Math.Pow(10, i),
               4 * Math.Pow(10, i)
            };

            for (int j = 0; j < 3; j++)
               if (timebase <= test[j])
               {
                  SendCommand(string.Format("TB{0:D2}",i * 3 + j), false, 100);
                  return;
               }
         }
         // Anything above 400 microseconds is clamped to the longest timebase, TB08.
         SendCommand("TB08", false, 100);
      }

      /// <summary>
      /// Sets the trigger mode to the given value
      /// Drives TMx command
      /// </summary>
      /// <param name="mode"></param>
      public void ConfigureTriggerMode(TriggerMode mode)
      {
         // TM0 corresponds to Free Run
         // TM1 corresponds to Internal
         // TM2 corresponds to External

         SendCommand(string.Format("TM{0}",(int)mode), false, 100);
      }

      /// <summary>
      /// Sets the trigger level to the given value
      /// Drives TLxx command
      /// </summary>
      /// <param name="level"></param>
      public void ConfigureTriggerThreshold(double level)
      {
         // Negative levels are sent as 0. The invariant culture keeps a '.' decimal separator
         // whatever the host locale is.
         SendCommand(string.Format(CultureInfo.InvariantCulture, "TL{0}", Math.Max(0, level)), false, 100);
      }

      /// <summary>
      /// Sets the trigger edge to the given value
      /// Drives TEx command
      /// </summary>
      /// <param name="edge"></param>
      public void ConfigureTriggerEdge(TriggerEdge edge)
      {
         // TE0 corresponds to Rising
         // TE1 corresponds to Falling

         SendCommand(string.Format("TE{0}",(int)edge),false, 100);
      }

      /// <summary>
      /// Sets the trigger offset to the given value
      /// Drives SOix command
      /// </summary>
      /// <param name="microseconds"></param>
      public void ConfigureOffsetFromTrigger(double microseconds)
      {
         // Limit to +/- 2 milliseconds
         microseconds = Math.Min(2000, Math.Max(-2000, microseconds));

         // Format with up to 2 digits after the decimal point
         SendCommand(string.Format(CultureInfo.InvariantCulture,"SO{0:0.##}",microseconds),false, 100);
      }

      /// <summary>
      /// Sets the EMF unit mode to the given value
      /// Drives UNITSx command
      /// </summary>
      /// <param name="units"></param>
      public void ConfigureUnits(Units units)
      {
         // UNITS0 correspond to Vm
         // UNITS1 correspond to mW/cm2 or pW/m3
         // UNITS2 correspond to W/m2 or fW/m3
      
         SendCommand(string.Format("UNITS{0}",(int)units), false, 100);   
      }

      /// <summary>
      /// Sets the IP address mode to the given value
      /// Drives IPM command
      /// </summary>
      /// <param name="mode"></param>
      public void ConfigureIPAddressMode(AddressMode mode)
      {
         if (mode == AddressMode.STATIC)
            SendCommand("IPM,S", Query:false, WaitAfterSend:100);
         else
            SendCommand("IPM,D", Query:false, WaitAfterSend:100);
      }

      /// <summary>
      /// Configure a static IP for the device,
      /// can optionally set the sub net mask
      /// Drives SIP and SSM commands
      /// </summary>
      /// <param name="address"></param>
      /// <param name="subnetMask"></param>
      public void ConfigureStaticIPAddress(string address, string subnetMask = "255.255.000.000")
      {
         // Address and mask are sent as given, with no format check. The default mask uses
         // zero-padded octets.
         SendCommand("SIP," + address, false, 100);
         SendCommand("SSM," + subnetMask, false, 100);
      }
      #endregion

      #region Queries
      /// <summary>
      /// Queries the identification of the attached probe.
      /// Drives I command
      /// </summary>
      /// <returns></returns>
      public ProbeID QueryProbeID()
      {
         // If the reply has no ":I" marker, every field is left at its default: null strings and
         // statusOK false.
         ProbeID value = new ProbeID();

         // set the termination character
         this.mbSession.TerminationCharacter = (byte)13;

         // The probe identity reply ends in CR rather than LF, so the terminator is switched only
         // for this read.
         string response;
         try
         {
            response = SendCommand("I",true);
         }
         finally
         {
            // restore the default
            this.mbSession.TerminationCharacter = (byte)10;
         }

         // This assumes at least six comma-separated fields after the marker; a shorter reply
         // throws IndexOutOfRangeException.
         if (response.Contains(":I"))
         {
            string[] parts = response.Split(',');
            value.model = parts[1];
            value.serial = parts[2];
            value.firmware = parts[3];
            value.linearization = parts[4];
            value.statusOK = (parts[5].Contains("S"));
         }
         
         return value;
      }

      /// <summary>
      /// Queries the current status of the analyzer (read-only bits).
      /// Drives STATUS? command
      /// </summary>
      /// <returns></returns>

      public Status QueryStatus()
      {
         Status value = new Status();

         // Only the first character of the reply is used, taken as a bit mask. An empty reply
         // throws IndexOutOfRangeException.
         byte acknowledge = (byte)SendCommand("STATUS?", true)[0];

         // bit 1: A transceiver (FSAT-8x0C) failure is encountered
         value.fault = ((acknowledge & 0x01) != 0);

         // bit 2: The laser pulse is encountered (pulse is permitted only when front key is locked)
         value.laser = ((acknowledge & 0x02) != 0);

         // bit 3: The front panel key at lock position 
         value.keyPosition = ((acknowledge & 0x04) != 0);

         // bit 4: The last measurement is triggered (false = freerun)
         value.triggered = ((acknowledge & 0x08) != 0);

         // bit 5: The web server is active (TCPIP only)
         value.webActive = ((acknowledge & 0x10) != 0);

         // bit 6: The interface board and analyzer board do not synchronize
         value.syncError = ((acknowledge & 0x20) != 0);   // The interface board and analyzer board do not synchronize 

         // bit 8:  The communication error between interface board and analyzer board (Not applicable)
         value.internalCommError = ((acknowledge & 0x80) != 0);   // Communication error between interface board 

         // Bit value 0x40 is not mapped to any field.
         return value;
      }

      /// <summary>
      /// Queries the current amplitude scale setting.
      /// Drives SL? command
      /// </summary>
      /// <returns></returns>

      public int QueryAmplitudeScale()
      {
         int value = 0;
         
         // The reply is expected as "SLnn". The two digits are the same code that
         // ConfigureAmplitudeScale sends, not a value in V/m.
         string str = SendCommand("SL?", Query:true);
         if (str.StartsWith("SL"))
            value = int.Parse(str.Substring(2,2));
         return value;
      }

      /// <summary>
      /// Queries the current timebase setting.
      /// Drives TB? command
      /// </summary>
      /// <returns></returns>

      public int QueryTimeBase()
      {
         // If the reply has no "TB" prefix, this returns 0, which cannot be told apart from a real
         // TB00.
         int value = 0;
         
         string str = SendCommand("TB?", Query:true);
         if (str.StartsWith("TB"))
            value = int.Parse(str.Substring(2,2));
         return value;
      }

      /// <summary>
      /// Queries the current trigger mode.
      /// Drives TM? command
      /// </summary>
      /// <returns></returns>
      public TriggerMode QueryTriggerMode()
      {
         TriggerMode value = TriggerMode.FREERUN;
         
         string str = SendCommand("TM?", Query:true);
         if (str.StartsWith("TM"))       
            value = (TriggerMode)int.Parse(str.Substring(2,1));
         return value;
      }

      /// <summary>
      /// Queries the current trigger level.
      /// Drives TL? command
      /// </summary>
      /// <returns></returns>
      public double QueryTriggerThreshold()
      {
         // A reply without the "TL" prefix returns 0 instead of throwing.
         double value = 0;

         string str = SendCommand("TL?", Query:true);
         if (str.StartsWith("TL"))
            value = double.Parse(str.Substring(2).Trim(), CultureInfo.InvariantCulture);
         return value;
      }

      /// <summary>
      /// Queries the current trigger edge setting.
      /// Drives TE? command
      /// </summary>
      /// <returns></returns>
      public TriggerEdge QueryTriggerEdge()
      {
         TriggerEdge value = TriggerEdge.RISING;
         
         string str = SendCommand("TE?", Query:true);
         if (str.StartsWith("TE"))
            value = (TriggerEdge)int.Parse(str.Substring(2,1));
         
         return value;
      }

      /// <summary>
      /// Queries the current trigger offset.
      /// Drives SO? command
      /// </summary>
      /// <returns></returns>
      public double QueryOffsetFromTrigger()
      {
         double value = 0;

         string str = SendCommand("SO?", Query:true);
         if (str.StartsWith("SO"))
            value = double.Parse(str.Substring(2).Trim(), CultureInfo.InvariantCulture);
         return value;
      }

      /// <summary>
      /// Queries the units of EMF for the multi-channel display
      /// Drives UNITS? command
      /// </summary>
      /// <returns></returns>
      public Units QueryUnits()
      {
         Units value = Units.Vm;
         string str = SendCommand("UNITS?", Query: true);
         if (str.StartsWith("UNITS"))
            value = (Units)int.Parse(str.Substring(5, 1));
         return value;
      }

      /// <summary>
      /// Queries the mode (DHCP/STATIC) and current IP address the analyzer is set to use
      /// Drives IPM? command
      /// </summary>
      /// <returns></returns>
      public AddressInfo QueryIPAddressMode()
      {
         AddressInfo value = new AddressInfo();
         string response = SendCommand("IPM?", Query: true);
         if (response.StartsWith("IPM"))
         {
            // The expected form is "IPM,<S|D>,<address>". Any mode field without an "S" is treated
            // as DYNAMIC.
            string[] parts = response.Split(',');
            value.mode = parts[1].Contains("S") ? AddressMode.STATIC : AddressMode.DYNAMIC;
            value.address = parts[2].Trim();
         }

         return value;
      }

      /// <summary>
      /// Queries the static IP address the analyzer is set to use
      /// Drives SIP? and SSM? commands
      /// </summary>
      /// <returns></returns>
      public StaticIP QueryStaticIPAddress()
      {
         StaticIP value = new StaticIP();
         string response = SendCommand("SIP?", Query: true);
         // The subnet mask is asked for only when the address reply is valid. Otherwise both
         // fields stay null.
         if (response.StartsWith("SIP"))
         {
            // Skips the four characters "SIP," (and "SSM," below) before trimming the value.
            value.address = response.Substring(4).Trim();
            response = SendCommand("SSM?", Query: true);
            if (response.StartsWith("SSM"))
               value.subnetMask = response.Substring(4).Trim();
         }

         return value;
      }

      /// <summary>
      /// Reads the composite field strength across all probes
      /// Drives SMP? command
      /// </summary>
      /// <returns></returns>
      public double ReadCompositeField()
      {
         double value = 0;

         // Any parse or I/O failure, including a timeout, is swallowed and returns 0, so a failed
         // read looks like a zero field.
         try
         {
            value = double.Parse(SendCommand("SMP?", Query: true), CultureInfo.InvariantCulture);
         }
         catch { }
         
         return value;
      }

      /// <summary>
      /// Reads the most recent min, max and average values 
      /// for all probes since the measurement was started
      /// Drives MMA? command
      /// </summary>
      /// <returns></returns>
      public MMAData ReadMMA()
      {
         MMAData value = new MMAData();
         string[] results = SendCommand("MMA?", Query: true).Trim().Split(',');
         // A reply with anything other than exactly three fields leaves min, max and avg all at 0.
         if (results.Length == 3)
         {
            value.min = double.Parse(results[0], CultureInfo.InvariantCulture);
            value.max = double.Parse(results[1], CultureInfo.InvariantCulture);
            value.avg = double.Parse(results[2], CultureInfo.InvariantCulture);
         }
         return value;
      }
      #endregion

      #region Utility methods

      /// <summary>
      /// Commands end in LF. The fixed sleep gives the instrument time to act before a reply is
      /// read; no reply is read when Query is false.
      /// </summary>
      private string SendCommand(string command, bool Query = false, int WaitAfterSend = 50)
      {
         // send command
         mbSession.RawIO.Write(command + "\n");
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
