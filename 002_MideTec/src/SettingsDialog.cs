using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using IxviRen;
using IxviRen.Properties;
using LogViewSettings = LogView.Properties.LogViewSettings;
using MideTec.Properties;

namespace MideTec
{
    /// <summary>
    /// The program's settings on five tabs: general, logger, serial port, sniffer, and managers
    /// and settings. OK saves the program's, the logger's and the port's settings; the caller
    /// reloads its copies afterwards.
    /// </summary>
    public class SettingsDialog : Form
    {
        public TabControl tabControl;
        private readonly MideTecSettings _settings;
        private readonly LogViewSettings _lvSettings;
        private readonly List<Action> _save = new List<Action>();
        private ComboBox cbPort;
        private ComboBox cbBaud;
        private ComboBox cbParity;
        private NumericUpDown nudScanFrom, nudScanTo, nudTimeout, nudRetries;
        private Button btnOK, btnCancel;

        public SettingsDialog(MideTecSettings settings) : this(settings, null) { }

        public SettingsDialog(MideTecSettings settings, UserLevelManager ulm)
        {
            _settings = settings;
            _lvSettings = (LogViewSettings)SettingsBase.Synchronized(new LogViewSettings());
            InitializeComponent();
            bool technician = UserLevelManager.userLevel == UserLevel.Technician || UserLevelManager.userLevel == UserLevel.Engineer;
            nudTimeout.Enabled = nudRetries.Enabled = technician;
            btnOK.Click += (s, e) => SaveAll();
        }

        /// <summary>The culture the settings name, or null when they name none.</summary>
        public static CultureInfo GetCulture(MideTecSettings settings)
        {
            if (string.IsNullOrEmpty(settings.Culture))
                return null;
            return new CultureInfo(settings.Culture);
        }

        /// <summary>Shows the port's saved settings on the serial tab (those it opens with), else the values of a
        /// port opened before, else the dialog's defaults.</summary>
        public void PresetComport(COMPort port)
        {
            if (!cbPort.Items.Contains(port.ToString()))
                cbPort.Items.Add(port.ToString());
            cbPort.SelectedItem = port.ToString();
            COMPortSettings ps = (SelbeFenLib.GetSelbeFenLib().GetSynchronizedSettings().AllCOMPortSettings ?? new COMPortSettings[0]).FirstOrDefault(p => p.COMPortName == port.ToString());
            if (ps == null && port.BaudRate == 0)
                return;
            ps = ps ?? new COMPortSettings { baud = port.BaudRate, parity = port.parity, ScanFrom = port.ScanFrom, ScanTo = port.ScanTo, DefaultTimeout = port.DTO, DefaultRetries = port.DRT };
            if (cbBaud.Items.Contains(ps.baud))
                cbBaud.SelectedItem = ps.baud;
            cbParity.SelectedItem = ps.parity;
            nudScanFrom.Value = Math.Min(250, Math.Max(1, ps.ScanFrom));
            nudScanTo.Value = Math.Min(250, Math.Max(1, ps.ScanTo));
            nudTimeout.Value = Math.Min(nudTimeout.Maximum, Math.Max(nudTimeout.Minimum, ps.DefaultTimeout));
            nudRetries.Value = Math.Min(nudRetries.Maximum, Math.Max(nudRetries.Minimum, ps.DefaultRetries));
        }

        private void SaveAll()
        {
            foreach (Action a in _save)
                a();
            _settings.Save();
            _lvSettings.Save();
            SavePortSettings();
        }

