using System.Collections.Generic;
using Valtatia.HardwareInterface.DataModels.Data;

namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Response to <see cref="MessageScannerGetNamesCmdV1"/>
    /// </summary>
    public class MessageScannerGetNamesResV1 : MessageResponseBase
    {
        /// <summary>
        /// Names of the scanners on the server
        /// </summary>
        public List<ScannerEntry> ScannerNames { get; set; } = [];
    }
}
