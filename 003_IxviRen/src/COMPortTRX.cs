using System;
using System.Collections.Generic;

using System.IO.Ports;                                         // Port I/O
using System.Threading;                               // Threading for C32
using System.Management;
using LorbeTec;
using System.Xml.Serialization;

namespace IxviRen
{
    /// <summary>
    /// Owns one port, either a local serial port or a remote port reached through an IPPort relay,
    /// and turns each outgoing message into a blocking request that waits on _timeoutSemaphore
    /// until a reply arrives or _timeoutTimer fires.
    /// </summary>
    internal class COMPortTRX
    {
        private int _freeCount;                                 // the unit has to catch a breather every so often
        private object _lockObject;
        private int _channelLatency;

        private IPPort _ipPort;                                 // either the local port or the IP port are active

        private byte[] _incomingSerialPortMsg;                 // the incoming data is stored here

        private volatile byte[] _localPortIncomingMsgBuffer;       // local port characters are converted to byte arrays, and stored here temporarily
        private volatile int _localPortIncomingMsgBufferOffset;    // offset into localPortIncomingMsgBuffer

        private string _name;                                   // the name of the port (COMxxx comes from Windows)

        /// <summary>
        /// Never written after the constructor sets it to false.
        /// </summary>
        private volatile bool _semaphoreLoaded;                // indicated if the semaphore is loaded at the time of port cycling.  Only used on local port

        private NetworkLayerPacketAssembler 
            _packetAssembler;                     
        /// <summary>
        /// Written before every send and used when reporting results. Incoming IP messages are
        /// queued no matter what their transaction ID is.
        /// </summary>
        private volatile int _openTransactionID;               // if a message has been sent, this has the transaction ID
        internal enum PortLocation : byte { LocalPort = 1, TCPPort = 2 };
        private PortLocation _portLocation;

        private ExSerialPort _serialPort; 

        private IncomingMsg.Response _respState;

        private List<OutgoingMessage> _outgoingMsgList;        // List of outgoing messages for bunching

        private Queue<IncomingMsg> _incomingMsgQueue;          // when messages arrive for this port from the IP port listener thread
        private System.Threading.Mutex _incomingMsgQueueMutex;

        /// <summary>
        /// Reset to zero only when the list is created, so after a flush the next AddToSendQueue
        /// starts counting from zero again.
        /// </summary>
        private int _outgoingMessagesTotalLength = 0;          // the total length of messages sitting in the outgoing message queue

        private SelbeFenTimer _timeoutTimer;                      // this stores the timer.  it also has the callback tied in
        private DateTime _timeLastPacketSent;                  // used to keep from writing with no pause at the beginning
        /// <summary>
        /// Local port: created with a maximum count of 1, so a second Release before a wait throws
        /// SemaphoreFullException, which is swallowed. IP port: the maximum is int.MaxValue, so
        /// each reply in a batch can add one count.
        /// </summary>
        private volatile System.Threading.Semaphore _timeoutSemaphore;    // this is a timer to detect timeouts when sending messages 
        // grabbing replies - this dies on it's own after timeoutPeriod milliseconds

        private volatile bool _processInput;                   // indicates if we're in a WriteToPort state

        /// <summary>
        /// Saved in Open so that serial callback threads can switch back to the opening thread's UI
        /// culture.
        /// </summary>
        private string _mainThreadCulture;                     // holder for culture, when calling thread matters...

        private bool _SerialHandlerAssigned;                   // indicates if the localPort_DataReceived is assigned to be the data handler

        private bool _processUnsolicitedMessages;              // indicates if it is OK to process unsolicited messages

        public List<int> latencyList;
        internal int localPortLatency;

        internal int BaudRate;

        // Local port access

        internal delegate void SnifferMessageSentDelegate(object sender, byte[] data);
        internal event SnifferMessageSentDelegate SnifferMessageSent;

        internal delegate void RawSnifferMessageArrivedDelegate(object sender, byte[] data);
        internal event RawSnifferMessageArrivedDelegate RawSnifferMessageArrived;

        internal delegate void SnifferMessageArrivedDelegate(object sender, byte[] data);
        internal event SnifferMessageArrivedDelegate SnifferMessageArrived;

        internal delegate void IncompletePacketReceivedDelegate(object sender, byte[] data);
        internal event IncompletePacketReceivedDelegate IncompletePacketReceived;

        internal delegate void ChecksumErrorOccuredDelegate(object sender, int TransactionID);
        internal event ChecksumErrorOccuredDelegate ChecksumErrorOccured;

        internal delegate void GoodPacketArrivedDelegate(object sender, int TransactionID);
        internal event GoodPacketArrivedDelegate GoodPacketArrived;

        internal delegate void PacketSentDelegate(object sender, int TransactionID);
        internal event PacketSentDelegate PacketSent;

        internal delegate void DataReceivedDelegate(object sender, IncomingMsg im);
        internal event DataReceivedDelegate DataReceived;

