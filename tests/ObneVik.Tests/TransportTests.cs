/*
 * Checks that SendPacket, called before any Connect, throws EMediaException with case Write.
 */
using ObneVik;
using Xunit;

namespace ObneVik.Tests
{
    public class TransportTests
    {
        [Fact]
        public void SendPacketBeforeConnectThrowsWrite()
        {
            PendCtl wCtl = new PendCtl();
            EMediaException wError = Assert.Throws<EMediaException>(() => wCtl.SendPacket(1, 0));
            Assert.Equal(EMediaException.ExCases.Write, wError.Case);
        }
    }
}
