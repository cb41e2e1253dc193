using System;
using System.Collections;
using System.Collections.Generic;
using IxviRen;


namespace IxviRen
{
    /// <summary>
    /// Holds one parameter page of a detector: the raw bytes last received, and per parameter its
    /// unique ID, byte offset, size and type index, all resolved from the IniFile.
    /// </summary>
    public class DetParamValuePage : IEnumerable
    {
        private int _pageNr;                       // Page Number

        private Detector _det;                   // Detector on which  

        /// <summary>
        /// A default value (Ticks == 0) marks a page that has never been updated, and NeedsUpdate
        /// relies on it.
        /// </summary>
        private DateTime _lastUpdate;            // time stamp for last page update, current time if this is a message to the boothandler
                                                 // this is used to check if the date needs to be updated. Pages are only updated of necessary
                                                 // no need to get all the data on each iteration

        private TimeSpan _timeSpan;              // timespan since last update

        private bool _structureInfoAvailable;

        private bool _bitValuePage;

        private List<DetParamValue> _paramValue;

        /// <summary>
        /// These four arrays run in parallel: index i in each describes the same parameter, in page
        /// order.
        /// </summary>
        private int[] _uniqueIDArray;            // [num of params on page]

        private int[] _offsetArray;              // [num of params on page]

        private int[] _sizeArray;                // [num of params on page]

        private int[] _typeIndexArray;           // [num of params on page]

        private IniFile _inifile;                // the underlying IniFile of the Detector     

        /// <summary>
        /// Holds the page payload only, without the 5 leading bytes and the trailing byte of a
        /// received frame.
        /// </summary>
        private byte[] _paramValueArray;         // [size of each param added] / structureless memory of the data received. Only the data is stored, 
                                                 // no adressing the detector or command number ...
        public List<DetParamValue> DetParamValueList
        {
            get { return _paramValue; }
        }

