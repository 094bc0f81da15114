namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Response to <see cref="MessageScannerCreateUpdateEmulatorCmdV1"/>
    /// </summary>
    public class MessageScannerCreateUpdateEmulatorResV1 : MessageResponseBase
    {
    }
}
