/*
 * Wraps a serial KMP connection with one public method per meter command: each opens the port,
 * sends the command through one of three command objects, and closes the port again. Every command
 * comes in two forms. One throws a KeystoneException on a non-Ack status; the other returns false
 * and hands back the message and stack trace. Both forms pass the status to HandleStatus, which
 * also appends each acknowledged request to two hex files once SetPackItEnabled has been called.
 * Register reads parse reply bytes into KmpRegister objects, and UpdateRegister reads a register
 * before writing it back.
 */
using Keystone.Protocol;
using Keystone.Protocol.Apl;
using Keystone.Protocol.Dll;
using Keystone.Utilities.Registers;
using Keystone.Utilities.Log;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.IO;
using System.Linq;
using Keystone.Protocol.Frame;

namespace Keystone
{
    public class KeystoneBaseModule : KeystoneBase
    {
        /// <summary>
        /// All three command objects are given the same _kmpCommunication instance. That is why
        /// HandleStatus and PackIt can read LastError and LastFrame from the connection that sent
        /// the last command.
        /// </summary>
        protected GeneralKmpCommands _generalKmpCommands;
        protected ProductionKmpCommands _prodKmpCommands;
        protected VerificationKmpCommands _verifKmpCommands;

        /// <summary>
        /// Pack-it logging starts off and is switched on only by SetPackItEnabled, which also
        /// supplies the two paths PackIt appends to; no member here turns it off again.
        /// </summary>
        private bool _packItEnabled;
        private string _commandPath;
        private string _stuffPath;

        public KeystoneBaseModule(string port, int BaudRate, uint Retries, int timeout, Func<Type, ILog> type = null) : base(port, BaudRate, Retries, timeout, type) 
        {
            _generalKmpCommands = new GeneralKmpCommands(_kmpCommunication);
            _prodKmpCommands = new ProductionKmpCommands(_kmpCommunication);
            _verifKmpCommands = new VerificationKmpCommands(_kmpCommunication);
            _packItEnabled = false;
        }

        /// <summary>
        /// Must run right after a command, before another command is sent, because the error
        /// details come from the connection's LastError frame. On any status other than Ack it
        /// closes the port and throws a KeystoneException. The exception's transmission time is the
        /// frame's incoming time minus its outgoing time. PackIt runs first but writes only for
        /// Ack, so failed frames are never logged.
        /// </summary>
        protected void HandleStatus(String method, Status status)
        {
                if (_packItEnabled)
                    PackIt(status);
                if (status != Status.Ack)
                {
                    KmpFrame Frame = _kmpCommunication.LastError;
                    Close();
                    throw new KeystoneException("There was a communication error: " + method + " failed because: " + Frame.FrameError.ToString(), Frame.Incoming - Frame.Outgoing, Frame.Status);
                }
        }

