using System;

namespace Keystone.Protocol.Phl
{
    /// <summary>
    /// Interface for the parser stm.
    /// </summary>
    internal interface IParserStm
    {
        /// <summary>
        /// Handles the PHL URx event.
        /// </summary>
        /// <param name="data">The data.</param>
        void HandleEvent(byte data);

        /// <summary>
        /// Resets the parser.
        /// </summary>
        void Reset();

        /// <summary>
        /// Gets or sets the callback.
        /// </summary>
        /// <value>The callback.</value>
        Action<byte> callback { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [caught eof].
        /// </summary>
        /// <value><c>true</c> if [caught eof]; otherwise, <c>false</c>.</value>
        bool CaughtEof { get; set; }

        /// <summary>
        /// How the caught frame ended: EOF, or InvalidCtrl for a control byte that is no escape character.
        /// </summary>
        FrameState FrameState { get; }
    }
}
