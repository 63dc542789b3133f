using Keystone.Protocol.Apl;
using Keystone.Protocol.Dll;
using Keystone.Utilities.Log;
using System;

namespace Keystone
{
    /// <summary>
    /// Base wrapper that owns one KMP communication object per instance; every public call in
    /// derived classes goes through the serial port held here.
    /// </summary>
    public class KeystoneBase
    {
        protected KmpCommunication _kmpCommunication;

        public KeystoneBase(string comPort, int BaudRate, uint Retries, int timeout, Func<Type, ILog> logtype = null)
        {

            // The log factory is global, so passing one here changes logging for every instance in
            // the process, not just this one.
            if (logtype != null)
                LogManager.GetLog = logtype;

            // The constructor only builds the communication object; the port stays closed until
            // Open is called.
            _kmpCommunication = KmpCommunicationFactory.GetKmpCommunication(comPort, timeout, Retries, BaudRate);
        }

        /// <summary>
        /// Property set/get the timeout setting for the serial port
        /// </summary>
        public int Timeout { get { return _kmpCommunication.Timeout; } set { _kmpCommunication.Timeout = value; } }

        /// <summary>
        /// Method for setting the basic address. If the call fails then a KeystoneException is thrown.
        /// </summary>
        /// <param name="addr">Basic address to set.</param>
        public void SetBasicAddress(byte addr)
        {
            // A false return means the address was not changed because communication is busy; it
            // is turned into an exception so callers cannot ignore it.
            if (!_kmpCommunication.SetBasicAddress(addr))
                throw new KeystoneException("Could not change basic address as work is in progress");
        }
        /// <summary>
        /// Method for setting the extended address. If the call fails then a KeystoneException is thrown.
        /// </summary>
        /// <param name="dest">Destination address to set.</param>
        /// <param name="source">Source address to set.</param>
        public void SetExtendedAddress(UInt16 dest, UInt16 source, ExtendedRevision rev)
        {
            if (!_kmpCommunication.SetExtendedAddress(dest, source, rev))
                throw new KeystoneException("Could not change extended address as work is in progress");
        }
        /// <summary>
        /// Method for setting the BaudRate.
        /// </summary>
        /// <param name="BaudRate">Baudrate to set.</param>
        public void SetBaudRate(int BaudRate)
        {
                // Takes effect on the next open if the port is already open only as far as the
                // serial settings allow; callers normally close first.
                _kmpCommunication.SerialSettings.Baud = BaudRate;
        }
        /// <summary>
        /// If the serial port is open then the method closes it and releases the resource.
        /// </summary>
        public void Close()
        {
            // Closing an already closed port is a no-op, so Close can be called repeatedly,
            // including after an error.
            if (_kmpCommunication.SerialSettings.IsOpen)
                _kmpCommunication.SerialSettings.Close();
        }
        /// <summary>
        /// Method returns the current serial setting COM port.
        /// </summary>
        /// <returns></returns>
        public string GetComPort()
        {
            return _kmpCommunication.SerialSettings.PortName;
        }
        /// <summary>
        /// If the serial port is closed then the method opens it. I.e. takes the resource in use.
        /// </summary>
        public void Open()
        {
            // Opening twice is a no-op, which lets nested calls each call Open without failing.
            if (!_kmpCommunication.SerialSettings.IsOpen)
                _kmpCommunication.SerialSettings.Open();
        }
        /// <summary>
        /// Non-throwing variant: returns false and puts the exception message in ErrorMessage
        /// instead of throwing.
        /// </summary>
        public bool Open(out String ErrorMessage)
        {
            ErrorMessage = "";
            try
            {
                Open();
            }
            catch (Exception ex)
            {
                ErrorMessage = ErrorMessage + ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Non-throwing variant of Close; ErrorMessage stays empty on success.
        /// </summary>
        public bool Close(out String ErrorMessage)
        {
            ErrorMessage = "";
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                ErrorMessage = ErrorMessage + ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method sets the comPort string used for serial port.
        /// Also needed to set BaudRate if the module has non standard BaudRate.
        /// </summary>
        /// <param name="comPort">COM port kmp will open.</param>
        /// 
        public void SetComPort(string comPort)
        {
            _kmpCommunication.SerialSettings.PortName = comPort;
        }

        public void SetComPort(string comPort, int BaudRate)
        {
            _kmpCommunication.SerialSettings.PortName = comPort;
            _kmpCommunication.SerialSettings.Baud = BaudRate;
        }

        /// <summary>
        /// Keeps the current baud rate, so only the port name changes.
        /// </summary>
        public virtual bool SetComPort(string comPort, out String ErrorMessage)
        {
            return SetComPort(comPort, _kmpCommunication.SerialSettings.Baud, out ErrorMessage);
        }

        /// <summary>
        /// Returns false with the message if the settings reject the port name or baud rate; a port
        /// name set before the baud fails is kept.
        /// </summary>
        public bool SetComPort(string comPort, int BaudRate, out String ErrorMessage)
        {
            ErrorMessage = "";
            try
            {
                _kmpCommunication.SerialSettings.PortName = comPort;
                _kmpCommunication.SerialSettings.Baud = BaudRate;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }
            return true;
        }
    }
}
