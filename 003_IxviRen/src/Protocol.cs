using System;
using System.Resources;

namespace IxviRen
{
    /// <summary>
    /// Shared constants for device families, register IDs, message codes and timeouts used across
    /// the library.
    /// </summary>
    public static class Protocol
    {
        public static string[] supportedCultures = { "en-US", "de-DE" };
        public static string DETSoftUpdateCheck = "https://updates.example/download/Version.txt";
        public static string FTPServerRootPath = "ftp://license.example";
        public static int GracePeriod = 5000;
        /// <summary>
        /// Rows follow the BHFamily order (12 rows) and each has 15 columns; an empty string means
        /// no type string exists for that family and column. Adding a family needs a new row in the
        /// same position.
        /// </summary>
        public static readonly string[,] DetTypStringByFamily = new string[,]{{"SYSAZA3-2-F-B-45","SYSAZA3-2-F-F-31","SYSAZA3-2-B-B-31","SYSAZA3-3-F-B-45","SYSAZA3-3-F-F-31","SYSAZA3-5-F-B-45","SYSAZA3-5-F-F-31","SYSAZA3-8-F-B-45","SYSAZA3-8-F-F-31","","","SYSAZA3-2-B-B-45","","",""},
                                    {"","","","","","","","","","SYSAZA3-2-F-L","SYSAZA3-2-F-R","","","",""},
		    						{"SYSAZA4-2-F-B-45","SYSAZA4-2-F-F-31","SYSAZA4-2-B-B-31","SYSAZA4-3-F-B-45","SYSAZA4-3-F-F-31","SYSAZA4-5-F-B-45","SYSAZA4-5-F-F-31","SYSAZA4-8-F-B-45","SYSAZA4-8-F-F-31","","","SYSAZA4-2-B-B-45","","",""},
                                    {"","","","","","","","","","SYSAZA4-2-F-L","SYSAZA4-2-F-R","","","",""},
                                    {"","","","","","","","","","","","","","","SYSAZA1-PIR" },
		    						{"SYSAZA2-PIRUS","","","","","","","","","","","","","",""},
                                    {"TDD1-MW30","TDD1-MW75","","","","","","","","","","","","",""},
		    						{"BS1","BS2","","","","","","","","","","","","",""},
                                    {"POD1","POD1","POD1","","","","","","","","","","","",""},
		    						{"BS2-P","","","","","","","","","","","","","",""},
                                    {"BS2-T","","","","","","","","","","","","","",""},
		    						{"TLS","","","","","","","","","","","","","",""}};

        /// <summary>
        /// Values are implicit 0..11 and serve as the row index into DetTypStringByFamily, so
        /// reordering members shifts the lookup.
        /// </summary>
        public enum BHFamily : byte
        {
            SYSAZA3X_Overhead,
            SYSAZA3X_SideMount,
            SYSAZA4X_Overhead,
            SYSAZA4X_SideMount,
            SYSAZA1_PIR,
            SYSAZA2,
            SYSAZA1_MW,
            PDBS_RFBridge,
            POD,
            BS2_Parking,
            BS2_Traffic,
            TLS
        }

        public enum maxVersionsAllowed
        {
            DetSoftMinVersion = 4, bhVersion = 2, LoaderVersion = 2, BackupRestore = 2
        }

        /// <summary>
        /// Register IDs are not in numeric order; the BS2 block reuses the range 100..105 after
        /// higher IDs, so look up by name, not by position.
        /// </summary>
        public enum UniqueIDs : ushort
        {
            cPCBSerialNumber = 18,
            cDeviceAddress = 19,
            cUSOperationFlag = 28,
            cIDApplicationByte = 32,
            cUSPotiGain = 44,
            cUSPotiClkAdjust = 45,
            cUSPotiClkAdjustTarget = 46,
            cMWSerialNumber = 64,
            cWWDActivateTrigger = 87,
            cWWDMinimumSpeedForTrigger = 88,
            cWWDMinimumAvgSpeedNormalTrafficForTrigger = 89,
            cIRStatusFlagsEnable = 90,
            cTruckTriggerSpeedLimitTooFastForCurve = 111,

