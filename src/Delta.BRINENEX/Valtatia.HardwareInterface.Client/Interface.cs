using Valtatia.HardwareInterface.DataModels;
using Valtatia.HardwareInterface.DataModels.Data;
using Valtatia.HardwareInterface.DataModels.Commands;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace Valtatia.HardwareInterface.Client
{
    /// <summary>
    /// Interface for the Valtatia Hardware Interface communication with the server
    /// </summary>
    public static class Interface
    {
        /// <summary>
        /// Name of the communication channel to the server
        /// </summary>
        private const string PIPE_NAME = "ValtatiaHardwareInterface";
        /// <summary>
        /// Size of the buffer used to store a single chung of data read from the server
        /// </summary>
        private const int READ_BUFFER_SIZE = 1024;
        /// <summary>
        /// Initial size of the protocol buffer to store the current protocol message
        /// </summary>
        private const int PROTOCOL_BUFFER_INITIAL_SIZE = 1024;
        /// <summary>
        /// Rate on how fast to grow protocol buffer when resinzing is needed
        /// </summary>
        private const float PROTOCOL_BUFFER_GROWTH_RATE = 2;

        /// <summary>
        /// Text encoding without UTF8 magic number
        /// </summary>
        private static readonly UTF8Encoding __textEncoding = new(false);
        /// <summary>
        /// List of managed scale instances
        /// </summary>
        private static readonly List<Scale> __scaleDevices = [];
        /// <summary>
        /// List of managed scanner instances
        /// </summary>
        private static readonly List<Scanner> __scannerDevices = [];
        /// <summary>
        /// Stream of communicating client
        /// </summary>
        private static NamedPipeClientStream? __stream;
        /// <summary>
        /// Buffer to store a single protocol message in raw bytes
        /// </summary>
        private static byte[] __protocolBuffer = new byte[PROTOCOL_BUFFER_INITIAL_SIZE];
        /// <summary>
        /// Current offset inside the protocol buffer to use as next write position
        /// </summary>
        private static int __protocolBufferWriteOffset;
        /// <summary>
        /// Task to run the client communication
        /// </summary>
        private static Task? __communicationTask;
        /// <summary>
        /// <see cref="CancellationTokenSource"/> to signal the commmunication task to finish
        /// </summary>
        private static CancellationTokenSource? __communicationTaskCancellationSource;
        /// <summary>
        /// <see cref="CancellationToken"/> to signal the communication task to finish
        /// </summary>
        private static CancellationToken __communicationTaskCancellationToken;
        /// <summary>
        /// Class to store data about a command which has been sent to the server
        /// </summary>
        private abstract class CommandResponseBase
        {
            /// <summary>
            /// Command ID of this command
            /// </summary>
            public Guid CommandID;
        }
        /// <summary>
        /// Class to store data about a command which can be sent to server synchronously
        /// </summary>
        private class CommandResponseSync : CommandResponseBase
        {
            /// <summary>
            /// An event to signal the arrival of the command response
            /// </summary>
            public ManualResetEventSlim CompletionEvent = null!;
            /// <summary>
            /// References to the command response, when it arrives. Need to signal <see cref="CompletionEvent"/> to make this value readable.
            /// </summary>
            public MessageResponseBase Response = null!;
        }
        /// <summary>
        /// Class to store data about a command which can be sent to server asynchronously
        /// </summary>
        private class CommandResponseAsync : CommandResponseBase
        {
            /// <summary>
            /// Compleetion source of <see cref="Task"/> which is used to wait command responxse
            /// </summary>
            public TaskCompletionSource<MessageResponseBase> CompletionSource = null!;
        }
        /// <summary>
        /// List of commands which waits to be respondd by the server
        /// </summary>
        private static readonly List<CommandResponseBase> __commands = [];
        /// <summary>
        /// Semaphore to safeguard <see cref="__commands"/> from multithread changes
        /// </summary>
        private static SemaphoreSlim __commandListSemaphore = new(1, 1);


        /// <summary>
        /// Occurs when client has connected to the server. Server will reject new connections if there is already a connection active.
        /// </summary>
        public static event EventHandler? Connected;
        /// <summary>
        /// Occurs when client has lost its connection to the server.
        /// </summary>
        public static event EventHandler? Disconnected;
        /// <summary>
        /// Returns true if we have an active connection to the server.
        /// </summary>
        public static bool IsOpen 
        {
            get => __isOpen; 
            private set
            {
                // Events fire only on a real change of state, so setting the same value again
                // raises nothing.
                if (__isOpen != value)
                {
                    __isOpen = value;
                    if (__isOpen)
                        OnConnected();
                    else
                        OnDisconnected();
                }
            }
        }
        /// <summary>
        /// Backing field of <see cref="IsOpen"/>
        /// </summary>
        private static bool __isOpen;

        /// <summary>
        /// Start the interface. Can be called multiple if communication has to be restarted.
        /// </summary>
        public static void Connect()
        {
            // This cancels any running communication task first. The old task is not awaited; it
            // stops at its next cancellation check.
            Disconnect();

            __communicationTaskCancellationSource = new();
            __communicationTaskCancellationToken = __communicationTaskCancellationSource.Token;
            // The task is not awaited. Exceptions that escape it, including the
            // TaskCanceledException from connecting, stay in __communicationTask.
            __communicationTask = CommunicationTaskAsync(__communicationTaskCancellationToken);
        }

        /// <summary>
        /// Disconnect from the server. Can be called multiple if communication has to be restarted.
        /// </summary>
        public static void Disconnect()
        {
            // The token stays cancelled after the source is disposed, so the running task still
            // sees IsCancellationRequested. Clearing the field makes a second call do nothing.
            __communicationTaskCancellationSource?.Cancel();
            __communicationTaskCancellationSource?.Dispose();
            __communicationTaskCancellationSource = null;
        }

        #region Commands
        /// <summary>
        /// Create or update scale emulator. Command blocks the thread until response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scale</param>
        public static void ExecuteScaleCreateUpdateEmulator(string name)
        {
            // The response content is not used. The call still blocks, and it throws if the pipe
            // is closed or the server does not answer within the default 2000 ms.
            _ = ExecuteCommand<MessageScaleCreateUpdateEmulatorResV1>(new MessageScaleCreateUpdateEmulatorCmdV1(name));
        }
        /// <summary>
        /// Create or update scale emulator. Returned task completes when response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scale</param>
        public static async Task ExecuteScaleCreateUpdateEmulatorAsync(string name)
        {
            // The response is discarded. The returned task faults when the pipe is closed or the
            // 2000 ms timeout cancels the wait.
            _ = await ExecuteCommandAsync<MessageScaleCreateUpdateEmulatorResV1>(new MessageScaleCreateUpdateEmulatorCmdV1(name));
        }
        /// <summary>
        /// Create or update serial scale. Command blocks the thread until response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scale</param>
        /// <param name="comPort">Name of the serial port</param>
        /// <param name="baudRate">Communication speed in bits per second</param>
        /// <param name="parity">Parity setting</param>
        /// <param name="dataBits">Number of data bits</param>
        /// <param name="stopBits">Number of stop bits</param>
        /// <param name="rtsCts">Indicate if RTS/CTS hardware flow control is used</param>
        /// /// <param name="dsrDtr">Indicate if DSR/DTR hardware flow control is used</param>
        /// <param name="xOnXOff">Indicates if XON/XOFF software flow control is used</param>
        /// <param name="initHex">Initialization code to scale, in HEX</param>
        /// <param name="enquireHex">Request code to scale, in HEX</param>
        /// <param name="weightRegex">Regular expression to extract weight from the input. Must have single matching part returning weight as text.</param>
        public static void ExecuteScaleCreateUpdateSerial(string name, string comPort, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsCts, bool dsrDtr, bool xOnXOff, string? initHex, string? enquireHex, string? weightRegex)
        {
            _ = ExecuteCommand<MessageScaleCreateUpdateSerialResV1>(new MessageScaleCreateUpdateSerialCmdV1(name, comPort, baudRate, parity, dataBits, stopBits, rtsCts, dsrDtr, xOnXOff, initHex, enquireHex, weightRegex));
        }
        /// <summary>
        /// Create or update serial scale. Returned task completes when response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scale</param>
        /// <param name="comPort">Name of the serial port</param>
        /// <param name="baudRate">Communication speed in bits per second</param>
        /// <param name="parity">Parity setting</param>
        /// <param name="dataBits">Number of data bits</param>
        /// <param name="stopBits">Number of stop bits</param>
        /// <param name="rtsCts">Indicate if RTS/CTS hardware flow control is used</param>
        /// /// <param name="dsrDtr">Indicate if DSR/DTR hardware flow control is used</param>
        /// <param name="xOnXOff">Indicates if XON/XOFF software flow control is used</param>
        /// <param name="initHex">Initialization code to scale, in HEX</param>
        /// <param name="enquireHex">Request code to scale, in HEX</param>
        /// <param name="weightRegex">Regular expression to extract weight from the input. Must have single matching part returning weight as text.</param>
        public static async Task ExecuteScaleCreateUpdateSerialAsync(string name, string comPort, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsCts, bool dsrDtr, bool xOnXOff, string? initHex, string? enquireHex, string? weightRegex)
        {
            _ = await ExecuteCommandAsync<MessageScaleCreateUpdateSerialResV1>(new MessageScaleCreateUpdateSerialCmdV1(name, comPort, baudRate, parity, dataBits, stopBits, rtsCts, dsrDtr, xOnXOff, initHex, enquireHex, weightRegex));
        }
        /// <summary>
        /// Create or update OPOS scale. Command blocks the thread until response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scale</param>
        /// <param name="deviceName">OPOS device name</param>
        /// <param name="polling">Ask for scale reading on regular basis</param>
        public static void ExecuteScaleCreateUpdateOpos(string name, string deviceName, bool polling)
        {
            _ = ExecuteCommand<MessageScaleCreateUpdateOposResV1>(new MessageScaleCreateUpdateOposCmdV1(name, deviceName, polling));
        }
        /// <summary>
        /// Create or update OPOS scale. Returned task completes when response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scale</param>
        /// <param name="deviceName">OPOS device name</param>
        /// <param name="polling">Ask for scale reading on regular basis</param>
        public static async Task ExecuteScaleCreateUpdateOposAsync(string name, string deviceName, bool polling)
        {
            _ = await ExecuteCommandAsync<MessageScaleCreateUpdateOposResV1>(new MessageScaleCreateUpdateOposCmdV1(name, deviceName, polling));
        }
        /// <summary>
        /// Delete scale from the server. Command blocks the thread until response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scale</param>
        public static void ExecuteScaleDelete(string name)
        {
            _ = ExecuteCommand<MessageScaleDeleteResV1>(new MessageScaleDeleteCmdV1(name));
        }
        /// <summary>
        /// Delete scale from the server. Returned task completes when response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scale</param>
        public static async Task ExecuteScaleDeleteAsync(string name)
        {
            _ = await ExecuteCommandAsync<MessageScaleDeleteResV1>(new MessageScaleDeleteCmdV1(name));
        }
        /// <summary>
        /// Returns a list of scales which exist on server. Command blocks the thread until response from server arrives.
        /// </summary>
        /// <returns>List of scales</returns>
        public static List<ScaleEntry> ExecuteScaleGetNames()
        {
            // The list is returned exactly as it came from the deserialized response.
            MessageScaleGetNamesResV1 response = ExecuteCommand<MessageScaleGetNamesResV1>(new MessageScaleGetNamesCmdV1());
            return response.ScaleNames;
        }
        /// <summary>
        /// Returns a list of scales which exist on server. Returned task completes when response from server arrives.
        /// </summary>
        /// <returns>List of scales</returns>
        public static async Task<List<ScaleEntry>> ExecuteScaleGetNamesAsync()
        {
            // The list is returned exactly as it came from the deserialized response.
            MessageScaleGetNamesResV1 response = await ExecuteCommandAsync<MessageScaleGetNamesResV1>(new MessageScaleGetNamesCmdV1());
            return response.ScaleNames;
        }
        /// <summary>
        /// Create or update emulator scanner. Command blocks the thread until response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scanner</param>
        public static void ExecuteScannerCreateUpdateEmulator(string name)
        {
            _ = ExecuteCommand<MessageScannerCreateUpdateEmulatorResV1>(new MessageScannerCreateUpdateEmulatorCmdV1(name));
        }
        /// <summary>
        /// Create or update emulator scanner. Returned task completes when response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scanner</param>
        public static async Task ExecuteScannerCreateUpdateEmulatorAsync(string name)
        {
            _ = await ExecuteCommandAsync<MessageScannerCreateUpdateEmulatorResV1>(new MessageScannerCreateUpdateEmulatorCmdV1(name));
        }
        /// <summary>
        /// Create or update serial scanner. Command blocks the thread until response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scanner</param>
        /// <param name="comPort">Name of the serial port</param>
        /// <param name="baudRate">Communication speed in bits per second</param>
        /// <param name="parity">Parity setting</param>
        /// <param name="dataBits">Number of data bits</param>
        /// <param name="stopBits">Number of stop bits</param>
        /// <param name="rtsCts">Indicate if RTS/CTS hardware flow control is used</param>
        /// /// <param name="dsrDtr">Indicate if DSR/DTR hardware flow control is used</param>
        /// <param name="xOnXOff">Indicates if XON/XOFF software flow control is used</param>
        public static void ExecuteScannerCreateUpdateSerial(string name, string comPort, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsCts, bool dsrDtr, bool xOnXOff)
        {
            _ = ExecuteCommand<MessageScannerCreateUpdateSerialResV1>(new MessageScannerCreateUpdateSerialCmdV1(name, comPort, baudRate, parity, dataBits, stopBits, rtsCts, dsrDtr, xOnXOff));
        }
        /// <summary>
        /// Create or update serial scanner. Returned task completes when response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scanner</param>
        /// <param name="comPort">Name of the serial port</param>
        /// <param name="baudRate">Communication speed in bits per second</param>
        /// <param name="parity">Parity setting</param>
        /// <param name="dataBits">Number of data bits</param>
        /// <param name="stopBits">Number of stop bits</param>
        /// <param name="rtsCts">Indicate if RTS/CTS hardware flow control is used</param>
        /// /// <param name="dsrDtr">Indicate if DSR/DTR hardware flow control is used</param>
        /// <param name="xOnXOff">Indicates if XON/XOFF software flow control is used</param>
        public static async Task ExecuteScannerCreateUpdateSerialAsync(string name, string comPort, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsCts, bool dsrDtr, bool xOnXOff)
        {
            _ = await ExecuteCommandAsync<MessageScannerCreateUpdateSerialResV1>(new MessageScannerCreateUpdateSerialCmdV1(name, comPort, baudRate, parity, dataBits, stopBits, rtsCts, dsrDtr, xOnXOff));
        }
        /// <summary>
        /// Create or update OPOS scanner. Command blocks the thread until response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scanner</param>
        /// <param name="deviceName">OPOS device name</param>
        public static void ExecuteScannerCreateUpdateOpos(string name, string deviceName)
        {
            _ = ExecuteCommand<MessageScannerCreateUpdateOposResV1>(new MessageScannerCreateUpdateOposCmdV1(name, deviceName));
        }
        /// <summary>
        /// Create or update OPOS scanner. Returned task completes when response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scanner</param>
        /// <param name="deviceName">OPOS device name</param>
        public static async Task ExecuteScannerCreateUpdateOposAsync(string name, string deviceName)
        {
            _ = await ExecuteCommandAsync<MessageScannerCreateUpdateOposResV1>(new MessageScannerCreateUpdateOposCmdV1(name, deviceName));
        }
        /// <summary>
        /// Delete scanner from the server. Command blocks the thread until response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scanner</param>
        public static void ExecuteScannerDelete(string name)
        {
            _ = ExecuteCommand<MessageScannerDeleteResV1>(new MessageScannerDeleteCmdV1(name));
        }
        /// <summary>
        /// Delete scanner from the server. Returned task completes when response from server arrives.
        /// </summary>
        /// <param name="name">Name of the scanner</param>
        public static async Task ExecuteScannerDeleteAsync(string name)
        {
            _ = await ExecuteCommandAsync<MessageScannerDeleteResV1>(new MessageScannerDeleteCmdV1(name));
        }
        /// <summary>
        /// Returns a list of scanners which exist on server. Command blocks the thread until response from server arrives.
        /// </summary>
        /// <returns>List of scanners</returns>
        public static List<ScannerEntry> ExecuteScannerGetNames()
        {
            MessageScannerGetNamesResV1 response = ExecuteCommand<MessageScannerGetNamesResV1>(new MessageScannerGetNamesCmdV1());
            return response.ScannerNames;
        }
        /// <summary>
        /// Returns a list of scanners which exist on server. Returned task completes when response from server arrives.
        /// </summary>
        /// <returns>List of scanners</returns>
        public static async Task<List<ScannerEntry>> ExecuteScannerGetNamesAsync()
        {
            MessageScannerGetNamesResV1 response = await ExecuteCommandAsync<MessageScannerGetNamesResV1>(new MessageScannerGetNamesCmdV1());
            return response.ScannerNames;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Create object which can receive scale data
        /// </summary>
        /// <param name="name">Name of the scale (must exist on the server)</param>
        /// <returns><see cref="Scale"/> object</returns>
        public static Scale GetScale(string name)
        {
            // Each call creates a new instance, even for a name already in the list. All instances
            // with the same name receive its events until RemoveScale is called.
            var scale = new Scale(name);
            lock (__scaleDevices)
                __scaleDevices.Add(scale);
            return scale;
        }
        /// <summary>
        /// Create object which can receive barcode scanner data
        /// </summary>
        /// <param name="name">Name of the scanner (must exist on the server)</param>
        /// <returns><see cref="Scanner"/> object</returns>
        public static Scanner GetScanner(string name)
        {
            // Each call creates a new instance. Instances with the same name all receive that
            // scanner's events until RemoveScanner is called.
            var scanner = new Scanner(name);
            lock (__scannerDevices)
                __scannerDevices.Add(scanner);
            return scanner;
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Send message to server
        /// </summary>
        /// <param name="message"><see cref="MessageBase"/> object to send to the server</param>
        /// <exception cref="InvalidOperationException">Communication with the server is not open</exception>
        internal static void SendMessage(MessageBase message)
        {
            // InvalidOperationException is thrown before anything is written when the pipe is not
            // connected or not writable.
            if (!__isOpen || __stream == null || !__stream.CanWrite)
                throw new InvalidOperationException("Cannot send messages to server if server is not connected");

            var rawBytes = SerializeMessage(message);
            __stream?.Write(rawBytes, 0, rawBytes.Length);
        }
        /// <summary>
        /// Send message to server
        /// </summary>
        /// <param name="message"><see cref="MessageBase"/> object to send to the server</param>
        /// <exception cref="InvalidOperationException">Communication with the server is not open</exception>
        internal static async Task SendMessageAsync(MessageBase message)
        {
            if (!__isOpen || __stream == null || !__stream.CanWrite)
                throw new InvalidOperationException("Cannot send messages to server if server is not connected");

            var rawBytes = SerializeMessage(message);
            Task? task = null;
            // State is checked again after serializing, because the communication task can close
            // and clear __stream at any time.
            if (__isOpen && __stream != null && __stream.CanWrite)
                task = __stream?.WriteAsync(rawBytes, 0, rawBytes.Length);
            if (task == null)
                throw new InvalidOperationException("Cannot send messages to server if server is not connected");
            await task;
        }
        /// <summary>
        /// Remove scale instance from the list
        /// </summary>
        /// <param name="scale">Scale to remove</param>
        internal static void RemoveScale(Scale scale)
        {
            lock (__scaleDevices)
                __scaleDevices.Remove(scale);
        }
        /// <summary>
        /// Remove scanner instance from the list
        /// </summary>
        /// <param name="scanner">Scanner to remove</param>
        internal static void RemoveScanner(Scanner scanner)
        {
            lock (__scannerDevices)
                __scannerDevices.Remove(scanner);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Send a command object to server and wait response from it
        /// </summary>
        /// <typeparam name="TResponse">Expected reuslt type as <see cref="MessageResponseBase"/></typeparam>
        /// <param name="command"><see cref="MessageCommandBase"/> object to send</param>
        /// <param name="timeoutMs">Optional time to wait response from server before timing out</param>
        /// <returns>Command response from server</returns>
        private static async Task<TResponse> ExecuteCommandAsync<TResponse>(MessageCommandBase command, int timeoutMs = 2000) where TResponse : MessageResponseBase
        {
            var commandResponse = new CommandResponseAsync()
            {
                CommandID = command.CommandID,
                CompletionSource = new()
            };
            // The entry is registered before the command is sent. A response that arrives before
            // the await below can still find its waiter.
            await __commandListSemaphore.WaitAsync();
            try
            {
                __commands.Add(commandResponse);
            }
            finally
            {
                __commandListSemaphore.Release();
            }

            await SendMessageAsync(command);
            using CancellationTokenSource cancellationSource = new CancellationTokenSource(timeoutMs);
            // When timeoutMs elapses, the completion task is cancelled, and the await below throws
            // TaskCanceledException. The source is disposed when the method returns, which ends
            // the registration.
            cancellationSource.Token.Register(() => commandResponse.CompletionSource.TrySetCanceled());
            // If the server answers with a different response type for this ID, the cast throws
            // InvalidCastException.
            TResponse commandResult = (TResponse)await commandResponse.CompletionSource.Task;

            await __commandListSemaphore.WaitAsync();
            try
            {
                __commands.Remove(commandResponse);
            }
            finally
            {
                __commandListSemaphore.Release();
            }

            return commandResult;
        }
        /// <summary>
        /// Send a command object to server and wait response from it
        /// </summary>
        /// <typeparam name="TResponse">Expected reuslt type as <see cref="MessageResponseBase"/></typeparam>
        /// <param name="command"><see cref="MessageCommandBase"/> object to send</param>
        /// <param name="timeoutMs">Optional time to wait response from server before timing out</param>
        /// <returns>Command response from server</returns>
        private static TResponse ExecuteCommand<TResponse>(MessageCommandBase command, int timeoutMs = 2000) where TResponse : MessageResponseBase
        {
            var commandResponse = new CommandResponseSync()
            {
                CommandID = command.CommandID,
                CompletionEvent = new()
            };
            // The entry is registered before sending, for the same reason as in the async version.
            // Here the wait blocks the calling thread.
            __commandListSemaphore.Wait();
            try
            {
                __commands.Add(commandResponse);
            }
            finally
            {
                __commandListSemaphore.Release();
            }

            SendMessage(command);
            // Wait returns false once timeoutMs passes without HandleMessage setting the event,
            // and the method then throws TimeoutException.
            if (!commandResponse.CompletionEvent.Wait(timeoutMs))
                throw new TimeoutException("Server did not respond to command in the time constraint");

            __commandListSemaphore.Wait();
            try
            {
                __commands.Remove(commandResponse);
            }
            finally
            {
                __commandListSemaphore.Release();
            }

            return (TResponse)commandResponse.Response;
        }
        /// <summary>
        /// Client communication task, which will connect to the server and start processing messages
        /// </summary>
        /// <param name="cancellationToken">Cancellation tioken, which will ask tasl to finish</param>
        private static async Task CommunicationTaskAsync(CancellationToken cancellationToken)
        {
            try
            {
                var readBuffer = new byte[READ_BUFFER_SIZE];
                while (!cancellationToken.IsCancellationRequested)
                {
                    // If we are reconnecting, start with new buffe in case we receive boguls message now
                    __protocolBufferWriteOffset = 0;
                    // This returns only once a pipe is connected. On cancellation it throws
                    // TaskCanceledException, which leaves both loops, and the finally clears
                    // IsOpen.
                    __stream = await CommunicationTaskConnectAsync(cancellationToken);
                    // Setting IsOpen raises the Connected event before the devices get
                    // OnConnected. On disconnect the order is reversed: devices first, then
                    // Disconnected.
                    IsOpen = true;
                    BroadcastOnConnected();

                    try
                    {
                        while (!cancellationToken.IsCancellationRequested)
                        {
                            // Cancelling the token makes ReadAsync throw. The catch below closes
                            // the stream, and the outer loop then exits on the token check.
                            int bytesRead = await __stream.ReadAsync(readBuffer, 0, readBuffer.Length, cancellationToken);
                            // Zero bytes means the server closed its end. The outer loop then
                            // reconnects unless cancellation was requested.
                            if (bytesRead == 0)
                            {
                                BroadcastOnDisconnected();
                                CommunicationTaskDisconnect();
                                IsOpen = false;
                                break;
                            }

                            ProcessReadBytes(readBuffer, bytesRead);
                        }
                    }
                    catch
                    {
                        // Any read or processing failure is treated as a lost connection. The
                        // outer loop then tries to connect again.
                        BroadcastOnDisconnected();
                        CommunicationTaskDisconnect();
                        IsOpen = false;
                    }
                }

                // Reached only after cancellation. Devices may get OnDisconnected here a second
                // time after the inner loop already sent it.
                BroadcastOnDisconnected();
                CommunicationTaskDisconnect();
            }
            finally
            {
                // The IsOpen setter raises Disconnected only on a change, so the event fires once
                // even though false is set several times.
                IsOpen = false;
            }
        }
        /// <summary>
        /// Connect to server for client communication task
        /// </summary>
        /// <param name="cancellationToken">Cancellation tioken, which will ask tasl to finish</param>
        /// <returns><see cref="NamedPipeClientStream"/> object as a client to server</returns>
        /// <exception cref="TaskCanceledException">Task has been cancelled from outside</exception>
        private static async Task<NamedPipeClientStream> CommunicationTaskConnectAsync(CancellationToken cancellationToken)
        {
            // The server name "." means the local machine. Asynchronous options let ReadAsync and
            // WriteAsync run without blocking a thread on the pipe.
            var client = new NamedPipeClientStream(".", PIPE_NAME, PipeDirection.InOut, PipeOptions.Asynchronous);
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Each attempt waits at most 1000 ms. A timeout, a connection failure or a
                    // cancellation exception is caught, and after a 10 ms pause the loop checks
                    // the token again.
                    await client.ConnectAsync(1000, cancellationToken);
                }
                catch
                {
                    Thread.Sleep(10);
                    continue;
                }
                break;
            }
            // The loop also ends on cancellation without a connection. The unused client is
            // disposed so no pipe handle is left open.
            if (cancellationToken.IsCancellationRequested)
            {
                client?.Dispose();
                throw new TaskCanceledException();
            }
            return client;
        }
        /// <summary>
        /// Close (dispose) client communication object <see cref="__stream"/>
        /// </summary>
        private static void CommunicationTaskDisconnect()
        {
            try
            {
                // Errors from closing are ignored, so a failing pipe cannot stop disconnect
                // handling in the communication task.
                __stream?.Close();
                __stream?.Dispose();
                __stream = null;
            } 
            catch 
            { }
        }
        /// <summary>
        /// Serialize object <see cref="MessageBase"/>, encode it and append protocol termonator
        /// </summary>
        /// <param name="message">Object to send to server</param>
        /// <returns>Array of bytes to be sent to the server</returns>
        private static byte[] SerializeMessage(MessageBase message)
        {
            // The JSON is encoded as UTF-8 without a byte order mark, so the first byte sent is
            // the JSON text itself.
            var jsonText = JsonSerializer.Serialize(message);
            var rawBytes = __textEncoding.GetBytes(jsonText);
            // Grows the array by one byte for the zero terminator that the reader splits messages
            // on.
            Array.Resize(ref rawBytes, rawBytes.Length + 1);
            rawBytes[rawBytes.Length - 1] = 0;
            return rawBytes;
        }
        /// <summary>
        /// Let all <see cref="Scale"/> and <see cref="Scanner"/> instances know that communication is established.
        /// </summary>
        private static void BroadcastOnConnected()
        {
            // Copies of the lists are taken under the lock, so callbacks run without holding it
            // and can call GetScale or RemoveScale.
            List<Scale> scales = [];
            List<Scanner> scanners = [];
            lock (__scaleDevices)
                scales.AddRange(__scaleDevices);
            lock (__scannerDevices)
                scanners.AddRange(__scannerDevices);
            foreach (var scale in scales)
            {
                // An exception from one device is ignored, so the remaining devices are still
                // notified.
                try
                {
                    scale.OnConnected();
                }
                catch
                { }
            }
            foreach (var scanner in scanners)
            {
                try
                {
                    scanner.OnConnected();
                }
                catch
                { }
            }
        }
        /// <summary>
        /// Let all <see cref="Scale"/> and <see cref="Scanner"/> instances know that communication is lost.
        /// </summary>
        private static void BroadcastOnDisconnected()
        {
            List<Scale> scales = [];
            List<Scanner> scanners = [];
            lock (__scaleDevices)
                scales.AddRange(__scaleDevices);
            lock (__scannerDevices)
                scanners.AddRange(__scannerDevices);
            foreach (var scale in scales)
            {
                try
                {
                    scale.OnDisconnected();
                }
                catch
                { }
            }
            foreach (var scanner in scanners)
            {
                try
                {
                    scanner.OnDisconnected();
                }
                catch
                { }
            }
        }
        /// <summary>
        /// Process raw bytes recieved from the server
        /// </summary>
        /// <param name="buffer">Buffer containing bytes read from the server</param>
        /// <param name="bytesRead">Number of bytes read into the buffer</param>
        private static void ProcessReadBytes(byte[] buffer, int bytesRead)
        {
            // The buffer is grown before the loop for the worst case, where this chunk has no
            // terminator and every byte is appended. For example, 900 bytes already pending plus a
            // 1024-byte read needs 1924 bytes, so a 1024-byte buffer doubles once to 2048.
            MaybeResizeProtocolBuffer(__protocolBufferWriteOffset + bytesRead);

            for (int i = 0; i < bytesRead; i++)
            {
                var b = buffer[i];
                // A zero byte ends one message, matching the terminator that SerializeMessage
                // appends. System.Text.Json writes U+0000 inside strings as an escape sequence,
                // and UTF-8 encodes no other character with a zero byte, so a zero never occurs
                // inside message text.
                if (b == 0)
                {
                    // One read may hold several whole messages, or only part of one. Bytes after
                    // the last terminator stay in the protocol buffer, and the offset carries them
                    // into the next read.
                    ProcessMessage(__protocolBufferWriteOffset);
                    // The old bytes are not cleared. The next message overwrites them from index
                    // 0, and ProcessMessage reads only up to the given length.
                    __protocolBufferWriteOffset = 0;
                }
                else
                    __protocolBuffer[__protocolBufferWriteOffset++] = b;
            }
        }
        /// <summary>
        /// Adjust size of protocol buffer to temporarely store individual protocol messages
        /// </summary>
        /// <param name="requiredSize">Required size</param>
        private static void MaybeResizeProtocolBuffer(int requiredSize)
        {
            int newSize = __protocolBuffer.Length;
            while (newSize < requiredSize)
                newSize = (int)(newSize * PROTOCOL_BUFFER_GROWTH_RATE);
            if (newSize > __protocolBuffer.Length)
                Array.Resize(ref __protocolBuffer, newSize);
        }
        /// <summary>
        /// Decode one protocol message into object <see cref="MessageBase"/> and pass it to <see cref="HandleMessage(MessageBase)"/> for processing
        /// </summary>
        /// <param name="length">Length of the protocol message in <see cref="__protocolBuffer"/></param>
        private static void ProcessMessage(int length)
        {
            try
            {
                // Decoding or deserialization failures are swallowed. A bad message is dropped,
                // and parsing resumes after the next terminator.
                var jsonText = __textEncoding.GetString(__protocolBuffer, 0, length);
                // The concrete message type that HandleMessage switches on comes from this
                // deserialization. A null result is skipped.
                var message = JsonSerializer.Deserialize<MessageBase>(jsonText);
                if (message == null)
                    return;
                HandleMessage(message);
            }
            catch
            { }
        }
        /// <summary>
        /// Process one message received from server and decode its info
        /// </summary>
        /// <param name="message"><see cref="MessageBase"/> object received from the server</param>
        private static void HandleMessage(MessageBase message)
        {
            if (message is MessageScaleEvent scaleEvent)
            {
                // Device callbacks run on the communication task while the list lock is held. A
                // slow handler delays reading, and GetScale or RemoveScale from another thread
                // waits for it.
                lock (__scaleDevices)
                {
                    foreach (var scale in __scaleDevices)
                    {
                        // Names are compared by exact, case-sensitive string equality. Every
                        // instance with that name receives the event.
                        if (scale.Name == scaleEvent.Name)
                            scale.OnDataReceived(scaleEvent);
                    }
                }
            }
            else if (message is MessageScanEvent scannerEvent)
            {
                lock (__scannerDevices)
                {
                    foreach (var scanner in __scannerDevices)
                    {
                        if (scanner.Name == scannerEvent.Name)
                            scanner.OnDataReceived(scannerEvent);
                    }
                }
            }
            else if (message is MessageResponseBase commandResponse)
            {
                // This blocking wait runs on the communication task. It shares the semaphore with
                // ExecuteCommand and ExecuteCommandAsync, so reading stalls while they add or
                // remove entries.
                __commandListSemaphore.Wait();
                try
                {
                    // Every pending entry with a matching ID is completed, not just the first.
                    // TrySetResult ignores a second response for an async entry whose task has
                    // already completed or been cancelled.
                    foreach (var command in __commands)
                    {
                        if (command.CommandID == commandResponse.CommandID)
                        {
                            if (command is CommandResponseAsync commandAsync)
                                commandAsync.CompletionSource.TrySetResult(commandResponse);
                            else if (command is CommandResponseSync commandSync)
                            {
                                // Response must be stored before the event is set. The waiting
                                // thread in ExecuteCommand reads Response as soon as Wait returns
                                // true.
                                commandSync.Response = commandResponse;
                                commandSync.CompletionEvent.Set();
                            }
                        }
                    }
                }
                finally
                {
                    __commandListSemaphore.Release();
                }
            }
        }
        /// <summary>
        /// Raise <see cref="Connected"/> event
        /// </summary>
        private static void OnConnected()
        {
            // The sender is null because the class is static and has no instance.
            Connected?.Invoke(null, EventArgs.Empty);
        }
        /// <summary>
        /// Raise <see cref="Disconnected"/> event
        /// </summary>
        private static void OnDisconnected()
        {
            Disconnected?.Invoke(null, EventArgs.Empty);
        }
        #endregion
    }
}
