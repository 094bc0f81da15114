namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Response to <see cref="MessageScaleCreateUpdateSerialCmdV1"/>
    /// </summary>
    public class MessageScaleCreateUpdateSerialResV1 : MessageResponseBase
    {
    }
}
