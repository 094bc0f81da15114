using Valtatia.HardwareInterface.Client;
using Valtatia.HardwareInterface.DataModels.Data;
using System;
using System.Threading;

namespace Valtatia.HardwareInterface.Example
{
    /// <summary>
    /// Example of a caller of the library: one emulated scale and one emulated scanner
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Create the devices, print their readings and barcodes until Enter is pressed, then delete them
        /// </summary>
        private static void Main()
        {
            Interface.Connect();
            while (!Interface.IsOpen)
                Thread.Sleep(100);

            Interface.ExecuteScaleCreateUpdateEmulator("scale1");
            Interface.ExecuteScannerCreateUpdateEmulator("scanner1");
            foreach (ScaleEntry entry in Interface.ExecuteScaleGetNames())
                Console.WriteLine($"Scale on server: {entry.Name}");
            foreach (ScannerEntry entry in Interface.ExecuteScannerGetNames())
                Console.WriteLine($"Scanner on server: {entry.Name}");

            using (Scale scale = Interface.GetScale("scale1"))
            using (Scanner scanner = Interface.GetScanner("scanner1"))
            {
                scale.DataReceived += (sender, e) => Console.WriteLine($"Scale {e.Name}: {e.Status}, gross {e.GrossWeight}, net {e.NetWeight}, tare {e.Tare}, price {e.Price}");
                scanner.DataReceived += (sender, e) => Console.WriteLine($"Scanner {e.Name}: {e.Barcode}");
                Console.WriteLine("Press Enter to stop");
                Console.ReadLine();
            }

            Interface.ExecuteScaleDelete("scale1");
            Interface.ExecuteScannerDelete("scanner1");
            Interface.Disconnect();
        }
    }
}
