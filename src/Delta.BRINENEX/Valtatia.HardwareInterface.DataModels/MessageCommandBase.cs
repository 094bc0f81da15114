using System;

namespace Valtatia.HardwareInterface.DataModels
{
    /// <summary>
    /// Base of every command sent from the client to the server
    /// </summary>
    public abstract class MessageCommandBase : MessageBase
    {
        /// <summary>
        /// ID of this command, new for each command
        /// </summary>
        public Guid CommandID { get; set; } = Guid.NewGuid();
    }
}