        internal delegate void EventLogEventDelegate(object sender, string msg);
        internal event EventLogEventDelegate EventLogEvent;

        internal delegate void PortStatusChangedDelegate(object sender, PortStatusChangeEvent newStatus);
        internal event PortStatusChangedDelegate PortStatusChange;

        public System.IO.Ports.SerialPort thePort { get { return _serialPort; } }
        internal bool SerialHandlerAssigned { get { return _SerialHandlerAssigned; } }

        internal delegate void NoResponseReceivedDelegate(object sender, int TransactionID);
        internal event NoResponseReceivedDelegate NoResponseReceived;

        internal byte[] IncomingSerialPortMsg { get { return _incomingSerialPortMsg; } }

        internal delegate void SimpleProgressUpdateDelegate(object sender, int currentID);
        internal event SimpleProgressUpdateDelegate SimpleProgressUpdate;

        internal int ChannelLatency { get { return _channelLatency; } }

        internal PortLocation portLocation { get { return _portLocation; } }

        /// <summary>
        /// Milliseconds to pause between firmware segments: 30 on a local port, 0 through the
        /// relay.
        /// </summary>
        internal int FirmwareUploadSleepTimeBetweenSegments
        {
            get
            {
                if (portLocation == PortLocation.LocalPort)
                    return 30;

                return 0;
            }
        }

        /// <summary>
        /// This property gets and sets the unsolicited-message flag, not _processInput.
        /// </summary>
        internal bool ProcessInput
        {
            get { return _processUnsolicitedMessages; }
            set { _processUnsolicitedMessages = value; }
        }


        // The default constructor
        internal COMPortTRX()
        {
            _SerialHandlerAssigned = false;
            _lockObject = new object();
            _outgoingMsgList = null;
            _incomingMsgQueue = new Queue<IncomingMsg>();
            _incomingMsgQueueMutex = new System.Threading.Mutex();
            _portLocation = PortLocation.LocalPort;          // default is local
            _serialPort = null;
            _ipPort = null;
            _respState = IncomingMsg.Response.nothing;
            _openTransactionID = 0;
            _semaphoreLoaded = false;
            _processInput = false;
            _timeLastPacketSent = DateTime.Now;
            BaudRate = 9600;
            _freeCount = 0;
            localPortLatency = -1;
            _processUnsolicitedMessages = false;
        }


        internal COMPortTRX(string name)
            : this()
        {
            _name = name;
            _channelLatency = 0;
            localPortLatency = -1;

            _localPortIncomingMsgBufferOffset = 0;
            // 8192 bytes. A read that would reach the end of this buffer is skipped and its bytes
            // are left in the port.
            _localPortIncomingMsgBuffer = new byte[8192];            // 8k buffer
        }


        internal COMPortTRX(IPPort ipPort, string name)
            : this()
        {
            _ipPort = ipPort;
            _portLocation = PortLocation.TCPPort;
            _name = name;
            // Copied once at construction time. The batched wait later reads the live
            // IPChannelLatency value.
            _channelLatency = ipPort.IPChannelLatency;

            latencyList = new List<int>();

            // A null ipPort makes the handler subscriptions throw, and that exception is
            // swallowed. Because the latency line above dereferences ipPort first, the constructor
            // still throws in that case.
            try
            {

                _ipPort.DataArrived += new IPPort.DataArrivedDelegate(_ipPort_DataArrived);
                _ipPort.RemotePortStatusChanged += new IPPort.RemotePortStatusChangedDelegate(_ipPort_RemotePortStatusChanged);
                _ipPort.ConnectionUpdate += new IPPort.ConnectionUpdateDelegate(_ipPort_ConnectionUpdate);
            }
            catch (NullReferenceException)
            {

            }
        }

    /// <summary>
    /// Any connection change, lost or established, sends a disconnect notice to every open port the
    /// relay lists.
    /// </summary>
    void _ipPort_ConnectionUpdate(object sender, ConnectionUpdateEvent e)
    {
        if (_ipPort.portList != null) foreach (COMPort comPort in _ipPort.portList) if (comPort.IsOpen) comPort.SendDisconnectNotice();
    }

        /// <summary>
        /// Unsubscribes from the relay so that it stops holding callbacks into this object.
        /// Removing a newly created delegate works because delegate equality compares target and
        /// method.
        /// </summary>
        ~COMPortTRX()
        {
            if (_ipPort != null)
            {
                _ipPort.DataArrived -= new IPPort.DataArrivedDelegate(_ipPort_DataArrived);
                _ipPort.RemotePortStatusChanged -= new IPPort.RemotePortStatusChangedDelegate(_ipPort_RemotePortStatusChanged);
                _ipPort.ConnectionUpdate -= new IPPort.ConnectionUpdateDelegate(_ipPort_ConnectionUpdate);
            }

            if (_serialPort != null)
            {
                DetachHandlerToDataReceivedEvent();
            }

        }


