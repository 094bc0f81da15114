using Valtatia.HardwareInterface.DataModels;
using System;

namespace Valtatia.HardwareInterface.Client
{
    /// <summary>
    /// Event data of one reading from a scale
    /// </summary>
    /// <param name="name">Name of the scale</param>
    public class ScaleDataEventArgs(string name, ScaleStatus status, decimal? grossWeight, decimal? netWeight, decimal? tare, decimal? price) : EventArgs
    {
        // Name of the scale
        public string Name { get; set; } = name;
        // Scale data status
        public ScaleStatus Status { get; set; } = status;
        // Gross weight
        public decimal? GrossWeight { get; set; } = grossWeight;
        // Net weight
        public decimal? NetWeight { get; set; } = netWeight;
        // Tare
        public decimal? Tare { get; set; } = tare;
        // Price
        public decimal? Price { get; set; } = price;
    }
}
