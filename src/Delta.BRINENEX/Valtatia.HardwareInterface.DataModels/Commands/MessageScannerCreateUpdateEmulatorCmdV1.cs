namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Command to create or update an emulated scanner
    /// </summary>
    /// <param name="name">Name of the scanner</param>
    public class MessageScannerCreateUpdateEmulatorCmdV1(string name) : MessageCommandBase
    {
        /// <summary>
        /// Name of the scanner
        /// </summary>
        public string Name { get; set; } = name;
    }
}
