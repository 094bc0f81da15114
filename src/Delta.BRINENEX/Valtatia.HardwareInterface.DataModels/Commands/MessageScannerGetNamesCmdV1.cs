namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Command to ask for the list of scanners on the server
    /// </summary>
    public class MessageScannerGetNamesCmdV1 : MessageCommandBase
    {
    }
}
