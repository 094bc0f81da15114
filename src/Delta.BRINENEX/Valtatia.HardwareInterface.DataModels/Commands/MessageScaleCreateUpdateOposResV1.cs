namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Response to <see cref="MessageScaleCreateUpdateOposCmdV1"/>
    /// </summary>
    public class MessageScaleCreateUpdateOposResV1 : MessageResponseBase
    {
    }
}
