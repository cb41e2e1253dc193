/*
 * Process-wide static settings for debug output, message counts, and file-based RF frame capture
 * or simulation.
 */
using System;

namespace PD_X_DetSoft
{
    public class defines
    {
        public static bool debugOn = false;

        public static int anzFwMsgPerRun = 10;
        public static int anzMsgPdBs1 = 32;
        /// <summary>
        /// Computed once when the class initializes, giving 16 with the default of 32; later
        /// changes to anzMsgPdBs1 don't update it.
        /// </summary>
        public static int anzMsgReserve = anzMsgPdBs1 / 2;
        public static bool addDumyTn = false;
        public static bool debug = false; //Debug aus

        public static bool saveRfFrameToFromFile = false;
        public static String saveRfFrameToFileName = "sammlung.csv";

        public static bool simulateRfFrameFromFile = false;
        public static bool simulateLastContactTime = false;
        public static String simulateRfFrameFromFileName = "frame6.csv";



    }
}
