using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using IxviRen.Properties;

namespace IxviRen
{
    /// <summary>
    /// The camera of a SYSAZA4 detector (families 2 and 3). Its settings and status are the camera
    /// parameters 423 to 432 of the detector; a picture is fetched in packets of FrameSize bytes
    /// with the getParam command 0x55, whose reply carries the picture length (2 bytes, little
    /// endian) and the packet's bytes. Local settings (folder, interval, watermark) are the
    /// Camera_* settings of IxviRenSettings.
    /// </summary>
    public class Camera : IDisposable
    {
        public enum PictureDimensionEnum { Dim_160_120 = 0, Dim_320_240 = 1, Dim_640_480 = 2 }
        public enum FrameSizeEnum { Size_64_Bytes = 0, Size_128_Bytes = 1 }
        [Flags]
        public enum TriggerEnum { None = 0, Queue = 1, WWDButton = 2 }
        [Flags]
        public enum Watermarks { None = 0, TimeStamp = 1, DeviceID = 2, SiteName = 4, VehicleData = 8 }

        public delegate void CameraBusyDelegate(object sender, bool IsBusy);
        public delegate void CameraErrorDelegate(object sender, bool Error);
        public delegate void CameraOnlineStatusUpdateDelegate(object sender, bool Online);
        public delegate void CameraPictureReadyDelegate(object sender, bool PictureReady);
        public delegate void PictureArrivedDelegate(object sender, Image image);
        public delegate void LoadPictureProgressUpdateDelegate(object sender, int percentage);
        public delegate void FrameSizeChangedDelegate(object sender, FrameSizeEnum framesize);
        public delegate void PictureDimensionChangedDelegate(object sender, PictureDimensionEnum newDim);
        public delegate void TriggerChangedDelegate(object sender, TriggerEnum newTrigger);

        public event CameraBusyDelegate CameraBusy;
        public event CameraErrorDelegate CameraError;
        public event CameraOnlineStatusUpdateDelegate CameraOnlineStatusUpdate;
        public event CameraPictureReadyDelegate CameraPictureReady;
        public event PictureArrivedDelegate PictureArrived;
        public event LoadPictureProgressUpdateDelegate LoadPictureProgressUpdate;
        public event FrameSizeChangedDelegate FrameSizeChanged;
        public event PictureDimensionChangedDelegate PictureDimensionChanged;
        public event TriggerChangedDelegate TriggerChanged;

        internal const byte GetPictureCommand = 0x55;

        private readonly Detector _det;
        private PictureDimensionEnum _dimension = PictureDimensionEnum.Dim_320_240;
        private FrameSizeEnum _frameSize = FrameSizeEnum.Size_64_Bytes;
        private TriggerEnum _trigger = TriggerEnum.None;
        private TimeSpan _autoCaptureInterval = TimeSpan.Zero;
        private DirectoryInfo _folder;
        private Watermarks _watermark = Watermarks.None;
        private bool _useWatermark;
        private bool _busy, _error, _online, _pictureReady;
        private Image _mostRecentPicture;
        private Timer _captureTimer;
        private bool _paused;
        // picture transfer in progress: bytes so far and the announced length (-1: not known yet)
        private MemoryStream _picture;
        private int _pictureLength = -1;
        private bool _loadAfterCapture;

        public Camera(Detector det)
        {
            _det = det;
            _det.ParamValueUpdateAll += _det_ParamValueUpdateAll;
            _det.RawResponseMessage += _det_RawResponseMessage;
            LoadDefaults();
        }

