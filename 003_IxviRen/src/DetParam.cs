using System;
using System.Drawing;
using System.Collections.Generic;


namespace IxviRen
{
    /// <summary>
    /// Describes a parameter taken from a parameter list structure
    /// </summary>
    [Serializable()]
    public class DetParam
    {
        /// <summary>
        /// Held so bit-type descriptors can register themselves in their source parameter's
        /// destination list during decoding.
        /// </summary>
        private IniFile _iniFile; //reference to the Inifile
        private byte _pageNr;
        private byte _paramNr;
        private ushort _paramID;
        /// <summary>
        /// Bit layout as read by the getters: bits 0-3 type index, bit 4 on graph, bit 5 editable,
        /// bits 6-7 float factor, bit 8 scaled, bits 9-13 unit index, bit 14 volatile, bit 15
        /// inverted.
        /// </summary>
        private ushort _dataType; //dataType includes Units and interface information
        private byte _permissions;
        //PAram has scale == true
        private ushort _scaleMulti;
        private ushort _scaleDiv;
        private short _scaleOffset;

        /// <summary>
        /// Min, max and default are kept as the raw unsigned bit pattern; RangeWithinLimits casts
        /// them back to the parameter's own width and sign before comparing.
        /// </summary>
        private uint _minValue;
        private uint _maxValue;
        private uint _defaultValue;

        //params with ((_dataTyoe & 15) == 6) == true have bit location info.
        private ushort _bitSourceID;
        private byte _bitPosition;
        private int _arrayLength;
        private List<ushort> _bitDest;

        //param is on graph
        private byte _graphAttribute;
        private ushort _graphPos;
        private ushort _graphScale;

        //param with ((_dataType & 32) == 32 have edit-interface info
        private ushort _editIFID;
        private byte _editIFType;
        private uint _editIFValue;

        private string _paramName;
        private string[] _enumNames;
        private byte _nameLength;

        private int _row;


        //list of units and their LinkBus coded IDs
        private string[] _units = { " ", "km/h", "V","mV","%","m","Hz","kHz","s","ms","°C",
                                     "hh:mm:ss","pF","nF","mF","Num", "ascii", "#", "µs", "A", "mA", "µA"};
        //types converted
        private string[] type = {"uchar", "char", "ushort", "short", "ulong", "long", "bit", "uchar[]"};

        /// <summary>
        /// IniFiles are tied to specific products
        /// </summary>
        public IniFile IniFile { get { return _iniFile; } }

        /// <summary>
        /// Every Parameter Descriptor can set its name, 
        /// which then can be accessed with param.ToString()
        /// </summary>
        internal string ParamName{ set { if((value != null) && (value != String.Empty)) _paramName = value; } }

        /// <summary>
        /// array holding strings for enum valued parameters
        /// </summary>
        internal string[] EnumStringArray { set { if ((value != null) && (value.Length != 0)) _enumNames = value; } }

        /// <summary>
        /// returns the bitfield ID of this parameter. Only valid if isbit() == true
        /// </summary>
        public ushort bitSourceID { get { return _bitSourceID; } }

        /// <summary>
        /// returns the bitfield position of this parameter. Only valid if isbit() == true
        /// </summary>
        public byte bitPosition { get { return _bitPosition; } }

        /// <summary>
        /// Filled only on a bit-field source parameter, by the bit parameters that point at it;
        /// null until the first one is decoded.
        /// </summary>
        public List<ushort> bitDestinationList { get{return _bitDest;} }

        /// <summary>
        /// returns the page number of this parameter.
        /// </summary>
        public byte pageNr { get { return _pageNr; } }

        /// <summary>
        /// returns the param number on the page of this parameter
        /// </summary>
        public byte paramNr { get { return _paramNr; } }

        /// <summary>
        /// returns the param ID of this parameter
        /// </summary>
        public ushort paramID { get { return _paramID; } }

        /// <summary>
        /// overwrite the default implementation
        /// </summary>
        /// <returns>name of the parameter</returns>
        public override string ToString()
        {
            return _paramName;
        }



        /// <summary>
        /// helper array, typesize in bytes
        /// </summary>
        private int[] _typeSize = { 1, 1, 2, 2, 4, 4, 2 }; // bit is 2 byte!!!
        /// <summary>
        /// helper array, signed is true
        /// </summary>
        private bool[] _signed = { false, true, false, true, false, true, false };
        /// <summary>
        /// helper array, types have their own .net type
        /// </summary>
        private Type[] _paramtype = { typeof(byte), typeof(char), typeof(ushort), typeof(short), typeof(ulong), typeof(long), typeof(bool), typeof(byte[]) };


