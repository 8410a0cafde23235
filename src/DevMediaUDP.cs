/*
 * Connects to one device over UDP by searching again for the device's family and matching the
 * result against the requested descriptor with Equals, then opening a CommUDP session to the found
 * address on the fixed port. Connected reports the stored descriptor only while the link is up.
 * Packets go out through send and data comes back through read. Comm-layer errors are rewrapped as
 * EMediaException with the Write or Read case, while a read timeout yields null. The static
 * broadcast helpers use their own CommUDP and never touch the connection.
 */
using System;
using System.Collections.Generic;
using PLLib.Devices;
using PLLib.Communication;

namespace ObneVik
{
    public class DevMediaUDP : IDevMedia, IDisposable
    {
        public const int cPort = 5000;

        private CommUDP oComm;
        private IPDevDescr oDevice;

        public DevDescr Connected
        {
            get
            {
                // A descriptor that is still stored is not reported once the link is down.
                if (!oComm.connected)
                    return null;
                return oDevice;
            }
        }

        public DevMediaUDP()
        {
            oComm = new CommUDP();
        }

        public void Dispose()
        {
            Disconnect();
        }

        private IPDevDescr FindDevice(DevDescr aDevice)
        {
            // The first descriptor equal to the request is returned; the as cast gives null if
            // that match is not an IPDevDescr.
            List<DevDescr> wFound = DiscoveryUDP.Search(aDevice.Family);

            foreach (DevDescr wDevice in wFound)
            {
                if (wDevice.Equals(aDevice))
                    return wDevice as IPDevDescr;
            }

            return null;
        }

        public DevDescr Connect(DevDescr aDevice)
        {
            // Cleared first so that a failed lookup or open leaves no earlier descriptor in place.
            oDevice = null;

            IPDevDescr wDevice = FindDevice(aDevice);
            if (wDevice == null || wDevice.Address == null)
                throw new EMediaException(EMediaException.ExCases.NoDevSelected, 2, GetMessage(0));

            // Any existing link is closed only after the target has been found, just before the
            // new open.
            Disconnect();

            try
            {
                oComm.open(wDevice.Address.ToString(), cPort);
                // A read that outlasts this timeout raises CommTimeoutException, which ReadData
                // turns into null.
                oComm.read_timeout = 300;
                oDevice = wDevice;
                // Going through Connected returns null if the open did not leave the link
                // connected.
                return Connected;
            }
            catch
            {
                // Unlike a failed lookup, a failure to open is reported as a null result rather
                // than as an exception.
                return null;
            }
        }

        public void Disconnect()
        {
            oComm.close();
            oDevice = null;
        }

        public void SendPacket(byte[] aBytes)
        {
            if (oComm == null)
                throw new EMediaException(EMediaException.ExCases.NoDevSelected, 1, GetMessage(46));

            try
            {
                oComm.send(aBytes);
            }
            catch (CommException ex)
            {
                throw new EMediaException(ex.Message, EMediaException.ExCases.Write);
            }
        }

        /// <summary>
        /// Uses a new CommUDP on the default port, independent of any open connection.
        /// </summary>
        public static void SendBroadcast(byte[] aData)
        {
            CommUDP wComm = new CommUDP();
            wComm.send_bcast(aData, cPort);
        }

        public static void SendBroadcast(byte[] aData, ushort aPort)
        {
            CommUDP wComm = new CommUDP();
            wComm.send_bcast(aData, aPort);
        }

        public byte[] ReadData(uint aSize)
        {
            try
            {
                return oComm.read();
            }
            catch (CommTimeoutException)
            {
                // A timeout means no data, so the caller gets null rather than an exception.
                return null;
            }
            catch (CommException ex)
            {
                throw new EMediaException(ex.Message, EMediaException.ExCases.Read);
            }
            catch (Exception ex)
            {
                // Any other failure is also rewrapped with the Read case, so callers only have to
                // catch EMediaException.
                throw new EMediaException(ex.Message, EMediaException.ExCases.Read);
            }
        }

        public void Flush()
        {
            oComm.flush();
        }

        /// <summary>
        /// Looks up a message in the resource string table by index to build exception texts.
        /// </summary>
        internal static string GetMessage(int aIndex)
        {
            return ResourceStrings.Strings.Get(aIndex);
        }
    }
}
