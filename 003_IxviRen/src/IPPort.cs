using System;
using LorbeTec;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Resources;

namespace IxviRen
{

    /// <summary>
    /// IPPort allows the manipulation of a remote TCP/IP based port server IP Port.  Allows connection management and message passing back and forth off the action events for data return and port list return. Created by connecting socket.
    /// </summary>
    public class IPPort
    {
        #region COMPONENTS
        /// <summary>
        /// Notifies a delegate we have a connection update event 
        /// </summary>
        /// <param name="sender">who signaled for this event</param>
        /// <param name="e">the event details</param>
        public delegate void ConnectionUpdateDelegate(object sender, ConnectionUpdateEvent e);
        /// <summary>
        /// Notifies a delegate we have received a response from a remote port
        /// </summary>
        /// <param name="sender">Who signaled for this event</param>
        /// <param name="im">the event details</param>
        internal delegate void DataArrivedDelegate(object sender, IncomingMsg im);
        /// <summary>
        /// Notifies a delegate that login process has been completed
        /// </summary>
        /// <param name="sender">Who signaled for this event</param>
        /// <param name="success">The result of the login attempt</param>
        public delegate void LoginResultDelegate(object sender, bool success);
        /// <summary>
        /// Notifies a delegate that we have received the list of remote port names
        /// </summary>
        /// <param name="sender">Who signaled for this event</param>
        /// <param name="PortNames">The list of remote port names received</param>
        public delegate void RemotePortNamesReceivedDelegate(object sender, string[] PortNames);
        /// <summary>
        /// Notifies a delegate that remote port status has changed 
        /// </summary>
        /// <param name="sender">Who signaled for this event</param>
        /// <param name="e">the event details</param>
        internal delegate void RemotePortStatusChangedDelegate(object sender, PortStatusChangeEvent e);
        #endregion

        #region VARIABLES
        private BackgroundWorker _bwReceiver;
        private EventLog _eventLog;
        private LatencyTracker _latencyTracker;
        private NetworkStream _networkStream;
        private PortList _portList;
        private readonly object _disconnectLock = new object();
        private IPEndPoint _remoteIPEndPoint;
        private Socket _socket;
        /// <summary>
        /// Created already taken (count 1, max 1) by SetupConnectedSocket and closed when the
        /// receiver finishes.
        /// </summary>
        private volatile Semaphore _timoutSemaphore;
        private string _password;
        private bool _authorized;
        public string ErrorMsg;
        #endregion

        #region PROPERTIES
        public bool Connected
        {
            get
            {
                return _socket.Connected;
            }
        }
        public int IPChannelLatency
        {
            get
            {
                // The tracker starts at 10000 ms, so this reads 10000 until the first matched
                // reply replaces it.
                return _latencyTracker.maxLatencyMS;
            }
        }
        public string Password
        {
            set
            {
             _password = value;
            }
        }
        public IPAddress IPAddress 
        {
            get
            {
                if (_socket.Connected)
                {
                    return (_socket.RemoteEndPoint as IPEndPoint).Address;
                }
                else
                {
                    return new System.Net.IPAddress(new byte[]{000,000,000,000});
                }
            }
        }
        public UInt16 PortNumber
        {
            get
            {
                if (_socket.Connected)
                {
                    return Convert.ToUInt16((_socket.RemoteEndPoint as IPEndPoint).Port);
                }
                else
                {
                    // Returns 0 when not connected.
                    return new UInt16();
                }
            }
        }
        internal PortList portList
        {
            get
            {
                return _portList;
            }
        }
        #endregion