        /// <summary>
        /// this returns the plain index of the type and units specified in the datatype field
        /// </summary>
        public int dataTypeIndex
        {
            // Only the low four bits select the type, so index values 8 to 15 fall outside the
            // lookup tables and the getters below return null or 0 for them.
            get { return (_dataType & 15); }
        }

        /// <summary>
        /// returns the .net type
        /// </summary>
        public Type dataType
        {
            // Index 4 and 5 map to 64-bit .NET types although the wire size is 4 bytes;
            // RangeWithinLimits relies on this mapping to pick the 32-bit comparison.
            get { return (dataTypeIndex < _paramtype.Length) ? _paramtype[dataTypeIndex] : null; }
        }

        /// <summary>
        /// returns the size of the datatype in bytes
        /// </summary>
        public int dataTypeSize
        {
            get
            {
                // For arrays the size is the length read from the info block, not a table entry,
                // since index 7 has no entry in _typeSize.
                if (isArray)
                    return _arrayLength;
                else
                    return (dataTypeIndex < _typeSize.Length) ? _typeSize[dataTypeIndex] : 0;
            }
        }

        /// <summary>
        /// returns a pointer to the unit string. See the _units array.
        /// </summary>
        public string paramUnits
        {
            get
            {
                // Five bits allow 32 unit codes, but only the first entries are named; an unknown
                // code falls back to the blank unit rather than throwing.
                int unitIndex = _dataType >> 9 & 0x1F;
                return (unitIndex < _units.Length) ? _units[unitIndex] : _units[0];
            }
        }

        /// <summary>
        /// returns true if the type of this parameter is bit
        /// </summary>
        public bool isBit
        {
            get { return (_dataType & 15) == 6; }
        }
        /// <summary>
        /// returns true if this parameter is an array type
        /// </summary>
        public bool isArray
        {
            get { return (_dataType & 15) == 7; }
        }

        /// <summary>
        /// returns the sign
        /// </summary>
        public bool isSigned
        {
            get { return (dataTypeIndex < _signed.Length) && _signed[dataTypeIndex]; }
        }


        /// <summary>
        /// the parameters value should be inverted.
        /// for example: the distance sensor reports inverted distances, 1000/x
        /// </summary>
        public bool isInverted
        {
            get { return (_dataType & 0x8000) == 0x8000; }
        }

        /// <summary>
        /// volatile params have a changing value, so they have to be read
        /// as often as possible. some params are generated by the device depending
        /// on several non-volatile parameters, like durations. so they only have to be 
        /// read when something changes.
        /// </summary>
        public bool isVolatile
        {
            get { return (_dataType & 0x4000) == 0x4000; }
        }

        /// <summary>
        /// parameter has scale multiplier/divisor and offset 
        /// </summary>
        public bool paramHasScale
        {
            get { return (_dataType & 0x0100) == 0x0100; }
        }

        /// <summary>
        /// parameter has scale multiplier/divisor and offset 
        /// </summary>
        public long scaleMultiplier
        {
            get { return _scaleMulti; }
        }

        /// <summary>
        /// parameter has scale multiplier/divisor and offset 
        /// </summary>
        public long scaleDivisor
        {
            get { return _scaleDiv; }
        }

        /// <summary>
        /// parameter has scale multiplier/divisor and offset 
        /// </summary>
        public long scaleOffset
        {
            get { return _scaleOffset; }
        }

        /// <summary>
        /// get the float display factor
        /// </summary>
        private int[] _floatFactor = { 1, 10, 100, 1000 };
        /// <summary>
        /// returns a divisor for correct display of floats only.
        /// </summary>
        public int floatFactor
        {
            // Two bits give 0..3, always within the four-entry table. Example: bits 6-7 = 2 gives
            // a factor of 100 and format "F2".
            get { return _floatFactor[(_dataType & 0xC0) >> 6]; }
        }

        private string[] _floatFactorFormat = {"F0", "F1", "F2", "F3"};
        /// <summary>
        /// returns a formatstring for display of floats
        /// </summary>
        public string floatFactorFormat
        {
            get { return _floatFactorFormat[(_dataType & 0xC0) >> 6]; }
        }


