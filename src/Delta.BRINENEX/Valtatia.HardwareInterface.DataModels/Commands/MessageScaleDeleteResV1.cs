namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Response to <see cref="MessageScaleDeleteCmdV1"/>
    /// </summary>
    public class MessageScaleDeleteResV1 : MessageResponseBase
    {
    }
}
