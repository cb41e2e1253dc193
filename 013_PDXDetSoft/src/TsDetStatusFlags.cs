/*
 * Decodes one detector status byte into six flag fields and formats them for display. The byte
 * constructor sets the flags from bits 0 to 5 and marks the object valid. The parameterless
 * constructor yields an invalid object whose text forms report "unknown". The raw byte is kept so
 * toByte and the extended string show it unchanged, including bits 6 and 7, which map to no flag.
 */
using System;

namespace PD_X_DetSoft
{
    /// <summary>
    /// Detektor Status
    /// </summary>
    public class TsDetStatusFlags
    {
        public bool ls;
        public bool ir;
        public bool mag;
        public bool us;
        public bool main;
        public bool nigth;
        private byte Val;
        public bool valid;

        #region String Funktionen

        /// <summary>
        /// Each To...Str method renders its flag as "X" when set and "0" when clear, giving one
        /// character per flag.
        /// </summary>
        public string ToLsStr()
        {
            if (ls)
                return "X";
            else
                return "0";

        }

        public string ToIrStr()
        {
            if (ir)
                return "X";
            else
                return "0";
        }

        public string ToMagStr()
        {
            if (mag)
                return "X";
            else
                return "0";
        }

        public string ToUsStr()
        {
            if (us)
                return "X";
            else
                return "0";
        }

        public string ToMainStr()
        {
            if (main)
                return "X";
            else
                return "0";
        }

        public string ToNightStr()
        {
            if (nigth)
                return "X";
            else
                return "0";
        }
 
        #endregion

        #region Überladung

        /// <summary>
        /// Val stays 0 and every flag false, so toByte returns 0 for an invalid object.
        /// </summary>
        public TsDetStatusFlags()
        {
            valid = false;
        }

        public TsDetStatusFlags(byte val)
        {
            Val = val;
            // Bit masks: 1 ls, 2 ir, 4 mag, 8 us, 16 main, 32 nigth; for example val 0x11 (17)
            // sets ls and main and nothing else.
            ls = ((val & 1) > 0) ? true : false;
            ir = ((val & 2) > 0) ? true : false;
            mag = ((val & 4) > 0) ? true : false;
            us = ((val & 8) > 0) ? true : false;
            main = ((val & 16) > 0) ? true : false;
            nigth = ((val & 32) > 0) ? true : false;
            valid = true;
        }
        #endregion

        #region Hilfsmethoden

        public byte toByte()
        {
            return Val;            
        }

        /// <summary>
        /// Hole den Status zum Detektor im Clear Text
        /// </summary>
        /// <returns></returns>
        public string toStatusString()
        {
            // Only main decides occupancy; the other flags do not affect this result.
            if (valid)
            {
                if(main)
                    return "occupied";
                else
                    return "free";
            }
            else
                return "unknown";
        }

        public string toExtendedStatusString()
        {
            string txt = "";

            if (valid)
            {
                if (main)
                    txt = "occ";
                else
                    txt = "free";

                // For val 0x11 this yields "occ (0x11)"; X2 pads to two uppercase hex digits, so 5
                // shows as "(0x05)".
                txt += " (0x" + string.Format("{0:X2}", Val) + ")";
            }
            else
                txt = "unknown";

            return txt;
        }
        #endregion
    }
}
