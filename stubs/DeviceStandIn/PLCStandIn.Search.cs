// The PLC stand-in's answer to the library's IP search: the "Rn" request (chosen by the library, since the facts give no
// search command) on UDP, on the port number of its TCP listener, bound to all addresses so that a broadcast from this
// machine reaches it. It replies to the sender with its MAC address as 12 hex characters. It is not the PLC.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    public partial class PLCStandIn
    {
        /// <summary>
        /// MAC address (XX-XX-XX-XX-XX-XX) that the IP search reply carries.
        /// </summary>
        public string MacAddress { get; set; } = "02-00-00-00-00-01";

        private UdpClient search;

        /// <summary>
        /// Answers IP search requests on UDP Port, on all addresses, until Dispose.
        /// </summary>
        private void StartSearch()
        {
            search = new UdpClient(new IPEndPoint(IPAddress.Any, Port));
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        IPEndPoint sender = null;
                        byte[] frame = search.Receive(ref sender);
                        if (frame.Length > 6 && Encoding.Latin1.GetString(frame, 4, 2) == "Rn" && Handle(frame) is byte[] reply)
                        {
                            search.Send(reply, reply.Length, sender);
                        }
                    }
                }
                catch (Exception)
                {
                    // Stopped.
                }
            }) { IsBackground = true }.Start();
        }
    }
}
