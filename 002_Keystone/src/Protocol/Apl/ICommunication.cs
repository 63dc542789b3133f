namespace Keystone.Protocol.Apl
{
    /// <summary>
    /// Interface for the application layer.
    /// </summary>
    public interface ICommunication
    {
        /// <summary>
        /// Gets the AplFrame.
        /// </summary>
        /// <param name="outgoing">The outgoing AplFrame.</param>
        /// <returns>Return the incoming AplFrame.</returns>
        AplFrame GetData(AplFrame outgoing);

        /// <summary>
        /// Sends a pre-amble.
        /// </summary>
        void PreAmble();

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>The timeout.</value>
        int Timeout { get; set; }

        /// <summary>
        /// Gets or sets the retries.
        /// </summary>
        /// <value>The retries.</value>
        uint Retries { get; set; }
    }
}
