using System;

namespace IxviRen
{
	/// <summary>
	/// Class that is used for event parameters in COM port events
	/// </summary>
	public class COMPortEventArgs : EventArgs
	{
		// a few private variables that keep everything together
		private byte[]			_rawMessage = null;
		private MessageType		_msgtype;
		private byte			_address = 0;
		private Detector		_det = null;
		private TaskType		_lastTask;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="msgType">
		/// MessageType.
		/// </param>
		/// <param name="msg">
		/// Byte array containing the response & info about messagetype.
		/// </param>
		public COMPortEventArgs(MessageType msgType, byte[] msg) : this (msgType)
		{
			if (msg != null)
			{
				// Takes a private copy so that later changes to the caller's buffer do not alter
				// this event's message.
				_rawMessage = new byte[msg.Length];
				Buffer.BlockCopy(msg, 0, _rawMessage, 0, msg.Length);
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="msgType">
		/// MessageType
		/// </param>
		/// <param name="det">
		/// Detector
		/// </param>
		public COMPortEventArgs (MessageType msgType, Detector det) : this(msgType)
		{
			_det = det;
			// Without a detector the address keeps its default of 0.
			if (det != null)
				_address = det.IDOfDetector;

		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="msgType">
		/// MessageType
		/// </param>
		/// <param name="det">
		/// Detector
		/// </param>
		/// <param name="msg">
		/// Byte array containing the response & info about messagetype.
		/// </param>
		public COMPortEventArgs(MessageType msgType, Detector det, byte[] msg): this (msgType, det)
		{
			// Runs after the chained constructor has already set the detector and address. A null
			// message leaves RawMessage null.
			if (msg != null)
			{
				_rawMessage = new byte[msg.Length];
				// copy the contents
				System.Buffer.BlockCopy(msg, 0, _rawMessage, 0, msg.Length);
			}
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="msgType">
		/// MessageType
		/// </param>
		public COMPortEventArgs(MessageType msgType)
		{
			// Every other constructor chains here, so the message type is always set.
			_msgtype = msgType;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="msgType">
		/// MessageType
		/// </param>
		/// <param name="det">
		/// Detector
		/// </param>
		/// <param name="lastTask">
		/// TaskType
		/// </param>
		public COMPortEventArgs (MessageType msgType, Detector det, TaskType lastTask) : this (msgType, det)
		{
			// The other constructors leave LastTask at the enum's default value.
			_lastTask = lastTask;
		}

		/// <summary>
		/// The detector
		/// </summary>
		public Detector Detector
		{
			get {return _det;}
			// A null assignment is ignored, so the current detector is kept.
			set { if (value != null) _det = value;}
		}

		/// <summary>
		/// This property holds the address as contained in the message
		/// </summary>
		public byte Address
		{
			get { return _address;}
		}

		/// <summary>
		/// This property holds a reference to the raw message received
		/// </summary>
		public byte[] RawMessage
		{
			get {return _rawMessage;}
			// Copies into the existing buffer up to the shorter of the two lengths and never
			// resizes it; when no message is held, a buffer of the value's length is created first.
			// For example, a 10-byte value over a 6-byte message copies 6 bytes, and a
			// 4-byte value overwrites only the first 4.
			set { if (_rawMessage == null) _rawMessage = new byte[value.Length]; System.Buffer.BlockCopy(value, 0, _rawMessage, 0, value.Length < _rawMessage.Length ? value.Length : _rawMessage.Length);}
		}

		/// <summary>
		/// This properties holds the last issued HardwareTask
		/// </summary>
		public TaskType LastTask
		{
			get {return _lastTask;}
		}

		/// <summary>
		/// This property holds the type of the message
		/// </summary>
		public MessageType MsgType
		{
			get {return _msgtype;}
		}
	}
}
