using System.Windows.Forms;

namespace MapView
{
    partial class MapViewFrm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gMapControl = new GMap.NET.WindowsForms.GMapControl();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.comboAddress = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbAddress = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.panelMap = new System.Windows.Forms.Panel();
            this.toolStripMenuItemMap = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemLoadBackground = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSaveChanges = new System.Windows.Forms.ToolStripMenuItem();
            this.recentMapsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.toolStripMenuSatelliteView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemSatelliteViewSave = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSatelliteViewExit = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuVideoTab = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemVideoDefineVideoSource = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemVideoSave = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemVideoClose = new System.Windows.Forms.ToolStripMenuItem();
            this.tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.toolStripMenuItemMap.SuspendLayout();
            this.toolStripMenuSatelliteView.SuspendLayout();
            this.contextMenuVideoTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // gMapControl
            // 
            this.gMapControl.AllowDrop = true;
            this.gMapControl.Bearing = 0F;
            this.gMapControl.CanDragMap = true;
            this.gMapControl.EmptyTileColor = System.Drawing.Color.Navy;
            this.gMapControl.GrayScaleMode = false;
            this.gMapControl.HelperLineOption = GMap.NET.WindowsForms.HelperLineOptions.DontShow;
            this.gMapControl.LevelsKeepInMemmory = 5;
            this.gMapControl.Location = new System.Drawing.Point(6, 32);
            this.gMapControl.MarkersEnabled = true;
            this.gMapControl.MaxZoom = 22;
            this.gMapControl.MinZoom = 2;
            this.gMapControl.MouseWheelZoomType = GMap.NET.MouseWheelZoomType.MousePositionAndCenter;
            this.gMapControl.Name = "gMapControl";
            this.gMapControl.NegativeMode = false;
            this.gMapControl.PolygonsEnabled = true;
            this.gMapControl.RetryLoadTile = 0;
            this.gMapControl.RoutesEnabled = true;
            this.gMapControl.ScaleMode = GMap.NET.WindowsForms.ScaleModes.Integer;
            this.gMapControl.SelectedAreaFillColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(65)))), ((int)(((byte)(105)))), ((int)(((byte)(225)))));
            this.gMapControl.ShowTileGridLines = false;
            this.gMapControl.Size = new System.Drawing.Size(1005, 689);
            this.gMapControl.TabIndex = 0;
            this.gMapControl.Zoom = 0D;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Controls.Add(this.tabPage3);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(961, 700);
            this.tabControl.TabIndex = 1;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.comboAddress);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.tbAddress);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.gMapControl);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(953, 674);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // comboAddress
            // 
            this.comboAddress.FormattingEnabled = true;
            this.comboAddress.Location = new System.Drawing.Point(62, 6);
            this.comboAddress.Name = "comboAddress";
            this.comboAddress.Size = new System.Drawing.Size(584, 21);
            this.comboAddress.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(226, 194);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "label2";
            // 
            // tbAddress
            // 
            this.tbAddress.AllowDrop = true;
            this.tbAddress.Location = new System.Drawing.Point(38, 115);
            this.tbAddress.Name = "tbAddress";
            this.tbAddress.Size = new System.Drawing.Size(584, 20);
            this.tbAddress.TabIndex = 2;
            this.tbAddress.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Address:";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.panelMap);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(953, 674);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // panelMap
            // 
            this.panelMap.ContextMenuStrip = this.toolStripMenuItemMap;
            this.panelMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMap.Location = new System.Drawing.Point(3, 3);
            this.panelMap.Name = "panelMap";
            this.panelMap.Size = new System.Drawing.Size(947, 668);
            this.panelMap.TabIndex = 0;
            // 
            // toolStripMenuItemMap
            // 
            this.toolStripMenuItemMap.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemLoadBackground,
            this.toolStripMenuItemSaveChanges,
            this.recentMapsToolStripMenuItem});
            this.toolStripMenuItemMap.Name = "contextMenuGroundPlan";
            this.toolStripMenuItemMap.Size = new System.Drawing.Size(168, 70);
            // 
            // toolStripMenuItemLoadBackground
            // 
            this.toolStripMenuItemLoadBackground.Name = "toolStripMenuItemLoadBackground";
            this.toolStripMenuItemLoadBackground.Size = new System.Drawing.Size(167, 22);
            this.toolStripMenuItemLoadBackground.Text = "Load Background";
            this.toolStripMenuItemLoadBackground.Click += new System.EventHandler(this.toolStripMenuItemLoadBackground_Click);
            // 
            // toolStripMenuItemSaveChanges
            // 
            this.toolStripMenuItemSaveChanges.Name = "toolStripMenuItemSaveChanges";
            this.toolStripMenuItemSaveChanges.Size = new System.Drawing.Size(167, 22);
            this.toolStripMenuItemSaveChanges.Text = "Save Changes";
            this.toolStripMenuItemSaveChanges.Click += new System.EventHandler(this.toolStripMenuItemSaveChanges_Click);
            // 
            // recentMapsToolStripMenuItem
            // 
            this.recentMapsToolStripMenuItem.Name = "recentMapsToolStripMenuItem";
            this.recentMapsToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.recentMapsToolStripMenuItem.Text = "Recent Plans";
            // 
            // tabPage3
            // 
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(953, 674);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "tabPage3";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // toolStripMenuSatelliteView
            // 
            this.toolStripMenuSatelliteView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemSatelliteViewSave,
            this.toolStripMenuItemSatelliteViewExit});
            this.toolStripMenuSatelliteView.Name = "contextMenuGMap";
            this.toolStripMenuSatelliteView.Size = new System.Drawing.Size(153, 70);
            // 
            // toolStripMenuItemSatelliteViewSave
            // 
            this.toolStripMenuItemSatelliteViewSave.Name = "toolStripMenuItemSatelliteViewSave";
            this.toolStripMenuItemSatelliteViewSave.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItemSatelliteViewSave.Text = "Save";
            this.toolStripMenuItemSatelliteViewSave.Click += new System.EventHandler(this.toolStripMenuItemSatelliteViewSave_Click);
            // 
            // toolStripMenuItemSatelliteViewExit
            // 
            this.toolStripMenuItemSatelliteViewExit.Name = "toolStripMenuItemSatelliteViewExit";
            this.toolStripMenuItemSatelliteViewExit.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItemSatelliteViewExit.Text = "Close";
            this.toolStripMenuItemSatelliteViewExit.Click += new System.EventHandler(this.toolStripMenuItemSatelliteViewExit_Click);
            // 
            // contextMenuVideoTab
            // 
            this.contextMenuVideoTab.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemVideoDefineVideoSource,
            this.toolStripMenuItemVideoSave,
            this.toolStripMenuItemVideoClose});
            this.contextMenuVideoTab.Name = "contextMenuVideoTab";
            this.contextMenuVideoTab.Size = new System.Drawing.Size(178, 70);
            // 
            // toolStripMenuItemVideoDefineVideoSource
            // 
            this.toolStripMenuItemVideoDefineVideoSource.Name = "toolStripMenuItemVideoDefineVideoSource";
            this.toolStripMenuItemVideoDefineVideoSource.Size = new System.Drawing.Size(177, 22);
            this.toolStripMenuItemVideoDefineVideoSource.Text = "define video source";
            // 
            // toolStripMenuItemVideoSave
            // 
            this.toolStripMenuItemVideoSave.Name = "toolStripMenuItemVideoSave";
            this.toolStripMenuItemVideoSave.Size = new System.Drawing.Size(177, 22);
            this.toolStripMenuItemVideoSave.Text = "Save settings";
            // 
            // toolStripMenuItemVideoClose
            // 
            this.toolStripMenuItemVideoClose.Name = "toolStripMenuItemVideoClose";
            this.toolStripMenuItemVideoClose.Size = new System.Drawing.Size(177, 22);
            this.toolStripMenuItemVideoClose.Text = "Close";
            // 
            // MapViewFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(961, 700);
            this.Controls.Add(this.tabControl);
            this.Name = "MapViewFrm";
            this.Text = "Form1";
            this.ResizeEnd += new System.EventHandler(this.MapView_SizeChanged);
            this.tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.toolStripMenuItemMap.ResumeLayout(false);
            this.toolStripMenuSatelliteView.ResumeLayout(false);
            this.contextMenuVideoTab.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private GMap.NET.WindowsForms.GMapControl gMapControl;
        private TabControl tabControl;
        private TabPage tabPage1;
        private TextBox tbAddress;
        private Label label1;
        private TabPage tabPage2;
        private Label label2;
        private ComboBox comboAddress;
        private ContextMenuStrip toolStripMenuSatelliteView;
        private ToolStripMenuItem toolStripMenuItemSatelliteViewSave;
        private ToolStripMenuItem toolStripMenuItemSatelliteViewExit;
        private Panel panelMap;
        private ContextMenuStrip toolStripMenuItemMap;
        private ToolStripMenuItem toolStripMenuItemLoadBackground;
        private ToolStripMenuItem toolStripMenuItemSaveChanges;
        private ToolStripMenuItem recentMapsToolStripMenuItem;
        private TabPage tabPage3;
        private ContextMenuStrip contextMenuVideoTab;
        private ToolStripMenuItem toolStripMenuItemVideoDefineVideoSource;
        private ToolStripMenuItem toolStripMenuItemVideoSave;
        private ToolStripMenuItem toolStripMenuItemVideoClose;

    }
}
