namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Command to ask for the list of scales on the server
    /// </summary>
    public class MessageScaleGetNamesCmdV1 : MessageCommandBase
    {
    }
}
