namespace MideTec
{
    partial class FormTree
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormTree));
            this.contextMenuPort = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemPortOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemOpenTDA1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortClose = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortRange = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemPortAddDetector = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortScan = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortRAC = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemPortLogger = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSniffer = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemBaudRate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemBaudRate2400 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemBaudRate9600 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemBaudRate19200 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemBaudRate38400 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortSetToID1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortAssignCIK = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortResetSyncTimer = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTreeForm = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItemFile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemFileOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemFileSave = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemFileProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemFileExit = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemEditCut = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemEditCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemEditPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemEditDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemView = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemViewScanForPorts = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemViewAddRemoteSite = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemViewAddRemoteSiteCloud = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemViewAddRemoteSiteOutstation = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemViewSiteSetup = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemViewArrange = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemViewLanguage = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemViewLanguageChange = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemViewUserLevel = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemViewUserlevelChange = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemViewMapView = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemViewLogView = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemViewCheckVideo = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPort = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetector = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemHelpContents = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemHelpCheckForUpdates = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemHelpLicense = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuDetector = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemDetectorGetPODs = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemBaseStationPDBSSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorStartLogger = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorSetCIK = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemDetectorGraphview = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorVideo = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorOnline = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorChangeID = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorConfigureWWD = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorChangeType = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorW0 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorW1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorW2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorW3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorW4 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorW5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorS1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorS2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorRAC = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemDetectorBackup = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorRestore = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorReloadDefFile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorPrint = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorAutoconfig = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorUploadFirmware = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorChangeSIM = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemDetectorVehicleProfile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorRWParam = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorCheckSYSAZA1Voltages = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDetectorSortPODs = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripCancelButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.HPMainForm = new System.Windows.Forms.HelpProvider();
            this.tbDragTarget = new System.Windows.Forms.TextBox();
            this.contextMenuRemoteSite = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemIPConnect = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemIPDisconnect = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemIPGetCOMPorts = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuUnconfiguredDetector = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuUnconfiguredDetectorAutoConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuUnconfiguredDetectorOtherOperations = new System.Windows.Forms.ToolStripMenuItem();
            this.textToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuTDA1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemTDA1Config = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTDA1DetectorAccess = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuPortal = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolstripMenuItemPortalGetDevices = new System.Windows.Forms.ToolStripMenuItem();
            this.toolstripMenuItemPortalAddDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.toolstripMenuItemPortalAddDeviceBS2P = new System.Windows.Forms.ToolStripMenuItem();
            this.toolstripMenuItemPortalAddDeviceBS2T = new System.Windows.Forms.ToolStripMenuItem();
            this.toolstripMenuItemPortalRename = new System.Windows.Forms.ToolStripMenuItem();
            this.toolstripMenuItemPortalDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuitemPortalViewRawJson = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuBaseStation = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemPortalDeviceGetDataports = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortalDeviceAddDetector = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortalDeviceAddDetectorsFromFile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortalDeviceSortPODs = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortalDeviceUpdateStatus = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortalDeviceAutoupdate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortalDeviceAutoUpdateToEasyPark = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortalDeviceStartLogger = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortalDeviceViewOnMap = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemPortalDeviceRename = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortalDeviceDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemCloudObjectRawJson = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemCloudObjectViewJobList = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemCloudObjectViewHistory = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemCloudObjectExportHistory = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemCloudObjectCopyCIKToClipboard = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemPortalDeviceLongPollInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortalDeviceUploadFirmware = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortalDeviceProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuPOD1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemCloudPODViewOnMap = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortalDevicePOD1Rename = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPortalDevicePOD1Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemCloudPODViewRawJson = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemCloudPODCopyRIDToClipboard = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuCloud = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemCloudRefreshPortalList = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemCloudAddPortal = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemCloudDisconnect = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemCloudViewRawJson = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemCloudDeleteAccount = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemCloudUserProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.viewHToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuPort.SuspendLayout();
            this.menuTreeForm.SuspendLayout();
            this.contextMenuDetector.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.contextMenuRemoteSite.SuspendLayout();
            this.contextMenuUnconfiguredDetector.SuspendLayout();
            this.contextMenuTDA1.SuspendLayout();
            this.contextMenuPortal.SuspendLayout();
            this.contextMenuBaseStation.SuspendLayout();
            this.contextMenuPOD1.SuspendLayout();
            this.contextMenuCloud.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuPort
            // 
            this.contextMenuPort.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemPortOpen,
            this.toolStripMenuItemOpenTDA1,
            this.toolStripMenuItemPortClose,
            this.toolStripMenuItemPortRange,
            this.toolStripSeparator3,
            this.toolStripMenuItemPortAddDetector,
            this.toolStripMenuItemPortScan,
            this.toolStripMenuItemPortDelete,
            this.toolStripMenuItemPortRAC,
            this.toolStripMenuItemPortSettings,
            this.toolStripSeparator4,
            this.toolStripMenuItemPortLogger,
            this.toolStripMenuItemSniffer,
            this.toolStripMenuItemBaudRate,
            this.toolStripMenuItemPortSetToID1,
            this.toolStripMenuItemPortAssignCIK,
            this.toolStripMenuItemPortResetSyncTimer,
            this.toolStripMenuItemPortProperties});
            this.contextMenuPort.Name = "contextMenuTreeView";
            resources.ApplyResources(this.contextMenuPort, "contextMenuPort");
            // 
            // toolStripMenuItemPortOpen
            // 
            this.toolStripMenuItemPortOpen.Name = "toolStripMenuItemPortOpen";
            resources.ApplyResources(this.toolStripMenuItemPortOpen, "toolStripMenuItemPortOpen");
            this.toolStripMenuItemPortOpen.Text = MideTec.Properties.Resources.String561;
            this.toolStripMenuItemPortOpen.Click += new System.EventHandler(this.toolStripMenuItemPortOpen_Click);
            // 
            // toolStripMenuItemOpenTDA1
            // 
            this.toolStripMenuItemOpenTDA1.Name = "toolStripMenuItemOpenTDA1";
            resources.ApplyResources(this.toolStripMenuItemOpenTDA1, "toolStripMenuItemOpenTDA1");
            this.toolStripMenuItemOpenTDA1.Click += new System.EventHandler(this.toolStripMenuItemOpenTDA1_Click);
            // 
            // toolStripMenuItemPortClose
            // 
            this.toolStripMenuItemPortClose.Name = "toolStripMenuItemPortClose";
            resources.ApplyResources(this.toolStripMenuItemPortClose, "toolStripMenuItemPortClose");
            this.toolStripMenuItemPortClose.Text = MideTec.Properties.Resources.String562;
            this.toolStripMenuItemPortClose.Click += new System.EventHandler(this.toolStripMenuItemPortClose_Click);
            // 
            // toolStripMenuItemPortRange
            // 
            this.toolStripMenuItemPortRange.Name = "toolStripMenuItemPortRange";
            resources.ApplyResources(this.toolStripMenuItemPortRange, "toolStripMenuItemPortRange");
            this.toolStripMenuItemPortRange.Text = MideTec.Properties.Resources.String563;
            this.toolStripMenuItemPortRange.Click += new System.EventHandler(this.toolStripMenuItemPortRange_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // toolStripMenuItemPortAddDetector
            // 
            this.toolStripMenuItemPortAddDetector.Name = "toolStripMenuItemPortAddDetector";
            resources.ApplyResources(this.toolStripMenuItemPortAddDetector, "toolStripMenuItemPortAddDetector");
            this.toolStripMenuItemPortAddDetector.Click += new System.EventHandler(this.toolStripMenuItemPortAddDetector_Click);
            // 
            // toolStripMenuItemPortScan
            // 
            this.toolStripMenuItemPortScan.Name = "toolStripMenuItemPortScan";
            resources.ApplyResources(this.toolStripMenuItemPortScan, "toolStripMenuItemPortScan");
            this.toolStripMenuItemPortScan.Text = MideTec.Properties.Resources.String564;
            this.toolStripMenuItemPortScan.Click += new System.EventHandler(this.toolStripMenuItemPortScan_Click);
            // 
            // toolStripMenuItemPortDelete
            // 
            this.toolStripMenuItemPortDelete.Name = "toolStripMenuItemPortDelete";
            resources.ApplyResources(this.toolStripMenuItemPortDelete, "toolStripMenuItemPortDelete");
            this.toolStripMenuItemPortDelete.Text = MideTec.Properties.Resources.String565;
            this.toolStripMenuItemPortDelete.Click += new System.EventHandler(this.toolStripMenuItemPortDelete_Click);
            // 
            // toolStripMenuItemPortRAC
            // 
            this.toolStripMenuItemPortRAC.Name = "toolStripMenuItemPortRAC";
            resources.ApplyResources(this.toolStripMenuItemPortRAC, "toolStripMenuItemPortRAC");
            this.toolStripMenuItemPortRAC.Text = MideTec.Properties.Resources.String184;
            this.toolStripMenuItemPortRAC.Click += new System.EventHandler(this.toolStripMenuItemPortRAC_Click);
            // 
            // toolStripMenuItemPortSettings
            // 
            this.toolStripMenuItemPortSettings.Name = "toolStripMenuItemPortSettings";
            resources.ApplyResources(this.toolStripMenuItemPortSettings, "toolStripMenuItemPortSettings");
            this.toolStripMenuItemPortSettings.Text = MideTec.Properties.Resources.String566;
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // toolStripMenuItemPortLogger
            // 
            this.toolStripMenuItemPortLogger.Name = "toolStripMenuItemPortLogger";
            resources.ApplyResources(this.toolStripMenuItemPortLogger, "toolStripMenuItemPortLogger");
            this.toolStripMenuItemPortLogger.Text = MideTec.Properties.Resources.String567;
            this.toolStripMenuItemPortLogger.Click += new System.EventHandler(this.toolStripMenuItemPortLogger_Click);
            // 
            // toolStripMenuItemSniffer
            // 
            this.toolStripMenuItemSniffer.Name = "toolStripMenuItemSniffer";
            resources.ApplyResources(this.toolStripMenuItemSniffer, "toolStripMenuItemSniffer");
            this.toolStripMenuItemSniffer.Text = MideTec.Properties.Resources.String568;
            this.toolStripMenuItemSniffer.Click += new System.EventHandler(this.toolStripMenuItemPortSniffer_Click);
            // 
            // toolStripMenuItemBaudRate
            // 
            this.toolStripMenuItemBaudRate.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemBaudRate2400,
            this.toolStripMenuItemBaudRate9600,
            this.toolStripMenuItemBaudRate19200,
            this.toolStripMenuItemBaudRate38400});
            this.toolStripMenuItemBaudRate.Name = "toolStripMenuItemBaudRate";
            resources.ApplyResources(this.toolStripMenuItemBaudRate, "toolStripMenuItemBaudRate");
            // 
            // toolStripMenuItemBaudRate2400
            // 
            this.toolStripMenuItemBaudRate2400.Name = "toolStripMenuItemBaudRate2400";
            resources.ApplyResources(this.toolStripMenuItemBaudRate2400, "toolStripMenuItemBaudRate2400");
            this.toolStripMenuItemBaudRate2400.Click += new System.EventHandler(this.toolStripMenuItemBaudRate2400_Click);
            // 
            // toolStripMenuItemBaudRate9600
            // 
            this.toolStripMenuItemBaudRate9600.Name = "toolStripMenuItemBaudRate9600";
            resources.ApplyResources(this.toolStripMenuItemBaudRate9600, "toolStripMenuItemBaudRate9600");
            this.toolStripMenuItemBaudRate9600.Click += new System.EventHandler(this.toolStripMenuItemBaudRate9600_Click);
            // 
            // toolStripMenuItemBaudRate19200
            // 
            this.toolStripMenuItemBaudRate19200.Name = "toolStripMenuItemBaudRate19200";
            resources.ApplyResources(this.toolStripMenuItemBaudRate19200, "toolStripMenuItemBaudRate19200");
            this.toolStripMenuItemBaudRate19200.Click += new System.EventHandler(this.toolStripMenuItemBaudRate19200_Click);
            // 
            // toolStripMenuItemBaudRate38400
            // 
            this.toolStripMenuItemBaudRate38400.Name = "toolStripMenuItemBaudRate38400";
            resources.ApplyResources(this.toolStripMenuItemBaudRate38400, "toolStripMenuItemBaudRate38400");
            this.toolStripMenuItemBaudRate38400.Click += new System.EventHandler(this.toolStripMenuItemBaudRate38400_Click);
            // 
            // toolStripMenuItemPortSetToID1
            // 
            this.toolStripMenuItemPortSetToID1.Name = "toolStripMenuItemPortSetToID1";
            resources.ApplyResources(this.toolStripMenuItemPortSetToID1, "toolStripMenuItemPortSetToID1");
            this.toolStripMenuItemPortSetToID1.Click += new System.EventHandler(this.toolStripMenuItemPortSetToID1_Click);
            // 
            // toolStripMenuItemPortAssignCIK
            // 
            this.toolStripMenuItemPortAssignCIK.Name = "toolStripMenuItemPortAssignCIK";
            resources.ApplyResources(this.toolStripMenuItemPortAssignCIK, "toolStripMenuItemPortAssignCIK");
            this.toolStripMenuItemPortAssignCIK.Click += new System.EventHandler(this.toolStripMenuItemPortAssignCIK_Click);
            // 
            // toolStripMenuItemPortResetSyncTimer
            // 
            resources.ApplyResources(this.toolStripMenuItemPortResetSyncTimer, "toolStripMenuItemPortResetSyncTimer");
            this.toolStripMenuItemPortResetSyncTimer.Name = "toolStripMenuItemPortResetSyncTimer";
            this.toolStripMenuItemPortResetSyncTimer.Click += new System.EventHandler(this.toolStripMenuItemPortResetSyncTimer_Click);
            // 
            // toolStripMenuItemPortProperties
            // 
            this.toolStripMenuItemPortProperties.Name = "toolStripMenuItemPortProperties";
            resources.ApplyResources(this.toolStripMenuItemPortProperties, "toolStripMenuItemPortProperties");
            this.toolStripMenuItemPortProperties.Click += new System.EventHandler(this.toolStripMenuItemPortProperties_Click);
            // 
            // menuTreeForm
            // 
            this.menuTreeForm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemFile,
            this.toolStripMenuItemEdit,
            this.toolStripMenuItemView,
            this.toolStripMenuItemPort,
            this.toolStripMenuItemDetector,
            this.toolStripMenuItemHelp});
            resources.ApplyResources(this.menuTreeForm, "menuTreeForm");
            this.menuTreeForm.Name = "menuTreeForm";
            this.menuTreeForm.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            // 
            // toolStripMenuItemFile
            // 
            this.toolStripMenuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemFileOpen,
            this.toolStripMenuItemFileSave,
            this.toolStripSeparator1,
            this.toolStripMenuItemFileProperties,
            this.toolStripMenuItemFileExit});
            this.toolStripMenuItemFile.Name = "toolStripMenuItemFile";
            resources.ApplyResources(this.toolStripMenuItemFile, "toolStripMenuItemFile");
            this.toolStripMenuItemFile.Text = MideTec.Properties.Resources.String500;
            // 
            // toolStripMenuItemFileOpen
            // 
            resources.ApplyResources(this.toolStripMenuItemFileOpen, "toolStripMenuItemFileOpen");
            this.toolStripMenuItemFileOpen.Name = "toolStripMenuItemFileOpen";
            this.toolStripMenuItemFileOpen.Text = MideTec.Properties.Resources.String501;
            this.toolStripMenuItemFileOpen.Click += new System.EventHandler(this.toolStripMenuItemFileOpen_Click);
            // 
            // toolStripMenuItemFileSave
            // 
            resources.ApplyResources(this.toolStripMenuItemFileSave, "toolStripMenuItemFileSave");
            this.toolStripMenuItemFileSave.Name = "toolStripMenuItemFileSave";
            this.toolStripMenuItemFileSave.Text = MideTec.Properties.Resources.String502;
            this.toolStripMenuItemFileSave.Click += new System.EventHandler(this.toolStripMenuItemFileSave_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // toolStripMenuItemFileProperties
            // 
            this.toolStripMenuItemFileProperties.Name = "toolStripMenuItemFileProperties";
            resources.ApplyResources(this.toolStripMenuItemFileProperties, "toolStripMenuItemFileProperties");
            this.toolStripMenuItemFileProperties.Text = MideTec.Properties.Resources.String503;
            this.toolStripMenuItemFileProperties.Click += new System.EventHandler(this.toolStripMenuItemFileDetSoftSettings_Click);
            // 
            // toolStripMenuItemFileExit
            // 
            this.toolStripMenuItemFileExit.Name = "toolStripMenuItemFileExit";
            resources.ApplyResources(this.toolStripMenuItemFileExit, "toolStripMenuItemFileExit");
            this.toolStripMenuItemFileExit.Text = MideTec.Properties.Resources.String504;
            this.toolStripMenuItemFileExit.Click += new System.EventHandler(this.menuTreeFileExit_Click);
            // 
            // toolStripMenuItemEdit
            // 
            this.toolStripMenuItemEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemEditCut,
            this.toolStripMenuItemEditCopy,
            this.toolStripMenuItemEditPaste,
            this.toolStripMenuItemEditDelete});
            resources.ApplyResources(this.toolStripMenuItemEdit, "toolStripMenuItemEdit");
            this.toolStripMenuItemEdit.Name = "toolStripMenuItemEdit";
            this.toolStripMenuItemEdit.Text = MideTec.Properties.Resources.String520;
            // 
            // toolStripMenuItemEditCut
            // 
            this.toolStripMenuItemEditCut.Name = "toolStripMenuItemEditCut";
            resources.ApplyResources(this.toolStripMenuItemEditCut, "toolStripMenuItemEditCut");
            this.toolStripMenuItemEditCut.Text = MideTec.Properties.Resources.String521;
            // 
            // toolStripMenuItemEditCopy
            // 
            this.toolStripMenuItemEditCopy.Name = "toolStripMenuItemEditCopy";
            resources.ApplyResources(this.toolStripMenuItemEditCopy, "toolStripMenuItemEditCopy");
            this.toolStripMenuItemEditCopy.Text = MideTec.Properties.Resources.String522;
            // 
            // toolStripMenuItemEditPaste
            // 
            this.toolStripMenuItemEditPaste.Name = "toolStripMenuItemEditPaste";
            resources.ApplyResources(this.toolStripMenuItemEditPaste, "toolStripMenuItemEditPaste");
            this.toolStripMenuItemEditPaste.Text = MideTec.Properties.Resources.String523;
            // 
            // toolStripMenuItemEditDelete
            // 
            this.toolStripMenuItemEditDelete.Name = "toolStripMenuItemEditDelete";
            resources.ApplyResources(this.toolStripMenuItemEditDelete, "toolStripMenuItemEditDelete");
            this.toolStripMenuItemEditDelete.Text = MideTec.Properties.Resources.String524;
            // 
            // toolStripMenuItemView
            // 
            this.toolStripMenuItemView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemViewScanForPorts,
            this.toolStripMenuItemViewAddRemoteSite,
            this.toolStripMenuItemViewSiteSetup,
            this.toolStripMenuItemViewArrange,
            this.toolStripMenuItemViewLanguage,
            this.toolStripMenuItemViewUserLevel,
            this.toolStripMenuItemViewMapView,
            this.toolStripMenuItemViewLogView,
            this.toolStripMenuItemViewCheckVideo});
            this.toolStripMenuItemView.Name = "toolStripMenuItemView";
            resources.ApplyResources(this.toolStripMenuItemView, "toolStripMenuItemView");
            this.toolStripMenuItemView.Text = MideTec.Properties.Resources.String540;
            // 
            // toolStripMenuItemViewScanForPorts
            // 
            this.toolStripMenuItemViewScanForPorts.Name = "toolStripMenuItemViewScanForPorts";
            resources.ApplyResources(this.toolStripMenuItemViewScanForPorts, "toolStripMenuItemViewScanForPorts");
            this.toolStripMenuItemViewScanForPorts.Text = MideTec.Properties.Resources.String541;
            this.toolStripMenuItemViewScanForPorts.Click += new System.EventHandler(this.toolStripMenuItemViewScanForNewPorts_Click);
            // 
            // toolStripMenuItemViewAddRemoteSite
            // 
            this.toolStripMenuItemViewAddRemoteSite.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemViewAddRemoteSiteCloud,
            this.toolStripMenuItemViewAddRemoteSiteOutstation});
            this.toolStripMenuItemViewAddRemoteSite.Name = "toolStripMenuItemViewAddRemoteSite";
            resources.ApplyResources(this.toolStripMenuItemViewAddRemoteSite, "toolStripMenuItemViewAddRemoteSite");
            this.toolStripMenuItemViewAddRemoteSite.Text = MideTec.Properties.Resources.String542;
            // 
            // toolStripMenuItemViewAddRemoteSiteCloud
            // 
            this.toolStripMenuItemViewAddRemoteSiteCloud.Name = "toolStripMenuItemViewAddRemoteSiteCloud";
            resources.ApplyResources(this.toolStripMenuItemViewAddRemoteSiteCloud, "toolStripMenuItemViewAddRemoteSiteCloud");
            this.toolStripMenuItemViewAddRemoteSiteCloud.Click += new System.EventHandler(this.toolStripMenuItemViewAddRemoteSiteCloud_Click);
            // 
            // toolStripMenuItemViewAddRemoteSiteOutstation
            // 
            this.toolStripMenuItemViewAddRemoteSiteOutstation.Name = "toolStripMenuItemViewAddRemoteSiteOutstation";
            resources.ApplyResources(this.toolStripMenuItemViewAddRemoteSiteOutstation, "toolStripMenuItemViewAddRemoteSiteOutstation");
            this.toolStripMenuItemViewAddRemoteSiteOutstation.Click += new System.EventHandler(this.toolStripMenuItemViewAddRemoteSite_Click);
            // 
            // toolStripMenuItemViewSiteSetup
            // 
            this.toolStripMenuItemViewSiteSetup.Name = "toolStripMenuItemViewSiteSetup";
            resources.ApplyResources(this.toolStripMenuItemViewSiteSetup, "toolStripMenuItemViewSiteSetup");
            this.toolStripMenuItemViewSiteSetup.Click += new System.EventHandler(this.menuTreeViewSiteSetup_Click);
            // 
            // toolStripMenuItemViewArrange
            // 
            this.toolStripMenuItemViewArrange.Name = "toolStripMenuItemViewArrange";
            resources.ApplyResources(this.toolStripMenuItemViewArrange, "toolStripMenuItemViewArrange");
            this.toolStripMenuItemViewArrange.Text = MideTec.Properties.Resources.String543;
            this.toolStripMenuItemViewArrange.Click += new System.EventHandler(this.menuTreeViewArrange_Click);
            // 
            // toolStripMenuItemViewLanguage
            // 
            this.toolStripMenuItemViewLanguage.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemViewLanguageChange});
            this.toolStripMenuItemViewLanguage.Name = "toolStripMenuItemViewLanguage";
            resources.ApplyResources(this.toolStripMenuItemViewLanguage, "toolStripMenuItemViewLanguage");
            // 
            // toolStripMenuItemViewLanguageChange
            // 
            this.toolStripMenuItemViewLanguageChange.Name = "toolStripMenuItemViewLanguageChange";
            resources.ApplyResources(this.toolStripMenuItemViewLanguageChange, "toolStripMenuItemViewLanguageChange");
            this.toolStripMenuItemViewLanguageChange.Text = MideTec.Properties.Resources.String155;
            this.toolStripMenuItemViewLanguageChange.Click += new System.EventHandler(this.menuTreeViewLanguageChange_Click);
            // 
            // toolStripMenuItemViewUserLevel
            // 
            this.toolStripMenuItemViewUserLevel.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemViewUserlevelChange});
            this.toolStripMenuItemViewUserLevel.Name = "toolStripMenuItemViewUserLevel";
            resources.ApplyResources(this.toolStripMenuItemViewUserLevel, "toolStripMenuItemViewUserLevel");
            // 
            // toolStripMenuItemViewUserlevelChange
            // 
            this.toolStripMenuItemViewUserlevelChange.Name = "toolStripMenuItemViewUserlevelChange";
            resources.ApplyResources(this.toolStripMenuItemViewUserlevelChange, "toolStripMenuItemViewUserlevelChange");
            this.toolStripMenuItemViewUserlevelChange.Text = MideTec.Properties.Resources.String155;
            this.toolStripMenuItemViewUserlevelChange.Click += new System.EventHandler(this.toolStripMenuItemViewUserlevelChange_Click);
            // 
            // toolStripMenuItemViewMapView
            // 
            this.toolStripMenuItemViewMapView.Name = "toolStripMenuItemViewMapView";
            resources.ApplyResources(this.toolStripMenuItemViewMapView, "toolStripMenuItemViewMapView");
            this.toolStripMenuItemViewMapView.Click += new System.EventHandler(this.toolStripMenuItemViewMapView_Click);
            // 
            // toolStripMenuItemViewLogView
            // 
            this.toolStripMenuItemViewLogView.Name = "toolStripMenuItemViewLogView";
            resources.ApplyResources(this.toolStripMenuItemViewLogView, "toolStripMenuItemViewLogView");
            this.toolStripMenuItemViewLogView.Click += new System.EventHandler(this.toolStripMenuItemViewLogView_Click);
            // 
            // toolStripMenuItemViewCheckVideo
            // 
            this.toolStripMenuItemViewCheckVideo.Name = "toolStripMenuItemViewCheckVideo";
            resources.ApplyResources(this.toolStripMenuItemViewCheckVideo, "toolStripMenuItemViewCheckVideo");
            this.toolStripMenuItemViewCheckVideo.Click += new System.EventHandler(this.toolStripMenuItemViewCheckVideo_Click);
            // 
            // toolStripMenuItemPort
            // 
            this.toolStripMenuItemPort.Name = "toolStripMenuItemPort";
            resources.ApplyResources(this.toolStripMenuItemPort, "toolStripMenuItemPort");
            this.toolStripMenuItemPort.Text = MideTec.Properties.Resources.String560;
            // 
            // toolStripMenuItemDetector
            // 
            this.toolStripMenuItemDetector.Name = "toolStripMenuItemDetector";
            resources.ApplyResources(this.toolStripMenuItemDetector, "toolStripMenuItemDetector");
            this.toolStripMenuItemDetector.Text = MideTec.Properties.Resources.String580;
            // 
            // toolStripMenuItemHelp
            // 
            this.toolStripMenuItemHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemHelpContents,
            this.toolStripMenuItemHelpCheckForUpdates,
            this.toolStripMenuItemHelpAbout,
            this.toolStripMenuItemHelpLicense});
            this.toolStripMenuItemHelp.Name = "toolStripMenuItemHelp";
            resources.ApplyResources(this.toolStripMenuItemHelp, "toolStripMenuItemHelp");
            this.toolStripMenuItemHelp.Text = MideTec.Properties.Resources.String600;
            // 
            // toolStripMenuItemHelpContents
            // 
            this.toolStripMenuItemHelpContents.Name = "toolStripMenuItemHelpContents";
            resources.ApplyResources(this.toolStripMenuItemHelpContents, "toolStripMenuItemHelpContents");
            this.toolStripMenuItemHelpContents.Text = MideTec.Properties.Resources.String601;
            this.toolStripMenuItemHelpContents.Click += new System.EventHandler(this.toolStripMenuItemHelpContents_Click);
            // 
            // toolStripMenuItemHelpCheckForUpdates
            // 
            this.toolStripMenuItemHelpCheckForUpdates.Name = "toolStripMenuItemHelpCheckForUpdates";
            resources.ApplyResources(this.toolStripMenuItemHelpCheckForUpdates, "toolStripMenuItemHelpCheckForUpdates");
            this.toolStripMenuItemHelpCheckForUpdates.Click += new System.EventHandler(this.toolStripMenuItemHelpCheckForUpdates_Click);
            // 
            // toolStripMenuItemHelpAbout
            // 
            this.toolStripMenuItemHelpAbout.Name = "toolStripMenuItemHelpAbout";
            resources.ApplyResources(this.toolStripMenuItemHelpAbout, "toolStripMenuItemHelpAbout");
            this.toolStripMenuItemHelpAbout.Text = MideTec.Properties.Resources.String602;
            this.toolStripMenuItemHelpAbout.Click += new System.EventHandler(this.toolStripMenuItemAbout_Click);
            // 
            // toolStripMenuItemHelpLicense
            // 
            this.toolStripMenuItemHelpLicense.Name = "toolStripMenuItemHelpLicense";
            resources.ApplyResources(this.toolStripMenuItemHelpLicense, "toolStripMenuItemHelpLicense");
            this.toolStripMenuItemHelpLicense.Click += new System.EventHandler(this.menuTreeHelpLicense_Click);
            // 
            // contextMenuDetector
            // 
            this.contextMenuDetector.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemDetectorGetPODs,
            this.toolStripMenuItemBaseStationPDBSSettings,
            this.toolStripMenuItemDetectorStartLogger,
            this.toolStripMenuItemDetectorSetCIK,
            this.toolStripSeparator7,
            this.toolStripMenuItemDetectorGraphview,
            this.toolStripMenuItemDetectorVideo,
            this.toolStripMenuItemDetectorOnline,
            this.toolStripMenuItemDetectorChangeID,
            this.toolStripMenuItemDetectorConfigureWWD,
            this.toolStripMenuItemDetectorChangeType,
            this.toolStripMenuItemDetectorRAC,
            this.toolStripMenuItemDetectorDelete,
            this.toolStripSeparator2,
            this.toolStripMenuItemDetectorBackup,
            this.toolStripMenuItemDetectorRestore,
            this.toolStripMenuItemDetectorReloadDefFile,
            this.toolStripMenuItemDetectorPrint,
            this.toolStripMenuItemDetectorAutoconfig,
            this.toolStripMenuItemDetectorUploadFirmware,
            this.toolStripMenuItemDetectorChangeSIM,
            this.toolStripMenuItemDetectorProperties,
            this.toolStripSeparator5,
            this.toolStripMenuItemDetectorVehicleProfile,
            this.toolStripMenuItemDetectorRWParam,
            this.toolStripMenuItemDetectorCheckSYSAZA1Voltages,
            this.toolStripMenuItemDetectorSortPODs});
            this.contextMenuDetector.Name = "contextMenuDetector";
            resources.ApplyResources(this.contextMenuDetector, "contextMenuDetector");
            this.contextMenuDetector.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuDetector_Opening);
            // 
            // toolStripMenuItemDetectorGetPODs
            // 
            this.toolStripMenuItemDetectorGetPODs.Name = "toolStripMenuItemDetectorGetPODs";
            resources.ApplyResources(this.toolStripMenuItemDetectorGetPODs, "toolStripMenuItemDetectorGetPODs");
            this.toolStripMenuItemDetectorGetPODs.Click += new System.EventHandler(this.toolStripMenuItemBaseStationSettings_Click);
            // 
            // toolStripMenuItemBaseStationPDBSSettings
            // 
            this.toolStripMenuItemBaseStationPDBSSettings.Name = "toolStripMenuItemBaseStationPDBSSettings";
            resources.ApplyResources(this.toolStripMenuItemBaseStationPDBSSettings, "toolStripMenuItemBaseStationPDBSSettings");
            this.toolStripMenuItemBaseStationPDBSSettings.Click += new System.EventHandler(this.toolStripMenuItemBaseStationSettings_Click);
            // 
            // toolStripMenuItemDetectorStartLogger
            // 
            this.toolStripMenuItemDetectorStartLogger.Name = "toolStripMenuItemDetectorStartLogger";
            resources.ApplyResources(this.toolStripMenuItemDetectorStartLogger, "toolStripMenuItemDetectorStartLogger");
            this.toolStripMenuItemDetectorStartLogger.Click += new System.EventHandler(this.toolStripMenuItemPortalDeviceStartLogger_Click);
            // 
            // toolStripMenuItemDetectorSetCIK
            // 
            this.toolStripMenuItemDetectorSetCIK.Name = "toolStripMenuItemDetectorSetCIK";
            resources.ApplyResources(this.toolStripMenuItemDetectorSetCIK, "toolStripMenuItemDetectorSetCIK");
            this.toolStripMenuItemDetectorSetCIK.Click += new System.EventHandler(this.toolStripMenuItemDetectorSetCIK_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
            // 
            // toolStripMenuItemDetectorGraphview
            // 
            this.toolStripMenuItemDetectorGraphview.Name = "toolStripMenuItemDetectorGraphview";
            resources.ApplyResources(this.toolStripMenuItemDetectorGraphview, "toolStripMenuItemDetectorGraphview");
            this.toolStripMenuItemDetectorGraphview.Text = MideTec.Properties.Resources.String581;
            this.toolStripMenuItemDetectorGraphview.Click += new System.EventHandler(this.toolStripMenuItemDetectorGraph_Click);
            // 
            // toolStripMenuItemDetectorVideo
            // 
            this.toolStripMenuItemDetectorVideo.Name = "toolStripMenuItemDetectorVideo";
            resources.ApplyResources(this.toolStripMenuItemDetectorVideo, "toolStripMenuItemDetectorVideo");
            this.toolStripMenuItemDetectorVideo.Click += new System.EventHandler(this.toolStripMenuItemDetectorVideo_click);
            // 
            // toolStripMenuItemDetectorOnline
            // 
            this.toolStripMenuItemDetectorOnline.Name = "toolStripMenuItemDetectorOnline";
            resources.ApplyResources(this.toolStripMenuItemDetectorOnline, "toolStripMenuItemDetectorOnline");
            this.toolStripMenuItemDetectorOnline.Text = MideTec.Properties.Resources.String582;
            this.toolStripMenuItemDetectorOnline.Click += new System.EventHandler(this.toolStripMenuItemDetectorOnline_Click);
            // 
            // toolStripMenuItemDetectorChangeID
            // 
            this.toolStripMenuItemDetectorChangeID.Name = "toolStripMenuItemDetectorChangeID";
            resources.ApplyResources(this.toolStripMenuItemDetectorChangeID, "toolStripMenuItemDetectorChangeID");
            this.toolStripMenuItemDetectorChangeID.Text = MideTec.Properties.Resources.String583;
            this.toolStripMenuItemDetectorChangeID.Click += new System.EventHandler(this.toolStripMenuItemDetectorChangeID_Click);
            // 
            // toolStripMenuItemDetectorConfigureWWD
            // 
            this.toolStripMenuItemDetectorConfigureWWD.Name = "toolStripMenuItemDetectorConfigureWWD";
            resources.ApplyResources(this.toolStripMenuItemDetectorConfigureWWD, "toolStripMenuItemDetectorConfigureWWD");
            this.toolStripMenuItemDetectorConfigureWWD.Click += new System.EventHandler(this.toolStripMenuItemDetectorConfigureWWD_Click);
            // 
            // toolStripMenuItemDetectorChangeType
            // 
            this.toolStripMenuItemDetectorChangeType.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemDetectorW0,
            this.toolStripMenuItemDetectorW1,
            this.toolStripMenuItemDetectorW2,
            this.toolStripMenuItemDetectorW3,
            this.toolStripMenuItemDetectorW4,
            this.toolStripMenuItemDetectorW5,
            this.toolStripMenuItemDetectorS1,
            this.toolStripMenuItemDetectorS2});
            this.toolStripMenuItemDetectorChangeType.Name = "toolStripMenuItemDetectorChangeType";
            resources.ApplyResources(this.toolStripMenuItemDetectorChangeType, "toolStripMenuItemDetectorChangeType");
            // 
            // toolStripMenuItemDetectorW0
            // 
            this.toolStripMenuItemDetectorW0.Name = "toolStripMenuItemDetectorW0";
            resources.ApplyResources(this.toolStripMenuItemDetectorW0, "toolStripMenuItemDetectorW0");
            this.toolStripMenuItemDetectorW0.Click += new System.EventHandler(this.toolStripMenuItemDetectorW0_Click);
            // 
            // toolStripMenuItemDetectorW1
            // 
            this.toolStripMenuItemDetectorW1.Name = "toolStripMenuItemDetectorW1";
            resources.ApplyResources(this.toolStripMenuItemDetectorW1, "toolStripMenuItemDetectorW1");
            this.toolStripMenuItemDetectorW1.Click += new System.EventHandler(this.toolStripMenuItemDetectorW1_Click);
            // 
            // toolStripMenuItemDetectorW2
            // 
            this.toolStripMenuItemDetectorW2.Name = "toolStripMenuItemDetectorW2";
            resources.ApplyResources(this.toolStripMenuItemDetectorW2, "toolStripMenuItemDetectorW2");
            this.toolStripMenuItemDetectorW2.Click += new System.EventHandler(this.toolStripMenuItemDetectorW2_Click);
            // 
            // toolStripMenuItemDetectorW3
            // 
            this.toolStripMenuItemDetectorW3.Name = "toolStripMenuItemDetectorW3";
            resources.ApplyResources(this.toolStripMenuItemDetectorW3, "toolStripMenuItemDetectorW3");
            this.toolStripMenuItemDetectorW3.Click += new System.EventHandler(this.toolStripMenuItemDetectorW3_Click);
            // 
            // toolStripMenuItemDetectorW4
            // 
            this.toolStripMenuItemDetectorW4.Name = "toolStripMenuItemDetectorW4";
            resources.ApplyResources(this.toolStripMenuItemDetectorW4, "toolStripMenuItemDetectorW4");
            this.toolStripMenuItemDetectorW4.Click += new System.EventHandler(this.toolStripMenuItemDetectorW4_Click);
            // 
            // toolStripMenuItemDetectorW5
            // 
            this.toolStripMenuItemDetectorW5.Name = "toolStripMenuItemDetectorW5";
            resources.ApplyResources(this.toolStripMenuItemDetectorW5, "toolStripMenuItemDetectorW5");
            this.toolStripMenuItemDetectorW5.Click += new System.EventHandler(this.toolStripMenuItemDetectorW5_Click);
            // 
            // toolStripMenuItemDetectorS1
            // 
            this.toolStripMenuItemDetectorS1.Name = "toolStripMenuItemDetectorS1";
            resources.ApplyResources(this.toolStripMenuItemDetectorS1, "toolStripMenuItemDetectorS1");
            this.toolStripMenuItemDetectorS1.Click += new System.EventHandler(this.toolStripMenuItemDetectorS1_Click);
            // 
            // toolStripMenuItemDetectorS2
            // 
            this.toolStripMenuItemDetectorS2.Name = "toolStripMenuItemDetectorS2";
            resources.ApplyResources(this.toolStripMenuItemDetectorS2, "toolStripMenuItemDetectorS2");
            this.toolStripMenuItemDetectorS2.Click += new System.EventHandler(this.toolStripMenuItemDetectorS2_Click);
            // 
            // toolStripMenuItemDetectorRAC
            // 
            this.toolStripMenuItemDetectorRAC.Name = "toolStripMenuItemDetectorRAC";
            resources.ApplyResources(this.toolStripMenuItemDetectorRAC, "toolStripMenuItemDetectorRAC");
            this.toolStripMenuItemDetectorRAC.Text = MideTec.Properties.Resources.String184;
            this.toolStripMenuItemDetectorRAC.Click += new System.EventHandler(this.toolStripMenuItemPortRAC_Click);
            // 
            // toolStripMenuItemDetectorDelete
            // 
            this.toolStripMenuItemDetectorDelete.Name = "toolStripMenuItemDetectorDelete";
            resources.ApplyResources(this.toolStripMenuItemDetectorDelete, "toolStripMenuItemDetectorDelete");
            this.toolStripMenuItemDetectorDelete.Text = MideTec.Properties.Resources.String584;
            this.toolStripMenuItemDetectorDelete.Click += new System.EventHandler(this.toolStripMenuItemDetectorDelete_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // toolStripMenuItemDetectorBackup
            // 
            this.toolStripMenuItemDetectorBackup.Name = "toolStripMenuItemDetectorBackup";
            resources.ApplyResources(this.toolStripMenuItemDetectorBackup, "toolStripMenuItemDetectorBackup");
            this.toolStripMenuItemDetectorBackup.Click += new System.EventHandler(this.toolStripMenuItemDetectorBackup_Click);
            // 
            // toolStripMenuItemDetectorRestore
            // 
            this.toolStripMenuItemDetectorRestore.Name = "toolStripMenuItemDetectorRestore";
            resources.ApplyResources(this.toolStripMenuItemDetectorRestore, "toolStripMenuItemDetectorRestore");
            this.toolStripMenuItemDetectorRestore.Click += new System.EventHandler(this.toolStripMenuItemDetectorRestore_Click);
            // 
            // toolStripMenuItemDetectorReloadDefFile
            // 
            this.toolStripMenuItemDetectorReloadDefFile.Name = "toolStripMenuItemDetectorReloadDefFile";
            resources.ApplyResources(this.toolStripMenuItemDetectorReloadDefFile, "toolStripMenuItemDetectorReloadDefFile");
            this.toolStripMenuItemDetectorReloadDefFile.Text = MideTec.Properties.Resources.String591;
            this.toolStripMenuItemDetectorReloadDefFile.Click += new System.EventHandler(this.toolStripMenuItemDetectorReloadParameterDescriptor_Click);
            // 
            // toolStripMenuItemDetectorPrint
            // 
            this.toolStripMenuItemDetectorPrint.Name = "toolStripMenuItemDetectorPrint";
            resources.ApplyResources(this.toolStripMenuItemDetectorPrint, "toolStripMenuItemDetectorPrint");
            this.toolStripMenuItemDetectorPrint.Text = MideTec.Properties.Resources.String585;
            // 
            // toolStripMenuItemDetectorAutoconfig
            // 
            this.toolStripMenuItemDetectorAutoconfig.Name = "toolStripMenuItemDetectorAutoconfig";
            resources.ApplyResources(this.toolStripMenuItemDetectorAutoconfig, "toolStripMenuItemDetectorAutoconfig");
            this.toolStripMenuItemDetectorAutoconfig.Text = MideTec.Properties.Resources.String587;
            this.toolStripMenuItemDetectorAutoconfig.Click += new System.EventHandler(this.toolStripMenuItemDetectorAutoconfig_Click);
            // 
            // toolStripMenuItemDetectorUploadFirmware
            // 
            this.toolStripMenuItemDetectorUploadFirmware.Name = "toolStripMenuItemDetectorUploadFirmware";
            resources.ApplyResources(this.toolStripMenuItemDetectorUploadFirmware, "toolStripMenuItemDetectorUploadFirmware");
            this.toolStripMenuItemDetectorUploadFirmware.Text = MideTec.Properties.Resources.String588;
            this.toolStripMenuItemDetectorUploadFirmware.Click += new System.EventHandler(this.toolStripMenuItemDetectorUploadFirmware_Click);
            // 
            // toolStripMenuItemDetectorChangeSIM
            // 
            this.toolStripMenuItemDetectorChangeSIM.Name = "toolStripMenuItemDetectorChangeSIM";
            resources.ApplyResources(this.toolStripMenuItemDetectorChangeSIM, "toolStripMenuItemDetectorChangeSIM");
            this.toolStripMenuItemDetectorChangeSIM.Click += new System.EventHandler(this.toolStripMenuItemDetectorChangeSIM_Click);
            // 
            // toolStripMenuItemDetectorProperties
            // 
            this.toolStripMenuItemDetectorProperties.Name = "toolStripMenuItemDetectorProperties";
            resources.ApplyResources(this.toolStripMenuItemDetectorProperties, "toolStripMenuItemDetectorProperties");
            this.toolStripMenuItemDetectorProperties.Text = MideTec.Properties.Resources.String589;
            this.toolStripMenuItemDetectorProperties.Click += new System.EventHandler(this.toolStripMenuItemDetectorProperties_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            // 
            // toolStripMenuItemDetectorVehicleProfile
            // 
            this.toolStripMenuItemDetectorVehicleProfile.Name = "toolStripMenuItemDetectorVehicleProfile";
            resources.ApplyResources(this.toolStripMenuItemDetectorVehicleProfile, "toolStripMenuItemDetectorVehicleProfile");
            this.toolStripMenuItemDetectorVehicleProfile.Click += new System.EventHandler(this.toolStripMenuItemDetectorVehicleProfile_Click);
            // 
            // toolStripMenuItemDetectorRWParam
            // 
            this.toolStripMenuItemDetectorRWParam.Name = "toolStripMenuItemDetectorRWParam";
            resources.ApplyResources(this.toolStripMenuItemDetectorRWParam, "toolStripMenuItemDetectorRWParam");
            this.toolStripMenuItemDetectorRWParam.Click += new System.EventHandler(this.toolStripMenuItemDetectorRWParam_Click);
            // 
            // toolStripMenuItemDetectorCheckSYSAZA1Voltages
            // 
            this.toolStripMenuItemDetectorCheckSYSAZA1Voltages.Name = "toolStripMenuItemDetectorCheckSYSAZA1Voltages";
            resources.ApplyResources(this.toolStripMenuItemDetectorCheckSYSAZA1Voltages, "toolStripMenuItemDetectorCheckSYSAZA1Voltages");
            this.toolStripMenuItemDetectorCheckSYSAZA1Voltages.Click += new System.EventHandler(this.toolStripMenuItemDetectorCheckSYSAZA1Voltages_Click);
            // 
            // toolStripMenuItemDetectorSortPODs
            // 
            this.toolStripMenuItemDetectorSortPODs.Name = "toolStripMenuItemDetectorSortPODs";
            resources.ApplyResources(this.toolStripMenuItemDetectorSortPODs, "toolStripMenuItemDetectorSortPODs");
            this.toolStripMenuItemDetectorSortPODs.Click += new System.EventHandler(this.toolStripMenuItemPortalDeviceSortPODs_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1,
            this.toolStripStatusLabel2,
            this.toolStripCancelButton,
            this.toolStripStatusLabel3});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            resources.ApplyResources(this.toolStripProgressBar1, "toolStripProgressBar1");
            this.toolStripProgressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            resources.ApplyResources(this.toolStripStatusLabel2, "toolStripStatusLabel2");
            // 
            // toolStripCancelButton
            // 
            this.toolStripCancelButton.Name = "toolStripCancelButton";
            resources.ApplyResources(this.toolStripCancelButton, "toolStripCancelButton");
            this.toolStripCancelButton.Click += new System.EventHandler(this.toolStripCancelButton_Click);
            // 
            // toolStripStatusLabel3
            // 
            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            resources.ApplyResources(this.toolStripStatusLabel3, "toolStripStatusLabel3");
            // 
            // treeView1
            // 
            resources.ApplyResources(this.treeView1, "treeView1");
            this.treeView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeView1.ContextMenuStrip = this.contextMenuPort;
            this.HPMainForm.SetHelpKeyword(this.treeView1, resources.GetString("treeView1.HelpKeyword"));
            this.HPMainForm.SetHelpNavigator(this.treeView1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("treeView1.HelpNavigator"))));
            this.HPMainForm.SetHelpString(this.treeView1, resources.GetString("treeView1.HelpString"));
            this.treeView1.Name = "treeView1";
            this.HPMainForm.SetShowHelp(this.treeView1, ((bool)(resources.GetObject("treeView1.ShowHelp"))));
            this.treeView1.ShowNodeToolTips = true;
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseClick);
            this.treeView1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseDoubleClick);
            // 
            // HPMainForm
            // 
            resources.ApplyResources(this.HPMainForm, "HPMainForm");
            // 
            // tbDragTarget
            // 
            this.tbDragTarget.AllowDrop = true;
            resources.ApplyResources(this.tbDragTarget, "tbDragTarget");
            this.tbDragTarget.Name = "tbDragTarget";
            this.HPMainForm.SetShowHelp(this.tbDragTarget, ((bool)(resources.GetObject("tbDragTarget.ShowHelp"))));
            // 
            // contextMenuRemoteSite
            // 
            this.contextMenuRemoteSite.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemIPConnect,
            this.toolStripMenuItemIPDisconnect,
            this.toolStripMenuItemIPGetCOMPorts});
            this.contextMenuRemoteSite.Name = "contextMenuRemoteSite";
            resources.ApplyResources(this.contextMenuRemoteSite, "contextMenuRemoteSite");
            // 
            // toolStripMenuItemIPConnect
            // 
            this.toolStripMenuItemIPConnect.Name = "toolStripMenuItemIPConnect";
            resources.ApplyResources(this.toolStripMenuItemIPConnect, "toolStripMenuItemIPConnect");
            this.toolStripMenuItemIPConnect.Click += new System.EventHandler(this.toolStripMenuItemIPConnect_Click);
            // 
            // toolStripMenuItemIPDisconnect
            // 
            this.toolStripMenuItemIPDisconnect.Name = "toolStripMenuItemIPDisconnect";
            resources.ApplyResources(this.toolStripMenuItemIPDisconnect, "toolStripMenuItemIPDisconnect");
            this.toolStripMenuItemIPDisconnect.Click += new System.EventHandler(this.toolStripMenuItemIPDisconnect_Click);
            // 
            // toolStripMenuItemIPGetCOMPorts
            // 
            this.toolStripMenuItemIPGetCOMPorts.Name = "toolStripMenuItemIPGetCOMPorts";
            resources.ApplyResources(this.toolStripMenuItemIPGetCOMPorts, "toolStripMenuItemIPGetCOMPorts");
            this.toolStripMenuItemIPGetCOMPorts.Click += new System.EventHandler(this.toolStripMenuItemIPGetCOMPorts_Click);
            // 
            // contextMenuUnconfiguredDetector
            // 
            this.contextMenuUnconfiguredDetector.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuUnconfiguredDetectorAutoConfig,
            this.toolStripMenuUnconfiguredDetectorOtherOperations});
            this.contextMenuUnconfiguredDetector.Name = "contextMenuUnconfiguredDetector";
            resources.ApplyResources(this.contextMenuUnconfiguredDetector, "contextMenuUnconfiguredDetector");
            // 
            // toolStripMenuUnconfiguredDetectorAutoConfig
            // 
            this.toolStripMenuUnconfiguredDetectorAutoConfig.Name = "toolStripMenuUnconfiguredDetectorAutoConfig";
            resources.ApplyResources(this.toolStripMenuUnconfiguredDetectorAutoConfig, "toolStripMenuUnconfiguredDetectorAutoConfig");
            this.toolStripMenuUnconfiguredDetectorAutoConfig.Click += new System.EventHandler(this.toolStripMenuItemDetectorAutoconfig_Click);
            // 
            // toolStripMenuUnconfiguredDetectorOtherOperations
            // 
            this.toolStripMenuUnconfiguredDetectorOtherOperations.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.textToolStripMenuItem});
            this.toolStripMenuUnconfiguredDetectorOtherOperations.Name = "toolStripMenuUnconfiguredDetectorOtherOperations";
            resources.ApplyResources(this.toolStripMenuUnconfiguredDetectorOtherOperations, "toolStripMenuUnconfiguredDetectorOtherOperations");
            // 
            // textToolStripMenuItem
            // 
            this.textToolStripMenuItem.Name = "textToolStripMenuItem";
            resources.ApplyResources(this.textToolStripMenuItem, "textToolStripMenuItem");
            // 
            // contextMenuTDA1
            // 
            this.contextMenuTDA1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemTDA1Config,
            this.toolStripMenuItemTDA1DetectorAccess});
            this.contextMenuTDA1.Name = "contextMenuTDA1";
            resources.ApplyResources(this.contextMenuTDA1, "contextMenuTDA1");
            // 
            // toolStripMenuItemTDA1Config
            // 
            this.toolStripMenuItemTDA1Config.Name = "toolStripMenuItemTDA1Config";
            resources.ApplyResources(this.toolStripMenuItemTDA1Config, "toolStripMenuItemTDA1Config");
            this.toolStripMenuItemTDA1Config.Click += new System.EventHandler(this.toolStripMenuItemTDA1Config_Click);
            // 
            // toolStripMenuItemTDA1DetectorAccess
            // 
            this.toolStripMenuItemTDA1DetectorAccess.Name = "toolStripMenuItemTDA1DetectorAccess";
            resources.ApplyResources(this.toolStripMenuItemTDA1DetectorAccess, "toolStripMenuItemTDA1DetectorAccess");
            // 
            // contextMenuPortal
            // 
            this.contextMenuPortal.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolstripMenuItemPortalGetDevices,
            this.toolstripMenuItemPortalAddDevice,
            this.toolstripMenuItemPortalRename,
            this.toolstripMenuItemPortalDelete,
            this.toolStripSeparator9,
            this.toolStripMenuitemPortalViewRawJson});
            this.contextMenuPortal.Name = "contextMenuPortal";
            resources.ApplyResources(this.contextMenuPortal, "contextMenuPortal");
            // 
            // toolstripMenuItemPortalGetDevices
            // 
            this.toolstripMenuItemPortalGetDevices.Name = "toolstripMenuItemPortalGetDevices";
            resources.ApplyResources(this.toolstripMenuItemPortalGetDevices, "toolstripMenuItemPortalGetDevices");
            this.toolstripMenuItemPortalGetDevices.Click += new System.EventHandler(this.toolstripMenuItemPortalGetDevices_Click);
            // 
            // toolstripMenuItemPortalAddDevice
            // 
            this.toolstripMenuItemPortalAddDevice.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolstripMenuItemPortalAddDeviceBS2P,
            this.toolstripMenuItemPortalAddDeviceBS2T});
            this.toolstripMenuItemPortalAddDevice.Name = "toolstripMenuItemPortalAddDevice";
            resources.ApplyResources(this.toolstripMenuItemPortalAddDevice, "toolstripMenuItemPortalAddDevice");
            // 
            // toolstripMenuItemPortalAddDeviceBS2P
            // 
            this.toolstripMenuItemPortalAddDeviceBS2P.Name = "toolstripMenuItemPortalAddDeviceBS2P";
            resources.ApplyResources(this.toolstripMenuItemPortalAddDeviceBS2P, "toolstripMenuItemPortalAddDeviceBS2P");
            this.toolstripMenuItemPortalAddDeviceBS2P.Click += new System.EventHandler(this.toolstripMenuItemPortalAddDeviceBS2P_Click);
            // 
            // toolstripMenuItemPortalAddDeviceBS2T
            // 
            this.toolstripMenuItemPortalAddDeviceBS2T.Name = "toolstripMenuItemPortalAddDeviceBS2T";
            resources.ApplyResources(this.toolstripMenuItemPortalAddDeviceBS2T, "toolstripMenuItemPortalAddDeviceBS2T");
            this.toolstripMenuItemPortalAddDeviceBS2T.Click += new System.EventHandler(this.toolstripMenuItemPortalAddDeviceBS2T_Click);
            // 
            // toolstripMenuItemPortalRename
            // 
            this.toolstripMenuItemPortalRename.Name = "toolstripMenuItemPortalRename";
            resources.ApplyResources(this.toolstripMenuItemPortalRename, "toolstripMenuItemPortalRename");
            this.toolstripMenuItemPortalRename.Click += new System.EventHandler(this.toolstripMenuItemPortalRename_Click);
            // 
            // toolstripMenuItemPortalDelete
            // 
            this.toolstripMenuItemPortalDelete.Name = "toolstripMenuItemPortalDelete";
            resources.ApplyResources(this.toolstripMenuItemPortalDelete, "toolstripMenuItemPortalDelete");
            this.toolstripMenuItemPortalDelete.Click += new System.EventHandler(this.toolstripMenuItemPortalDelete_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            resources.ApplyResources(this.toolStripSeparator9, "toolStripSeparator9");
            // 
            // toolStripMenuitemPortalViewRawJson
            // 
            this.toolStripMenuitemPortalViewRawJson.Name = "toolStripMenuitemPortalViewRawJson";
            resources.ApplyResources(this.toolStripMenuitemPortalViewRawJson, "toolStripMenuitemPortalViewRawJson");
            this.toolStripMenuitemPortalViewRawJson.Click += new System.EventHandler(this.toolStripMenuItemCloudObjectRawJson_Click);
            // 
            // contextMenuBaseStation
            // 
            this.contextMenuBaseStation.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemPortalDeviceGetDataports,
            this.toolStripMenuItemPortalDeviceAddDetector,
            this.toolStripMenuItemPortalDeviceAddDetectorsFromFile,
            this.toolStripMenuItemPortalDeviceSortPODs,
            this.toolStripMenuItemPortalDeviceUpdateStatus,
            this.toolStripMenuItemPortalDeviceAutoupdate,
            this.toolStripMenuItemPortalDeviceStartLogger,
            this.toolStripMenuItemPortalDeviceViewOnMap,
            this.toolStripSeparator6,
            this.toolStripMenuItemPortalDeviceRename,
            this.toolStripMenuItemPortalDeviceDelete,
            this.toolStripSeparator8,
            this.toolStripMenuItemCloudObjectRawJson,
            this.toolStripMenuItemCloudObjectViewJobList,
            this.toolStripMenuItemCloudObjectViewHistory,
            this.toolStripMenuItemCloudObjectExportHistory,
            this.toolStripMenuItemCloudObjectCopyCIKToClipboard,
            this.toolStripSeparator12,
            this.toolStripMenuItemPortalDeviceLongPollInfo,
            this.toolStripMenuItemPortalDeviceUploadFirmware,
            this.toolStripMenuItemPortalDeviceProperties});
            this.contextMenuBaseStation.Name = "contextMenuCloudDevice";
            resources.ApplyResources(this.contextMenuBaseStation, "contextMenuBaseStation");
            // 
            // toolStripMenuItemPortalDeviceGetDataports
            // 
            this.toolStripMenuItemPortalDeviceGetDataports.Name = "toolStripMenuItemPortalDeviceGetDataports";
            resources.ApplyResources(this.toolStripMenuItemPortalDeviceGetDataports, "toolStripMenuItemPortalDeviceGetDataports");
            this.toolStripMenuItemPortalDeviceGetDataports.Click += new System.EventHandler(this.toolStripMenuItemPortalDeviceGetDataports_Click);
            // 
            // toolStripMenuItemPortalDeviceAddDetector
            // 
            this.toolStripMenuItemPortalDeviceAddDetector.Name = "toolStripMenuItemPortalDeviceAddDetector";
            resources.ApplyResources(this.toolStripMenuItemPortalDeviceAddDetector, "toolStripMenuItemPortalDeviceAddDetector");
            this.toolStripMenuItemPortalDeviceAddDetector.Click += new System.EventHandler(this.toolStripMenuItemPortalDeviceAddDetector_Click);
            // 
            // toolStripMenuItemPortalDeviceAddDetectorsFromFile
            // 
            this.toolStripMenuItemPortalDeviceAddDetectorsFromFile.Name = "toolStripMenuItemPortalDeviceAddDetectorsFromFile";
            resources.ApplyResources(this.toolStripMenuItemPortalDeviceAddDetectorsFromFile, "toolStripMenuItemPortalDeviceAddDetectorsFromFile");
            // 
            // toolStripMenuItemPortalDeviceSortPODs
            // 
            this.toolStripMenuItemPortalDeviceSortPODs.Name = "toolStripMenuItemPortalDeviceSortPODs";
            resources.ApplyResources(this.toolStripMenuItemPortalDeviceSortPODs, "toolStripMenuItemPortalDeviceSortPODs");
            this.toolStripMenuItemPortalDeviceSortPODs.Click += new System.EventHandler(this.toolStripMenuItemPortalDeviceSortPODs_Click);
            // 
            // toolStripMenuItemPortalDeviceUpdateStatus
            // 
            this.toolStripMenuItemPortalDeviceUpdateStatus.Name = "toolStripMenuItemPortalDeviceUpdateStatus";
            resources.ApplyResources(this.toolStripMenuItemPortalDeviceUpdateStatus, "toolStripMenuItemPortalDeviceUpdateStatus");
            this.toolStripMenuItemPortalDeviceUpdateStatus.Click += new System.EventHandler(this.toolStripMenuItemPortalDeviceUpdateStatus_Click);
            // 
            // toolStripMenuItemPortalDeviceAutoupdate
            // 
            this.toolStripMenuItemPortalDeviceAutoupdate.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemPortalDeviceAutoUpdateToEasyPark});
            this.toolStripMenuItemPortalDeviceAutoupdate.Name = "toolStripMenuItemPortalDeviceAutoupdate";
            resources.ApplyResources(this.toolStripMenuItemPortalDeviceAutoupdate, "toolStripMenuItemPortalDeviceAutoupdate");
            this.toolStripMenuItemPortalDeviceAutoupdate.Click += new System.EventHandler(this.toolStripMenuItemPortalDeviceAutoupdate_Click);
            // 
            // toolStripMenuItemPortalDeviceAutoUpdateToEasyPark
            // 
            this.toolStripMenuItemPortalDeviceAutoUpdateToEasyPark.Name = "toolStripMenuItemPortalDeviceAutoUpdateToEasyPark";
            resources.ApplyResources(this.toolStripMenuItemPortalDeviceAutoUpdateToEasyPark, "toolStripMenuItemPortalDeviceAutoUpdateToEasyPark");
            this.toolStripMenuItemPortalDeviceAutoUpdateToEasyPark.Click += new System.EventHandler(this.toolStripMenuItemPortalDeviceAutoUpdateToEasyPark_Click);
            // 
            // toolStripMenuItemPortalDeviceStartLogger
            // 
            this.toolStripMenuItemPortalDeviceStartLogger.Name = "toolStripMenuItemPortalDeviceStartLogger";
            resources.ApplyResources(this.toolStripMenuItemPortalDeviceStartLogger, "toolStripMenuItemPortalDeviceStartLogger");
            this.toolStripMenuItemPortalDeviceStartLogger.Click += new System.EventHandler(this.toolStripMenuItemPortalDeviceStartLogger_Click);
            // 
            // toolStripMenuItemPortalDeviceViewOnMap
            // 
            this.toolStripMenuItemPortalDeviceViewOnMap.Name = "toolStripMenuItemPortalDeviceViewOnMap";
            resources.ApplyResources(this.toolStripMenuItemPortalDeviceViewOnMap, "toolStripMenuItemPortalDeviceViewOnMap");
            this.toolStripMenuItemPortalDeviceViewOnMap.Click += new System.EventHandler(this.toolStripMenuItemPortalDeviceViewOnMap_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            // 
            // toolStripMenuItemPortalDeviceRename
            // 
            this.toolStripMenuItemPortalDeviceRename.Name = "toolStripMenuItemPortalDeviceRename";
            resources.ApplyResources(this.toolStripMenuItemPortalDeviceRename, "toolStripMenuItemPortalDeviceRename");
            this.toolStripMenuItemPortalDeviceRename.Click += new System.EventHandler(this.toolStripMenuItemPortalDeviceRename_Click);
            // 
            // toolStripMenuItemPortalDeviceDelete
            // 
            this.toolStripMenuItemPortalDeviceDelete.Name = "toolStripMenuItemPortalDeviceDelete";
            resources.ApplyResources(this.toolStripMenuItemPortalDeviceDelete, "toolStripMenuItemPortalDeviceDelete");
            this.toolStripMenuItemPortalDeviceDelete.Click += new System.EventHandler(this.toolStripMenuItemPortalDeviceDelete_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            resources.ApplyResources(this.toolStripSeparator8, "toolStripSeparator8");
            // 
            // toolStripMenuItemCloudObjectRawJson
            // 
            this.toolStripMenuItemCloudObjectRawJson.Name = "toolStripMenuItemCloudObjectRawJson";
            resources.ApplyResources(this.toolStripMenuItemCloudObjectRawJson, "toolStripMenuItemCloudObjectRawJson");
            this.toolStripMenuItemCloudObjectRawJson.Click += new System.EventHandler(this.toolStripMenuItemCloudObjectRawJson_Click);
            // 
            // toolStripMenuItemCloudObjectViewJobList
            // 
            this.toolStripMenuItemCloudObjectViewJobList.Name = "toolStripMenuItemCloudObjectViewJobList";
            resources.ApplyResources(this.toolStripMenuItemCloudObjectViewJobList, "toolStripMenuItemCloudObjectViewJobList");
            this.toolStripMenuItemCloudObjectViewJobList.Click += new System.EventHandler(this.toolStripMenuItemCloudObjectViewJobList_Click);
            // 
            // toolStripMenuItemCloudObjectViewHistory
            // 
            this.toolStripMenuItemCloudObjectViewHistory.Name = "toolStripMenuItemCloudObjectViewHistory";
            resources.ApplyResources(this.toolStripMenuItemCloudObjectViewHistory, "toolStripMenuItemCloudObjectViewHistory");
            this.toolStripMenuItemCloudObjectViewHistory.Click += new System.EventHandler(this.toolStripMenuItemCloudObjectViewHistory_Click);
            // 
            // toolStripMenuItemCloudObjectExportHistory
            // 
            this.toolStripMenuItemCloudObjectExportHistory.Name = "toolStripMenuItemCloudObjectExportHistory";
            resources.ApplyResources(this.toolStripMenuItemCloudObjectExportHistory, "toolStripMenuItemCloudObjectExportHistory");
            this.toolStripMenuItemCloudObjectExportHistory.Click += new System.EventHandler(this.toolStripMenuItemCloudObjectExportHistory_Click);
            // 
            // toolStripMenuItemCloudObjectCopyCIKToClipboard
            // 
            this.toolStripMenuItemCloudObjectCopyCIKToClipboard.Name = "toolStripMenuItemCloudObjectCopyCIKToClipboard";
            resources.ApplyResources(this.toolStripMenuItemCloudObjectCopyCIKToClipboard, "toolStripMenuItemCloudObjectCopyCIKToClipboard");
            this.toolStripMenuItemCloudObjectCopyCIKToClipboard.Click += new System.EventHandler(this.toolStripMenuItemCloudObjectCopyCIKToClipboard_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            resources.ApplyResources(this.toolStripSeparator12, "toolStripSeparator12");
            // 
            // toolStripMenuItemPortalDeviceLongPollInfo
            // 
            this.toolStripMenuItemPortalDeviceLongPollInfo.Name = "toolStripMenuItemPortalDeviceLongPollInfo";
            resources.ApplyResources(this.toolStripMenuItemPortalDeviceLongPollInfo, "toolStripMenuItemPortalDeviceLongPollInfo");
            this.toolStripMenuItemPortalDeviceLongPollInfo.Click += new System.EventHandler(this.toolStripMenuItemCloudObjectLongPollInfo_Click);
            // 
            // toolStripMenuItemPortalDeviceUploadFirmware
            // 
            this.toolStripMenuItemPortalDeviceUploadFirmware.Name = "toolStripMenuItemPortalDeviceUploadFirmware";
            resources.ApplyResources(this.toolStripMenuItemPortalDeviceUploadFirmware, "toolStripMenuItemPortalDeviceUploadFirmware");
            this.toolStripMenuItemPortalDeviceUploadFirmware.Click += new System.EventHandler(this.toolStripMenuItemPortalDeviceUploadFirmware_Click);
            // 
            // toolStripMenuItemPortalDeviceProperties
            // 
            this.toolStripMenuItemPortalDeviceProperties.Name = "toolStripMenuItemPortalDeviceProperties";
            resources.ApplyResources(this.toolStripMenuItemPortalDeviceProperties, "toolStripMenuItemPortalDeviceProperties");
            this.toolStripMenuItemPortalDeviceProperties.Click += new System.EventHandler(this.toolStripMenuItemPortalDeviceProperties_Click);
            // 
            // contextMenuPOD1
            // 
            this.contextMenuPOD1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemCloudPODViewOnMap,
            this.toolStripMenuItemPortalDevicePOD1Rename,
            this.toolStripMenuItemPortalDevicePOD1Delete,
            this.toolStripSeparator10,
            this.toolStripMenuItemCloudPODViewRawJson,
            this.toolStripMenuItemCloudPODCopyRIDToClipboard});
            this.contextMenuPOD1.Name = "contextMenuPOD1";
            resources.ApplyResources(this.contextMenuPOD1, "contextMenuPOD1");
            // 
            // toolStripMenuItemCloudPODViewOnMap
            // 
            this.toolStripMenuItemCloudPODViewOnMap.Name = "toolStripMenuItemCloudPODViewOnMap";
            resources.ApplyResources(this.toolStripMenuItemCloudPODViewOnMap, "toolStripMenuItemCloudPODViewOnMap");
            this.toolStripMenuItemCloudPODViewOnMap.Click += new System.EventHandler(this.toolStripMenuItemCloudPODViewOnMap_Click);
            // 
            // toolStripMenuItemPortalDevicePOD1Rename
            // 
            this.toolStripMenuItemPortalDevicePOD1Rename.Name = "toolStripMenuItemPortalDevicePOD1Rename";
            resources.ApplyResources(this.toolStripMenuItemPortalDevicePOD1Rename, "toolStripMenuItemPortalDevicePOD1Rename");
            this.toolStripMenuItemPortalDevicePOD1Rename.Click += new System.EventHandler(this.toolStripMenuItemPortalDevicePOD1Rename_Click);
            // 
            // toolStripMenuItemPortalDevicePOD1Delete
            // 
            this.toolStripMenuItemPortalDevicePOD1Delete.Name = "toolStripMenuItemPortalDevicePOD1Delete";
            resources.ApplyResources(this.toolStripMenuItemPortalDevicePOD1Delete, "toolStripMenuItemPortalDevicePOD1Delete");
            this.toolStripMenuItemPortalDevicePOD1Delete.Click += new System.EventHandler(this.toolStripMenuItemPortalDevicePOD1Delete_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            resources.ApplyResources(this.toolStripSeparator10, "toolStripSeparator10");
            // 
            // toolStripMenuItemCloudPODViewRawJson
            // 
            this.toolStripMenuItemCloudPODViewRawJson.Name = "toolStripMenuItemCloudPODViewRawJson";
            resources.ApplyResources(this.toolStripMenuItemCloudPODViewRawJson, "toolStripMenuItemCloudPODViewRawJson");
            this.toolStripMenuItemCloudPODViewRawJson.Click += new System.EventHandler(this.toolStripMenuItemCloudObjectRawJson_Click);
            // 
            // toolStripMenuItemCloudPODCopyRIDToClipboard
            // 
            this.toolStripMenuItemCloudPODCopyRIDToClipboard.Name = "toolStripMenuItemCloudPODCopyRIDToClipboard";
            resources.ApplyResources(this.toolStripMenuItemCloudPODCopyRIDToClipboard, "toolStripMenuItemCloudPODCopyRIDToClipboard");
            this.toolStripMenuItemCloudPODCopyRIDToClipboard.Click += new System.EventHandler(this.toolStripMenuItemCloudPODCopyRIDToClipboard_Click);
            // 
            // contextMenuCloud
            // 
            this.contextMenuCloud.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemCloudRefreshPortalList,
            this.toolStripMenuItemCloudAddPortal,
            this.toolStripMenuItemCloudDisconnect,
            this.toolStripSeparator11,
            this.toolStripMenuItemCloudViewRawJson,
            this.toolStripSeparator13,
            this.toolStripMenuItemCloudDeleteAccount,
            this.toolStripSeparator14,
            this.toolStripMenuItemCloudUserProperties});
            this.contextMenuCloud.Name = "contextMenuCloud";
            resources.ApplyResources(this.contextMenuCloud, "contextMenuCloud");
            // 
            // toolStripMenuItemCloudRefreshPortalList
            // 
            this.toolStripMenuItemCloudRefreshPortalList.Name = "toolStripMenuItemCloudRefreshPortalList";
            resources.ApplyResources(this.toolStripMenuItemCloudRefreshPortalList, "toolStripMenuItemCloudRefreshPortalList");
            this.toolStripMenuItemCloudRefreshPortalList.Click += new System.EventHandler(this.toolStripMenuItemCloudRefreshPortalList_Click);
            // 
            // toolStripMenuItemCloudAddPortal
            // 
            this.toolStripMenuItemCloudAddPortal.Name = "toolStripMenuItemCloudAddPortal";
            resources.ApplyResources(this.toolStripMenuItemCloudAddPortal, "toolStripMenuItemCloudAddPortal");
            this.toolStripMenuItemCloudAddPortal.Click += new System.EventHandler(this.toolStripMenuItemCloudAddPortal_Click);
            // 
            // toolStripMenuItemCloudDisconnect
            // 
            this.toolStripMenuItemCloudDisconnect.Name = "toolStripMenuItemCloudDisconnect";
            resources.ApplyResources(this.toolStripMenuItemCloudDisconnect, "toolStripMenuItemCloudDisconnect");
            this.toolStripMenuItemCloudDisconnect.Click += new System.EventHandler(this.toolStripMenuItemCloudDisconnect_Click);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            resources.ApplyResources(this.toolStripSeparator11, "toolStripSeparator11");
            // 
            // toolStripMenuItemCloudViewRawJson
            // 
            this.toolStripMenuItemCloudViewRawJson.Name = "toolStripMenuItemCloudViewRawJson";
            resources.ApplyResources(this.toolStripMenuItemCloudViewRawJson, "toolStripMenuItemCloudViewRawJson");
            this.toolStripMenuItemCloudViewRawJson.Click += new System.EventHandler(this.toolStripMenuItemCloudObjectRawJson_Click);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            resources.ApplyResources(this.toolStripSeparator13, "toolStripSeparator13");
            // 
            // toolStripMenuItemCloudDeleteAccount
            // 
            this.toolStripMenuItemCloudDeleteAccount.Name = "toolStripMenuItemCloudDeleteAccount";
            resources.ApplyResources(this.toolStripMenuItemCloudDeleteAccount, "toolStripMenuItemCloudDeleteAccount");
            this.toolStripMenuItemCloudDeleteAccount.Click += new System.EventHandler(this.toolStripMenuItemCloudDeleteAccount_Click);
            // 
            // toolStripSeparator14
            // 
            this.toolStripSeparator14.Name = "toolStripSeparator14";
            resources.ApplyResources(this.toolStripSeparator14, "toolStripSeparator14");
            // 
            // toolStripMenuItemCloudUserProperties
            // 
            this.toolStripMenuItemCloudUserProperties.Name = "toolStripMenuItemCloudUserProperties";
            resources.ApplyResources(this.toolStripMenuItemCloudUserProperties, "toolStripMenuItemCloudUserProperties");
            this.toolStripMenuItemCloudUserProperties.Click += new System.EventHandler(this.toolStripMenuItemCloudUserProperties_Click);
            // 
            // viewHToolStripMenuItem
            // 
            this.viewHToolStripMenuItem.Name = "viewHToolStripMenuItem";
            resources.ApplyResources(this.viewHToolStripMenuItem, "viewHToolStripMenuItem");
            // 
            // FormTree
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tbDragTarget);
            this.Controls.Add(this.menuTreeForm);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.treeView1);
            this.HelpButton = true;
            this.HPMainForm.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.HPMainForm.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.HPMainForm.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.MainMenuStrip = this.menuTreeForm;
            this.Name = "FormTree";
            this.HPMainForm.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Text = this.ProductName;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormTree_FormClosing);
            this.Load += new System.EventHandler(this.treeView1_Load);
            this.contextMenuPort.ResumeLayout(false);
            this.menuTreeForm.ResumeLayout(false);
            this.menuTreeForm.PerformLayout();
            this.contextMenuDetector.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.contextMenuRemoteSite.ResumeLayout(false);
            this.contextMenuUnconfiguredDetector.ResumeLayout(false);
            this.contextMenuTDA1.ResumeLayout(false);
            this.contextMenuPortal.ResumeLayout(false);
            this.contextMenuBaseStation.ResumeLayout(false);
            this.contextMenuPOD1.ResumeLayout(false);
            this.contextMenuCloud.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