        #region EVENTS
        /// <summary>
        /// Delegate is called when we have a network, port or data processing related event. 
        /// </summary>
        /// <param name="sender">Who signaled for this event</param>
        /// <param name="e">The event details</param>
        public event ConnectionUpdateDelegate ConnectionUpdate; //event external modules can attach to for notifications
        /// <summary>
        /// Delegate is called when data has arrived in response to a transmit on a remote port
        /// </summary>
        /// <param name="sender">Who signaled for this event</param>
        /// <param name="im">The event details</param>
        internal event DataArrivedDelegate DataArrived; //event that the COMPort module will attach to for notifications that data has arrived for it
        /// <summary>
        /// Delegate is called when the login process is finished
        /// </summary>
        /// <param name="sender">Who signaled for this event</param>
        /// <param name="success">True if login is successfull</param>
        public event LoginResultDelegate LoginResult;
        /// <summary>
        /// Delegate is called when the list of remote ports has been received
        /// </summary>
        /// <param name="sender">Who signaled for this event</param>
        /// <param name="PortNames">List of remote port names as a string array</param>
        public event RemotePortNamesReceivedDelegate RemotePortNamesReceived;
        /// <summary>
        /// Delegate is called when one of the remote ports has been opened or closed
        /// </summary>
        /// <param name="sender">who signaled for this event</param>
        /// <param name="e">Details of that event</param>
        internal event RemotePortStatusChangedDelegate RemotePortStatusChanged;
        #endregion

        /// <summary>
        /// Creating COMPort object requires an instance of an IPPort. This constructor assumes the socket object is open/connected. 
        /// </summary>
        /// <param name="socket">The socket connection given to us through a connection event</param>
        /// <param name="log">Reference to the EventLog object</param>
        public IPPort(Socket socket, EventLog log)
        {
            _latencyTracker = new LatencyTracker();
            _socket = socket;
            _eventLog = log;
            _authorized = false;
          
            // A socket that isn't connected yet gets no stream or receiver here;
            // SetupConnectedSocket must be called once it is.
            if (_socket.Connected == true)
            {
                SetupConnectedSocket();
            }
        }
        /// <summary>
        /// This method is called if the socket provided in the COnstructor was already connected
        /// </summary>
        public void SetupConnectedSocket()
        {
            // The stream must exist before the receiver starts, because ReceiverThread reads from
            // it at once.
            _remoteIPEndPoint = _socket.RemoteEndPoint as IPEndPoint;
            _networkStream = new NetworkStream(_socket);
            _bwReceiver = new BackgroundWorker();
            _bwReceiver.WorkerSupportsCancellation = true;
            _bwReceiver.DoWork += new DoWorkEventHandler(ReceiverThread);
            // This handler builds _portList the first time names arrive, so it must be attached
            // before the receiver can deliver a port list.
            RemotePortNamesReceived+=new RemotePortNamesReceivedDelegate(IPPort_RemotePortNamesReceived);
            _bwReceiver.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_bwReceiver_RunWorkerCompleted);
            _bwReceiver.RunWorkerAsync();
            // The semaphore is created after RunWorkerAsync, so the receiver can finish before it
            // exists; its completion handler wraps Close in a try for that reason.
            _timoutSemaphore = new Semaphore(1, 1);
            _timoutSemaphore.WaitOne();
        }
        /// <summary>
        /// Finalizer detaches the handler for received remote port names.
        /// </summary>
        ~IPPort()
        {
            // Removing a new delegate of the same target and method detaches the one added in
            // SetupConnectedSocket.
            RemotePortNamesReceived -= new RemotePortNamesReceivedDelegate(IPPort_RemotePortNamesReceived);
        }
        /// <summary>
        /// Sends a given message over the network to the port server
        /// </summary>
        /// <param name="msg">Byte sequence to be sent</param>
        public void SendMsg(byte[] msg)
        {
            _socket.Send(msg);
        }
        /// <summary>
        /// Set the endpoint information for the connection - used in cases where the client initiates the connection
        /// </summary>
        /// <param name="ipe">The IPEndPoint containing the IPAddress and port number</param>
        public void SetEndPoint(IPEndPoint ipe)
        {
            _remoteIPEndPoint = ipe;
        }
        #region PRIVATE FUNCTIONS