        #region properties
        public PictureDimensionEnum PictureDimension
        {
            get { return _dimension; }
            set { _dimension = value; WriteParam(Protocol.UniqueIDs.cCameraPictureDimension, (int)value); }
        }
        public FrameSizeEnum FrameSize
        {
            get { return _frameSize; }
            set { _frameSize = value; WriteParam(Protocol.UniqueIDs.cCameraTransferSize, (int)value); }
        }
        public TriggerEnum Trigger
        {
            get { return _trigger; }
            set
            {
                _trigger = value;
                WriteParam(Protocol.UniqueIDs.cCameraFlagQueue, (value & TriggerEnum.Queue) == TriggerEnum.Queue ? 1 : 0);
                WriteParam(Protocol.UniqueIDs.cCameraFlagWWD, (value & TriggerEnum.WWDButton) == TriggerEnum.WWDButton ? 1 : 0);
            }
        }
        /// <summary>
        /// Zero or less turns periodic capture off; otherwise a picture is taken and stored on disk
        /// every interval.
        /// </summary>
        public TimeSpan AutoCaptureInterval
        {
            get { return _autoCaptureInterval; }
            set { _autoCaptureInterval = value; RestartCaptureTimer(); }
        }
        public bool CapturePeriodically { get { return _autoCaptureInterval > TimeSpan.Zero; } }
        public DirectoryInfo CapturedPicturesFolder { get { return _folder; } set { if (value != null) _folder = value; } }
        public bool UseWatermark { get { return _useWatermark; } set { _useWatermark = value; } }
        public Watermarks Watermark { get { return _watermark; } set { _watermark = value; } }
        public bool IsBusy { get { return _busy; } }
        public bool HasError { get { return _error; } }
        public bool IsOnline { get { return _online; } }
        public bool PictureReady { get { return _pictureReady; } }
        public Image MostRecentPicture { get { return _mostRecentPicture; } }
        #endregion properties

        #region settings
        private void LoadDefaults()
        {
            IxviRenSettings s = SelbeFenLib.GetSelbeFenLib().GetSynchronizedSettings();
            _dimension = (PictureDimensionEnum)s.Camera_PicDimension;
            _frameSize = (FrameSizeEnum)s.Camera_PacketSize;
            _autoCaptureInterval = s.Camera_CaptureInterval > 0 ? TimeSpan.FromMinutes(s.Camera_CaptureInterval) : TimeSpan.Zero;
            _folder = new DirectoryInfo(s.Camera_PathForCapturedImages);
            _watermark = (Watermarks)s.Camera_WatermarkSettings;
            _useWatermark = _watermark != Watermarks.None;
        }

        public void SaveAsDefault()
        {
            IxviRenSettings s = SelbeFenLib.GetSelbeFenLib().GetSynchronizedSettings();
            s.Camera_PicDimension = (int)_dimension;
            s.Camera_PacketSize = (int)_frameSize;
            s.Camera_CaptureInterval = CapturePeriodically ? (int)_autoCaptureInterval.TotalMinutes : -1;
            s.Camera_PathForCapturedImages = _folder.FullName;
            s.Camera_WatermarkSettings = _useWatermark ? (int)_watermark : 0;
            s.Save();
        }
        #endregion settings

        #region commands
        /// <summary>
        /// Loads the saved defaults and starts periodic capture; with sendToCamera the picture
        /// dimension, frame size and trigger are also written to the detector.
        /// </summary>
        public void Initialize()
        {
            Initialize(true);
        }

        public void Initialize(bool sendToCamera)
        {
            LoadDefaults();
            if (sendToCamera)
            {
                PictureDimension = _dimension;
                FrameSize = _frameSize;
                Trigger = _trigger;
            }
            RestartCaptureTimer();
        }

        /// <summary>
        /// Reads the page(s) holding the camera parameters; the values arrive through the
        /// detector's page update.
        /// </summary>
        public void QueryCameraSettings()
        {
            ReadPageOf(Protocol.UniqueIDs.cCameraPictureDimension);
            ReadPageOf(Protocol.UniqueIDs.cCameraFlagQueue);
        }

        public void GetStatus()
        {
            ReadPageOf(Protocol.UniqueIDs.cCameraStatus);
            ReadPageOf(Protocol.UniqueIDs.cCameraOffline);
        }

        public void TakeNLoadPicture()
        {
            _loadAfterCapture = true;
            WriteParam(Protocol.UniqueIDs.cCameraTrigger, 1);
            GetStatus();
        }

