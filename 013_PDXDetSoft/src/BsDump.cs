/*
 * Collects a fixed number of raw message buffers (32) into an array, then shows them in a dialog
 * and can write them to a log. A caller loops: giveNextIndex gives the slot, addData stores the
 * buffer, incIndex advances, and isEnd tests for completion. Once the last slot is filled, isEnd
 * starts show on its own thread. shortSave and shortLoad are static helpers that append or read a
 * single semicolon-separated byte line, independent of the dump state.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;
using System.Windows.Forms;


namespace PD_X_DetSoft
{
    class BsDump
    {
        /// <summary>
        /// Next slot to fill; it also drives the load percentage.
        /// </summary>
        private int pos;
        private  int len = 32;

        private BsDumpForm form;
        Thread job;

        public bool anzValid;
        public int anz;

        private byte[][] val;


        /// <summary>
        /// Appends one line "date;time;b0;b1;...;", so every value, including the last, ends with a
        /// semicolon.
        /// </summary>
        public static void shortSave(String fileName, byte[] data)
        {
            StreamWriter fW = new StreamWriter(new FileStream(fileName, FileMode.Append, FileAccess.Write));
            
            String zeile = "";
            for (int i = 0; i < data.Length; i++)
            {
                zeile += data[i].ToString() + ";";
            }

            fW.WriteLine( DateTime.Now.ToShortDateString() + ";" + DateTime.Now.ToLongTimeString() + ";" + zeile);
            fW.Close();
        }

        public static byte[] shortLoad(String fileName)
        {
            StreamReader fR = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read));

            // Only the first line is read. Splitting "date;time;1;2;" gives date, time, the bytes
            // and one empty entry after the trailing semicolon, hence the offset of 2 and the
            // Length - 3 count: 5 parts yield 2 bytes.
            String[] val = fR.ReadLine().Split(new char[]{';'});
            byte[] rValue = new byte[val.Length - 3];
            for (int i = 0; i < val.Length - 3; i++)
            {
                rValue[i] = byte.Parse(val[i+2]);
            }

            fR.Close();
            return rValue;
        }

        public BsDump()
        {
            pos = 0;
            val = new byte[len][];
            anzValid = false;
        }

        public int giveNextIndex()
        {
            return pos;
        }

        public double giveLoadStatus()
        {
            // Percentage of slots filled; for example, pos 8 of 32 gives 25.0.
            return (pos / ((double)len) * 100.0);
        }

        public void incIndex()
        {
            pos++;
        }

        public bool isEnd()
        {
            // Once every slot is filled, starts show on a separate thread and returns true.
            if (pos >= len)
            {
                job = new Thread(new ThreadStart(show));
                job.Start();
                return true;
            }
            return false;
        }

        public void addData(Byte[] data)
        {
            // Stores the reference at the current slot without advancing; incIndex must follow.
            val[pos] = data;
        }

        private void save()
        {
            logFile Log = new logFile("DUMP_", null, "PD-X Dump LogFile" + System.Environment.NewLine + "Time;msgQue;index;sta;len;len;sta;fkt;adr;index;rfLen;rfSta;retry;rssi;info;adr2;adr1;adr0;rssiOrLen;Cs;typ;MsgCnt;data0;data1;data2;->rssi;->cs;" + System.Environment.NewLine);
            for (int i = 0; i < len; i++)
            {
                String s = "msgQue;" + i.ToString() + ";";
                // Each row is "msgQue;index;" followed by every byte as 0xNN.
                for (int k = 0; k < val[i].Length; k++)
                    s += "0x" + String.Format("{0:X2}", val[i][k]) + ";";

                Log.logLn(DateTime.Now, s);            
            }
            Log.Close();
        }

        private void show()
        {
            form = new BsDumpForm();

            String[] captions = new String[100];
            captions[0] = "pos";
            captions[1] = "len";
            captions[2] = "sta";
            captions[3] = "rety";
            captions[4] = "rssi";
            captions[5] = "rfInfo";
            captions[6] = "adr2";
            captions[7] = "adr1";
            captions[8] = "adr0";
            captions[9] = "msgCnt";
            captions[10] = "len";
            form.setCaptions(captions);
            for (int i = 0; i < len; i++)
            {
                // The display skips the first 7 bytes of each buffer, so every buffer needs at
                // least 10 bytes for zeile[2] to exist.
                int start = 7;
                String[] zeile = new String[val[i].Length - 7];
                for (int k = 0; k < zeile.Length; k++)
                    zeile[k] = "0x" + String.Format("{0:X2}", val[i][start + k]);

                // Bit 0 of the second displayed byte marks an entry with "b" and counts it in anz;
                // otherwise it gets "f". Column 1 is replaced by that letter plus column 2's
                // value.
                if ((val[i][start + 1] & 0x01) > 0)
                {
                    zeile[1] = "b, " + zeile[2];
                    anz++;
                }
                else
                {
                    zeile[1] = "f, " + zeile[2];
                }
     

                form.addLine(zeile);            }
            // The save handler is attached before the modal dialog opens, so the dialog's save
            // action writes the log.
            form.onSave += new Event_OnSave(this.save);

            form.setLable("Info: " + anz.ToString() + "/" + len.ToString() + " Plätzen belegt.");

            form.ShowDialog();
        }
    }
}
