using System;
using System.Drawing;
using System.Windows.Forms;
using IxviRen;
using MideTec.Properties;

namespace MideTec
{
    /// <summary>
    /// Reads and writes one parameter of a detector, chosen from its parameter descriptors; the
    /// value is shown and entered in the parameter's own format (units, scale).
    /// </summary>
    public class ReadWriteParamValueDlg : Form
    {
        private readonly Detector _det;
        private readonly ComboBox cbParam;
        private readonly TextBox tbValue;
        private readonly Button btnRead;
        private readonly Button btnWrite;
        private readonly Label lblStatus;

        public ReadWriteParamValueDlg(Detector det)
        {
            _det = det;
            cbParam = new ComboBox { Name = "cbParam", Location = new Point(12, 12), Size = new Size(260, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            tbValue = new TextBox { Name = "tbValue", Location = new Point(12, 41), Size = new Size(260, 20) };
            btnRead = new Button { Name = "btnRead", Location = new Point(116, 70), Size = new Size(75, 23), Text = "Read" };
            btnWrite = new Button { Name = "btnWrite", Location = new Point(197, 70), Size = new Size(75, 23), Text = "Write" };
            lblStatus = new Label { Name = "lblStatus", Location = new Point(12, 100), AutoSize = true };
            SuspendLayout();
            Controls.AddRange(new Control[] { cbParam, tbValue, btnRead, btnWrite, lblStatus });
            ClientSize = new Size(284, 122);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Icon = Resources.tbicon;
            ResumeLayout(false);

            if (det.IniFile != null)
                foreach (DetParam dp in det.IniFile)
                    if (!dp.isArray)
                        cbParam.Items.Add(dp);
            btnRead.Click += (s, e) => { if (Selected != null) { lblStatus.Text = ""; _det.GetValueByUniqueID(Selected.paramID, 0); } };
            btnWrite.Click += (s, e) => { if (Selected != null) { lblStatus.Text = ""; _det.SetFormattedParamAsync(Selected.paramID, tbValue.Text); } };
            _det.ParamValueUpdate += Det_ParamValueUpdate;
            _det.WriteParamSucceeded += Det_WriteParamSucceeded;
            _det.WriteParamFailed += Det_WriteParamFailed;
            _det.ParamValueOutOfRange += Det_ParamValueOutOfRange;
            FormClosed += (s, e) =>
            {
                _det.ParamValueUpdate -= Det_ParamValueUpdate;
                _det.WriteParamSucceeded -= Det_WriteParamSucceeded;
                _det.WriteParamFailed -= Det_WriteParamFailed;
                _det.ParamValueOutOfRange -= Det_ParamValueOutOfRange;
            };
        }

        private DetParam Selected { get { return cbParam.SelectedItem as DetParam; } }

        private void Show(ushort paramID, Action a)
        {
            try { BeginInvoke((MethodInvoker)(() => { if (Selected != null && Selected.paramID == paramID) a(); })); }
            catch (InvalidOperationException) { }
        }

        private void Det_ParamValueUpdate(object sender, DetParamValue dpv)
        {
            Show(dpv.detParam.paramID, () => tbValue.Text = dpv.ToString());
        }

        private void Det_WriteParamSucceeded(object sender, ushort paramID)
        {
            Show(paramID, () => lblStatus.Text = "Written.");
        }

        private void Det_WriteParamFailed(object sender, ushort paramID, byte[] rawMessage)
        {
            Show(paramID, () => lblStatus.Text = "Not written.");
        }

        private void Det_ParamValueOutOfRange(object sender, DetParamValueOutOfRange e)
        {
            Show(e.ParamDescriptor.paramID, () => lblStatus.Text = DetectorConfigForm.OutOfRangeText(e));
        }
    }
}