        /// <summary>
        /// Releases the semaphore associated with the anchor port
        /// </summary>
        /// <returns></returns>
        internal bool ReleaseSemaphore()
        {
            bool retVal;

            try
            {
                _timeoutSemaphore.Release();
                retVal = true;
            }
            catch
            {
                retVal = false;
            }

            return retVal;
        }

        public override string ToString()
        {
            string retVal = string.Empty;

            switch (_portLocation)
            {
                case PortLocation.LocalPort:
                    retVal = @"Local\" + _name;
                    break;
                case PortLocation.TCPPort:
                    retVal = _ipPort.ToString() + @"\" + _name;
                    break;
            }

            // Returns an empty string if _portLocation is neither value.
            return string.Copy(retVal);
        }

        /// <summary>
        /// Open the port
        /// </summary>
        internal bool Open()
        {
                _mainThreadCulture = Thread.CurrentThread.CurrentUICulture.Name;

                    try
                    {
                        // Maximum int.MaxValue so that one Release per batched reply can build up
                        // without throwing.
                        _timeoutSemaphore = new Semaphore(0, int.MaxValue);
                        _timeoutTimer = new SelbeFenTimer(new TimerCallback(timerCB));
                        _ipPort.OpenRemotePort(_name);
                    }
                    catch (NullReferenceException Ex)
                    {
                        return false;
                    }

                return true;

        }

        internal bool Open(SerialPort port)
        {
            bool retVal = true;

            _mainThreadCulture = Thread.CurrentThread.CurrentUICulture.Name;


            /*The semaphores are used to create a timeout controlled wait for a response from the
             * remote node when using localport TRX.  
             * 
             * Timeout controlled communications are not required when using SN Wifi, and hence
             * this structure is not filled in with anything of meaning on the IP side.
            */
            _timeoutSemaphore = new Semaphore(0, 1);
            _timeoutTimer = new SelbeFenTimer(new TimerCallback(timerCB));

            _packetAssembler = new NetworkLayerPacketAssembler();
            _packetAssembler.MessageComplete += new NetworkLayerPacketAssembler.MessageCompleteDelegate(_packetAssembler_MessageComplete);
            _packetAssembler.ChecksumError += new NetworkLayerPacketAssembler.ChecksumErrorDelegate(_packetAssembler_ChecksumError);
            _packetAssembler.PacketCorrupt += new NetworkLayerPacketAssembler.PacketCorruptDelegate(_packetAssembler_PacketCorrupt);

            try
            {

                // A port that is not an ExSerialPort becomes null, and the NullReferenceException
                // that follows is not among the caught types.
                _serialPort = (ExSerialPort) port;

                // Fix an issue with some pcs where this value is set wrongly..
                _serialPort.Handshake = Handshake.None;

                // Raises DataReceived for every single byte, so the packet assembler sees data as
                // soon as it arrives.
                _serialPort.ReceivedBytesThreshold = 1;

                
                // Open the port 
                _serialPort.Open();

                try
                {

                    // Must come after Open. The flag prevents a second subscription if this is
                    // called again.
                    AttachHandlerToDataReceivedEvent();

                }
                catch (NullReferenceException nrex)
                {

                }

            }
            catch (InvalidOperationException)
            {
                retVal = false;
            }
            catch (ArgumentOutOfRangeException)
            {
                retVal = false;
            }
            catch (ArgumentException)
            {
                retVal = false;
            }
            catch (System.IO.IOException)
            {
                retVal = false;
            }
            catch (UnauthorizedAccessException)
            {
                retVal = false;
            }


            // Notify subscribers that we're open
            if ((PortStatusChange != null) && (retVal))
            {
                PortStatusChange(this, new PortStatusChangeEvent(_name, PortStatusChangeEvent.NewStatus.Open));
            }


            return retVal;
        }

        /// <summary>
        /// Attaches the datareceived handler to the processing method.  It must be
        /// setup after the port has opened
        /// </summary>
        /// <returns></returns>
        internal bool AttachHandlerToDataReceivedEvent()
        {
            if (!_SerialHandlerAssigned)
            {
                _serialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(localPort_DataReceived);
                _SerialHandlerAssigned = true;
            }

            return _SerialHandlerAssigned;
        }

        /// <summary>
        /// Removes the datareceived handler to the processing method.  It must be
        /// setup after the port has opened
        /// </summary>
        /// <returns></returns>
        internal bool DetachHandlerToDataReceivedEvent()
        {
            if (_SerialHandlerAssigned)
            {
                _serialPort.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(localPort_DataReceived);
                _SerialHandlerAssigned = false;
            }

            return !_SerialHandlerAssigned;
        }