        #region BWReceiver
        private void _bwReceiver_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var bw = sender as BackgroundWorker;
            // Handlers are only detached when the completed worker is this port's own receiver.
            if (sender == _bwReceiver)
            {
                RemotePortNamesReceived -= new RemotePortNamesReceivedDelegate(IPPort_RemotePortNamesReceived);
                bw.DoWork -= new DoWorkEventHandler(ReceiverThread);
                bw.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(_bwReceiver_RunWorkerCompleted);
                // Closing the stream here means Send and SendAggregateMsg afterwards raise
                // ConnectionHalted through their ObjectDisposedException path.
                _networkStream.Close();
                _remoteIPEndPoint = null;
                try
                {
                    _timoutSemaphore.Close();
                }
                catch (Exception er)
                {
                    string arg = er.Message;
                    System.Console.WriteLine(arg);
                }
            }
            else
            {
                throw new IOException("object references don't match");
            }
        }
        #endregion

        /// <summary>
        /// Assumes the data is already formatted for network transmission.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="portname"></param>
        internal void SendAggregateMsg(OutgoingMessage[] msg, string portname)
        {
            // Frame layout: command 32, name plus newline, transaction ID of msg[0], stream count,
            // then per message timeout, retries, length and body.
            int index = 0;
            int totalMsgLength = 0;
            byte[] temp;
            byte[] big;

            foreach (OutgoingMessage m in msg)
            {
                totalMsgLength += m.MessageLength;
            }

            // Each message adds 12 bytes of header (timeout, retries, length, 4 bytes each).
            // Example: 2 messages of 5 and 7 bytes to port "COM1" give 4 + 4 + 1 + 4 + 4 + 24 + 12
            // = 53 bytes.
            big = new byte[4 + portname.Length + 1 + 4 + 4 + msg.Length * 12 + totalMsgLength];

            temp = BitConverter.GetBytes(32);
            Buffer.BlockCopy(temp, 0, big, 0, 4);
            index += 4;

            portname += '\n';
            temp = Encoding.ASCII.GetBytes(portname);
            Buffer.BlockCopy(temp, 0, big, index, temp.Length);
            index += temp.Length;

            // Only the first message's transaction ID goes on the wire, so msg must hold at least
            // one element or this throws.
            temp = BitConverter.GetBytes(msg[0].TransactionID);
            Buffer.BlockCopy(temp, 0, big, index, temp.Length);
            index += temp.Length;

            temp = BitConverter.GetBytes(msg.Length);
            Buffer.BlockCopy(temp, 0, big, index, temp.Length);
            index += temp.Length;

            for (int i = 0; i < msg.Length; i++)
            {
                temp = BitConverter.GetBytes(msg[i].Timeout);
                Buffer.BlockCopy(temp, 0, big, index, temp.Length);
                index += temp.Length;
                temp = BitConverter.GetBytes(msg[i].Retries);
                Buffer.BlockCopy(temp, 0, big, index, temp.Length);
                index += temp.Length;
                temp = BitConverter.GetBytes(msg[i].MessageLength);
                Buffer.BlockCopy(temp, 0, big, index, temp.Length);
                index += temp.Length;
                Buffer.BlockCopy(msg[i].AsByteArray, 0, big, index, msg[i].MessageLength);
                index += msg[i].MessageLength;
            }
            try
            {
                // No latency entry is recorded for aggregate sends, unlike Send.
                _networkStream.Write(big, 0, big.Length);
            }
            catch (ObjectDisposedException e)
            {
                if (ConnectionUpdate != null)
                {
                    ConnectionUpdate(this, new ConnectionUpdateEvent(ConnectionUpdateEvent.ChangeEnum.connectionLost, e.Message));
                }
            }
            catch (System.IO.IOException e)
            {
                if (ConnectionUpdate != null)
                {
                    ConnectionUpdate(this, new ConnectionUpdateEvent(ConnectionUpdateEvent.ChangeEnum.connectionLost, e.Message));
                }
            }
        }
        /// <summary>
        /// This method expects the data in "msg" is based around the size and scope of msg rather than adding an additional index for offset and length of the desired data to be sent - msg should contain a message with all its parameter to be sent in one shot
        /// </summary>
        /// <param name="msg">Just the data/message to be sent without the command protocol added</param>
        /// <param name="portname">Name of the remote port</param>
        internal void Send(OutgoingMessage msg, string portname)
        {
            int index = 0;
            byte[] temp;
            // Fixed part: command, name plus newline, transaction ID, stream count, timeout,
            // retries, length, 4 bytes each except the name. Example: port "COM1" and a 10-byte
            // message give 4 + 4 + 1 + 20 + 10 = 39 bytes.
            byte[] big = new byte[4 + portname.Length + 1 + 4 + 4 + 4 + 4 + 4 + msg.MessageLength];

            temp = BitConverter.GetBytes(32);
            Buffer.BlockCopy(temp, 0, big, 0, 4);
            index += 4;
            
            portname += '\n';
            temp = Encoding.ASCII.GetBytes(portname);
            Buffer.BlockCopy(temp, 0, big, index, temp.Length);
            index += temp.Length;

            temp = BitConverter.GetBytes(msg.TransactionID);
            Buffer.BlockCopy(temp, 0, big, index, temp.Length);
            index += 4;

            //number of streams
            temp = BitConverter.GetBytes(1);
            Buffer.BlockCopy(temp, 0, big, index, temp.Length);
            index += temp.Length;
            //time out
            temp = BitConverter.GetBytes(msg.Timeout);
            Buffer.BlockCopy(temp, 0, big, index, temp.Length);
            index += temp.Length;
            //retries
            temp = BitConverter.GetBytes(msg.Retries);
            Buffer.BlockCopy(temp, 0, big, index, temp.Length);
            index += temp.Length;
            //messagelength
            temp = BitConverter.GetBytes(msg.MessageLength);
            Buffer.BlockCopy(temp, 0, big, index, temp.Length);
            index += temp.Length;
            Buffer.BlockCopy(msg.AsByteArray, 0, big, index, msg.MessageLength);
            try
            {
                // The send time is stored before writing, so a reply that arrives quickly still
                // finds its transaction ID in the tracker.
                _latencyTracker.PacketSent(msg.TransactionID);
                _networkStream.Write(big, 0, big.Length);
            }
            catch (ObjectDisposedException e)
            {
                if (ConnectionUpdate != null)
                {
                    ConnectionUpdate(this, new ConnectionUpdateEvent(ConnectionUpdateEvent.ChangeEnum.connectionLost, e.Message));
                }
            }
            catch (System.IO.IOException e)
            {
                if (ConnectionUpdate != null)
                {
                    ConnectionUpdate(this, new ConnectionUpdateEvent(ConnectionUpdateEvent.ChangeEnum.connectionLost, e.Message));
                }
            }
        }
        /// <summary>
        /// Reads commands from the port server while the socket is connected and dispatches them
        /// </summary>
        /// <param name="arg"></param>
        /// <param name="e"></param>
        private void ReceiverThread(object arg, DoWorkEventArgs e)
        {
            string msg = string.Empty;
            Encoding enc = Encoding.Unicode;
            byte[] currentHash = new byte[20];
            SHA1Managed sha1 = new SHA1Managed();
            // The loop ends when the socket drops or a read returns 0; IOExceptions only record
            // the message and keep looping.
            while (_socket.Connected)
            {
                byte[] command = new byte[4];
                int returnCount;

                try
                {
                   // A 0-byte read means the server closed the stream.
                   returnCount = _networkStream.Read(command, 0, 4);
                   if (returnCount == 0)
                   {
                       break;
                   }
                   if (returnCount < 4)
                   {
                       Buffer.BlockCopy(ReadMessageBody(_networkStream, 4 - returnCount), 0, command, returnCount, 4 - returnCount);
                   }
                    // Command codes not listed below are read and ignored, without consuming any
                    // payload that follows.
                    Protocol.IPCommands receivedCommand = (Protocol.IPCommands)BitConverter.ToInt32(command, 0);
                    switch (receivedCommand)
                    {
                        #region ChallangeNumber
                        case Protocol.IPCommands.ChallangeNumber:
                            int sizeOfChallange = 0;
                            command = ReadMessageBody(_networkStream, 4);
                            returnCount = command.Length;
                            if (returnCount == 4)
                            {
                                sizeOfChallange = BitConverter.ToInt32(command, 0);
                                byte[] challangeNumber = ExtractRandNumberFromServer(_networkStream, sizeOfChallange);
                                currentHash = ComputeHash(challangeNumber, _password);
                                SendChallangeCode(currentHash);
                            }
                            break;
                        #endregion

                        #region ChallangeResult
                        case Protocol.IPCommands.ChallangeResult:
                            int result = 0;
                            command = ReadMessageBody(_networkStream, 4);
                            if (command.Length == 4)
                            {
                                result = BitConverter.ToInt32(command, 0);
                                // Only a result of exactly 1 authorizes; any other value leaves
                                // the port unauthorized.
                                _authorized = result == 1;
                            }
                            if (_authorized)
                            {
                                // The port names are requested before LoginResult fires, so
                                // handlers may see the list arrive soon after.
                                QueryPortNames();
                            }
                            if (LoginResult != null)
                            {
                                LoginResult(this, _authorized);
                            }
                            break;
                        #endregion

                        #region PortNames
                        case Protocol.IPCommands.PortList:
                            string[] PortNames;
                            PortNames = ExtractPortNames(_networkStream);
                            if (this.RemotePortNamesReceived != null)
                            {
                                this.RemotePortNamesReceived.Invoke(this, PortNames);
                            }
                            break;
                        #endregion

                        #region responseFromPortNoLength
                        case Protocol.IPCommands.responseFromPort:
                            IncomingMsg responseData;
                            responseData = ExtractRawMessage(_networkStream);
                            // Replies and timeouts both close the latency measurement for their
                            // transaction ID.
                            _latencyTracker.ResponseReceived(responseData.TransactionID);
                            if (DataArrived != null)
                            {
                                this.DataArrived(this, responseData);
                            }
                            break;
                        #endregion

                        #region timoutOnRemotePort
                        case Protocol.IPCommands.timoutOnRemotePort:
                            IncomingMsg timeoutResponse;
                            timeoutResponse = ExtractTimeoutDetails(_networkStream);
                            _latencyTracker.ResponseReceived(timeoutResponse.TransactionID);
                            if (DataArrived != null)
                            {
                                this.DataArrived(this, timeoutResponse);
                            }
                            break;
                        #endregion

                        #region Port Status Messages
                        case Protocol.IPCommands.portOpened:
                            string name;
                            name = ReadPortName(_networkStream);
                            if (RemotePortStatusChanged != null)
                            {
                                RemotePortStatusChanged(this, new PortStatusChangeEvent(name, PortStatusChangeEvent.NewStatus.Open));
                            }
                            break;
                        case Protocol.IPCommands.portNotOpened:
                        // A failed open and a close both report the port as Closed.
                        case Protocol.IPCommands.portClosed:
                            string pname;
                            pname = ReadPortName(_networkStream);
                            if (RemotePortStatusChanged != null)
                            {
                                RemotePortStatusChanged(this, new PortStatusChangeEvent(pname, PortStatusChangeEvent.NewStatus.Closed));
                            }
                            break;
                        #endregion
                    }
                }
                catch (IOException e1)
                {
                    msg = e1.Message;
                }
                catch (Exception e1)
                {
                    if (!(e1 is OverflowException) && !(e1 is ELRIVANException))
                    {
                        throw;
                    }
                    msg = e1.Message;
                    break;
                }
            }
            //arrived here almost certainly because socket was closed and/or connection lost
            Disconnect(msg);
        }

        /// <summary>
        /// Creates the response to the challange (server) using shared secret and the hash
        /// Client computes the hash and sends it back to the server
        /// Server performs the same hash and compares it to client's hash
        /// </summary>
        /// <param name="currentHash">The hash provided by the server</param>
        private void SendChallangeCode(byte[] currentHash)
        {
            // Frame: command 3, hash length, then the hash; SHA-1 gives 20 bytes, so 28 bytes in
            // all.
            byte[] msg = new byte[8 + currentHash.Length];
            Buffer.BlockCopy(BitConverter.GetBytes(3), 0, msg, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(currentHash.Length), 0, msg, 4, 4);
            Buffer.BlockCopy(currentHash, 0, msg, 8, currentHash.Length);
            SendMsg(msg);
        }
        /// <summary>
        /// Computes the hash using SHA1 taking the challange bytes and the current shared secret
        /// from the password.  This method is used for the client and server to test login 
        /// authorization and match.
        /// </summary>
        /// <param name="challangeByteArray">A byte array for the challange (characters converted to bytes)</param>
        /// <param name="_password">The pass phrase for shared secret</param>
        /// <returns>The computed hash</returns>
        private byte[] ComputeHash(byte[] challangeByteArray, string _password)
        {
            SHA1Managed sha = new SHA1Managed();
            // The password is taken as UTF-16 bytes and appended after the challenge; the server
            // must hash the same order and encoding.
            byte[] passwordBytes = System.Text.Encoding.Unicode.GetBytes(_password.ToCharArray());
            byte[] pleaseHashme = new byte[passwordBytes.Length + challangeByteArray.Length];

            Buffer.BlockCopy(challangeByteArray, 0, pleaseHashme, 0, challangeByteArray.Length);
            Buffer.BlockCopy(passwordBytes, 0, pleaseHashme, challangeByteArray.Length, passwordBytes.Length);
            return sha.ComputeHash(pleaseHashme);
        }

        private byte[] ExtractRandNumberFromServer(NetworkStream _networkStream, int sizeOfChallange)
        {
            // Accepted challenge sizes are 1 to 255 bytes; anything else throws, and that
            // exception type is not caught in ReceiverThread.
            if (sizeOfChallange > 255 || sizeOfChallange < 1)
            {
                throw new ELRIVANException("challange number requests > 255 bytes, maximum allowed size is 255 bytes");
            }
            byte[] challangeBuffer = ReadMessageBody(_networkStream, sizeOfChallange);
            return challangeBuffer;
        }
        /// <summary>
        /// Retrieves from the given stream the list of available port names and returns then as string array
        /// </summary>
        /// <param name="s">The network stream to be used</param>
        /// <returns>The names of the remote ports</returns>
        private string[] ExtractPortNames(System.IO.Stream s)
        {
            byte[] buff = new byte[4];
            List<string> names = new List<string>();

            // The count is a 4-byte little-endian integer, followed by that many
            // newline-terminated names; a count of 0 or less gives an empty array.
            buff = ReadMessageBody(s, 4);
            int num = BitConverter.ToInt32(buff, 0);

            for (int i = 0; i < num; i++)
            {
                string thisPort = ReadPortName(s);
                names.Add(thisPort);
            }
            return names.ToArray();
        }
        /// <summary>
        /// Retrieves the response to a query message
        /// </summary>
        /// <param name="s">The network stream to be used</param>
        /// <returns>The message received</returns>
        private IncomingMsg ExtractRawMessage(System.IO.Stream s)
        {
            byte[] buff = new byte[4];
            string portName = string.Empty;
            int amount;
            int txID;
            int length;
            byte[] message;

            portName = ReadPortName(s);
            buff = ReadMessageBody(s, 4);
            txID = BitConverter.ToInt32(buff, 0);
            buff = ReadMessageBody(s, 4);
            length = BitConverter.ToInt32(buff, 0);
            // A negative length is rejected before any buffer is sized from it.
            if (length < 0)
            {
                throw new ELRIVANException("message length received from server is negative");
            }
            message = ReadMessageBody(s, length);
            return new IncomingMsg(portName, txID, message, IncomingMsg.Response.complete);
        }
        /// <summary>
        /// Reads the given number of bytes from the stream in chunks, so that memory grows only with the data actually received
        /// </summary>
        /// <param name="s">The stream to be read</param>
        /// <param name="length">Number of bytes announced by the server</param>
        /// <returns>The bytes read</returns>
        private static byte[] ReadMessageBody(System.IO.Stream s, int length)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // For a length of 0 the chunk is empty, the loop never runs, and an empty array is
                // returned.
                byte[] chunk = new byte[Math.Min(length, 4096)];
                int remaining = length;
                while (remaining > 0)
                {
                    int read = s.Read(chunk, 0, Math.Min(remaining, chunk.Length));
                    // A premature end of stream raises IOException, which the receiver loop
                    // catches.
                    if (read == 0)
                    {
                        throw new IOException("connection closed while reading message");
                    }
                    ms.Write(chunk, 0, read);
                    remaining -= read;
                }
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Retrieves the timeout message for a given transaction ID.
        /// </summary>
        /// <param name="s">The stream that data is received on</param>
        /// <returns>The message received</returns>
        private IncomingMsg ExtractTimeoutDetails(System.IO.Stream s)
        {
            byte[] buff = new byte[4];
            string portName = string.Empty;
            int txID;

            portName = ReadPortName(s);
            buff = ReadMessageBody(s, 4);
            txID = BitConverter.ToInt32(buff, 0);
            return new IncomingMsg(portName, txID, null, IncomingMsg.Response.nothing);
        }
        /// <summary>
        /// This method will retrieve 1 byte at a time of type ASCII until the ASCII terminator is found
        /// </summary>
        /// <param name="s">Stream to be read</param>
        /// <returns>The port name as string</returns>
        private string ReadPortName(System.IO.Stream s)
        {
            string thisPort = string.Empty;
            string oneChar = string.Empty;
            do
            {
                // ReadByte returns -1 at end of stream, and Convert.ToByte throws on it, so a
                // closed stream cannot loop forever here.
                byte b = Convert.ToByte(s.ReadByte());
                oneChar = Encoding.ASCII.GetString(new byte[] { b });
                // The newline terminator is dropped from the returned name.
                thisPort += oneChar == "\n" ? "" : oneChar;
            }
            while (oneChar != "\n");
            return thisPort;
        }
        #endregion

        /// <summary>
        /// Public function that provides the port server list of remote ports as an array of strings
        /// </summary>
        /// <returns>The remote port names as strings</returns>
        public string[] GetPortNames()
        {
            List<string> names = new List<string>();
            try
            {
                foreach (COMPort p in _portList)
                {
                    names.Add(p.ToString());
                }
                return names.ToArray();
            }
            catch (NullReferenceException)
            {
                return null;
            }
        }

        
        public void Disconnect()
        {
            Disconnect(null);
        }

        /// <summary>
        /// Disconnects the socket and attempts to clean up resources
        /// </summary>
        /// <param name="msg">Optional message if disconnect was due to an event</param>
        public void Disconnect(string msg)
        {
            try
            {
                // Shutdown and Disconnect failures are only logged, so cleanup below still runs.
                if (_socket.Connected)
                {
                    _socket.Shutdown(SocketShutdown.Both);
                    _socket.Disconnect(true);
                }
            }
            catch (Exception e)
            {
                _eventLog.Add(this, DateTime.Now.ToString("ss:fff ") + "IPPort.Disconnect: " + e.Message);
            }
            // Shutting the socket down makes ReceiverThread call Disconnect as well, so the two
            // calls take turns here; the later one finds _portList null.
            lock (_disconnectLock)
            try
            {
                // When _portList is null these lines throw first, so the null check below never
                // decides anything; the catch swallows it.
                _portList.PortAdded -= _portList_PortAdded;
                _portList.PortRemoved -= _portList_PortRemoved;
                if (_portList != null)
                {
                    foreach (COMPort p in _portList)
                    {
                        foreach (Detector d in p.detectorList)
                        {
                            d.RemoveEventHandler();
                        }
                        p.detectorList.Clear();
                    }
                }
                _portList.Clear();
                _portList = null;
            }
            catch (NullReferenceException)
            {
            }
            // ConnectionHalted is raised on every call, including a second Disconnect.
            if (ConnectionUpdate != null)
            {
                ConnectionUpdate(this, new ConnectionUpdateEvent(ConnectionUpdateEvent.ChangeEnum.connectionLost, msg));
            }
        }

        /// <summary>
        /// Attempt to connect to the IP endpoint that was set for this port
        /// </summary>
        /// <returns>True if successful</returns>
        public bool Connect()
        {
            bool result = false;
            try
            {
                // Connect only attempts when not already connected, and returns false both on
                // failure and when already connected; failure text goes into ErrorMsg.
                if (_socket != null && !_socket.Connected)
                {
                    _socket.Connect(_remoteIPEndPoint);
                    result = true;
                }
            }
            catch (Exception e1)
            {
                ErrorMsg = e1.Message;
            }
            return result;
        }


        internal bool QueryPortNames()
        {
            if (_socket.Connected)
            {
                byte[] queryMsg = ComposeQueryPortNamesMsg();
                SendMsg(queryMsg);
                return true;
            }
            return false;
        }
        public bool SendQueryChallange()
        {
            if (_socket.Connected)
            {
                // The challenge request is just the 4-byte command 1.
                SendMsg(BitConverter.GetBytes(1));
                return true;
            }
            return false;
        }
        private byte[] ComposeQueryPortNamesMsg()
        {
            // Query port names is just the 4-byte command 16.
            return BitConverter.GetBytes(16);
        }

        internal bool OpenRemotePort(string name)
        {
            if (_socket.Connected)
            {
                byte[] openPortMsg = ComposeOpenPortMsg(name);
                SendMsg(openPortMsg);
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method takes the remote port name as the given parameter and composes the "close port" command to be sent to the remote port server
        /// </summary>
        /// <param name="name">Name of the remote port</param>
        /// <returns>Byte array message for transmission</returns>
        private byte[] ComposeClosePortMsg(string name)
        {
            int index = 0;
            byte[] temp;
            // The length counts characters, matching ASCII's one byte per character.
            byte[] msg = new byte[4 + (name + "\n").Length];

            try
            {
                // Close-port command code is 80, followed by the name and a newline.
                temp = BitConverter.GetBytes(80);
                Buffer.BlockCopy(temp, 0, msg, 0, 4);
                index += 4;

                temp = Encoding.ASCII.GetBytes(name + "\n");
                Buffer.BlockCopy(temp, 0, msg, index, temp.Length);
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
            return msg;
        }
        /// <summary>
        /// This method is used to close a remote port
        /// </summary>
        /// <param name="name">Name of the remote port to be closed</param>
        /// <returns>True if send was successful</returns> 
        internal bool CloseRemotePort(string name)
        {
            if (_socket.Connected)
            {
                byte[] closePortMsg = ComposeClosePortMsg(name);
                SendMsg(closePortMsg);
                return true;
            }
            return false;
        }
        /// <summary>
        /// This message takes the remote port name as the given parameter and composes the "open port" command to be sent to the remote
        /// port server
        /// </summary>
        /// <param name="name">The name of the remote port - expects name of actual port and not "friendly" name</param>
        /// <returns>A message in byte format ready for transmission</returns>
        private byte[] ComposeOpenPortMsg(string name)
        {
            int index = 0;
            byte[] temp;
            byte[] msg = new byte[4 + (name + "\n").Length];

            try
            {
                // Open-port command code is 64, followed by the name and a newline.
                temp = BitConverter.GetBytes(64);
                Buffer.BlockCopy(temp, 0, msg, 0, 4);
                index += 4;

                temp = Encoding.ASCII.GetBytes(name + "\n");
                Buffer.BlockCopy(temp, 0, msg, index, temp.Length);
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
            return msg;
        }

        private void IPPort_RemotePortNamesReceived(object sender, string[] PortNames)
        {
            // The list is created only when empty, then names not yet present are appended, so
            // repeated lists never duplicate ports.
            if ((_portList == null) || (_portList.Count == 0))
            {
                if ((PortNames != null) && (PortNames.Length > 0))
                {
                    _portList = new PortList(PortNames, this);
                    _portList.PortAdded += new PortList.PortAddedDelegate(_portList_PortAdded);
                    _portList.PortRemoved += new PortList.PortRemovedDelegate(_portList_PortRemoved);
                }
            }
            if ((PortNames != null) && (PortNames.Length > 0))
            {
                foreach (string s in PortNames)
                {
                    if (_portList.GetPort(s) == null)
                    {
                        _portList.AddLast(new COMPort(s, this));
                    }
                }
            }
        }

        private void _portList_PortRemoved(object sender, COMPort port)
        {
        }

        private void _portList_PortAdded(object sender, COMPort port)
        {
        }

        /// <summary>
        /// overriden tostring to give host name and ip number
        /// </summary>
        /// <returns>String representatio of the endpoint</returns>
        public override string ToString()
        {
            try
            {
                // A reverse DNS lookup makes this a blocking call; a failure falls back to the
                // bare address.
                IPHostEntry Host = Dns.GetHostEntry(_remoteIPEndPoint.Address);
                string hostname = Host.HostName + "(" + _remoteIPEndPoint.Address.ToString() + ")";
                return hostname;
            }
            catch (SocketException)
            {
                return "No name found (" + _remoteIPEndPoint.Address.ToString() + ")";
            }
            catch (NullReferenceException)
            {
                return "No IP Address";
            }
        }
    }
}
