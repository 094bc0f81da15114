using Valtatia.HardwareInterface.DataModels.Data;
using System;

namespace Valtatia.HardwareInterface.Client
{
    /// <summary>
    /// One named scale on the server, receiving its readings until disposed. Made by <see cref="Interface.GetScale(string)"/>.
    /// </summary>
    public class Scale : IDisposable
    {
        /// <summary>
        /// Occurs when a reading of this scale arrives from the server
        /// </summary>
        public event EventHandler<ScaleDataEventArgs>? DataReceived;
        /// <summary>
        /// Occurs when the client has connected to the server
        /// </summary>
        public event EventHandler? Connected;
        /// <summary>
        /// Occurs when the client has lost its connection to the server
        /// </summary>
        public event EventHandler? Disconnected;
        /// <summary>
        /// Name of the scale
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Create scale object
        /// </summary>
        /// <param name="name">Name of the scale</param>
        internal Scale(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Stop receiving readings of this scale
        /// </summary>
        public void Dispose()
        {
            Interface.RemoveScale(this);
        }

        /// <summary>
        /// Raise <see cref="DataReceived"/> event
        /// </summary>
        /// <param name="message">Reading received from the server</param>
        internal void OnDataReceived(MessageScaleEvent message)
        {
            DataReceived?.Invoke(this, new ScaleDataEventArgs(message.Name, message.Status, message.GrossWeight, message.NetWeight, message.Tare, message.Price));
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
