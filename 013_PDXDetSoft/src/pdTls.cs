/*
 * Builds outgoing frames and checks incoming ones for a serial link protocol. The protocol has
 * short frames, long frames carrying user data, a single acknowledge byte and a separate
 * page-request frame. The caller constructs an instance with a function code and an optional
 * payload, then calls finalizeTxData and reads the bytes back through getTxData. After sending,
 * the caller stores the reply in rxRaw and calls checkRxData. That call sets the validity flags,
 * extracts the payload into rxData and, for radio frames, reads the error and queue information.
 * buildGetPage writes the page-request frame directly and is checked by the GetRenvinexPage branch
 * of checkRxData. Each instance holds the state of one request and reply exchange.
 */
using System;
using System.IO.Ports;
using LorbeTec;

namespace PD_X_DetSoft
{
    public class pdTls
    {
        private static readonly byte SfBegin = 0x10;
        /// <summary>
        /// Also used as the expected reply length for an RQS request.
        /// </summary>
        private static readonly byte SfLen = 0x09;
        private static readonly byte LfBegin = 0x68;
        private static readonly byte End = 0x16;
        private static readonly byte Akn = 0xE5;
        private static readonly byte RenvinexBegin = 0x5f;
        

        private bool _validLf = false;
        private bool _validAkn = false;
        private bool _validRenvinexPage = false;

        /// <summary>
        /// Payload of a received long frame, without its 6 header bytes and its checksum and end
        /// bytes.
        /// </summary>
        public byte[] rxData;
        private byte[] txData;

        private byte adr;

        private TlsFkt returnFkt;
        

        public bool ValidLf               { get { return _validLf; } }
        public bool ValidAkn              { get { return _validAkn; } }
        public bool ValidRenvinexPage         { get { return _validRenvinexPage; } }
        public byte Rs485Adr              { set { adr = value; } }
        public TlsFkt ReturnFkt { get { return returnFkt; } }
        public TlsFkt RxFkt { get { return rxFkt; } }
        public bool Fcv { get { return fcv; } }
        public bool IsRfFrame { get { return _isRfFrame; } }
        public bool RfFrameSubmitted { get { return _rfFrameSubmitted; } }
        public bool RfQueueRestSizeValid { get { return _rfRestSizeValid; } }
        public int RfQueueRestSize { get { return _rfQueueRestSize; } }
        

                       
        public enum TlsFkt
        {
            RES       = 0x00,
            UserData  = 0x03,
            RQS       = 0x09,
            Data      = 0x08,
            ExtendedData = 0x0c,
            ShellData = 0x0d,
            GetRenvinexPage = 0x54,
            Unknown = 0xff
        }

        private TlsFkt fkt;
        private TlsFkt rxFkt;

        private bool fcb = false;
        private bool fcv = false;

        private byte[] txRaw;
        /// <summary>
        /// The caller must fill rxRaw before checkRxData. rxLen is the expected reply length: it
        /// defaults to 256, and finalizeData overrides it for RES and RQS.
        /// </summary>
        public byte[] rxRaw;
        public int rxLen;

        private bool _isRfFrame = false;
        private bool _rfFrameSubmitted = false;
        private bool _rfRestSizeValid = false;
        private int _rfQueueRestSize = 0;
        private int rfFehler;

        public pdTls()
        {
        }
        
        /// <summary>
        /// Each byte becomes the char with the same code, so bytes above 0x7F map to U+0080 to
        /// U+00FF.
        /// </summary>
        public string toShellText()
        {
            string rst = "";
            for (int i=0; i<rxData.Length; i++)
                rst += ((char)rxData[i]).ToString();
            return rst;
        }

        /// <summary>
        /// Prepends the bytes: a payload {A,B} with {P} added becomes {P,A,B}. txData must already
        /// be set.
        /// </summary>
        public void addPreData(Byte[] data)
        {
            Byte[] temp = new Byte[txData.Length+data.Length];
            Array.Copy(data, 0, temp, 0, data.Length);
            Array.Copy(txData, 0, temp, data.Length, txData.Length);
            txData = temp;
        }

        /// <summary>
        /// Appends the bytes after the current payload. txData must already be set.
        /// </summary>
        public void addPosData(Byte[] data)
        {
            Byte[] temp = new Byte[txData.Length + data.Length];
            Array.Copy(txData, 0, temp, 0, txData.Length);
            Array.Copy(data, 0, temp, txData.Length, data.Length);
            txData = temp;
        }

        public TlsFkt getRxFunktion()
        {
            return rxFkt;
        }

        public pdTls(byte Rs485Adr, TlsFkt Fkt, byte[] TxData) : base()
        {   
            fkt    = Fkt;
            adr    = Rs485Adr;
            txData = TxData;
            rxLen  = 256;
        }

        public pdTls(TlsFkt Fkt, byte[] TxData) : base()
        {
            fkt    = Fkt;
            txData = TxData;
            rxLen  = 256;
        }

