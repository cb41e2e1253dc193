/*
 * Listens to a COM port passively and turns its raw bytes into detector events. The port is set to
 * raw sniffing, and every chunk it delivers goes into one NetworkLayerPacketAssembler. Each
 * complete TLS frame is decoded. A detector ID seen for the first time raises NewDetectorFound
 * once. Detector data goes out as NewTLSData unless its ID is masked, and outstation frames go out
 * as NewMsgFromPrimary with the raw bytes. The assembler is reset after every completed message or
 * checksum error. Dispose unhooks the handlers.
 */
using System;
using System.Collections.Generic;

namespace IxviRen
{
    public class PassiveLogger
    {
        private COMPort _port;
        private TLSDataDecoder _decoder;
        private NetworkLayerPacketAssembler _packetAssembler;
        /// <summary>
        /// IDs already announced, so NewDetectorFound fires at most once per ID for the lifetime of
        /// this list.
        /// </summary>
        private List<uint> _detectorIDList;
        /// <summary>
        /// Masked IDs only suppress NewTLSData; discovery and primary messages still go through.
        /// </summary>
        private List<uint> _IDsOfMaskedDetectorsList;

        public delegate void NewDetectorFoundDelegate(object sender, Detector det);
        public event NewDetectorFoundDelegate NewDetectorFound;

        public delegate void NewTLSDataEventHandler(object sender, TLSDataDecoded tdd);
        public event NewTLSDataEventHandler NewTLSData;

        public delegate void NewMsgFromPrimaryDelegate(object sender, byte[] rawData, byte ID);
        public event NewMsgFromPrimaryDelegate NewMsgFromPrimary;

        public delegate void E5MessageEventDelegate(object sender);
        public event E5MessageEventDelegate E5MessageEvent;

        public COMPort port { get { return _port; } }

        public PassiveLogger(COMPort p)
        {
            _port = p;
            Initialize();
        }

        private void Initialize()
        {
            _detectorIDList = new List<uint>();
            _IDsOfMaskedDetectorsList = new List<uint>();
            // Put into raw-sniffing mode before subscribing to RawMessageArrived in
            // AttachToHandlers.
            _port.rawSniffer = true;
            _packetAssembler = new NetworkLayerPacketAssembler();
            AttachToHandlers();
            _decoder = new TLSDataDecoder(null, null);
        }

        private void _packetAssembler_MessageComplete(object sender, Protocol.MessageType msgType)
        {
            TLSDataDecoded latestDecode;
            
            NetworkLayerPacketAssembler ownr = sender as NetworkLayerPacketAssembler;
            // RENVINEX frames are not decoded here, but they still reach the reset at the end.
            if (msgType == Protocol.MessageType.TLSLongFrame || msgType == Protocol.MessageType.TLSShortFrame || msgType == Protocol.MessageType.TLSSingleByte)
            {
                // Read during the event, while the assembler still holds the finished frame.
                byte[] rawdata = _packetAssembler.CopyOfMessage;
                latestDecode = _decoder.DecodeTLSTrafficData(rawdata);
                // An ID of 0 is never added or announced.
                if (!_detectorIDList.Contains(latestDecode.ID) && latestDecode.ID != 0)
                {
                    _detectorIDList.Add(latestDecode.ID);
                    if (NewDetectorFound != null)
                       NewDetectorFound(this, new Detector(latestDecode.ID));
                   
                }
                if (latestDecode.origin == TLSDataDecoded.Origin.Detector && NewTLSData != null && _IDsOfMaskedDetectorsList.IndexOf(latestDecode.ID) == -1)
                    NewTLSData(this, latestDecode);

                // Outstation frames are forwarded with the raw bytes and are not filtered by the
                // mask list.
                if (latestDecode.origin == TLSDataDecoded.Origin.Outstation && NewMsgFromPrimary != null)
                    NewMsgFromPrimary(this, rawdata, latestDecode.ID);

                if (latestDecode.content == TLSDataDecoded.typeOfMessage.E5 && E5MessageEvent != null)
                    E5MessageEvent(this);
  
            }
            // Clears the frame once it has been handled; unread bytes are saved inside the
            // assembler by the reset.
            ownr.ResetAssembler();
        }

        public void AddDetIDToMask(int detID)
        {
            // The int is cast to uint, so -1 is stored as 4294967295; repeated adds of the same ID
            // keep one entry.
            if (_IDsOfMaskedDetectorsList.IndexOf((uint)detID) == -1)
                _IDsOfMaskedDetectorsList.Add((uint)detID);
        }

        public void RemoveDetIDFromMaskList(int detID)
        {
            // Removes the one matching entry if present; an ID that is not masked is ignored.
            int index = _IDsOfMaskedDetectorsList.IndexOf((uint)detID);
            if (index != -1)
                _IDsOfMaskedDetectorsList.RemoveAt(index);

        }

        private void _packetAssembler_ChecksumError(object sender)
        {
            NetworkLayerPacketAssembler ownr = sender as NetworkLayerPacketAssembler;
            // A checksum error discards the partial frame rather than waiting for its end.
            ownr.ResetAssembler();
        }

        void _port_RawMessageArrived(object sender, byte[] msg)
        {
            // Each chunk from the port is fed whole; frames may span chunks because the assembler
            // keeps its position between calls.
            _packetAssembler.AddBytes(msg, 0, msg.Length);
        }


        private void AttachToHandlers()
        {
            _port.RawMessageArrived += new COMPort.RawMessageArrivedDelegate(_port_RawMessageArrived);
            _packetAssembler.ChecksumError += new NetworkLayerPacketAssembler.ChecksumErrorDelegate(_packetAssembler_ChecksumError);
            _packetAssembler.MessageComplete += new NetworkLayerPacketAssembler.MessageCompleteDelegate(_packetAssembler_MessageComplete);

        }

        private void DetachFromHandlers()
        {
            // Subtracting a new delegate for the same method and target removes the earlier
            // subscription.
            if (_port != null)
                _port.RawMessageArrived -= new COMPort.RawMessageArrivedDelegate(_port_RawMessageArrived);

            if (_packetAssembler != null)
            {
                _packetAssembler.ChecksumError -= new NetworkLayerPacketAssembler.ChecksumErrorDelegate(_packetAssembler_ChecksumError);
                _packetAssembler.MessageComplete -= new NetworkLayerPacketAssembler.MessageCompleteDelegate(_packetAssembler_MessageComplete);
            }
        }

        public void Dispose()
        {
            // Unsubscribing first stops any further events reaching this object; the mask list is
            // kept, only the detector ID list is dropped.
            DetachFromHandlers();
            
            if (_detectorIDList != null && _detectorIDList.Count > 0)
                    _detectorIDList.Clear();
            if (_detectorIDList != null)
                _detectorIDList = null;
           
        }

    }
}
