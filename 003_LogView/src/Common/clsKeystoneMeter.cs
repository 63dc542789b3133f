using System;
using System.Collections.Generic;
using Keystone;
using Keystone.Utilities.Registers;
using LogView.Properties;

namespace LogView.Common
{
    /// <summary>
    /// The meter and GetData wrapping shared by the clsMain of the families over Keystone's module
    /// classes (MC603, flowIQx2xx). GetData is not in KeystoneBaseModule, so each clsMain hands in
    /// its own meter's call.
    /// </summary>
    public static class clsKeystoneMeter
    {
        // A Keystone module's GetData(List<ushort> ...).
        public delegate bool GetRegisters(List<ushort> RegisterIds, out List<KmpRegister> Registers, out string ErrorMessage, out string StackTraceIfError);

        // A family clsMain's GetData.
        public delegate bool GetValues(List<ushort> RegisterIds, out List<decimal> Values, out List<byte> Units, out string ErrorMessage, out string StackTraceIfError);

        /// <summary>
        /// The family's meter, built by newMeter on first use, so Instance() does no port work. A
        /// changed port setting is applied before the next meter call.
        /// </summary>
        public static T Meter<T>(ref T meter, ref string currentComPort, Func<T> newMeter) where T : KeystoneBase
        {
            if (meter == null)
            {
                meter = newMeter();
            }
            if (currentComPort != Settings.Default.AutodetectCOMPort)
            {
                string error;
                currentComPort = Settings.Default.AutodetectCOMPort;
                meter.SetComPort(currentComPort, out error);
            }
            return meter;
        }

        /// <summary>
        /// Values and units in the order of the requested ids. The meter leaves out an id it does not
        /// have, so a reply without every id counts as failed.
        /// </summary>
        public static bool GetData(GetRegisters getData, List<ushort> RegisterIds, out List<decimal> Values, out List<byte> Units, out string ErrorMessage, out string StackTraceIfError)
        {
            Values = new List<decimal>();
            Units = new List<byte>();
            List<KmpRegister> registers;
            if (!getData(RegisterIds, out registers, out ErrorMessage, out StackTraceIfError)) return false;

            foreach (ushort id in RegisterIds)
            {
                KmpRegister register = registers.Find(r => r.RegisterId == id);
                if (register == null)
                {
                    ErrorMessage = "Register " + id + " missing in the reply";
                    return false;
                }
                Values.Add(register.ConvertToDecimal());
                Units.Add(register.Unit);
            }
            return Values.Count > 0;
        }

        /// <summary>
        /// The serial number register through the family's GetData; on failure one wake-up and one retry.
        /// </summary>
        public static bool ReadSerialNo(GetValues getData, Func<KeystoneBaseModule> meter, ushort SerialNoId, out uint SerialNo)
        {
            SerialNo = 0;
            List<ushort> registerIds = new List<ushort>() { SerialNoId };
            List<decimal> values;
            List<byte> units;
            string errorMessage, stackTraceIfError;

            try
            {
                bool ok = getData(registerIds, out values, out units, out errorMessage, out stackTraceIfError);
                if (!ok)
                {
                    // The wake-up of the optical eye: a GetType request, then the read once more.
                    List<byte> typeNo;
                    meter().GetType(out typeNo, out errorMessage, out stackTraceIfError);
                    ok = getData(registerIds, out values, out units, out errorMessage, out stackTraceIfError);
                }
                // A value that does not fit a uint throws, and the catch turns that into false.
                if (ok) SerialNo = Convert.ToUInt32(values[0]);
                return ok;
            }
            catch { }
            return false;
        }
    }
}