        public int PageNr
        {
            get { return _pageNr; }
            set { _pageNr = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        internal DetParamValuePage(int pagenr, Detector det)
        {
            _det = det;
            _pageNr = pagenr;
            // The IniFile is looked up from the detector's firmware ID and family, unlike the
            // other constructor, which is handed one.
            _inifile = det.Port.IniFileManager.IniFileFor(det.FWPDID, det.BHFamily);
            _structureInfoAvailable = false;
            _bitValuePage = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        internal DetParamValuePage(int pagenr, Detector det, IniFile owner)
        {
            _det = det;
            _pageNr = pagenr;
            _inifile = owner;
            _structureInfoAvailable = false;
            _bitValuePage = false;
        }

        /// <summary>
        /// For iteration over the parameterlist
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _paramValue.GetEnumerator();
        }

        /// <summary>
        /// Checks the timespan since as specified with ms
        /// </summary>
        internal bool NeedsUpdate(int ms)
        {
            if (_lastUpdate.Ticks == 0)
            {
                // Page has never been updated
                return (true);
            }
            else
            {
                // No updates intervall specified, no updates for visited pages
                if (ms == -1)
                {
                    return (false);
                }

                _timeSpan = DateTime.Now - _lastUpdate;
                if (_timeSpan.TotalMilliseconds > ms)
                {
                    // visited pages have to be updated in intervals that can be specified with ms
                    return (true);
                }
                else
                {
                    // page is uptodate, return false. No need to update
                    return (false);
                }
            }
        }

        /// <summary>
        /// Get the value of the parameter at a given index on this page.
        /// </summary>
        internal object GetParamValueByIndex(int index)
        {
            int offset = 0;
            int size = 0;
            int type = 0;
            UInt16 uniqueid = 0;

            offset = _offsetArray[index];
            size = _sizeArray[index];
            type = _typeIndexArray[index];
            uniqueid = (UInt16)_uniqueIDArray[index];

            object value;
            try
            {
                switch (type)
                {
                    case 0: // Byte
                        value = _paramValueArray[offset++];
                        break;
                    case 1: // Char
                        value = (sbyte)_paramValueArray[offset++];
                        break;
                    case 2: // UInt16
                        value = (UInt16)((_paramValueArray[offset++] << 8) + (_paramValueArray[offset++]));
                        break;
                    case 3: // Int16
                        value = (Int16)((_paramValueArray[offset++] << 8) + (_paramValueArray[offset++]));
                        break;
                    case 4: // UInt32
                        // The shifts are done in int, so for UInt32 a top byte of 0x80 or more
                        // goes negative before the cast, and the unchecked cast yields the
                        // intended bit pattern.
                        value = (UInt32)((_paramValueArray[offset++] << 24) + (_paramValueArray[offset++] << 16) + (_paramValueArray[offset++] << 8) + (_paramValueArray[offset++]));
                        break;
                    case 5: // Int32
                        value = (_paramValueArray[offset++] << 24) + (_paramValueArray[offset++] << 16) + (_paramValueArray[offset++] << 8) + (_paramValueArray[offset++]);
                        break;
                    case 6: // Bit
                        // A Bit parameter holds no bytes of its own here. It is read from its
                        // source parameter, so the source value must already be set on the
                        // detector.
                        UInt16 bitsrcid = this._inifile.GetParamByID(uniqueid).bitSourceID;
                        byte bitposition = this._inifile.GetParamByID(uniqueid).bitPosition;
                        Int64 bitsrcvalue = Convert.ToInt64(_det.GetValueByUniqueID(bitsrcid).RawValue);
                        // bitPosition selects bit 2^bitPosition, as in Update. With bitPosition
                        // 3 this tests mask 8.
                        value = (bitsrcvalue & (1L << bitposition)) > 0 ? 1 : 0;
                        break;
                    case 7: // ByteArray
                        // The size comes from the IniFile, and an array that is too short surfaces
                        // as the IndexOutOfRangeException caught below.
                        byte[] bytearray = new byte[_sizeArray[index]];
                        Buffer.BlockCopy(_paramValueArray, offset, bytearray, 0, _sizeArray[index]);
                        offset += _sizeArray[index];
                        value = bytearray;
                        break;
                    default:
                        value = null;
                        break;
                }

            }
            catch (IndexOutOfRangeException)
            {
                // Try to give the user more verbal informations on what went wrong.
                string msg = "datatype = " + type.ToString() + ", offset = " + offset.ToString();

                throw (new ELRIVANException(msg));
            }
            return value;
        }

        /// <summary>
        /// Parse the received protocol information and set param values on the certain detect for the page.
        /// </summary>
        internal void Update(byte[] data)
        {
            if (!_structureInfoAvailable) // Create all necessary information for getting the data at first time around.
            {
                // Alloc of variable byte data array for saving the params.
                _paramValueArray = new byte[data.Length - 4 - 2];

                // Read Parameter Uniq Ids from prototype.
                _uniqueIDArray = _inifile.GetIDArray(data[4]);

                // Alloc of offset data array for the params starts.
                _offsetArray = new int[_uniqueIDArray.Length];

                _sizeArray = _inifile.GetSizeArray(data[4]);
                _typeIndexArray = _inifile.GetTypeIndexArray(data[4]);

                //Alloc new list for params.
                if (_paramValue != null)
                {
                    _paramValue.Clear();
                }
                else
                {
                    _paramValue = new List<DetParamValue>();
                }

                //Set info offset.
                _offsetArray[0] = 0;

                // The page needs at least one parameter. An empty ID array would throw here.
                _paramValue.Add(_det.DetParamValues[_uniqueIDArray[0]]);

                // Offsets are the running sum of the sizes. Sizes 1, 2 and 4 give offsets 0, 1 and
                // 3.
                for (int i = 1; i < _sizeArray.Length; i++)
                {
                    //Set info offset.
                    _offsetArray[i] = _offsetArray[i - 1] + _sizeArray[i - 1];

                    _paramValue.Add(_det.DetParamValues[_uniqueIDArray[i]]);
                }
                _structureInfoAvailable = true;
            }

            //Save param data in byte array for furhure access and parsing.
            Buffer.BlockCopy(data, 5, _paramValueArray, 0, (data.Length - 4 - 2));

            //Set value in slots of params list.
            for (int i = 0; i < _uniqueIDArray.Length; i++)
            {
                try
                {
                    // Set the value to the DetParamValue
                    _paramValue[i].RawValue = GetParamValueByIndex(i);

                    if (_paramValue[i].detParam.bitDestinationList != null)
                    {
                        foreach (UInt16 dut in _paramValue[i].detParam.bitDestinationList)
                        {
                            // Each destination parameter gets bit 2^bitPosition of this value as 0
                            // or 1. With a value of 10 and bitPosition 1 it gets 1.
                            _det.DetParamValues[(short)dut].RawValue = (Convert.ToInt32(_paramValue[i].RawValue) & Convert.ToInt32(Math.Pow(2, _det.DetParamValues[(short)dut].detParam.bitPosition))) > 0 ? 1 : 0;
                        }
                    }
                }
                catch (ELRIVANException ex)
                {
                    // Adds the parameter ID to the message so the failing parameter can be found.
                    throw new ELRIVANException("uniqueID = " + _uniqueIDArray[i].ToString() + ", " + ex.Message);
                }
            }
            // Stamped only when every parameter parsed, so a failed update leaves the page due
            // again.
            _lastUpdate = DateTime.Now;
        }
    }
}
