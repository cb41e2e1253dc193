/*
 * Adds a retry budget and a timeout to a Message being sent. UseRetry counts the budget down by
 * one per call, and AddTransactionID sets the base class transaction ID afterwards.
 */
namespace IxviRen
{
    internal class OutgoingMessage : Message
    { 
        private int _retries;
        private int _timeout;

        internal int Retries
        {
            get { return _retries; }
        }

        internal int Timeout
        {
            get { return _timeout; }
        }

        internal OutgoingMessage(byte[] msg, int retries, int timeout)
            : base(msg, 0)
        {
            _retries = retries;
            _timeout = timeout;
        }

        internal void UseRetry()
        {
            _retries--;
        }

        internal void AddTransactionID(int txid)
        {
            _transactionID = txid;
        }
    }
}
