/*
 * Builds frames one byte at a time from a serial stream carrying TLS single-byte, short and long
 * frames and RENVINEX frames. A recognised start byte selects the frame type, and the type's
 * length rules decide when the frame ends. Along the way, per-type checks raise ChecksumError,
 * PacketCorrupt or MessageComplete. Handlers read CopyOfMessage during the event, before the type
 * goes back to Unknown. A gap of more than a second mid-frame or a timer callback throws away a
 * partial frame. Bytes not yet read through NewBytes at a reset are kept for the next read.
 */
using System;
using System.Linq;
using LorbeTec;

namespace IxviRen
{
	internal class NetworkLayerPacketAssembler
	{
        
		/// <summary>
		/// Running sum of the checksum-covered bytes; kept as an int and compared modulo 256, so
		/// 0x80 + 0x90 = 0x110 compares as 0x10.
		/// </summary>
		private int _checksum;
		private int _position;
		private byte[] _buffer;
        /// <summary>
        /// Every length field is one byte, so the longest frame (a long frame with length 255, plus
        /// 6 framing bytes = 261) fits.
        /// </summary>
        private const int BUFFER_SIZE = 1024;
		private bool _packetComplete;
		private bool _checksumIsOK;
        private SelbeFenTimer _selbeFenTimer;
        /// <summary>
        /// Index up to which NewBytes has already handed bytes out; reset to 0 with the buffer.
        /// </summary>
        private int _lastNewBytesPos;
        /// <summary>
        /// Unknown between frames; only a start byte moves it to a frame type, and a finished or
        /// rejected frame sets it back.
        /// </summary>
        private ProtocolInternal.MessageType _currentMessageType;
        /// <summary>
        /// Unread bytes saved by ResetAssembler so a reader still gets them after the buffer is
        /// cleared.
        /// </summary>
        private byte[] _prevNewBytes;
        private DateTime _lastByteArrived;
        private COMPortTRX _owner;

        internal delegate void ChecksumErrorDelegate(object sender);
        internal event ChecksumErrorDelegate ChecksumError;

        internal delegate void MessageCompleteDelegate(object sender, Protocol.MessageType msgType);
        internal event MessageCompleteDelegate MessageComplete;

        internal delegate void PacketCorruptDelegate(object sender, string description);
        internal event PacketCorruptDelegate PacketCorrupt;


        internal bool PacketComplete
		{
			get { return _packetComplete; }
		}

		internal bool ChecksumIsOK
		{
			get { return _checksumIsOK; }
		}

		internal byte[] CopyOfMessage
		{
			get 
			{
                // Returns the first _position bytes, which is the whole frame during
                // MessageComplete, or null when nothing is stored.
                if (_position > 0)
                {
                    byte[] returnByte = new byte[_position];
                    System.Buffer.BlockCopy(_buffer, 0, returnByte, 0, returnByte.Length);
                    return returnByte;
                }
                else
                    return null;
			}
		}

        internal byte[] NewBytes
        {
            get
            {
                // Fresh bytes are returned and the read marker advances. Otherwise the bytes saved
                // at the last reset are returned, and they stay there, returned on each call,
                // until fresh bytes are read.
                if (_position > _lastNewBytesPos)
                {
                    byte[] returnByte = new byte[_position - _lastNewBytesPos];
                    System.Buffer.BlockCopy(_buffer, _lastNewBytesPos, returnByte, 0, _position - _lastNewBytesPos);
                    _lastNewBytesPos = _position;
                    _prevNewBytes = null;

                    return returnByte;
                }
                else if (_prevNewBytes != null)
                    return _prevNewBytes;
                else
                    return null;
            }
        }

        internal bool NewBytesAvailable
        {
            get
            {
                // True while fresh bytes are unread or saved reset bytes exist; it matches the two
                // non-null branches of NewBytes.
                return _position > _lastNewBytesPos || _prevNewBytes != null;
            }
        }

        internal DateTime LastByteArrived
        {
            get { return _lastByteArrived; }
        }

