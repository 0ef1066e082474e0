using System;
using System.Text.RegularExpressions;

namespace DRAVIREL.SystemController
{
    /// <summary>
    /// Semi-complete class only includes functions that are applicable to the SC1000.
    /// </summary>
    public class SC1000 : SystemController
    {
        /// <summary>
        /// Overridden SetSwitch function that performs additional handling for the SC1000.
        /// </summary>
        /// <param name="sw">Switch number</param>
        /// <param name="position">Position to move switch to</param>
        public new void SetSwitch(int sw, int position)
        {
            // Only send a command to the SC if we need to change the switch position.
            if (QuerySwitch(sw) != position)
            {
                // Skips the write when the switch is already in place, at the cost of one query
                // round trip per call. Because this method is declared 'new' and does not
                // override, a call made through a SystemController reference goes straight to the
                // base method and always sends.
                base.SetSwitch(sw, position);
            }
        }

        /// <summary>
        /// Allows you to read the status of the SC1000's IO lines.
        /// </summary>
        /// <returns>Returns true id any of the IO lines are active</returns>
        public bool ReadFault()
        {
            // Read the VISA status lines if the connection is over GPIB.
            if (mbSession.HardwareInterfaceType == Ivi.Visa.HardwareInterfaceType.Gpib)
                return mbSession.ReadStatusByte() != 0;
            // return false if type not Gpib
            return false;
        }

        /// <summary>
        /// Power or depower all coils.
        /// </summary>
        /// <param name="state">true = powered, false = depowered</param>
        public void Power(bool state)
        {
            string response;
            // No reply is read. Only the default 20 ms pause follows the write.
            SendCommand((state ? "P1" : "P0"), out response);
        }

        /// <summary>
        /// Set the value of the specified Open Collector.
        /// </summary>
        /// <param name="openCollector">Open Collector number.</param>
        /// <param name="active">The state of the Open Collector.</param>
        public void SetOpenCollector(int openCollector, bool active)
        {
            string response;
            // Example: collector 3 set active sends "OCT3-1".
            SendCommand(string.Format("OCT{0}-{1}", openCollector, (active ? 1 : 0)), out response);
        }

        /// <summary>
        /// Enable or Disable +12V on REM1.
        /// </summary>
        /// <param name="enable">true = enabled, false = disabled</param>
        public void Set12V(bool enable)
        {
            string response;
            SendCommand(string.Format("+12V{0}", (enable ? 1 : 0)), out response);
        }

        /// <summary>
        /// Check the state of the specified Open Collector.
        /// </summary>
        /// <param name="openCollector">Open Collector number.</param>
        /// <returns>State of the Open Collector. true = active, false = inactive</returns>
        public bool QueryOpenCollector(int openCollector)
        {
            string response;
            SendCommand(string.Format("OCT{0}?", openCollector), out response, true);
            // The collector number is part of the pattern, so a reply about a different collector
            // does not match. A reply that does not match reads as inactive.
            Match regexp = Regex.Match(response, String.Format("OCT{0}-(\\d+)", openCollector));
            // Any non-zero value counts as active, not just 1.
            if (regexp.Success && int.Parse(regexp.Groups[1].Value) != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Check the state of REM1.
        /// </summary>
        /// <returns>State of REM1. true = enabled, false = disabled</returns>
        public bool Query12V()
        {
            string response;
            SendCommand("+12V?", out response, true);
            // The '+' is escaped because it is a regex quantifier. A reply that does not match
            // reads as disabled.
            Match regexp = Regex.Match(response, "\\+12V(\\d+)");
            if (regexp.Success && int.Parse(regexp.Groups[1].Value) != 0)
                return true;
            return false;
        }

    }
}
