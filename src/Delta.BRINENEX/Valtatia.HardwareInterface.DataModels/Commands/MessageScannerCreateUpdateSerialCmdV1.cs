namespace Valtatia.HardwareInterface.DataModels.Commands
{
    /// <summary>
    /// Command to create or update a serial scanner
    /// </summary>
    /// <param name="name">Name of the scanner</param>
    /// <param name="comPort">Name of the serial port</param>
    /// <param name="baudRate">Communication speed in bits per second</param>
    /// <param name="parity">Parity setting</param>
    /// <param name="dataBits">Number of data bits</param>
    /// <param name="stopBits">Number of stop bits</param>
    /// <param name="rtsCts">Indicates if RTS/CTS hardware flow control is used</param>
    /// <param name="dsrDtr">Indicates if DSR/DTR hardware flow control is used</param>
    /// <param name="xOnXOff">Indicates if XON/XOFF software flow control is used</param>
    public class MessageScannerCreateUpdateSerialCmdV1(string name, string comPort, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsCts, bool dsrDtr, bool xOnXOff) : MessageCommandBase
    {
        /// <summary>
        /// Name of the scanner
        /// </summary>
        public string Name { get; set; } = name;
        /// <summary>
        /// Name of the serial port
        /// </summary>
        public string ComPort { get; set; } = comPort;
        /// <summary>
        /// Communication speed in bits per second
        /// </summary>
        public int BaudRate { get; set; } = baudRate;
        /// <summary>
        /// Parity setting
        /// </summary>
        public Parity Parity { get; set; } = parity;
        /// <summary>
        /// Number of data bits
        /// </summary>
        public int DataBits { get; set; } = dataBits;
        /// <summary>
        /// Number of stop bits
        /// </summary>
        public StopBits StopBits { get; set; } = stopBits;
        /// <summary>
        /// Indicates if RTS/CTS hardware flow control is used
        /// </summary>
        public bool RtsCts { get; set; } = rtsCts;
        /// <summary>
        /// Indicates if DSR/DTR hardware flow control is used
        /// </summary>
        public bool DsrDtr { get; set; } = dsrDtr;
        /// <summary>
        /// Indicates if XON/XOFF software flow control is used
        /// </summary>
        public bool XOnXOff { get; set; } = xOnXOff;
    }
}
