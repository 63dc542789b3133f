/*
 * Sends general KMP requests to a meter through one ICommunication channel. Each public method
 * builds an AplFrame from a command and big-endian parameters, sends it with GetData and returns
 * the reply's Status. Query methods append the reply parameters to a caller-supplied list only on
 * Ack. EEPROM, RAM and register-list methods split the work into chunks of 64 bytes or 10
 * registers, build every frame first, then send them in order and stop at the first non-Ack reply.
 */
using System.Collections.Generic;
using Keystone.Utilities.Log;

namespace Keystone.Protocol.Apl
{
    /// <summary>
    /// Implements the general kmp commands
    /// </summary>
    public class GeneralKmpCommands
    {
        /// <summary>
        /// Assigned only in the constructor; every request in the class goes through it and is
        /// judged by the reply's Status and Parameters.
        /// </summary>
        private ICommunication _kmpCommunication;

        /// <summary>
        /// Shared by all instances; records how many chunks of a chunked transfer were acknowledged
        /// before it stopped.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLog(typeof(GeneralKmpCommands));

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="communication"></param>
        public GeneralKmpCommands(ICommunication communication)
        {
            _kmpCommunication = communication;
        }

        /// <summary>
        /// Get type code.
        /// </summary>
        /// <returns></returns>
        public Status PreAmble()
        {
            // A GetType request serves as the probe; its reply parameters are discarded and only
            // the status is returned.
            AplFrame com = new AplFrame(Command.GetType);
            // Runs the communication layer's preamble before the request goes out; no other method
            // in this class does so.
            _kmpCommunication.PreAmble();
            AplFrame responce = _kmpCommunication.GetData(com);
            return responce.Status;
        }
        /// <summary>
        /// Get type code.
        /// </summary>
        /// <returns></returns>
        public Status GetType(List<byte> Values)
        {
            AplFrame com = new AplFrame(Command.GetType);
            AplFrame responce = _kmpCommunication.GetData(com);
            if (responce.Status == Status.Ack)
            {
                // Parameters are appended, so anything already in Values stays in front; on any
                // non-Ack status Values is left unchanged.
                Values.AddRange(responce.Parameters);
               
            }
            return responce.Status;
        }

        /// <summary>
        /// Get the serial number
        /// </summary>
        /// <returns></returns>
        public Status GetSerialNumber(List<byte> Values)
        {
            AplFrame command = new AplFrame(Command.GetSerialNo);
            AplFrame responce = _kmpCommunication.GetData(command);
            if (responce.Status == Status.Ack)
            {
               
                // Appended only on Ack, as in GetType; Values is untouched on failure.
                Values.AddRange(responce.Parameters);
            }

            return responce.Status;
        }



        /// <summary>
        /// Writes the specified data the eeprom.
        /// </summary>
        /// <param name="password"></param>
        /// <param name="startAddress"></param>
        /// <param name="data"></param>
        public Status WriteEeprom(ushort password, ushort startAddress, List<byte> data)
        {
            /* Max number of values is 64 so we have to split all values above this into
             * mulitple operations.
             */
            int numberOfFrames = (1 + ((data.Count - 1) / 64));
            // Example: 150 bytes gives 1 + 149 / 64 = 3 frames carrying 64, 64 and 22 bytes. Empty
            // data still yields one frame with a count of 0, because (0 - 1) / 64 truncates to 0
            // in C#.
            int bytesLeftToSend = data.Count;

            List<AplFrame> frames = new List<AplFrame>();

            // Each frame is the two-byte password, the two-byte address, a count byte, then the
            // data bytes; multi-byte fields go high byte first.
            for (int i = 0; i < numberOfFrames; ++i)
            {
                AplFrame frame = new AplFrame();
                frame.Command = Command.WriteEeprom;
                frame.AddParameter(password);
                // Chunk i starts at startAddress + i * 64; the ushort cast wraps the sum modulo
                // 65536, so a write near the top of the range continues at low addresses.
                frame.AddParameter((ushort)(startAddress + (i * 64)));
                if (bytesLeftToSend >= 64)
                {
                    frame.AddParameter((byte)64);
                    frame.AddParameter(data.GetRange(i * 64, 64));
                    bytesLeftToSend -= 64;
                }
                else
                {
                    frame.AddParameter((byte)bytesLeftToSend);
                    frame.AddParameter(data.GetRange(i * 64, bytesLeftToSend));
                }



                frames.Add(frame);
            }

            // The frame list is never empty, so this initial value is always replaced by the first
            // reply's status.
            Status rStatus = Status.None;

            for (int i = 0; i < frames.Count; ++i)
            {
                AplFrame responce = _kmpCommunication.GetData(frames[i]);
                rStatus = responce.Status;
                // Stops at the first non-Ack; the chunks before it have already been sent and
                // acknowledged, so the meter may hold a partial update while the failing status is
                // returned.
                if (responce.Status != Status.Ack)
                {
                    // i equals the number of frames acknowledged before the failing one.
                    Logger.Info("Writing Eeprom failed after writing {0} number of frames", i);
                    break;
                }

            }


            return rStatus;
        }

