using System;
using System.Globalization;
using Ivi.Visa;
using NationalInstruments.Visa;
using System.Threading;

namespace DRAVIREL.FieldProbe
{
  /// <summary>
  /// Controller class for the <c>FP300</c> field probe module
  /// and associated serial adapter.  
  /// </summary>
  /// <remarks>
  /// Unlike other portable field probe instruments, this instrument uses
  /// a separate instrument which provides the serial interface for
  /// the field probe itself.  The serial adapter must be powered
  /// by a 12-24 VDC, center-pin positive power supply.
  /// 
  /// A complete field measurement will include calls to the following functions and may take
  /// several seconds to perform:
  /// <code>
  ///  Initialize("COM3");
  ///  QueryProbeID();  // part of bootup
  ///  QueryInterfaceID();  // part of bootup
  ///  ReadData()
  /// </code>
  /// </remarks>

   public class FieldProbe
   {
      /// <summary>
      /// This object owns the session from Initialize until Close.
      /// </summary>
      MessageBasedSession mbSession;	// VISA interface

      #region Connection setup

      /// <summary>
      /// Initializes the probe.  The VISA resource is the
      /// only required parameter and MUST BE CORRECT for proper
      /// communication.  Little error checking is
      /// performed.
      /// </summary>
      /// <param name="VisaResourceName">e.g. COM1</param>
      /// <param name="BaudRate">1200 .. 115200 (default is 19200) </param>
      /// <param name="FlowControl">XOnXOff .. </param>
      /// <param name="Parity">None .. </param>
      /// <param name="DataBits">8 .. </param>
      /// <param name="StopBits">1 .. </param>
      /// <returns></returns>

      public int Initialize(string VisaResourceName,
         int BaudRate = 19200, SerialFlowControlModes FlowControl = SerialFlowControlModes.None, 
         SerialParity Parity = SerialParity.None, short DataBits = 8, SerialStopBitsMode StopBits = SerialStopBitsMode.One)
      {

         using (ResourceManager rmSession = new ResourceManager())
            mbSession = (MessageBasedSession)rmSession.Open(VisaResourceName);

         // Probe serial incoming plan is to ignore all characters 
         // until a CR is received.  Then interpret the string.
         mbSession.TerminationCharacterEnabled = true;
         // The probe ignores input until a CR arrives, so both commands and replies end in CR.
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
               // An unsupported rate closes the session and returns -1.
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

            serSessionRef.DataBits = DataBits;
            serSessionRef.FlowControl = FlowControl;
            serSessionRef.StopBits = StopBits;
            serSessionRef.Parity = Parity;
         }

         // The serial adapter includes specific code that seems
         // uninterested in accecpting a generic RESET command.  
         // It is also not clear that the probe will handle a
         // reset request gracefully.

         return 0;
      }

      /// <summary>
      /// Closes the device
      /// </summary>
      
      public void Close()
      {
         this.mbSession.Dispose();
      }

      #endregion

      #region Queries
      /// <summary>
      /// Queries the probe identification string using 
      /// command I
      /// </summary>
      /// <returns></returns>
      public ProbeID QueryProbeID()
      {
         ProbeID value = new ProbeID();

         string attached = SendCommand("I", true, 20);
         if (attached.Contains(":I"))
         {
            var values = attached.Split(',');
            value.model = values[1];
            value.serial = values[2];
            value.firmware = values[3];
            value.linearization = values[4];
            value.statusOK = (values[5].Contains("S"));
         }
         return value;
      }

      /// <summary>
      /// Queries the interface box information using
      /// commands *IDN? and SN?
      /// </summary>
      /// <returns></returns>
      public InterfaceID QueryInterfaceID()
      {
         InterfaceID value = new InterfaceID();
         string attached = SendCommand("*IDN?", true, 20);
         var values = attached.Split(',');
         // SN? is only sent when *IDN? returns exactly three fields. Field 0 of that reply is not
         // used.
         if (values.Length == 3)
         {
            value.model = values[1];
            value.firmware = values[2].TrimEnd();
            attached = SendCommand("SN?", true, 20);
            // TrimEnd removes the terminator and any trailing whitespace.
            value.serial = attached.TrimEnd();
         }
         return value;
      }

      /// <summary>
      /// Queries and parses status string using command D
      /// </summary>
      /// <returns></returns>
      public ProbeData ReadData()
      {
         ProbeData value = new ProbeData();

         string results = SendCommand("D", true, 20);
         if (results.Contains(":D"))
         {
            // Fixed-width reply: ":D", then four 5-character numbers starting at offsets 2, 7, 12
            // and 17, then a status character at offset 22. A reply shorter than 23 characters
            // throws.
            value.x = double.Parse(results.Substring(2, 5), CultureInfo.InvariantCulture);
            value.y = double.Parse(results.Substring(7, 5), CultureInfo.InvariantCulture);
            value.z = double.Parse(results.Substring(12, 5), CultureInfo.InvariantCulture);
            value.c = double.Parse(results.Substring(17, 5), CultureInfo.InvariantCulture);
            value.statusOK = (results.Substring(22, 1) == "S");
         }
         return value;
      }

      #endregion

      #region Utility methods

      /// <summary>
      /// The default wait is only 20 ms, shorter than the other drivers', since every probe call
      /// passes 20 explicitly.
      /// </summary>
      private string SendCommand(string command, bool Query = false, int WaitAfterSend = 20)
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
