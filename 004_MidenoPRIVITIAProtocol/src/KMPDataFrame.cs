namespace Mideno.PRIVITIA.Protocol
{
    using System.Collections.Generic;

    /// <summary>
    /// One basic KMP frame: start | stuff(address CID data CRChi CRClo) | stop.
    /// The CRC is CRC-16 CCITT (poly 0x1021, init 0) over address..data, big-endian.
    /// Stuffing turns 0x80, 0x40, 0x0D, 0x06 and 0x1B into 0x1B, b XOR 0xFF.
    /// </summary>
    public class KMPDataFrame
    {
        private byte m_bytStart;
        private byte m_bytDestinationAddress;
        private byte m_bytCID;
        private List<byte> m_arrData;
        private byte m_bytStop;
        private bool m_blnCRC;

        /// <summary>
        /// A request frame.
        /// </summary>
        public KMPDataFrame(byte bytStart, byte bytDestinationAddress, byte bytCID, List<byte> arrData, byte bytStop)
        {
            m_bytStart = bytStart;
            m_bytDestinationAddress = bytDestinationAddress;
            m_bytCID = bytCID;
            m_arrData = new List<byte>(arrData);
            m_bytStop = bytStop;
            m_blnCRC = true;
        }

        /// <summary>
        /// A reply frame from the receive buffer: start byte, stuffed body, stop byte. The buffer is
        /// copied, so it may be reused afterwards. CRC is true only when the body is long enough and
        /// its CRC checks.
        /// </summary>
        public KMPDataFrame(List<byte> arrRxBuffer)
        {
            // get_data hands over its live receive buffer, which the next received start byte clears.
            arrRxBuffer = new List<byte>(arrRxBuffer);
            m_arrData = new List<byte>();
            m_bytStart = arrRxBuffer[0];
            m_bytStop = KMPControlCharacters.StopByte;

            // Unstuff everything between the start byte and the stop byte.
            List<byte> arrBody = new List<byte>();
            for (int i = 1; i < arrRxBuffer.Count && arrRxBuffer[i] != KMPControlCharacters.StopByte; i++)
            {
                if (arrRxBuffer[i] == KMPControlCharacters.Stuff && i + 1 < arrRxBuffer.Count)
                    arrBody.Add((byte)(arrRxBuffer[++i] ^ 0xFF));
                else
                    arrBody.Add(arrRxBuffer[i]);
            }

            // address, CID and the two CRC bytes at least
            if (arrBody.Count < 4)
            {
                m_blnCRC = false;
                return;
            }

            m_bytDestinationAddress = arrBody[0];
            m_bytCID = arrBody[1];
            m_arrData = arrBody.GetRange(2, arrBody.Count - 4);

            // The CRC over the data followed by its own big-endian CRC is 0.
            m_blnCRC = CalcCRC(arrBody) == 0;
        }

        public byte CID
        {
            get { return m_bytCID; }
        }

        public List<byte> Data
        {
            get { return m_arrData; }
        }

        public bool CRC
        {
            get { return m_blnCRC; }
        }

        /// <returns>the frame as sent on the line: start, stuffed address..CRC, stop</returns>
        public List<byte> GetCommBuffer()
        {
            List<byte> arrBody = new List<byte>();
            arrBody.Add(m_bytDestinationAddress);
            arrBody.Add(m_bytCID);
            arrBody.AddRange(m_arrData);
            arrBody.AddRange(Meter_Conversion.ToByteArray(CalcCRC(arrBody), true));

            List<byte> arrCommBuffer = new List<byte>();
            arrCommBuffer.Add(m_bytStart);
            foreach (byte b in arrBody)
            {
                if (b == KMPControlCharacters.TXStart || b == KMPControlCharacters.RXStart || b == KMPControlCharacters.StopByte
                    || b == KMPControlCharacters.ACK || b == KMPControlCharacters.Stuff)
                {
                    arrCommBuffer.Add(KMPControlCharacters.Stuff);
                    arrCommBuffer.Add((byte)(b ^ 0xFF));
                }
                else
                    arrCommBuffer.Add(b);
            }
            arrCommBuffer.Add(m_bytStop);

            return arrCommBuffer;
        }

        /// <summary>
        /// CRC-16 CCITT: poly 0x1021, init 0, no reflection, no final XOR.
        /// </summary>
        private static ushort CalcCRC(List<byte> arrBytes)
        {
            ushort shoCRC = 0;
            foreach (byte b in arrBytes)
            {
                shoCRC ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                    shoCRC = (shoCRC & 0x8000) != 0 ? (ushort)((shoCRC << 1) ^ 0x1021) : (ushort)(shoCRC << 1);
            }
            return shoCRC;
        }
    }
}
