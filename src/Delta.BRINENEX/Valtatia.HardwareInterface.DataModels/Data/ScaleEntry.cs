namespace Valtatia.HardwareInterface.DataModels.Data
{
    /// <summary>
    /// One scale which exists on the server
    /// </summary>
    /// <param name="name">Name of the scale</param>
    public class ScaleEntry(string name)
    {
        /// <summary>
        /// Name of the scale
        /// </summary>
        public string Name { get; set; } = name;
    }
}