        /// <summary>
        /// customer read
        /// </summary>
        public bool AccessCustomerR
        {
            get { return ((_permissions & 0x2) == 0x2); }
        }
        /// <summary>
        /// customer write
        /// </summary>
        public bool AccessCustomerW
        {
            get { return ((_permissions & 0x1) == 0x1); }
        }
        /// <summary>
        /// tech read
        /// </summary>
        public bool AccessTechR
        {
            get { return ((_permissions & 0x8) == 0x8); }
        }
        /// <summary>
        /// tech write
        /// </summary>
        public bool AccessTechW
        {
            get { return ((_permissions & 0x4) == 0x4); }
        }
        /// <summary>
        /// dev read
        /// </summary>
        public bool AccessDevR
        {
            get { return ((_permissions & 0x20) == 0x20); }
        }
        /// <summary>
        /// dev write
        /// </summary>
        public bool AccessDevW
        {
            get { return ((_permissions & 0x10) == 0x10); }
        }

        /// <summary>
        /// returns param permissions. bit 7.6 reserved, bit 5 is ReadDev, bit 4 is WriteDev, bit3 is ReadTech, bit2 is WriteTech
        /// bit 1 is ReadCustomer, bit 0 is WriteCustomer
        /// </summary>
        public int Permission
        {
            get { return _permissions; }
        }

        /// <summary>
        /// returns true if the parameter should be displayed on the graph window
        /// </summary>
        public bool paramIsOnGraph
        {
            get { return ((_dataType & 0x0010) == 0x0010); }
        }

        /// <summary>
        /// helper array, converts the graph attribute to color
        /// </summary>
        private Color[] _color = { Color.White, Color.Yellow, Color.Orange, Color.Red, Color.FromArgb(255,155,130), Color.DarkRed,
                                    Color.Purple, Color.Pink, Color.Blue, Color.LightBlue, Color.DarkBlue,
                                    Color.Gray, Color.DarkGray, Color.Green, Color.LightGreen, Color.DarkGreen};
        /// <summary>
        /// returns the default color of this graph parameter. See _color.
        /// </summary>
        public Color paramColor
        {
            // Low nibble is the color index (0..15, always in range of the 16 colors); bits 4 and
            // 5 are the bold and show-name flags.
            get { return _color[_graphAttribute & 0x0F]; }
        }

        /// <summary>
        /// returns graph display attributes of this parameter.
        /// </summary>
        public bool graphShowBold
        {
            get { return ((_graphAttribute & 0x10) == 0x10); }
        }

        /// <summary>
        /// returns graph display attributes of this parameter.
        /// </summary>
        public bool graphShowName
        {
            get { return ((_graphAttribute & 0x20) == 0x20); }
        }

        /// <summary>
        /// returns graph display attributes of this parameter.
        /// </summary>
        public int graphPos
        {
            get { return _graphPos; }
        }

        /// <summary>
        /// returns graph display attributes of this parameter.
        /// </summary>
        public int graphScale
        {
            get { return _graphScale; }
        }

        /// <summary>
        /// returns the highest possible value of this parameter
        /// </summary>
        public uint maxValue
        {
            get { return _maxValue; }
        }

        /// <summary>
        /// returns the lowest possible value of this parameter
        /// </summary>
        public uint minValue
        {
            get { return _minValue; }
        }


        /// <summary>
        /// returns true, if this parameter has an edit-interface
        /// </summary>
        public bool paramIsEditable
        {
            get { return ((_dataType & 0x0020) == 0x0020); }
        }

        /// <summary>
        /// returns the size in bytes of the edit-interface value, looked up by the interface type
        /// </summary>
        public int editIfType
        {
            // Reuses the type-size table, so interface type 2 gives a 2-byte value and an unknown
            // type gives 0 bytes read.
            get { return (_editIFType < _typeSize.Length) ? _typeSize[_editIFType] : 0; }
        }

        /// <summary>
        /// returns the interface value: 0= update fast, 1= update on scroll end
        /// </summary>
        public uint editIfValue
        {
            get { return _editIFValue; }
        }

        


        public int Row
        {
            get{return _row;}
            set{_row = value;}
        }

        /// <summary>
        /// constructor, pass inifile instance
        /// </summary>
        /// <param name="inifile">pointer to inifile class</param>
        public DetParam(IniFile inifile)
        {
            _iniFile = inifile;
        }

