// Stand-in for the maker's PLLib library (namespace PLLib.Devices), which no registry serves; written
// from ObneVik's calls alone. Devices are found by a broadcast on the loopback network only.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PLLib.Communication;

namespace PLLib.Devices
{
    public enum DevFamily
    {
        Pendants
    }

    public enum DevTypes
    {
        UDPPendant
    }

    /// <summary>
    /// A device as it reports itself. Two descriptions are equal when they name the same device,
    /// wherever it was found.
    /// </summary>
    public class DevDescr
    {
        public DevFamily Family;
        public DevTypes Type;
        public string Serial;
        public string VerStr;

        public override bool Equals(object aOther)
        {
            DevDescr wOther = aOther as DevDescr;
            return (wOther != null) && (wOther.Family == Family) && (wOther.Type == Type)
                && (wOther.Serial == Serial);
        }

        public override int GetHashCode()
        {
            return (Serial ?? "").GetHashCode();
        }
    }

    public class IPDevDescr : DevDescr
    {
        public IPAddress Address;
    }

    public interface IDevMedia
    {
        DevDescr Connected { get; }
        DevDescr Connect(DevDescr aDevice);
        void Disconnect();
        void SendPacket(byte[] aBytes);
        byte[] ReadData(uint aSize);
        void Flush();
    }

    /// <summary>
    /// Request "DISCOVER family" goes to every device; each device of that family answers
    /// "type;serial;version" from its own address.
    /// </summary>
    public static class DiscoveryUDP
    {
        public const int cPort = 5000;
        public const string cRequest = "DISCOVER ";
        // Answers are collected for this many ms
        public const int cWait = 300;

        public static List<DevDescr> Search(DevFamily aFamily)
        {
            List<DevDescr> wFound = new List<DevDescr>();

            using (UdpClient wClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                wClient.EnableBroadcast = true;
                byte[] wRequest = Encoding.ASCII.GetBytes(cRequest + (int)aFamily);
                wClient.Send(wRequest, wRequest.Length, new IPEndPoint(CommUDP.cBroadcast, cPort));

                DateTime wEnd = DateTime.Now.AddMilliseconds(cWait);
                while (DateTime.Now < wEnd)
                {
                    wClient.Client.ReceiveTimeout = Math.Max(1, (int)(wEnd - DateTime.Now).TotalMilliseconds);
                    IPEndPoint wFrom = null;
                    string[] wParts;
                    try
                    {
                        wParts = Encoding.ASCII.GetString(wClient.Receive(ref wFrom)).Split(';');
                    }
                    catch (SocketException)
                    {
                        break;
                    }

                    int wType;
                    if ((wParts.Length == 3) && int.TryParse(wParts[0], out wType))
                        wFound.Add(new IPDevDescr { Family = aFamily, Type = (DevTypes)wType,
                            Serial = wParts[1], VerStr = wParts[2], Address = wFrom.Address });
                }
            }

            return wFound;
        }
    }
}
