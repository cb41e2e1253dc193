using System;
using IxviRen;

namespace VLCInt
{
    /// <summary>
    /// Picture criteria, read from and written to video_config.xml with XmlSerializer, so public
    /// fields become XML elements.
    /// </summary>
    public class Filter
    {
        #region Filter Variables
        /// <summary>
        /// This is the variable that contains the detector number to take pictures for.
        /// </summary>
        public int DetectorID;
        /// <summary>
        /// This is the video source that should be captured.
        /// </summary>
        public string VideoSource;
        /// <summary>
        /// The minimum vehicle length to take a picture. If there's too much snow on the ground, then this will generate too many
        /// pictures.
        /// </summary>
        public float MinimumVehicleLength;
        /// <summary>
        /// The maximum vehicle length to take a picture. This is if there's a large vehicle ahead, and we don't want to take a picture
        /// of it, because it may be a bus or something else that's otherwise very large.
        /// </summary>
        public float MaximumVehicleLength;
        /// <summary>
        /// The delay after the vehicle should take the picture. In meters.
        /// </summary>
        public int PicCaptureDelayDistance;
        /// <summary>
        /// The delay after the vehicle should take the picture, in ms.
        /// </summary>
        public int PicCaptureDelayTimeMS;
        /// <summary>
        /// Times for the cameras to turn on and off. This is useful if the microstep is wanted in the daytime, but not at night.
        /// </summary>
        public DateTime[] OnOffTimes;
        /// <summary>
        /// The vehicle class of the vehicles that a picture will be taken.
        /// </summary>
        public int[] VehicleClassesFilter;
        #endregion
        #region Filter Methods

        /// <summary>
        /// Default ctor.
        /// </summary>
        public Filter()
        {
            // Defaults are set before deserialization, so any element missing from the file keeps
            // its default.
            SetDefaultValues();
        }

        /// <summary>
        /// The default filter parameters all held in one place. Easy to change at any time.
        /// </summary>
        private void SetDefaultValues()
        {
            // DetectorID 1, lengths 0 to 25.5 m, 22 m capture distance, and a window of the whole
            // day up to 23:59:59.
            DetectorID = 1;
            VideoSource = "Dazzle DVC100 Video Device";
            MinimumVehicleLength = 0.0f;
            MaximumVehicleLength = 25.5f;
            PicCaptureDelayDistance = 22;
            // Only the time of day counts; the date is fixed at year 1 to match currentTime in
            // SendThruFilter.
            OnOffTimes = new DateTime[] { new DateTime(1, 1, 1, 0, 0, 0), new DateTime(1, 1, 1, 23, 59, 59) };
            VehicleClassesFilter = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 32, 33 };
        }

        /// <summary>
        /// This is where the great comparings are made. If this returns true, then the vehicle passes through and a picture is taken.
        /// Check each part of the algorithm in detail.
        /// </summary>
        /// <param name="tdd"></param>
        /// <returns></returns>
        public bool SendThruFilter(TLSDataDecoded tdd)
        {
            // Init return value
            bool passesFilter = false;
            // Are on proper detector ID?
            bool test = (tdd.ID == this.DetectorID && tdd.origin == TLSDataDecoded.Origin.Detector);
            // Is the vehicle class in the list that is allowed to take a picture? We need this first because otherwise any vehicle
            // that is very long will not take a picture, which we wish to do.
            if (test && (tdd.content == TLSDataDecoded.typeOfMessage.statusByteOnly))
                test = false;
            // The class check comes before length, and a missing vehicle makes the exception path
            // keep test true.
            if (test)
            {
                try { test = VehicleClassInList(tdd.vehicles[0].v_class); }
                catch (Exception) { passesFilter = false; }
            }
            // Is length length in right range?
            if (test)
            {
                // Am I in the minimum-maximum range?
                try
                {
                    // v_length is in tenths of a metre, for example 123 gives 12.3 m; both limits
                    // are inclusive.
                    passesFilter = (tdd.vehicles != null
                               && MinimumVehicleLength <= ((float)tdd.vehicles[0].v_length) / 10
                               && MaximumVehicleLength >= ((float)tdd.vehicles[0].v_length) / 10
                                  );
                }
                catch (Exception) { passesFilter = false; }
                test = passesFilter;
            }
            // Are we in a time scale that should Record?
            if (test && (OnOffTimes != null) && (OnOffTimes.Length != 0))
            {
                // Construct DateTime object
                DateTime currentTime = new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                passesFilter = false;
                try
                {
                    // Run through array and check
                    for (int k = 0; k < this.OnOffTimes.Length; k += 2)
                    {
                        // Both bounds are exclusive, so events at exactly 00:00:00 or 23:59:59 are
                        // rejected.
                        if ((currentTime > this.OnOffTimes[k]) && (currentTime < this.OnOffTimes[k + 1]))
                        {
                            passesFilter = true;
                            break;
                        }
                    }
                }
                catch (IndexOutOfRangeException ex)
                {
                    // If there was an unknown error, then we will assume timing always takes place - this is to fix the problem if there's
                    // an unknown element in the Xml file.
                    passesFilter = true;
                }
                // Take or do not take picture
                test = passesFilter;
            }

            return test;
        }

        /// <summary>
        /// A null or empty list accepts nothing, and -1 in the first slot accepts every class.
        /// </summary>
        public bool VehicleClassInList(int p)
        {
            // Init var
            bool passesFilter = false;

            // Check vehicle classes
            if (VehicleClassesFilter != null && VehicleClassesFilter.Length != 0)
            {
                // If there is just one value == -1
                if (VehicleClassesFilter[0] == -1)
                    passesFilter = true;
                else
                {
                    // Check each item
                    try
                    {
                        foreach (int filterNumber in VehicleClassesFilter)
                        {
                            // If we're in the list
                            if (filterNumber == p)
                            {
                                passesFilter = true;
                                break;
                            }
                            else
                                passesFilter = false;
                        }
                    }
                    catch (IndexOutOfRangeException e)
                    {
                        // Just in case
                        passesFilter = true;
                    }
                    catch (NullReferenceException e)
                    {
                        passesFilter = false;
                    }
                }
            }
            // Return our result
            return passesFilter;
        }
        #endregion
    }
}
