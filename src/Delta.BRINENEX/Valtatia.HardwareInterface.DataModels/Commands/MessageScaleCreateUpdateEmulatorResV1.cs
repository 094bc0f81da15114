namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Response to <see cref="MessageScaleCreateUpdateEmulatorCmdV1"/>
    /// </summary>
    public class MessageScaleCreateUpdateEmulatorResV1 : MessageResponseBase
    {
    }
}
