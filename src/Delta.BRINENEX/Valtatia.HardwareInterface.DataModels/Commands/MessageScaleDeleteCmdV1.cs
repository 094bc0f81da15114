namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Command to delete a scale from the server
    /// </summary>
    /// <param name="name">Name of the scale</param>
    public class MessageScaleDeleteCmdV1(string name) : MessageCommandBase
    {
        /// <summary>
        /// Name of the scale
        /// </summary>
        public string Name { get; set; } = name;
    }
}
