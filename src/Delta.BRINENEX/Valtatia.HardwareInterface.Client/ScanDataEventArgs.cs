using Valtatia.HardwareInterface.DataModels;
using System;

namespace Valtatia.HardwareInterface.Client
{
    /// <summary>
    /// Event data of one barcode read by a scanner
    /// </summary>
    /// <param name="name">Name of the scanner</param>
    public class ScanDataEventArgs(string name, string barcode) : EventArgs
    {
        // Name of the scanner
        public string Name { get; set; } = name;
        // Scanned barcode
        public string Barcode { get; set; } = barcode;
    }
}
