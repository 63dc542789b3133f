/*
 * Runs a request-and-reply exchange with a meter over a serial port. A command frame is written,
 * and the calling thread then polls every 10 ms. Meanwhile the port's DataReceived handler passes
 * each incoming byte to OnRxChar, which sets the start, stop and ACK flags and collects reply
 * bytes in a shared buffer. Two one-shot timers bound the waits: one for the reply's start byte or
 * the ACK, one for the quiet gap between reply bytes. get_data and send_data repeat the whole
 * write-and-wait up to the retry count. Flags, buffer and timers belong to the instance, so two
 * exchanges on one instance must not overlap.
 */
namespace Mideno.PRIVITIA.Protocol
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Diagnostics;
    using System.Timers;

    /// <summary>
    /// Sends commands to a meter and waits for the response.
    /// If no response arrives within the timeout, the command is retried.
    /// </summary>
    public class KMPCommands
    {
        /// <summary>
        /// Created by SetComPort; every constructor calls SetComPort first, so the port object
        /// exists before any open, write or DataReceived event.
        /// </summary>
        private SerialPort              m_objSerialPort;
        /// <summary>
        /// Set by OnRxChar when an RXStart byte arrives; get_data clears it before each attempt and
        /// reads it to tell a silent meter from a reply.
        /// </summary>
        private bool                    m_blnStart;
        /// <summary>
        /// Set by OnRxChar on StopByte and cleared again by any later RXStart, so it only stays
        /// true once the most recent reply has been closed.
        /// </summary>
        private bool                    m_blnStop;
        /// <summary>
        /// Set by OnRxChar when an ACK byte arrives; send_data clears it before each write and
        /// waits for it.
        /// </summary>
        private bool                    m_blnAck;

        /// <summary>
        /// Gates the DataReceived handler; nothing in this class sets it to false, so incoming
        /// bytes are always processed here.
        /// </summary>
        private bool                    m_ReceiveDate=true;


        /// <summary>
        /// Number of write-and-wait attempts per exchange, not extra retries: with 4, the command
        /// is sent at most four times.
        /// </summary>
        private int                     m_intRetries=4;

        /// <summary>
        /// Holds the current reply, from its RXStart byte through StopByte; get_data returns this
        /// same list, so the next exchange's Clear empties what an earlier caller received.
        /// </summary>
        private List<byte>              m_arrCommBuffer;
        /// <summary>
        /// One-shot timer bounding the wait for StopByte; OnRxChar resets its interval on every
        /// stored byte, so it measures silence after the last byte rather than the total reply
        /// time.
        /// </summary>
        private Timer                   m_TimerReadInterval;
        private double                  m_dReadIntervalTimeout;
        /// <summary>
        /// One-shot timer bounding the wait for the first reply byte in get_data and for the ACK in
        /// send_data; polling loops stop when its Elapsed event turns Enabled off.
        /// </summary>
        private Timer                   m_TimerStartByte;
        private double                  m_dStartByteTimeout;
        /// <summary>
        /// Used only to tag retry lines in the debug output so attempts from one call can be told
        /// apart.
        /// </summary>
        private Random                  m_rnd = new Random();
        
        /// <summary>
        /// The setter only stores the name; the existing SerialPort keeps the name it was built
        /// with until SetComPort creates a new one.
        /// </summary>
        public string ComPort { get { return m_ComPort; } set { m_ComPort = value; } }

        /// <summary>
        /// Takes the port name last saved by SetComPort in application settings, with the default
        /// retry count and timeout.
        /// </summary>
        public KMPCommands()
            : this(MC403Communication.Properties.Settings.Default.ComPort)
        {
        }

        /// <param name="comPort"></param>
        public KMPCommands(string comPort)
            : this(comPort, 0, 0)
        {
        }

        /// <summary>
        /// Name of the port currently in use, written by SetComPort and the ComPort setter.
        /// </summary>
        private string m_ComPort="";

        /// <param name="comPort"></param>
        /// <param name="Retries"></param>
        /// <param name="TimeoutInMilliseconds"></param>
        public KMPCommands(string comPort, int Retries, double TimeoutInMilliseconds)
        {
            // Must run first: it builds m_objSerialPort, which every later call relies on. A
            // failure there is swallowed and only leaves the port unset.
            SetComPort(comPort);
            
            m_blnStart = false;
            m_blnStop = false;
            m_blnAck = false;

            m_arrCommBuffer = new List<byte>();
            
            // The read-interval timeout is fixed at 2123 ms; only the start-byte timeout and the
            // retry count can be chosen by the caller.
            m_dReadIntervalTimeout = 2123d;
            // TimeOut returns a timer that is already running, so it is disabled at once; each
            // wait turns it back on.
            m_TimerReadInterval = TimeOut(m_dReadIntervalTimeout);
            m_TimerReadInterval.Enabled = false;

            // A timeout of 0 means use the default, e.g. KMPCommands("COM3") passes 0 and gets
            // 3265 ms.
            m_dStartByteTimeout = TimeoutInMilliseconds == 0 ? 3265d : TimeoutInMilliseconds;
            m_TimerStartByte = TimeOut(m_dStartByteTimeout);
            m_TimerStartByte.Enabled = false;

            // A retry count of 0 means use the default of 4 attempts.
            m_intRetries = Retries == 0 ? 4 : Retries;


            // Turns PackIt off in the in-memory settings on every construction; it is not saved
            // here, so the stored value changes only through SetPackItEnabled.
            MC403Communication.Properties.Settings.Default.PackItEnabled = false;
        }

        /// <summary>
        /// Passes every received byte to OnRxChar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_objSerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // When this is false, bytes are left unread in the port's input buffer.
            if (m_ReceiveDate)
            {
                byte RxChar = 0;
                SerialPort sp = (SerialPort)sender;
                try
                {
                    // Drains every byte available when the event fires, because one event may
                    // cover several bytes and no further event is raised for bytes already
                    // waiting.
                    while (sp.BytesToRead != 0)
                    {
                        RxChar = (byte)sp.ReadByte();

                        // Each byte is handled on the event's thread, which is not the thread
                        // polling in get_data or send_data; the two communicate only through the
                        // flags, the buffer and the timers.
                        OnRxChar(RxChar);
                    }
                }
                catch (InvalidOperationException)
                {
                    // The port was closed while bytes were still arriving (a late reply after the
                    // exchange ended). They are dropped; thrown here, it would end the process.
                }
            }
        }
        

        /// <param name="comPort"></param>
        /// <returns></returns>
        public bool SetComPort(string comPort)
        {
            // Defaults to 1200 baud.
            return SetComPort(comPort, 1200);
        }

        /// <param name="comPort"></param>
        /// <param name="BaudRate"></param>
        /// <returns></returns>
        public bool SetComPort(string comPort, int BaudRate)
        {
            // Any failure, for example an invalid port name, is reported by returning false
            // instead of throwing.
            try
            {
                this.m_ComPort = comPort;

                // Saving the name makes the parameterless constructor reuse this port the next
                // time the program starts.
                MC403Communication.Properties.Settings.Default.ComPort = comPort;
                MC403Communication.Properties.Settings.Default.Save();
            
                // Framing is 8 data bits, no parity and two stop bits. The port is only created
                // here, and opening it is left to Open or HandlePortOpen.
                m_objSerialPort = new SerialPort(m_ComPort, BaudRate, Parity.None, 8, StopBits.Two);  
                // DTR is raised whenever the port is open (see OpenPort).
                m_objSerialPort.DataReceived += new SerialDataReceivedEventHandler(this.m_objSerialPort_DataReceived);
            
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <param name="comPort"></param>
        /// <param name="BaudRate"></param>
        /// <param name="Retries"></param>
        /// <param name="TimeoutInMilliseconds"></param>
        /// <returns></returns>
        public bool SetComPort(string comPort, int BaudRate, int Retries, double TimeoutInMilliseconds)
        {
            bool blnResult;
            try
            {
                // The timers are rebuilt even when the port could not be created; the returned
                // value still reports that failure.
                blnResult = SetComPort(comPort, BaudRate);
                
                m_dStartByteTimeout = TimeoutInMilliseconds == 0 ? 3265d : TimeoutInMilliseconds;
                // Replaces the start-byte timer, so new settings take effect on the next exchange.
                // Same defaults as the constructor: 0 gives 3265 ms and, below, 4 attempts.
                m_TimerStartByte = TimeOut(m_dStartByteTimeout);
                m_TimerStartByte.Enabled = false;

                m_intRetries = Retries == 0 ? 4 : Retries;


                m_dReadIntervalTimeout = 2123d;
                m_TimerReadInterval = TimeOut(m_dReadIntervalTimeout);
                m_TimerReadInterval.Enabled = false;
            }
            catch
            {
                return false;
            }


            return blnResult;
        }

        /// <returns></returns>
        public string GetComPort()
        {
            // Reads the saved setting, which can differ from the ComPort property if the setter
            // was used without SetComPort.
            return MC403Communication.Properties.Settings.Default.ComPort;
        }

        /// <param name="PackItEnabled"></param>
        public void SetPackItEnabled(bool PackItEnabled)
        {
            // Stored and saved in application settings; the flag is only read through
            // GetPackItEnabled in this class.
            MC403Communication.Properties.Settings.Default.PackItEnabled = PackItEnabled;
            MC403Communication.Properties.Settings.Default.Save();
        }

        /// <returns></returns>
        public bool GetPackItEnabled()
        {
            return MC403Communication.Properties.Settings.Default.PackItEnabled;
        }

        /// <param name="PackItFilePath"></param>
        public void SetPackItFilePath(string PackItFilePath)
        {
            MC403Communication.Properties.Settings.Default.PackItFilePath = PackItFilePath;
            MC403Communication.Properties.Settings.Default.Save();
        }

        /// <returns></returns>
        public string GetPackItFilePath()
        {
            return MC403Communication.Properties.Settings.Default.PackItFilePath;
        }

        public void Open()
        {
            try
            {
                // Exceptions from opening the port reach the caller unchanged.
                OpenPort();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <param name="ErrorMessage"></param>
        public bool Open(out string ErrorMessage)
        {
            try
            {
                // Set before opening so the out parameter has a value on success as well.
                ErrorMessage = "";
                OpenPort();
                return true;
            }
            catch (Exception ex)
            {
                // On failure the exception text is returned and the method returns false.
                ErrorMessage = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Opens the port, then raises DTR. A pseudo-terminal (the stand-in meter's line on Linux) has
        /// no DTR line and refuses it with an IOException; such a port is used without DTR.
        /// </summary>
        private void OpenPort()
        {
            m_objSerialPort.Open();
            try
            {
                m_objSerialPort.DtrEnable = true;
            }
            catch (System.IO.IOException)
            {
            }
        }

        public void Close()
        {
            // Closing while bytes are still arriving makes the DataReceived handler hit an
            // InvalidOperationException, which it catches.
            m_objSerialPort.Close();
        }

        public bool Online
        {
            get
            {
                // Reflects the real port state, so a port closed elsewhere is seen as offline.
                return m_objSerialPort.IsOpen;
            }
        }

        /// <param name="PortOpened"></param>
        protected void HandlePortOpen(out bool PortOpened)
        {
            try
            {
                PortOpened = false;
                if (!this.Online)
                {
                    Open();
                    PortOpened = true;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <param name="PortOpened"></param>
        /// <param name="ErrorMessage"></param>
        protected bool HandlePortOpen(out bool PortOpened, out string ErrorMessage)
        {
            ErrorMessage = "";
            PortOpened = false;

            if (!this.Online)
            {
                // The message from Open is replaced by a generic one carrying this object's name,
                // so the original exception text is not returned.
                PortOpened = this.Open(out ErrorMessage);

                if (!PortOpened)
                {
                    ErrorMessage = this.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + " Open Failed!";
                    return false;
                }
            }

            return true;
        }

        /// <param name="PortOpened"></param>
        protected void HandlePortClose(bool PortOpened)
        {
            // Both checks are needed: a port that was already open before the exchange stays open,
            // and an already closed port is not closed twice.
            if (PortOpened && this.Online)
                this.Close();
        }

        /// <summary>
        /// Raised through OnStatus; nothing in this class calls OnStatus, so derived classes decide
        /// when to report.
        /// </summary>
        public event StatusEventHandler Status;

        /// <param name="e"></param>
        protected virtual void OnStatus(StatusEventArgs e)
        {
            // Subscribers run on the caller's thread; with none attached the call does nothing.
            if (Status != null)
                Status(this, e);
        }


        /// <param name="arrCommBuffer"></param>
        /// <returns></returns>
        protected List<byte> get_data(List<byte> arrCommBuffer)
        {
            int RandonNumber = 0;
            try
            {
                for (int i = 1; i <= m_intRetries; i++)
                {
                    if (i > 1)
                    {
                        RandonNumber = this.m_rnd.Next();
                        Debug.WriteLine("get_data (" + RandonNumber.ToString() + ") - number of retries = " + i.ToString());
                    }

                    // Flags and buffer are reset before writing so that no byte from an earlier
                    // attempt or exchange counts as this reply.
                    m_blnStart = false;
                    m_blnStop = false;
                    m_arrCommBuffer.Clear();
                    m_objSerialPort.Write(arrCommBuffer.ToArray(), 0, arrCommBuffer.Count);
                    // The timer starts after Write returns, so the time spent sending the frame
                    // does not count against the wait.
                    m_TimerStartByte.Enabled = true;

                    // The timer's Elapsed event disables it because AutoReset is false; that is
                    // what ends this loop on timeout.
                    while (m_TimerStartByte.Enabled && !m_blnStart)
                        System.Threading.Thread.Sleep(10);

                    m_TimerStartByte.Enabled = false;

                    // No start byte: the whole command is sent again on the next attempt.
                    if (!m_blnStart)
                        continue;
                    else
                    {
                        // Started only after the start byte is seen. OnRxChar resets its interval
                        // on each further byte, so a slow but steady reply is not cut off.
                        m_TimerReadInterval.Enabled = true;
                        while (m_TimerReadInterval.Enabled && !m_blnStop)
                            System.Threading.Thread.Sleep(10);

                        m_TimerReadInterval.Enabled = false;

                        // The reply began but did not finish within the quiet gap, so the command
                        // is resent and the partial reply is discarded.
                        if (!m_blnStop)
                            continue;

                        break;
                    }
                }

                // Both flags are checked after the loop because running out of attempts and
                // breaking on success both leave it the same way.
                if (m_blnStart && m_blnStop)
                {
                    // The list returned is m_arrCommBuffer itself, beginning with RXStart and
                    // ending with StopByte.
                    if (m_arrCommBuffer.Count > 0)
                        return m_arrCommBuffer;
                    else
                        throw new TimeoutException("KMPCommand_get_data_EmptyResponse");
                }
                else
                    throw new TimeoutException("KMPCommand_get_data_NoMeterResponse");
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <param name="arrCommBuffer"></param>
        /// <param name="ErrorMessage"></param>
        /// <returns></returns>
        protected List<byte> get_data(List<byte> arrCommBuffer, out string ErrorMessage)
        {
            ErrorMessage = "";

            int RandonNumber = 0;
            try
            {
                for (int i = 1; i <= m_intRetries; i++)
                {
                    if (i > 1)
                    {
                        RandonNumber = this.m_rnd.Next();
                        Debug.WriteLine("get_data (" + RandonNumber.ToString() + ") - number of retries = " + i.ToString());
                    }

                    m_blnStart = false;
                    m_blnStop = false;
                    m_arrCommBuffer.Clear();
                    m_objSerialPort.Write(arrCommBuffer.ToArray(), 0, arrCommBuffer.Count);
                    m_TimerStartByte.Enabled = true;

                    while (m_TimerStartByte.Enabled && !m_blnStart)
                        System.Threading.Thread.Sleep(10);

                    m_TimerStartByte.Enabled = false;

                    // The message is overwritten on each failed attempt and cleared on success
                    // below, so earlier attempts leave no trace.
                    if (!m_blnStart)
                        ErrorMessage = this.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + " Start Byte Timeout(" + i.ToString() + ". Retry)";
                    else
                    {
                        m_TimerReadInterval.Enabled = true;
                        while (m_TimerReadInterval.Enabled && !m_blnStop)
                            System.Threading.Thread.Sleep(10);

                        m_TimerReadInterval.Enabled = false;

                        if (!m_blnStop)
                            ErrorMessage = this.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + " Read Interval Timeout(" + i.ToString() + ". Retry)";
                        else
                            break;
                    }
                }

                if (m_blnStart && m_blnStop)
                {
                    // Clears any message left by an earlier failed attempt that a later one
                    // recovered from.
                    ErrorMessage = "";

                    return m_arrCommBuffer;
                }
            }
            catch (Exception ex)
            {
                // Covers exceptions from Write as well, such as a port that is not open.
                ErrorMessage = this.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + " get_data() Throw an Exception\n";
                ErrorMessage += ex.Message;
            }

            return null;
        }




        /// <summary>
        /// Appends the label and then the frame as two-digit uppercase hex, e.g. bytes 0x80, 0x0A
        /// give "800A". PadLeft keeps single-digit values two characters wide. The file is opened
        /// in append mode, and any I/O exception propagates to the caller.
        /// </summary>
        public bool WriteToFile(List<byte> arrCommandBuffer, string strInfo)
        {

            using (System.IO.StreamWriter objFile = new System.IO.StreamWriter("c:\\test\\Commands.txt", true))
            {
                objFile.WriteLine(strInfo);

                foreach (byte b in arrCommandBuffer)
                    objFile.Write(b.ToString("X").PadLeft(2, '0'));

                objFile.WriteLine("\n");
            }

            return true;
        }

        /// <param name="arrCommBuffer"></param>
        protected void send_data(List<byte> arrCommBuffer)
        {
            int RandonNumber = 0;
            try
            {
                // Logging happens once before the first attempt, so retries are not written to the
                // file again.
                WriteToFile(arrCommBuffer, "KMPCommand:");


                for (int i = 1; i <= this.m_intRetries; i++)
                {
                    if (i > 1)
                    {
                        RandonNumber = this.m_rnd.Next();
                        Debug.WriteLine("send_data (" + RandonNumber.ToString() + ") - number of retries = " + i.ToString());
                    }

                    // Cleared before each write so that an ACK from an earlier command is not
                    // taken as the answer to this one.
                    m_blnAck = false;
                    m_objSerialPort.Write(arrCommBuffer.ToArray(), 0, arrCommBuffer.Count);
                    m_TimerStartByte.Enabled = true;

                    // Only the start-byte timer is used here; the read-interval timer plays no
                    // part in waiting for an ACK.
                    while (m_TimerStartByte.Enabled && !m_blnAck)
                        System.Threading.Thread.Sleep(10);

                    m_TimerStartByte.Enabled = false;

                    if (m_blnAck)
                        break;
                }

                if(!m_blnAck)
                    throw new TimeoutException("KMPCommand_send_data_NoMeterResponse");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <param name="arrCommBuffer"></param>
        /// <param name="ErrorMessage"></param>
        protected bool send_data(List<byte> arrCommBuffer,out string ErrorMessage)
        {
            bool Status = true;
            ErrorMessage = "";

            int RandonNumber = 0;
            try
            {
                WriteToFile(arrCommBuffer, "KMPCommand:");


                for (int i = 1; i <= this.m_intRetries; i++)
                {
                    if (i > 1)
                    {
                        RandonNumber = this.m_rnd.Next();
                        Debug.WriteLine("send_data (" + RandonNumber.ToString() + ") - number of retries = " + i.ToString());
                    }

                    m_blnAck = false;
                    m_objSerialPort.Write(arrCommBuffer.ToArray(), 0, arrCommBuffer.Count);
                    m_TimerStartByte.Enabled = true;

                    while (m_TimerStartByte.Enabled && !m_blnAck)
                        System.Threading.Thread.Sleep(10);

                    m_TimerStartByte.Enabled = false;

                    if (m_blnAck)
                        break;
                }

                if (!m_blnAck) 
                    throw new TimeoutException("KMPCommand_send_data_NoMeterResponse");
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Status = false;
            }

            return Status;
        }

        /// <param name="arrCommBuffer"></param>
        /// <param name="DelayAfterAck"></param>
        /// <param name="ErrorMessage"></param>
        protected bool send_data(List<byte> arrCommBuffer, double DelayAfterAck,out string ErrorMessage)
        {
            // The delay only runs after an acknowledged send; on failure the result and message
            // come straight back.
            bool Status = send_data(arrCommBuffer, out ErrorMessage);

            if (Status)
            {
                if (DelayAfterAck > 0)
                {
                    // A one-shot timer polled every 10 ms, so the wait lasts about DelayAfterAck
                    // ms, e.g. 500 gives roughly half a second, rounded up to the next poll.
                    Timer objTimer = new Timer(DelayAfterAck);
                    objTimer.AutoReset = false;
                    objTimer.Enabled = true;

                    while (objTimer.Enabled)
                        System.Threading.Thread.Sleep(10);
                }
            }

            return Status;
        }

        /// <param name="arrCommBuffer"></param>
        /// <param name="DelayAfterAck"></param>
        protected void send_data(List<byte> arrCommBuffer, double DelayAfterAck)
        {	
            try
            {	
                // Any timeout from the send propagates, so the delay is skipped when no ACK
                // arrived.
                send_data(arrCommBuffer);
                if(DelayAfterAck > 0)
                {
                    Timer objTimer = new Timer(DelayAfterAck);
                    objTimer.AutoReset = false;
                    objTimer.Enabled = true;

                    while (objTimer.Enabled)
                        System.Threading.Thread.Sleep(10);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the data field as password, start address, byte count and values, in that order,
        /// then wraps it in a frame from TXStart to StopByte. The count is sent as given and is not
        /// compared with the number of values. Success means only that the meter sent ACK; no reply
        /// data is read.
        /// </summary>
        protected void write_eeprom(byte bytDestinationAddress, ushort shoPassword, ushort shoStartAddress, byte bytNumberOfBytes, List<byte> arrEepromValues)
        {
            try
            {
                List<byte> arrData = new List<byte>();
                arrData.AddRange(Meter_Conversion.ToByteArray(shoPassword, true));
                arrData.AddRange(Meter_Conversion.ToByteArray(shoStartAddress, true));
                arrData.Add(bytNumberOfBytes);
                arrData.AddRange(arrEepromValues);

                KMPDataFrame objKMPDataFrame = new KMPDataFrame(
                    KMPControlCharacters.TXStart,
                    bytDestinationAddress,
                    (byte)ActionCode.WriteEEPROM,
                    arrData,
                    KMPControlCharacters.StopByte);

                // The finished frame comes from KMPDataFrame, which builds it from the start byte,
                // address, action code, data and stop byte.
                List<byte> arrCommBuffer = objKMPDataFrame.GetCommBuffer();

                // Throws TimeoutException when every attempt goes unacknowledged.
                send_data(arrCommBuffer);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Requests bytNumberOfBytes bytes starting at shoStartAddress, parses the reply frame and
        /// stores its data in arrEeprom. arrEeprom is replaced only on success, so it keeps its old
        /// contents when a timeout or CRC failure throws.
        /// </summary>
        protected void read_eeprom(byte bytDestinationAddress, ushort shoStartAddress, byte bytNumberOfBytes, ref List<byte> arrEeprom)
        {
            try
            {
                List<byte> arrData = new List<byte>();
                arrData.AddRange(Meter_Conversion.ToByteArray(shoStartAddress, true));
                arrData.Add(bytNumberOfBytes);
                KMPDataFrame objKMPDataFrame = new KMPDataFrame(
                    KMPControlCharacters.TXStart,
                    bytDestinationAddress,
                    (byte)ActionCode.ReadEEPROM,
                    arrData,
                    KMPControlCharacters.StopByte);

                List<byte> arrCommBuffer = objKMPDataFrame.GetCommBuffer();

                // The reply list is the shared receive buffer, so it is parsed right away, before
                // any other exchange can clear it.
                List<byte> ansBuffer = get_data(arrCommBuffer);

                KMPDataFrame objReplayDataFrame = new KMPDataFrame(ansBuffer);

                // A frame that fails its CRC check is rejected instead of being returned as EEPROM
                // contents.
                if (!objReplayDataFrame.CRC)
                    throw new Exception("KMPCommand_read_eeprom_CRCError");

                arrEeprom = objReplayDataFrame.Data;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <param name="dTimeout"></param>
        /// <returns></returns>
        public System.Timers.Timer TimeOut(double dTimeout)
        {
            // AutoReset is false, so the timer fires once and then reports Enabled as false. The
            // polling loops depend on this.
            System.Timers.Timer objTimer = new System.Timers.Timer(dTimeout);
            objTimer.AutoReset = false;
            // The timer starts running at once; callers that only want to prepare it disable it
            // immediately.
            objTimer.Enabled = true;
            return objTimer;
        }

        /// <param name="ch"></param>
        protected void OnRxChar(byte ch)
        {
            if (ch == KMPControlCharacters.RXStart)
            {
                if (!m_blnStart)
                {
                    m_blnStart = true;
                }
                // A second RXStart discards whatever was collected before it, so the buffer always
                // holds the most recent reply from its start byte on.
                m_arrCommBuffer.Clear();
                m_blnStop = false;
            }


            // No length or checksum is checked here; the first StopByte after RXStart is taken as
            // the end of the reply, and CRC checking is left to the caller.
            if (ch == KMPControlCharacters.StopByte)
                m_blnStop = true;

            if (ch == KMPControlCharacters.ACK)
            {
                // Any ACK byte counts, including one received while a data reply is expected.
                m_blnAck = true;
            }
            else
            {
                m_arrCommBuffer.Add(ch);
                // Setting Interval on a running System.Timers.Timer restarts its countdown, so the
                // 2123 ms read window is measured from the last byte stored.
                m_TimerReadInterval.Interval = m_dReadIntervalTimeout;
            }
        }
    }

    /// <summary>
    /// Carries a job name and an integer status through the Status event.
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        private string m_strJobName;
        private int m_intJobStatus;


        public string JobName
        {
            get
            {
                return m_strJobName;
            }
            set
            {
                m_strJobName = value;
            }
        }

        public int JobStatus
        {
            get
            {
                return m_intJobStatus;
            }
            set
            {
                m_intJobStatus = value;
            }
        }        
    }

    /// <summary>
    /// Holds the framing bytes as static fields rather than constants, so a change at run time also
    /// changes what OnRxChar and the frame builders use from then on. TXStart begins outgoing
    /// frames, RXStart begins replies, and StopByte ends both.
    /// </summary>
    public class KMPControlCharacters
    {
        public KMPControlCharacters()
        { }

        /// <summary>
        /// TX Start byte
        /// </summary>
        public static byte TXStart = 0x80;

        /// <summary>
        /// RX Start byte
        /// </summary>
        public static byte RXStart = 0x40;

        /// <summary>
        /// Stop Byte
        /// </summary>
        public static byte StopByte = 13;

        /// <summary>
        /// ACK Byte
        /// </summary>
        public static byte ACK = 6;

        /// <summary>
        /// Stuff Byte
        /// </summary>
        public static byte Stuff = 27;        
    }

    /// <summary>
    /// Signature used by the Status event of KMPCommands.
    /// </summary>
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);
}
