/*
 * Holds one network setting: address, mask and gateway, plus a static flag and a reset flag. Each
 * address is exposed both as an IPAddress and as raw bytes. The byte properties convert through
 * GetAddressBytes and the IPAddress byte constructor, so setting AddrBytes replaces Address.
 * Private helpers pack four bytes into a 32-bit integer and back, with byte 0 least significant.
 */
using System;
using System.Net;

namespace ObneVik
{
    public class IPData
    {
        private bool bStatic;
        private bool bResetIP;
        private IPAddress iAddr;
        private IPAddress iMask;
        private IPAddress iGate;

        public IPAddress Address
        {
            get { return iAddr; }
            set { iAddr = value; }
        }

        public IPAddress Mask
        {
            get { return iMask; }
            set { iMask = value; }
        }

        public IPAddress Gate
        {
            get { return iGate; }
            set { iGate = value; }
        }

        public bool Static
        {
            get { return bStatic; }
            set { bStatic = value; }
        }

        public bool ResetIP
        {
            get { return bResetIP; }
            set { bResetIP = value; }
        }

        public byte[] AddrBytes
        {
            // Address must be set first: the default constructor leaves it null, and reading this
            // property then throws NullReferenceException.
            get { return iAddr.GetAddressBytes(); }
            // IPAddress accepts 4 bytes for IPv4 or 16 for IPv6 and throws ArgumentException on
            // any other length.
            set { iAddr = new IPAddress(value); }
        }

        public byte[] MaskBytes
        {
            get { return iMask.GetAddressBytes(); }
            set { iMask = new IPAddress(value); }
        }

        public byte[] GateBytes
        {
            get { return iGate.GetAddressBytes(); }
            set { iGate = new IPAddress(value); }
        }

        public IPData()
        {
        }

        public IPData(bool aStatic, IPAddress aAddr, IPAddress aMask, IPAddress aGate)
        {
            bStatic = aStatic;
            iAddr = aAddr;
            iMask = aMask;
            iGate = aGate;
        }

        /// <summary>
        /// Needs at least four bytes, and bytes after the fourth are ignored. For example,
        /// {192,168,1,10} gives 0x0A01A8C0.
        /// </summary>
        private UInt32 BytesToInt32(byte[] aData)
        {
            UInt32 wOut = 0x00000000;

            wOut += ((UInt32) aData[3] << 24);
            wOut += ((UInt32) aData[2] << 16);
            wOut += ((UInt32) aData[1] << 8);
            wOut += ((UInt32) aData[0]);

            return wOut;
        }

        /// <summary>
        /// Reverses BytesToInt32, so 0x0A01A8C0 gives back {192,168,1,10}.
        /// </summary>
        private Byte[] Int32ToBytes(UInt32 aData)
        {
            Byte[] yOut = new Byte[4];

            yOut[0] = (Byte) (aData & 0x000000ff);
            yOut[1] = (Byte) ((aData & 0x0000ff00) >> 8);
            yOut[2] = (Byte) ((aData & 0x00ff0000) >> 16);
            yOut[3] = (Byte) ((aData & 0xff000000) >> 24);

            return yOut;
        }
    }
}
