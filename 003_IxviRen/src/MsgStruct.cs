namespace IxviRen
{
    /// <summary>
    /// Byte offsets inside each frame format. Several names share one offset on purpose, for
    /// example the control byte and the checksum start at 4 in long packets.
    /// </summary>
    public static class MsgStruct
	{
    	public enum TLSShortPacket : byte
    	{
        	ctrlByte = 0x01,
        	address = 0x02,
        	chksumIndex = 0x03,
			
				//
				// this will define the start and the end of the checksum...
				//
			checksumBegin = 0x01,
			checksumEnd   = 0x02,
			actualLength  = 0x05
    	} ;

	    public enum TLSLongPacket : byte
	    {
	    	// length & header
	      	///////////////////////
	        length =  0x01,
		    length2 =  0x02,
		    header2 =  0x03,
		
		    // checksum
		    /////////////////////
		    headersize =  0x04,
		    ctrlByte =  0x04,
		    checksumBegin =  0x04,
		    checksumLocation =  0x04,
		
		    // msg-body 
		    //////////////////////
		    address =  0x05,
		    statusByte = 0x06,
		    dataoffset =  0x06,	 
		    overhead =  0x06,	
		    
		    /// <summary>
		    /// This member is a frame byte value, not an offset: the long frame ends with 0x16.
		    /// </summary>
		    endByte = 0x16,
		    endByteIndex = 0x05
	    } ;


	    // The old Format
	    public enum OLDMsgStruct : byte
	    {
	    	address =  0x01,
	    	command =  0x02,
	    	length =  0x03,
	    	dataBegin =  0x04,
	    	overhead =  0x05
	    } ;

	    // NDK
	    public enum RENVINEXMsgStruct : byte
	    {
	    	address =  0x01,
	    	checksumBegin =  0x01,
	    	command =  0x02,
	    	length =  0x03,
	    	cheksumEnd =  0x03,
	
		    dataBegin =  0x04,
		    overhead =  0x05,
		    checksumLocation =  0x04
	    } ;
	}
}