        /// <summary>
        /// Close the port
        /// </summary>
        internal void Close()
        {
            switch (_portLocation)
            {
                case PortLocation.LocalPort:
                    try
                    {
                        DetachHandlerToDataReceivedEvent();

                        // Do all the assembler stuff
                        _packetAssembler.MessageComplete -= new NetworkLayerPacketAssembler.MessageCompleteDelegate(_packetAssembler_MessageComplete);
                        _packetAssembler.ChecksumError -= new NetworkLayerPacketAssembler.ChecksumErrorDelegate(_packetAssembler_ChecksumError);
                        _packetAssembler.PacketCorrupt -= new NetworkLayerPacketAssembler.PacketCorruptDelegate(_packetAssembler_PacketCorrupt);

                        _packetAssembler = null;


                        try
                        {
                            // Wakes a thread blocked in WriteToPort. If the count is already full
                            // or the semaphore is gone, the exception is ignored.
                            _timeoutSemaphore.Release();
                        }
                        catch
                        {
                        }
                        _timeoutSemaphore = null;
                        _timeoutTimer.Stop();
                        _timeoutTimer.Dispose();
                        _timeoutTimer = null;

                        // Do all the Port stuff
                        _serialPort.Close();
                        _serialPort.Dispose();

                        // Notify subscribers that we're closed  (SerialPort class doesn't know)
                        if (PortStatusChange != null)
                        {
                            PortStatusChange(this, new PortStatusChangeEvent(_name, PortStatusChangeEvent.NewStatus.Closed));
                        }

                    }
                    catch (InvalidOperationException)
                    {
                        // Disrespectful close - ignore and move on
                    }

                    break;

                case PortLocation.TCPPort:
                    _ipPort.CloseRemotePort(_name);
                    break;
            }
        }

        /// <summary>
        /// Puts the message in the queue.  Uses WriteToPort and WriteToIPPort underneath
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        internal IncomingMsg Send(OutgoingMessage msg)
        {
                        
            // Blocks the calling thread until the reply arrives or the timeout expires. A missing
            // reply surfaces as TimeoutException.
            switch (_portLocation)
            {
                case PortLocation.LocalPort:
                    return WriteToPort(msg);
                case PortLocation.TCPPort:
                    /*Since we include multiple responses in each return packet
                     * when processing through outgoing message lists, we need
                     * to clear and refresh our semaphore since the object here is shared 
                     * with other instances*/
                    _timeoutSemaphore.Close();
                    _timeoutSemaphore = new Semaphore(0, int.MaxValue);
                    return WriteToIPPort(msg);
                default:
                    return null;
            }
        }

        /// <summary>
        /// This function adds to an internal list that's flushed when needed by sending BunchOfMessagesAtOnce.
        /// 
        /// It's a much better handler of 'bursty' behavior than the Send command - at the expense of out of
        /// deterministic behavior.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="flush"></param>
        /// <returns></returns>
        internal IncomingMsg AddToSendQueue(OutgoingMessage msg, bool flush)
        {
            IncomingMsg retVal = null;

            /*********************************************
             * 
             * Not supported for local port; use Send for now
             * 
             *********************************************/
            switch (_portLocation)
            {
                case PortLocation.LocalPort:
                    return WriteToPort(msg);
                case PortLocation.TCPPort:
                    break;
                default:
                    return null;
            }


            if (_outgoingMsgList == null)
            {
                _outgoingMsgList = new List<OutgoingMessage>();
                _outgoingMessagesTotalLength = 0;
            }

            // if there is a sniffer, send the message
            if (SnifferMessageSent != null)
            {
                SnifferMessageSent(this, msg.AsByteArray);
            }

            _outgoingMsgList.Add(msg);
            _outgoingMessagesTotalLength += msg.MessageLength;

            // Space we have to use for outgoing packets
            // 65,535 bytes.
            // UDP header is UDP length (2 bytes) and UDP 
            // checksum (2 bytes). IP header is Version / IHL (1 byte), 
            // TOS (1 byte), total length (2 bytes), 
            // fragment identification (2 bytes), next two 
            // fragment flags (3 bits), fragment offset (13 bits), TTL (1 byte),
            // protocol (1 byte), header checksum (2 bytes),
            // source IP address (4 bytes), and dest IP address (4 bytes).
            if (_outgoingMessagesTotalLength + 12 * _outgoingMsgList.Count > 61440 | flush)
            {
                System.Console.WriteLine(DateTime.Now.ToString("ss:fff ") + "COMPortTRX.AddToSendQueue: Queue full, total memory = " + (_outgoingMessagesTotalLength + 12 * _outgoingMsgList.Count).ToString() + " bytes");

                retVal = SendBunchOfMessagesAtOnce(_outgoingMsgList);
                _outgoingMsgList = null;
            }

            return retVal;
        }

