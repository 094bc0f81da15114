namespace Valtatia.HardwareInterface.DataModels
{
    /// <summary>
    /// Number of stop bits of a serial port
    /// </summary>
    public enum StopBits
    {
        /// <summary>
        /// One stop bit
        /// </summary>
        One,
        /// <summary>
        /// One and a half stop bits
        /// </summary>
        OnePointFive,
        /// <summary>
        /// Two stop bits
        /// </summary>
        Two
    }
}
