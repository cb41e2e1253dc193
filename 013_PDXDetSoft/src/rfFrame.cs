/*
 * Builds outgoing radio frames and decodes received ones, then formats either kind as log text.
 * The sending constructor collects the data bytes through addByte, and completeFrame lays out the
 * header, the head and data CRCs and the payload. The receiving constructor takes the RSSI from
 * the last byte and checks the head CRC before reading any header field. It then reads the info
 * byte, MAC, message count and signal value, and for long frames it also checks the data CRC and
 * copies the payload. Both paths fill the same public fields, which toLogFileString and
 * toLogWindowInfoString read; the window text depends on isValid, but the log-file text does not.
 */
using System;
using System.Runtime.InteropServices;       // Marshal
using System.Net;                           // IPAddress
using IxviRen;

namespace PD_X_DetSoft
    {
    /// <summary>
    /// A radio frame, either built for sending or decoded from received bytes, and formatted for
    /// the log file and log window.
    /// </summary>
    public class rfFrame
        {

        #region public member
        /// <summary>
        /// Layout: byte 0 info, 1-3 MAC, 4 index or message count, 5 length or SRSSI, 6 head CRC;
        /// long frames add 7-8 data CRC and 9, then the data from byte 10.
        /// </summary>
        public static readonly Int32 RFST_SHORT_FRAME_HEAD_LEN = 7;
        public static readonly Int32 RFST_SHORT_FRAME_HEAD_CRC_POS = 6;
        public static readonly Int32 RFST_LONG_FRAME_HEAD_LEN = 10;
        /// <summary>
        /// Evaluates to 10 - 1 = 9, the index of the byte just before the payload.
        /// </summary>
        public static readonly Int32 RFST_LONG_FRAME_DATA_CRC_START_INDEX = RFST_LONG_FRAME_HEAD_LEN - 1;
        public rfInfo info;
        public macAdresse macAddress;
        public byte[] _rawFrame;
        public byte[] _data;
        /// <summary>
        /// Only the decoding constructor sets this to true; a frame built for sending keeps the
        /// default false.
        /// </summary>
        public Boolean isValid;
        public Boolean notComplet;
        public Boolean csWrong;
        public mspCrc16 crc;
        /// <summary>
        /// Received frames take this from byte 4 and the SRSSI from byte 5 (short) or byte 9
        /// (long). Both are raw bytes, so their values run from 0 to 255.
        /// </summary>
        public Int32 _rxMsgCnt;
        public Single _SRSSI;
        public Single _RSSI;

        /// <summary>
        /// Only ever read, so decoding always takes the last received byte as RSSI.
        /// </summary>
        private Boolean rssiOnOverUart = true;

        #endregion
        #region public static member functions

        /// <summary>
        /// The three header rows match the columns written by toLogFileString, which starts at
        /// msgCnt and writes no Time value itself.
        /// </summary>
        public static String toLogFileHeadStringTypPage()
            {
            String ret =
            "Time;msgCnt;Srssi[dBm];Rssi[dBm];Page;PageNr;PageLen;PageData;->RawFrame;";
            return ret;
            }
        public static String toLogFileHeadStringTypService()
            {
            String ret =
            "Time;msgCnt;Srssi[dBm];Rssi[dBm];Service;ServiceTyp;->RawFrame;";
            return ret;
            }
        public static String toLogFileHeadStringTypSetUid()
            {
            String ret =
            "Time;msgCnt;Srssi[dBm];Rssi[dBm];SetParam;uid;val;->RawFrame;";
            return ret;
            }
        #endregion
        #region public functions

        /// <summary>
        /// Expects _data to hold at least one byte for Page and Service frames and six for
        /// SetParam; a shorter or null array throws IndexOutOfRangeException or
        /// NullReferenceException here.
        /// </summary>
        public String toLogFileString()
            {
            String s = "";
            s += this._rxMsgCnt.ToString() + ";";
            s += String.Format("{0:000.0}", this._SRSSI) + ";";
            s += String.Format("{0:000.0}", this._RSSI) + ";";
            switch (this.info.typ)
                {
                case TeRfFrameTyp.RfFrameTypeGetPage:
                    // Example: _data {3, 10, 20} gives "Page;3;2;10;20;", which is the page
                    // number, the count of bytes after it, and then those bytes.
                    s += "Page;";
                    s += this._data[0].ToString() + ";";
                    s += (this._data.Length - 1).ToString() + ";";
                    for (Int32 i = 0; i < this._data.Length - 1; i++)
                        s += this._data[i + 1] + ";";
                    break;
                case TeRfFrameTyp.RfFrameTypeServiceMsg:
                    s += "Service;";
                    // An enum value with no defined name prints as its number.
                    s += ((TeRfServiceMsgTyp)this._data[0]).ToString() + ";";
                    break;
                case TeRfFrameTyp.RfFrameTypeSetParamByUid:
                    s += "SetParam;";
                    // Big-endian: bytes 0x01,0x2C give uid 300; the next four bytes give a signed
                    // 32-bit value in the same order.
                    Int32 uid = this._data[0] << 8;
                    uid += this._data[1];
                    s += uid.ToString() + ";";
                    Int32 v = this._data[2] << 24;
                    v += this._data[3] << 16;
                    v += this._data[4] << 8;
                    v += this._data[5];
                    s += v.ToString() + ";";
                    break;
                case TeRfFrameTyp.RfFrameTypeDtu:
                    s += "Dtu;";
                    for (Int32 i = 0; i < this._data.Length; i++)
                        s += this._data[i] + ";";
                    break;
                case TeRfFrameTyp.RfFrameTypeShort:
                    s += "Short;";
                    break;
                case TeRfFrameTyp.RfFrameTypeRemoteLog:
                    s += "RemoteLog;";
                    break;
                default:
                    s += "Unknown;";
                    break;
                }
            // The extra separator keeps the raw bytes after the "->RawFrame" column of the header
            // rows.
            s += ";";
            s += logHelper.byteArr2Str(this._rawFrame, ';');
            return s;
            }
        /// <summary>
        /// For example, SRSSI 75, RSSI 80 and count 7 give "(075.0/080.0dBm,007#); ". Invalid
        /// frames skip all header fields and show only the raw bytes in hex.
        /// </summary>
        public String toLogWindowInfoString()
            {
            String s = "; ";
            if (this.isValid)
                {
                s += this.macAddress.ToString() + "; ";
                s += "(" + String.Format("{0:000.0}", this._SRSSI) + "/";
                s += String.Format("{0:000.0}", this._RSSI) + "dBm,";
                s += String.Format("{0:000}", this._rxMsgCnt) + "#); ";
                // Frames whose info byte has the host bit set get ">"; all others get "<".
                if (this.info.isHost)
                    s += ">";
                else
                    s += "<";
                switch (this.info.typ)
                    {
                    case TeRfFrameTyp.RfFrameTypeGetPage:
                        s += "Page=";
                        s += String.Format("{0:00}", this._data[0]);
                        s += "; len=";
                        s += String.Format("{0:00}", this._data.Length - 1) + "; ";
                        break;
                    case TeRfFrameTyp.RfFrameTypeServiceMsg:
                        s += "Service=";
                        s += ((TeRfServiceMsgTyp)this._data[0]).ToString() + "; ";
                        break;
                    case TeRfFrameTyp.RfFrameTypeSetParamByUid:
                        s += "SetParam=";
                        Int32 uid = this._data[0] << 8;
                        uid += this._data[1];
                        s += uid.ToString() + "; ";
                        Int32 v = this._data[2] << 24;
                        v += this._data[3] << 16;
                        v += this._data[4] << 8;
                        v += this._data[5];
                        s += v.ToString() + "; ";
                        break;
                    case TeRfFrameTyp.RfFrameTypeDtu:
                        // Example: _data {12, 3, 0xAA, 0xBB} gives "Dtu-Event=012-03; Len=2",
                        // because the first two bytes are the event and the rest are counted.
                        s += "Dtu-Event=" + String.Format("{0:000}", this._data[0]) +
                                        "-" + String.Format("{0:00}", this._data[1]) +
                                        "; Len=" + (this._data.Length - 2).ToString();
                        break;
                    case TeRfFrameTyp.RfFrameTypeShort:
                        s += "Short";
                        break;
                    case TeRfFrameTyp.RfFrameTypeRemoteLog:
                        s += "RemoteLog;";
                        break;
                    default:
                        s += "Unknown Rx Rf Frame; ";
                        for (Int32 i = 0; i < this._rawFrame.Length; i++)
                            s += "0x" + String.Format("{0:X2}", this._rawFrame[i]) + " ";
                        break;
                    }
                }
            else
                {
                s += "Frame not valid; ";
                for (Int32 i = 0; i < this._rawFrame.Length; i++)
                    s += "0x" + String.Format("{0:X2}", this._rawFrame[i]) + " ";
                }
            return s;
            }
        private void addByte(Byte val)
            {
            // The first call on a null array creates an empty one, so that call leaves _data one
            // byte long.
            if (this._data == null)
                {
                this._data = new byte[0];
                }
            // Grows the array by one for every byte, so copying n bytes costs O(n²); that is fine
            // for short frames only.
            Array.Resize(ref this._data, this._data.Length + 1);
            this._data[this._data.Length - 1] = val;
            }
        #endregion
        #region constructors

        public rfFrame(macAdresse mac, TeRfFrameTyp frameTyp, Byte[] data)
            {
            this.macAddress = mac;
            // Starts as a short, direct-address host frame with no acknowledge bit; completeFrame
            // clears isShort only if data was added.
            this.info = new rfInfo(frameTyp);
            // An empty array never calls addByte, so _data stays null and completeFrame builds a
            // 7-byte short frame. A null array throws NullReferenceException on Length.
            for (Int32 i = 0; i < data.Length; i++)
                this.addByte(data[i]);
            // A non-null data array, even an empty one, always gives a long frame; only a null
            // array gives a short one.
            completeFrame();        // hier wird auch schon das Frame aufgebaut
            }
        private void completeFrame()
            {
            this.crc = new mspCrc16();
            // Frame aufbauen
            if (this._data != null)
                {
                this.info.isShort = false;
                // Example: 3 data bytes give a 13-byte frame, with the payload at bytes 10 to 12.
                this._rawFrame = new Byte[this._data.Length + RFST_LONG_FRAME_HEAD_LEN];
                }
            else
                {
                this._rawFrame = new Byte[RFST_SHORT_FRAME_HEAD_LEN];
                }
            // The info byte is written from the flags as they stand now, after isShort has been
            // cleared for long frames.
            this._rawFrame[0] = this.info.toByte();
            this.macAddress.ToByteArray(ref this._rawFrame, 1);
            // A built frame always carries zero in byte 4. In received frames the same byte is
            // read as the message count.
            this._rawFrame[4] = 0;      // Idx High
            if (this.info.isShort)
                {
                this._rawFrame[5] = 0;  // Idx Low
                this._rawFrame[6] = this.crc.calcHeadCrc(this._rawFrame);
                Array.Resize(ref this._rawFrame, RFST_SHORT_FRAME_HEAD_LEN);
                }
            else
                {
                Int32 i = RFST_LONG_FRAME_HEAD_LEN;
                for (Int32 j = 0; j < this._data.Length; j++)
                    this._rawFrame[i++] = this._data[j];
                // i ends at exactly the length allocated above, so the frame keeps that size.
                Array.Resize(ref this._rawFrame, i);
                // The length is written before the CRCs are computed because the head CRC covers
                // byte 5.
                this._rawFrame[5] = (Byte)this._data.Length;
                this._rawFrame[6] = this.crc.calcHeadCrc(this._rawFrame);
                UInt16 dataCrc = this.crc.calcDataCrc(this._rawFrame);
                // The data CRC is stored big-endian: 0x1234 puts 0x12 in byte 7 and 0x34 in byte
                // 8.
                this._rawFrame[7] = (Byte)((dataCrc >> 8) & 0xFF);
                this._rawFrame[8] = (Byte)(dataCrc & 0xFF);
                this._rawFrame[9] = 0;
                }
            }
        public static Byte[] buildSetUid(macAdresse mac, UInt16 uid, Int64 val)
            {
            return new Byte[] { };
            }
        private void setInvalid()
            {
            this.isValid = false;
            }
        /// <summary>
        /// Checks run in order: RSSI removed, head CRC, then data CRC for long frames; any failure
        /// or short array clears isValid and no exception escapes.
        /// </summary>
        public rfFrame(DateTime time, Byte[] data)
            {
            // init
            this._rawFrame = data;
            // Starts as valid; any failed check or thrown exception below clears it.
            this.isValid = true;

            try
                {
                if (this.rssiOnOverUart)
                    {
                    // RSSI ist immer am Ende der RX-Daten
                    this._RSSI = data[data.Length - 1];
                    // Only the local copy is shortened; _rawFrame still ends with the RSSI byte.
                    Array.Resize(ref data, data.Length - 1);
                    }
                crc = new mspCrc16();
                // The head CRC is checked before any header field is read, so a frame with a bad
                // head leaves info, macAddress and _data unset.
                if (!crc.checkHeadCrc(this._rawFrame))
                    {
                    setInvalid();
                    // The exception is caught by this constructor's own handler, which leaves the
                    // frame invalid and lets nothing escape.
                    throw new ArgumentException("headCrc fault");
                    }
                // Example: 0xA0 decodes as host with the short bit set and occ 0, while 0x82 is a
                // long host frame of type 2.
                info = new rfInfo(this._rawFrame[0]);
                // The MAC address is read starting at byte 1.
                macAddress = new macAdresse(this._rawFrame, 1);
                this._rxMsgCnt = this._rawFrame[4];
                if (info.isShort)
                    {
                    // Short frames carry no payload, so _data stays null.
                    this._SRSSI = this._rawFrame[5];
                    }
                else
                    {
                    // The data CRC is checked only for long frames, after the head CRC has passed.
                    if (!crc.ceckDataCrc(this._rawFrame))
                        {
                        setInvalid();
                        throw new ArgumentException("dataCrc fault");
                        }
                    // The data length comes from byte 5; if the frame is shorter, the copy throws
                    // and the frame becomes invalid.
                    this._data = new Byte[this._rawFrame[5]];
                    // Example: byte 5 = 4 copies bytes 10 to 13 into _data. The SRSSI comes from
                    // byte 9, the byte just before the payload.
                    this._SRSSI = this._rawFrame[9];
                    for (Int32 i = 0; i < this._data.Length; i++)
                        this._data[i] = this._rawFrame[RFST_LONG_FRAME_HEAD_LEN + i];
                    }
                }
            catch (ArgumentException ex)
                {
                // Both handlers only mark the frame invalid and drop the exception, so callers
                // must test isValid.
                setInvalid();
                }
            catch (Exception)
                {
                setInvalid();
                }
            }

        #endregion
        }
    }