        /// <summary>
        /// Read the specified bytes from the eeprom.
        /// </summary>
        /// <param name="startaddress"></param>
        /// <param name="numberofbytes"></param>
        /// <param name="values">Value(s) read</param>
        public Status ReadEeprom(ushort startaddress, byte numberofbytes, List<byte> values)
        {
            /* Max number of values is 64 so we have to split all values above this into
             * mulitple operations.
             */
            int numberOfFrames = (1 + ((numberofbytes - 1) / 64));

            // numberofbytes is a byte, so at most 255 bytes are read: 1 + 254 / 64 = 4 frames
            // requesting 64, 64, 64 and 63 bytes.
            List<AplFrame> frames = new List<AplFrame>(numberOfFrames);
            for (int i = 0; i < numberOfFrames ; ++i)
            {
                AplFrame frame = new AplFrame(Command.ReadEeprom);
                frame.AddParameter((ushort)(startaddress + (i * 64)));
                // The strict comparison still gives a full 64 for the last chunk: 128 bytes
                // becomes 64 (leaving 64), then 64 through the else branch.
                if (numberofbytes > 64)
                {
                    frame.AddParameter((byte)64);
                    numberofbytes -= 64;
                }
                else
                {
                    frame.AddParameter(numberofbytes);
                }

                frames.Add(frame);
            }

            Status rStatus = Status.None;

            for (int i = 0; i < frames.Count; ++i)
            {
                AplFrame responce = _kmpCommunication.GetData(frames[i]);
                rStatus = responce.Status;
                if (responce.Status != Status.Ack)
                {
                    Logger.Info("Reading Eeprom failed after writing {0} number of frames", i);
                    break;
                }
                // Each acknowledged chunk's reply is appended in order; after a failure values
                // keeps the chunks already read.
                values.AddRange(responce.Parameters);
            }


            return rStatus;

        }

        /// <summary>
        /// Read the specified bytes from RAM.
        /// </summary>
        /// <param name="startaddress"></param>
        /// <param name="numberofbytes"></param>
        /// <param name="values"></param>
        public Status ReadRam(ushort startaddress, byte numberofbytes, List<byte> values)
        {

            // Same chunking as ReadEeprom with the ReadRam command; each frame carries a two-byte
            // address and a count byte.
            int numberOfFrames = (1 + ((numberofbytes - 1) / 64));

            List<AplFrame> frames = new List<AplFrame>(numberOfFrames);
            for (int i = 0; i < numberOfFrames; ++i)
            {
                AplFrame frame = new AplFrame(Command.ReadRam);
                frame.AddParameter((ushort)(startaddress + (i * 64)));
                if (numberofbytes > 64)
                {
                    frame.AddParameter((byte)64);
                    numberofbytes -= 64;
                }
                else
                {
                    frame.AddParameter(numberofbytes);
                }

                frames.Add(frame);
            }

            // Starts as Timeout rather than None, but at least one frame is always sent, so this
            // value is always overwritten.
            Status rStatus = Status.Timeout;

            for (int i = 0; i < frames.Count; ++i)
            {
                AplFrame responce = _kmpCommunication.GetData(frames[i]);
                rStatus = responce.Status;
                if (responce.Status != Status.Ack)
                {
                    Logger.Info("Reading Ram failed after writing {0} number of frames", i);
                    break;
                }
                values.AddRange(responce.Parameters);
            }


            return rStatus;
        }