        /// <summary>
        /// A null list means the pending queue is used. An empty list throws when [0] is read. The
        /// caller must pass a non-empty list.
        /// </summary>
        internal IncomingMsg SendBunchOfMessagesAtOnce(System.Collections.Generic.List<OutgoingMessage> listOfMessages)
        {
            if (_portLocation == PortLocation.LocalPort)
            {
                return null;
            }

            if (listOfMessages == null)
            {
                listOfMessages = _outgoingMsgList;
            }

            // Set the first transaction ID to expect 
            _openTransactionID = listOfMessages[0].TransactionID;


            _ipPort.SendAggregateMsg(listOfMessages.ToArray(),_name);
            // Zeroed here and counted up for each reply from this relay.
            _freeCount = 0;

            // Wait for all our responses to come back
            for (int i = 0; i < listOfMessages.Count ; i++)
            {
                        
                // Messages with no timeout get no reply wait, so their replies can stay in the
                // queue and be read in place of a later message's reply.
                if (listOfMessages[i].Timeout > 0)
                {

                    //  We'll set the semaphore to expire when the message should be times out, in increasing time increments.
                    _timeoutTimer.ExpireIn((listOfMessages[i].Timeout * (listOfMessages[i].Retries + 1)) + _ipPort.IPChannelLatency);

                    // Wait for a response or for the timeout to elapse...
                    _timeoutSemaphore.WaitOne();

                    if (SimpleProgressUpdate != null)
                        SimpleProgressUpdate(this, 1);

                    // Grab the next message from the queue and check its state
                    _respState = GetNextMessageFromQueue();
                    // Any reply that is not complete aborts the whole batch, including replies
                    // that fail their checksum.
                    if ((_respState & IncomingMsg.Response.complete) != IncomingMsg.Response.complete)
                    {
                        if (EventLogEvent != null)
                        {
                            EventLogEvent(this, "COMPortTRX.SendBunchOfMessagesAtOnce: RS 485 Message[" + i + "] timed out, " + _respState.ToString());
                        }

                        // Clear all the messages from the queue - Built for Range test stuff
                        if (_outgoingMsgList != null)
                            _outgoingMsgList.Clear();
            
                        throw new System.TimeoutException("WriteToPort: timeout occured");
                    }
                }
            }

            // The pending queue, once sent, is dropped, so the next batch (e.g. the next firmware
            // upload) does not send its messages again.
            if (listOfMessages == _outgoingMsgList)
                _outgoingMsgList = null;
            // Carries the first message's ID, but the data and state come from the last reply
            // read.
            return new IncomingMsg(_name, listOfMessages[0].TransactionID, _incomingSerialPortMsg, _respState);
        }

        private void _ipPort_RemotePortStatusChanged(object sender, PortStatusChangeEvent e)
        {           
            // Make sure this is our port being opened or closed...
            if (string.Equals( e.PortName,_name) )
            {
                if (PortStatusChange != null)
                {
                    PortStatusChange(this, e);
                }
            }
        }

        private void ReleaseRXTXSemaphore()
        {
            // The timer is stopped first so that a late expiry does not add a second release for
            // the same wait.
            _timeoutTimer.Stop();
            try
            {
                _timeoutSemaphore.Release();
               
            }
            catch (SemaphoreFullException) { }// This may indicate that the timeout was at the exact same time, no problem..
            catch (NullReferenceException) { }// This may indicate that the timeout was at the exact same time, no problem..
            catch (ObjectDisposedException) { }// The semaphore was replaced by a new send, no problem..
        }

        private void _ipPort_DataArrived(object sender, IncomingMsg incomingMsg)
        {
            int transID,openID;

            /* If the messages arriving on the TCP port are destined for this 
             * PC serial port, process them...
             */
            
            if (string.Equals(_name, incomingMsg.SerialPortName)) 
            {
                // A reply carries the ID of the message (or first message of a bunch) it answers.
                openID = _openTransactionID;

                transID = incomingMsg.TransactionID;

                _freeCount++;

                // Grows with every reply and is never cleared.
                latencyList.Add(_ipPort.IPChannelLatency);
                    
                // The message must be queued before the release, or the woken sender finds an
                // empty queue and reports a timeout. A late reply to an earlier message is
                // neither queued nor wakes the sender, which waits on for its own reply.
                if (transID == openID)
                {
                    AddToIncomingMessageQueue(incomingMsg);

                    // Any time we get a return, release the semaphore...
                    ReleaseRXTXSemaphore();
                }

                /* for the sniffer, forward the message onto anyone who might be
                    listening...                    */
                if (SnifferMessageArrived != null)
                {
                    if (incomingMsg.MessageLength > 0)
                    {
                        SnifferMessageArrived(this, incomingMsg.AsByteArray);
                    }
                }
            }

        }

        private void AddToIncomingMessageQueue(IncomingMsg incomingMsg)
        {
            _incomingMsgQueueMutex.WaitOne();
            _incomingMsgQueue.Enqueue(incomingMsg);
            _incomingMsgQueueMutex.ReleaseMutex();
        }

