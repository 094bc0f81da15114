namespace Valtatia.HardwareInterface.DataModels.Data
{
    /// <summary>
    /// One reading of a scale, sent from the server to the client
    /// </summary>
    /// <param name="name">Name of the scale</param>
    /// <param name="status">Status of the reading</param>
    /// <param name="grossWeight">Gross weight</param>
    /// <param name="netWeight">Net weight</param>
    /// <param name="tare">Tare</param>
    /// <param name="price">Price</param>
    public class MessageScaleEvent(string name, ScaleStatus status, decimal? grossWeight, decimal? netWeight, decimal? tare, decimal? price) : MessageBase
    {
        /// <summary>
        /// Name of the scale
        /// </summary>
        public string Name { get; set; } = name;
        /// <summary>
        /// Status of the reading
        /// </summary>
        public ScaleStatus Status { get; set; } = status;
        /// <summary>
        /// Gross weight
        /// </summary>
        public decimal? GrossWeight { get; set; } = grossWeight;
        /// <summary>
        /// Net weight
        /// </summary>
        public decimal? NetWeight { get; set; } = netWeight;
        /// <summary>
        /// Tare
        /// </summary>
        public decimal? Tare { get; set; } = tare;
        /// <summary>
        /// Price
        /// </summary>
        public decimal? Price { get; set; } = price;
    }
}
