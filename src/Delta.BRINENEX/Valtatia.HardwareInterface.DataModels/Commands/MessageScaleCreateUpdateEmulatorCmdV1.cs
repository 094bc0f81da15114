namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Command to create or update an emulated scale
    /// </summary>
    /// <param name="name">Name of the scale</param>
    public class MessageScaleCreateUpdateEmulatorCmdV1(string name) : MessageCommandBase
    {
        /// <summary>
        /// Name of the scale
        /// </summary>
        public string Name { get; set; } = name;
    }
}