            cSYSAZA2RelaysInverted = 113,
            cSYSAZA2FrontLEDActive = 115,
            cSYSAZA2usPermanent = 117,
            cUSvFactor = 123,
            cSYSAZA2syncTX = 139,
            cSYSAZA2usDetectionRange = 141,
            cSYSAZA2EchoDumpDownsampling = 149,
            cSYSAZA2usOnPulses = 150,
            cSYSAZA2usOffPulses = 151,
            cSYSAZA2BackgroundSet = 152,
            cSYSAZA2BackgroundCurrent = 153,
            cSYSAZA2USBlanking = 154,
            cSYSAZA2usDetThreshold = 156,

            cCurrentDistance = 166,

            cUSBackgroundValue = 167,
            cBkgDistance = 169,

            cUSFrequencyTarget = 172,
            cUSFrequency = 173,
            cUSFrequencyActual = 174,

            cSYSAZA2RotX = 182,
            cSYSAZA2RotY = 183,

            cBlanking = 190,

            cUSRingDuration = 192,

            cUSPotiPower = 194,

            cMasterSlave = 198,

            cUSOffPulse = 203,
            cUSStateManager = 204,

            cDetCustomerID = 217,
            cSiteNameLength = 227,

            cSiteName0 = 228,
            cSiteName1 = 229,
            cSiteName2 = 230,
            cSiteName3 = 231,
            cSiteName4 = 232,
            cSiteName5 = 233,
            cSiteName6 = 234,
            cSiteName7 = 235,
            cSiteName8 = 236,
            cSiteName9 = 237,

            cMasterSlaveSync = 248,

            cResetSystem = 263,
            cPermanentMeasurement = 267,
            cUSControl = 268,
            cIREvent = 321,
            cWWDQuietTimeBeforeReadyForWWD = 419,

            cDetSoftCommissioned = 420,
            cDetSoftLaneIndex = 421,
            cDetSoftRes = 422,
            cCameraPictureDimension = 423,
            cCameraTriggerDistance = 424,
            cCameraTransferSize = 425,
            cCameraStatus = 426,
            cCameraTrigger = 427,
            cCameraFlagWWD = 428,
            cCameraFlagQueue = 429,
            cCameraImageRDY = 430,
            cCameraBUSY = 431,
            cCameraOffline = 432,

            cSYSAZA1PIRMountingHeight = 600,
            cSYSAZA1PIRMountingOffset = 601,
            cSYSAZA1PIRvFactor = 602,
            cSYSAZA1PIRSiteSpeedLimit = 603,

            /// <summary>
            /// Two version-specific IDs for the same flag; the one to use depends on the firmware
            /// version.
            /// </summary>
            cSYSAZA3_V150_FzTriggerEnFlag = 698, //Version 1.50

            cSYSAZA3_V140_FzTriggerEnFlag = 675, //Version 1.4

            cSYSAZA1PIRVoltageSupplyVs = 737,
            cSYSAZA1PIRVoltageSystem = 738,
            cSYSAZA1PIRVoltageIR = 739,
            cSYSAZA1PIRVoltageIR1 = 740,
            cSYSAZA1PIRVoltageIR2 = 741,
            cSYSAZA1PIRVoltageIR3 = 742,
            cSYSAZA1PIRVoltageIR4 = 743,

            cBS2APN = 100,
            cBS2User = 101,
            cBS2Passwd = 102,
            cBS2ATOption = 103,
            cBS2SIMPIN = 104,
            cSIMPINused = 105,

            cSYSAZA2DistArray = 1000,
            cSYSAZA2ThresholdArray = 1001,
        };

        /// <summary>
        /// Byte-sized so values can go straight into a frame.
        /// </summary>
        public enum instructions : byte { bootHandler = 1, randomAddress = 4 };

        /// <summary>
        /// First byte of a frame sent to a detector, by where its detector ID sits: offset 1 in
        /// 0x5F and 0xFF frames, offset 5 in a 0x68 long frame.
        /// </summary>
        public enum requests : byte { getPage = 0x5F, normal = 0xFF, bootHandler = 0x68 };

