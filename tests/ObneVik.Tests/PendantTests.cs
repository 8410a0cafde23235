/*
 * Starts the stub Pendant in this process on loopback addresses and drives a real PendCtl against
 * it over UDP. It covers discovery, the control exchange and state reading, IP setup, the
 * bootloader command, disconnect with logging, and failed connects. xUnit builds a new instance
 * for each test, so each test has its own PendCtl and Dispose disconnects it. Each pendant is
 * closed by its using block, which frees port 5000 for the next test. The pendant answers on
 * background threads, so the tests poll its output and PeekPacket through WaitFor.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using ObneVik.Stubs;
using PLLib.Devices;
using Xunit;

namespace ObneVik.Tests
{
    /// <summary>
    /// Every test here uses port 5000, so they run one after another, as one collection.
    /// </summary>
    public class PendantTests : IDisposable
    {
        // ButActive, ButPressed, ActiveAxis, EncPos, EndVel, FeedRateOverride
        private static readonly uint[] cState = { 1, 2, 3, unchecked((uint)-7), 5, 100 };
        /// <summary>
        /// The pendant writes here from its two listener threads while the test reads it. Start
        /// wraps it in TextWriter.Synchronized so those writes and reads do not interleave.
        /// </summary>
        private StringWriter oOut = new StringWriter();
        private PendCtl oCtl = new PendCtl();

        public void Dispose()
        {
            oCtl.Disconnect();
        }

        private Pendant Start(string aAddress, string aSerial)
        {
            return new Pendant(IPAddress.Parse(aAddress), aSerial, "1.0", cState, TextWriter.Synchronized(oOut));
        }

        /// <summary>
        /// Tries up to 100 times with 20 ms sleeps, about 2 s in all. On timeout it returns false
        /// rather than throwing, so callers that need the condition wrap it in Assert.True.
        /// </summary>
        private static bool WaitFor(Func<bool> aCondition)
        {
            for (int i = 0; i < 100; i++)
            {
                if (aCondition())
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }

        /// <summary>
        /// Keeps the first non-null result of PeekPacket. It gives null if no state arrives within
        /// WaitFor's time.
        /// </summary>
        private PendState ReadState()
        {
            PendState wState = null;
            WaitFor(() => (wState = oCtl.PeekPacket()) != null);
            return wState;
        }

        [Fact]
        public void GetDevicesListsBothPendants()
        {
            using (Start("127.0.0.1", "11"))
            using (Start("127.0.0.2", "12"))
            {
                // The results are sorted before comparing, because the two pendants answer from
                // separate threads in no fixed order.
                Assert.Equal(new[] { "11 127.0.0.1", "12 127.0.0.2" },
                    oCtl.GetDevices().Cast<IPDevDescr>().Select(d => d.Serial + " " + d.Address).OrderBy(s => s));
            }
        }

        [Fact]
        public void ControlReachesPendantAndItsStateIsReadOnce()
        {
            using (Start("127.0.0.1", "11"))
            {
                Assert.True(oCtl.Connect(oCtl.GetDevices()[0]));
                // The stub prints the words at bytes 4 and 8 of the packet as Leds and ButClear.
                // The next assertion therefore checks that the first argument is sent as the LEDs
                // and the second as the button clear.
                oCtl.SendPacket(5, 3);
                PendState wState = ReadState();
                Assert.Contains("Leds=5 ButClear=3", oOut.ToString());
                // EncPos was sent as unchecked((uint)-7), so expecting -7 checks that those four
                // bytes are read back as a signed value.
                Assert.Equal(new long[] { 1, 2, 3, -7, 5, 100 }, new long[] { wState.ButActive, wState.ButPressed,
                    wState.ActiveAxis, wState.EncPos, wState.EndVel, wState.FeedRateOverride });
                // No packet was sent since the last read, so a second peek is expected to give
                // null; each state is handed out at most once.
                Assert.Null(oCtl.PeekPacket());

                // Flush drops a state that came in but was not read
                oCtl.SendPacket(6, 0);
                // First waits until the pendant has logged the packet. The 200 ms sleep then gives
                // its reply time to arrive, so Flush has something to drop and the null check
                // below tests it.
                Assert.True(WaitFor(() => oOut.ToString().Contains("Leds=6")));
                Thread.Sleep(200);
                oCtl.Flush();
                Assert.Null(oCtl.PeekPacket());
            }
        }

        [Fact]
        public void SetIPBroadcastsStaticAndDynamicSettings()
        {
            using (Start("127.0.0.1", "11"))
            {
                // No Connect comes first. The pendant is expected to get these settings without a
                // connection, the first static with an address, the second dynamic with a null
                // address.
                oCtl.SetIP(new IPData(true, IPAddress.Parse("192.168.1.20"), IPAddress.Parse("255.255.255.0"), IPAddress.Parse("192.168.1.1")));
                oCtl.SetIP(new IPData(false, null, IPAddress.Parse("255.255.0.0"), IPAddress.Parse("10.0.0.1")));
                // The pendant prints bytes 4 to 7 as the address, so a null address is expected to
                // be sent as four zero bytes.
                Assert.True(WaitFor(() => oOut.ToString().Contains("IP setup: address 0.0.0.0 mask 255.255.0.0 gate 10.0.0.1")));
                Assert.Contains("IP setup: address 192.168.1.20 mask 255.255.255.0 gate 192.168.1.1", oOut.ToString());
            }
        }

        [Fact]
        public void StartBootloaderReachesPendant()
        {
            using (Start("127.0.0.1", "11"))
            {
                Assert.True(oCtl.Connect(oCtl.GetDevices()[0]));
                oCtl.StartBootloader();
                // The stub prints this line for command byte 2.
                Assert.True(WaitFor(() => oOut.ToString().Contains("Bootloader started")));
            }
        }

        [Fact]
        public void DisconnectEndsReaderAndLogHoldsExchange()
        {
            // The log name has no extension; the file read below is this name plus ".txt".
            string wFile = Path.Combine(Path.GetTempPath(), "obnevik-test-log");
            using (Start("127.0.0.1", "11"))
            {
                oCtl.Logger = new Logger(wFile, "test");
                Assert.True(oCtl.Connect(oCtl.GetDevices()[0]));
                oCtl.SendPacket(5, 3);
                Assert.NotNull(ReadState());
                // Gets the private reader thread by reflection so the test can check that it ends.
                // If mThread is renamed, GetField returns null and this line throws.
                Thread wReader = (Thread)typeof(PendCtl).GetField("mThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oCtl);

                oCtl.Disconnect();
                Assert.False(oCtl.Connected);
                // Join returning true means the reader thread ended within one second of
                // Disconnect.
                Assert.True(wReader.Join(1000));
                oCtl.Logger.Close();
            }

            string wLog = File.ReadAllText(wFile + ".txt");
            Assert.Contains("Connected with 1.0", wLog);
            Assert.Contains("Leds= 5; BCM= 3", wLog);
            // The state line lists cState's values in this order: ActiveAxis, FeedRateOverride,
            // EncPos, EndVel, ButPressed, ButActive.
            Assert.Contains("3;\t100\t-7;\t5;\t2;\t1;", wLog);
            Assert.Contains("Disconnected", wLog);
        }

        [Fact]
        public void ConnectFailsWithNoDeviceAndThrowsForOneThatIsGone()
        {
            // With no pendant running, Connect with no argument is expected to return false rather
            // than throw.
            Assert.False(oCtl.Connect());

            DevDescr wDevice;
            using (Start("127.0.0.1", "11"))
                wDevice = oCtl.GetDevices()[0];
            // The pendant's sockets were closed when its using block ended. Connecting with the
            // description found earlier is expected to throw with case NoDevSelected.
            EMediaException wError = Assert.Throws<EMediaException>(() => oCtl.Connect(wDevice));
            Assert.Equal(EMediaException.ExCases.NoDevSelected, wError.Case);
        }
    }
}
