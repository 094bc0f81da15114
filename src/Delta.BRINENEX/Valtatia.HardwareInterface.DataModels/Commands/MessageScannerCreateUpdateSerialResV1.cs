namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Response to <see cref="MessageScannerCreateUpdateSerialCmdV1"/>
    /// </summary>
    public class MessageScannerCreateUpdateSerialResV1 : MessageResponseBase
    {
    }
}
