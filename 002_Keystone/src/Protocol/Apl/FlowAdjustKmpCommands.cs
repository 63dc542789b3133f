/*
 * Sends the flow-adjustment set and read requests for the adjustment set chosen by AID, in a plain
 * form and a legal-event form that adds an eb byte, over the shared ICommunication. The set
 * methods validate their inputs, then send the password, AID, the 16-character user id as bytes
 * and the 15 points. They turn an Ack into Nack unless the reply echoes AID and has bit 0 of its
 * second byte set. The read methods parse a fixed layout: AID echo at 0, four 32-bit values from
 * 1, the user id at 17 to 32 and two-byte points from 33.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Keystone.Utilities.Log;

namespace Keystone.Protocol.Apl
{
    public class FlowAdjustKmpCommands
    {
        #region logging
        private static readonly ILog Logger = LogManager.GetLog(typeof(FlowAdjustKmpCommands));
        #endregion

        private ICommunication _kmpCommunication;

        public FlowAdjustKmpCommands(ICommunication communication)
        {
            _kmpCommunication = communication;
        }

        public Status SetAdjustment(ushort password, byte AID, string UserID, List<ushort> adjustmentPoints)
        {
            // Both checks run before the frame is built, so a wrong point count or user id length
            // throws and nothing is sent.
            if (adjustmentPoints.Count != 15) throw new ArgumentOutOfRangeException("Adjustmentpoints Must be a list of 15 points");
            if (UserID.Length != 16) throw new ArgumentException("UserID must be 16 bytes");

            AplFrame frame = new AplFrame(Command.FlowAdjustmentSetAdjustment);
            frame.AddParameter(password);
            frame.AddParameter(AID);
            // Each char is cast to a single byte, so the 16 checked characters always give 16
            // bytes.
            frame.AddParameter(UserID.ToArray().Select(c=>(byte)c).ToArray().ToList());
            frame.AddParameter(adjustmentPoints);

            AplFrame response = _kmpCommunication.GetData(frame);

            
            if (response.Status == Status.Ack)
            {
                // Example: a reply with Parameters[0] equal to AID and Parameters[1] equal to 0x03
                // passes, while 0x02 or a different AID yields Nack.
                if ((response.Parameters[1] & 0x01) == 0x01 && AID == response.Parameters[0])
                {
                    
                    return Status.Ack;
                }
                else
                {
                    
                    return Status.Nack;
                }
            }
            return response.Status;
        }

        public Status ReadAdjustment(byte AID, ref string UserId, List<uint> rList, List<ushort> apList)
        {
            AplFrame frame = new AplFrame(Command.FlowAdjustmentReadAdjustment);
            frame.AddParameter(AID);

            AplFrame response = _kmpCommunication.GetData(frame);
            if (response.Status == Status.Ack)
            {
                // A reply for another AID is reported as Nack and leaves UserId and both lists
                // untouched.
                if (AID == response.Parameters[0])
                {
                    rList.Add(response.Parameters.ToUInt(1));
                    rList.Add(response.Parameters.ToUInt(5));
                    rList.Add(response.Parameters.ToUInt(9));
                    rList.Add(response.Parameters.ToUInt(13));

                    UserId = Encoding.ASCII.GetString(response.Parameters.GetRange(17, 16).ToArray());
                        
                     // Reads every two-byte value up to the end of the reply; a 63-byte reply
                     // gives points at 33, 35 up to 61, which is 15 points.
                     for(int x = 33;x < response.Parameters.Count;x += 2)
                    {
                        apList.Add(response.Parameters.ToUShort(x));
                    }

                    return Status.Ack;
                }
                else
                {
                    return Status.Nack;
                }
            }

            return response.Status;
        }

        public Status SetLegalEvent(ushort password, byte AID, string UserID, List<ushort> adjustmentPoints, byte eb)
        {
            if (adjustmentPoints.Count != 15) throw new ArgumentOutOfRangeException("Adjustmentpoints Must be a list of 15 points");
            if (UserID.Length != 16) throw new ArgumentException("UserID must be 16 bytes");

            AplFrame frame = new AplFrame(Command.FlowAdjustmentSetLegalEvent);

            frame.AddParameter(password);
            frame.AddParameter(AID);
            frame.AddParameter(UserID.ToArray().Select(c => (byte)c).ToArray().ToList());
            frame.AddParameter(adjustmentPoints);
            // eb follows the points as the last parameter, matching where ReadLegalEvent takes it
            // from.
            frame.AddParameter(eb);

            AplFrame response = _kmpCommunication.GetData(frame);

            if (response.Status == Status.Ack)
            {
                if ((response.Parameters[1] & 0x01) == 0x01 && AID == response.Parameters[0])
                {
                    return Status.Ack;
                }
                else
                {
                    return Status.Nack;
                }
            }
            return response.Status;
        }

        public Status ReadLegalEvent(byte AID, ref string UserId, List<uint> rList, List<ushort> apList, out byte eb)
        {
            AplFrame frame = new AplFrame(Command.FlowAdjustmentReadLegelEvent);
            frame.AddParameter(AID);

            eb = 0xff;

            AplFrame response = _kmpCommunication.GetData(frame);
            if (response.Status == Status.Ack)
            {
                if (AID == response.Parameters[0])
                {
                    rList.Add(response.Parameters.ToUInt(1));
                    rList.Add(response.Parameters.ToUInt(5));
                    rList.Add(response.Parameters.ToUInt(9));
                    rList.Add(response.Parameters.ToUInt(13));

                    UserId = Encoding.ASCII.GetString(response.Parameters.GetRange(17, 16).ToArray());

                    // The bound keeps the loop off the final byte, which holds eb. With a 64-byte
                    // reply the loop reads x = 33 to 61, giving 15 points, and eb comes from index
                    // 63.
                    for (int x = 33; x < response.Parameters.Count-2; x += 2)
                    {
                        apList.Add(response.Parameters.ToUShort(x));
                    }

                    eb = response.Parameters[response.Parameters.Count - 1];
                    return Status.Ack;
                }
                else
                {
                    return Status.Nack;
                }
            }

            return response.Status;
        }
    }
}