        public pdTls(byte Rs485Adr, TlsFkt Fkt) : base()
        {
            fkt    = Fkt;
            adr    = Rs485Adr;
            rxLen  = 256;
        }

        public pdTls(bool IsRfFrame, byte[] TxData) : base()
        {
            _isRfFrame = IsRfFrame;
            fkt = TlsFkt.UserData;
            txData = TxData;
            rxLen = 256;
            // Radio frames get a leading 0x03 byte in the payload before finalizeTxData wraps it
            // into a long frame.
            if (IsRfFrame) 
                addPreData(new Byte[]{0x03});
        }

        public pdTls(TlsFkt Fkt, byte[] TxData, int RxLen) : base()
        {
            fkt = Fkt;
            txData = TxData;
            rxLen = RxLen;
        }
        
        public pdTls(byte Rs485Adr, TlsFkt Fkt, byte[] TxData, int RxLen) : base()
        {
            fkt = Fkt;
            adr = Rs485Adr;
            txData = TxData;
            rxLen = RxLen;
        }

        public byte[] getTxData()
        {
            return txRaw;
        }
        
        public void finalizeTxData(bool Fcb)
        {
            // Fcb is stored before building because buildCtr reads it, and it only takes effect
            // when fcv is set, which is for Data and ExtendedData.
            fcb = Fcb;
            finalizeData(ref txRaw);
        }
        
        /// <summary>
        /// RES and RQS build short frames and set the reply length to 1 and SfLen. Data and
        /// ExtendedData build short frames with FCV set and keep rxLen. UserData builds a long
        /// frame from txData. Any other function leaves txRaw unchanged.
        /// </summary>
        private void finalizeData(ref byte[] raw)
        {
            switch (fkt)
            {
                case TlsFkt.RES:
                    fcv = false;
                    finalizeSf(ref raw);
                    rxLen = 1;
                    break;
                case TlsFkt.RQS:
                    fcv = false;
                    finalizeSf(ref raw);
                    rxLen = SfLen;
                    break;
                case TlsFkt.Data:
                case TlsFkt.ExtendedData:
                    fcv = true;
                    finalizeSf(ref raw);
                    break;
                case TlsFkt.UserData:
                    fcv = false;
                    buildTlsUserData(txData);
                    break;
                default:
                    break;
            }
        }

        private void finalizeSf(ref byte[] raw)
        {
            // Layout: start, control, address, checksum slot, end. The checksum slot is filled by
            // buildSfCs.
            txRaw = new byte[] { SfBegin,buildCtr(), adr, 0x00, End };
            buildSfCs(ref txRaw);
        }
        