        /// <summary>
        /// Requests the stored picture from its first packet on.
        /// </summary>
        public void LoadPicture()
        {
            _loadAfterCapture = false;
            _picture = new MemoryStream();
            _pictureLength = -1;
            RequestPacket(0);
        }

        public void Abort()
        {
            _loadAfterCapture = false;
            if (_picture != null)
            {
                _picture = null;
                if (LoadPictureProgressUpdate != null)
                    LoadPictureProgressUpdate(this, -1);
            }
        }

        public void ClearCameraMemory()
        {
            WriteParam(Protocol.UniqueIDs.cCameraImageRDY, 0);
        }

        public void ResetCamera()
        {
            Abort();
            WriteParam(Protocol.UniqueIDs.cCameraStatus, 0);
        }

        public void ResetCommunication()
        {
            Abort();
            GetStatus();
        }

        public void Pause()
        {
            _paused = true;
            Abort();
        }

        public void Resume()
        {
            _paused = false;
        }

        public void Dispose()
        {
            Abort();
            if (_captureTimer != null)
                _captureTimer.Dispose();
            _captureTimer = null;
            _det.ParamValueUpdateAll -= _det_ParamValueUpdateAll;
            _det.RawResponseMessage -= _det_RawResponseMessage;
        }

        /// <summary>
        /// Saves the picture as a JPEG named after the detector and the time, with the chosen
        /// watermark items written into its top left corner.
        /// </summary>
        public string StorePictureOnDisk(Bitmap picture)
        {
            if (picture == null)
                return null;
            DateTime now = DateTime.Now;
            using (Bitmap bmp = new Bitmap(picture))
            {
                if (_useWatermark && (_watermark != Watermarks.None))
                {
                    string text = string.Empty;
                    if ((_watermark & Watermarks.TimeStamp) == Watermarks.TimeStamp) text += now.ToString("yyyy-MM-dd HH:mm:ss") + " ";
                    if ((_watermark & Watermarks.DeviceID) == Watermarks.DeviceID) text += "ID " + _det.IDOfDetector + " ";
                    if ((_watermark & Watermarks.SiteName) == Watermarks.SiteName) text += _det.FWSiteName;
                    using (Graphics g = Graphics.FromImage(bmp))
                    using (Font f = new Font(FontFamily.GenericSansSerif, 8))
                        g.DrawString(text.Trim(), f, Brushes.Yellow, 2, 2);
                }
                string file = System.IO.Path.Combine(_folder.FullName,
                    string.Format("CAM_{0}_{1}.jpg", _det.IDOfDetector, now.ToString("yyyyMMdd_HHmmss")));
                bmp.Save(file, ImageFormat.Jpeg);
                return file;
            }
        }
        #endregion commands

        #region detector traffic
        private void ReadPageOf(Protocol.UniqueIDs id)
        {
            DetParam dp = (_det.IniFile == null) ? null : _det.IniFile.GetParamByID((ushort)id);
            if (dp != null)
                _det.GetParameterValuePage(dp.pageNr);
        }

        private void WriteParam(Protocol.UniqueIDs id, int value)
        {
            if ((_det.IniFile != null) && (_det.IniFile.GetParamByID((ushort)id) != null))
                _det.SetRawParamAsync((int)id, value);
        }

        private void RequestPacket(int index)
        {
            byte size = (byte)(_frameSize == FrameSizeEnum.Size_128_Bytes ? 128 : 64);
            byte[] msg = new byte[8];
            msg[0] = 0x5F;
            msg[1] = _det.IDOfDetector;
            msg[2] = GetPictureCommand;
            msg[3] = 3;
            msg[4] = (byte)(index & 0xFF);
            msg[5] = (byte)(index >> 8);
            msg[6] = size;
            msg[7] = _det.AddChecksum(msg);
            _det.SendRawMsgASync(msg);
        }

