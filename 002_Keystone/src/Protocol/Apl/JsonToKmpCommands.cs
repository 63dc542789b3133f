/*
 * Turns a request string into a frame with its ToAplFrame extension and sends it through the
 * shared ICommunication. On Ack it returns the reply frame's bytes as one hex string.
 */
using System;
using System.Linq;
using Keystone.Utilities.Log;

namespace Keystone.Protocol.Apl
{
    public class JsonToKmpCommands
    {
        #region logging
        private static readonly ILog Logger = LogManager.GetLog(typeof(JsonToKmpCommands));
        #endregion

        private ICommunication _kmpCommunication;

        public JsonToKmpCommands(ICommunication communication)
        {
            _kmpCommunication = communication;
        }

        public Status GetData(string request, out string answer)
        {

            answer = "";
            AplFrame frame = request.ToAplFrame();

            AplFrame response = _kmpCommunication.GetData(frame);

            if (response.Status == Status.Ack)
            {
                // BitConverter gives pairs such as "3F-10", and removing the dashes yields "3F10".
                // On a non-Ack reply, answer stays empty.
                answer += BitConverter.ToString(response.ToList().ToArray()).Replace("-",string.Empty);              
            }

            return response.Status;
        }
    }
}
