namespace Valtatia.HardwareInterface.DataModels.Data
{
    /// <summary>
    /// One scanner which exists on the server
    /// </summary>
    /// <param name="name">Name of the scanner</param>
    public class ScannerEntry(string name)
    {
        /// <summary>
        /// Name of the scanner
        /// </summary>
        public string Name { get; set; } = name;
    }
}
