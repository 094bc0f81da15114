using System.Collections.Generic;
using Valtatia.HardwareInterface.DataModels.Data;

namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Response to <see cref="MessageScaleGetNamesCmdV1"/>
    /// </summary>
    public class MessageScaleGetNamesResV1 : MessageResponseBase
    {
        /// <summary>
        /// Names of the scales on the server
        /// </summary>
        public List<ScaleEntry> ScaleNames { get; set; } = [];
    }
}
