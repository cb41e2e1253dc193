using System.Collections.Generic;

namespace IxviRen
{
    /// <summary>
    /// Registry of the dialogs and functions in use, one per port (and one for the whole program):
    /// a function is granted once and refused again until it is released.
    /// </summary>
    public class GUIFunctionManager
    {
        /// <summary>
        /// The program shows the refusal text "StringF" + (1000 + value), so values start at 1.
        /// </summary>
        public enum Functions
        {
            A_dialog = 1, A_dialog2, AutoConfig, BackupDetector, BackupIniFiles, C_W1dialog, C_W2dialog,
            CameraDialog, ChangeDetectorID, DAUConfig, DETECTOR_GRAPH, DETECTOR_VEHICLEPROFILE,
            DET_MEMORY_DET_SPECIFIC_Q3_1_Q3_2, DET_MEMORY_Q3_0, DET_WATCHDOG, DPD_Q0_4_COMMUNICATION_MONITOR,
            DetectorProperties, EditDetectorID, FE_W0dialog, FileAbout, FileDetSoftSettings, FormPortLogger,
            FormPortLoggerEmpty, FormPortSniffer, GUIFunc_DisplaySettings, GraphForm, LoadDetParDescFile,
            LoadIniFiles, Options, PDBaseStation, PORTLOGGER, PortScanRange, Portbackup, Portrestore,
            RAC_button, Refresh_button, RestoreDetector, SNIFFER, SYSAZA1Config, SYSAZA2Config,
            SetDetectorOnline, SideMountConfig, TDA1_Q0_8_COMMUNICATION_MONITOR, UploadFirmware
        }

        private readonly HashSet<Functions> _inUse = new HashSet<Functions>();

        public bool checkAndUse(Functions f)
        {
            Functions reason;
            return checkAndUse(f, out reason);
        }

        /// <summary>
        /// Takes f if it is free and returns true; otherwise returns false, and reason names the
        /// function in use that refused it.
        /// </summary>
        public bool checkAndUse(Functions f, out Functions reason)
        {
            reason = f;
            lock (_inUse)
            {
                return _inUse.Add(f);
            }
        }

        public void Release(Functions f)
        {
            lock (_inUse)
            {
                _inUse.Remove(f);
            }
        }

        public void ClearAll()
        {
            lock (_inUse)
            {
                _inUse.Clear();
            }
        }
    }
}
