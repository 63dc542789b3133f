using System.Collections.Generic;
using Keystone.Utilities.Log;

namespace Keystone.Protocol.Apl
{
    /// <summary>
    /// Implements the Production KMP commands
    /// </summary>
    public class ProductionKmpCommands
    {
        private ICommunication _kmpCommunication;

        private static readonly ILog Logger = LogManager.GetLog(typeof(ProductionKmpCommands));
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="communication"></param>
        public ProductionKmpCommands(ICommunication communication)
        {
            _kmpCommunication = communication;
        }
        /// <summary>
        /// Requests for integration by radio
        /// </summary>
        /// <param name="ctr">Radio control byte</param>
        /// <param name="noIntegrations">Number of integrations to perform, the response also never more than 4</param>
        /// <param name="volumen">1 x volume in water litres, 1 byte register in meter ".7.53.3"</param>
        /// <returns></returns>
        public Status AutoIntegrate(byte ctr, byte noIntegrations, ushort volumen)
        {
            AplFrame com = new AplFrame(Command.AutoIntegrate);
            com.AddParameter(ctr);
            com.AddParameter(noIntegrations);
            // Volume goes out as 2 big-endian bytes after the control byte and the integration
            // count.
            com.AddParameter(volumen);
            AplFrame responce = _kmpCommunication.GetData(com);
            return responce.Status;
        }

        /// <summary>
        /// HLCVoltageTest
        /// </summary>
        /// <param name="RFPowerLevel">Power level to the Rf module from 0x01 to 0x08 where 0x08 is the highest power level</param>
        /// <param name="responce">Receives the parameters of the reply</param>
        /// <returns>Status</returns>
        public Status HLCVoltageTest(byte RFPowerLevel, List<byte> responce)
        {
            AplFrame command = new AplFrame(Command.HLCVoltageTest);
            command.AddParameter(RFPowerLevel);
            AplFrame resp = _kmpCommunication.GetData(command);
            if (resp.Status==Status.Ack)
            {
                responce.AddRange(resp.Parameters.GetRange(0, resp.Parameters.Count));
            }
            return resp.Status;

        }

        /// <summary>
        /// Requests for integration by radio telegram with calculation
        /// </summary>
        /// <param name="ctr">Radio control byte</param>
        /// <param name="noIntegrations">Number of integrations to perform, the response also never more than 4</param>
        /// <param name="volumen">1 x volume in water litres, 1 byte register in meter ".7.53.3"</param>
        /// <param name="temperatur1">Temperatur 1. 2 byte signed register in meter. Skal ligge i registeret i stedet for de hardkodede temper</param>
        /// <param name="temperatur2">Temperatur 2. 2 byte signed register in meter. Skal ligge i registeret i stedet for de hardkodede temper</param>
        /// <returns></returns>
        public Status AutoIntegrateCalculation(byte ctr, byte noIntegrations, ushort volumen, uint temperatur1, uint temperatur2)
        {
            AplFrame com = new AplFrame(Command.AutoIntegrateCalculation);
            com.AddParameter(ctr);
            com.AddParameter(noIntegrations);
            com.AddParameter(volumen);
            // Each temperature goes out as a 4-byte big-endian value.
            com.AddParameter(temperatur1);
            com.AddParameter(temperatur2);
            AplFrame responce = _kmpCommunication.GetData(com);
            return responce.Status;
        }


        /// <summary>
        /// HighResUpdated
        /// </summary>
        /// <param name="timeout">Timeout in seconds the meter have to have respond to the request within</param>
        /// <param name="V1HighRes">HighRes for V1</param>
        /// <returns>Status</returns>
        public Status GetHighResUpdated(int timeout, ref uint V1HighRes)
        {
            AplFrame command = new AplFrame(Command.HighResUpdated);
            // The timeout is swapped for this one request and restored afterwards; if GetData
            // throws, the old value is not restored.
            int oldTimeout=_kmpCommunication.Timeout;
            _kmpCommunication.Timeout = timeout;
            AplFrame responce = _kmpCommunication.GetData(command);
            if (responce.Status==Status.Ack)
            {
                // The first four parameter bytes are read as a big-endian uint; V1HighRes is only
                // changed on Ack.
                V1HighRes = responce.Parameters.ToUInt(0, true);
            }
            _kmpCommunication.Timeout = oldTimeout;
            return responce.Status;

        }

       


        /// <summary>
        /// PowerTest
        /// </summary>
        /// <param name="standby">1 byte standby parameter</param>
        /// <returns>Status</returns>
        public Status PowerTest(byte standby)
        {
            AplFrame command = new AplFrame(Command.PowerTest);
            command.AddParameter(standby);
            AplFrame responce = _kmpCommunication.GetData(command);
            return responce.Status;

        }

        /// <summary>
        /// Prepares and locks the meter for production settings.
        /// </summary>
        public Status ProductionReset(ushort password)
        {
            // The enum member is named ProductionRest and is used as it stands.
            AplFrame command = new AplFrame(Command.ProductionRest);
            command.AddParameter(password);
            AplFrame responce = _kmpCommunication.GetData(command);
            return responce.Status;

        }

        /// <summary>
        /// Normalize the meter e.g. resets battery start date etc.
        /// </summary>
        /// <remarks>Should be used as the last step in the production flow.</remarks>
        public Status ProductionInit()
        {
            AplFrame command = new AplFrame(Command.ProductionInit);
            AplFrame responce = _kmpCommunication.GetData(command);
            return responce.Status;

        }


    }
}
