/*
 * Holds a 24-bit device address in a long and converts it between dashed hex text, plain hex text,
 * three raw bytes and the integer. Parsing and output are big-endian: the first byte or hex pair
 * becomes bits 16–23. ToByteArray masks to 24 bits and ToString builds on it, while StringForCloud
 * masks the same way itself. Equals compares only the stored number.
 */
using System;
using System.Linq;

namespace PD_X_DetSoft
{
    public class macAdresse
    {
        public long _mac;//alle Adressen sind auf 24 Bit beschränkt
        public macAdresse()
        {
        }

        public macAdresse(long mac)
        {
            _mac = mac;
        }
        /// <summary>
        /// Both forms read exactly three hex pairs. For example, "4FE411" gets "0x" prepended, then
        /// the pairs at 2, 4 and 6 give 0x4F&lt;&lt;16 + 0xE4&lt;&lt;8 + 0x11 = 0x4FE411.
        /// Characters after the third pair are ignored.
        /// </summary>
        public macAdresse(String macStr)
        {
            // "4F-E4-11"
            if (macStr.Contains("-"))
            {
                // Only the first three parts are used, and each must be valid hex.
                String[] macBytesDezAsString = macStr.Split('-');
                _mac = 0;//alle Adressen sind auf 24 Bit beschränkt
                _mac += System.Convert.ToUInt32(macBytesDezAsString[0], 16)<<16;
                _mac += System.Convert.ToUInt32(macBytesDezAsString[1], 16)<<8;
                _mac += System.Convert.ToUInt32(macBytesDezAsString[2],16);

            }
            else
            {
                if (!macStr.StartsWith("0x"))
                {
                    macStr = "0x"+macStr;
                }
                _mac = 0;//alle Adressen sind auf 24 Bit beschränkt
                _mac += System.Convert.ToUInt32(macStr.Substring(2, 2), 16) << 16;
                _mac += System.Convert.ToUInt32(macStr.Substring(4, 2), 16) << 8;
                _mac += System.Convert.ToUInt32(macStr.Substring(6, 2), 16);
            }
        }

        /// <summary>
        /// No wrap at 24 bits: 0xFFFFFF becomes 0x1000000, which ToString then shows as 00-00-00.
        /// </summary>
        public void incMacAdr()
        {
            _mac++;
        }
        /// <summary>
        /// Formats the last six digits as XX-XX-XX, reading right to left, filling missing digits
        /// with 0 and stepping over a dash already at a separator position. "4FE411" and "4F-E4-11"
        /// both give "4F-E4-11", "E411" gives "00-E4-11" and "411" gives "00-04-11". Characters
        /// left of the sixth digit are dropped and letter case is kept.
        /// </summary>
        public static String addDash(String macStrNoDash)
        {
            int nextIndex = macStrNoDash.Length - 1;
            String res = "";
            String nextChar = "";
            if (nextIndex >= 0)
            {
                nextChar = macStrNoDash.Substring(nextIndex, 1);
            }
            else
            {
                nextChar = "0";
            }
            nextIndex--;
            res = nextChar + res;
            if (nextIndex >= 0)
            {
                nextChar = macStrNoDash.Substring(nextIndex, 1);
            }
            else
            {
                nextChar = "0";
            }
            nextIndex--;
            res = nextChar + res;

            if (nextIndex >= 0)
            {
                nextChar = macStrNoDash.Substring(nextIndex, 1);
            }
            else
            {
                // With the input used up, a dash is assumed so that the separator check below
                // needs no extra case.
                nextChar = "-";
            }
            // A dash found here belongs to the input's own formatting and is skipped; any other
            // character is left for the next digit.
            if (nextChar == "-")
            {
                nextIndex--;
            }
            res = "-" + res;

            if (nextIndex >= 0)
            {
                nextChar = macStrNoDash.Substring(nextIndex, 1);
            }
            else
            {
                nextChar = "0";
            }
            nextIndex--;
            res = nextChar + res;
            if (nextIndex >= 0)
            {
                nextChar = macStrNoDash.Substring(nextIndex, 1);
            }
            else
            {
                nextChar = "0";
            }
            nextIndex--;
            res = nextChar + res;

            if (nextIndex >= 0)
            {
                nextChar = macStrNoDash.Substring(nextIndex, 1);
            }
            else
            {
                nextChar = "-";
            }
            if (nextChar == "-")
            {
                nextIndex--;
            }
            res = "-" + res;

            if (nextIndex >= 0)
            {
                nextChar = macStrNoDash.Substring(nextIndex, 1);
            }
            else
            {
                nextChar = "0";
            }
            nextIndex--;
            res = nextChar + res;
            if (nextIndex >= 0)
            {
                nextChar = macStrNoDash.Substring(nextIndex, 1);
            }
            else
            {
                nextChar = "0";
            }
            nextIndex--;
            res = nextChar + res;

            return res;
        }

        /// <summary>
        /// Reads three big-endian bytes starting at Startposition, so the array needs at least
        /// Startposition + 3 elements.
        /// </summary>
        public macAdresse(byte[] macStr,int Startposition)
        {
            _mac = 0;//alle Adressen sind auf 24 Bit beschränkt
            _mac += (macStr[Startposition]) << 16;
            _mac += (macStr[Startposition + 1]) << 8;
            _mac += (macStr[Startposition + 2]);
        }

        public void  ToByteArray(ref Byte[] data,int pos)
        {
            // Masking drops any bits above 24, e.g. after incMacAdr passes 0xFFFFFF.
            long macByte = _mac & 0x00FF0000;
            data[pos] = (byte)(macByte >> 16);

            macByte = _mac & 0x0000FF00;
            data[pos + 1] = (byte)(macByte >> 8);

            macByte = _mac & 0x000000FF;
            data[pos + 2] = (byte)(macByte);
        }
        public override string ToString()
        {
            Byte[] mac_bytes = new byte[3];
            ToByteArray(ref mac_bytes,0);
            // X2 gives two uppercase hex digits per byte, e.g. 0x04E411 becomes "04-E4-11".
            return string.Format("{0:X2}", mac_bytes[0]) +
                   "-" +
                   string.Format("{0:X2}", mac_bytes[1]) +
                   "-" +
                   string.Format("{0:X2}", mac_bytes[2])
            ;
        }
        internal string StringForCloud()
        {
            // Gives the same bytes without dashes, e.g. 0x4FE411 becomes "0x4FE411", a form the
            // string constructor parses back.
            return string.Format("0x{0:X2}{1:X2}{2:X2}", ((_mac & 0x00FF0000) >> 16), ((_mac & 0x0000FF00) >> 8), ((_mac & 0x000000FF)));
        }


        /// <summary>
        /// Only _mac counts, so instances built from "4F-E4-11" and "0x4FE411" are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else
            {
                if (((macAdresse)obj)._mac == this._mac)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
