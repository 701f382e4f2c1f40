/*
 * Decodes little-endian integers from byte arrays, formats bytes as hex and locates clear bits in
 * a bitmap; getZeroBitIndexMap sizes its result with countZeroBit, so both must count the same
 * bits.
 */
namespace BLE_Common
{
    public static class Utils
    {
        public static int byteArrayToInt(byte[] b, int offset)
        {
            // Reads offset through offset+3, low byte first: {0x01,0x02,0x00,0x00} gives 513.
            return (b[offset++] & 0xFF) | ((b[offset++] & 0xFF) << 8) | ((b[offset++] & 0xFF) << 16) | ((b[offset++] & 0xFF) << 24);
        }

        public static string byteToHexString(byte[] buffer)
        {
            string ret = string.Empty;

            foreach (byte val in buffer)
            {
                // Two uppercase hex digits plus a space, so {0x0A,0xFF} gives "0A FF " with a
                // trailing space.
                string val_string = string.Format("{0:X2} ", val);
                ret = ret + val_string;
            }
            return ret;
        }

        public static int byteToInt(byte b)
        {
            return b & 0xFF;
        }

        public static int byteArrayToShort(byte[] b, int offset)
        {
            return (b[offset++] & 0xFF) | ((b[offset++] & 0xFF) << 8);
        }

        public static int countZeroBit(byte[] bitmap)
        {
            int count = 0;
            foreach (byte b in bitmap)
            {
                sbyte sb = (sbyte)b;
                while (sb + 1 != 0)
                {
                    // x | (x+1) sets the lowest clear bit, and the loop stops at -1 (all bits
                    // set): 0xFA takes two passes, counting 2.
                    sb |= (sbyte)(sb + 1);
                    ++count;
                }
            }
            return count;
        }

        public static int[] getZeroBitIndexMap(byte[] bitmap)
        {
            int index = 0, bitIndex = 0;
            int[] bitMap = new int[countZeroBit(bitmap)];

            foreach (byte b in bitmap)
            {
                for (int i = 0; i < 8; i++)
                {
                    // bitIndex runs across bytes, so bit m of byte k, low bit first, reports
                    // k*8+m.
                    int m = bitIndex % 8;
                    if ((b & (1 << m)) == 0)
                    {
                        bitMap[index] = bitIndex;
                        ++index;
                    }
                    ++bitIndex;
                }
            }
            return bitMap;
        }
    }
}
