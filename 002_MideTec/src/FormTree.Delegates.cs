/*
 * Declares the delegate types this partial form class passes to Invoke so that work begun on
 * another thread can run on the thread that owns the form and its tree view. It also declares four
 * public delegate types whose first parameter is the sender, and a small enum that names which
 * property of a form a setter changes. Each private delegate's parameter list and return type must
 * match the method it wraps exactly, or the method group will not convert to it.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using System.Deployment.Application;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime;
using System.Management;

using LorbeTec;
using IxviRen;
using TelmeTro;



namespace MideTec
{
    public partial class FormTree : Form, IMessageFromChildForm
    {
        #region private delegates
        // Used for Invoke
        private delegate void AddCOMPortsToRemoteSiteDelegate(IPPort remoteSite, String[] COMPortNames);
        private delegate void AddCloudDevicetoTreeDelegate(object sender, CloudDevice device);
        /// <summary>
        /// Control.Invoke hands back the wrapped method's return value as object, so a caller using
        /// this delegate must cast the result to TreeNode.
        /// </summary>
        private delegate TreeNode AddCloudeToTreeDelegate(string username);
        private delegate void AddDataportToCloudDeviceDelegate(object sender, Dataport dataport);
        private delegate TreeNode AddDetectorToCOMPortDelegate(TreeNode[] COMPortNode, Detector det, string name);
        private delegate void AddPODToTreeNodeDelegate(TreeNode tn, GUIPod pod);
        private delegate void AddPortalToTreeDelegate(Portal portal, TreeNode parent);
        private delegate void AddRemoteSiteToTreeDelegate(IPPort remoteSite);
        private delegate void AnimUpdateDelegate(Object state);
        private delegate void ChangeCloudDeviceNameDelegate(object sender, string newName);
        private delegate void ChangeIDDelegate(Detector det);
        private delegate void ClosePortDelegate(COMPort p);
        private delegate void CloudDeviceUpdateHandlerDelegate(object sender, BS2StatusUpdate update);
        private delegate void ExpandNodeDelegate(TreeNode[] COMPortNode);
        /// <summary>
        /// As with other value-returning delegates here, the Invoke result arrives as object and
        /// must be cast back to TreeNode[] before use.
        /// </summary>
        private delegate TreeNode[] FindOwnerDelegate(string name, bool searchchildren);
        private delegate void OpenCOMPortDelegate(COMPort p);
        private delegate void OpenTDA1COMPortDelegate(COMPort p);
        private delegate void PerformClickDelegate(ToolStripMenuItem tsmi);
        private delegate void RefreshNodeDelegate(COMPort sourcePort, Detector detector);
        private delegate void RemoveNodeDelegate(TreeNode tn);
        private delegate void RemovePODFromTreeDelegate(GUIPod pod);
        private delegate void RemovePortalFromTreeDelegate(Portal portal);
        private delegate void SaveNewDETSoftInstallerDelegate(string installerFilenameFullPath);
        private delegate void ScanForDetectorsCustomRangeDelegate(COMPort p, int firstID, int lastID, bool quietMode);
        private delegate void ScanForDetectorsDelegate(COMPort p);
        private delegate void SelectNodeDelegate(TreeNode tn);
        private delegate void SetCursorDelegate(Cursor cursor);
        /// <summary>
        /// newValue is typed as object so that one delegate type can serve every FormProperty
        /// member; the receiving method must cast it to the type that member needs.
        /// </summary>
        private delegate void SetFormPropertyDelegate(Form f, FormProperty p, object newValue);
        private delegate void SetNodeTextDelegate(TreeNode tn, string text);
        private delegate void SetupProgressBarDelegate(string LabelText, bool EnableCancel, Color color, bool EnableRemainder);
        private delegate void ShowDelayMessageDelegate(string text, int waitTimeSec);
        /// <summary>
        /// The DialogResult comes back from Invoke boxed as object, so callers must unbox it to
        /// read which button was pressed.
        /// </summary>
        private delegate DialogResult ShowMessageBoxDelegate(string message, string caption, MessageBoxButtons buttons);
        private delegate void ToolStripMenuItemClickDelegate();
        /// <summary>
        /// The bool result is likewise boxed through Invoke and has to be cast back to bool.
        /// </summary>
        private delegate bool TreeNodeContainsStringDelegate(TreeNode tn, string text);
        private delegate void UpdateCursorDelegate(Cursor cursor);
        private delegate void UpdateImageDelegate(TreeNode tn);
        private delegate void UpdatePortImageDelegate(TreeNode tn, int ImageIndex);
        private delegate void UpdatePortMenuAvailabilityDelegate();
        private delegate void UpdateProgressBarDelegate(int value, int remainder);
        private delegate void UpdateRemainingTimeDelegate(int value);
        private delegate void UpdateTreeNodeImageDelegate(TreeNode tn, int imgIndex);
        private delegate void UpdateUserLevelMenuDelegate(UserLevel uL);
        /// <summary>
        /// This delegate and the next have identical signatures but are distinct types, so an
        /// instance of one cannot be assigned to the other without creating a new delegate.
        /// </summary>
        private delegate void baseStationCIKUpdateDelegate(object sender, IBaseStation baseStation);
        private delegate void baseStationSNUpdateDelegate(object sender, IBaseStation baseStation);

        /// <summary>
        /// These public delegates are nested inside FormTree, so outside code names them as
        /// FormTree.COMPortPreRemoveDelegate and so on.
        /// </summary>
        public delegate void COMPortPreRemoveDelegate(object sender, COMPort port);
        public delegate void DetectorPreDeleteDelegate(object sender, Detector det);
        public delegate void UpdateTreeViewPODIconDelegate(object sender, PODStatusByte status);
        public delegate void UpdateTreeViewSYSAZAIconDelegate(object sender, CloudTrafficData trafficData, SYSAZAStatusByte status);
        #endregion

        /// <summary>
        /// Backed by byte, so a value cast from byte 0 is Size and 1 is Location.
        /// </summary>
        private enum FormProperty : byte
        {
            Size = 0,
            Location = 1,
        }
    }
}
