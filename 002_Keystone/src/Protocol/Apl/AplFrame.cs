using System;
using System.Collections.Generic;
using System.Linq;

namespace Keystone.Protocol.Apl
{
    /// <summary>
    /// An apl frame, sent and received by the council layer.
    /// </summary>
    public class AplFrame
    {
        private byte _command;
        private byte? _subCommand;

        /// <summary>
        /// Combines the regular command with the subcommand if any.
        /// </summary>
        public Command Command
        {
            // The subcommand goes in the high byte. For example, command 30 with subcommand 2
            // combines to 0x021E.
            get { return (Command)((_subCommand.HasValue ? _subCommand.Value << 8 : 0) | _command); }
            set
            {
                _command = (byte)((ushort)value & 0xFF);
                // A zero high byte means there is no subcommand, so a subcommand of 0 cannot be
                // stored through this setter.
                _subCommand = ((ushort)value >> 8) == 0 ? (byte?)null : (byte)((ushort)value >> 8);
            }
        }

        /// <summary>
        /// Ack, Nack or Access.
        /// </summary>
        public Status Status { get; set; }

        /// <summary>
        /// Byte array of parameters provided with the command.
        /// </summary>
        public List<byte> Parameters { get; set; }

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public AplFrame()
            : this(Command.Unknown)
        {
        }

        /// <summary>
        /// Constructor initializing command in the frame.
        /// </summary>
        /// <param name="com"></param>
        public AplFrame(Command com)
            : this(com, new List<byte>())
        {
        }

        /// <summary>
        /// Replies whose first byte is in this list carry a subcommand byte right after the command
        /// byte.
        /// </summary>
        readonly byte[] _commandsWithSubId = new byte[] { 30, 31, 71, 67, 66, 65, 184, 72 };

        /// <summary>
        /// Constructor initializing command and parameters in the frame.
        /// </summary>
        /// <param name="com"></param>
        /// <param name="parameters"></param>
        public AplFrame(Command com, List<byte> parameters)
        {
            Command = com;
            Parameters = parameters;
            this.Status = Status.None;
        }

       

        /// <summary>
        /// Adds a byte.
        /// </summary>
        /// <param name="value"></param>
        public void AddParameter(byte value)
        {
            Parameters.Add(value);
        }

        /// <summary>
        /// Adds a ushort.
        /// </summary>
        /// <param name="value"></param>
        public void AddParameter(ushort value)
        {
            // Multi-byte parameters are written big-endian, most significant byte first.
            Parameters.Add((byte)(value >> 8));
            Parameters.Add((byte)value);
        }

        /// <summary>
        /// Adds a int.
        /// </summary>
        /// <param name="value"></param>
        public void AddParameter(int value)
        {
            Parameters.Add((byte)(value >> 24));
            Parameters.Add((byte)(value >> 16));
            Parameters.Add((byte)(value >> 8));
            Parameters.Add((byte)value);
        }

        /// <summary>
        /// Adds a uint.
        /// </summary>
        /// <param name="value"></param>
        public void AddParameter(uint value)
        {
            Parameters.Add((byte)(value >> 24));
            Parameters.Add((byte)(value >> 16));
            Parameters.Add((byte)(value >> 8));
            Parameters.Add((byte)value);
        }

        /// <summary>
        /// Adds a list of bytes.
        /// </summary>
        /// <param name="values"></param>
        public void AddParameter(List<byte> values)
        {
            values.ForEach(x => Parameters.Add(x));
        }

        /// <summary>
        /// Adds a list of ushorts.
        /// </summary>
        /// <param name="values"></param>
        public void AddParameter(List<ushort> values)
        {
            values.ForEach(x =>
            {
                Parameters.Add((byte)(x >> 8));
                Parameters.Add((byte)x);
            });
        }

        /// <summary>
        /// Byte conversion.
        /// </summary>
        /// <returns></returns>
        public List<byte> ToList()
        {
            List<byte> frame = new List<byte>();
            // The wire order is command, then subcommand if any, then parameters.
            frame.Add(_command);

            if (_subCommand.HasValue)
                frame.Add(_subCommand.Value);

            Parameters.ForEach(x => frame.Add(x));

            return frame;
        }

        /// <summary>
        /// Build this APLframe from a stream og bytes.
        /// </summary>
        /// <param name="bytes">The byte stream to convert.</param>
        public bool ToFrame(List<byte> bytes)
        {
            // An empty list returns false and leaves the frame unchanged.
            if (bytes.Count < 1)
            {
                return false;
            }

            // A subcommand reply needs at least two bytes; a 1-byte list here throws on bytes[1].
            if (_commandsWithSubId.Contains(bytes[0]))
            {
                _command = bytes[0];
                _subCommand = bytes[1];
                if (bytes.Count > 2)
                {
                    // Parameters are appended, not replaced, so calling this twice on the same
                    // frame accumulates bytes.
                    Parameters.AddRange(bytes.GetRange(2, bytes.Count - 2));
                }
            }
            else
            {
                _command = bytes[0];
                if (bytes.Count > 1)
                    Parameters.AddRange(bytes.GetRange(1, bytes.Count - 1));
            }
            return true;

        }

    }
}