        /// <summary>
        /// Turns the throwing HandleStatus into a bool. Any exception, including a file error from
        /// PackIt, is caught and its message and stack trace are returned. Both strings stay empty
        /// on success, and on failure the port has already been closed.
        /// </summary>
        protected bool HandleStatus(String method, Status status, out String ErrorMessage, out string StackTraceIfError)
        {
            ErrorMessage = "";
            StackTraceIfError = "";
            try
            {
                HandleStatus(method, status);
            }
            catch(Exception ex)
            {
                ErrorMessage = ex.Message;
                StackTraceIfError = ex.StackTrace;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Both paths are kept as given and opened on every acknowledged command. A path that
        /// cannot be written makes the next successful command fail inside HandleStatus.
        /// </summary>
        public void SetPackItEnabled(string commandPath, string stuffPath)
        {
            _commandPath = commandPath;
            _stuffPath = stuffPath;
            _packItEnabled = true;
        }

        /// <summary>
        /// Writes one line to each file per acknowledged frame: the stuffed request as uppercase
        /// hex without separators, and the unstuffed request without its first byte and last two
        /// bytes. For a 10-byte request, GetRange(1, 7) writes bytes 1 to 7. The request must
        /// therefore hold at least three bytes, or GetRange throws.
        /// </summary>
        protected void PackIt(Status status)
        {
            if (status == Status.Ack)
            {
                String hexCom;
                String hexStuff;
                KmpFrame Frame = _kmpCommunication.LastFrame;
                hexCom = BitConverter.ToString(Frame.StuffedRequest.ToArray()).Replace("-", string.Empty);
                hexStuff = BitConverter.ToString(Frame.Request.GetRange(1, Frame.Request.Count - 3).ToArray()).Replace("-", string.Empty);

                // Each file is opened in append mode and closed again for every frame, so lines
                // from earlier runs are kept.
                using (StreamWriter SW = new StreamWriter(_commandPath, true))
                {
                    SW.AutoFlush = true;
                    SW.WriteLine(hexCom);
                }

                using (StreamWriter SW = new StreamWriter(_stuffPath, true))
                {
                    SW.AutoFlush = true;
                    SW.WriteLine(hexStuff);
                }
            }
        }
        #region KmpCommands
        /// <summary>
        /// Throwing form: the port is open only for this one command. On failure HandleStatus
        /// closes the port before throwing, so the trailing Close is skipped without leaving it
        /// open.
        /// </summary>
        public void GetType(out List<byte> typeNo)
        {
            typeNo = new List<byte>();
            Open();
            Status status = _generalKmpCommands.GetType(typeNo);
            HandleStatus("GetType", status);
            Close();
        }

        /// <summary>
        /// Non-throwing form: the port is closed before the status is examined, and a failed status
        /// comes back as false. typeNo is created first, so the caller gets a non-null list even on
        /// failure.
        /// </summary>
        public bool GetType(out List<byte> typeNo, out String errorMessage, out String StackTraceIfError)
        {
            typeNo = new List<byte>();
            Open();
             Status status = _generalKmpCommands.GetType(typeNo);
             Close();
            return HandleStatus("GetType", status, out errorMessage, out StackTraceIfError);
        }

        public void GetSerialNo(out List<byte> serialNo)
        {
            serialNo = new List<byte>();
            Open();
            Status status = _generalKmpCommands.GetSerialNumber(serialNo);
            HandleStatus("GetSerialNo", status);
            Close();
        }

        public bool GetSerialNo(out List<byte> serialNo, out String errorMessage, out String StackTraceIfError)
        {
            serialNo = new List<byte>();
            Open();
            Status status = _generalKmpCommands.GetSerialNumber(serialNo);
            Close();
            return HandleStatus("GetSerialNo", status, out errorMessage, out StackTraceIfError);
        }

        public void WriteEeprom(ushort password, ushort startAddress, List<byte> data)
        {
            Open();
            Status status = _generalKmpCommands.WriteEeprom(password, startAddress, data);
            HandleStatus("WriteEeprom", status);
            Close();
        }
        public bool WriteEeprom(ushort password, ushort startAddress, List<byte> data, out String errorMessage, out String StackTraceIfError)
        {
            Open();
            Status status = _generalKmpCommands.WriteEeprom(password, startAddress, data);
            Close();
            return HandleStatus("WriteEeprom", status, out errorMessage, out StackTraceIfError);
        }

        public void ReadEeprom(ushort startAddress, Byte numberOfBytes, out List<byte> eepromEntries)
        {
            eepromEntries = new List<byte>();
            Open();
            Status status = _generalKmpCommands.ReadEeprom(startAddress, numberOfBytes, eepromEntries);
            HandleStatus("ReadEeprom", status);
            Close();
        }
        public bool ReadEeprom(ushort startAddress, Byte numberOfBytes, out List<byte> eepromEntries, out String errorMessage, out String StackTraceIfError)
        {
            eepromEntries = new List<byte>();
            Open();
            Status status = _generalKmpCommands.ReadEeprom(startAddress, numberOfBytes, eepromEntries);
            Close();
            return HandleStatus("ReadEeprom", status, out errorMessage, out StackTraceIfError);
        }
        /// <summary>
        /// Reads RAM with the ReadRam command (05), in chunks of at most 64 bytes like ReadEeprom.
        /// </summary>
        public void ReadRam(ushort startAddress, Byte numberOfBytes, out List<byte> ramEntries)
        {
            ramEntries = new List<byte>();
            Open();
            Status status = _generalKmpCommands.ReadRam(startAddress, numberOfBytes, ramEntries);
            HandleStatus("ReadRam", status);
            Close();
        }
        public bool ReadRam(ushort startAddress, Byte numberOfBytes, out List<byte> ramEntries, out String errorMessage, out String StackTraceIfError)
        {
            ramEntries = new List<byte>();
            Open();
           Status status = _generalKmpCommands.ReadRam(startAddress, numberOfBytes, ramEntries);
            Close();
            return HandleStatus("ReadRam", status, out errorMessage, out StackTraceIfError);
        }

        public void Reset(ushort password)
        {
            Open();
            Status status = _generalKmpCommands.Reset(password);
            HandleStatus("Reset", status);
            Close();
        }

        public bool Reset(ushort password, out String errorMessage, out String StackTraceIfError)
        {
            Open();
            Status status = _generalKmpCommands.Reset(password);
            Close();
            return HandleStatus("Reset", status, out errorMessage, out StackTraceIfError);
        }

        public void SetClock(uint date, uint time)
        {
            Open();
            Status status = _generalKmpCommands.SetClock(date, time);
            HandleStatus("SetClock", status);
            Close();
        }

        public bool SetClock(uint date, uint time, out String errorMessage, out String StackTraceIfError)
        {
            Open();
            Status status = _generalKmpCommands.SetClock(date, time);
            Close();
            return HandleStatus("SetClock", status, out errorMessage, out StackTraceIfError);
        }

        /// <summary>
        /// The reply holds one record per register: two id bytes, unit, length, sign/exponent, then
        /// length value bytes. Each step therefore advances by 5 plus the length byte at i+3. With
        /// two 4-byte registers the records start at 0 and 9, and the loop ends at 18. Records are
        /// parsed only on Ack and before HandleStatus, so a failed command leaves the out list
        /// empty.
        /// </summary>
        public void GetRegister(List<ushort> registerIds, out List<KmpRegister> registers)
        {
            registers = new List<KmpRegister>();
            List<byte> data = new List<byte>();
            Open();
            Status status = _generalKmpCommands.GetRegister(registerIds, data);
            if (status == Status.Ack)

                for (int i = 0; i < data.Count; i += 5 + data[i + 3])
                {
                    KmpRegister tmpRegister = new KmpRegister(data.ToUShort(i, true));
                    tmpRegister.Unit = data[i + 2];
                    tmpRegister.Length = data[i + 3];
                    tmpRegister.SignExponent = data[i + 4];
                    tmpRegister.RegisterValue.AddRange(data.GetRange(i + 5, tmpRegister.Length));
                    registers.Add(tmpRegister);
                }
            HandleStatus("GetRegister", status);
            Close();
        }
        /// <summary>
        /// Same record parsing as the throwing overload, but the port is closed before parsing and
        /// a failure comes back as false.
        /// </summary>
        public bool GetRegister(List<ushort> registerIds, out List<KmpRegister> registers, out String errorMessage, out String StackTraceIfError)
        {
            registers = new List<KmpRegister>();
            List<byte> data = new List<byte>();
            Open();
            Status status = _generalKmpCommands.GetRegister(registerIds, data);
            Close();
            if (status == Status.Ack)

                for (int i = 0; i < data.Count; i += 5 + data[i + 3])
                {
                    KmpRegister tmpRegister = new KmpRegister(data.ToUShort(i, true));
                    tmpRegister.Unit = data[i + 2];
                    tmpRegister.Length = data[i + 3];
                    tmpRegister.SignExponent = data[i + 4];
                    tmpRegister.RegisterValue.AddRange(data.GetRange(i + 5, tmpRegister.Length));
                    registers.Add(tmpRegister);
                }
            return HandleStatus("GetRegister", status, out errorMessage, out StackTraceIfError);
        }
        
        /// <summary>
        /// A single-register reply uses the same record layout, with the id at offsets 0 and 1.
        /// Those two bytes are skipped because the id comes from the argument.
        /// </summary>
        public void GetRegister(ushort registerId, out KmpRegister register)
        {
            List<byte> data = new List<byte>();
            register = new KmpRegister(registerId);
            Open();
            Status status = _generalKmpCommands.GetRegister(registerId, data);
            if (status == Status.Ack)
            {
                register.Unit = data[2];
                register.Length = data[3];
                register.SignExponent = data[4];
                register.RegisterValue.AddRange(data.GetRange(5, register.Length));
            }
            HandleStatus("GetRegister", status);
            Close();
        }
        /// <summary>
        /// On a failed status the register keeps what KmpRegister(registerId) gives: unit, length
        /// and sign/exponent 0 and an empty value list.
        /// </summary>
        public bool GetRegister(ushort registerId, out KmpRegister register, out String errorMessage, out String StackTraceIfError)
        {
            List<byte> data = new List<byte>();
            register = new KmpRegister(registerId);
            Open();
            Status status = _generalKmpCommands.GetRegister(register.RegisterId, data);
            if (status == Status.Ack)
            {
                register.Unit = data[2];
                register.Length = data[3];
                register.SignExponent = data[4];
                register.RegisterValue.AddRange(data.GetRange(5, register.Length));
            }
            Close();
            return HandleStatus("GetRegister", status, out errorMessage, out StackTraceIfError);
        }
        /// <summary>
        /// The write payload is unit, length and sign/exponent followed by the value bytes. The
        /// capacity of 8 is only a starting size; the list grows for longer values.
        /// </summary>
        private void PutRegister(ushort password, KmpRegister register)
        {
            List<byte> values = new List<byte>(8);
            values.Add(register.Unit);
            values.Add(register.Length);
            values.Add(register.SignExponent);
            values.AddRange(register.RegisterValue);
            Open();
            Status status = _generalKmpCommands.PutRegister(password, register.RegisterId, values);
            HandleStatus("PutRegister", status);
            Close();
        }
        private void PutRegister(ushort password, ushort registerId, List<byte> values)
        {
            Open();
            Status status = _generalKmpCommands.PutRegister(password, registerId, values);
            HandleStatus("PutRegister", status);
            Close();
        }
        /// <summary>
        /// Reads the register first so that its unit, length and sign/exponent are kept, then
        /// replaces only the value bytes. HandleStatus throws on a failed read, so the Ack check
        /// always holds when it is reached. If Value.Count differs from the register's length,
        /// nothing is written and no error is raised. The read and the write share one open port.
        /// </summary>
        public void UpdateRegister(ushort shoPassword,ushort RegId, List<byte> Value)
        {
            List<byte> result = new List<byte>();
            Open();
            Status status = _generalKmpCommands.GetRegister(RegId, result);
            HandleStatus("UpdateRegister", status);
            if (status == Status.Ack)
            {
                KmpRegister reg = result.ToRegister(0);
                if (Value.Count == reg.Length)
                {
                    reg.RegisterValue.Clear();
                    reg.RegisterValue.AddRange(Value);
                    Status status_write = _generalKmpCommands.PutRegister(shoPassword, RegId, reg.ToList());
                    HandleStatus("UpdateRegister", status_write);
                }
            }
            Close();
        }

        /// <summary>
        /// BitConverter.GetBytes gives the 8 bytes of Value in host byte order. On a little-endian
        /// host, reversing puts the most significant byte first, and the last length bytes are
        /// kept. For 0x1234 and length 2 that gives 12 34; without BigEndian the first two bytes,
        /// 34 12, come back. A length above 8 makes GetRange throw.
        /// </summary>
        private List<byte> ToByteArray(ulong Value,byte length, bool BigEndian) 
        {
            List<byte> tmp = new List<byte>(BitConverter.GetBytes(Value));
            if (BigEndian)
            {
                tmp.Reverse();
                return tmp.GetRange(8 - length, length);
            }
            else
            {
                return tmp.GetRange(0, length);
            }
        }
        /// <summary>
        /// Encodes a decimal in the register's current format. The value is scaled by ten to the
        /// power of NoDecimals and stored as an unsigned big-endian integer of the register's
        /// length. Its sign goes into the sign/exponent byte. Example: NoDecimals 3, length 4 and
        /// Value -12.345 give sign/exponent 0xC3, scaled value 12345 and bytes 00 00 30 39.
        /// </summary>
        public void UpdateRegister(ushort shoPassword, ushort RegId, decimal Value)
        {
            List<byte> result = new List<byte>();
            Open();
            Status status = _generalKmpCommands.GetRegister(RegId, result);
            HandleStatus("UpdateRegister", status);
            if (status == Status.Ack)
            {
                KmpRegister reg = result.ToRegister(0);
                Byte[] b = { reg.NoDecimals() };
                // BitArray numbers the byte's bits from the least significant. Index 7 is
                // therefore the 0x80 sign bit, and index 6 is 0x40, which is set whenever the
                // register has decimals.
                BitArray ba = new BitArray(b);
                ba[7] = Value < 0; //Negative sign!
                ba[6] = reg.NoDecimals() > 0; ;
                ba.CopyTo(b, 0);
                reg.SignExponent = b[0];
                   // Math.Abs comes first because the sign travels in bit 7. Convert.ToUInt64
                   // rounds to the nearest integer (ties to even), so digits beyond NoDecimals are
                   // rounded, not cut off.
                   UInt64 result1 = Convert.ToUInt64(Math.Abs(Value) * (decimal)Math.Pow(10, reg.NoDecimals()));
                    List<byte> tmp =  ToByteArray(result1, reg.Length, true);
                    // Lengths of 8 or more skip the shift test. This also avoids shifting a ulong
                    // by 64, which C# treats as a shift by 0. For length 1 and 12345, 12345 >> 8
                    // is 48, so the value is rejected.
                    if (reg.Length >= 8 || (result1 >> (8 * reg.Length)) == 0)
                    {
                        reg.RegisterValue.Clear();
                        reg.RegisterValue.AddRange(tmp);
                        Status status_write = _generalKmpCommands.PutRegister(shoPassword, RegId, reg.ToList());
                        HandleStatus("UpdateRegister", status_write);
                    }
                    else
                    {
                        // The port is closed here because throwing skips the final Close. This
                        // path throws OverflowException, not KeystoneException.
                        Close();
                        throw new OverflowException("UpdateRegister failed because: value does not fit in the register length.");
                    }
            }
            Close();
        }

        /// <summary>
        /// Same encoding as the throwing overload. A failed read leaves OK false and skips the
        /// write. An overflow sets only errorMessage, so StackTraceIfError stays empty from the
        /// successful read.
        /// </summary>
        public bool UpdateRegister(ushort shoPassword, ushort RegId, decimal Value, out String errorMessage, out String StackTraceIfError)
        {
            List<byte> result = new List<byte>();
            Open();
            Status status = _generalKmpCommands.GetRegister(RegId, result);
            bool OK = HandleStatus("UpdateRegister", status, out errorMessage, out StackTraceIfError);
            if (OK)
            {
                KmpRegister reg = result.ToRegister(0);
                Byte[] b = { reg.NoDecimals() };
                BitArray ba = new BitArray(b);
                ba[7] = Value < 0; //Negative sign!
                ba[6] = reg.NoDecimals() > 0; 
                ba.CopyTo(b, 0);
                reg.SignExponent = b[0];
                UInt64 result1 = Convert.ToUInt64(Math.Abs(Value) * (decimal)Math.Pow(10, reg.NoDecimals()));
                List<byte> tmp = ToByteArray(result1, reg.Length, true);
                if (reg.Length >= 8 || (result1 >> (8 * reg.Length)) == 0)
                {
                    reg.RegisterValue.Clear();
                    reg.RegisterValue.AddRange(tmp);
                    Status status_write = _generalKmpCommands.PutRegister(shoPassword, RegId, reg.ToList());
                    OK = HandleStatus("UpdateRegister", status_write, out errorMessage, out StackTraceIfError);
                }
                else
                {
                    OK = false;
                    errorMessage = "UpdateRegister failed because: value does not fit in the register length.";
                }
            }
            Close();
            return OK;
        }
        #endregion
        #region ProductionKmpCommands
        /// <summary>
        /// Production and verification commands follow the same open, send, close pattern through
        /// their own command objects on the shared connection.
        /// </summary>
        public void ProductionInit()
        {
            Open();
            Status status = _prodKmpCommands.ProductionInit();
            HandleStatus("ProductionInit", status);
            Close();
        }

        public bool ProductionInit(out String errorMessage, out String StackTraceIfError)
        {
            Open();
            Status status = _prodKmpCommands.ProductionInit();
            Close();
            return HandleStatus("ProductionInit", status, out errorMessage, out StackTraceIfError);
        }
        #endregion
        #region VerificationKmpCommands
        public void ClearSoftwareDownloadLogs()
        {
            Open();
            Status status = _verifKmpCommands.ClearSWDownloadLogs();
            HandleStatus("ClearSoftwareDownloadLogs", status);
            Close();
        }

        public bool ClearSoftwareDownloadLogs(out String errorMessage, out String StackTraceIfError)
        {
            Open();
            Status status = _verifKmpCommands.ClearSWDownloadLogs();
            Close();
            return HandleStatus("ClearSoftwareDownloadLogs", status, out errorMessage, out StackTraceIfError);
        }

        /// <summary>
        /// testBytes is enumerated twice, once for the count and once for the list, so it must
        /// yield the same bytes both times.
        /// </summary>
        public void SendDisplayTestData(UInt16 password, UInt32 address, IEnumerable<byte> testBytes)
        {
            Open();
            Status status = _verifKmpCommands.WriteLCDRam(password, address, (byte)testBytes.Count(), testBytes.ToList());
            HandleStatus("SendDisplayTestData", status);
            Close();
        }

        public bool SendDisplayTestData(UInt16 password, UInt32 address, IEnumerable<byte> testBytes, out String errorMessage, out String StackTraceIfError)
        {
            Open();
            Status status = _verifKmpCommands.WriteLCDRam(password, address, (byte)testBytes.Count(), testBytes.ToList()); 
            Close();
            return HandleStatus("SendDisplayTestData", status, out errorMessage, out StackTraceIfError);
        }

        /// <summary>
        /// results starts empty and is filled by HLCVoltageTest; the reply bytes are passed back
        /// uninterpreted.
        /// </summary>
        public void HLCVoltageTest(byte RFPowerLevel, out List<byte> results)
        {
            results = new List<byte>();
            Open();
            Status status = _prodKmpCommands.HLCVoltageTest(RFPowerLevel, results);
            HandleStatus("HLCVoltageTest", status);
            Close();
        }

        public bool HLCVoltageTest(byte RFPowerLevel, out List<byte> results, out String errorMessage, out String StackTraceIfError)
        {
            results = new List<byte>();
            Open();
            Status status = _prodKmpCommands.HLCVoltageTest(RFPowerLevel, results);
            Close();
            return HandleStatus("HLCVoltageTest", status, out errorMessage, out StackTraceIfError);
        }

        #endregion
    }
}
