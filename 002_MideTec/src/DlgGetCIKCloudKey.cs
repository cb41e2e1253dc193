/*
 * Collects a cloud key for a base station through a text box that the user fills by typing,
 * pasting from the clipboard, or asking the owning form to pick a cloud device. The owner passes
 * itself to the constructor and sets CloudPresent before the dialog loads. After the dialog
 * closes, the owner reads CIK, which only the Assign button fills. If CIK is set while the dialog
 * is open, the text box takes it up on the next size change in the Normal window state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MideTec.Properties;
using IxviRen;

namespace MideTec
{
    public class DlgGetCIKCloudKey : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Result of the dialog; stays null unless Assign was clicked.
        /// </summary>
        public string CIK;
        private TextBox tbCIK;
        private Button btnPaste;
        private Button btnAssign;
        private Button btnCancel;
        /// <summary>
        /// Owner form; the pick button casts it to IMessageFromChildForm, so the owner must
        /// implement that interface.
        /// </summary>
        private Form _parent;
        private Button btnPickCloudDeviceFromTree;
        /// <summary>
        /// Read once in OnLoad, so setting it after the dialog is shown has no effect on the pick
        /// button.
        /// </summary>
        public bool CloudPresent;

        public DlgGetCIKCloudKey(Form parent)
        {
            InitializeComponent();
            this._parent = parent;
            btnAssign.Click += new EventHandler(btnOK_Click);
            btnPaste.Click += new EventHandler(btnPaste_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            btnPickCloudDeviceFromTree.Click += new EventHandler(btnPickCloudDeviceFromTree_Click);
            // Assign starts disabled because the text box is empty; tbCIK_TextChangedEvent enables
            // it.
            btnAssign.Enabled = false;
            tbCIK.TextChanged += new EventHandler(tbCIK_TextChangedEvent);
            this.SizeChanged += new EventHandler(DlgSizeChanged);
            CloudPresent = false;
            Localize();
        }

        protected override void OnLoad(EventArgs e)
        {
            btnPickCloudDeviceFromTree.Enabled = CloudPresent;
        }

        void DlgSizeChanged(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Normal)
            {
                // Only a non-empty CIK overwrites the text box, so restoring the window never
                // clears what the user typed.
                if (CIK != null && CIK != string.Empty)
                    tbCIK.Text = CIK;
            }
        }


        void btnOK_Click(object sender, EventArgs e)
        {
            CIK = string.Copy(tbCIK.Text);
            Close();
        }

        void btnPaste_Click(object sender, EventArgs e)
        {
            // Non-text clipboard content is ignored and leaves the current text unchanged.
            if (Clipboard.ContainsText() == true)
                tbCIK.Text = Clipboard.GetText();
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        void btnPickCloudDeviceFromTree_Click(object sender, EventArgs e)
        {
            (_parent as IMessageFromChildForm).GetMessage(this, "PickCloudDevice");
        }

        void tbCIK_TextChangedEvent(object sender, EventArgs e)
        {
            // A key must be exactly 40 characters: 40 enables Assign, while 39 or 41 disable it.
            btnAssign.Enabled = tbCIK.Text.Length == 40;
        }

        private void Localize()
        {
            const int XGAP = 6;
            const int YGAP = XGAP;
            label1.Text = Resources.String150;
            // A 43-character sample sizes the text box so a full key fits in the current font; the
            // text is cleared right after measuring.
            tbCIK.Text = "1234567890123456789012345678901234567890123";
            tbCIK.Location = new Point(label1.Location.X + label1.Width + XGAP, tbCIK.Location.Y);
            tbCIK.Width = TextRenderer.MeasureText(tbCIK.Text, tbCIK.Font).Width;
            tbCIK.Text = "";            // but right now we want to show no text
            btnPaste.Text = Resources.String182;
            btnPaste.Location = new Point(label1.Location.X, btnPaste.Location.Y);
            btnPickCloudDeviceFromTree.Text = Resources.String397;
            btnPickCloudDeviceFromTree.Location = new Point(btnPaste.Location.X + btnPaste.Width + XGAP, btnPickCloudDeviceFromTree.Location.Y);
            btnCancel.Text = Resources.String101;
            btnCancel.Location = new Point(btnPickCloudDeviceFromTree.Location.X + btnPickCloudDeviceFromTree.Width + XGAP, btnCancel.Location.Y);
            btnAssign.Text = Resources.String299;
            btnAssign.Location = new Point(btnCancel.Location.X + btnCancel.Width + XGAP, btnAssign.Location.Y);
            // The form is made wide enough for whichever ends further right, the button row or the
            // text box, plus a 30-pixel margin.
            int btnExtent = btnAssign.Location.X + btnAssign.Width + 5*XGAP;
            int textExtent = tbCIK.Location.X + tbCIK.Width + 5*XGAP;
            this.Width = Math.Max(btnExtent, textExtent);
            this.Icon = Resources.cloud;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.tbCIK = new TextBox();
            this.btnPaste = new Button();
            this.btnAssign = new Button();
            this.btnCancel = new Button();
            this.btnPickCloudDeviceFromTree = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(13, 25);
            this.label1.Name = "label1";
            this.label1.Size = new Size(84, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Cloud-Key (CIK):";
            // 
            // tbCIK
            // 
            this.tbCIK.Location = new Point(103, 22);
            this.tbCIK.Name = "tbCIK";
            this.tbCIK.Size = new Size(346, 20);
            this.tbCIK.TabIndex = 1;
            // 
            // btnPaste
            // 
            this.btnPaste.Location = new Point(49, 48);
            this.btnPaste.Name = "btnPaste";
            this.btnPaste.Size = new Size(75, 23);
            this.btnPaste.TabIndex = 2;
            this.btnPaste.Text = "button1";
            this.btnPaste.UseVisualStyleBackColor = true;
            // 
            // btnAssign
            // 
            this.btnAssign.DialogResult = DialogResult.OK;
            this.btnAssign.Location = new Point(374, 49);
            this.btnAssign.Name = "btnAssign";
            this.btnAssign.Size = new Size(75, 23);
            this.btnAssign.TabIndex = 2;
            this.btnAssign.Text = "button1";
            this.btnAssign.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(293, 48);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "button1";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnPickCloudDeviceFromTree
            // 
            this.btnPickCloudDeviceFromTree.Location = new Point(130, 48);
            this.btnPickCloudDeviceFromTree.Name = "btnPickCloudDeviceFromTree";
            this.btnPickCloudDeviceFromTree.Size = new Size(123, 23);
            this.btnPickCloudDeviceFromTree.TabIndex = 3;
            this.btnPickCloudDeviceFromTree.Text = "button1";
            this.btnPickCloudDeviceFromTree.UseVisualStyleBackColor = true;
            // 
            // DlgGetCIKCloudKey
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(461, 86);
            this.Controls.Add(this.btnPickCloudDeviceFromTree);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnAssign);
            this.Controls.Add(this.btnPaste);
            this.Controls.Add(this.tbCIK);
            this.Controls.Add(this.label1);
            this.Name = "DlgGetCIKCloudKey";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Assign a cloud-key to this local base station";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