        /// <summary>
        /// Returns null if the queue is empty or the mutex is not acquired within 1 ms. The caller
        /// treats both cases as no reply.
        /// </summary>
        private IncomingMsg DeQueueIncomingMessage()
        {
            IncomingMsg retVal = null;

            // Have to wait to acquire mutex - only wait up to 1 msec
            if (_incomingMsgQueue.Count > 0)
            {
                if (_incomingMsgQueueMutex.WaitOne(1))
                {
                    // The count is checked again under the mutex because another thread may have
                    // dequeued in the meantime.
                    if (_incomingMsgQueue.Count > 0)
                    {
                        retVal = _incomingMsgQueue.Dequeue();
                    }

                    _incomingMsgQueueMutex.ReleaseMutex();
                }
            }

            return retVal;
        }

        private void localPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {

            if (e.EventType == SerialData.Eof)
            {
                return;
            }


            // This method is invoked in an asynchronous callback - set the culture back to a known value
            if (string.Compare(Thread.CurrentThread.CurrentUICulture.Name, _mainThreadCulture) != 0)
            {
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(_mainThreadCulture);
            }


            int bytesToRead = _serialPort.BytesToRead;

            if ((_localPortIncomingMsgBufferOffset + bytesToRead) < _localPortIncomingMsgBuffer.Length)
            {
                // This will be a while if we're on the CC1100 device
                try
                {

                    // Incoming bytes are appended at the current offset. The offset only advances
                    // when input is processed and returns to 0 once a reply completes.
                    _serialPort.Read(_localPortIncomingMsgBuffer, _localPortIncomingMsgBufferOffset, bytesToRead);

                }
                catch (System.IO.IOException)
                {
                    if (!_serialPort.IsOpen && PortStatusChange != null)
                    {
                        PortStatusChange(this, new PortStatusChangeEvent(ToString(), PortStatusChangeEvent.NewStatus.Closed));
                    }
                    return;
                }
                catch (TimeoutException)
                {
                    return;
                }

                // Raw sniffer message is every byte...
                if (RawSnifferMessageArrived != null)
                {
                    // allocate an array where we hold what we read...
                    byte[] snifferBytes = new byte[bytesToRead];

                    System.Buffer.BlockCopy(_localPortIncomingMsgBuffer, _localPortIncomingMsgBufferOffset, snifferBytes, 0, bytesToRead);

                    RawSnifferMessageArrived(this, snifferBytes);
                }



                /*Only process data if we're in WriteToPort
                 * or we have permission to process unsolicited messages.*/
                if (_processInput || _processUnsolicitedMessages)
                {
                    // Marks that some bytes arrived, so a later timeout reports an incomplete
                    // packet and not silence.
                    if (_respState == IncomingMsg.Response.nothing)
                        _respState = IncomingMsg.Response.opaque;

                    // AddBytes can raise MessageComplete synchronously, which sets _respState to
                    // complete before the check below.
                    _packetAssembler.AddBytes(_localPortIncomingMsgBuffer, _localPortIncomingMsgBufferOffset, bytesToRead);
                    _localPortIncomingMsgBufferOffset += bytesToRead;
                }



                if (_respState == IncomingMsg.Response.complete)
                {
                    _localPortIncomingMsgBufferOffset = 0;

                    /*Only use a information from this response in the WriteToPort routine
                     * if it waits for one (the completed frame stopped its timer) or we're not in
                     * UnsolicitedMessages mode, and the timer object exists*/
                    if (_processInput || !_processUnsolicitedMessages)
                    {

                        try
                        {
                            // Makes the timer fire right away so that timerCB releases the waiting
                            // sender without waiting out the full timeout.
                            _timeoutTimer.ExpireNow();

                        }
                        catch (NullReferenceException ex)
                        {

                        }
                    }
                }


                // Note, don't need MessageArrived here since the packetAssembler handles that for us...
            }
        }

        /// <summary>
        /// Feeds bytes straight to the assembler, bypassing the serial port, buffer and state
        /// checks. The assembler only exists after Open(SerialPort).
        /// </summary>
        internal void simulateincoming(byte[] msg)
        {
            _packetAssembler.AddBytes(msg, 0, msg.Length);
        }

        private void _packetAssembler_MessageComplete(object sender, Protocol.MessageType msgType)
        {
            NetworkLayerPacketAssembler npa = sender as NetworkLayerPacketAssembler;

            // disable the timer
            _timeoutTimer.Stop();

            // response state is set here...
            _respState = IncomingMsg.Response.complete;


            _incomingSerialPortMsg = npa.CopyOfMessage;

            if (SnifferMessageArrived != null)
            {
                byte[] snifferBytes = null;

                snifferBytes = npa.CopyOfMessage;

                
                SnifferMessageArrived(this, snifferBytes);

            }
        }

        private void _packetAssembler_ChecksumError(object sender)
        {
            _respState |= IncomingMsg.Response.checksumError;
        }

