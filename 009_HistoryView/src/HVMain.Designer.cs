namespace HistoryView
{
    partial class HVMain
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.SplitContainer splitTreeTabs;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnPickEndDate;
        private System.Windows.Forms.Button btnPickStartDate;
        private System.Windows.Forms.TextBox tbEnd;
        private System.Windows.Forms.TextBox tbBegin;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.SplitContainer splitChartTopBottom;
        private System.Windows.Forms.SplitContainer splitChartTopTB;
        private System.Windows.Forms.TextBox tbChartTop;
        private System.Windows.Forms.SplitContainer splitChartBottomTB;
        private System.Windows.Forms.TextBox tbChartBottom;
        private System.Windows.Forms.DataVisualization.Charting.Chart chartTop;
        private System.Windows.Forms.DataVisualization.Charting.Chart chartBottom;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button btnLoadDateRange;
        private System.Windows.Forms.Button btnReload;
        private System.Windows.Forms.Button btnAuto;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbFilter;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btn6Hours;
        private System.Windows.Forms.Button btn12Hours;
        private System.Windows.Forms.Button btn1Day;
        private System.Windows.Forms.Button btn2Days;
        private System.Windows.Forms.Button btn1Week;
        private System.Windows.Forms.Button btnLastMonth;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HVMain));
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea2 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend2 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.splitTreeTabs = new System.Windows.Forms.SplitContainer();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.btnAuto = new System.Windows.Forms.Button();
            this.btnReload = new System.Windows.Forms.Button();
            this.btnLoadDateRange = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.tbFilter = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btn6Hours = new System.Windows.Forms.Button();
            this.btn12Hours = new System.Windows.Forms.Button();
            this.btn1Day = new System.Windows.Forms.Button();
            this.btn2Days = new System.Windows.Forms.Button();
            this.btn1Week = new System.Windows.Forms.Button();
            this.btnLastMonth = new System.Windows.Forms.Button();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnDelete = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnPickEndDate = new System.Windows.Forms.Button();
            this.btnPickStartDate = new System.Windows.Forms.Button();
            this.tbEnd = new System.Windows.Forms.TextBox();
            this.tbBegin = new System.Windows.Forms.TextBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.splitChartTopBottom = new System.Windows.Forms.SplitContainer();
            this.splitChartTopTB = new System.Windows.Forms.SplitContainer();
            this.tbChartTop = new System.Windows.Forms.TextBox();
            this.chartTop = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.splitChartBottomTB = new System.Windows.Forms.SplitContainer();
            this.tbChartBottom = new System.Windows.Forms.TextBox();
            this.chartBottom = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitTreeTabs)).BeginInit();
            this.splitTreeTabs.Panel1.SuspendLayout();
            this.splitTreeTabs.Panel2.SuspendLayout();
            this.splitTreeTabs.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitChartTopBottom)).BeginInit();
            this.splitChartTopBottom.Panel1.SuspendLayout();
            this.splitChartTopBottom.Panel2.SuspendLayout();
            this.splitChartTopBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitChartTopTB)).BeginInit();
            this.splitChartTopTB.Panel1.SuspendLayout();
            this.splitChartTopTB.Panel2.SuspendLayout();
            this.splitChartTopTB.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartTop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitChartBottomTB)).BeginInit();
            this.splitChartBottomTB.Panel1.SuspendLayout();
            this.splitChartBottomTB.Panel2.SuspendLayout();
            this.splitChartBottomTB.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartBottom)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(3, 4);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(886, 772);
            this.dataGridView1.TabIndex = 0;
            // 
            // splitTreeTabs
            // 
            this.splitTreeTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitTreeTabs.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitTreeTabs.Location = new System.Drawing.Point(0, 0);
            this.splitTreeTabs.Name = "splitTreeTabs";
            // 
            // splitTreeTabs.Panel1
            // 
            this.splitTreeTabs.Panel1.Controls.Add(this.treeView1);
            // 
            // splitTreeTabs.Panel2
            // 
            this.splitTreeTabs.Panel2.Controls.Add(this.btnAuto);
            this.splitTreeTabs.Panel2.Controls.Add(this.btnReload);
            this.splitTreeTabs.Panel2.Controls.Add(this.btnLoadDateRange);
            this.splitTreeTabs.Panel2.Controls.Add(this.btnRefresh);
            this.splitTreeTabs.Panel2.Controls.Add(this.label4);
            this.splitTreeTabs.Panel2.Controls.Add(this.tbFilter);
            this.splitTreeTabs.Panel2.Controls.Add(this.label3);
            this.splitTreeTabs.Panel2.Controls.Add(this.btn6Hours);
            this.splitTreeTabs.Panel2.Controls.Add(this.btn12Hours);
            this.splitTreeTabs.Panel2.Controls.Add(this.btn1Day);
            this.splitTreeTabs.Panel2.Controls.Add(this.btn2Days);
            this.splitTreeTabs.Panel2.Controls.Add(this.btn1Week);
            this.splitTreeTabs.Panel2.Controls.Add(this.btnLastMonth);
            this.splitTreeTabs.Panel2.Controls.Add(this.toolStrip2);
            this.splitTreeTabs.Panel2.Controls.Add(this.btnDelete);
            this.splitTreeTabs.Panel2.Controls.Add(this.label2);
            this.splitTreeTabs.Panel2.Controls.Add(this.label1);
            this.splitTreeTabs.Panel2.Controls.Add(this.btnPickEndDate);
            this.splitTreeTabs.Panel2.Controls.Add(this.btnPickStartDate);
            this.splitTreeTabs.Panel2.Controls.Add(this.tbEnd);
            this.splitTreeTabs.Panel2.Controls.Add(this.tbBegin);
            this.splitTreeTabs.Panel2.Controls.Add(this.tabControl1);
            this.splitTreeTabs.Panel2.Controls.Add(this.toolStrip1);
            this.splitTreeTabs.Size = new System.Drawing.Size(1054, 830);
            this.splitTreeTabs.SplitterDistance = 150;
            this.splitTreeTabs.TabIndex = 2;
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(150, 830);
            this.treeView1.TabIndex = 1;
            this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
            // 
            // btnAuto
            // 
            this.btnAuto.Location = new System.Drawing.Point(768, 3);
            this.btnAuto.Name = "btnAuto";
            this.btnAuto.Size = new System.Drawing.Size(44, 23);
            this.btnAuto.TabIndex = 16;
            this.btnAuto.Text = "Auto";
            this.btnAuto.UseVisualStyleBackColor = true;
            this.btnAuto.Click += new System.EventHandler(this.btnAuto_Click);
            // 
            // btnReload
            // 
            this.btnReload.Location = new System.Drawing.Point(456, 1);
            this.btnReload.Name = "btnReload";
            this.btnReload.Size = new System.Drawing.Size(65, 23);
            this.btnReload.TabIndex = 15;
            this.btnReload.Text = "(Re)load";
            this.btnReload.UseVisualStyleBackColor = true;
            this.btnReload.Click += new System.EventHandler(this.btnReload_Click);
            // 
            // btnLoadDateRange
            // 
            this.btnLoadDateRange.Location = new System.Drawing.Point(654, 3);
            this.btnLoadDateRange.Name = "btnLoadDateRange";
            this.btnLoadDateRange.Size = new System.Drawing.Size(108, 23);
            this.btnLoadDateRange.TabIndex = 14;
            this.btnLoadDateRange.Text = "Get Date Range";
            this.btnLoadDateRange.UseVisualStyleBackColor = true;
            this.btnLoadDateRange.Click += new System.EventHandler(this.btnLoadDateRange_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Image = ((System.Drawing.Image)(resources.GetObject("btnRefresh.Image")));
            this.btnRefresh.Location = new System.Drawing.Point(587, 2);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(36, 23);
            this.btnRefresh.TabIndex = 13;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(537, 30);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(32, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "Filter:";
            // 
            // tbFilter
            // 
            this.tbFilter.Location = new System.Drawing.Point(575, 27);
            this.tbFilter.Name = "tbFilter";
            this.tbFilter.Size = new System.Drawing.Size(187, 20);
            this.tbFilter.TabIndex = 11;
            this.tbFilter.TextChanged += new System.EventHandler(this.tbFilter_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(18, 30);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(27, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Last";
            // 
            // btn6Hours
            // 
            this.btn6Hours.Location = new System.Drawing.Point(455, 25);
            this.btn6Hours.Name = "btn6Hours";
            this.btn6Hours.Size = new System.Drawing.Size(65, 23);
            this.btn6Hours.TabIndex = 9;
            this.btn6Hours.Text = "6 Hours";
            this.btn6Hours.UseVisualStyleBackColor = true;
            this.btn6Hours.Click += new System.EventHandler(this.btn6Hours_Click);
            // 
            // btn12Hours
            // 
            this.btn12Hours.Location = new System.Drawing.Point(377, 25);
            this.btn12Hours.Name = "btn12Hours";
            this.btn12Hours.Size = new System.Drawing.Size(65, 23);
            this.btn12Hours.TabIndex = 9;
            this.btn12Hours.Text = "12 Hours";
            this.btn12Hours.UseVisualStyleBackColor = true;
            this.btn12Hours.Click += new System.EventHandler(this.btn12Hours_Click);
            // 
            // btn1Day
            // 
            this.btn1Day.Location = new System.Drawing.Point(296, 25);
            this.btn1Day.Name = "btn1Day";
            this.btn1Day.Size = new System.Drawing.Size(65, 23);
            this.btn1Day.TabIndex = 9;
            this.btn1Day.Text = "1 Day";
            this.btn1Day.UseVisualStyleBackColor = true;
            this.btn1Day.Click += new System.EventHandler(this.btn1Day_Click);
            // 
            // btn2Days
            // 
            this.btn2Days.Location = new System.Drawing.Point(191, 25);
            this.btn2Days.Name = "btn2Days";
            this.btn2Days.Size = new System.Drawing.Size(65, 23);
            this.btn2Days.TabIndex = 9;
            this.btn2Days.Text = "2 Days";
            this.btn2Days.UseVisualStyleBackColor = true;
            this.btn2Days.Click += new System.EventHandler(this.btn2Days_Click);
            // 
            // btn1Week
            // 
            this.btn1Week.Location = new System.Drawing.Point(122, 25);
            this.btn1Week.Name = "btn1Week";
            this.btn1Week.Size = new System.Drawing.Size(65, 23);
            this.btn1Week.TabIndex = 9;
            this.btn1Week.Text = "1 Week";
            this.btn1Week.UseVisualStyleBackColor = true;
            this.btn1Week.Click += new System.EventHandler(this.btn1Week_Click);
            // 
            // btnLastMonth
            // 
            this.btnLastMonth.Location = new System.Drawing.Point(53, 25);
            this.btnLastMonth.Name = "btnLastMonth";
            this.btnLastMonth.Size = new System.Drawing.Size(65, 23);
            this.btnLastMonth.TabIndex = 9;
            this.btnLastMonth.Text = "1 Month";
            this.btnLastMonth.UseVisualStyleBackColor = true;
            this.btnLastMonth.Click += new System.EventHandler(this.btnLastMonth_Click);
            // 
            // toolStrip2
            // 
            this.toolStrip2.Location = new System.Drawing.Point(0, 25);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(900, 25);
            this.toolStrip2.TabIndex = 8;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(528, 2);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(55, 23);
            this.btnDelete.TabIndex = 7;
            this.btnDelete.Text = "Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(241, 6);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(26, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "End";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(18, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Start";
            // 
            // btnPickEndDate
            // 
            this.btnPickEndDate.Location = new System.Drawing.Point(420, 2);
            this.btnPickEndDate.Name = "btnPickEndDate";
            this.btnPickEndDate.Size = new System.Drawing.Size(29, 23);
            this.btnPickEndDate.TabIndex = 4;
            this.btnPickEndDate.Text = "...";
            this.btnPickEndDate.UseVisualStyleBackColor = true;
            this.btnPickEndDate.Click += new System.EventHandler(this.btnPickEndDate_Click);
            // 
            // btnPickStartDate
            // 
            this.btnPickStartDate.Location = new System.Drawing.Point(200, 2);
            this.btnPickStartDate.Name = "btnPickStartDate";
            this.btnPickStartDate.Size = new System.Drawing.Size(29, 23);
            this.btnPickStartDate.TabIndex = 4;
            this.btnPickStartDate.Text = "...";
            this.btnPickStartDate.UseVisualStyleBackColor = true;
            this.btnPickStartDate.Click += new System.EventHandler(this.btnPickStartDate_Click);
            // 
            // tbEnd
            // 
            this.tbEnd.Location = new System.Drawing.Point(273, 3);
            this.tbEnd.Name = "tbEnd";
            this.tbEnd.Size = new System.Drawing.Size(141, 20);
            this.tbEnd.TabIndex = 3;
            // 
            // tbBegin
            // 
            this.tbBegin.Location = new System.Drawing.Point(53, 3);
            this.tbBegin.Name = "tbBegin";
            this.tbBegin.Size = new System.Drawing.Size(141, 20);
            this.tbBegin.TabIndex = 3;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 25);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(900, 805);
            this.tabControl1.TabIndex = 2;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.dataGridView1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3, 4, 3, 3);
            this.tabPage1.Size = new System.Drawing.Size(892, 779);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            this.tabPage1.Resize += new System.EventHandler(this.HVMain_SizeChanged);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.splitChartTopBottom);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(892, 779);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // splitChartTopBottom
            // 
            this.splitChartTopBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitChartTopBottom.Location = new System.Drawing.Point(3, 3);
            this.splitChartTopBottom.Name = "splitChartTopBottom";
            this.splitChartTopBottom.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitChartTopBottom.Panel1
            // 
            this.splitChartTopBottom.Panel1.Controls.Add(this.splitChartTopTB);
            // 
            // splitChartTopBottom.Panel2
            // 
            this.splitChartTopBottom.Panel2.Controls.Add(this.splitChartBottomTB);
            this.splitChartTopBottom.Size = new System.Drawing.Size(886, 773);
            this.splitChartTopBottom.SplitterDistance = 389;
            this.splitChartTopBottom.TabIndex = 0;
            // 
            // splitChartTopTB
            // 
            this.splitChartTopTB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitChartTopTB.Location = new System.Drawing.Point(0, 0);
            this.splitChartTopTB.Name = "splitChartTopTB";
            this.splitChartTopTB.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitChartTopTB.Panel1
            // 
            this.splitChartTopTB.Panel1.Controls.Add(this.tbChartTop);
            // 
            // splitChartTopTB.Panel2
            // 
            this.splitChartTopTB.Panel2.Controls.Add(this.chartTop);
            this.splitChartTopTB.Size = new System.Drawing.Size(886, 389);
            this.splitChartTopTB.SplitterDistance = 36;
            this.splitChartTopTB.TabIndex = 0;
            // 
            // tbChartTop
            // 
            this.tbChartTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbChartTop.Location = new System.Drawing.Point(0, 0);
            this.tbChartTop.Name = "tbChartTop";
            this.tbChartTop.Size = new System.Drawing.Size(886, 20);
            this.tbChartTop.TabIndex = 0;
            // 
            // chartTop
            // 
            chartArea1.Name = "ChartArea1";
            this.chartTop.ChartAreas.Add(chartArea1);
            this.chartTop.Dock = System.Windows.Forms.DockStyle.Fill;
            legend1.Name = "Legend1";
            this.chartTop.Legends.Add(legend1);
            this.chartTop.Location = new System.Drawing.Point(0, 0);
            this.chartTop.Name = "chartTop";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            this.chartTop.Series.Add(series1);
            this.chartTop.Size = new System.Drawing.Size(886, 349);
            this.chartTop.TabIndex = 0;
            this.chartTop.Text = "chart1";
            // 
            // splitChartBottomTB
            // 
            this.splitChartBottomTB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitChartBottomTB.Location = new System.Drawing.Point(0, 0);
            this.splitChartBottomTB.Name = "splitChartBottomTB";
            this.splitChartBottomTB.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitChartBottomTB.Panel1
            // 
            this.splitChartBottomTB.Panel1.Controls.Add(this.tbChartBottom);
            // 
            // splitChartBottomTB.Panel2
            // 
            this.splitChartBottomTB.Panel2.Controls.Add(this.chartBottom);
            this.splitChartBottomTB.Size = new System.Drawing.Size(886, 380);
            this.splitChartBottomTB.SplitterDistance = 32;
            this.splitChartBottomTB.TabIndex = 0;
            // 
            // tbChartBottom
            // 
            this.tbChartBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbChartBottom.Location = new System.Drawing.Point(0, 0);
            this.tbChartBottom.Name = "tbChartBottom";
            this.tbChartBottom.Size = new System.Drawing.Size(886, 20);
            this.tbChartBottom.TabIndex = 0;
            // 
            // chartBottom
            // 
            chartArea2.Name = "ChartArea1";
            this.chartBottom.ChartAreas.Add(chartArea2);
            this.chartBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            legend2.Name = "Legend1";
            this.chartBottom.Legends.Add(legend2);
            this.chartBottom.Location = new System.Drawing.Point(0, 0);
            this.chartBottom.Name = "chartBottom";
            series2.ChartArea = "ChartArea1";
            series2.Legend = "Legend1";
            series2.Name = "Series1";
            this.chartBottom.Series.Add(series2);
            this.chartBottom.Size = new System.Drawing.Size(886, 344);
            this.chartBottom.TabIndex = 0;
            this.chartBottom.Text = "chart2";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(900, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // HVMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1054, 830);
            this.Controls.Add(this.splitTreeTabs);
            this.Name = "HVMain";
            this.Text = "Form1";
            this.SizeChanged += new System.EventHandler(this.HVMain_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.splitTreeTabs.Panel1.ResumeLayout(false);
            this.splitTreeTabs.Panel2.ResumeLayout(false);
            this.splitTreeTabs.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitTreeTabs)).EndInit();
            this.splitTreeTabs.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.splitChartTopBottom.Panel1.ResumeLayout(false);
            this.splitChartTopBottom.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitChartTopBottom)).EndInit();
            this.splitChartTopBottom.ResumeLayout(false);
            this.splitChartTopTB.Panel1.ResumeLayout(false);
            this.splitChartTopTB.Panel1.PerformLayout();
            this.splitChartTopTB.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitChartTopTB)).EndInit();
            this.splitChartTopTB.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chartTop)).EndInit();
            this.splitChartBottomTB.Panel1.ResumeLayout(false);
            this.splitChartBottomTB.Panel1.PerformLayout();
            this.splitChartBottomTB.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitChartBottomTB)).EndInit();
            this.splitChartBottomTB.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chartBottom)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
