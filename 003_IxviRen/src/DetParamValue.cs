using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;


namespace IxviRen
{

    /// <summary>
    /// A Parameter and its associated magic 
    /// 
    /// </summary>
    public class DetParamValue
    {
        private DetParam _detParam; //a parameter list entry
        /// <summary>
        /// Holds the type produced by DetParam.ExtractValueFromMsg, or whatever RawValue was given.
        /// </summary>
        private object _valueRaw; //the parameter list as received
        /// <summary>
        /// conditioned value by applying offset, scaling and unit conversion
        /// </summary>
        private object _valueConditioned;
        private Detector _owner;

        //caching of double transformation
        private double _helperDouble;

        //dirty flag
        internal bool _notSet;

        /// <summary>
        /// Default ctor, 
        /// </summary>
        /// <param name="p">parameter descriptor</param>
        public DetParamValue(DetParam p, Detector d)
        {
            _detParam = p;
            _owner = d;
            _helperDouble = 0;

            _notSet = true;
        }

        /// <summary>
        /// Constructor for a ParamProp with already known value.
        /// Dont use that. Load devices params from *.det first.
        /// </summary>
        /// <param name="p">parameter descriptor</param>
        /// <param name="val">actual value</param>
        public DetParamValue(DetParam p, Detector d, object val)
            : this(p, d)
        {
            _valueRaw = val;
        }


        /// <summary>
        /// identify this value, its unique id can be constructed from _pageNr and _paramNr
        /// </summary>
        public int Row
        {
            get { return _detParam.Row; }
        }

