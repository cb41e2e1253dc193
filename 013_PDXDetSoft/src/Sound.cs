/*
 * Plays a beep pattern on a new thread for each paly call so the caller is not blocked: true gives
 * three falling 300 ms tones at 400, 300 and 200 Hz, false gives two short 700 Hz beeps and then a
 * 3000 Hz beep.
 */
using System;

using System.Threading;

namespace PD_X_DetSoft
    {
    class Sound
        {
        Thread work;
        private volatile Boolean hi;

        private void job()
            {
            if (hi)
                {
                Console.Beep(400, 300);
                Console.Beep(300, 300);
                Console.Beep(200, 300);
                }
            else
                {
                Console.Beep(700, 50);
                Thread.Sleep(70);
                Console.Beep(700, 50);
                Thread.Sleep(100);
                Console.Beep(3000, 50);
                }
            }

        public void paly(bool belegt)
            {
            hi = belegt;
            work = new Thread(job);
            work.Start();
            }

        }

    }
