using System;

namespace Valtatia.HardwareInterface.DataModels
{
    /// <summary>
    /// Base of every response sent from the server to the client
    /// </summary>
    public abstract class MessageResponseBase : MessageBase
    {
        /// <summary>
        /// ID of the command which this response answers
        /// </summary>
        public Guid CommandID { get; set; }
    }
}
