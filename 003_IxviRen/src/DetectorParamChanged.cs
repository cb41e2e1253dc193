/*
 * Event arguments that carry a detector message type together with one of three payloads, chosen
 * by constructor: a copy of the raw message bytes, a parameter's unique ID and new value, or a
 * page number, parameter number and new value. Only the fields of the chosen payload are set, and
 * the others keep their defaults.
 */
using System;
using LorbeTec;
using System.Media;

namespace IxviRen
{
    public class DetectorParamChanged : EventArgs
    {
        private MessageType _msgType;
        byte _pageNr, _paramNr;
        UInt16 _uniqueID;
        Object _newValue;
        private byte[] _rawMessage;
        public byte[] RawMessage
        {
            get { return _rawMessage; }
            set
            {
                // The buffer is allocated only if none exists and is never resized. With a 10-byte
                // buffer, a 12-byte value keeps only its first 10 bytes, and a 6-byte value
                // overwrites the first 6 and leaves the rest.
                if (_rawMessage == null) _rawMessage = new byte[value.Length];
                Buffer.BlockCopy(value, 0, _rawMessage, 0, (value.Length < _rawMessage.Length) ? value.Length : _rawMessage.Length);
            }
        }
        public MessageType MsgType
        {
            get { return _msgType; }
        }

        public UInt16 UniqueID
        {
            get { return _uniqueID; }
        }

        public Object Value
        {
            get { return _newValue; }
        }

        public DetectorParamChanged(MessageType msgType, byte[] inbuf)
        {
            // Copies inbuf, so later changes to the caller's array do not affect this object.
            _rawMessage = new byte[inbuf.Length];
            Buffer.BlockCopy(inbuf, 0, _rawMessage, 0, inbuf.Length);
            _msgType = msgType;
        }

        public DetectorParamChanged(MessageType msgType, UInt16 uniqueID, Object value)
        {
            _newValue = value;
            _uniqueID = uniqueID;
            _msgType = msgType;
        }

        public DetectorParamChanged(MessageType msgType, byte pageNr, byte paramNr, Object value)
        {
            _newValue = value;
            _pageNr = pageNr;
            _paramNr = paramNr;
            _msgType = msgType;
        }
    }
}
