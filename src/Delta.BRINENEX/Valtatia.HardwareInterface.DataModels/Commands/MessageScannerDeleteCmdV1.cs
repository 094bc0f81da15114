namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Command to delete a scanner from the server
    /// </summary>
    /// <param name="name">Name of the scanner</param>
    public class MessageScannerDeleteCmdV1(string name) : MessageCommandBase
    {
        /// <summary>
        /// Name of the scanner
        /// </summary>
        public string Name { get; set; } = name;
    }
}
