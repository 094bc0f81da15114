namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Response to <see cref="MessageScannerDeleteCmdV1"/>
    /// </summary>
    public class MessageScannerDeleteResV1 : MessageResponseBase
    {
    }
}
