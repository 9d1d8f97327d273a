/*
 * Bundles a UdpClient, its remote endpoint and a BackgroundWorker, so a single reference carries
 * all three together.
 */
using System.Net.Sockets;
using System.Net;
using System.ComponentModel;

namespace SelriVia
{
    internal class UdpState
    {
        #region Constructors

        public UdpState(UdpClient client, IPEndPoint endpoint, BackgroundWorker worker)
        {
            this.Client = client;
            this.Endpoint = endpoint;
            this.Worker = worker;
        }

        #endregion Constructors

        #region Properties

        public UdpClient Client { get; set; }
        public IPEndPoint Endpoint { get; set; }
        public BackgroundWorker Worker { get; set; }

        #endregion Properties
    }
}
