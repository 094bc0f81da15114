namespace Valtatia.HardwareInterface.DataModels.Data
{
    /// <summary>
    /// One barcode read by a scanner, sent from the server to the client
    /// </summary>
    /// <param name="name">Name of the scanner</param>
    /// <param name="barcode">Scanned barcode</param>
    public class MessageScanEvent(string name, string barcode) : MessageBase
    {
        /// <summary>
        /// Name of the scanner
        /// </summary>
        public string Name { get; set; } = name;
        /// <summary>
        /// Scanned barcode
        /// </summary>
        public string Barcode { get; set; } = barcode;
    }
}