        internal NetworkLayerPacketAssembler()
		{
            _owner = null;
			_buffer = new byte[BUFFER_SIZE];
            _selbeFenTimer = new SelbeFenTimer(new System.Threading.TimerCallback(timerCallback));
			ResetAssembler();
		}

        internal NetworkLayerPacketAssembler(COMPortTRX owner)
            :this()
        {
            _owner = owner;
        }

        ~NetworkLayerPacketAssembler()
        {
            _selbeFenTimer.Dispose();
        }

        /// <summary>
        /// Drops the partial frame and reports its last byte in hex. With nothing stored, _position
        /// - 1 is -1, so the index throws and a different PacketCorrupt text is sent.
        /// </summary>
        private void timerCallback(object arg)
        {
            byte lastByteArrived;

            try
            {
                lastByteArrived = _buffer[_position - 1];
            }
            catch (IndexOutOfRangeException)
            {
                ResetAssembler();
                if (PacketCorrupt != null)
                    PacketCorrupt(this, "incomplete, no last byte!! ");
                return;
            }

            ResetAssembler();

            if (PacketCorrupt != null)
                PacketCorrupt(this, "incomplete, last byte arrived = " + lastByteArrived.ToString("X2"));
        }

		/// <summary>
		/// Checks a whole frame without the assembler state. The sum uses a byte, so it wraps
		/// modulo 256 like the % 256 in AddByte. Null, empty or too-short input is caught and gives
		/// false.
		/// </summary>
		internal static bool VerifyChecksum(byte[] msg)
		{
			byte checksum = 0;
			int firstElement = 0;
			int secondElement = 0;
			int lastElement = 0;

			try
			{
				byte type = msg[0];

				switch (type)
				{

					case 0xE5:		//TLS single byte message
                        return true;

					// Long frame: the length L is at index 1; bytes 4..L+3 are summed and compared
					// with index L+4. For L = 3, indexes 4 to 6 are summed and the checksum is at
					// 7.
					case 0x68:		//TLS Long Frame
						firstElement = 4;
						secondElement = msg[1] + 3;
						lastElement = msg[msg[1] + 4];

						break;

					case 0x10:		//TLS Short Frame
						// Short frame: indexes 1 and 2 are summed and compared with index 3.
						firstElement = 1;
						secondElement = 2;
						lastElement = msg[3];

						break;

					case 0xFF:		//old RENVINEX
                        return true;

					case 0x5F:		//new RENVINEX
						// The RENVINEX length N is at index 3; indexes 1..N+3 are summed and
						// compared with index N+4.
						firstElement = 1;
						secondElement = msg[3] + 3;
						lastElement = msg[msg[3] + 4];

						break;

					default:
						// An unrecognised first byte leaves all three at zero, the loop is
						// skipped, and 0 == 0 returns true.
						firstElement =  0;
						secondElement = 0;
						lastElement = 0;

						break;
				}

				// firstElement > 0 is what skips the loop for the default case.
				for (int i = firstElement; i <= secondElement && firstElement > 0; i++)
					checksum += msg[i];
			}
			catch(ArgumentOutOfRangeException)
			{
				return false;
			}
			catch (System.NullReferenceException)
			{
				return false;
			}
			catch (IndexOutOfRangeException)
			{
				return false;
			}

			return checksum == lastElement;
		}


		internal void AddBytes(byte[] buffer, int offset, int count)
		{
            bool proceed = true;

            // Feeds buffer[offset] up to buffer[offset + count - 1] in order; several frames or
            // fragments can arrive in one call.
            for (int i = offset, j = offset + count; i < j && proceed;i++)
			{
                AddByte(buffer[i]);
			}
		}

