/*
 * Holds one register as an id, a unit, a sign-exponent byte and raw value bytes, and converts the
 * value to a decimal. Id and RegisterId share one field, as do Unit and RegisterUnit, so setting
 * either view changes the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Keystone.Utilities.Registers
{
    [ExcludeFromCodeCoverage]
    public class Register
    {
        private ushort _registerId;
        private byte _unit;

        public Register()
        {
            Value = new List<byte>();
        }

        public ushort Id
        {
            get { return _registerId; }
            set { _registerId = value; }
        }

        public RegisterId RegisterId
        {
            get
            {
                // An id with no matching RegisterId member reads as None, while Id still returns
                // the raw number.
                if (Enum.IsDefined(typeof (RegisterId), _registerId)) return (RegisterId) _registerId;
                return RegisterId.None;
            }
            set { _registerId = (ushort) value; }
        }

       
        public byte SignExp { get; set; }

        public byte Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }

        public RegisterUnit RegisterUnit
        {
            get
            {
                if (Enum.IsDefined(typeof (RegisterUnit), _unit)) return (RegisterUnit) _unit;
                return RegisterUnit.NoUnit;
            }
            set { _unit = (byte) value; }
        }

        /// <summary>
        /// Value.Count is cast to byte, so counts above 255 wrap; 300 reads as 44.
        /// </summary>
        public byte Lenght
        {
            get { return (byte) Value.Count; }
        }

        public List<byte> Value { get; set; }

        public decimal ToDecimal(bool bigEndian = true)
        {
            if (Value.Count > 8)
            {
                throw new ArithmeticException("ToDecimal_MoreThan8Bytes");
            }
            var frameReg = new List<byte>();

            for (int i = 0; i < 8 - Value.Count; i++)
            {
                frameReg.Add(0);
            }
            for (int i = 0; i < Value.Count; i++)
            {
                // Zeros come first; big-endian bytes are then appended and little-endian bytes
                // placed at the front, giving eight bytes to read. bigEndian defaults to true.
                frameReg.Insert(bigEndian ? frameReg.Count : i, Value[i]);
            }

            var value = ToUInt64(frameReg, bigEndian);
            var exponent = SignExp & 0b00111111;

            var bits = new BitArray(new byte[] {SignExp});

            // The sign, raw value and power of ten are multiplied as doubles and only the product
            // is cast to decimal; SignExp 0x42 with raw 12345 gives 123.45.
            return (decimal) (Math.Pow(-1, Convert.ToInt16(bits.Get(7))) * value *
                              Math.Pow(10, Math.Pow(-1, Convert.ToInt16(bits.Get(6))) * exponent));
        }

        public byte NumberOfDecimals
        {
            get
            {
                var noDecimals = (SignExp & 0b00111111);
                return (byte) noDecimals;
            }
        }

        private static ulong ToUInt64(List<byte> arr, bool BigEndian)
        {
            ulong val = 0;
            // Reverses the list in place for BitConverter and reverses it back, so the caller's
            // order is unchanged.
            if (BigEndian) arr.Reverse();
            val = BitConverter.ToUInt64(arr.ToArray(), 0);
            if (BigEndian) arr.Reverse();
            return val;
        }
    }
}
