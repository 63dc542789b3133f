/*
 * Holds one KMP register as its raw fields (id, unit byte, length, sign/exponent byte and value
 * bytes), as filled and read by the register commands. The unit byte is available raw through Unit
 * and as a RegisterUnit enum, and RegisterType groups that enum into string, date/time and decimal
 * kinds. The class does not check that RegisterValue holds Length bytes; callers set both.
 */
using Keystone.Protocol.Apl;
using Keystone.Utilities.Log;
using System;
using System.Collections.Generic;

namespace Keystone.Utilities.Registers
{
    public class KmpRegister
    {
        private byte _unit;
        public List<byte> RegisterValue { get; set; }

        public UInt16 RegisterId { get; set; }
        /// <summary>
        /// Unit and RegisterUnit share _unit. A byte that RegisterUnit does not define reads back
        /// here as NoUnit, while Unit still returns the raw byte.
        /// </summary>
        public RegisterUnit RegisterUnit { get { if (Enum.IsDefined(typeof(RegisterUnit) ,_unit)) return (RegisterUnit)_unit; else return RegisterUnit.NoUnit; } set { _unit = (byte)value; } }
        public byte Unit { get { return _unit ; } set { _unit = value; } }
        public byte Length { get; set; }
        public byte SignExponent { get; set; }

        /// <summary>
        /// Only stored; nothing in this class reads it. The full constructor sets it to true by
        /// default.
        /// </summary>
        public bool BigEndian { get; set; }

        /// <summary>
        /// Undefined unit bytes read as NoUnit, so they land in the Decimal group, not Unknown.
        /// Unknown is returned only for defined units missing from every list below.
        /// </summary>
        public RegisterType RegisterType {
            get {
                switch (this.RegisterUnit)
                {
                    case RegisterUnit.ASCII:
                    case RegisterUnit.Bitfield:
                    case RegisterUnit.IPv4:
                    case RegisterUnit.IPv6:
                        return RegisterType.String;

                    case RegisterUnit.clock:
                    case RegisterUnit.dato1:
                    case RegisterUnit.dato2:
                    case RegisterUnit.dato3:
                    case RegisterUnit.RTC:
                    case RegisterUnit.Days:
                    case RegisterUnit.RTCQ:
                    case RegisterUnit.Datetime:
                    case RegisterUnit.QualerexDateTime:
                    case RegisterUnit.TimeHHMM:
                    case RegisterUnit.Time_PRIVITIA:
                        return RegisterType.DateTime;

                    case RegisterUnit.NoUnit:
                    case RegisterUnit.Wh:
                    case RegisterUnit.kWh:
                    case RegisterUnit.MWh:
                    case RegisterUnit.GWh:
                    case RegisterUnit.j:
                    case RegisterUnit.kj:
                    case RegisterUnit.Mj:
                    case RegisterUnit.Gj:
                    case RegisterUnit.Cal:
                    case RegisterUnit.kCal:
                    case RegisterUnit.MCal:
                    case RegisterUnit.GCal:
                    case RegisterUnit.varh:
                    case RegisterUnit.kvarh:
                    case RegisterUnit.Mvarh:
                    case RegisterUnit.Gvarh:
                    case RegisterUnit.VAh:
                    case RegisterUnit.kVAh:
                    case RegisterUnit.MVAh:
                    case RegisterUnit.GVAh:
                    case RegisterUnit.W:
                    case RegisterUnit.kW:
                    case RegisterUnit.MW:
                    case RegisterUnit.GW:
                    case RegisterUnit.@var:
                    case RegisterUnit.kvar:
                    case RegisterUnit.Mvar:
                    case RegisterUnit.Gvar:
                    case RegisterUnit.VA:
                    case RegisterUnit.kVA:
                    case RegisterUnit.MVA:
                    case RegisterUnit.GVA:
                    case RegisterUnit.V:
                    case RegisterUnit.A:
                    case RegisterUnit.kV:
                    case RegisterUnit.kA:
                    case RegisterUnit.C:
                    case RegisterUnit.K:
                    case RegisterUnit.I:
                    case RegisterUnit.m3:
                    case RegisterUnit.lh:
                    case RegisterUnit.m3h:
                    case RegisterUnit.m3xC:
                    case RegisterUnit.ton:
                    case RegisterUnit.tonh:
                    case RegisterUnit.h:
                    case RegisterUnit.number:
                    case RegisterUnit.bar:
                    case RegisterUnit.m3x10:
                    case RegisterUnit.tonx10:
                    case RegisterUnit.GJx10:
                    case RegisterUnit.Minutes:
                    case RegisterUnit.Seconds:
                    case RegisterUnit.mSeconds:
                    case RegisterUnit.impL:
                    case RegisterUnit.Limp:
                    case RegisterUnit.Hz:
                    case RegisterUnit.Degree:
                    case RegisterUnit.Precent:
                    case RegisterUnit.USgal:
                    case RegisterUnit.USgalmin:
                    case RegisterUnit.ft3:
                    case RegisterUnit.degF:
                    case RegisterUnit.mA:
                    case RegisterUnit.m3_imp:
                    case RegisterUnit.Wh_imp:
                    case RegisterUnit.kWh_imp:
                        return RegisterType.Decimal;

                    default:
                        return RegisterType.Unknown;
                }
            }
        }

        /// <summary>
        /// The constructors chain down to the full one. No arguments gives id 0, and an id alone
        /// gives unit, length and sign/exponent 0.
        /// </summary>
        public KmpRegister(): this(0) { }
        public KmpRegister(ushort registerId) : this(registerId, 0, 0, 0) {
        }
        /// <summary>
        /// new List&lt;byte&gt;(lenght) sets only the capacity, so the value list starts empty even
        /// when a length is given.
        /// </summary>
        public KmpRegister(ushort registerId, byte unit, byte lenght, byte signExponent) : this(registerId, unit, lenght, signExponent, new List<byte>(lenght), true) { }
        public KmpRegister(ushort registerId, byte unit, byte lenght, byte signExponent, List<byte> registerValue, Boolean bigEndian = true)
        {
            RegisterId = registerId;
            Unit = unit;
            Length = lenght;
            SignExponent = signExponent;
            RegisterValue = registerValue;
            BigEndian = bigEndian;
        }
    }
}
