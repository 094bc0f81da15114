namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Command to create or update an OPOS scanner
    /// </summary>
    /// <param name="name">Name of the scanner</param>
    /// <param name="deviceName">OPOS device name</param>
    public class MessageScannerCreateUpdateOposCmdV1(string name, string deviceName) : MessageCommandBase
    {
        /// <summary>
        /// Name of the scanner
        /// </summary>
        public string Name { get; set; } = name;
        /// <summary>
        /// OPOS device name
        /// </summary>
        public string DeviceName { get; set; } = deviceName;
    }
}