        private void _det_RawResponseMessage(object sender, byte[] msg)
        {
            MemoryStream picture = _picture;
            if ((picture == null) || (msg == null) || (msg.Length < 7) || (msg[0] != 0x5F) || (msg[2] != GetPictureCommand))
                return;
            int len = msg[3] - 2;
            _pictureLength = msg[4] | (msg[5] << 8);
            if (len > 0)
                picture.Write(msg, 6, len);
            if ((len > 0) && (picture.Length < _pictureLength))
            {
                if (LoadPictureProgressUpdate != null)
                    LoadPictureProgressUpdate(this, (int)(100 * picture.Length / _pictureLength));
                RequestPacket((int)(picture.Length / (_frameSize == FrameSizeEnum.Size_128_Bytes ? 128 : 64)));
                return;
            }
            _picture = null;
            if (LoadPictureProgressUpdate != null)
                LoadPictureProgressUpdate(this, -1);
            try
            {
                picture.Position = 0;
                _mostRecentPicture = Image.FromStream(picture);
            }
            catch (ArgumentException)
            {
                SetFlag(ref _error, true, CameraError);
                return;
            }
            if (PictureArrived != null)
                PictureArrived(this, _mostRecentPicture);
            if (CapturePeriodically && (_folder != null) && _folder.Exists)
                StorePictureOnDisk((Bitmap)_mostRecentPicture);
        }

        private void _det_ParamValueUpdateAll(object sender, DetParamValue dpv)
        {
            int value;
            try { value = Convert.ToInt32(dpv.RawValue); }
            catch (Exception) { return; }
            switch ((Protocol.UniqueIDs)dpv.detParam.paramID)
            {
                case Protocol.UniqueIDs.cCameraPictureDimension:
                    _dimension = (PictureDimensionEnum)value;
                    if (PictureDimensionChanged != null) PictureDimensionChanged(this, _dimension);
                    break;
                case Protocol.UniqueIDs.cCameraTransferSize:
                    _frameSize = (FrameSizeEnum)value;
                    if (FrameSizeChanged != null) FrameSizeChanged(this, _frameSize);
                    break;
                case Protocol.UniqueIDs.cCameraFlagQueue:
                    _trigger = value != 0 ? (_trigger | TriggerEnum.Queue) : (_trigger & ~TriggerEnum.Queue);
                    if (TriggerChanged != null) TriggerChanged(this, _trigger);
                    break;
                case Protocol.UniqueIDs.cCameraFlagWWD:
                    _trigger = value != 0 ? (_trigger | TriggerEnum.WWDButton) : (_trigger & ~TriggerEnum.WWDButton);
                    if (TriggerChanged != null) TriggerChanged(this, _trigger);
                    break;
                case Protocol.UniqueIDs.cCameraStatus:
                    SetFlag(ref _error, value != 0, CameraError);
                    break;
                case Protocol.UniqueIDs.cCameraBUSY:
                    SetFlag(ref _busy, value != 0, CameraBusy);
                    break;
                case Protocol.UniqueIDs.cCameraOffline:
                    bool online = value == 0;
                    _online = online;
                    if (CameraOnlineStatusUpdate != null) CameraOnlineStatusUpdate(this, online);
                    break;
                case Protocol.UniqueIDs.cCameraImageRDY:
                    _pictureReady = value != 0;
                    if (CameraPictureReady != null) CameraPictureReady(this, _pictureReady);
                    if (_pictureReady && _loadAfterCapture)
                        LoadPicture();
                    else if (!_pictureReady && _loadAfterCapture)
                        GetStatus();
                    break;
            }
        }

        private void SetFlag(ref bool flag, bool value, Delegate handler)
        {
            flag = value;
            if (handler != null)
                handler.DynamicInvoke(this, value);
        }

        private void RestartCaptureTimer()
        {
            if (_captureTimer != null)
                _captureTimer.Dispose();
            _captureTimer = null;
            if (CapturePeriodically)
                _captureTimer = new Timer(delegate (object o) { if (!_paused && (_picture == null)) TakeNLoadPicture(); },
                                          null, _autoCaptureInterval, _autoCaptureInterval);
        }
        #endregion detector traffic
    }
}
