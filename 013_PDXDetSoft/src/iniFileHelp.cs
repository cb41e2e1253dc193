/*
 * Binds a detector's parameter description (ini file) from the IxviRen library and decodes
 * parameter pages received from the device. bindIniFile must succeed first, because both decode
 * methods use the Detector it creates. The decoders turn raw bytes into a page number plus that
 * page's parameter value objects. checkPageNew and pageHistory let callers react only the first
 * time each page number arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxviRen;

namespace PD_X_DetSoft
{
    public class iniFileHelp
    {
        public SelbeFenLib _dsl;
        public UserLevelManager _ulm;
        public Detector _det;
        public bool _iniFileLoaded;
        public IniFile _iniFile;

        public iniFileHelp()
        {
            pageHistory = new List<uint>();
        }

        List<uint> pageHistory;

        public void resetPageHistory()
        {
            pageHistory = new List<uint>();
        }

        public void showChangeUserLevel()
        {
            
        }

        /// <summary>
        /// Returns true only the first time a page number is seen since construction or the last
        /// resetPageHistory.
        /// </summary>
        public bool checkPageNew(uint pageNr)
        {
            if (pageHistory.Contains(pageNr))
                return false;

            pageHistory.Add(pageNr);
            return true;
        }

        public Object[] decodeRfPage(ref rfFrame frame, ref uint pageNr)
        {
            // RF frames carry only the payload, so a 4-byte head and a trailing check byte are
            // added around it before decoding.
            byte[] val = new byte[frame._data.Length + 5];
            int k = 4;
            for (int i = k; i < val.Length - 1; i++)
            {
                val[i] = frame._data[i - k];
            }
            val[0] = 95;
            val[1] = 1;
            val[2] = 84;
            // The length is stored in one byte, so only its low 8 bits are kept.
            val[3] = (byte)(frame._data.Length);
            val[val.Length - 1] = 0;
            // The check byte is the byte sum of everything from index 1 up to it, wrapping at 256.
            // For example, payload 10, 20, 30 gives 1 + 84 + 3 + 10 + 20 + 30 = 148.
            for (int i = 1; i < val.Length - 1; i++)
            {
                val[val.Length - 1] += val[i];
            }
            // The decoder returns the page number, which then selects the page whose value list is
            // copied out.
            pageNr = _det.DecodeParamValues(val);
            Object[] oArray = new Object[_det.DetParamValuePages[(int)pageNr].DetParamValueList.Count];
            for (int i = 0; i < oArray.Length; i++)
            {
                oArray[i] = _det.DetParamValuePages[(int)pageNr].DetParamValueList[i];
            }
            return oArray;
        }

        public Object[] decodePage(byte[] data, ref uint pageNr, ref bool forTheFirstTime)
        {
            // Here data is passed through unchanged, so it must already include the head and check
            // byte; forTheFirstTime is left as it is.
            pageNr = _det.DecodeParamValues(data);
            Object[] oArray = new Object[_det.DetParamValuePages[(int)pageNr].DetParamValueList.Count];
            for (int i = 0; i < oArray.Length; i++)
            {
                oArray[i] = _det.DetParamValuePages[(int)pageNr].DetParamValueList[i];
            }
            return oArray;
        }

        public bool bindIniFile(ushort Family, ushort Device, ushort PdId)
        {
            _dsl = SelbeFenLib.GetSelbeFenLib();
            _ulm = _dsl.GetUserLevelManager();
            IniFileManager iFM = new IniFileManager(null);

            iFM.LoadParameterDescriptors();
            try
            {
                // A missing or not fully loaded ini file returns false here, before any Detector
                // is made.
                if (!iFM.IniFileExistsFor(PdId, Family) || iFM.IniFileFor(PdId, Family).IniFileStatus != IniFile.Status.IsFull)
                {
                    _iniFileLoaded = false;
                    return false;
                }
                _det = new Detector(1);

                _det.FWPDID = PdId;
                _det.BHFamily = (byte)Family;
                _det.AddEventHandler();
                _iniFile = iFM.IniFileFor(PdId, Family);
                // _iniFileLoaded becomes true only after the value structures are instantiated.
                // Exceptions in this block are swallowed, and the method still returns true.
                if (_iniFile.IniFileStatus == IniFile.Status.IsFull)
                {
                    _iniFile.InstantiateParamValueStructures(_det);
                    _iniFileLoaded = true;
                }
            }
            catch
            { 
            }

            return true;

        }

    }
}
