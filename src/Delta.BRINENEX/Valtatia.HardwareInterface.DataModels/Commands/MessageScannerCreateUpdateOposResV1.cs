namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Response to <see cref="MessageScannerCreateUpdateOposCmdV1"/>
    /// </summary>
    public class MessageScannerCreateUpdateOposResV1 : MessageResponseBase
    {
    }
}
