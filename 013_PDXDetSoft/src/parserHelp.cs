/*
 * Static helpers that read fixed byte offsets out of a received status frame and combine two bytes
 * into a big-endian unsigned short.
 */
namespace PD_X_DetSoft
{
    public class ParserHelp
    {
        public static macAdresse statusFrame_MacAdr(ref byte[] data)
        {
            return new macAdresse(data[11]);
        }

        public static byte statusFrame_RSSI(ref byte[] data)
        {
            return data[16];
        }

        public static byte statusFrame_SRSSI(ref byte[] data)
        {
            return data[15];
        }

        public static byte statusFrame_DetStatus(ref byte[] data)
        {
            return data[17];
        }

        /// <summary>
        /// The first byte is the high byte: data[pos]=0x12 and data[pos+1]=0x34 give 0x1234.
        /// </summary>
        public static ushort byteTouShort(ref byte[] data, int pos)
        {
            return (ushort)(0 + (data[pos] << 8) + data[pos + 1]);
        }
    }
}
