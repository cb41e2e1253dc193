/*
 * Declares the shared vocabulary the rest of the program uses to talk between parts. It holds
 * delegate types that serve as event and callback signatures, and enums naming the requests and
 * events passed through them. It also holds RF frame and service message kinds, buffer-control and
 * cloud function codes, a node-information struct and a cloud status byte. Several request
 * delegates carry a callback delegate next to their payload, so the receiver can report back when
 * the job is done rather than returning a value. Enum members are numbered by declaration order
 * unless a starting value is given, so reordering members changes the numbers they stand for.
 */
using System;
using PD_X_DetSoft;

namespace PD_X_DetSoft
{
    /// <summary>
    /// Enthält alle globalen Definitonen
    /// </summary>
    // =================================================================================     
    // Event Handler
    public enum TeDetSoftEvent { close, start, restart };

    /// <summary>
    /// Application-level requests pass a single TeDetSoftEvent value: close, start or restart.
    /// </summary>
    public delegate void Event_DetSoft(object sender, TeDetSoftEvent Event);
    public delegate void Event_Picture(System.Drawing.Bitmap picture);
    /// <summary>
    /// A request carries a TePdBsEvent, an untyped object[] whose contents depend on the event, and
    /// an Event_BsCallBack that the handler can invoke with the bsJobElement once the job is
    /// processed.
    /// </summary>
    delegate void Event_Bs(object sender, TePdBsEvent bsEvent, object[] data, Event_BsCallBack callBack);
    delegate void Event_BsCallBack(bsJobElement job); // callBackDelegate
    /// <summary>
    /// Uses the same callback shape as Event_Bs, but its second parameter is a TeTnEvent even
    /// though it is named bsEvent.
    /// </summary>
    delegate void Event_Tn(object sender, TeTnEvent bsEvent, object[] data,Event_BsCallBack callBack);
    delegate void Event_BsPoller(PollerEvent data);
    delegate void Event_PdPoller(PollerEvent data);
    public delegate void Event_OnComData(string message, byte[] data);
    public delegate void Event_OnApplicationInfo(string message);
    public delegate void Event_OnNewKey(string key);
    public delegate void Event_OnSave();
    delegate bool Event_isSnifferOn();
    delegate void Event_onPrint(string txt);
    delegate void Event_OnSnifferModeChange(bool on);
    delegate void Event_OnFormClose();
    delegate void Event_OnRfData(byte[] data, string info);
    delegate bool Event_OnSaveTnListToDisk(string pfad);
    delegate bool Event_OnLoadTnListFromDisk(string pfad);
    delegate void Event_OnLoadFirmware(int listIndex);
    delegate void Event_OnShowParameter(int listIndex);
    delegate void Event_OnShowHistory(int listIndex);
    delegate void Event_OnTraceRfDataOnOff(int listIndex,bool off);
    delegate void Event_callBack(PollerEvent job);
    /// <summary>
    /// Raw bytes and a descriptive jobInfo text travel together with an Event_callBack that
    /// receives the resulting PollerEvent.
    /// </summary>
    delegate void Event_OnUserDataJob(byte[] data,string jobInfo, Event_callBack callBack);
    delegate void Event_OnRemoveTnByAdress(macAdresse adr,Event_callBack callBack);
    delegate bool Event_OnJob();
    delegate void Event_OnLoopFwUploadTest(int listIndex,bool loopFwUploadTest); 
    delegate void Event_OnAbort(int listIndex); 
    // =================================================================================


    public enum TePdPollerEvent
    {
        txRxFrame,
        resetTls,
        close,
        toggleLogger
    };


    /// <summary>
    /// Numbering starts at 2, so the following members take 3, 4 and 5 in order (PdUserDataSetRfMsg
    /// = 3, PdUserDataCloud = 5); inserting a member shifts every later value.
    /// </summary>
    public enum TePdUserDataTyp
    {
        PdUserDataBufferCtr = 2,
        PdUserDataSetRfMsg,
        PdUserDataSetTime,
        PdUserDataCloud
    }

    // =================================================================================
    // ALLE PD FUNKTION !!

