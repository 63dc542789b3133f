/*
 * Wraps the file-download requests of an APL link. Each public method builds one AplFrame for its
 * command and adds the caller's arguments as parameters in a fixed order. It then sends the frame
 * through the shared ICommunication with a single GetData call and returns the reply status. Apart
 * from that communication object the class holds no state, so the caller must pass the same
 * session id to the prepare, write, verify, execute and abort requests. Reply details come back
 * through out parameters or caller lists, which keep their sentinel or stay unchanged unless the
 * reply is Ack.
 */
using System;
using System.Collections.Generic;
using Keystone.Utilities.Log;

namespace Keystone.Protocol.Apl
{
    public class FileDownloadKmpCommands
    {
        #region logging
        private static readonly ILog Logger = LogManager.GetLog(typeof(FileDownloadKmpCommands));
        #endregion

        private ICommunication _kmpCommunication;

        public FileDownloadKmpCommands(ICommunication communication)
        {
            _kmpCommunication = communication;
        }

        public Status GetNonce(byte keyType, List<byte> nOnce)
        {
            AplFrame frame = new AplFrame(Command.FileDownloadGetNonce);
            frame.AddParameter(keyType);
            AplFrame response = _kmpCommunication.GetData(frame);
            // The nonce is taken only when the reply echoes this command, is Ack, carries 0 in its
            // first parameter byte and echoes the requested key type in its second. Otherwise
            // nOnce is left as it was, yet the reply status is still returned, so an Ack result
            // alone does not prove a nonce was added.
            if (response.Command == Command.FileDownloadGetNonce && response.Status == Status.Ack && response.Parameters[0] == 0 && keyType == response.Parameters[1])
            {
                // Appends exactly four bytes, taken from parameter indices 2 to 5.
                nOnce.AddRange(response.Parameters.GetRange(2, 4));
            }

            return response.Status;
        }

        public Status FilePrepareDownload(uint sessionId, uint partyId, byte fileType, uint fileSize, ushort blockSize, out byte downloadStatus)
        {
            // 0xff marks that no download status arrived; it is replaced by the first reply byte
            // only on Ack, the same pattern the write, verify, execute and abort methods use.
            downloadStatus = 0xff;
            AplFrame frame = new AplFrame(Command.FileDownloadFilePrepare);
            frame.AddParameter(sessionId);
            frame.AddParameter(partyId);
            frame.AddParameter(fileType);
            frame.AddParameter(fileSize);
            frame.AddParameter(blockSize);

            AplFrame response = _kmpCommunication.GetData(frame);

            if (response.Status == Status.Ack)
                downloadStatus = response.Parameters[0];

            return response.Status;
        }

        public Status FileWrite(uint sessionId, ushort blockId, List<byte> fileData, out byte writeStatus)
        {
            writeStatus = 0xff;
            AplFrame frame = new AplFrame(Command.FileDownloadFileWrite);
            frame.AddParameter(sessionId);
            frame.AddParameter(blockId);
            frame.AddParameter(fileData);

            AplFrame response = _kmpCommunication.GetData(frame);
            if (response.Status == Status.Ack)
                writeStatus = response.Parameters[0];

            return response.Status;
        }

        public Status VerifyData(uint sessionId, List<ushort> missingBlocks, out byte verifyDataStatus, out ushort totalMissing)
        {
            // Checked before anything is sent, so a null list never reaches the link.
            if (missingBlocks == null) throw new ArgumentNullException("missingBlocks must not be null");

            verifyDataStatus = 0xff;
            totalMissing = 0xffff;

            AplFrame frame = new AplFrame(Command.FileDownloadFileVerifyData);
            frame.AddParameter(sessionId);

            AplFrame response = _kmpCommunication.GetData(frame);
            if (response.Status == Status.Ack)
            {
                verifyDataStatus = response.Parameters[0];
                // Only status byte 0 carries the missing-block report: bytes 1 and 2 give
                // totalMissing, byte 3 is how many block ids follow, and the ids start at index 4,
                // two bytes each. For example, byte 3 equal to 3 makes the loop read offsets 4, 6
                // and 8.
                if (verifyDataStatus == 0)
                {
                    totalMissing = response.Parameters.ToUShort(1);

                    for (int i = 0, offset = 4; i < response.Parameters[3]; i++, offset += 2)
                    {
                        missingBlocks.Add(response.Parameters.ToUShort(offset));
                    }
                }
            }

            return response.Status;
        }

        public Status ExecuteProgramming(uint sessionId, uint partyId, byte fileType, List<byte> MAC, out byte executeInfo)
        {
            
            executeInfo = 0xff;
            AplFrame frame = new AplFrame(Command.FileDownloadFileExecuteProgramming);
            frame.AddParameter(sessionId);
            frame.AddParameter(partyId);
            frame.AddParameter(fileType);
            // A MAC of any length other than 16, including an empty list, is replaced by sixteen
            // zero bytes so the frame keeps its layout; only a 16-byte MAC is sent as given.
            if (MAC.Count != 16)
            {
                for (int i = 0; i < 16; i++)
                {
                    frame.AddParameter((byte)0);
                }
            }
            else
            {
                frame.AddParameter(MAC);
            }
            AplFrame response = _kmpCommunication.GetData(frame);
            if (response.Status == Status.Ack)
            {
                executeInfo = response.Parameters[0];
            }

            return response.Status;
        }

        public Status DownloadAbort(uint sessionId, out byte downloadStatus)
        {
            downloadStatus = 0xff;
            AplFrame frame = new AplFrame(Command.FileDownloadAbortDownload);
            frame.AddParameter(sessionId);

            AplFrame response = _kmpCommunication.GetData(frame);
            if (response.Status == Status.Ack)
            {
                downloadStatus = response.Parameters[0];
            }

            return response.Status;
        }        
    }
}
