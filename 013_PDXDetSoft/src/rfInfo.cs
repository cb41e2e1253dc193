/*
 * Packs and unpacks an RF frame info byte: 0x10 acknowledge, 0x20 short, 0x40 direct address, 0x80
 * host, with the low bits holding occ (two bits) in a short frame or typ (four bits) otherwise.
 * Example: 0xB1 decodes to host, short, acknowledged, not direct, occ 1, and toByte gives 0xB1
 * again.
 */
using System;

namespace PD_X_DetSoft
{
    public class rfInfo
        {
        public TeRfFrameTyp typ;
        public Boolean isAkn;
        public Boolean isShort;
        public Boolean isDirectAdr;
        public Boolean isHost;
        public Byte occ;
        /// <summary>
        /// isShort starts true, so toByte writes occ, not the given type, until a caller clears
        /// isShort.
        /// </summary>
        public rfInfo(TeRfFrameTyp Typ)
            {
            typ = Typ;
            isAkn = false;
            isShort = true;
            isDirectAdr = true;
            isHost = true;
            }
        public rfInfo(Byte val)
            {
            if ((val & 0x10) > 0)
                isAkn = true;
            else
                isAkn = false;
            if ((val & 0x20) > 0)
                isShort = true;
            else
                isShort = false;
            if ((val & 0x40) > 0)
                isDirectAdr = true;
            else
                isDirectAdr = false;
            if ((val & 0x80) > 0)
                isHost = true;
            else
                isHost = false;
            if (isShort)
                occ = (Byte)(val & 0x03);
            else
                typ = (TeRfFrameTyp)(val & 0x0F);
            }
        /// <summary>
        /// occ above 3 or typ above 15 would overlap the flag bits.
        /// </summary>
        public Byte toByte()
            {
            Byte ret = 0;
            if (isShort)
                ret = occ;
            else
                ret = (Byte)typ;
            if (isAkn)
                ret |= 0x10;
            if (isShort)
                ret |= 0x20;
            if (isDirectAdr)
                ret |= 0x40;
            if (isHost)
                ret |= 0x80;
            return ret;
            }
        }
    }
