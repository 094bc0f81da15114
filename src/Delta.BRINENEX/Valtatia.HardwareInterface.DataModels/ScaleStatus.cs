namespace Valtatia.HardwareInterface.DataModels
{
    /// <summary>
    /// Status of one scale reading
    /// </summary>
    public enum ScaleStatus
    {
        /// <summary>
        /// Weight is stable
        /// </summary>
        Stable,
        /// <summary>
        /// Weight is still changing
        /// </summary>
        Unstable,
        /// <summary>
        /// Scale could not be read
        /// </summary>
        Error
    }
}
