/*
 * Reads a firmware text file, checks it against a target node, and cuts it into numbered RF frames
 * for upload. loadFromFile first reads header lines of the form <Tag><value> until all eight
 * header values are present. It then reads space-separated hex bytes until a line "q", and finally
 * slices the bytes into frames. Sending walks the frames in order via getCurrentUpladFrame,
 * currentUpladFrameSended and isLastUpladFrameSended. After the node reports gaps,
 * analyseMissingFrames builds an index list that getNextReSendFrame and currentReSendFrameSended
 * walk, while giveUp limits the resend rounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace PD_X_DetSoft
{
    class fwLoader
    {
        private StreamReader fR;
        private byte[] stream;
        /// <summary>
        /// Payload bytes per frame, not counting the 2-byte frame number.
        /// </summary>
        public static int MaxNutzDataPerFrame = 40;

        /// <summary>
        /// Set true only when the byte count read equals the StreamLen header.
        /// </summary>
        public bool valid;
        public bool validHead;

        public int[] HwId;
        public int[] customer;

        public static int HashLen = 16;
        private int streamPos;
        private macAdresse _mac;

        private int currentFrame;
        private  List<rfFrame> frames;

        /// <summary>
        /// Frame indexes the receiver reported as missing; filled by analyseMissingFrames.
        /// </summary>
        private int[] missingFrames;
        private int resendPos;
        private int retry;


        private bool upLoadActive;
        public  bool UpLoadActive
        {
            get { return upLoadActive; }
        }

        public int getAnzMissing()
        {
            return missingFrames.Length;
        }

        public void uploadBegin()
        {
            upLoadActive = true;
        }

        public void uploadEnd()
        {
            upLoadActive = false;
        }

        /// <summary>
        /// For the first 10 calls, counts up and returns false; every later call returns true.
        /// loadFromFile resets the counter.
        /// </summary>
        public bool giveUp()
        {
            if (retry >= 10)
                return true;

            retry++;
            return false;
        }

        /// <summary>
        /// Returns null once every reported index has been resent.
        /// </summary>
        public rfFrame getNextReSendFrame()
        {
            if (resendPos >= missingFrames.Length)
                return null;

            return frames[missingFrames[resendPos]];
        }

        public void currentReSendFrameSended()
        {
            resendPos++;
        }

        public void analyseMissingFrames(ref byte[] data)
        {
            int sta = ParserHelp.byteTouShort(ref data, 1);
            int len = ParserHelp.byteTouShort(ref data, 3);
            // After a 5-byte head, the rest holds 2-byte frame indexes. For example, 11 bytes
            // yield 3 indexes at offsets 5, 7 and 9; an odd trailing byte is ignored.
            int m = (data.Length - 5) / 2;
            missingFrames = new int[m];
            for (int i = 0; i < m; i++)
                missingFrames[i] = ParserHelp.byteTouShort(ref data, i * 2 + 5);
             resendPos = 0;
        }

        public void resetTransmission()
        {
            currentFrame = 0;

            // Rewinds to the first frame and starts the clock that getDuration reads.
            StartUpload = DateTime.Now;
            UplaodDuration = TimeSpan.Zero;
            upLoadRun = true;
        }

        public void transmissionEnd()
        {
            upLoadRun = false;
        }

        private  DateTime StartUpload;
        private TimeSpan UplaodDuration;
        private bool upLoadRun;
        public  string getDuration()
        {
            // While the upload runs, the duration is refreshed on each call; after transmissionEnd
            // it stays at its last value.
            if (upLoadRun)
                UplaodDuration = (DateTime.Now - StartUpload);

            String duration = "";
            double f = UplaodDuration.TotalSeconds;
            // Whole minutes go into ms and the remaining seconds into f. For example, 125.4 s
            // gives ms = 2 and f = 5.4, shown as 2' 05"; 91 minutes or more shows >90min.
            int ms = (int)(f / 60);
            if (ms > 90)
                duration = ">90min";
            else
            {
                f = f - (ms * 60);
                duration = ms + "' " + String.Format("{0:00}", f) + "\"";
            }

            return duration;
        }

        public  string toInfoString()
        {
            String str = "";
            // For example, 30 of 120 frames gives " 25.0% (30/120, " followed by the duration.
            str = " " + String.Format("{0:0.0}", ((currentFrame / (float)frames.Count) * 100));
            str = str + "% (" + currentFrame + "/" + frames.Count + ", ";
            str += getDuration() + ")";
            return str;
        }

        public  string toResendInfoString()
        {
            String str = "";
            str = " " + String.Format("{0:0.0}", ((resendPos / (float)missingFrames.Length) * 100));
            str = str + "% (" + resendPos + "/" + missingFrames.Length + ")";

            return str;
        }

        public rfFrame getCurrentUpladFrame()
        {
            return frames[currentFrame];
        }

        public void currentUpladFrameSended()
        {
            currentFrame++;
        }

        public bool isLastUpladFrameSended()
        {
            if (currentFrame >= frames.Count)
                return true;

            return false;
        }
        
        /// <summary>
        /// Parses a comma list such as "3,5,7". If any item is not an integer, the whole result is
        /// null, which leaves the header incomplete.
        /// </summary>
        private int[] parseIntArray(String array)
        {
            try
            {
                String[] a = array.Split(new char[] { ',' });

                int[] I = new int[a.Length];

                for (int i = 0; i < a.Length; i++)
                {
                    I[i] = int.Parse(a[i]);
                }

                return I;
            }
            catch
            {
                return null;
            }
        }

        public String typ = "";
        public int family = -1;
        public int detTyp = -1;
        public int loader = -1;
        public int noise = -1;
        public int streamLenSoll= -1;

        /// <summary>
        /// Expects a line like "&lt;Tag&gt;&lt;value&gt;". Splitting on '&lt;' and '&gt;' puts
        /// the tag at index 1 and the value at index 3. A non-numeric value for a numeric tag
        /// throws.
        /// </summary>
        private void lookForKeyWord(String line)
        {
            String[] tags = line.Split(new char[]{'<', '>'});
            // A line that splits into fewer than five parts has no tag/value pair and is ignored;
            // unknown tags also fall through.
            if (tags.Length >= 5)
            {
                String tag = tags[1];

                switch (tag)
                {
                    case "Typ":
                        typ = tags[3];
                        break;

                    case "Family":
                        family = int.Parse(tags[3]);
                        break;

                    case "DetTyp":
                        detTyp = int.Parse(tags[3]);
                        break;

                    case "HwId":
                        HwId = parseIntArray(tags[3]);
                        break;

                    case "Customer":
                        customer = parseIntArray(tags[3]);
                        break;

                    case "Loader":
                        loader = int.Parse(tags[3]);
                        break;

                    case "Noise":
                        noise = int.Parse(tags[3]);
                        break;

                    case "StreamLen":
                        streamLenSoll = int.Parse(tags[3]);
                        break;
                }
            }

        }

        /// <summary>
        /// The header counts as complete only when all eight values have left their initial
        /// sentinel ("", -1 or null).
        /// </summary>
        public void checkHeadComplet()
        {
            bool valid = true;
            if (typ == "")
                valid = false;

            if (family < 0)
                valid = false;

            if (detTyp < 0)
                valid = false;

            if (HwId == null)
                valid = false;

            if (customer == null)
                valid = false;

            if (loader < 0)
                valid = false;

            if (noise < 0)
                valid = false;

            if (streamLenSoll < 0)
                valid = false;

            validHead = valid;
        }

        private void addToStream(String line)
        {
            String[] bytes = line.Split(new char[]{' '});
            for(int i = 0; i < bytes.Length; i++)
            {
                // Each space-separated token is parsed as hex; more bytes than StreamLen overrun
                // the array and throw.
                stream[streamPos++] = System.Convert.ToByte(bytes[i], 16);
            }
        }

        private byte[] buildFramePart(int frameNr, int pos, int len)
        {
            int k = 2;
            byte[] data = new byte[k + len];
            // The frame number comes first, high byte then low byte, so numbers wrap above 65535.
            data[0] = (byte)((frameNr >> 8) & 0xFF);
            data[1] = (byte)((frameNr >> 0) & 0xFF);

            for(int i = 0; i < len; i++)
            {
                data[i + k] = stream[pos + i];
            }
            return data;
        }

        private void streamToFrames()
        {
            frames = new List<rfFrame>();
            int pos = 0;

            while(pos < stream.Length)
            {
                // For example, 100 bytes give frames 0, 1 and 2 carrying 40, 40 and 20 bytes, each
                // preceded by its 2-byte number.
                int len = stream.Length - pos;
                if (len > MaxNutzDataPerFrame)
                    len = MaxNutzDataPerFrame;

                rfFrame f = new rfFrame(_mac, TeRfFrameTyp.RfFrameTypeFw, buildFramePart(frames.Count, pos, len));
                
                pos += len;

                frames.Add(f);
            }
        }

        /// <summary>
        /// A null array counts as containing nothing.
        /// </summary>
        private bool exist(ref int[] arr, int val)
        {
            if (arr == null)
                return false;

            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] == val)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a comma-terminated list of mismatches against the node's info; an empty string
        /// means everything matched.
        /// </summary>
        public String validateFw(TsDetNodeInfo info)
        {
            String err= "";
            if (!valid)
            {
                err += "Code File incomplete,";
            }

            if (info.family != family)
            {
                err += "expected family=" + info.family + ",";
            }

            if (info.device != detTyp)
            {
                err += "expected device=" + info.device + ",";
            }

            if (!exist(ref HwId, info.hwRev))
            {
                err += "expected hwid=" + info.hwRev + ",";
            }

            if (!exist(ref customer, info.customerId))
            {
                err += "expected customerId=" + info.customerId + ",";
            }

            return err;
        }

        public void loadFromFile(String file, macAdresse mac)
        {
            
            _mac = mac;
            fR = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read));

            bool streamCompleated = false;
            String line = "";

            retry = 0;
            // Lines starting with '#' are comments. Reading stops as soon as the header is
            // complete, so the hex data must follow directly.
            while ((!fR.EndOfStream) && (!validHead))
            {
                line = fR.ReadLine();
                if (!line.StartsWith("#"))
                {
                    lookForKeyWord(line);
                    checkHeadComplet();
                }
            }

            if (!fR.EndOfStream)
            {
                // The buffer is sized from the StreamLen header; a shorter stream leaves trailing
                // zeros and makes valid false below.
                stream = new byte[streamLenSoll];
                streamPos = 0;
                while ((!fR.EndOfStream) && (!streamCompleated))
                {
                    line = fR.ReadLine();
                    if (line == "q")
                    {
                        streamCompleated = true;
                    }
                    else
                    {
                        addToStream(line);
                    }                
                }
            }

            // Frames are built from the whole buffer, even when the stream came up short.
            streamToFrames();

            if (streamLenSoll != streamPos)
            {
                valid = false;
            }
            else
            {
                valid = true;
            }

            fR.Close();
        }
    }
}
