/*
 * Sends the requests grouped under the heat commands: four historical-data readers that share one
 * private helper, plus setters and triggers that return only the reply status. Each historical
 * reader checks its record range, limits numberOfRecords to 1 to 16 and rejects a null list,
 * throwing before anything is sent. It then passes its own command to GetHistData. GetHistData and
 * GetRTC append the raw reply parameters to the caller's list without parsing them, so decoding is
 * left to the caller.
 */
using System;
using System.Collections.Generic;
using Keystone.Utilities.Log;

namespace Keystone.Protocol.Apl
{
    public class HeatKmpCommands
    {
        #region logging
        private static readonly ILog Logger = LogManager.GetLog(typeof(HeatKmpCommands));
        #endregion

        private ICommunication _kmpCommunication;

        public HeatKmpCommands(ICommunication communication)
        {
            _kmpCommunication = communication;
        }

        /// <summary>
        /// Sends the register id, starting record and record count in that order under the given
        /// command. On Ack the whole parameter list is appended to Values, so a caller reusing one
        /// list gets the replies concatenated; on any other status Values is unchanged.
        /// </summary>
        private Status GetHistData(Command cId, ushort registerId, ushort record, byte numberOfRecords, List<byte> Values)
        {
            AplFrame frame = new AplFrame(cId);
            frame.AddParameter(registerId);
            frame.AddParameter(record);
            frame.AddParameter(numberOfRecords);

            AplFrame response = _kmpCommunication.GetData(frame);

            if (response.Status == Status.Ack)
            {
                Values.AddRange(response.Parameters);             
            }
            return response.Status;
        }

        public Status GetHistYearData(ushort registerId, ushort record, byte numberOfRecords, List<byte> Values)
        {
            // Year records run 1 to 15; record 0 or 16 throws.
            if (record < 1 || record > 15) throw new ArgumentOutOfRangeException("Record must be between 1-15");
            // The count limit is the same for all four readers, and record and count are checked
            // separately, so record 15 with count 16 is accepted here.
            if (numberOfRecords < 1 || numberOfRecords > 16) throw new ArgumentOutOfRangeException("numberOfRecords must be between 1-16");
            if (Values == null) throw new ArgumentNullException("Values cannot be null");

            Status ret = GetHistData(Command.GetHistYearDate,registerId,record, numberOfRecords, Values);

            return ret;
        }

        public Status GetHistMonthData(ushort registerId, ushort record, byte numberOfRecords, List<byte> Values)
        {
            // Month records run 1 to 36.
            if (record < 1 || record > 36) throw new ArgumentOutOfRangeException("Record must be between 1-36");
            if (numberOfRecords < 1 || numberOfRecords > 16) throw new ArgumentOutOfRangeException("numberOfRecords must be between 1-16");
            if (Values == null) throw new ArgumentNullException("Values cannot be null");

            Status ret = GetHistData(Command.GetHistMonthData, registerId, record, numberOfRecords, Values);

            return ret;
        }

        public Status GetHistDayData(ushort registerId, ushort record, byte numberOfRecords, List<byte> Values)
        {
            // Day records run 1 to 460, a range beyond what a byte could hold.
            if (record < 1 || record > 460) throw new ArgumentOutOfRangeException("Record must be between 1-460");
            if (numberOfRecords < 1 || numberOfRecords > 16) throw new ArgumentOutOfRangeException("numberOfRecords must be between 1-16");
            if (Values == null) throw new ArgumentNullException("Values cannot be null");

            Status ret = GetHistData(Command.GetHistDayData, registerId, record, numberOfRecords, Values);

            return ret;
        }

        public Status GetHistInfoData(ushort registerId, ushort record, byte numberOfRecords, List<byte> Values)
        {
            // Info records run 1 to 50.
            if (record < 1 || record > 50) throw new ArgumentOutOfRangeException("Record must be between 1-50");
            if (numberOfRecords < 1 || numberOfRecords > 16) throw new ArgumentOutOfRangeException("numberOfRecords must be between 1-16");
            if (Values == null) throw new ArgumentNullException("Values cannot be null");

            Status ret = GetHistData(Command.GetHistInfoData, registerId, record, numberOfRecords, Values);

            return ret;
        }

        /// <summary>
        /// Like the other setters and triggers below, this sends one request and returns only the
        /// reply status; no reply parameters are read.
        /// </summary>
        public Status SetXday(int xDate)
        {
            AplFrame frame = new AplFrame(Command.SetXday);
            frame.AddParameter(xDate);

            AplFrame response = _kmpCommunication.GetData(frame);

            return response.Status;
        }

        public Status Set2400Baud()
        {
            AplFrame frame = new AplFrame(Command.Set2400Baud);

            AplFrame response = _kmpCommunication.GetData(frame);

            return response.Status;
        }

        public Status SetInA(int inA)
        {
            AplFrame frame = new AplFrame(Command.SetInA);
            frame.AddParameter(inA);

            AplFrame response = _kmpCommunication.GetData(frame);

            return response.Status;
        }

        public Status SetInB(int inB)
        {
            AplFrame frame = new AplFrame(Command.SetInB);
            frame.AddParameter(inB);

            AplFrame response = _kmpCommunication.GetData(frame);

            return response.Status;
        }

        /// <summary>
        /// On Ack the reply parameters are appended to Values as they come, with no parsing;
        /// otherwise Values is unchanged.
        /// </summary>
        public Status GetRTC(List<byte> Values)
        {
            AplFrame frame = new AplFrame(Command.GetRTC);            

            AplFrame response = _kmpCommunication.GetData(frame);

            if (response.Status == Status.Ack)
            {
                Values.AddRange(response.Parameters);
            }
            return response.Status;
        }

        public Status StartTemp()
        {
            AplFrame frame = new AplFrame(Command.StartTemp);

            AplFrame response = _kmpCommunication.GetData(frame);

            return response.Status;
        }

        public Status SetDispCALL()
        {
            AplFrame frame = new AplFrame(Command.SetDispCALL);

            AplFrame response = _kmpCommunication.GetData(frame);

            return response.Status;
        }

        public Status SetDispOK()
        {
            AplFrame frame = new AplFrame(Command.SetDispOK);

            AplFrame response = _kmpCommunication.GetData(frame);

            return response.Status;
        }

        /// <summary>
        /// numberOfAutos is sent as a single byte.
        /// </summary>
        public Status StartAutoIntegration(byte numberOfAutos)
        {
            AplFrame frame = new AplFrame(Command.AutoInteg);
            frame.AddParameter(numberOfAutos);

            AplFrame response = _kmpCommunication.GetData(frame);

            return response.Status;
        }

        /// <summary>
        /// p1p2 goes out as one int parameter, in the same call pattern as SetInA and SetInB.
        /// </summary>
        public Status SetP1P2(int p1p2)
        {
            AplFrame frame = new AplFrame(Command.SetP1P2);
            frame.AddParameter(p1p2);

            AplFrame response = _kmpCommunication.GetData(frame);           

            return response.Status;
        }
    }
}