        public string RawString()
        {
            string s = string.Empty;
            if (_detParam != null)
            {
                switch (_detParam.dataTypeIndex)
                {
                    case 0x00:
                    case 0x01:
                        // Unformatted raw value types just print as-is when the hex format is not
                        // applicable.
                        s = string.Format("{0:X2}", _valueRaw);
                        break;
                    case 0x02:
                    case 0x03:
                        s = string.Format("{0:X4}", _valueRaw);
                        break;
                    case 0x04:
                    case 0x05:
                        s = string.Format("{0:X8}", _valueRaw);
                        break;
                    case 0x06:
                        s = (Convert.ToBoolean(_valueRaw) == true) ? "1" : "0";
                        break;
                    case 0x07:
                        try
                        {
                            s = "";
                            byte[] bufArray = _valueRaw as byte[];
                            for (int i = 0; i < bufArray.Length; i++)
                                s += string.Format("{0:X2} ", bufArray[i]);
                            //remove last blank
                            s = s.Remove(s.Length - 1);
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    default:
                        s = string.Empty;
                        break;
                }
            }
            else
                s = string.Empty;
            return s;
        }



        /// <summary>
        /// get/set method for the actual value
        /// </summary>
        public object RawValue
        {
            get { return _valueRaw; }
            // Setting the raw value also refreshes the conditioned value, so the two stay
            // consistent; arrays keep their previous conditioned value.
            set
            {
                _valueRaw = value;
                _notSet = false;

                //arrays dont condition
                if (!_detParam.isArray)
                {
                    _valueConditioned = ApplyScale(_valueRaw);
                }
            }
        }

        /// <summary>
        /// get a objectual value deduced from the raw data and scale info
        /// </summary>
        public object ValueConditioned
        {
            get { return _valueConditioned; }
        }

        /// <summary>
        /// Set the whole detParam, needs not to be newly created that way.
        /// </summary>
        public DetParam detParam
        {
            get { return _detParam; }
            set { _detParam = value; }
        }

        /// <summary>
        /// returns the conditioned minValue of this param
        /// </summary>
        public object MinValueConditioned
        {
            get { return ApplyScale(_detParam.minValue); }
        }

        /// <summary>
        /// returns the conditioned maxValue of this param
        /// </summary>
        public object MaxValueConditioned
        {
            get { return ApplyScale(_detParam.maxValue); }
        }

        /// <summary>
        /// get a scaled value for plotting on the graph window
        /// </summary>
        public int ValueForGraph
        {
            get
            {
                double y = Convert.ToDouble(_valueRaw);
                y *= _detParam.graphScale;
                // Normalizes to the parameter's range; equal min and max gives a division by zero
                // in floating point, not an exception.
                y /= _detParam.maxValue - _detParam.minValue;
                if (double.IsNaN(y))
                    return 0;
                return Convert.ToInt32(Math.Max(int.MinValue, Math.Min(int.MaxValue, y)));
            }
        }

        /// <summary>
        /// convert back to string. takes also care of the sign
        /// </summary>
        /// <returns>string representation of the parameter value</returns>
        public override string ToString()
        {
            return RawToString(_valueRaw);
        }

        //*************************
        // some helper functions
        //*************************
        /// <summary>
        /// convert double to raw representation, invert, inverse scale
        /// </summary>
        /// <param name="value">double value to convert</param>
        public long DoubleToRaw(double value)
        {
            long result;
            if (_detParam.isBit)
            {
                return result = (value > 0) ? 1 : 0;
            }

            _helperDouble = value;

            if (_detParam.paramHasScale)
            {
                _helperDouble *= detParam.scaleDivisor;
                _helperDouble /= detParam.scaleMultiplier;
                _helperDouble -= _detParam.scaleOffset;
            }

            if (_detParam.isInverted)
            {
                // Inversion comes after unscaling here because ApplyScale inverts before scaling.
                if (_helperDouble != 0)
                    _helperDouble = 1000 / _helperDouble;
            }

            result = Convert.ToInt64(_helperDouble);
            return result;
        }

        /// <summary>
        /// converts from string to long. Inverts, applies inverse scale
        /// </summary>
        /// <param name="value">string value containing a number or a bool value</param>
        /// <returns>raw value</returns>
        public long StringToRaw(string value)
        {
            long result = 0;
            try
            {
                if (_detParam.isBit)
                {
                    //int
                    try
                    {
                        result = Convert.ToInt64(value);
                    }
                    catch (FormatException)
                    {
                        //bool
                        string val = value.ToLower();
                        if (val == "true" || val == "on")
                            result = 1;
                        else
                            result = 0;
                    }
                }
                else
                    if (_detParam.paramUnits == "hh:mm:ss")
                    {
                        //split string into tuple
                        string[] vals = value.Split(':', '.', '\'');
                        if (vals.Length != 3)
                            result = 0;
                        else
                        {
                            result = (long)3600 * Convert.ToInt32(vals[0]);
                            result += 60 * Convert.ToInt32(vals[1]);
                            result += Convert.ToInt32(vals[2]);
                        }
                    }
                    else
                        if (_detParam.paramUnits == "ascii")
                        {
                            // Only the first character is used.
                            result = Encoding.ASCII.GetBytes(value)[0];
                        }
                        else
                        {
                            double bla;
                            // For "#" units all non-digits are dropped, so "12-34" becomes 1234;
                            // signs and decimal points are dropped too.
                            if ((_detParam.paramUnits == "#") && (value != null))
                            {
                                //remove all chars that are not digits
                                int i = 0;
                                // Unused slots stay '\0' and end up in the new string.
                                char[] newVal = new char[value.Length];
                                for (int j = 0; j < value.Length; j++)
                                {
                                    if (char.IsDigit(value[j]))
                                    {
                                        newVal[i++] = value[j];
                                    }
                                }
                                value = new string(newVal);
                            }

                            bla = Convert.ToDouble(value);

                            if (_detParam.paramHasScale)
                            {
                                bla *= _detParam.scaleDivisor;
                                bla /= _detParam.scaleMultiplier;
                                bla -= _detParam.scaleOffset;
                            }

                            //invert if requested
                            if (_detParam.isInverted)
                            {
                                if (bla != 0)
                                    bla = 1000 / bla;
                            }

                            // Rounds to the nearest raw value, as DoubleToRaw does.
                            bla = Math.Round(bla);

                            result = Convert.ToInt64(bla);

                        }
            }
            catch (Exception ex)
            {
                MessageBox.Show("unable to convert, value-type = " + value.GetType().ToString() +
                    ", at DetParamValue::StringToRaw(), ID =" + _detParam.paramID.ToString() +
                    Environment.NewLine + "Exception = " + ex.Message);
            }
            return result;
        }

        // converts raw values to string

        private string RawToString(object RawVal)
        {
            string result = "";
            if (_detParam.isBit)
            {
                result = Convert.ToBoolean(ApplyScale(RawVal)).ToString();
                return result;
            }

            if (_detParam.paramUnits == "hh:mm:ss")
            {
                result = string.Format("{0:D2}:{1:D2}:{2:D2}",
                    (Convert.ToInt32(RawVal) / 3600),
                    (Convert.ToInt32(RawVal) % 3600) / 60,
                    Convert.ToInt32(RawVal) % 60);
                return result;
            }

            if (_detParam.paramUnits == "ascii")
            {
                result = Convert.ToChar(RawVal).ToString();
                return result;
            }

            if (_detParam.isArray)
            {
                if (RawVal.GetType().ToString() == "System.Byte[]")
                {
                    byte[] bufArray = RawVal as byte[];
                    StringBuilder hex = new StringBuilder(bufArray.Length * 2);
                    foreach (byte b in bufArray)
                        hex.AppendFormat("{0:x2} ", b);
                    result = hex.ToString();
                }
                else
                {
                    result = "Can't display +" + RawVal.GetType().ToString();
                }
                return result;
            }

            // Scaled value is printed with the parameter's decimal count, e.g. "F2" gives two
            // decimals.
            return result = Convert.ToDouble(ApplyScale(RawVal)).ToString(_detParam.floatFactorFormat);
        }


        //converts a raw value from eeprom to a conditioned value in matching units (= depending on _dataType) 
        private object ApplyScale(object rawVal)
        {
            double h = 0;

            try
            {
                if (_detParam.isBit)
                {
                    return Convert.ToBoolean(rawVal);
                }
                if (_detParam.isInverted)
                {
                    h = Convert.ToDouble(rawVal);
                    // A raw zero stays zero instead of producing an infinite inverted value.
                    if (h != 0)
                        _helperDouble = 1000 / h;
                    else
                        _helperDouble = h;
                }
                else
                    _helperDouble = Convert.ToDouble(rawVal);

                if (_detParam.paramHasScale)
                {
                    _helperDouble += _detParam.scaleOffset;
                    _helperDouble *= _detParam.scaleMultiplier;
                    _helperDouble /= _detParam.scaleDivisor;
                }
                // Time values ignore scaling and are split from the raw seconds, e.g. 3723 gives
                // 1:02:03.
                if (_detParam.paramUnits == "hh:mm:ss")
                {
                    return new TimeSpan(
                        Convert.ToInt32(rawVal) / 3600,
                        (Convert.ToInt32(rawVal) % 3600) / 60,
                        Convert.ToInt32(rawVal) % 60);
                }

            }
            catch (System.FormatException)
            {
                // Double division does not throw on zero, so NaN comes mainly from unparseable
                // input.
                return double.NaN;
            }
            catch (System.DivideByZeroException)
            {
                return double.NaN;
            }

            return _helperDouble;
        }
    }
}
