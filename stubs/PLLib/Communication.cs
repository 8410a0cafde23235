// Stand-in for the maker's PLLib library (namespace PLLib.Communication), which no registry serves;
// written from ObneVik's calls alone. Real UDP sockets; broadcasts stay on the loopback network.
using System;
using System.Net;
using System.Net.Sockets;

namespace PLLib.Communication
{
    public class CommException : Exception
    {
        public CommException(string aMessage)
            : base(aMessage)
        {
        }
    }

    public class CommTimeoutException : CommException
    {
        public CommTimeoutException(string aMessage)
            : base(aMessage)
        {
        }
    }

    /// <summary>
    /// One UDP link to one host and port; a datagram is a packet.
    /// </summary>
    public class CommUDP
    {
        public static readonly IPAddress cBroadcast = IPAddress.Parse("127.255.255.255");

        private UdpClient oClient;
        // ms that read waits for a datagram
        public int read_timeout;

        public bool connected
        {
            get { return oClient != null; }
        }

        public void open(string aHost, int aPort)
        {
            close();
            try
            {
                oClient = new UdpClient(aHost, aPort);
            }
            catch (SocketException ex)
            {
                throw new CommException(ex.Message);
            }
        }

        public void close()
        {
            UdpClient wClient = oClient;
            oClient = null;
            if (wClient != null)
                wClient.Close();
        }

        public byte[] read()
        {
            UdpClient wClient = oClient;
            if (wClient == null)
                throw new CommException("Not open");

            try
            {
                wClient.Client.ReceiveTimeout = read_timeout;
                IPEndPoint wFrom = null;
                return wClient.Receive(ref wFrom);
            }
            catch (SocketException ex)
            {
                if ((ex.SocketErrorCode == SocketError.TimedOut) || (ex.SocketErrorCode == SocketError.WouldBlock))
                    throw new CommTimeoutException(ex.Message);
                throw new CommException(ex.Message);
            }
            catch (ObjectDisposedException ex)
            {
                throw new CommException(ex.Message);
            }
        }

        public void send(byte[] aBytes)
        {
            UdpClient wClient = oClient;
            if (wClient == null)
                throw new CommException("Not open");

            try
            {
                wClient.Send(aBytes, aBytes.Length);
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                throw new CommException(ex.Message);
            }
        }

        public void send_bcast(byte[] aBytes, int aPort)
        {
            using (UdpClient wClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                wClient.EnableBroadcast = true;
                wClient.Send(aBytes, aBytes.Length, new IPEndPoint(cBroadcast, aPort));
            }
        }

        // Drops the datagrams already received
        public void flush()
        {
            UdpClient wClient = oClient;
            IPEndPoint wFrom = null;
            while ((wClient != null) && (wClient.Available > 0))
                wClient.Receive(ref wFrom);
        }
    }
}