        /// <summary>Updates the stored entry of the chosen port, or adds one.</summary>
        private void SavePortSettings()
        {
            string name = cbPort.SelectedItem as string;
            if (name == null)
                return;
            IxviRenSettings ls = SelbeFenLib.GetSelbeFenLib().GetSynchronizedSettings();
            List<COMPortSettings> all = (ls.AllCOMPortSettings ?? new COMPortSettings[0]).ToList();
            COMPortSettings ps = all.FirstOrDefault(p => p.COMPortName == name);
            if (ps == null)
            {
                ps = new COMPortSettings { COMPortName = name, CIK = string.Empty };
                all.Add(ps);
            }
            ps.baud = (int)cbBaud.SelectedItem;
            ps.parity = (Parity)cbParity.SelectedItem;
            ps.ScanFrom = (int)nudScanFrom.Value;
            ps.ScanTo = (int)nudScanTo.Value;
            ps.DefaultTimeout = (int)nudTimeout.Value;
            ps.DefaultRetries = (int)nudRetries.Value;
            ls.AllCOMPortSettings = all.ToArray();
            ls.Save();
        }

        private TabPage Page(string name, string text)
        {
            var p = new TabPage(text) { Name = name, Tag = 12 };
            tabControl.TabPages.Add(p);
            return p;
        }

        private T Row<T>(TabPage page, string label, T c) where T : Control
        {
            int y = (int)page.Tag;
            var caption = new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true };
            page.Controls.Add(caption);
            c.Location = new Point(Math.Max(190, caption.Right + 8), y);
            if (c.Width > 260 || c is TextBox) c.Width = 260;
            page.Controls.Add(c);
            page.Tag = y + 28;
            return c;
        }

        private void TextRow(TabPage page, string label, Func<string> get, Action<string> set)
        {
            string before = get();
            TextBox tb = Row(page, label, new TextBox { Text = before });
            // Folder settings check that the folder exists, so only an entered path is written.
            _save.Add(() => { if (tb.Text != before && tb.Text.Trim().Length > 0) set(tb.Text.Trim()); });
        }

        private void NumberRow(TabPage page, string label, int min, int max, Func<int> get, Action<int> set)
        {
            NumericUpDown n = Row(page, label, new NumericUpDown { Minimum = min, Maximum = max, Value = Math.Min(max, Math.Max(min, get())), Width = 80 });
            _save.Add(() => set((int)n.Value));
        }