        private bool AddByte(byte nextbyte)
		{
            bool proceed = true;

            const int OLD_RENVINEX_TIMEOUT_MS = 1000;

            //// Attempt to manage an incomplete packet from a site (e.g., TrafficData), and missing a byte
            //// prior to a sync message from the site direct.
            if (_lastByteArrived + TimeSpan.FromMilliseconds(OLD_RENVINEX_TIMEOUT_MS) < DateTime.Now &&
                _currentMessageType != ProtocolInternal.MessageType.Unknown)
            {
                    ResetAssembler();
            }

            // Stamped after the gap check, so that check always measures against the previous
            // byte.
            _lastByteArrived = DateTime.Now;

            // Between frames, a byte that is not a start byte leaves the type Unknown; the switch
            // below has no case for Unknown, so the byte is dropped.
            if (_currentMessageType == ProtocolInternal.MessageType.Unknown)
            {
                try
                {
                    if (DetermineMessageType(nextbyte) != ProtocolInternal.MessageType.Unknown)
                    {
                        // Reset before starting, so the frame begins at index 0 and unread bytes
                        // of the previous frame are kept in _prevNewBytes.
                        ResetAssembler();
                        _currentMessageType = DetermineMessageType(nextbyte);
                    }
                }
                catch (System.IndexOutOfRangeException)
                {
                    _packetComplete = true;
                    if (PacketCorrupt != null)
                    {
                        proceed = false;
                        PacketCorrupt(this, "General - undefined packet received - out of buffer");
                    }
                    ResetAssembler();
                }
            }
			
            if(proceed)
            {
                switch (_currentMessageType)
				{

                    //New DETECTOR comms

                    case ProtocolInternal.MessageType.TLSSingleByte:
                        //TLS single byte message (Infrared sync message)
                        _buffer[_position++] = nextbyte;
                        _packetComplete = true;
                        proceed = false;
                        if (MessageComplete != null)
                            MessageComplete(this, Protocol.MessageType.TLSSingleByte);
                        break;

                    // Five bytes, for example 10 7B 05 80 16: 0x7B + 0x05 = 0x80 matches index 3,
                    // and the frame completes once index 4 is stored. A checksum mismatch raises
                    // ChecksumError but does not stop the assembly.
                    case ProtocolInternal.MessageType.TLSShortFrame:
                        //TLS short frame message
                        _buffer[_position] = nextbyte;

                        if ((_position >= 1) && (_position <= 2))
                            _checksum += nextbyte;

                        if (_position == 3)
                        {
                            _checksumIsOK = (nextbyte == (_checksum % 256));
                            if (!_checksumIsOK)
                            {
                                if (ChecksumError != null)
                                    ChecksumError(this);
                            }
                        }

                        _position++;

                        if (_position == 5)
                        {
                            _packetComplete = true;
                            proceed = false;
                            if (MessageComplete != null)
                                MessageComplete(this, Protocol.MessageType.TLSShortFrame);
                        }

                        break;

                    // Layout: 68, L, L, 68, L data bytes, checksum, 16, so L + 6 bytes in all. The
                    // length, repeat and start checks run before the sum.
                    case ProtocolInternal.MessageType.TLSLongFrame:
                        //TLS long frame message
                        _buffer[_position] = nextbyte;

                        if (_position >= 1)
                        {
                            if (_position == 2)
                            {
                                // The length is sent twice; a mismatch ends the frame at once, and
                                // _position is not advanced past the bad byte.
                                if (_buffer[1] != nextbyte)
                                {
                                    _packetComplete = true;
                                    proceed = false;
                                    if (PacketCorrupt != null)
                                        PacketCorrupt(this, "TLS Long packet - lengths don't match");
                                    break;
                                }
                            }
                            else if (_position == 3 && nextbyte != 0x68)
                            {
                                _packetComplete = true;
                                proceed = false;
                                if (PacketCorrupt != null)
                                    PacketCorrupt(this, "TLS Long packet - second 0x68 is missing or wrong");
                                break;
                            }

                            // Only the L data bytes (indexes 4..L+3) are summed; the framing bytes
                            // before them are not.
                            if (_position >= 4 && _position < (_buffer[1] + 4))
                                _checksum += nextbyte;

                            if (_position == (_buffer[1] + 4))
                            {
                                _checksumIsOK = (nextbyte == (_checksum % 256));
                                if (!_checksumIsOK)
                                {
                                    _packetComplete = true;
                                    proceed = false;
                                    if (ChecksumError != null)
                                        ChecksumError(this);
                                    break;
                                }
                            }

                            // Index L+5 must be the 0x16 end byte. Either way _position is
                            // advanced first, so CopyOfMessage includes this byte.
                            if (_position == (5 + _buffer[1]))
                            {
                                if (_buffer[_position] != 0x16)
                                {
                                    _position++;
                                    _packetComplete = true;
                                    proceed = false;
                                    if (PacketCorrupt != null)
                                        PacketCorrupt(this, "TLS Long packet - end-byte 0x16 missing or wrong value:" + _buffer[_position].ToString());
                                }
                                else
                                {
                                    _position++;
                                    _packetComplete = true;
                                    proceed = false;
                                    if (MessageComplete != null)
                                        MessageComplete(this, Protocol.MessageType.TLSLongFrame);
                                }
                            }
                            else
                                _position++;
                        }
                        else
                        {
                            _position++;
                        }
                        break;

                    // Layout: start byte, then the length N at index 3, and N + 5 bytes in all,
                    // with the checksum at index N+4.
                    case ProtocolInternal.MessageType.RENVINEXProp:

                        _buffer[_position] = nextbyte;

                        if (_position >= 1)
                        {
                            // Every byte from index 1 is added as it arrives, including the
                            // checksum byte itself.
                            _checksum += nextbyte;

                            if (_position >= 3 && _position == (_buffer[3] + 4))
                            {
                                // The checksum byte was just added above, so it is taken back out
                                // before the compare; the sum then covers indexes 1..N+3.
                                _checksum -= nextbyte;

                                _checksumIsOK = (nextbyte == (_checksum % 256));

                                if (!_checksumIsOK)
                                {
                                    _packetComplete = true;
                                    proceed = false;
                                    if (ChecksumError != null)
                                        ChecksumError(this);
                                    break;
                                }
                            }

                            _position++;

                            // Completes after index N+4; for N = 2 that is 7 bytes, indexes 0 to
                            // 6.
                            if (_position == (_buffer[3] + 5))
                            {
                                _packetComplete = true;
                                proceed = false;
                                if (MessageComplete != null)
                                    MessageComplete(this, Protocol.MessageType.RENVINEXProp);

                            }
                        }
                        else
                            _position++;

                        break;
                }
            }

			// Runs after the events, so handlers still saw the frame; the buffer and _position
			// remain until the next reset, but the next byte must be a start byte.
			if (_packetComplete)
            {
                _currentMessageType = ProtocolInternal.MessageType.Unknown;
				_packetComplete = false;
            }

            return proceed;
		}

        private ProtocolInternal.MessageType DetermineMessageType(byte nextbyte)
        {
            // A byte counts as a start byte when it equals the numeric value of one of the four
            // frame types; the cast back then gives that type.
            if (nextbyte == (byte)ProtocolInternal.MessageType.RENVINEXProp ||
                nextbyte == (byte)ProtocolInternal.MessageType.TLSShortFrame ||
                nextbyte == (byte)ProtocolInternal.MessageType.TLSSingleByte ||
                nextbyte == (byte)ProtocolInternal.MessageType.TLSLongFrame)
                return (ProtocolInternal.MessageType)nextbyte;
            else
                return ProtocolInternal.MessageType.Unknown;
        }

        internal void ResetAssembler()
        {

            // Saves unread bytes before the clear so NewBytes can still return them.
            if(NewBytesAvailable)
                _prevNewBytes = NewBytes;

            // The whole buffer is zeroed, so length fields read from a later frame never see stale
            // bytes.
            Array.Clear(_buffer, 0, _buffer.Length);

            _checksum = 0;
            _position = 0;
            _lastNewBytesPos = 0;
            _checksumIsOK = false;
            _packetComplete = false;
            _currentMessageType = ProtocolInternal.MessageType.Unknown;
        }
	}
}