        private void _packetAssembler_PacketCorrupt(object sender, string description)
        {
            // This isn't realistically going to trigger since the DataReceived event is 
            // monitored by a different thread than the packet assembler, but with possible 
            // ThreadStart exceptions, well, here we are..
            _respState |= IncomingMsg.Response.opaque;

            if (EventLogEvent != null)
            {
                EventLogEvent(this, description);
            }
        }


        /// <summary>
        /// Blocking write-and-wait for the local port. Timeout ≤ 0 means no reply is expected and
        /// returns at once. On failure it retries recursively until Retries reaches zero, then
        /// throws TimeoutException.
        /// </summary>
        private IncomingMsg WriteToPort(OutgoingMessage msg)
        {
            int numToRead = msg.Timeout;
            int bytesToDiscard = 0;

            try
            {
                // Check if the Port is open
                if (!_serialPort.IsOpen)
                {
                    if (PortStatusChange != null)
                    {
                        PortStatusChange(this, new PortStatusChangeEvent(this.ToString(), PortStatusChangeEvent.NewStatus.Closed));
                    }

                    return null;
                }


                /*If we're in TRX mode, use the timeout value as present in
                 * messages provided to this function*/
                if (numToRead > 0)
                {
                    // Example: Timeout 100 gives a ReadTimeout of 100 ms and a WriteTimeout of 200
                    // ms.
                    _serialPort.ReadTimeout = numToRead;
                    _serialPort.WriteTimeout = numToRead * 2;
                }



                /*Give some breathing room to the remote end to allow it to process what's been previously
                 * sent, which really only matters for the first couple of messages, but we'll implement
                 * this all of the time just to have a consistent algorithm*/
                if ((DateTime.Now.Subtract(_packetAssembler.LastByteArrived).TotalMilliseconds < 15) ||
                    (DateTime.Now.Subtract(_timeLastPacketSent).TotalMilliseconds < 15))
                {
                    Thread.Sleep(10);
                }




                    /*Ensure there's nothing in the inbound buffer, since we're
                     * actually going to do reads eventually*/
                    if ((bytesToDiscard = _serialPort.BytesToRead) > 0)
                    {
                        // Leftover bytes would otherwise be read as the start of this reply.
                        _serialPort.DiscardInBuffer();
                    }


                    _openTransactionID = msg.TransactionID;


                    /*if there is a sniffer, send the message*/
                    if (SnifferMessageSent != null)
                    {
                        SnifferMessageSent(this, msg.AsByteArray);
                    }


                    // The assembler, offset and response state are reset before writing, so reply
                    // bytes that arrive immediately start a fresh packet.
                    _packetAssembler.ResetAssembler();
                    _localPortIncomingMsgBufferOffset = 0;
                    _respState = IncomingMsg.Response.nothing;
                    _timeLastPacketSent = DateTime.Now;

                    _serialPort.Write(msg.AsByteArray, 0, msg.MessageLength);

                    if (PacketSent != null)
                        PacketSent(this, _openTransactionID);


            }
            catch (System.IO.IOException ioe)
            {
                if (EventLogEvent != null)
                {
                    EventLogEvent(this, @"COMPortTRX.WriteToPort: IOException " + ioe.Message);
                }

                // Send errors come back as a message with the exception flag. They are not thrown
                // to the caller.
                return (new IncomingMsg(_name, msg.TransactionID, null, _respState | IncomingMsg.Response.exception));
            }
            catch (InvalidOperationException ioex)
            {
                if (EventLogEvent != null)
                {
                    EventLogEvent(this, @"COMPortTRX.WriteToPort: InvalidOperationException " + ioex.Message);
                }

                return (new IncomingMsg(_name, msg.TransactionID, null, _respState | IncomingMsg.Response.exception));
            }
            catch (Exception e)
            {
                if (EventLogEvent != null)
                {
                    EventLogEvent(this, @"COMPortTRX.WriteToPort: other exception " + e.Message);
                }

                return (new IncomingMsg(_name, msg.TransactionID, null, _respState | IncomingMsg.Response.exception));
            }



            if (numToRead > 0)
            {
                
                /*Do this because we will no longer listen to byte responses off of
                 * the serial port if there's no sensible way to parse the messsage*/
                _processInput = true;

                // this routine will release the semaphore as soon as the complete message arrives OR block for the timeoutPeriod.
                try
                {
                    _timeoutTimer.ExpireIn(numToRead);
                    _timeoutSemaphore.WaitOne();

                    if (SimpleProgressUpdate != null)
                        SimpleProgressUpdate(this, 1);

                    _processInput = false;

                    if ((_respState & IncomingMsg.Response.complete) != IncomingMsg.Response.complete)
                    {
                        // A state of zero means not a single byte arrived.
                        if (
                            (_respState == 0) && (NoResponseReceived != null))
                        {
                            NoResponseReceived(this, _openTransactionID);
                        }
                        if (((_respState & IncomingMsg.Response.opaque) == IncomingMsg.Response.opaque) && (IncompletePacketReceived != null))
                        {
                            IncompletePacketReceived(this, _incomingSerialPortMsg);
                        }
                        if (((_respState & IncomingMsg.Response.checksumError) == IncomingMsg.Response.checksumError) && (ChecksumErrorOccured != null))
                        {
                            ChecksumErrorOccured(this, _openTransactionID);
                        }
                        // if the msg has a retriable count, try again
                        if (msg.Retries > 0)
                        {
                            msg.UseRetry();
                            // The retry's return value is discarded. The message built below uses
                            // whatever state the retry left behind.
                            WriteToPort(msg);
                        }
                        else
                        {
                            // throw an exception to the caller
                            throw new System.TimeoutException("WriteToPort: timeout occured");
                        }
                    }
                    else
                    {
                        // Keeps the worst round-trip time seen so far, in milliseconds.
                        int msLatency = Convert.ToInt32(DateTime.Now.Subtract(_timeLastPacketSent).TotalMilliseconds);

                        if (msLatency > localPortLatency)
                            localPortLatency = msLatency;

                        if (GoodPacketArrived != null)
                            GoodPacketArrived(this, _openTransactionID);
                    }
                }
                catch (ThreadStartException tse)
                {
                    //this is symptomatic of when the MSP430 goes unpowered, wait the timeout period
                    //   and create a timeout.
                    Thread.Sleep(numToRead);
                }

                // all ok, return the input serial port message
                return (new IncomingMsg(_name, msg.TransactionID, _incomingSerialPortMsg, _respState));
            }

            // otherwise, return a void incoming message, indicating there's nothing on the serial port, but our
            // 'fake' serial port is completed - virtualized
            return (new IncomingMsg(_name, msg.TransactionID, null, _respState));
        }