        /// <summary>
        /// Warm reset of the meter.
        /// </summary>
        public Status Reset(ushort password)
        {
            AplFrame command = new AplFrame(Command.Reset);
            // The password is the only parameter, sent as two bytes, high byte first.
            command.AddParameter(password);
            AplFrame responce = _kmpCommunication.GetData(command);
            return responce.Status;

        }

        /// <summary>
        /// Sets the date and time in the meter
        /// </summary>
        public Status SetClock(uint date, uint time)
        {
            AplFrame command = new AplFrame(Command.SetClock);
            // Both arguments use the uint overload, so each goes out as four bytes, high byte
            // first, date before time.
            command.AddParameter(date);
            command.AddParameter(time);
            AplFrame responce = _kmpCommunication.GetData(command);
            return responce.Status;

        }

        /// <summary>
        /// Write the specified data the eeprom with 32bit address.
        /// </summary>
        /// <param name="password"></param>
        /// <param name="startAddress"></param>
        /// <param name="data"></param>
        public Status WriteEepromExtended(ushort password, int startAddress, List<byte> data)
        {
            // Frame count here is 1 + data.Count / 64; for example, 100 bytes gives 2 frames of 64
            // and 36 bytes.
            int numberOfFrames = (1 + (data.Count / 64));
            int bytesLeftToSend = data.Count;

            List<AplFrame> frames = new List<AplFrame>();

            for (int i = 0; i < numberOfFrames; ++i)
            {
                AplFrame frame = new AplFrame();
                frame.Command = Command.WriteEepromExtended;
                frame.AddParameter(password);
                // The int overload sends the address as four bytes, high byte first, after the two
                // password bytes.
                frame.AddParameter(startAddress + (i * 64));
                if (bytesLeftToSend >= 64)
                {
                    frame.AddParameter((byte)64);
                    frame.AddParameter(data.GetRange(i * 64, 64));
                    bytesLeftToSend -= 64;
                }
                else
                {
                    frame.AddParameter((byte)bytesLeftToSend);
                    frame.AddParameter(data.GetRange(i * 64, bytesLeftToSend));
                }



                frames.Add(frame);
            }

            Status rStatus = Status.Timeout;

            for (int i = 0; i < frames.Count; ++i)
            {
                AplFrame responce = _kmpCommunication.GetData(frames[i]);
                rStatus = responce.Status;
                if (responce.Status != Status.Ack)
                {
                    Logger.Info("Writing Eeprom Extended failed after writing {0} number of frames", i);
                    break;
                }

            }


            return rStatus;
        }

        /// <summary>
        /// Read the specified bytes from the eeprom with 32bit address.
        /// </summary>
        /// <param name="startaddress"></param>
        /// <param name="numberofbytes"></param>
        /// <param name="values">Value(s) read</param>
        public Status ReadEepromExtended(int startaddress, byte numberofbytes, List<byte> values)
        {

            // Example: 100 bytes gives 1 + 100 / 64 = 2 frames requesting 64 and 36 bytes from
            // startaddress and startaddress + 64.
            int numberOfFrames = (1 + (numberofbytes / 64));

            List<AplFrame> frames = new List<AplFrame>(numberOfFrames);
            for (int i = 0; i < numberOfFrames; ++i)
            {
                AplFrame frame = new AplFrame(Command.ReadEepromExtended);
                // Four-byte big-endian address, unlike the two-byte address in ReadEeprom.
                frame.AddParameter(startaddress + (i * 64));
                if (numberofbytes >= 64)
                {
                    frame.AddParameter((byte)64);
                    numberofbytes -= 64;
                }
                else
                {
                    frame.AddParameter(numberofbytes);
                }

                frames.Add(frame);
            }

            Status rStatus = Status.Timeout;

            for (int i = 0; i < frames.Count; ++i)
            {
                AplFrame responce = _kmpCommunication.GetData(frames[i]);
                rStatus = responce.Status;
                if (responce.Status != Status.Ack)
                {
                    Logger.Info("Reading Eeprom Extended failed after writing {0} number of frames", i);
                    break;
                }
                values.AddRange(responce.Parameters);
            }

            return rStatus;
        }
        /// <summary>
        /// Get the internal address of the meter
        /// </summary>
        /// <returns>Internal address</returns>
        public Status GetInternalAdr(List<byte> values)
        {

            AplFrame command = new AplFrame(Command.GetInternalAdr);
            AplFrame responce = _kmpCommunication.GetData(command);
            if (responce.Status == Status.Ack)
            {
                values.AddRange(responce.Parameters);
            }


            return responce.Status;
        }

