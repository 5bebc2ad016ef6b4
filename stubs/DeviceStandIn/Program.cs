// Stand-ins for the devices that the Communications library talks to: an IDEC PLC ("plc")
// and an IDEC HG operator interface ("hg"). They are not the devices; they speak the same
// protocol on 127.0.0.1 and keep real state so that the library's code runs end to end.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string[] rest = args.Skip(1).ToArray();
            switch (args.Length > 0 ? args[0] : "")
            {
                case "plc":
                    return PLCStandIn.Run(rest);
                case "hg":
                    return HGStandIn.Run(rest);
                default:
                    Console.Error.WriteLine("usage: DeviceStandIn plc|hg [options]");
                    return 2;
            }
        }

        /// <summary>
        /// Listens on 127.0.0.1:port (0 = a free port) and serves each connection on its own thread until the listener stops.
        /// </summary>
        internal static TcpListener Listen(int port, Action<TcpClient> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                    // Stopped.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
