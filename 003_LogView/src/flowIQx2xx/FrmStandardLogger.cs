/*
 * Adapts the shared standard logger form to the flowIQx2xx meter family. The constructor passes
 * the base form this family's register type, its date and clock register ids, its short name, its
 * data folder and the logger type's name. The overrides route progress values to the clsMain
 * singleton. They route serial number and log reads to clsMain's static wrappers, adding the
 * logger type stored at construction.
 */
using System.Collections.Generic;
using Keystone.Meters;
using Keystone.Utilities.Registers;

namespace LogView.flowIQx2xx
{
    /// <summary>
    /// The flowIQx2xx standard logger: the shared view over flowIQx2xxRegisters and this family's clsMain.
    /// </summary>
    public class FrmStandardLogger : Common.FrmStandardLogger
    {
        /// <summary>
        /// This value is kept because every log request to the meter must name its logger.
        /// </summary>
        private readonly clsMain.enumLoggerType m_LoggerType;

        public FrmStandardLogger(clsMain.enumLoggerType LoggerType, int NumberOfRecordsInLogger, List<ushort> RegisterIds)
            : base(typeof(flowIQx2xxRegisters), (ushort)flowIQx2xxRegisters.RID_Date, (ushort)flowIQx2xxRegisters.RID_Clock, clsMain.MeterNameShort, clsMain.DataDir, LoggerType.ToString(),
                NumberOfRecordsInLogger, RegisterIds)
        {
            m_LoggerType = LoggerType;
        }

        protected override int Progress
        {
            // The value is cast to uint for the shared progress holder.
            set { clsMain.Instance().ProgressBar = (uint)value; }
        }

        protected override int ProgressMax
        {
            set { clsMain.Instance().ProgressBarMax = (uint)value; }
        }

        protected override bool ReadSerialNo(out uint SerialNo)
        {
            return clsMain.ReadSerialNo(out SerialNo);
        }

        protected override bool GetLogLastEntryPastAbs(List<ushort> RegisterIds, ushort Offset, ushort NumberOfEntries, out List<List<KmpRegister>> Registers, out uint FirstLogId, out uint LatestLogId, out string ErrorMessage, out string StackTraceIfError)
        {
            // Offset counts back from the newest entry, with 0 being the newest.
            return clsMain.GetLogLastEntryPastAbs(m_LoggerType, RegisterIds, Offset, NumberOfEntries, out Registers, out FirstLogId, out LatestLogId, out ErrorMessage, out StackTraceIfError);
        }

        protected override bool GetLogIdPastAbs(List<ushort> RegisterIds, uint FromLogId, ushort NumberOfEntries, out List<List<KmpRegister>> Registers, out uint FirstLogId, out uint LatestLogId, out string ErrorMessage, out string StackTraceIfError)
        {
            // FromLogId is an absolute log id, and entries are read from it into the past.
            return clsMain.GetLogIdPastAbs(m_LoggerType, RegisterIds, FromLogId, NumberOfEntries, out Registers, out FirstLogId, out LatestLogId, out ErrorMessage, out StackTraceIfError);
        }
    }
}
