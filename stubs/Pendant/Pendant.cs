// Stand-in for the pendant hardware: a console program, and a class that a test can start. It
// answers discovery, acts on the control, IP setup and bootloader packets that PendCtl sends, and
// answers each control packet with the state given on its command line. Loopback addresses only.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PLLib.Communication;
using PLLib.Devices;
using PLLib.Tools;

namespace ObneVik.Stubs
{
    public class Pendant : IDisposable
    {
        private UdpClient oUnicast;
        private UdpClient oBroadcast;
        private string sSerial;
        private string sVersion;
        // ButActive, ButPressed, ActiveAxis, EncPos, EndVel, FeedRateOverride
        private uint[] iState;
        private TextWriter oOut;
        private CRCTool oCRCTool = new CRCTool();

        public Pendant(IPAddress aAddress, string aSerial, string aVersion, uint[] aState, TextWriter aOut)
        {
            sSerial = aSerial;
            sVersion = aVersion;
            iState = aState;
            oOut = aOut;
            oCRCTool.Init(CRCTool.CRCCode.CRC16_MODBUS);

            oUnicast = new UdpClient(new IPEndPoint(aAddress, DiscoveryUDP.cPort));
            // Every pendant on this machine shares the broadcast address and port
            oBroadcast = new UdpClient();
            oBroadcast.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            oBroadcast.Client.Bind(new IPEndPoint(CommUDP.cBroadcast, DiscoveryUDP.cPort));

            new Thread(() => Listen(oUnicast)) { IsBackground = true }.Start();
            new Thread(() => Listen(oBroadcast)) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            oUnicast.Close();
            oBroadcast.Close();
        }

        private void Listen(UdpClient aClient)
        {
            try
            {
                while (true)
                {
                    IPEndPoint wFrom = null;
                    Handle(aClient.Receive(ref wFrom), wFrom);
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                // closed by Dispose
            }
        }

        private void Handle(byte[] aData, IPEndPoint aFrom)
        {
            if (Encoding.ASCII.GetString(aData) == DiscoveryUDP.cRequest + (int)DevFamily.Pendants)
            {
                Answer(Encoding.ASCII.GetBytes((int)DevTypes.UDPPendant + ";" + sSerial + ";" + sVersion), aFrom);
                return;
            }

            // Size, then the CRC of the first Size bytes, low byte first
            int wSize = (aData.Length < 4) ? -1 : (aData[0] | (aData[1] << 8));
            if ((wSize < 4) || (wSize + 2 > aData.Length) || (oCRCTool.crctablefast(aData, wSize + 2) != 0))
            {
                oOut.WriteLine("Bad CRC, packet of " + aData.Length + " bytes dropped");
                return;
            }

            switch (aData[2])
            {
                case 0:
                    oOut.WriteLine("Leds=" + Convertor.ToUInt32(aData, 4) + " ButClear=" + Convertor.ToUInt32(aData, 8));
                    byte[] wState = new byte[26];
                    for (int i = 0; i < 6; i++)
                        Convertor.UInt32ToArray(iState[i], wState, 4 * i);
                    ushort wSum = (ushort)oCRCTool.crctablefast(wState, 24);
                    wState[24] = (byte)wSum;
                    wState[25] = (byte)(wSum >> 8);
                    Answer(wState, aFrom);
                    break;
                case 1:
                    oOut.WriteLine("IP setup: address " + Quad(aData, 4) + " mask " + Quad(aData, 8) + " gate " + Quad(aData, 12));
                    break;
                case 2:
                    oOut.WriteLine("Bootloader started");
                    break;
            }
        }

        private void Answer(byte[] aData, IPEndPoint aTo)
        {
            oUnicast.Send(aData, aData.Length, aTo);
        }

        private static string Quad(byte[] aData, int aOffset)
        {
            return new IPAddress(new byte[] { aData[aOffset], aData[aOffset + 1], aData[aOffset + 2], aData[aOffset + 3] }).ToString();
        }

        // Pendant.exe [address [serial [version [ButActive ButPressed ActiveAxis EncPos EndVel FeedRateOverride]]]]
        public static void Main(string[] aArgs)
        {
            IPAddress wAddress = IPAddress.Parse((aArgs.Length > 0) ? aArgs[0] : "127.0.0.1");
            string wSerial = (aArgs.Length > 1) ? aArgs[1] : "1";
            string wVersion = (aArgs.Length > 2) ? aArgs[2] : "1.0";
            uint[] wState = new uint[6];
            for (int i = 0; (i < 6) && (i + 3 < aArgs.Length); i++)
                wState[i] = (uint)long.Parse(aArgs[i + 3]);

            new Pendant(wAddress, wSerial, wVersion, wState, Console.Out);
            Console.WriteLine("Pendant " + wSerial + " on " + wAddress + ":" + DiscoveryUDP.cPort + "; Ctrl+C stops it");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
