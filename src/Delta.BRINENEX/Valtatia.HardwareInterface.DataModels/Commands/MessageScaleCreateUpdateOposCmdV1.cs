namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Command to create or update an OPOS scale
    /// </summary>
    /// <param name="name">Name of the scale</param>
    /// <param name="deviceName">OPOS device name</param>
    /// <param name="polling">Ask for scale reading on regular basis</param>
    public class MessageScaleCreateUpdateOposCmdV1(string name, string deviceName, bool polling) : MessageCommandBase
    {
        /// <summary>
        /// Name of the scale
        /// </summary>
        public string Name { get; set; } = name;
        /// <summary>
        /// OPOS device name
        /// </summary>
        public string DeviceName { get; set; } = deviceName;
        /// <summary>
        /// Ask for scale reading on regular basis
        /// </summary>
        public bool Polling { get; set; } = polling;
    }
}
