/*
 * Turns a received parameter-page radio frame into one decoded page and renders it as
 * semicolon-separated text. The constructor fills the page number and values through the ini
 * helper's page decoder. ToString and DescriptionToString then walk the decoded entries, reading
 * each one as a DetParamValue.
 */
using System;
using System.Windows.Forms;
using IxviRen;
using LorbeTec;
using ParamGridView;

namespace PD_X_DetSoft
{
    class paramPage
    {
        public bool _pageValid;
        public object[] _pageData;
        public uint _pageNr;
        public string[] _pageDescription;
       
        public paramPage()
        {
            _pageValid = false;
        }

        /// <summary>
        /// A page is decoded only when the frame is valid, the ini file is loaded and the frame is
        /// a get-page frame. decodeRfPage also writes the page number through the ref argument. Any
        /// exception is swallowed, so a failed decode leaves _pageValid false.
        /// </summary>
        public paramPage(rfFrame frame, ref iniFileHelp inifile)
        {
            _pageValid = false;
            try
            {
                if (frame.isValid && inifile._iniFileLoaded && (frame.info.typ == TeRfFrameTyp.RfFrameTypeGetPage))
                {
                    _pageData = inifile.decodeRfPage(ref frame, ref _pageNr);
                    _pageValid = true;
                }
            }
            catch { }
        }
        public override string ToString()
        {
            string rst = "";
            rst += _pageNr.ToString() + ";";
            // _pageData is assigned only by the decode in the constructor, so calling this on a
            // page that was never decoded throws a NullReferenceException.
            for (int i = 0; i < _pageData.Length; i++)
            {
                DetParamValue p = (DetParamValue)_pageData[i];
                if (p.ValueConditioned == null) rst += "null;";
                else
                    if (p.ValueConditioned.GetType().FullName == "System.TimeSpan")
                    {
                        TimeSpan ts = (TimeSpan)p.ValueConditioned;
                        rst += ts.ToString() + ";";
                    }
                    else
                    {
                        // Any value that is neither null nor a TimeSpan is unboxed as a double.
                        // For page 3 with values 1.5 and null, the result is "3;1.5;null;", using
                        // the current culture's decimal separator.
                        double d = (Double)p.ValueConditioned;
                        rst += d.ToString() + ";";
                    }
            }
            return rst;
        }

        public string DescriptionToString()
        {
            string rst = "";
            rst += _pageNr.ToString() + ";";
            for (int i = 0; i < _pageData.Length; i++)
            {
                DetParamValue p = (DetParamValue)_pageData[i];
                rst += p.detParam.ToString() + ";";
            }
            return rst;
        }
    }
}
