using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace LogView.Common
{
    /// <summary>
    /// The serial ports of the PC with their device names, e.g. "COM3" / "Mideno USB Optical Eye".
    /// </summary>
    public static class clsCOMPorts
    {
        public class DeviceInfo
        {
            /// <summary>
            /// Port name, e.g. "COM3".
            /// </summary>
            public string name;

            /// <summary>
            /// Friendly name of the device behind the port ("" when unknown).
            /// </summary>
            public string decsription;
        }

        /// <summary>
        /// Every present port once. The device names come from the Plug and Play devices of
        /// class Ports (WMI); ports WMI does not list get an empty description.
        /// </summary>
        public static IEnumerable<DeviceInfo> GetAllCOMPorts()
        {
            Dictionary<string, string> descriptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "SELECT Name FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\""))
                {
                    foreach (ManagementBaseObject device in searcher.Get())
                    {
                        // e.g. "Mideno USB Optical Eye (COM3)"
                        string caption = Convert.ToString(device["Name"]);
                        Match port = Regex.Match(caption, @"\((COM\d+)\)");
                        if (port.Success)
                            descriptions[port.Groups[1].Value] = caption.Replace(port.Value, "").Trim();
                    }
                }
            }
            catch (Exception)
            {
                // no WMI: ports without descriptions
            }

            IEnumerable<string> names = System.IO.Ports.SerialPort.GetPortNames().Union(descriptions.Keys, StringComparer.OrdinalIgnoreCase);
            List<DeviceInfo> ports = new List<DeviceInfo>();
            foreach (string name in names)
            {
                string description;
                ports.Add(new DeviceInfo { name = name, decsription = descriptions.TryGetValue(name, out description) ? description : "" });
            }
            return ports;
        }
    }
}