        private IncomingMsg WriteToIPPort(OutgoingMessage msg)
        {
            _openTransactionID = msg.TransactionID;

            // Drops stale replies so the wait below reads only the answer to this message.
            _incomingMsgQueue.Clear();

            /*if there is a sniffer, send the message*/
            if (SnifferMessageSent != null)
            {
                SnifferMessageSent(this, msg.AsByteArray);
            }


            _ipPort.Send(msg, _name);


            if (PacketSent != null)
                PacketSent(this, _openTransactionID);

            if (msg.Timeout > 0)
            {
                _respState = IncomingMsg.Response.nothing;

                // Wait until message arrives (up to timeout period..)
                try
                {
                    //  We'll set the semaphore to expire when the message should be times out, in increasing time increments.
                    _timeoutTimer.ExpireIn((msg.Timeout * (msg.Retries + 1)) + _ipPort.IPChannelLatency);

                    _timeoutSemaphore.WaitOne();


                    // Get the first item in the queue...
                    _respState = GetNextMessageFromQueue();

                    if (_respState != IncomingMsg.Response.complete)
                    {
                        if (EventLogEvent != null)
                        { 
                            EventLogEvent(this, @"COMPortTRX.WriteToIPPort: timeout on IP Port");
                        }

                        // throw an exception to the caller
                        throw new System.TimeoutException("COMPortTRX.WriteToIPPort: timeout occured");
                    }

                    if (GoodPacketArrived != null)
                        GoodPacketArrived(this, _openTransactionID);

                    // all ok, return the input serial port message
                }
                catch (ThreadStartException)
                {
                    //this is symptomatic of when the MSP430 goes unpowered, wait the timeout period
                    //   and create a timeout.
                    Thread.Sleep(msg.Timeout);
                }

                return (new IncomingMsg(_name, msg.TransactionID, _incomingSerialPortMsg, _respState));
            }

            // With no timeout, no reply is awaited and null is returned.
            return null;
        }


        /*Grabs the next message in the IncomingMessageQueue and determines
         * its response state*/
        private IncomingMsg.Response GetNextMessageFromQueue()
        {

            IncomingMsg inMsg = DeQueueIncomingMessage();

            IncomingMsg.Response respState = IncomingMsg.Response.nothing;

            if (inMsg != null)
            {

                /*Populate the inbound message array*/
                _incomingSerialPortMsg = inMsg.AsByteArray;

                if (_incomingSerialPortMsg == null)
                {
                    respState = IncomingMsg.Response.nothing;
                }
                else if (!NetworkLayerPacketAssembler.VerifyChecksum(_incomingSerialPortMsg))
                {



                    // Something's wrong with the packet's checksum, throw a checksum event...
                    if (ChecksumErrorOccured != null)
                        ChecksumErrorOccured(this, inMsg.TransactionID);


                    respState = IncomingMsg.Response.opaque;
                }
                else
                {
                    respState = IncomingMsg.Response.complete;
                }
            }

            return respState;
        }

        /// <summary>
        /// This routine is invoked to end a timeout period with a portTRX, after the timer has expired
        /// </summary>
        /// <param name="o"></param>
        private void timerCB(Object o)
        {
            ReleaseRXTXSemaphore();
        }
    }
}
