using System.Text;

namespace IxviRen
{
    /// <summary>
    /// Feeds raw bytes into a packet assembler and reports each of its results as a byte array to
    /// the subscriber.
    /// </summary>
    public class TestInterface
    {
        public delegate void responseDelegate(byte[] response);

        public event responseDelegate packetComplete;
        public event responseDelegate packetcorrupt;
        public event responseDelegate checksumError;

        private NetworkLayerPacketAssembler _assembler;

        public TestInterface()
        {
            _assembler = new NetworkLayerPacketAssembler();
            _assembler.ChecksumError += new NetworkLayerPacketAssembler.ChecksumErrorDelegate(_assembler_ChecksumError);
            _assembler.MessageComplete += new NetworkLayerPacketAssembler.MessageCompleteDelegate(_assembler_MessageComplete);
            _assembler.PacketCorrupt += new NetworkLayerPacketAssembler.PacketCorruptDelegate(_assembler_PacketCorrupt);
        }

        private void _assembler_PacketCorrupt(object sender, string description)
        {
            if (packetcorrupt != null)
            {
                // The text of the corruption is passed as ASCII bytes so all three events share
                // one delegate type.
                packetcorrupt(Encoding.ASCII.GetBytes(description));
            }
        }

        private void _assembler_MessageComplete(object sender, Protocol.MessageType msgType)
        {
            NetworkLayerPacketAssembler assembler = sender as NetworkLayerPacketAssembler;
            if (packetComplete != null)
            {
                // Passes a copy, so the subscriber can keep it even after the assembler reuses its
                // buffer.
                packetComplete(assembler.CopyOfMessage);
            }
        }

        private void _assembler_ChecksumError(object sender)
        {
            if (checksumError != null)
            {
                checksumError(Encoding.ASCII.GetBytes("checksum error"));
            }
        }

        /// <summary>
        /// Bytes may arrive in pieces; events fire only once the assembler has a complete or bad
        /// packet.
        /// </summary>
        public void request(byte[] b)
        {
            _assembler.AddBytes(b, 0, b.Length);
        }
    }
}
