namespace PD_X_DetSoft
{
    internal partial class tnListForm
    {
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem menuBs, menuResetBs, menuResetStatus, menuResetTlsQueue, menuResetRfQueue,
            menuDumpRfQueue, menuGetTime, menuSetTime, menuBsPages, menuLogger, menuPicture, menuShellOff, menuSniffer;
        private System.Windows.Forms.ToolStripMenuItem menuTn, menuRemoveAll, menuSave, menuLoad, menuFwAll, menuTest;
        private System.Windows.Forms.TextBox textMac;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem contextParameter, contextProperties, contextHistory, contextRfTrace,
            contextFirmware, contextAbort, contextRemove;
        private System.Windows.Forms.Label labelInfo, labelBsStatus, labelInfoLable, labelProgress;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.ListView listView;
        private System.Windows.Forms.TextBox logBox;
        private System.Windows.Forms.SplitContainer split;
        private System.Windows.Forms.Panel top, bottom;

        private System.Windows.Forms.ToolStripMenuItem item(string text, System.EventHandler click)
        {
            System.Windows.Forms.ToolStripMenuItem i = new System.Windows.Forms.ToolStripMenuItem(text);
            i.Click += click;
            return i;
        }

        private void InitializeComponent()
        {
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.menuBs = new System.Windows.Forms.ToolStripMenuItem("Base station");
            this.menuResetBs = item("Reset base station", menuResetBs_Click);
            this.menuResetStatus = item("Reset detector status", menuResetStatus_Click);
            this.menuResetTlsQueue = item("Reset TLS queue", menuResetTlsQueue_Click);
            this.menuResetRfQueue = item("Reset RF queue", menuResetRfQueue_Click);
            this.menuDumpRfQueue = item("Dump RF queue", menuDumpRfQueue_Click);
            this.menuGetTime = item("Read network time", menuGetTime_Click);
            this.menuSetTime = item("Set network time", menuSetTime_Click);
            this.menuBsPages = item("Log base station pages", menuBsPages_Click);
            this.menuLogger = item("Com logger", menuLogger_Click);
            this.menuPicture = item("Take picture", menuPicture_Click);
            this.menuShellOff = item("Hide shell output", menuShellOff_Click);
            this.menuShellOff.CheckOnClick = true;
            this.menuSniffer = item("Sniffer mode", menuSniffer_Click);
            this.menuSniffer.CheckOnClick = true;
            this.menuBs.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                menuResetBs, menuResetStatus, menuResetTlsQueue, menuResetRfQueue, menuDumpRfQueue,
                menuGetTime, menuSetTime, menuBsPages, menuLogger, menuPicture, menuShellOff, menuSniffer });
            this.menuTn = new System.Windows.Forms.ToolStripMenuItem("Detectors");
            this.menuRemoveAll = item("Remove all", menuRemoveAll_Click);
            this.menuSave = item("Save list...", menuSave_Click);
            this.menuLoad = item("Load list...", menuLoad_Click);
            this.menuFwAll = item("Firmware to all...", menuFwAll_Click);
            this.menuTest = item("Firmware test loop", menuTest_Click);
            this.menuTest.CheckOnClick = true;
            this.menuTn.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                menuRemoveAll, menuSave, menuLoad, menuFwAll, menuTest });
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { menuBs, menuTn });

            this.contextMenu = new System.Windows.Forms.ContextMenuStrip();
            this.contextParameter = item("Parameters", contextParameter_Click);
            this.contextProperties = item("Properties", contextProperties_Click);
            this.contextHistory = item("Log file", contextHistory_Click);
            this.contextRfTrace = item("Show RF data", contextRfTrace_Click);
            this.contextRfTrace.CheckOnClick = true;
            this.contextRfTrace.Checked = true;
            this.contextFirmware = item("Load firmware...", contextFirmware_Click);
            this.contextAbort = item("Abort", contextAbort_Click);
            this.contextRemove = item("Remove", contextRemove_Click);
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                contextParameter, contextProperties, contextHistory, contextRfTrace, contextFirmware, contextAbort, contextRemove });

            this.labelInfo = new System.Windows.Forms.Label();
            this.labelInfo.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelInfo.AutoSize = true;
            this.labelInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold);
            this.labelInfo.Text = "unknown";
            this.labelBsStatus = new System.Windows.Forms.Label();
            this.labelBsStatus.Dock = System.Windows.Forms.DockStyle.Right;
            this.labelBsStatus.AutoSize = true;
            this.textMac = new System.Windows.Forms.TextBox();
            this.textMac.Dock = System.Windows.Forms.DockStyle.Right;
            this.textMac.Width = 90;
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonAdd.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonAdd.Text = "Add detector";
            this.buttonAdd.Width = 100;
            this.buttonAdd.Click += menuAdd_Click;
            this.top = new System.Windows.Forms.Panel();
            this.top.Dock = System.Windows.Forms.DockStyle.Top;
            this.top.Height = 30;
            this.top.Controls.Add(this.labelInfo);
            this.top.Controls.Add(this.labelBsStatus);
            this.top.Controls.Add(this.textMac);
            this.top.Controls.Add(this.buttonAdd);

            this.labelInfoLable = new System.Windows.Forms.Label();
            this.labelInfoLable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelProgress = new System.Windows.Forms.Label();
            this.labelProgress.Dock = System.Windows.Forms.DockStyle.Right;
            this.labelProgress.AutoSize = true;
            this.labelProgress.Visible = false;
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Right;
            this.progressBar.Width = 150;
            this.progressBar.Visible = false;
            this.bottom = new System.Windows.Forms.Panel();
            this.bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottom.Height = 22;
            this.bottom.Controls.Add(this.labelInfoLable);
            this.bottom.Controls.Add(this.labelProgress);
            this.bottom.Controls.Add(this.progressBar);

            this.listView = new System.Windows.Forms.ListView();
            this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.FullRowSelect = true;
            this.listView.MultiSelect = false;
            this.listView.HideSelection = false;
            this.listView.ContextMenuStrip = this.contextMenu;
            this.logBox = new System.Windows.Forms.TextBox();
            this.logBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logBox.Multiline = true;
            this.logBox.ReadOnly = true;
            this.logBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.logBox.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 8F);
            this.split = new System.Windows.Forms.SplitContainer();
            this.split.Dock = System.Windows.Forms.DockStyle.Fill;
            this.split.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.split.Panel1.Controls.Add(this.listView);
            this.split.Panel2.Controls.Add(this.logBox);

            this.ClientSize = new System.Drawing.Size(900, 520);
            this.split.SplitterDistance = 280;
            this.Controls.Add(this.split);
            this.Controls.Add(this.top);
            this.Controls.Add(this.bottom);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "tnListForm";
            this.Text = "PD-X detector list";
        }
    }
}
