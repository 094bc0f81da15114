namespace Valtatia.HardwareInterface.DataModels
{
    /// <summary>
    /// Parity setting of a serial port
    /// </summary>
    public enum Parity
    {
        /// <summary>
        /// No parity bit
        /// </summary>
        None,
        /// <summary>
        /// Parity bit makes the count of set bits odd
        /// </summary>
        Odd,
        /// <summary>
        /// Parity bit makes the count of set bits even
        /// </summary>
        Even,
        /// <summary>
        /// Parity bit is always set
        /// </summary>
        Mark,
        /// <summary>
        /// Parity bit is always clear
        /// </summary>
        Space
    }
}