    enum TePdBsEvent
    {
        /// <summary>
        /// Members are numbered implicitly from 0 (adTn = 0, removeTnByListIndex = 1, and so on),
        /// so the order alone defines each value.
        /// </summary>
        adTn,
        removeTnByListIndex,
        removeTnByMacAdresse,
        removeAllTn,
        dumpRfQueue,
        setNetWorkTime,
        getNetWorkTime,
        resetStatus,
        resetTlsQueue,
        resetRfQueue,
        setShellInfo,
        rxReceived,
        rxNotReceived,
        loadTnList,
        showParameterList,
        showTnList,
        loadFwToAll,
        tnInfo,
        resetBs,
        makePicture,
        close,
        logBsPages,
        TnEigenschaftenAnzeigen,
        toggleLogger,
        tnResourceChange,
        tnStatusChangeInfo,
        getCloudAccessData,
        getCik,
        setCik
    }

    enum TeTnEvent
    {
        getPage,
        setParam,
        closeParamView,
        newLogFile
    }

    public enum TePdBufferCtrFkt
    {
        PdBufferCtrRfDataBuf,
        PdBufferCtrRfQueue,
        PdBufferCtrActualFlag,
        PdBufferCtrGetMsgOnIndex,
        PdBufferCtrAddTn,
        PdBufferCtrRemoveTn,
        PdBufferCtrRemoveAllTn,
        PdBufferCtrGetNodeInfo,
        PdBufferCtrResetNodeInfo,
        PdBufferCtrResetGui,
    }

    /// <summary>
    /// TeRfFrameTyp
    /// </summary>
    public enum TeRfFrameTyp
    {
        RfFrameTypeShort,
        RfFrameTypeServiceMsg,
        RfFrameTypeGetPage,
        RfFrameTypeSetParamByUid,
        RfFrameTypeDtu,
        RfFrameTypeFw,
        RfFrameTypeRemoteLog
    }

    /// <summary>
    /// TeRfServiceMsgTyp
    /// </summary>
    public enum TeRfServiceMsgTyp
    {
        RfServiceMsgReStart,
        RfServiceMsgHello,
        RfServiceMsgGetSnapShot,
        RfServiceMsgError,
        /// <summary>
        /// Members with the RfFrameType prefix still belong to this enum's numbering, e.g.
        /// RfFrameTypeNodeInfo = 4 here, which is not a TeRfFrameTyp value.
        /// </summary>
        RfFrameTypeNodeInfo,
        RfFrameTypeResetSwap,
        RfFrameTypeLoadFwIfCompleteValid,
        RfFrameTypeRaportMissingUploadFrames,
        RfFrameTypeLoadFwIfValid,
        RfFrameTypeLoadHashWrong,
        RfFrameTypeFLEmpty,
        RfFrameServiceMsgGetTime
    }
    // =================================================================================

    // =================================================================================
    // Node Info Struct
    struct TsDetNodeInfo
    {
        /// <summary>
        /// A default-initialized TsDetNodeInfo has valid false, every number 0 and both times
        /// DateTime.MinValue.
        /// </summary>
        internal bool valid;
        internal UInt16 family;
        internal UInt16 device;
        internal UInt16 pdid;
        internal UInt16 customerId;
        internal UInt16 hwRev;
        internal DateTime timeOfInfo;
        internal DateTime timeRequest;
    }
    // =================================================================================

    // =================================================================================
    public enum TePdCloudFkt
    {
        /// <summary>
        /// Values 0 to 2 reuse the PdBufferCtr prefix but are numbered separately from
        /// TePdBufferCtrFkt.
        /// </summary>
        PdBufferCtrGetCik,
        PdBufferCtrSetCik,
        PdBufferCtrGetAccessData
    }
    // =================================================================================

    /// <summary>
    /// Global Konstanten
    /// </summary>
    public enum CloudStatus : byte
    {
        /// <summary>
        /// Stored as a byte; NotSet = 0 through DontUseCloud = 6 in declaration order.
        /// </summary>
        NotSet,
        SNVendorRetrieved,
        CIKLoaded,
        CIKReceived,
        CIKValid,
        CIKInvalid,
        DontUseCloud
    }
}