        /// <summary>
        /// First byte of a reply: E5 acknowledges, a 0x10 short frame carries the ID at offset 2.
        /// </summary>
        public enum Responses : byte { Complete = 0xE5, OpaqueResponse = 0x10 };
        
        /// <summary>
        /// Request/response codes grouped by high nibble: each request is followed by its success
        /// and failure replies, e.g. openPort 0x40, portOpened 0x41, portNotOpened 0x42.
        /// </summary>
        public enum IPCommands
        {
            ChallangeRequest = 0x01,
            ChallangeNumber = 0x02,
            ChallangeCode = 0x03,
            ChallangeResult = 0x04,

            getPortList = 0x10,
            PortList = 0x11,

            writeToPort = 0x20,
            responseFromPort = 0x21,
            timoutOnRemotePort = 0x22,

            firmwareData = 0x30,
            firmwareUploadComplet = 0x31,
            firmwareUploadFailed = 0x32,

            openPort = 0x40,
            portOpened = 0x41,
            portNotOpened = 0x42,

            closePort = 0x50,
            portClosed = 0x51,
            portNotClosed = 0x52
        }

        /// <summary>
        /// Frame start bytes for short and long frames, the single-character acknowledge and the
        /// end character.
        /// </summary>
        public enum TLSMessages : byte
        {
            shortFrame = 0x10,
            longFrame = 0x68,
            singleChar = 0xE5,
            endChar = 0x16
        }

        internal enum MessageType : byte
        {
            Unknown = 0,
            TLSSingleByte = 1,
            TLSShortFrame = 2,
            TLSLongFrame = 3,
            OLDProp = 4,
            RENVINEXProp = 5
        }

        /// <summary>
        /// Presumably milliseconds like Timeouts; the network value is the smaller of the two.
        /// </summary>
        public enum RegularTimeouts
        {
            LocalPortReqRes = 200,
            NetworkPortReqRes = 100
        }

        /// <summary>
        /// Low nibble is the function code; FCV, FCB and PRM are flag bits to be OR-ed onto it,
        /// e.g. TrafficData | FCBBit = 0x28.
        /// </summary>
        public enum TLSControlByteReq : byte
        {
            ResetComm = 0x00,
            GetUserData = 0x03,
            GetTickValue = 0x04,
            TrafficData = 0x08,
            DetectorStatus = 0x09,
            FCVBit = 0x10,
            FCBBit = 0x20,
            PRMBit = 0x40
        }

        /// <summary>
        /// Same values as TLSMessages; the decoder switches on these as the first byte of a frame.
        /// </summary>
        public enum TLSMessageType : byte
        {
            Unknown = 0x00,
            TLSSingleByte = 0xE5,
            TLSShortFrame = 0x10,
            TLSLongFrame = 0x68
        }

        /// <summary>
        /// Values are milliseconds and range from 30 for MinimumDelay to 20000 for
        /// EraseApplicationMax.
        /// </summary>
        public enum Timeouts : int
        {
            SaveSeg = 15000, EraseApplicationMax = 20000, InfoResponse = 1000, StandartResponse = 400, EnterBootLoader = 400, ScanForDetectors = 370, KillApplication = 200, WaitTxOff = 20, GraphViewPollData = 100, MinimumDelay = 30
        };

        /// <summary>
        /// Numbering has gaps; the decoder compares Siemens2 against the detector's customer ID
        /// byte.
        /// </summary>
        public enum BHCustomer : byte
        {
            RENVINEX = 0, Braroro1Welrano = 1, Braroro2k4 = 2, Braroro3LORBETO = 3, Braroro4Parkplatz = 4, Renvenor1 = 5, ELMEVEX1 = 7, BS2Gecko = 8, QUADATEC = 11, Siemens1 = 15, Siemens2 = 16, SiemensSYSAZA2PIRUS = 17, CALRALIN1 = 20, BelleBex1 = 25, Veltevan1 = 26, Zentevel = 27, GARVANEX = 28, India = 29, ZENREMEX = 30, LordaDor = 31, ZENREMEX2 = 32, Elbetix = 33 
        };
    }
}
