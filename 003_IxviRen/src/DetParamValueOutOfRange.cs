using System;

namespace IxviRen
{
    /// <summary>
    /// helps keeping the UserInterface updated. On LocEEprom writing it might be necessary to alter matching params.
    /// Ex: setting current drawing dead path to allowed/forbidden also sets the waiting period to 0/2.5sec
    /// </summary>
    public class DetParamValueOutOfRange : EventArgs
    {
        private DetParam _dp;
        private string _customMessage;

        /// <summary>
        /// Get the parameter that was out of range
        /// </summary>
        public DetParam ParamDescriptor 
        {
            get{return _dp;} 
        }

        /// <summary>
        /// custom message for the interface
        /// </summary>
        public string customMessage
        {
            get {return _customMessage;}
        }
        
        /// <summary>
        /// Set the out of range param.dataTypeIndex
        /// </summary>
        /// <param name="dpv">parameter with changed ID-Index</param>
        public DetParamValueOutOfRange(DetParam dpv)
        {
            _customMessage = null;
            _dp = dpv;
        }

        /// <summary>
        /// Set the out of range param.dataTypeIndex
        /// </summary>
        /// <param name="dpv">parameter with changed ID-Index</param>
        public DetParamValueOutOfRange(DetParam dpv, string msg)
        {
            _customMessage = msg;
            _dp = dpv;
        }



    }
}
