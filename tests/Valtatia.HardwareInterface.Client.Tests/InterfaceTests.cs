using Valtatia.HardwareInterface.DataModels;
using Valtatia.HardwareInterface.DataModels.Commands;
using Valtatia.HardwareInterface.Server;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valtatia.HardwareInterface.Client.Tests
{
    /// <summary>
    /// Jobs of <see cref="Interface"/> against the stand-in server, one test at a time (Interface is static, the pipe name fixed)
    /// </summary>
    public class InterfaceTests : IDisposable
    {
        /// <summary>
        /// Generous time to wait for an event
        /// </summary>
        private static readonly TimeSpan WaitTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Stand-in server, started in-process for each test
        /// </summary>
        private HardwareInterfaceServer _server = StartServer();

        /// <summary>
        /// Disconnect and stop the stand-in server
        /// </summary>
        public void Dispose()
        {
            // Interface is static, so it has to be closed before the next test connects. Only one
            // instance of the pipe name may exist, so the server is stopped after the client lets
            // go.
            Interface.Disconnect();
            WaitUntil(() => !Interface.IsOpen);
            _server.Dispose();
        }

        /// <summary>
        /// Job 1: connect, lose the server, reconnect by itself when it comes back, disconnect
        /// </summary>
        [Fact]
        public void ConnectsReconnectsByItselfAndDisconnects()
        {
            var connected = new SemaphoreSlim(0);
            var disconnected = new SemaphoreSlim(0);
            var scaleConnected = new SemaphoreSlim(0);
            var scaleDisconnected = new SemaphoreSlim(0);
            // The handlers are kept in variables so the finally block can remove them. Otherwise
            // they would stay on the static Interface and fire in later tests.
            EventHandler onConnected = (sender, e) => connected.Release();
            EventHandler onDisconnected = (sender, e) => disconnected.Release();
            Interface.Connected += onConnected;
            Interface.Disconnected += onDisconnected;
            using Scale scale = Interface.GetScale("scale1");
            scale.Connected += (sender, e) => scaleConnected.Release();
            scale.Disconnected += (sender, e) => scaleDisconnected.Release();
            try
            {
                Interface.Connect();
                // Each Wait consumes one Release, so the counts return to zero. The reconnect
                // below then needs fresh events.
                Assert.True(connected.Wait(WaitTimeout));
                Assert.True(scaleConnected.Wait(WaitTimeout));
                Assert.True(Interface.IsOpen);

                // On Linux the client may reach the stopping server once more and lose it again, so wait for the state
                _server.Dispose();
                Assert.True(disconnected.Wait(WaitTimeout));
                Assert.True(scaleDisconnected.Wait(WaitTimeout));
                WaitUntil(() => !Interface.IsOpen);

                // Assigned to the field so that Dispose stops this server; the old one is already
                // disposed. Connect is not called again, because reconnecting must happen without
                // it.
                _server = StartServer();
                Assert.True(connected.Wait(WaitTimeout));
                Assert.True(scaleConnected.Wait(WaitTimeout));
                WaitUntil(() => Interface.IsOpen);

                Interface.Disconnect();
                Assert.True(disconnected.Wait(WaitTimeout));
                WaitUntil(() => !Interface.IsOpen);
            }
            finally
            {
                Interface.Connected -= onConnected;
                Interface.Disconnected -= onDisconnected;
            }
        }

        /// <summary>
        /// Jobs 2 to 4: create and update each kind of scale with every argument, delete, list
        /// </summary>
        [Fact]
        public async Task ScalesAreCreatedUpdatedDeletedAndListed()
        {
            Connect();
            Interface.ExecuteScaleCreateUpdateEmulator("emulator");
            await Interface.ExecuteScaleCreateUpdateSerialAsync("serial", "COM3", 9600, Parity.Even, 7, StopBits.Two, true, false, true, "1B40", "05", @"(\d+\.\d+)kg");
            Interface.ExecuteScaleCreateUpdateOpos("opos", "OposScale", true);

            Assert.Equal("emulator", Assert.IsType<MessageScaleCreateUpdateEmulatorCmdV1>(_server.Scales["emulator"]).Name);
            var serial = Assert.IsType<MessageScaleCreateUpdateSerialCmdV1>(_server.Scales["serial"]);
            // Every argument is compared in one tuple. Parity, StopBits and the data bits differ
            // from their defaults, so a field lost or swapped in the JSON would show up.
            Assert.Equal(("serial", "COM3", 9600, Parity.Even, 7, StopBits.Two, true, false, true, "1B40", "05", @"(\d+\.\d+)kg"),
                (serial.Name, serial.ComPort, serial.BaudRate, serial.Parity, serial.DataBits, serial.StopBits, serial.RtsCts, serial.DsrDtr, serial.XOnXOff, serial.InitHex, serial.EnquireHex, serial.WeightRegex));
            var opos = Assert.IsType<MessageScaleCreateUpdateOposCmdV1>(_server.Scales["opos"]);
            Assert.Equal(("opos", "OposScale", true), (opos.Name, opos.DeviceName, opos.Polling));

            // Devices are keyed by name only, so an OPOS command for "emulator" replaces the
            // emulated scale rather than adding a second one.
            await Interface.ExecuteScaleCreateUpdateOposAsync("emulator", "Replaced", false);
            Assert.Equal("Replaced", Assert.IsType<MessageScaleCreateUpdateOposCmdV1>(_server.Scales["emulator"]).DeviceName);

            Interface.ExecuteScaleDelete("opos");
            // Order() is needed because the server lists Dictionary keys, whose order is not fixed
            // once entries have been removed.
            Assert.Equal(["emulator", "serial"], Interface.ExecuteScaleGetNames().Select(entry => entry.Name).Order());
            await Interface.ExecuteScaleDeleteAsync("serial");
            Assert.Equal(["emulator"], (await Interface.ExecuteScaleGetNamesAsync()).Select(entry => entry.Name));
        }

        /// <summary>
        /// Jobs 5 to 7: create and update each kind of scanner with every argument, delete, list
        /// </summary>
        [Fact]
        public async Task ScannersAreCreatedUpdatedDeletedAndListed()
        {
            Connect();
            await Interface.ExecuteScannerCreateUpdateEmulatorAsync("emulator");
            Interface.ExecuteScannerCreateUpdateSerial("serial", "/dev/ttyS1", 19200, Parity.Mark, 8, StopBits.OnePointFive, false, true, false);
            await Interface.ExecuteScannerCreateUpdateOposAsync("opos", "OposScanner");

            Assert.Equal("emulator", Assert.IsType<MessageScannerCreateUpdateEmulatorCmdV1>(_server.Scanners["emulator"]).Name);
            var serial = Assert.IsType<MessageScannerCreateUpdateSerialCmdV1>(_server.Scanners["serial"]);
            Assert.Equal(("serial", "/dev/ttyS1", 19200, Parity.Mark, 8, StopBits.OnePointFive, false, true, false),
                (serial.Name, serial.ComPort, serial.BaudRate, serial.Parity, serial.DataBits, serial.StopBits, serial.RtsCts, serial.DsrDtr, serial.XOnXOff));
            var opos = Assert.IsType<MessageScannerCreateUpdateOposCmdV1>(_server.Scanners["opos"]);
            Assert.Equal(("opos", "OposScanner"), (opos.Name, opos.DeviceName));

            Interface.ExecuteScannerCreateUpdateOpos("emulator", "Replaced");
            Assert.Equal("Replaced", Assert.IsType<MessageScannerCreateUpdateOposCmdV1>(_server.Scanners["emulator"]).DeviceName);

            await Interface.ExecuteScannerDeleteAsync("opos");
            Assert.Equal(["emulator", "serial"], (await Interface.ExecuteScannerGetNamesAsync()).Select(entry => entry.Name).Order());
            Interface.ExecuteScannerDelete("serial");
            Assert.Equal(["emulator"], Interface.ExecuteScannerGetNames().Select(entry => entry.Name));
        }

        /// <summary>
        /// Job 8: a reading arrives with every value at the scale of its name only, and no longer after Dispose
        /// </summary>
        [Fact]
        public void ScaleReceivesItsOwnReadingsUntilDisposed()
        {
            Connect();
            Interface.ExecuteScaleCreateUpdateEmulator("scale1");
            Interface.ExecuteScaleCreateUpdateEmulator("scale2");
            var readings1 = new BlockingCollection<ScaleDataEventArgs>();
            var readings2 = new BlockingCollection<ScaleDataEventArgs>();
            // Not in a using statement, because it is disposed partway through the test.
            Scale scale1 = Interface.GetScale("scale1");
            using Scale scale2 = Interface.GetScale("scale2");
            scale1.DataReceived += (sender, e) => readings1.Add(e);
            scale2.DataReceived += (sender, e) => readings2.Add(e);

            // "1.250" parses as 1.250m, which equals 1.25m, since decimal equality ignores
            // trailing zeros.
            Assert.True(_server.HandleInputLine("scale scale1 Unstable 1.250 1.000 0.250 4.99"));
            Assert.True(readings1.TryTake(out ScaleDataEventArgs? reading, WaitTimeout));
            // The explicit type arguments let the decimal literals be compared with the decimal?
            // properties.
            Assert.Equal<(string, ScaleStatus, decimal?, decimal?, decimal?, decimal?)>(("scale1", ScaleStatus.Unstable, 1.25m, 1m, 0.25m, 4.99m),
                (reading.Name, reading.Status, reading.GrossWeight, reading.NetWeight, reading.Tare, reading.Price));

            // The scale1 line goes out before the scale2 line on the same pipe. Waiting for
            // scale2's reading gives scale1's reading time to arrive before readings1 is checked
            // for emptiness.
            scale1.Dispose();
            _server.HandleInputLine("scale scale1 Stable 2 2 0 1");
            _server.HandleInputLine("scale scale2 Error 3 3 0 1");
            Assert.True(readings2.TryTake(out ScaleDataEventArgs? other, WaitTimeout));
            Assert.Equal(("scale2", ScaleStatus.Error), (other.Name, other.Status));
            Assert.Empty(readings1);
        }

        /// <summary>
        /// Job 9: a barcode arrives at the scanner of its name only, and no longer after Dispose
        /// </summary>
        [Fact]
        public async Task ScannerReceivesItsOwnBarcodesUntilDisposed()
        {
            Connect();
            await Interface.ExecuteScannerCreateUpdateEmulatorAsync("scanner1");
            await Interface.ExecuteScannerCreateUpdateEmulatorAsync("scanner2");
            var barcodes1 = new BlockingCollection<ScanDataEventArgs>();
            var barcodes2 = new BlockingCollection<ScanDataEventArgs>();
            Scanner scanner1 = Interface.GetScanner("scanner1");
            using Scanner scanner2 = Interface.GetScanner("scanner2");
            scanner1.DataReceived += (sender, e) => barcodes1.Add(e);
            scanner2.DataReceived += (sender, e) => barcodes2.Add(e);

            Assert.True(_server.HandleInputLine("scan scanner1 4006381333931"));
            Assert.True(barcodes1.TryTake(out ScanDataEventArgs? barcode, WaitTimeout));
            Assert.Equal(("scanner1", "4006381333931"), (barcode.Name, barcode.Barcode));

            // Same ordering as in the scale test: scanner2's barcode is sent after scanner1's, so
            // waiting for it makes the empty check meaningful.
            scanner1.Dispose();
            _server.HandleInputLine("scan scanner1 111");
            _server.HandleInputLine("scan scanner2 222");
            Assert.True(barcodes2.TryTake(out ScanDataEventArgs? other, WaitTimeout));
            Assert.Equal(("scanner2", "222"), (other.Name, other.Barcode));
            Assert.Empty(barcodes1);
        }

        /// <summary>
        /// A command sent while not connected throws, blocking and async
        /// </summary>
        [Fact]
        public async Task CommandWhileNotConnectedThrows()
        {
            // No Connect here; the previous test's Dispose leaves Interface closed.
            Assert.Throws<InvalidOperationException>(() => Interface.ExecuteScaleGetNames());
            await Assert.ThrowsAsync<InvalidOperationException>(() => Interface.ExecuteScannerDeleteAsync("scanner1"));
        }

        /// <summary>
        /// An answer longer than the 1024-byte read buffer arrives whole
        /// </summary>
        [Fact]
        public async Task ListLongerThanReadBufferArrivesWhole()
        {
            Connect();
            // Each name is 33 characters, and each entry {"Name":"…"} is about 45 bytes, so 50
            // entries come to about 2250 bytes. That needs at least three 1024-byte reads. D3 pads
            // the numbers to 000…049, so sorted order equals creation order.
            string[] names = Enumerable.Range(0, 50).Select(i => $"scale-with-a-rather-long-name-{i:D3}").ToArray();
            foreach (string name in names)
                Interface.ExecuteScaleCreateUpdateEmulator(name);
            Assert.Equal(names, (await Interface.ExecuteScaleGetNamesAsync()).Select(entry => entry.Name).Order());
        }

        /// <summary>
        /// Connect to the stand-in server and wait until the connection is open
        /// </summary>
        private static void Connect()
        {
            Interface.Connect();
            // Connect can return before the connection is open, so the test waits for IsOpen.
            WaitUntil(() => Interface.IsOpen);
        }

        /// <summary>
        /// Wait until a condition holds, failing the test after <see cref="WaitTimeout"/>
        /// </summary>
        /// <param name="condition">Condition to wait for</param>
        private static void WaitUntil(Func<bool> condition)
        {
            // SpinUntil returns false on timeout, which fails the test rather than hanging it.
            Assert.True(SpinWait.SpinUntil(condition, WaitTimeout));
        }

        /// <summary>
        /// Start a stand-in server
        /// </summary>
        /// <returns>The running server</returns>
        private static HardwareInterfaceServer StartServer()
        {
            var server = new HardwareInterfaceServer();
            // Start returns before the pipe exists, because RunAsync runs on the thread pool.
            server.Start();
            return server;
        }
    }
}
