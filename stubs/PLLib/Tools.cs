// Stand-in for the maker's PLLib library (namespace PLLib.Tools), which no registry serves; written
// from ObneVik's calls alone.
namespace PLLib.Tools
{
    /// <summary>
    /// Table-driven CRC; CRC16_MODBUS gives 0x4B37 for the ASCII bytes "123456789".
    /// </summary>
    public class CRCTool
    {
        public enum CRCCode
        {
            CRC16_MODBUS
        }

        private ushort[] oTable = new ushort[256];

        // CRC16_MODBUS: reflected polynomial 0xA001, start value 0xFFFF
        public void Init(CRCCode aCode)
        {
            for (int i = 0; i < 256; i++)
            {
                ushort wValue = (ushort)i;
                for (int j = 0; j < 8; j++)
                    wValue = (ushort)(((wValue & 1) != 0) ? ((wValue >> 1) ^ 0xA001) : (wValue >> 1));
                oTable[i] = wValue;
            }
        }

        public ulong crctablefast(byte[] aData, int aLength)
        {
            ushort wCrc = 0xFFFF;
            for (int i = 0; i < aLength; i++)
                wCrc = (ushort)((wCrc >> 8) ^ oTable[(wCrc ^ aData[i]) & 0xFF]);
            return wCrc;
        }
    }

    /// <summary>
    /// Little-endian words in byte arrays.
    /// </summary>
    public static class Convertor
    {
        public static void UInt32ToArray(uint aValue, byte[] aBuf, int aOffset)
        {
            for (int i = 0; i < 4; i++)
                aBuf[aOffset + i] = (byte)(aValue >> (8 * i));
        }

        public static uint ToUInt32(byte[] aBuf, int aOffset)
        {
            uint wValue = 0;
            for (int i = 3; i >= 0; i--)
                wValue = (wValue << 8) | aBuf[aOffset + i];
            return wValue;
        }
    }
}
