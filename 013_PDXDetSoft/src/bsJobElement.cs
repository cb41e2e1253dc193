/*
 * Packs one queued job: its event kind, a caller-supplied payload array, an optional callback and
 * a success flag. Getters read data[0] as the type the job kind implies, so a wrong type throws
 * InvalidCastException. The setCloud methods replace the payload with a single decoded string,
 * which getCloudCik and getCloudAccesData then return. tryCallBack hands the element itself to the
 * callback so it can inspect jobSuccessful.
 */
using System;
using System.Text;

namespace PD_X_DetSoft
{
    class bsJobElement
    {
        private Object sender;
        private Object[] data;
        private DateTime time;
        private TePdBsEvent _jobEvent;
        internal TePdBsEvent jobEvent
        {
            get
            {
                return _jobEvent;
            }
        }

        private Event_BsCallBack callBack;
        /// <summary>
        /// Starts false, and only jobWasSuccessful sets it; nothing clears it again.
        /// </summary>
        private bool _jobSuccessful;
        internal bool jobSuccessful
        {
            get
            {
                return _jobSuccessful;
            }
        }

        internal void jobWasSuccessful()
        {
            _jobSuccessful = true;
        }

        internal bsJobElement(Object Sender, TePdBsEvent JobEvent, Object[] Data, Event_BsCallBack CallBack)
        {
            _jobSuccessful = false;
            _jobEvent = JobEvent;
            sender = Sender;
            data = Data;
            callBack = CallBack;
            time = DateTime.Now;
        }


        internal macAdresse getMacAdr()
        {
            return (macAdresse)data[0];
        }

        internal string getCloudAccesData()
        {
            return (string)data[0];
        }

        internal string getCloudCik()
        {
            return (string)data[0];
        }

        internal void setCloudCik(byte[] rxData)
        {
            try
            {
                // Decoding runs before data is replaced, so if it throws (for example on null),
                // the old payload stays.
                String s = System.Text.Encoding.UTF8.GetString(rxData);
                data = new Object[1];
                data[0] = s;
            }
            catch
            { 
            
            }
        }

        internal void setCloudAccesData(byte[] rxData)
        {
            try
            {
                String s = System.Text.Encoding.UTF8.GetString(rxData);
                data = new Object[1];
                data[0] = s;
            }
            catch
            { 
            
            }
        }

        internal string getMacAdrString()
        {
            try
            {
                // Accepts either a macAdresse or a plain string in data[0]; any other content, or
                // an empty array, ends in the generic exception below.
                macAdresse mac = data[0] as macAdresse;
                if (mac != null)
                {
                    return mac.ToString();
                }
                else
                {
                    return (string)data[0];

                }
            }
            catch(Exception ex)
            {
                throw new Exception("problem with macAddress format");
            }
        }

        internal string getPfad()
        {
            return (string)data[0];
        }

        internal bool getBoolean()
        {
            return (bool)data[0];
        }

        internal int getSelectedTnIndex()
        {
            return (int)data[0];
        }

        internal void tryCallBack()
        {
            // With a null callback, nothing is notified.
            if (callBack != null)
            {
                callBack.Invoke(this);
            }
        }
    }
}
