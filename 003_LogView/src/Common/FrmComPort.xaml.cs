/*
 * Lets the user pick the serial port used for autodetection, and also offers a static routine that
 * picks one without showing the window. Both paths list each port reported by clsCOMPorts as "name
 * - description" text and sort the list. They then choose an entry either by the saved port name
 * or by keyword search, which prefers a later entry that contains "usb". The chosen name goes into
 * application settings. When the chosen entry mentions Bluetooth, a fixed frame is written to that
 * port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO.Ports;
using System.Data.OleDb;
using System.Timers;
using LogView.Templates;
using LogView.Common;

namespace LogView.Common
{
    /// <summary>
    /// Interaction logic for FrmComPort.xaml
    /// </summary>
    public partial class FrmComPort : Window
    {
        public FrmComPort()
        {
            // InitializeComponent must run first because LocalizeMe and Window_Loaded write to the
            // controls it creates.
            InitializeComponent();
            LocalizeMe();
            // Called straight from the constructor rather than from an event, so the checkbox and
            // combobox are filled before the window is shown.
            Window_Loaded();
       }

        /// <summary>
        /// Kept lowercase because every comparison with it is made against ToLower() text.
        /// </summary>
        private const string strBluetooth = "bluetooth";

        public void LocalizeMe()
        {
            Headline.Content = LogView.Common.Language.Language.Default.ComPortSettings;
            this.Title = LogView.Common.Language.Language.Default.ComPortSettings;
            lblAutodetect.Content = LogView.Common.Language.Language.Default.COMportForAutodetection;
            chkSelectMidenoUsb.Content = LogView.Common.Language.Language.Default.SelectMidenoUsbIfAvailable;
            btnExit.Content = LogView.Common.Language.Language.Default.Exit;
        }

        #region Window events

        private void Window_Loaded()  // Init
        {
            // The checkbox is set from settings before UpdateCheckBox reads it to enable or
            // disable the combobox.
            chkSelectMidenoUsb.IsChecked = LogView.Properties.Settings.Default.SelectMidenoUsb;

            UpdateCheckBox();
            UpdateCOMPorts();
        }

        private void UpdateCOMPorts()
        {
            List<string> comPorts = new List<string>();

            
            foreach (clsCOMPorts.DeviceInfo devInf in clsCOMPorts.GetAllCOMPorts())
            {//EnforceCOMPorts

                // Each entry has the form "name - description"; later code splits on '-' and uses
                // the part before it as the port name.
                comPorts.Add(devInf.name + " - " + devInf.decsription);
            }

            // Sorting fixes the order, so the keyword search and FixCOMPort's first-entry fallback
            // work on the same sequence.
            comPorts.Sort();
            SetCOMPortInComboBox(cmbComPortAutodetect, GetComPortAutodetect(), comPorts);
        }

        private void SetCOMPortInComboBox(ComboBox comboBox, string selectedCOMPort, List<string> comPorts)
        {
            comboBox.Items.Clear();
            foreach (string str in comPorts)
            {
                comboBox.Items.Add(str);
            }

            // The trailing space anchors the match to the whole name: saved "COM1" becomes "com1
            // ", which matches the segment "com1 " but not "com10 ". An empty saved value gives "
            // ", which sends control to the keyword search.
            string strSelectedCOMPort = selectedCOMPort.ToLower() + " ";

            if (strSelectedCOMPort != " ")
            {
                foreach (string str in comboBox.Items)
                {
                    // Each match overwrites the selection, so the last matching entry wins; with
                    // no match nothing is selected.
                    if (str.Split('-')[0].ToLower().Contains(strSelectedCOMPort))
                    {
                        comboBox.SelectedItem = str;
                    }
                }
            }
            else
            {
                // The first keyword entry is selected; a later keyword entry replaces it only if
                // it also contains "usb".
                bool found = false;
                foreach (string str in comboBox.Items)
                {
                    if (str.ToLower().Contains("mideno".ToLower()))
                    {
                        if (found)
                        {
                            if (str.ToLower().Contains("usb".ToLower()))
                            {
                                comboBox.SelectedItem = str;
                            }
                        }
                        else
                        {
                            comboBox.SelectedItem = str;
                        }
                        found = true;
                    }
                }
            }
        }

        private static string GetComPortAutodetect()
        {
            return LogView.Properties.Settings.Default.AutodetectCOMPort;
        }

        private static bool SetComPortAutodetect(string ComPort)
        {
            // Only 4 or 5 characters are accepted, e.g. "COM3" or "COM12"; any other value,
            // including an empty string, leaves the stored port unchanged and returns false.
            // Settings are not saved here.
            if ((ComPort.Length == 4) || (ComPort.Length == 5))
            {
                LogView.Properties.Settings.Default.AutodetectCOMPort = ComPort;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Static form of the selection, usable without the window; it stores the result but does
        /// not call Save.
        /// </summary>
        public static void FixCOMPorts()
        {
            List<string> comPorts = new List<string>();
            foreach (clsCOMPorts.DeviceInfo devInf in clsCOMPorts.GetAllCOMPorts())
            {//EnforceCOMPorts

                comPorts.Add(devInf.name + " - " + devInf.decsription);
            }

            comPorts.Sort();

            if (comPorts.Count >= 1)
            {
                string SelectedCOMPort = FixCOMPort(GetComPortAutodetect(), comPorts);
                SetComPortAutodetect(SelectedCOMPort);
            }
            else
            {
                // With no port present, nothing is stored and the user gets a message instead.
                FrmMessageBox msgBox = new FrmMessageBox(LogView.Common.Language.Language.Default.
                    NoComPortAvailablePleaseConnectAMidenoUsbOpticalReadoutHead);
                msgBox.ShowDialog();
            }
        }

        private static void EnableBluetoothDevice(string selectedComPort)
        {
            // Any failure opening or writing the port is swallowed, so callers get no indication
            // of it.
            try
            {
                // 1200 baud, no parity, 8 data bits and two stop bits; the 5 second timeouts bound
                // how long Write can block.
                using (System.IO.Ports.SerialPort serialPort = new System.IO.Ports.SerialPort(selectedComPort, 1200, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.Two))
                {
                    serialPort.WriteTimeout = 5000;
                    serialPort.ReadTimeout = 5000;

                    if (!serialPort.IsOpen) serialPort.Open();

                    // The fixed frame is sent once, and nothing is read back.
                    byte[] txReleaseFrame = getKmp1200FramingCommand();

                    serialPort.Write(txReleaseFrame, 0, txReleaseFrame.Length);

                    serialPort.Close();
                }
            }
            catch
            { }
        }

        private static byte[] getKmp1200FramingCommand()
        {
            return new byte[] { 0xFE, 0xFE, 0x42, 0x4C, 0x55, 0x45, 0x30, 0x38, 0x4E, 0x32, 0x32, 0xFF };
        }


        /// <summary>
        /// Returns the upper-case port name without spaces, and sends the Bluetooth frame when the
        /// chosen entry mentions Bluetooth.
        /// </summary>
        private static string FixCOMPort(string selectedCOMPort, List<string> comPorts)
        {
            bool BluetoothDevice = false;

            string ret = "";

            // Same trailing-space anchoring as in SetCOMPortInComboBox.
            string strSelectedCOMPort = selectedCOMPort.ToLower() + " ";


            // The saved name is used only when one exists and the SelectMidenoUsb setting is off;
            // otherwise the keyword search runs, and here it also matches Bluetooth entries.
            if ((strSelectedCOMPort != " ") && (!LogView.Properties.Settings.Default.SelectMidenoUsb))
            {
                foreach (string str in comPorts)
                {
                    if (str.Split('-')[0].ToLower().Contains(strSelectedCOMPort))
                    {
                        // Example: "COM3 - USB Serial Port" splits to "COM3 ", then loses its
                        // spaces and becomes "COM3".
                        ret = str.Split('-')[0].Replace(" ", "").ToUpper();
                        // The Bluetooth flag always follows whichever entry was chosen last.
                        BluetoothDevice = str.ToLower().Contains(strBluetooth);
                    }
                }

            }
            else
            {
                bool found = false;
                foreach (string str in comPorts)
                {
                    if (str.ToLower().Contains("mideno".ToLower())
                        || (str.ToLower().Contains(strBluetooth)))
                    {
                        // Same usb preference as the combobox search: later matches replace the
                        // first one only if they contain "usb".
                        if (found)
                        {
                            if (str.ToLower().Contains("usb".ToLower()))
                            {
                                ret = str.Split('-')[0].Replace(" ", "").ToUpper();
                                BluetoothDevice = str.ToLower().Contains(strBluetooth);
                            }
                        }
                        else
                        {
                            ret = str.Split('-')[0].Replace(" ", "").ToUpper();
                            BluetoothDevice = str.ToLower().Contains(strBluetooth);
                        }

                        found = true;
                    }
                }

            }

            // If nothing matched, the first sorted entry is used; with an empty list the result
            // stays "".
            if ((ret == "") && (comPorts.Count >= 1))
            {
                ret = comPorts[0].Split('-')[0].Replace(" ", "").ToUpper();
                BluetoothDevice = comPorts[0].ToLower().Contains(strBluetooth);
            }


            if (BluetoothDevice)
            {
                EnableBluetoothDevice(ret);
            }

            return ret;
        }


        private void UpdateCheckBox()
        {
            // The combobox can be changed only while the checkbox is unchecked, since a checked
            // box makes FixCOMPort ignore the saved port.
            bool AutodetectCOM = !chkSelectMidenoUsb.IsChecked.Value;

            cmbComPortAutodetect.IsEnabled = AutodetectCOM;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void chkSelectMidenoUsb_Click(object sender, RoutedEventArgs e)
        {
            UpdateCheckBox();


            // The checkbox state is saved at once, not on close.
            LogView.Properties.Settings.Default.SelectMidenoUsb = chkSelectMidenoUsb.IsChecked.Value;
            LogView.Properties.Settings.Default.Save();

            if (chkSelectMidenoUsb.IsChecked.Value)
            {
                // Running the selection again and refilling the combobox makes the list show the
                // port just stored.
                FixCOMPorts();
                UpdateCOMPorts();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Reduces the combobox text to the bare port name, e.g. "COM3 - ..." becomes "COM3".
            string cmbAutodetect = cmbComPortAutodetect.Text.Split('-')[0].Replace(" ", "").ToUpper();
            // A name that is not 4 or 5 characters is ignored, and the previous value is kept and
            // saved.
            SetComPortAutodetect(cmbAutodetect);

            LogView.Properties.Settings.Default.Save();

            // The Bluetooth frame is sent for the port chosen on close, just as FixCOMPort does.
            if (cmbComPortAutodetect.Text.ToLower().Contains(strBluetooth))
            {
                EnableBluetoothDevice(cmbAutodetect);
            }
        }
        #endregion
    }

}