        /// <summary>
        /// decodes the binary param info block and fills in this parameter descriptor
        /// </summary>
        /// <param name="rawData">binary param info block</param>
        /// <param name="det">the Detector class instance. need it to extract strings, due to UTF8 conversion</param>
        public void DecodeParamInfo(byte[] rawData, Detector det)
        {
            // Fields are read in this fixed order and each optional block only when its dataType
            // flag is set; reordering the blocks shifts every later field.
            int offset = 4; //skip command, length

            _pageNr = (byte)ExtractValue(rawData, ref offset, 1);
            _paramNr = (byte)ExtractValue(rawData, ref offset, 1);

            _paramID = (UInt16)ExtractValue(rawData, ref offset, 2);
            _dataType = (UInt16)ExtractValue(rawData, ref offset, 2);
            _permissions = (byte)ExtractValue(rawData, ref offset, 1);
            _nameLength = (byte)ExtractValue(rawData, ref offset, 1);

            //there is scaling info
            if (paramHasScale)
            {
                _scaleMulti = Convert.ToUInt16(ExtractValue(rawData, ref offset, 2));
                _scaleDiv = Convert.ToUInt16(ExtractValue(rawData, ref offset, 2));
                // A zero divisor is forced to 1 so scaling never divides by zero.
                if (_scaleDiv == 0)
                    _scaleDiv = 1;
                _scaleOffset = (Int16)ExtractValue(rawData, ref offset, 2);
            }

            //extract bitinfo. short = srcID, byte = pos
            if (isBit)
            {
                _bitSourceID = Convert.ToUInt16(ExtractValue(rawData, ref offset, 2));
                _bitPosition = (byte)ExtractValue(rawData, ref offset, 1);
                //add destination params to list in the source param
                if (_iniFile.GetParamByID(_bitSourceID)._bitDest == null)
                    _iniFile.GetParamByID(_bitSourceID)._bitDest = new List<ushort>();
                _iniFile.GetParamByID(_bitSourceID)._bitDest.Add(paramID);
                //set fixed min/max
                _minValue = 0;
                _maxValue = 1;
            }
            else
            {
                if (isArray)
                {
                    // Array length is a single byte, so arrays hold at most 255 bytes.
                    _arrayLength = Convert.ToInt32(ExtractValue(rawData, ref offset, 1));
                    //set fixed min/max
                    _minValue = 0;
                    _maxValue = 1;
                    _defaultValue = 1;
                }
                else //extract normal min/max
                {
                    // Each limit uses the type's own width, e.g. 2 bytes for a ushort and 4 for a
                    // long.
                    _minValue = ExtractValue(rawData, ref offset, dataTypeSize);
                    _maxValue = ExtractValue(rawData, ref offset, dataTypeSize);
                    _defaultValue = ExtractValue(rawData, ref offset, dataTypeSize);
                }
            }


            //param on graph?
            if (paramIsOnGraph)
            {
                _graphAttribute = (byte)ExtractValue(rawData, ref offset, 1);
                _graphPos = Convert.ToUInt16(ExtractValue(rawData, ref offset, 2));
                _graphScale =  Convert.ToUInt16(ExtractValue(rawData, ref offset, 2));
            }

            //param has EditInterface
            if (paramIsEditable)
            {
                _editIFID = Convert.ToUInt16(ExtractValue(rawData, ref offset, 2));
                _editIFType = (byte)ExtractValue(rawData, ref offset, 1);
                // Width of the interface value depends on the interface type just read, so
                // _editIFType must be decoded first.
                _editIFValue = ExtractValue(rawData, ref offset, editIfType);
            }

            //extract name
            if (_nameLength > rawData.Length - offset)
                throw new ArgumentException("param info block too short");
            _paramName = det.ExtractString(rawData, offset, _nameLength);
            offset += _nameLength;

        }

        /// <summary>
        /// Reads a big-endian unsigned value of 1, 2 or 4 bytes and advances offset. Example: bytes
        /// 0x01 0x2C with size 2 give 300. Any other size reads nothing and returns 0.
        /// </summary>
        private uint ExtractValue(byte[] msg, ref int offset, int size)
        {
            UInt32 value = 0;
            // Bounds are checked only for supported sizes; other sizes leave offset untouched.
            if ((size == 1 || size == 2 || size == 4) && (offset < 0 || size > msg.Length - offset))
                throw new ArgumentException("param info block too short");
            if (size == 1)
                value = msg[offset++];
            else
            {
                if (size == 2)
                    value = (UInt32)((msg[offset++] * 256) + msg[offset++]);
                else
                {
                    if (size == 4)
                        value = (UInt32)((msg[offset++] * (256 * 256 * 256)) + (msg[offset++] * (256 * 256)) + (msg[offset++] * 256) + msg[offset++]);
                }
            }
            return value;
        }

