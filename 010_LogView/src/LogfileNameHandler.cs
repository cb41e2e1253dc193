/*
 * Keeps per-device log output: a dictionary maps each device object to its open StreamWriter, and
 * a list of DevAndDate entries records each device with a last-write date. MakeStream closes any
 * writer already held for a device and opens a new one on a name from CreateUniqueFilename. That
 * name includes a device ID from GetID only once the device is in the list, which
 * UpdateDateOfLastWrite extends with any unknown device.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LogView
{
    class LogfileNameHandler
    {
        public
            Dictionary<object, StreamWriter>
                            outputStreamByDevice;

        public List<DevAndDate> _listOfDevices;


        public 
            LogfileNameHandler()
        {
            outputStreamByDevice = new Dictionary<object, StreamWriter>();
            _listOfDevices = new List<DevAndDate>();
        }

        public
            string CreateUniqueFilename( 
                object dev,
                string preamble,
                string path, 
                string extension )
        {

            //
            // Create a unique filename in the path, based on device ID and date 
            //

            int suffix = 0;
            FileInfo fi;
            DirectoryInfo di = new DirectoryInfo(path);
            // Read once, so every candidate name in the loop uses the same date.
            DateTime dt = DateTime.Now;
            

            // 
            // in the event of an invalid directory, throw
            //
            if ( ! di.Exists ) 
                    throw new Exception("invalid directory - does not exist");

            // Raises the three-digit counter until no file of that name exists.
            while (true)
            {
                string dateStr = dt.ToString("yyMMdd");
                string underscore = "_";
                if (GetID(dev) == string.Empty) underscore = string.Empty;
                // With preamble "log", ID "007" and suffix 0 this gives
                // path\logyyMMdd_007_000.txt; with no ID it gives path\logyyMMdd_000.txt.
                fi = new FileInfo(path + "\\" + preamble + dateStr + "_" + GetID(dev) + underscore + suffix.ToString("D3") + "." + extension);

                if (fi.Exists == false)  break;

                suffix++;
            }

            return fi.ToString(); 
        }


        /// <summary>
        /// Searches the list linearly and returns an empty string when the device is absent or of
        /// another type.
        /// </summary>
        string GetID(
            object obj)
        {
            //
            // return the object's ID, which is its detector ID, 
            // (or the device name, in the case of a cloud device).
            //

            foreach( DevAndDate el in _listOfDevices )
            {
                if ( el.device.Equals( obj ) )
                {
                    
                    // Exact type comparison, so a subclass of either type falls through to the
                    // empty string.
                    if ( el.device.GetType() == typeof( IxviRen.Detector ) ) 
                        return ((IxviRen.Detector)(el.device)).IDOfDetector.ToString("D3");
                    
                    if ( el.device.GetType() == typeof(TelmeTro.CloudDevice))
                            return ((TelmeTro.CloudDevice)(el.device)).name;
                    
                }
            }

            return string.Empty;
        }

        internal void Update( object d )
        {
            // Adds the device only while the list is empty; once it holds entries, this does
            // nothing.
            if ( _listOfDevices == null || _listOfDevices.Count == 0 )
                _listOfDevices.Add( new DevAndDate( d ) );
                
        }

        internal StreamWriter MakeStream( object d, string prefix, string path )
        {
            // Errors from closing the old writer are ignored, so a new stream is still opened.
            if (outputStreamByDevice.ContainsKey(d)) 
            { 
                // clean up if device is already known
                try
                {
                    outputStreamByDevice[d].Close();
                    outputStreamByDevice[d].Dispose();

                }
                catch { }
            }

            // Throws if the directory does not exist.
            outputStreamByDevice[d] = new StreamWriter( CreateUniqueFilename(d, prefix, path, "txt" ));
            return outputStreamByDevice[d];
        }

        internal StreamWriter GetStream( object dev )
        {
            if(outputStreamByDevice.ContainsKey(dev))
                return outputStreamByDevice[dev];

            // Null means no stream has been made for this device.
            return null;
        }


        internal bool DeviceIsKnown(object o)
        {
            foreach (DevAndDate el in _listOfDevices)
            {
                if (o.Equals(el.device)) return true;
            }

            return false;
        }

        internal DateTime DTofLastWrite(object o)
        {
            foreach (DevAndDate el in _listOfDevices)
            {
                if ( o.Equals( el.device) ) return el.date;
            }

            // MinValue stands for a device that is not in the list.
            return DateTime.MinValue;
        }

        internal void UpdateDateOfLastWrite(object dev, DateTime dt)
        {
            foreach (DevAndDate el in _listOfDevices)
            {
                if (dev.Equals(el.device))
                {
                    // Changes the stored entry in place rather than adding a second one.
                    el.date = dt;
                    return;
                }
            }

            // if we got to here, the dev is not known - add it to the collection
            _listOfDevices.Add(new DevAndDate(dev, dt));
        }

        internal void RemoveStream(object dev)
        {
            if (outputStreamByDevice.ContainsKey(dev))
            {
                // The writer is not closed here, only dropped from the dictionary.
                outputStreamByDevice.Remove(dev);
            }
        }
    }
}
