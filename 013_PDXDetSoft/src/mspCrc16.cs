/*
 * Computes a 16-bit CRC over radio frame bytes and places or checks it at positions that rfFrame
 * defines. The constructor fills a 256-entry lookup table for the reflected polynomial 0x8408.
 * ComputeChecksum runs the byte-at-a-time reflected algorithm from 0xFFFF with no final XOR, then
 * reverses the bit order of the result. The head check keeps only the low byte of that value in
 * one byte. The data check stores both bytes, high byte first, in the two bytes after the head
 * CRC.
 */
namespace PD_X_DetSoft
{
    public class mspCrc16
    {
        #region Private Fields

        readonly ushort[] table = new ushort[256];

        #endregion Private Fields

        #region Public Constructors

        public mspCrc16()
        {
            const ushort poly = 0x8408;
            ushort value;
            ushort temp;
            // Each entry is the effect of shifting one byte value through eight LSB-first steps,
            // so ComputeChecksum can handle a whole byte with one lookup.
            for (ushort i = 0; i < table.Length; ++i)
            {
                value = 0;
                temp = i;
                for (byte j = 0; j < 8; ++j)
                {
                    if (((value ^ temp) & 0x0001) != 0)
                    {
                        value = (ushort)((value >> 1) ^ poly);
                    }
                    else
                    {
                        value >>= 1;
                    }
                    temp >>= 1;
                }
                table[i] = value;
            }
        }

        #endregion Public Constructors

        #region Public Methods

        public ushort ComputeChecksum(byte[] bytes,int start,int end)
        {
            // With this start value an empty range (start == end) returns bitReverse(0xFFFF) =
            // 0xFFFF.
            ushort crc = 0xffff;
            
            // end is exclusive: bytes start through end - 1 are covered.
            for (int i = start; i < end; ++i)
            {
                // The low byte of crc XOR the input byte selects the table entry, as reflected
                // CRCs require.
                byte index = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ table[index]);
            }

            crc = bitReverse(crc);
            return crc;
        }

        public byte calcHeadCrc(byte[] data)
        {
            // Covers bytes 0 up to but not including the head CRC position, so the CRC byte itself
            // is never part of its own input.
            return (byte)(ComputeChecksum(data,0,rfFrame.RFST_SHORT_FRAME_HEAD_CRC_POS) & 0xFF);
        }

        public bool checkHeadCrc(byte[] data)
        {
            ushort crc = ComputeChecksum(data,0,rfFrame.RFST_SHORT_FRAME_HEAD_CRC_POS);
            if (data[rfFrame.RFST_SHORT_FRAME_HEAD_CRC_POS]==(byte)(crc & 0xFF))
            {
                return true;
            }
            return false;

        }

        public ushort calcDataCrc(byte[] data)
        {
            // Byte 5 plus the head length gives the exclusive end of the covered range, so byte 5
            // must be set before setDataCrc is called.
            int endOfData = data[5] + rfFrame.RFST_LONG_FRAME_HEAD_LEN;

            return ComputeChecksum(data,rfFrame.RFST_LONG_FRAME_DATA_CRC_START_INDEX,endOfData);
        }

        public void setDataCrc(ref byte[] data)
        {
            ushort crc = calcDataCrc(data);
            // High byte first, then low byte; ceckDataCrc reads them in the same order.
            data[rfFrame.RFST_SHORT_FRAME_HEAD_CRC_POS + 1] = (byte)((crc >> 8) & 0xFF);
            data[rfFrame.RFST_SHORT_FRAME_HEAD_CRC_POS + 2] = (byte)((crc) & 0xFF);
        }

        public bool ceckDataCrc(byte[] data)
        {
            bool isEqual = true;
            ushort GivenCrcVal = calcDataCrc(data);
            // Both bytes must match; a mismatch in either one yields false.
            if (data[rfFrame.RFST_SHORT_FRAME_HEAD_CRC_POS + 1] != (byte)((GivenCrcVal >> 8) & 0xFF))
            {
                isEqual = false;
            }
            if (data[rfFrame.RFST_SHORT_FRAME_HEAD_CRC_POS + 2] != (byte)((GivenCrcVal) & 0xFF))
            {
                isEqual = false;
            }

            return isEqual;
        }

        /// <summary>
        /// Mirrors all 16 bits, e.g. 0x0001 becomes 0x8000 and 0x00FF becomes 0xFF00.
        /// </summary>
        public ushort bitReverse(ushort val)
        {
            ushort r = 0;
            ushort mask_bit = 1;
            ushort mask_fli = 0x8000;

            for (int i = 0; i < 16; i++)
            {
                if ((val & mask_bit) > 0)
                {
                    r |= mask_fli;
                }
                mask_bit <<= 1;
                mask_fli >>= 1;
            }
            return r;
        }

        public void test()
        {
            byte[] test1 = { 0x0c };
            ushort Res1 = ComputeChecksum(test1, 0, test1.Length);

            byte[] test2 = { 0x0c, 0xfa, 0x1b, 0xff, 0xab };
            ushort Res2 = ComputeChecksum(test2, 0, test2.Length);
        }
        #endregion Public Methods
    }
}
