/*
 * Serializable snapshot pairing a detector's backup values, keyed by UInt16, with the detector's
 * IniFile reference, model text, firmware version and revision, PDID and family, all read once at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IxviRen
{
    [Serializable]
    public class BackupData   
    {
        private Dictionary<UInt16, String> _backupData;
        public Dictionary<UInt16, String> Data
        { get { return _backupData; } }

        public String DetectorModel;
        public Int32 FirmwareVersion;
        public Int32 FirmwareRevision;
        public Int32 BackupRestoreFileVersion;
        public Int32 PDID;
        public Int32 Family;
        public IniFile inifile;

        public BackupData(Dictionary<UInt16, String> bd, Detector det)
        {
            _backupData = bd;
            inifile = det.IniFile;
            DetectorModel = det.ToString();
            FirmwareVersion = det.FWVersion;
            FirmwareRevision = det.FWRevision;
            // The backup/restore format version is fixed at 2 for every instance.
            BackupRestoreFileVersion = 2;
            PDID = det.FWPDID;
            Family = det.BHFamily;
        }
    }
}