        public void checkRxData()
        {
            // Reset on every check so flags from an earlier reply do not carry over.
            _validAkn     = false;
            _validLf      = false;
            returnFkt     = TlsFkt.Unknown;
                   
            switch(fkt)
            {
                case TlsFkt.RES:
                    if((rxRaw.Length == 1) && (rxRaw[0] == Akn)) _validAkn = true;
                    break;
                case TlsFkt.Data:                    
                case TlsFkt.ExtendedData:
                case TlsFkt.UserData:
                    if (rxRaw.Length == 1)
                    { // Einzelsatz
                        if (rxRaw[0] == Akn) _validAkn = true;
                    }
                    else if (isLfHead(ref rxRaw))
                    {
                        // A 10-byte long frame gives 2 payload bytes, taken from offsets 6 and 7.
                        rxData = new byte[rxRaw.Length - 8];
                        for (int i = 0; i < rxRaw.Length - 8; i++) rxData[i] = rxRaw[i + 6];
                        _validLf = true;

                        // bei RF Frames überprüfen, ob die RF-Fehler Information gesendet wird
                        if (_isRfFrame)
                        {                            
                            _rfRestSizeValid = false;
                            _rfFrameSubmitted = false;
                            // Ten bytes means 6 header bytes, 2 data bytes and 2 trailer bytes.
                            // The first data byte is the error code and the second is the
                            // remaining queue size, and error 0 means the frame was submitted. Any
                            // other length sets rfFehler to -1 and leaves both flags false.
                            if (rxRaw.Length == 10)
                            {
                                // Frame understandable
                                rfFehler = rxRaw[6];
                                _rfQueueRestSize = rxRaw[7];
                                _rfRestSizeValid = true;
                                if (rfFehler == 0)
                                    _rfFrameSubmitted = true;                                    
                            }
                            else
                                rfFehler = -1;
                        }
                        else if(rxRaw.Length >= 5) // Check for shell:                        
                            if (rxRaw[4] == 0x0d) returnFkt = TlsFkt.ShellData;
                    }
                    break;
                case TlsFkt.GetRenvinexPage:
                    if (isRenvinexPage(ref rxRaw)) _validRenvinexPage = true;
                    break;
                case TlsFkt.RQS:
                    // An RQS reply must be a long frame, and only its first payload byte, at
                    // offset 6, is kept.
                    if (isLfHead(ref rxRaw))
                    {
                        rxData = new byte[] { rxRaw[6] };
                        _validLf = true;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Layout: start, address, function, length 1, page number, checksum. The checksum is the
        /// byte sum of indexes 1 to 4, wrapping at 256. For address 2 and page 3, the sum is
        /// 2+0x54+1+3 = 0x5A.
        /// </summary>
        public void buildGetPage(byte pageNr)
        {
            txRaw = new byte[6];
            txRaw[0] = RenvinexBegin;
            txRaw[1] = adr;
            txRaw[2] = (byte)TlsFkt.GetRenvinexPage;
            txRaw[3] = 0x01;
            txRaw[4] = pageNr;
            byte checksum = 0x00;
            for (int i = 1; i < txRaw.Length - 1; i++) checksum += txRaw[i];
            txRaw[txRaw.Length - 1] = checksum;
        }

        private void buildTlsUserData(byte[] UserData)
        {
            // The length byte, written twice, counts the control byte, the address and the
            // payload. For a 3-byte payload, txRaw has 11 bytes and the length is 5. The checksum
            // covers indexes 4 to 8, is stored at index 9, and the end byte goes at index 10.
            txRaw = new byte[8 + UserData.Length];

            txRaw[0] = LfBegin;
            txRaw[1] = (byte)(UserData.Length + 2);
            txRaw[2] = txRaw[1];
            txRaw[3] = LfBegin;
            fcv = false;
            fkt = TlsFkt.UserData;
            txRaw[4] = buildCtr();
            txRaw[5] = adr;
            // txRaw is a freshly allocated zeroed array, so adding each byte has the same effect
            // as assigning it.
            for (int i = 0; i < UserData.Length; i++) txRaw[6 + i] += UserData[i];
            byte checksum = 0x00;
            for (int i = 4; i < 4 + UserData.Length + 2; i++) checksum += txRaw[i];
            txRaw[txRaw.Length - 2] = checksum;
            txRaw[txRaw.Length - 1] = End;
        }

        /// <summary>
        /// The control byte is 0x40 ORed with the function's low nibble. 0x10 is added when fcv is
        /// set, and 0x20 is added for fcb only in that case. For Data with both flags set, the
        /// result is 0x40|0x08|0x10|0x20 = 0x78.
        /// </summary>
        private byte buildCtr()
        {
            byte rst = 0x40;
            rst |= (byte)((byte)fkt & 0x0f);
            if (fcv)
            {
                rst |= 0x10;
                if (fcb) rst |= 0x20;
            }
            return rst;
        }

        private void buildSfCs(ref byte[] data)
        {
            // The short-frame checksum is control plus address, wrapping at 256: control 0x49 with
            // address 0x05 gives 0x4E.
            data[3] = (byte)(data[1] + data[2]);
        }

        /// <summary>
        /// Valid only if the start, address and function bytes match and the total length equals
        /// the payload length plus 5. The byte sum from index 1 to the second-to-last byte must
        /// also equal the last byte. A too-short array throws, and the catch returns false.
        /// </summary>
        private bool isRenvinexPage(ref byte[] data)
        {
            bool valid = true;
            try
            {
                int payloadLength = 0;
                if (data[0] != RenvinexBegin) valid = false;
                if (data[1] != adr) valid = false;
                if (data[2] != (byte)TlsFkt.GetRenvinexPage) valid = false;
                payloadLength = data[3];
                if (data.Length != payloadLength + 5) valid = false;
                byte checksum = 0x00;
                for (int i = 1; i < data.Length - 1; i++) checksum += data[i];
                if (checksum != data[data.Length - 1]) valid = false;
            }
            catch
            {
                valid = false;
            }
            return valid;
        }

        private bool isLfHead(ref byte[] data)
        {
            bool valid = true;
            byte checksum = 0x00;
            try
            {
                // The sum is taken before the length check; a short array makes an index throw,
                // which leaves valid true because the catch does not clear it.
                for (int i = 4; i < data.Length - 2; i++) checksum += data[i];
                if (data.Length < 5) valid = false;
                if (data[0] != LfBegin) valid = false;
                if (data[3] != LfBegin) valid = false;
                if (data[1] != data[2]) valid = false;
                // The length byte counts the bytes from offset 4 up to the checksum, so the total
                // frame length is that value plus 6.
                if (data[1] + 6 != data.Length) valid = false;
                if (data[data.Length - 1] != End) valid = false;
                if (checksum != data[data.Length - 2]) valid = false;
                // rxFkt comes from the low nibble of the control byte at offset 4.
                if (valid) rxFkt = (TlsFkt)(data[4] & 0x0f);
            }
            catch { }
            // Also sets _validLf here, so a caller of isLfHead sees the result without checking
            // the return value.
            _validLf = valid;
            return valid;
        }
    }
}