        /// <summary>
        /// Gets a collection of registers from the meter
        /// </summary>
        /// <param name="registerIds">List of registers to get</param>
        /// <returns>The registers requested</returns>
        public Status GetRegister(List<ushort> registerIds, List<byte> values)
        {
            //The guidelines tells us that we cannot ask for more than 10 registers at the time, so we have to make multiple requests.
            int requests = (1 + ((registerIds.Count - 1) / 10));


            // Example: 23 ids give 1 + 22 / 10 = 3 requests holding 10, 10 and 3 ids; each request
            // is a count byte followed by two bytes per id, high byte first.
            List<AplFrame> frames = new List<AplFrame>();
            int restIds = registerIds.Count;
            for (int i = 0; i < requests; ++i)
            {
                AplFrame frame = new AplFrame(Command.GetRegister);
                if (restIds >= 10)
                {
                    frame.AddParameter((byte)10);
                    frame.AddParameter(registerIds.GetRange(i * 10, 10));
                    restIds -= 10;
                }
                else
                {
                    frame.AddParameter((byte)restIds);
                    frame.AddParameter(registerIds.GetRange(i * 10, restIds));
                }
                frames.Add(frame);
            }

            Status rStatus = Status.Timeout;

            for (int i = 0; i < frames.Count; ++i)
            {

                AplFrame responce = _kmpCommunication.GetData(frames[i]);
                rStatus = responce.Status;
                if (responce.Status != Status.Ack)
                {
                    Logger.Info("Get register failed after requesting {0} number of frames", i);
                    break;
                }
                // Replies are concatenated without separators; this method does not split them
                // back into registers.
                values.AddRange(responce.Parameters);


            }


            return rStatus;

        }

        /// <summary>
        /// Get a single register from the meter
        /// </summary>
        /// <param name="registerId">The id of the register to get.</param>
        /// <returns>The contents of the register.</returns>
        public Status GetRegister(ushort registerId,List<byte> values)
        {

            AplFrame command = new AplFrame(Command.GetRegister);
            // Same layout as one chunk of the list overload: count byte 1, then the two-byte id.
            command.AddParameter((byte)1);
            command.AddParameter(registerId);
            AplFrame responce = _kmpCommunication.GetData(command);
            if (responce.Status == Status.Ack)
            {
                // Appended only on Ack; values is untouched otherwise.
                values.AddRange(responce.Parameters);
            }


            return responce.Status;


        }


        /// <summary>
        /// Writes a register to the meter
        /// </summary>
        /// <param name="password"></param>
        /// <param name="registerId"></param>
        /// <param name="formatValue"></param>
        /// <returns></returns>
        public Status PutRegister(ushort password, ushort registerId, List<byte> formatValue)
        {
            AplFrame command = new AplFrame(Command.PutRegister);
            command.AddParameter(password);
            command.AddParameter(registerId);
            // formatValue bytes are appended unchanged after the two-byte password and two-byte
            // id; no length or count byte is added here.
            command.AddParameter(formatValue);

            AplFrame responce = _kmpCommunication.GetData(command);
            return responce.Status;

        }

     



    }
}