        /// <summary>
        /// Reads one value in this parameter's wire format and advances offset by the bytes
        /// consumed. Bit parameters consume nothing; they are taken from the source parameter's
        /// current raw value.
        /// </summary>
        public object ExtractValueFromMsg(byte[] msg, ref int offset, Detector det)
        {
            object val;

            switch (dataTypeIndex)
            {
                case 0://uint8
                    val = msg[offset++];
                    break;
                case 1://int8
                    val = (sbyte)msg[offset++];
                    break;
                case 2://uint16
                    val = (UInt16)((msg[offset++] << 8) + msg[offset++]);
                    break;
                case 3://int16
                    // Casting the 16-bit sum to Int16 restores the sign, e.g. 0xFF 0xFE gives -2.
                    val = (Int16)((msg[offset++] << 8) + msg[offset++]);
                    break;
                case 4://uint32
                    val = (UInt32)((msg[offset++] << 24) + (msg[offset++] << 16) + (msg[offset++] << 8) + msg[offset++]);
                    break;
                case 5://int32
                    val = (msg[offset++] << 24) + (msg[offset++] << 16) + (msg[offset++] << 8) + msg[offset++];
                    break;
                case 6://bit
                    long b = (long)det.DetParamValues[_bitSourceID].RawValue;
                    // The bit position is used as a shift count into the source value.
                    val = (((b >> _bitPosition) & 1) != 0) ? 1 : 0;
                    break;
                case 7://array
                    if (offset < 0 || _arrayLength > msg.Length - offset)
                        throw new ArgumentException("message too short for array parameter");
                    byte[] byteArray = new byte[_arrayLength];
                    System.Buffer.BlockCopy(msg, offset, byteArray, 0, _arrayLength);
                    offset += _arrayLength;
                    val = byteArray;
                    break;
                default:
                    val = null;
                    break;
            }
            return val;
        }

        /// <summary>
        /// Compares the value against min/max after casting both to the parameter's own width and
        /// sign. Values that do not fit the type raise OverflowException and count as out of range.
        /// </summary>
        public bool RangeWithinLimits(object value)
        {
            bool ok = false;
            try
            {
                if (isBit)
                {
                    return true;
                }
                else
                    if (dataType == typeof(Byte))
                    {
                        Byte min = (byte)_minValue;
                        Byte max = (byte)_maxValue;
                        Byte val = Convert.ToByte(value);
                        ok = ((min <= val) && (val <= max));
                    }
                    else
                        if (dataType == typeof(Char))
                        {
                            // The stored pattern is reinterpreted as signed, so a raw max of 0xFF
                            // becomes -1.
                            SByte min = (sbyte)_minValue;
                            SByte max = (sbyte)_maxValue;
                            SByte val = Convert.ToSByte(value);
                            ok = ((min <= val) && (val <= max));
                        }
                        else
                            if (dataType == typeof(UInt16))
                            {
                                UInt16 min = (ushort)_minValue;
                                UInt16 max = (ushort)_maxValue;
                                UInt16 val = Convert.ToUInt16(value);
                                ok = ((min <= val) && (val <= max));
                            }
                            else
                                if (dataType == typeof(Int16))
                                {
                                    Int16 min = (short)_minValue;
                                    Int16 max = (short)_maxValue;
                                    Int16 val = Convert.ToInt16(value);
                                    ok = ((min <= val) && (val <= max));
                                }
                                else
                                    if (dataType == typeof(UInt64))
                                    {
                                        UInt32 min = _minValue;
                                        UInt32 max = _maxValue;
                                        UInt32 val = Convert.ToUInt32(value);
                                        ok = ((min <= val) && (val <= max));
                                    }
                                    else
                                        if (dataType == typeof(Int64))
                                        {
                                            Int32 min = (Int32)_minValue;
                                            Int32 max = (Int32)_maxValue;
                                            Int32 val = Convert.ToInt32(value);
                                            ok = ((min <= val) && (val <= max));
                                        }
                                        else
                                            if (isArray)
                                            {
                                                ok = true;
                                            }
                                            else
                                                ok = false;
            }
            catch (OverflowException)
            {
                ok = false;
            }
            return ok;
        }
    }
}
