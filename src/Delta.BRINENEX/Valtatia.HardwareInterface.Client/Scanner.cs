using Valtatia.HardwareInterface.DataModels.Data;
using System;

namespace Valtatia.HardwareInterface.Client
{
    /// <summary>
    /// One named scanner on the server, receiving its barcodes until disposed. Made by <see cref="Interface.GetScanner(string)"/>.
    /// </summary>
    public class Scanner : IDisposable
    {
        /// <summary>
        /// Occurs when a barcode read by this scanner arrives from the server
        /// </summary>
        public event EventHandler<ScanDataEventArgs>? DataReceived;
        /// <summary>
        /// Occurs when the client has connected to the server
        /// </summary>
        public event EventHandler? Connected;
        /// <summary>
        /// Occurs when the client has lost its connection to the server
        /// </summary>
        public event EventHandler? Disconnected;
        /// <summary>
        /// Name of the scanner
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Create scanner object
        /// </summary>
        /// <param name="name">Name of the scanner</param>
        internal Scanner(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Stop receiving barcodes of this scanner
        /// </summary>
        public void Dispose()
        {
            Interface.RemoveScanner(this);
        }

        /// <summary>
        /// Raise <see cref="DataReceived"/> event
        /// </summary>
        /// <param name="message">Barcode received from the server</param>
        internal void OnDataReceived(MessageScanEvent message)
        {
            DataReceived?.Invoke(this, new ScanDataEventArgs(message.Name, message.Barcode));
        }
        /// <summary>
        /// Raise <see cref="Connected"/> event
        /// </summary>
        internal void OnConnected()
        {
            Connected?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Raise <see cref="Disconnected"/> event
        /// </summary>
        internal void OnDisconnected()
        {
            Disconnected?.Invoke(this, EventArgs.Empty);
        }
    }
}
