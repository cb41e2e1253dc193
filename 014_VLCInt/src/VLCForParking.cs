using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Collections;

using IxviRen;

namespace VLCInt
{
    // VLC Player and access to it (no VLC ActiveX required)
    /// <summary>
    /// Interface class for interacting with the VLC player.
    /// </summary>
    internal class VLCForParking
    {
        /// <summary>
        /// Builds a libvlc instance for the dshow source but never creates a player.
        /// </summary>
        private LoggerPath _loggerPath;
        private string _picFilenamePrefix;      // PIC_0000001_01.png
        private IntPtr _handle;
        private bool _mediaOpen;                

        // new version of the classes to be used. libvlc direct
        private VlcInstance _vlcInstance;
        private VlcMediaPlayer _vlcPlayer;

        public VLCForParking(string path, IntPtr hWnd)
        {
            _loggerPath = new LoggerPath(path,true);
            _picFilenamePrefix = "PIC_";
            _handle = hWnd;
            _mediaOpen = false;

            // need an instance and some args to open a media player
            // need to create a second instance and pass both
            string _progFilesVLCpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + "\\VideoLAN\\VLC\\plugins";
            string _exePath;
            _exePath = Assembly.GetEntryAssembly().Location;
            // Folder of the running exe, for example "C:\App\run.exe" gives "C:\App".
            string strippedExePath = _exePath.Substring(0, _exePath.LastIndexOfAny("\\".ToCharArray()));


            // "-I" with "--ignore-config" keeps any user VLC settings from changing the capture;
            // plugins come from the standard VLC install folder under Program Files.
            string[] genArgs = {"-I", "--ignore-config", "--plugin-path=" + _progFilesVLCpath, "dshow://"};
            this._vlcInstance = new VlcInstance(genArgs);
            
            // this version had two constructors. one called Player with args. the other called it with no args
            this._vlcPlayer = null;
        }
    }

    /// <summary>
    /// Interface class for interacting with the VLC player.
    /// </summary>
    public class VLCHelper
    {
        // new version of the classes to be used. instance is to be called through VlCHelper class, which is already instantiated in detector
        private VlcInstance _vlcInstance;
        /// <summary>
        /// Stays null until OpenMedia runs; every player use checks for that or relies on it having
        /// run.
        /// </summary>
        private VlcMediaPlayer _vlcPlayer;

        // details filled from the details class that is renamed PicCapture
        private string _picFilenamePrefix;      // PIC_0000001_01.png
        private string _path;
        private IntPtr _handle;
        private bool _playing;
        private bool _paused;                   
        private bool _mediaOpen;

        private LoggerPath _loggerPath;         // new LoggerPath class to handle where to save the images

        // settings for the Filter class
        private Filter _trafficDataFilter;
        // Queue so pictures don't overlap
        private SnapshotQueue _snapshotQueue;

        /// <summary>
        /// Set by OpenMedia and never cleared.
        /// </summary>
        public Boolean MediaOpen
        {
            get { return this._mediaOpen; }
        }



        
        /// <summary>
        /// Pictures go into a "pics" folder under the logger's path, which is created on first use.
        /// </summary>
        public string Path
        {
            get
            {
                // want to add a subdirectory for the pics. check if it exists, if not, create it
                string localPath = _loggerPath.ActualPath+"\\pics";

                if (!Directory.Exists(localPath))
                    Directory.CreateDirectory(localPath);
                return localPath;
            }
        }

        /// <summary>
        /// Loads the filter from video_config.xml next to the exe, starts the snapshot queue and
        /// creates the libvlc instance; the player is only built in OpenMedia.
        /// </summary>
        public VLCHelper(LoggerPath loggerPath, IntPtr hWnd )
        {
            _loggerPath = loggerPath;   // give it a path that it will create the directory in.
            _picFilenamePrefix = "PIC_";
            _handle = hWnd;
            _mediaOpen = false;


            // need an instance and some args to open a media player
            // need to create a second instance and pass both
            string _progFilesVLCpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + "\\VideoLAN\\VLC\\plugins";
            string _exePath;
            _exePath = Assembly.GetEntryAssembly().Location;
            // Folder of the running exe; Linux paths separate with '/'.
            string strippedExePath = _exePath.Substring(0, _exePath.LastIndexOfAny("\\/".ToCharArray()));



            // Here we'll read in an XML file that stores the filter information.
            XmlSerializer serializer = new XmlSerializer(typeof(Filter));
            serializer.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);
            serializer.UnknownAttribute += new XmlAttributeEventHandler(serializer_UnknownAttribute);
            try
            {
                // When the file is missing or malformed the catch writes a default file and uses
                // default settings.
                FileStream fileStream = new FileStream(strippedExePath + "\\video_config.xml", FileMode.Open);
                _trafficDataFilter = (Filter)serializer.Deserialize(fileStream);
                // Reached only when Deserialize succeeds; a failing read leaves the stream open
                // until it is finalized.
                fileStream.Dispose();

            }
            catch
            {       
                // This also runs when an unknown-node handler already wrote defaults and the read
                // then failed.
                CreateAndWriteDefaultFile(serializer,strippedExePath);
            }

