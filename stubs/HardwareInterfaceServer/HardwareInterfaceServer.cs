// Stand-in for the real Valtatia hardware server, which drives real scales and scanners and is not rebuilt here.
using Valtatia.HardwareInterface.DataModels;
using Valtatia.HardwareInterface.DataModels.Commands;
using Valtatia.HardwareInterface.DataModels.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Valtatia.HardwareInterface.Server
{
    /// <summary>
    /// Stand-in for the hardware server: answers the commands of one client at a time on the named pipe,
    /// keeps scales and scanners in memory and sends the readings and barcodes of emulated devices.
    /// </summary>
    public class HardwareInterfaceServer : IDisposable
    {
        /// <summary>
        /// Name of the communication channel to the client
        /// </summary>
        private const string PIPE_NAME = "ValtatiaHardwareInterface";
        /// <summary>
        /// Text encoding without UTF8 magic number
        /// </summary>
        private static readonly UTF8Encoding __textEncoding = new(false);
        /// <summary>
        /// <see cref="CancellationTokenSource"/> to signal the server task to finish
        /// </summary>
        private readonly CancellationTokenSource _cancellationSource = new();
        /// <summary>
        /// Lock to keep messages written to the client whole
        /// </summary>
        private readonly object _writeLock = new();
        /// <summary>
        /// Task which accepts clients and answers their commands
        /// </summary>
        private Task? _task;
        /// <summary>
        /// Stream of the connected client, if any
        /// </summary>
        private NamedPipeServerStream? _stream;

        /// <summary>
        /// Scales by name, each with the command which created or last updated it
        /// </summary>
        public Dictionary<string, MessageCommandBase> Scales { get; } = [];
        /// <summary>
        /// Scanners by name, each with the command which created or last updated it
        /// </summary>
        public Dictionary<string, MessageCommandBase> Scanners { get; } = [];

        /// <summary>
        /// Start listening for clients
        /// </summary>
        public void Start()
        {
            _task = Task.Run(() => RunAsync(_cancellationSource.Token));
        }

        /// <summary>
        /// Stop listening and drop the connected client
        /// </summary>
        public void Dispose()
        {
            _cancellationSource.Cancel();
            _task?.Wait();
            _cancellationSource.Dispose();
        }

        /// <summary>
        /// Send the reading or barcode of an emulated device, given as a line
        /// <c>scale NAME STATUS GROSS NET TARE PRICE</c> or <c>scan NAME BARCODE</c>
        /// </summary>
        /// <param name="line">Line to send</param>
        /// <returns>False if the line has neither form</returns>
        public bool HandleInputLine(string line)
        {
            string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts is ["scan", var scanner, var barcode])
                Send(new MessageScanEvent(scanner, barcode));
            else if (parts is ["scale", var scale, var status, var gross, var net, var tare, var price] && Enum.TryParse(status, true, out ScaleStatus scaleStatus))
                Send(new MessageScaleEvent(scale, scaleStatus, ParseValue(gross), ParseValue(net), ParseValue(tare), ParseValue(price)));
            else
                return false;
            return true;
        }

        /// <summary>
        /// Accept one client after another and answer its commands until cancelled
        /// </summary>
        /// <param name="cancellationToken">Cancellation token, which will ask the task to finish</param>
        private async Task RunAsync(CancellationToken cancellationToken)
        {
            var readBuffer = new byte[1024];
            var messageBytes = new List<byte>();
            while (!cancellationToken.IsCancellationRequested)
            {
                using var stream = new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    await stream.WaitForConnectionAsync(cancellationToken);
                    _stream = stream;
                    messageBytes.Clear();
                    int bytesRead;
                    while ((bytesRead = await stream.ReadAsync(readBuffer, cancellationToken)) > 0)
                    {
                        for (int i = 0; i < bytesRead; i++)
                        {
                            if (readBuffer[i] != 0)
                                messageBytes.Add(readBuffer[i]);
                            else
                            {
                                HandleMessage(__textEncoding.GetString(messageBytes.ToArray()));
                                messageBytes.Clear();
                            }
                        }
                    }
                }
                catch (Exception e) when (e is OperationCanceledException or IOException)
                { }
                finally
                {
                    _stream = null;
                }
            }
        }

        /// <summary>
        /// Answer one command from the client
        /// </summary>
        /// <param name="jsonText">Message as JSON</param>
        private void HandleMessage(string jsonText)
        {
            if (JsonSerializer.Deserialize<MessageBase>(jsonText) is not MessageCommandBase command)
                return;
            MessageResponseBase? response = command switch
            {
                MessageScaleCreateUpdateEmulatorCmdV1 c => Keep(Scales, c.Name, c, new MessageScaleCreateUpdateEmulatorResV1()),
                MessageScaleCreateUpdateSerialCmdV1 c => Keep(Scales, c.Name, c, new MessageScaleCreateUpdateSerialResV1()),
                MessageScaleCreateUpdateOposCmdV1 c => Keep(Scales, c.Name, c, new MessageScaleCreateUpdateOposResV1()),
                MessageScaleDeleteCmdV1 c => Remove(Scales, c.Name, new MessageScaleDeleteResV1()),
                MessageScaleGetNamesCmdV1 => new MessageScaleGetNamesResV1 { ScaleNames = GetNames(Scales).ConvertAll(name => new ScaleEntry(name)) },
                MessageScannerCreateUpdateEmulatorCmdV1 c => Keep(Scanners, c.Name, c, new MessageScannerCreateUpdateEmulatorResV1()),
                MessageScannerCreateUpdateSerialCmdV1 c => Keep(Scanners, c.Name, c, new MessageScannerCreateUpdateSerialResV1()),
                MessageScannerCreateUpdateOposCmdV1 c => Keep(Scanners, c.Name, c, new MessageScannerCreateUpdateOposResV1()),
                MessageScannerDeleteCmdV1 c => Remove(Scanners, c.Name, new MessageScannerDeleteResV1()),
                MessageScannerGetNamesCmdV1 => new MessageScannerGetNamesResV1 { ScannerNames = GetNames(Scanners).ConvertAll(name => new ScannerEntry(name)) },
                _ => null
            };
            if (response == null)
                return;
            response.CommandID = command.CommandID;
            Send(response);
        }

        /// <summary>
        /// Send a message to the connected client; without a client the message is dropped
        /// </summary>
        /// <param name="message">Message to send</param>
        private void Send(MessageBase message)
        {
            byte[] rawBytes = __textEncoding.GetBytes(JsonSerializer.Serialize(message) + "\0");
            lock (_writeLock)
            {
                try
                {
                    _stream?.Write(rawBytes);
                }
                catch (Exception e) when (e is IOException or ObjectDisposedException)
                { }
            }
        }

        /// <summary>
        /// Create or replace a device with its command
        /// </summary>
        /// <param name="devices">Devices of one kind</param>
        /// <param name="name">Name of the device</param>
        /// <param name="command">Command which creates or updates the device</param>
        /// <param name="response">Response to the command</param>
        /// <returns><paramref name="response"/></returns>
        private static MessageResponseBase Keep(Dictionary<string, MessageCommandBase> devices, string name, MessageCommandBase command, MessageResponseBase response)
        {
            lock (devices)
                devices[name] = command;
            return response;
        }
        /// <summary>
        /// Remove a device
        /// </summary>
        /// <param name="devices">Devices of one kind</param>
        /// <param name="name">Name of the device</param>
        /// <param name="response">Response to the command</param>
        /// <returns><paramref name="response"/></returns>
        private static MessageResponseBase Remove(Dictionary<string, MessageCommandBase> devices, string name, MessageResponseBase response)
        {
            lock (devices)
                devices.Remove(name);
            return response;
        }
        /// <summary>
        /// Names of the devices of one kind
        /// </summary>
        /// <param name="devices">Devices of one kind</param>
        /// <returns>List of names</returns>
        private static List<string> GetNames(Dictionary<string, MessageCommandBase> devices)
        {
            lock (devices)
                return [.. devices.Keys];
        }
        /// <summary>
        /// Parse a value of a reading; anything else than a number means no value
        /// </summary>
        /// <param name="text">Value as text</param>
        /// <returns>Value or null</returns>
        private static decimal? ParseValue(string text)
        {
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value) ? value : null;
        }
    }
}
