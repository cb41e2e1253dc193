using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using TelmeTro;
using IxviRen;
using LogView.Properties;

namespace LogView
{
    partial class Logger
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Logger));
            this.rtbLoggerOutput = new System.Windows.Forms.RichTextBox();
            this.lblcolumnLabels = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.loggerToolStripButtonPlay = new System.Windows.Forms.ToolStripButton();
            this.loggerToolStripButtonPause = new System.Windows.Forms.ToolStripButton();
            this.loggerToolStripButtonProperties = new System.Windows.Forms.ToolStripButton();
            this.loggerToolStripButtonSave = new System.Windows.Forms.ToolStripButton();
            this.loggerToolStripButtonCloud = new System.Windows.Forms.ToolStripButton();
            this.statusStripLogger = new System.Windows.Forms.StatusStrip();
            this.toolStripLoggerStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.loggerAutoscroll = new System.Windows.Forms.CheckBox();
            this.dataGridViewLogger = new System.Windows.Forms.DataGridView();
            this.comboBoxAverageTime = new System.Windows.Forms.ComboBox();
            this.textBoxCustomTimeInterval = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.cbAutoLogAll = new System.Windows.Forms.CheckBox();
            this.hp = new System.Windows.Forms.HelpProvider();
            this.cbRawSniffer = new System.Windows.Forms.CheckBox();
            this.lbQueueSize = new System.Windows.Forms.Label();
            this.lbQueueSizeOutput = new System.Windows.Forms.Label();
            this.btnReleaseSemaphore = new System.Windows.Forms.Button();
            this.btnVideo = new System.Windows.Forms.Button();
            this.cbTick = new System.Windows.Forms.CheckBox();
            this.toolStrip1.SuspendLayout();
            this.statusStripLogger.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewLogger)).BeginInit();
            this.SuspendLayout();
            // 
            // rtbLoggerOutput
            // 
            resources.ApplyResources(this.rtbLoggerOutput, "rtbLoggerOutput");
            this.hp.SetHelpKeyword(this.rtbLoggerOutput, resources.GetString("rtbLoggerOutput.HelpKeyword"));
            this.hp.SetHelpNavigator(this.rtbLoggerOutput, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("rtbLoggerOutput.HelpNavigator"))));
            this.rtbLoggerOutput.Name = "rtbLoggerOutput";
            this.hp.SetShowHelp(this.rtbLoggerOutput, ((bool)(resources.GetObject("rtbLoggerOutput.ShowHelp"))));
            // 
            // lblcolumnLabels
            // 
            resources.ApplyResources(this.lblcolumnLabels, "lblcolumnLabels");
            this.lblcolumnLabels.BackColor = System.Drawing.SystemColors.ControlLight;
            this.lblcolumnLabels.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblcolumnLabels.Name = "lblcolumnLabels";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loggerToolStripButtonPlay,
            this.loggerToolStripButtonPause,
            this.loggerToolStripButtonProperties,
            this.loggerToolStripButtonSave,
            this.loggerToolStripButtonCloud});
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            // 
            // loggerToolStripButtonPlay
            // 
            this.loggerToolStripButtonPlay.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.loggerToolStripButtonPlay, "loggerToolStripButtonPlay");
            this.loggerToolStripButtonPlay.Name = "loggerToolStripButtonPlay";
            this.loggerToolStripButtonPlay.Click += new System.EventHandler(this.loggerToolStripButtonPlay_Click);
            // 
            // loggerToolStripButtonPause
            // 
            this.loggerToolStripButtonPause.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.loggerToolStripButtonPause, "loggerToolStripButtonPause");
            this.loggerToolStripButtonPause.Name = "loggerToolStripButtonPause";
            this.loggerToolStripButtonPause.Click += new System.EventHandler(this.loggerToolStripButtonPause_Click);
            // 
            // loggerToolStripButtonProperties
            // 
            this.loggerToolStripButtonProperties.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.loggerToolStripButtonProperties, "loggerToolStripButtonProperties");
            this.loggerToolStripButtonProperties.Name = "loggerToolStripButtonProperties";
            this.loggerToolStripButtonProperties.Click += new System.EventHandler(this.loggerToolStripButtonProperties_Click);
            // 
            // loggerToolStripButtonSave
            // 
            this.loggerToolStripButtonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.loggerToolStripButtonSave, "loggerToolStripButtonSave");
            this.loggerToolStripButtonSave.Name = "loggerToolStripButtonSave";
            this.loggerToolStripButtonSave.Click += new System.EventHandler(this.loggerToolStripButtonSave_Click);
            // 
            // loggerToolStripButtonCloud
            // 
            this.loggerToolStripButtonCloud.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.loggerToolStripButtonCloud.Image = global::LogView.Properties.Resources.cloud;
            resources.ApplyResources(this.loggerToolStripButtonCloud, "loggerToolStripButtonCloud");
            this.loggerToolStripButtonCloud.Name = "loggerToolStripButtonCloud";
            this.loggerToolStripButtonCloud.Click += new System.EventHandler(this.loggerToolStripButtonCloud_Click);
            // 
            // statusStripLogger
            // 
            this.statusStripLogger.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLoggerStatusLabel});
            resources.ApplyResources(this.statusStripLogger, "statusStripLogger");
            this.statusStripLogger.Name = "statusStripLogger";
            // 
            // toolStripLoggerStatusLabel
            // 
            this.toolStripLoggerStatusLabel.Name = "toolStripLoggerStatusLabel";
            resources.ApplyResources(this.toolStripLoggerStatusLabel, "toolStripLoggerStatusLabel");
            // 
            // loggerAutoscroll
            // 
            resources.ApplyResources(this.loggerAutoscroll, "loggerAutoscroll");
            this.hp.SetHelpKeyword(this.loggerAutoscroll, resources.GetString("loggerAutoscroll.HelpKeyword"));
            this.hp.SetHelpNavigator(this.loggerAutoscroll, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("loggerAutoscroll.HelpNavigator"))));
            this.loggerAutoscroll.Name = "loggerAutoscroll";
            this.hp.SetShowHelp(this.loggerAutoscroll, ((bool)(resources.GetObject("loggerAutoscroll.ShowHelp"))));
            this.loggerAutoscroll.UseVisualStyleBackColor = true;
            // 
            // dataGridViewLogger
            // 
            this.dataGridViewLogger.AllowUserToAddRows = false;
            this.dataGridViewLogger.AllowUserToDeleteRows = false;
            this.dataGridViewLogger.AllowUserToResizeColumns = false;
            this.dataGridViewLogger.AllowUserToResizeRows = false;
            this.dataGridViewLogger.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.dataGridViewLogger, "dataGridViewLogger");
            this.dataGridViewLogger.MultiSelect = false;
            this.dataGridViewLogger.Name = "dataGridViewLogger";
            this.dataGridViewLogger.ReadOnly = true;
            this.dataGridViewLogger.RowTemplate.Height = 24;
            this.dataGridViewLogger.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridViewLogger_CellMouseClick);
            this.dataGridViewLogger.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridViewLogger_CellPainting);
            // 
            // comboBoxAverageTime
            // 
            this.comboBoxAverageTime.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxAverageTime, "comboBoxAverageTime");
            this.comboBoxAverageTime.Name = "comboBoxAverageTime";
            this.comboBoxAverageTime.SelectedIndexChanged += new System.EventHandler(this.comboBoxAverageTime_SelectedIndexChanged);
            this.comboBoxAverageTime.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBoxAverageTime_KeyDown);
            this.comboBoxAverageTime.Leave += new System.EventHandler(this.comboBoxAverageTime_Leave);
            // 
            // textBoxCustomTimeInterval
            // 
            resources.ApplyResources(this.textBoxCustomTimeInterval, "textBoxCustomTimeInterval");
            this.textBoxCustomTimeInterval.Name = "textBoxCustomTimeInterval";
            this.textBoxCustomTimeInterval.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxCustomTimeInterval_KeyDown);
            // 
            // cbAutoLogAll
            // 
            resources.ApplyResources(this.cbAutoLogAll, "cbAutoLogAll");
            this.cbAutoLogAll.Name = "cbAutoLogAll";
            this.cbAutoLogAll.UseVisualStyleBackColor = true;
            this.cbAutoLogAll.CheckedChanged += new System.EventHandler(this.cbAutoLogAll_CheckedChanged);
            // 
            // hp
            // 
            resources.ApplyResources(this.hp, "hp");
            // 
            // cbRawSniffer
            // 
            resources.ApplyResources(this.cbRawSniffer, "cbRawSniffer");
            this.cbRawSniffer.Name = "cbRawSniffer";
            this.cbRawSniffer.UseVisualStyleBackColor = true;
            this.cbRawSniffer.CheckedChanged += new System.EventHandler(this.cbRawSniffer_CheckedChanged);
            // 
            // lbQueueSize
            // 
            resources.ApplyResources(this.lbQueueSize, "lbQueueSize");
            this.lbQueueSize.Name = "lbQueueSize";
            // 
            // lbQueueSizeOutput
            // 
            resources.ApplyResources(this.lbQueueSizeOutput, "lbQueueSizeOutput");
            this.lbQueueSizeOutput.Name = "lbQueueSizeOutput";
            // 
            // btnReleaseSemaphore
            // 
            resources.ApplyResources(this.btnReleaseSemaphore, "btnReleaseSemaphore");
            this.btnReleaseSemaphore.Name = "btnReleaseSemaphore";
            this.btnReleaseSemaphore.UseVisualStyleBackColor = true;
            this.btnReleaseSemaphore.Click += new System.EventHandler(this.btnReleaseSemaphore_Click);
            // 
            // btnVideo
            // 
            resources.ApplyResources(this.btnVideo, "btnVideo");
            this.btnVideo.Name = "btnVideo";
            this.btnVideo.UseVisualStyleBackColor = true;
            this.btnVideo.Click += new System.EventHandler(this.btnVideo_Click);
            // 
            // cbTick
            // 
            resources.ApplyResources(this.cbTick, "cbTick");
            this.cbTick.Name = "cbTick";
            this.cbTick.UseVisualStyleBackColor = true;
            this.cbTick.CheckedChanged += new System.EventHandler(this.cbTick_CheckedChanged);
            // 
            // Logger
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cbTick);
            this.Controls.Add(this.btnVideo);
            this.Controls.Add(this.btnReleaseSemaphore);
            this.Controls.Add(this.lbQueueSizeOutput);
            this.Controls.Add(this.lbQueueSize);
            this.Controls.Add(this.cbRawSniffer);
            this.Controls.Add(this.cbAutoLogAll);
            this.Controls.Add(this.textBoxCustomTimeInterval);
            this.Controls.Add(this.comboBoxAverageTime);
            this.Controls.Add(this.dataGridViewLogger);
            this.Controls.Add(this.loggerAutoscroll);
            this.Controls.Add(this.statusStripLogger);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.lblcolumnLabels);
            this.Controls.Add(this.rtbLoggerOutput);
            this.hp.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.hp.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "Logger";
            this.hp.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStripLogger.ResumeLayout(false);
            this.statusStripLogger.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewLogger)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region variables
        private COMPort _comPort;

        private RichTextBox rtbLoggerOutput;
        private Label lblcolumnLabels;
        private LogViewSettings _lvSettings;
        private ToolStrip toolStrip1;
        private ToolStripButton loggerToolStripButtonPlay;
        private ToolStripButton loggerToolStripButtonPause;
        private ToolStripButton loggerToolStripButtonProperties;
        private ToolStripButton loggerToolStripButtonSave;
        private StatusStrip statusStripLogger;
        private ToolStripStatusLabel toolStripLoggerStatusLabel;
        private CheckBox loggerAutoscroll;
        private DataGridView dataGridViewLogger;
        private ComboBox comboBoxAverageTime;
        private TextBox textBoxCustomTimeInterval;
        private ToolTip toolTip1;
        private CheckBox cbAutoLogAll;
        private HelpProvider hp;

        private PassiveLogger _passiveLogger;
        private CheckBox cbRawSniffer;
        #region visual stuff (for sniffer or logger mode)


        private string _stringOFF;
        private string _stringON;

        #endregion visual stuff (for sniffer or logger mode)
        private Label lbQueueSize;
        private Label lbQueueSizeOutput;
        private Button btnReleaseSemaphore;
        #region video stuff
        private VLCInt.VLCHelper _vlcVideo;
        private VideoStream.VideoStream _videoStreamWindow;
        private Button btnVideo;
        #endregion video stuff

        #endregion variables
        private ToolStripButton loggerToolStripButtonCloud;
        private SYSAZA1SyncPulse _sysaza1SyncPulseGenerator;

        private CheckBox cbTick;

        private ElraLia.DBAccess _dbConnection;
        private ContextMenuStrip _cmToolStripMenu;
        private string _logfileColumnDescriptor;

        #region comPortless vars

        BackgroundWorker _cloudWorkerThread;
        #endregion comPortless
        #region new IBaseStation used for CLOUD_BS2P or CLOUD_BS2T mode
        List<IParkingOccupancyDetector> _ListOfSubscribedPODs;
        List<ITrafficDetector> _ListOfSubscribedElriVan;
        #endregion new IBaseStation used for CLOUD_BS2P or CLOUD_BS2T mode
    }
}
