using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace LogView.Common
{
    /// <summary>
    /// The "meter details" view shared by all select tasks, and the detection of the meter on the
    /// optical head (KMP GetType on Settings.AutodetectCOMPort).
    /// </summary>
    public partial class FrmMeterType : UserControl
    {
        static FrmMeterType instance = null;

        public static FrmMeterType Instance()
        {
            if (instance == null)
                instance = new FrmMeterType();
            return instance;
        }

        FrmMeterType()
        {
            InitializeComponent();
            LocalizeMe();
        }

        public void LocalizeMe()
        {
            Headline.Content = LogView.Common.Language.Language.Default.MeterDetails;
            lblMeter.Content = LogView.Common.Language.Language.Default.Meter + ":";
            lblMeterType.Content = LogView.Common.Language.Language.Default.MeterType + ":";
            lblSoftwareVersion.Content = LogView.Common.Language.Language.Default.SoftwareVersion + ":";
            lblComPort.Content = "COM:";
        }

        /// <summary>
        /// The major number of the meter's software revision, set by GetMeterType.
        /// </summary>
        public static int Version1 { get; private set; }

        /// <summary>
        /// true after the user chose offline mode: the views show saved data and read nothing from
        /// a meter. A detected meter clears it.
        /// </summary>
        public bool OfflineMode { get; private set; }

        internal void SetOfflineMode()
        {
            OfflineMode = true;
            txtMeter.Content = LogView.Common.Language.Language.Default.OfflineMode;
            txtMeterType.Content = "";
            txtSoftwareVersion.Content = "";
            txtComPort.Content = "";
        }

        //------------------------------------------------
        /// <summary>
        /// KMP type code (the first two bytes of the GetType reply) -> meter view.
        /// </summary>
        static readonly Dictionary<ushort, FrmMeter.enumWindow> MeterTypes = new Dictionary<ushort, FrmMeter.enumWindow>
        {
            { 0x1100, FrmMeter.enumWindow.flowIQ2100 },
            { 0x1101, FrmMeter.enumWindow.flowIQ2100Encoded },
            { 0x1102, FrmMeter.enumWindow.flowIQ2101 },
            { 0x1103, FrmMeter.enumWindow.flowIQ2101WiredMBus },
            { 0x1104, FrmMeter.enumWindow.flowIQ2102 },
            { 0x1105, FrmMeter.enumWindow.flowIQ2103 },
            { 0x1106, FrmMeter.enumWindow.flowIQ3100 },
            { 0x1107, FrmMeter.enumWindow.flowIQ3100WiredMBus },
            { 0x1108, FrmMeter.enumWindow.flowIQ3101 },
            { 0x1109, FrmMeter.enumWindow.flowIQ3101Encoded },
            { 0x110A, FrmMeter.enumWindow.MC21 },
            { 0x3020, FrmMeter.enumWindow.MC302 },
            { 0x4020, FrmMeter.enumWindow.MC402 },
            { 0x5A01, FrmMeter.enumWindow.MC601 },
            { 0x5A02, FrmMeter.enumWindow.MC601plus },
            { 0x5B01, FrmMeter.enumWindow.MC62 },
            { 0x5B02, FrmMeter.enumWindow.MC602 },
            { 0x5B03, FrmMeter.enumWindow.SVM },
            { 0x5B04, FrmMeter.enumWindow.MC6L2 },
            { 0x5B05, FrmMeter.enumWindow.MC6M2 },
            { 0x5C02, FrmMeter.enumWindow.MC603 },
            { 0x8010, FrmMeter.enumWindow.MC801 },
            { 0x6301, FrmMeter.enumWindow.PressureSensor },
            { 0x7F01, FrmMeter.enumWindow.READyGateway },
            { 0x2250, FrmMeter.enumWindow.flowIQ2250 },
            { 0x3250, FrmMeter.enumWindow.flowIQ3250 },
        };

        //------------------------------------------------
        /// <summary>
        /// Identifies the meter on the optical head and returns its view; on failure tells the user
        /// and returns ConnectToMeter. Call on the UI thread.
        /// </summary>
        public FrmMeter.enumWindow GetMeterType()
        {
            ushort typeCode;
            int revision;
            string error;
            if (!ReadType(out typeCode, out revision, out error))
            {
                new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter + "\r\n" + error,
                    LogView.Common.Language.Language.Default.ConnectToMeter).ShowDialog();
                return FrmMeter.enumWindow.ConnectToMeter;
            }

            FrmMeter.enumWindow window;
            if (!MeterTypes.TryGetValue(typeCode, out window))
            {
                new FrmMessageBox(LogView.Common.Language.Language.Default.UnknownMeterType + ": " + typeCode.ToString("X4"),
                    LogView.Common.Language.Language.Default.ConnectToMeter).ShowDialog();
                return FrmMeter.enumWindow.ConnectToMeter;
            }

            OfflineMode = false;
            txtMeter.Content = window.ToString();
            txtMeterType.Content = typeCode.ToString("X4");
            txtSoftwareVersion.Content = (revision >> 8) + "." + (revision & 0xFF);
            txtComPort.Content = Properties.Settings.Default.AutodetectCOMPort;
            return window;
        }

        /// <summary>
        /// Reads the meter's type again to refresh Version1 (any thread). lostConnection: no
        /// answer. Returns the meter's view, ConnectToMeter when it is not known.
        /// </summary>
        public FrmMeter.enumWindow GetMeterType(out bool lostConnection)
        {
            ushort typeCode;
            int revision;
            string error;
            lostConnection = !ReadType(out typeCode, out revision, out error);
            FrmMeter.enumWindow window;
            if (lostConnection || !MeterTypes.TryGetValue(typeCode, out window))
                return FrmMeter.enumWindow.ConnectToMeter;
            return window;
        }

        // GetType reply: type(2) swrev(2), both big-endian; Version1 = swrev's high byte.
        static bool ReadType(out ushort typeCode, out int revision, out string error)
        {
            typeCode = 0;
            revision = 0;
            Keystone.Meters.MC603 meter = null;
            try
            {
                meter = new Keystone.Meters.MC603(Properties.Settings.Default.AutodetectCOMPort, 1200, 2, 1000);
                List<byte> reply;
                string stack;
                if (!meter.GetType(out reply, out error, out stack))
                    return false;
                if (reply == null || reply.Count < 4)
                {
                    error = LogView.Common.Language.Language.Default.UnableToReadData;
                    return false;
                }
                typeCode = (ushort)(reply[0] << 8 | reply[1]);
                revision = reply[2] << 8 | reply[3];
                Version1 = reply[2];
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            finally
            {
                if (meter != null)
                {
                    string closeError;
                    meter.Close(out closeError);
                }
            }
        }
    }
}