            // Create a new snaphot queue
            _snapshotQueue = new SnapshotQueue();
            // The queue raises this from a thread-pool timer thread, so snapshots are taken off
            // the UI thread.
            _snapshotQueue.TakeSnapshot += new SnapshotQueue.TakeSnapshotDelegate(_snapshotQueue_TakeSnapshot);

            // and make an instance
            string[] genArgs = {"-I", "--ignore-config", "--plugin-path=" + _progFilesVLCpath, "dshow://"};       // to get dshow
            this._vlcInstance = new VlcInstance(genArgs);
            // this version had two constructors. one called Player with args. the other called it with no args
            this._vlcPlayer = null;

            // Set our bools:
            _playing = false;
            _paused = false;


        }

        #region Cleanup

        /// <summary>
        /// Call the player destructor.
        /// </summary>
        public void Close()
        {
            // The player is released before the instance that created it.
            if (this._vlcPlayer != null)
                this._vlcPlayer.Dispose();
            if (this._vlcInstance != null)
                this._vlcInstance.Dispose();

        }

        #endregion
        #region Snapshot queue
        /// <summary>
        /// Called when we have a picture to take.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="number"></param>
        private void _snapshotQueue_TakeSnapshot(object sender, uint number, int vClass)
        {
            // The event can fire before OpenMedia has created a player; such snapshots are
            // skipped.
            if (this._vlcPlayer != null)
            {
                // Name layout is prefix, counter padded to 7 digits and class padded to 2, for
                // example counter 42 and class 3 give PIC_0000042_03.png.
                this._vlcPlayer.Snapshot(
                    this.Path + "\\" + _picFilenamePrefix + number.ToString("D7") + "_" + vClass.ToString("D2") + ".png"
                );
            }
               
        }
        #endregion
        #region Serializer Exception Handling
        /// <summary>
        /// Called when there's an unknown attribute in the xml file. This isn't really an exception, and doesn't necessarily mean anything,
        /// but we will regenerate the xml file from scratch to be sure it is fine.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
            // Any unknown attribute resets both the in-memory filter and the file on disk.
            CreateAndWriteDefaultFile();
        }

        /// <summary>
        /// Called when there's an unknown node in the xml file. This isn't really an exception either, but we will regenerate the xml
        /// file anyway just to be sure it is fine.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void serializer_UnknownNode(object sender, XmlNodeEventArgs e)
        {
            // The reset happens while deserialization is still running, and whatever is read
            // afterwards is replaced.
            CreateAndWriteDefaultFile();
        }
        #endregion
        #region File creation
        /// <summary>
        /// Instead of returning an error, we will simply write to the xml file the default one.
        /// </summary>
        private void CreateAndWriteDefaultFile()
        {
            // Get the exe path.
            string _exePath;
            _exePath = Assembly.GetEntryAssembly().Location;
            // Folder of the running exe; Linux paths separate with '/'.
            string strippedExePath = _exePath.Substring(0, _exePath.LastIndexOfAny("\\/".ToCharArray()));

            XmlSerializer serializer = new XmlSerializer(typeof(Filter));
            CreateAndWriteDefaultFile(serializer, strippedExePath);
        }

        /// <summary>
        /// Write to the xml file the default values.
        /// </summary>
        /// <param name="serializer"></param>
        /// <param name="exePath"></param>
        private void CreateAndWriteDefaultFile(XmlSerializer serializer, string exePath)
        {
            // put a new Filter object in with default settings
            _trafficDataFilter = new Filter();

            // now write it to the tree
            try
            {
                // serializer
                TextWriter textWriter = new StreamWriter((exePath + "\\video_config.xml"));
                // If Serialize throws, the catch swallows the error and the writer is not
                // disposed.
                serializer.Serialize(textWriter, this._trafficDataFilter);
                serializer = null;
                textWriter.Dispose();
            }
            catch
            {
            }
        }
        #endregion
        #region Detector event generator
        /// <summary>
        /// This function is used to add a detector event handler
        /// </summary>
        /// <param name="det"></param>
        public void AddDetector(Detector det)
        {
            // Each call adds another subscription, so adding the same detector twice takes two
            // pictures per vehicle.
            det.NewTLSData += new Detector.NewTLSDataEventHandler(det_NewTLSData);
        }

        /// <summary>
        /// This function is used to remove a detector event handler
        /// </summary>
        /// <param name="det"></param>
        public void RemoveDetector(Detector det)
        {
            // Delegates are compared by target and method, so a fresh delegate removes an earlier
            // subscription.
            det.NewTLSData -= new Detector.NewTLSDataEventHandler(det_NewTLSData);
        }

        /// <summary>
        /// This function will take a picture whenever there's a vehicle that passes the filter.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="tdd"></param>
        private void det_NewTLSData(object sender, TLSDataDecoded tdd)
        {
            // Data arrives only while media is open and playing, and only vehicles that pass the
            // filter are queued.
            if (this._vlcPlayer != null)
            {
                if (this._vlcPlayer.IsPlaying)
                {
                    if (_trafficDataFilter.SendThruFilter(tdd))
                    {
                        try
                        {
                            // we update the queue. we need the delay based on a distance + time delay. convert from distance to delay here
                            // to simplify we just find delay after we've met the criteria above.
                            _snapshotQueue.Add(_trafficDataFilter.PicCaptureDelayTimeMS
                                + DelayFromDistanceAndSpeed(_trafficDataFilter.PicCaptureDelayDistance,tdd.vehicles[0].v_speed),
                                tdd.VehicleCounter, 
                                tdd.vehicles[0].v_class);
 
                        }
                        catch (IndexOutOfRangeException e)
                        {
                            //tdd.vehicles may be empty, we pass
                        }
                    }
                  
                }
            }
        }

        public void newPassiveTrafficData(Detector det, TLSDataDecoded tdd)
        {
            // Passive data goes through the same path, with a null sender.
            det_NewTLSData(null, tdd);
        }

        /// <summary>
        /// Only the vehicle class is checked here, not detector, length or time window.
        /// </summary>
        public void TakePicture(Byte vehicleClass, int vehicleSpeed, uint vehicleCounter)
        {
            // OpenMedia must have run, because a snapshot requires a player.
            if (_trafficDataFilter.VehicleClassInList(vehicleClass))
            {
                try
                {
                    // delay right now needs to be in ms, so we'll convert it here
                    _snapshotQueue.Add(_trafficDataFilter.PicCaptureDelayTimeMS
                        + DelayFromDistanceAndSpeed(_trafficDataFilter.PicCaptureDelayDistance, (Byte)vehicleSpeed),
                        vehicleCounter,vehicleClass);

                }
                catch (IndexOutOfRangeException e)
                {
                    //tdd.vehicles may be empty, we pass
                }
            }
            
        }


        /// <summary>
        /// Takes a distance in meters and a speed and calculates a delay in ms. Possibly should not be in this class, but may be of
        /// use if anyone expounds upon this class.
        /// </summary>
        /// <param name="distance">Distance in meters</param>
        /// <param name="speed">Speed in km/h</param>
        /// <returns>Delay in ms.</returns>
        private int DelayFromDistanceAndSpeed(int distance, int speed)
        {
            // km/h to m/s, for example 72 km/h gives 20 m/s.
            float speedInMS = speed / 3.6f;
            // At speed 0 no distance delay is added, since the division would give infinity.
            if (speed == 0)
                return 0;
            return (System.Convert.ToInt32((distance / speedInMS) * 1000));
        }
        #endregion
        #region VLC Player
        /// <summary>
        /// Opens a media file.
        /// </summary>
        /// <param name="mediaName">the media name, or source</param>
        public void OpenMedia(String mediaName)
        {
            // we change the media name, but how does this get to the player wrapper we've made
            if (mediaName == String.Empty)
                mediaName = "dshow://";
            // Because webcams use a device name that may or may not include an equal sign and common options.
            // needs to add options prior to opening the media
            if (_trafficDataFilter != null)          //panic if we don't have a xml 
            {
                // if it is from an http or rtsp stream, we need to change the MediaName
                if (_trafficDataFilter.VideoSource.Contains("http:")
                    || _trafficDataFilter.VideoSource.Contains("rtsp:"))
                {
                    // Network streams go to libvlc as the MRL itself; this dereferences
                    // VideoSource, so it must be set.
                    mediaName = String.Copy(_trafficDataFilter.VideoSource);
                }
            }
            // create a new instance, based on our medianame
            using (VlcMedia newMedia = new VlcMedia(_vlcInstance, mediaName))   //good
            { 
                // this is being pushed in from the new interface.
                String _dhow_vdev = ":dshow-vdev=" + _trafficDataFilter.VideoSource;
                // Options are added only to non-http sources; rtsp sources still receive the dshow
                // options.
                if (!mediaName.Contains("http:"))
                {
                    // Audio capture is off, and the device is chosen by the name in VideoSource.
                    newMedia.SetOption(":dshow-adev=none");
                    newMedia.SetOption(_dhow_vdev);

                    // for the Dazzle, we aren't gettings pictures. needs caching args, only 1 picture!
                    // and it is interlaced
                    if (_trafficDataFilter.VideoSource.Contains("DAZZLE"))
                    {
                        newMedia.SetOption(":dshow-caching=20");  // seems to be enough
                        newMedia.SetOption(":dhow-aspect-ratio=4\\:3");
                        newMedia.SetOption(":dshow-chroma=I420"); //Was RV24
                    }
                    // deal with this one
                    else if (_trafficDataFilter.VideoSource.Contains("HP Webcam [VGA]"))
                    {
                        newMedia.SetOption(":dshow-caching=1000");
                        newMedia.SetOption(":dhow-aspect-ratio=3\\:2");
                        newMedia.SetOption(":dshow-chroma=RV16");
                    }
                    //PTZ Truevision 717
                    else if (_trafficDataFilter.VideoSource.Contains("HP Truevision HD"))
                    {
                        newMedia.SetOption(":sout=#transcode{vcodec=h264,acodec=none,vb=0,scale=0,soverlay,"
                                                                             + "sfilter=marq{marquee=%H:%M:%S,position=5}}:file{dst=c:\\Movie.mp4} :no-sout-rtp-sap "
                                                                             + ":no-sout-standard-sap :ttl=1 :sout-keep");
                        newMedia.SetOption("");
                    }
                    // add this to make sure it plays
                    newMedia.SetOption("--dshow-tuner-standard=64");
                    
                } // else we do not add options to the media, libvlc has no info about the input source, which is HTTP



                // Now we need to open the media player. There are two parts.
                // If it has not been opened, then create a new object.
                if (_vlcPlayer == null)
                    _vlcPlayer = new VlcMediaPlayer(newMedia);
                else // give the Media property in the media player the actual VlcMedia object
                     // it has a dispose() method that we call after
                    _vlcPlayer.Media = newMedia;

                // Mark that we have media open
                _mediaOpen = true;
            }

            // Receive pics to hWnd - because we know handle already:
            // added a drawable to VLCMediaPlayer. We will set this here based on the passed in hwnd
            // which is the handle of patPicture
            this._vlcPlayer.Drawable = this._handle;

            // After settings are set, call Play and that will restart the playback in our picturebox
            if (_trafficDataFilter.VideoSource.Contains("DAZZLE"))
                this._vlcPlayer.SetDeinterlace(DeinterlaceMode.x);
            Play();
        }



        /// <summary>
        /// Initiates playback of the VLC media object.
        /// </summary>
        public void Play()
        {
            // Calls libvlc play when paused or stopped and does nothing while already playing;
            // OpenMedia must have created the player first.
            if (this._vlcPlayer.IsPaused || this._vlcPlayer.IsStopped)
            
                this._vlcPlayer.Play();
        }

        /// <summary>
        /// Pauses the VLC media object.
        /// </summary>
        public void Pause()
        {
            // Pauses only while playing, so repeated calls never toggle back to playing.
            if(this._vlcPlayer.IsPlaying)
                this._vlcPlayer.Pause();
        }

        /// <summary>
        /// Stops playback of the VLC media object.
        /// </summary>
        public void Stop()
        {
            // don't call dispose....
            if (this._vlcPlayer != null)
            {
                // The player is only stopped here, not released; Close releases it.
                if (this._vlcPlayer.IsPlaying ||
                    this._vlcPlayer.IsPaused)
                    this._vlcPlayer.Stop();
            }
        }

        #endregion
    }
}