        private void FlagRow(TabPage page, string label, Func<bool> get, Action<bool> set)
        {
            CheckBox cb = Row(page, label, new CheckBox { Checked = get() });
            _save.Add(() => set(cb.Checked));
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            tabControl = new TabControl { Name = "tabControl", Location = new Point(8, 8), Size = new Size(480, 260) };
            MideTecSettings s = _settings;
            LogViewSettings l = _lvSettings;

            TabPage general = Page("tabPropertiesGeneral", "General");
            ComboBox cbLanguage = Row(general, Resources.String198 + ":", new ComboBox { Name = "cbLanguage", DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 });
            cbLanguage.Items.AddRange(new object[] { "", "en-US", "de-DE" });
            cbLanguage.SelectedItem = cbLanguage.Items.Contains(s.Culture ?? "") ? (s.Culture ?? "") : "";
            _save.Add(() => s.Culture = (string)cbLanguage.SelectedItem);
            ComboBox cbIcons = Row(general, "Tree icon size:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 });
            cbIcons.Items.AddRange(new object[] { 16, 24, 32 });
            cbIcons.SelectedItem = cbIcons.Items.Contains(s.TreeViewIconSize) ? s.TreeViewIconSize : 16;
            _save.Add(() => s.TreeViewIconSize = (int)cbIcons.SelectedItem);
            FlagRow(general, "Scan a port when it opens", () => s.ScanPortOnOpen, v => s.ScanPortOnOpen = v);
            FlagRow(general, "Check detector firmware", () => s.CheckFirmware, v => s.CheckFirmware = v);
            FlagRow(general, "Look for program updates", () => s.AutoLoadNewDETSoftFromRENVINEXServer, v => s.AutoLoadNewDETSoftFromRENVINEXServer = v);

            TabPage logger = Page("tabPropertiesLogger", "Logger");
            TextRow(logger, "Log folder:", () => l.LoggerPath, v => l.LoggerPath = v);
            NumberRow(logger, "Buffer size (lines):", 10, 1000000, () => l.LoggerBufferSize, v => l.LoggerBufferSize = v);
            FlagRow(logger, "One folder per day", () => l.LoggerDayFolder, v => l.LoggerDayFolder = v);
            NumberRow(logger, "TLS polling rate (ms):", 50, 60000, () => l.TLSPollingRate, v => l.TLSPollingRate = v);

            TabPage serial = Page("tabPropertiesSerial", "Serial port");
            cbPort = Row(serial, "Port:", new ComboBox { Name = "cbPort", DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 });
            cbPort.Items.AddRange(SelbeFenLib.GetSelbeFenLib().GetPortNames() ?? new string[0]);
            cbBaud = Row(serial, "Baud rate:", new ComboBox { Name = "cbBaud", DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 });
            cbBaud.Items.AddRange(new object[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 });
            cbBaud.SelectedItem = 9600;
            cbParity = Row(serial, "Parity:", new ComboBox { Name = "cbParity", DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 });
            foreach (Parity p in Enum.GetValues(typeof(Parity)))
                cbParity.Items.Add(p);
            cbParity.SelectedItem = Parity.Even;
            nudScanFrom = Row(serial, Resources.String706, new NumericUpDown { Name = "nudScanFrom", Minimum = 1, Maximum = 250, Value = s.ScanPortStartID, Width = 80 });
            nudScanTo = Row(serial, Resources.String707, new NumericUpDown { Name = "nudScanTo", Minimum = 1, Maximum = 250, Value = s.ScanPortEndID, Width = 80 });
            nudTimeout = Row(serial, "Time-out (ms):", new NumericUpDown { Name = "nudTimeout", Minimum = 50, Maximum = 10000, Value = 400, Width = 80 });
            nudRetries = Row(serial, "Retries:", new NumericUpDown { Name = "nudRetries", Minimum = 0, Maximum = 10, Value = 2, Width = 80 });

            TabPage sniffer = Page("tabPropertiesSniffer", "Sniffer");
            TextRow(sniffer, "Sniffer folder:", () => l.SnifferPath, v => l.SnifferPath = v);
            NumberRow(sniffer, "Buffer size (lines):", 10, 1000000, () => l.SnifferBufferSize, v => l.SnifferBufferSize = v);
            FlagRow(sniffer, "One folder per day", () => l.SnifferDayFolder, v => l.SnifferDayFolder = v);

            TabPage managers = Page("tabPropertiesManagers", "Managers and Settings");
            TextRow(managers, "Firmware folder:", () => s.FirmwarePath, v => s.FirmwarePath = v);
            TextRow(managers, "Backup folder:", () => s.BackupPath, v => s.BackupPath = v);
            TextRow(managers, "Graph folder:", () => s.GraphLogPath, v => s.GraphLogPath = v);
            NumberRow(managers, "Graph buffer size:", 1000, 65535, () => (int)s.GraphBufferSize, v => s.GraphBufferSize = (uint)v);
            NumberRow(managers, "Graph polling rate (ms):", 50, 60000, () => s.GraphViewPollingRate, v => s.GraphViewPollingRate = v);
            FlagRow(managers, "Load missing parameter descriptors", () => s.AutoLoadMissingParameterDescriptors, v => s.AutoLoadMissingParameterDescriptors = v);

            btnOK = new Button { Name = "btnOK", DialogResult = DialogResult.OK, Location = new Point(332, 276), Size = new Size(75, 23), Text = Resources.String102 };
            btnCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(413, 276), Size = new Size(75, 23), Text = Resources.String101 };
            Controls.AddRange(new Control[] { tabControl, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(496, 308);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Icon = Resources.tbicon;
            Text = Resources.String503.Replace("&", "");
            Name = "SettingsDialog";
            ResumeLayout(false);
        }
    }
}
