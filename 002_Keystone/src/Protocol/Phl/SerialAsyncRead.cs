using System;
using System.IO;
using System.IO.Ports;

namespace Keystone.Protocol.Phl
{
    /// <summary>
    /// A serial port as media: received bytes are collected in a ring buffer of the given capacity
    /// and announced through SerialDataReceived. The constructor does not open the port.
    /// </summary>
    public class SerialAsyncRead : ISerialMedia, IPhysicalMedia
    {
        private readonly SerialPort _port;
        private readonly object _lock = new object();

        public SerialAsyncRead(SerialPort port, int bufferSize)
        {
            _port = port;
            SerialInputBuffer = new CircularBuffer<byte>(bufferSize);
            _port.DataReceived += PortDataReceived;
        }

        public event Action<IOException> SerialError;
        public event Action SerialDataReceived;

        public ICircularBuffer<byte> SerialInputBuffer { get; private set; }

        public int Baud
        {
            get { return _port.BaudRate; }
            set { _port.BaudRate = value; }
        }

        public Parity Parity
        {
            get { return _port.Parity; }
            set { _port.Parity = value; }
        }

        public StopBits StopBits
        {
            get { return _port.StopBits; }
            set { _port.StopBits = value; }
        }

        public int DataBits
        {
            get { return _port.DataBits; }
            set { _port.DataBits = value; }
        }

        public string PortName
        {
            get { return _port.PortName; }
            set { _port.PortName = value; }
        }

        public bool IsOpen
        {
            get { return _port.IsOpen; }
        }

        public void Open()
        {
            lock (_lock)
                SerialInputBuffer.Clear();
            _port.Open();
        }

        public void Close()
        {
            _port.Close();
        }

        public void Write(byte[] data, int offset, int lenght)
        {
            _port.Write(data, offset, lenght);
        }

        /// <summary>
        /// Reads what the port holds into the buffer and lets the reader take it, one event at a time.
        /// </summary>
        private void PortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock (_lock)
            {
                try
                {
                    if (!_port.IsOpen)
                        return;
                    byte[] data = new byte[_port.BytesToRead];
                    int count = _port.Read(data, 0, data.Length);
                    for (int i = 0; i < count; i++)
                        SerialInputBuffer.Add(data[i]);
                }
                catch (IOException ex)
                {
                    if (SerialError != null) SerialError(ex);
                    return;
                }
                catch (InvalidOperationException)
                {
                    // The port was closed while the event was on its way.
                    return;
                }
                if (SerialDataReceived != null) SerialDataReceived();
            }
        }
    }
}
