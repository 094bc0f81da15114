// Stand-in for the real Valtatia hardware server, which drives real scales and scanners and is not rebuilt here.
using System;
using System.Threading;

namespace Valtatia.HardwareInterface.Server
{
    /// <summary>
    /// Console part of the stand-in server: each line on standard input is a reading or a barcode of an emulated device
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Start the server, send the lines typed, and keep running after standard input ends
        /// </summary>
        private static void Main()
        {
            using var server = new HardwareInterfaceServer();
            server.Start();
            Console.WriteLine("Stand-in hardware server on pipe ValtatiaHardwareInterface. Lines: scale NAME STATUS GROSS NET TARE PRICE, scan NAME BARCODE");
            string? line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!server.HandleInputLine(line))
                    Console.WriteLine("Unknown line, expected: scale NAME STATUS GROSS NET TARE PRICE, or scan NAME BARCODE");
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
