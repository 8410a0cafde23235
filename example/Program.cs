// The README's example: a control program that finds the pendants, connects to the first, lights
// its LEDs one after another and prints each state it answers with; the exchange goes to exchange.txt.
using System;
using System.Threading;
using ObneVik;
using PLLib.Devices;

namespace ObneVik.Example
{
    public static class Program
    {
        public static int Main()
        {
            PendCtl wCtl = new PendCtl();
            DevDescr[] wDevices = wCtl.GetDevices();
            if ((wDevices == null) || (wDevices.Length == 0))
            {
                Console.WriteLine("No pendant found");
                return 1;
            }
            foreach (IPDevDescr wDevice in wDevices)
                Console.WriteLine("Found pendant " + wDevice.Serial + " at " + wDevice.Address + ", version " + wDevice.VerStr);

            wCtl.Logger = new Logger("exchange", "ObneVik example");
            if (!wCtl.Connect(wDevices[0]))
            {
                Console.WriteLine("Could not connect");
                return 1;
            }

            for (int i = 0; i < 3; i++)
            {
                wCtl.SendPacket(1u << i, 0);
                Thread.Sleep(100);
                PendState wState = wCtl.PeekPacket();
                if (wState != null)
                    Console.WriteLine("Leds=" + (1u << i) + ": ButActive=" + wState.ButActive + " ButPressed=" + wState.ButPressed
                        + " ActiveAxis=" + wState.ActiveAxis + " EncPos=" + wState.EncPos + " EndVel=" + wState.EndVel
                        + " FeedRateOverride=" + wState.FeedRateOverride);
            }

            wCtl.Disconnect();
            wCtl.Logger.Close();
            return 0;
        }
    }
}
