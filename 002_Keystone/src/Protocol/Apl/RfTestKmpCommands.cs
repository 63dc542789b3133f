/*
 * Sends RF test commands through a shared communication channel. Every method puts a 0x00 byte
 * first in the parameters, adds its own arguments big-endian and sends the frame with GetData. An
 * Ack reply is then turned into Ack or Nack according to bit 0x80 of the first reply parameter,
 * while any other status is passed through unchanged. The methods keep no state between calls and
 * need no particular call order.
 */
using Keystone.Utilities.Log;

namespace Keystone.Protocol.Apl
{
    /// <summary>
    /// Implements the Rf Test General KMP commands
    /// </summary>
    public class RfTestKmpCommands
    {
        /// <summary>
        /// Supplied by the constructor and used for every request.
        /// </summary>
        private ICommunication _kmpCommunication;

        private static readonly ILog Logger = LogManager.GetLog(typeof(RfTestKmpCommands));
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="communication"></param>
        public RfTestKmpCommands(ICommunication communication)
        {
            _kmpCommunication = communication;
        }

        /// <summary>
        /// InitCalibrate
        /// </summary>
        /// <returns>Status</returns>
        public Status InitCalibrate()
        {
            AplFrame command = new AplFrame(Command.RfTestInitCalibrate);
            command.AddParameter((byte)0x00);
            AplFrame responce = _kmpCommunication.GetData(command);
            if (responce.Status == Status.Ack)
            {
                // Example: a first reply byte of 0x81 yields Ack and 0x01 yields Nack; the rest of
                // the reply is ignored.
                if ((responce.Parameters[0] & 0x80) == 0x80)
                {
                    return Status.Ack;
                }
                else
                {
                    return Status.Nack;
                }
            }
            // Non-Ack statuses such as Nack or Timeout come back as they are, without reading
            // Parameters.
            return responce.Status;

        }

        /// <summary>
        /// SendCarrier
        /// </summary>
        /// <param name="sym">1 = EOT, 2 = 1, 3 = 0</param>
        /// <param name="txTime">Number of symbols -> timeout is 2 * TxTime + 100ms</param>
        /// <returns>Status</returns>
        public Status SendCarrier(byte sym, ushort txTime)
        {
            AplFrame command = new AplFrame(Command.RfTestSendCarrier);
            command.AddParameter((byte)0x00);
            command.AddParameter(sym);
            // Parameters are 0x00, sym, then txTime as two bytes, high byte first; 300 symbols
            // goes out as 0x01 0x2C.
            command.AddParameter(txTime);
            AplFrame responce = _kmpCommunication.GetData(command);
            if (responce.Status == Status.Ack)
            {
                if ((responce.Parameters[0] & 0x80) == 0x80)
                {
                    return Status.Ack;
                }
                else
                {
                    return Status.Nack;
                }
            }
            return responce.Status;

        }
     
        /// <summary>
        /// SendPulses
        /// </summary>
        /// <param name="txTime">Length in symbols</param>
        /// <returns>Status</returns>
        public Status SendPulses(ushort txTime)
        {
            AplFrame command = new AplFrame(Command.RfTestSendPulses);
            command.AddParameter((byte)0x00);
            // Parameters are 0x00 then txTime, high byte first; the reply is judged by the same
            // 0x80 bit check as the other commands.
            command.AddParameter(txTime);
            AplFrame responce = _kmpCommunication.GetData(command);
            if (responce.Status == Status.Ack)
            {
                if ((responce.Parameters[0] & 0x80) == 0x80)
                {
                    return Status.Ack;
                }
                else
                {
                    return Status.Nack;
                }
            }
            return responce.Status;

        }

        /// <summary>
        /// Power Down Rf
        /// </summary>
        /// <returns></returns>
        public Status PowerDown()
        {
            AplFrame command = new AplFrame(Command.RfTestPowerDown);
            // Only the leading 0x00 is sent; this command takes no further arguments.
            command.AddParameter((byte)0x00);
            AplFrame responce = _kmpCommunication.GetData(command);
            if (responce.Status == Status.Ack)
            {
                if ((responce.Parameters[0] & 0x80) == 0x80)
                {
                    return Status.Ack;
                }
                else
                {
                    return Status.Nack;
                }
            }
            return responce.Status;

        }

        /// <summary>
        /// SendDataPackage
        /// </summary>
        /// <param name="np">0->255 x KMP radio message</param>
        /// <returns></returns>
        public Status SendDataPackage(byte np)
        {
            AplFrame command = new AplFrame(Command.RfTestSendDataPackage);
            command.AddParameter((byte)0x00);
            // np follows the leading 0x00 as a single byte, so 0 to 255 messages can be requested.
            command.AddParameter(np);
            AplFrame responce = _kmpCommunication.GetData(command);
            if (responce.Status == Status.Ack)
            {
                if ((responce.Parameters[0] & 0x80) == 0x80)
                {
                    return Status.Ack;
                }
                else
                {
                    return Status.Nack;
                }
            }
            return responce.Status;
        }


    }
}
