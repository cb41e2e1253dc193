/*
 * Wraps a message body together with its transaction ID. The length is taken from the array, so a
 * null body reports length 0 and AsByteArray returns null.
 */
using System;

namespace IxviRen
{
    class Message
    {
        protected byte[] _message;
        protected int _transactionID;
       
        protected int _length
        {
            get
            {
                if (_message != null)
                {
                    return (_message.Length);
                }
                return 0;
            }
        }

        internal byte[] AsByteArray
        {
            get
            {
                if (_message != null)
                {
                    // Hands out a fresh copy, so changing the returned array leaves the stored
                    // body unchanged.
                    byte[] msg = new byte[_length];
                    Buffer.BlockCopy(_message, 0, msg, 0, _length);
                    return msg;
                }
                return null;
            }
        }
        internal int TransactionID
        {
            get
            {
                return _transactionID;
            }
        }
        internal int MessageLength
        {
            get
            {
                return _length;
            }
        }

        public Message(byte[] message, int TransactionID)
        {
            _message = message;
            _transactionID = TransactionID;
        }
    }
}
