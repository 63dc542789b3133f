/*
 * Lists serial ports by querying every Win32_SerialPort instance through Windows Management
 * Instrumentation and formatting each as "deviceid: name", such as "COM3: <port name>"; the list
 * is empty when there are none.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Management;

namespace Keystone.Utilities.Ports
{
    [ExcludeFromCodeCoverage]
    public static class SerialDevices
    {
        public static List<string> SerialDeviceList()
        {
            List<string> deviceList = new List<string>();
            ManagementObjectCollection collection = new ManagementClass("Win32_SerialPort").GetInstances();

            // iterator
            foreach (ManagementObject queryObj in collection)
                deviceList.Add(string.Format("{0}: {1}", queryObj["deviceid"], queryObj["name"]));
            return deviceList;
        }
    }
}
