namespace EasyPark
{
    partial class Registration
    {
        private System.ComponentModel.IContainer components = null;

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
            this.labelZoneID = new System.Windows.Forms.Label();
            this.textBoxZoneID = new System.Windows.Forms.TextBox();
            this.labelLat = new System.Windows.Forms.Label();
            this.textBoxLat = new System.Windows.Forms.TextBox();
            this.labelLong = new System.Windows.Forms.Label();
            this.textBoxLong = new System.Windows.Forms.TextBox();
            this.labelCountry = new System.Windows.Forms.Label();
            this.textBoxCountry = new System.Windows.Forms.TextBox();
            this.labelCity = new System.Windows.Forms.Label();
            this.textBoxCity = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelZoneID
            // 
            this.labelZoneID.Location = new System.Drawing.Point(12, 15);
            this.labelZoneID.AutoSize = true;
            this.labelZoneID.Text = "Zone ID";
            // 
            // textBoxZoneID
            // 
            this.textBoxZoneID.Location = new System.Drawing.Point(100, 12);
            this.textBoxZoneID.Name = "textBoxZoneID";
            this.textBoxZoneID.Size = new System.Drawing.Size(200, 20);
            this.textBoxZoneID.ReadOnly = true;
            // 
            // labelLat
            // 
            this.labelLat.Location = new System.Drawing.Point(12, 41);
            this.labelLat.AutoSize = true;
            this.labelLat.Text = "Latitude";
            // 
            // textBoxLat
            // 
            this.textBoxLat.Location = new System.Drawing.Point(100, 38);
            this.textBoxLat.Name = "textBoxLat";
            this.textBoxLat.Size = new System.Drawing.Size(200, 20);
            // 
            // labelLong
            // 
            this.labelLong.Location = new System.Drawing.Point(12, 67);
            this.labelLong.AutoSize = true;
            this.labelLong.Text = "Longitude";
            // 
            // textBoxLong
            // 
            this.textBoxLong.Location = new System.Drawing.Point(100, 64);
            this.textBoxLong.Name = "textBoxLong";
            this.textBoxLong.Size = new System.Drawing.Size(200, 20);
            // 
            // labelCountry
            // 
            this.labelCountry.Location = new System.Drawing.Point(12, 93);
            this.labelCountry.AutoSize = true;
            this.labelCountry.Text = "Country";
            // 
            // textBoxCountry
            // 
            this.textBoxCountry.Location = new System.Drawing.Point(100, 90);
            this.textBoxCountry.Name = "textBoxCountry";
            this.textBoxCountry.Size = new System.Drawing.Size(200, 20);
            // 
            // labelCity
            // 
            this.labelCity.Location = new System.Drawing.Point(12, 119);
            this.labelCity.AutoSize = true;
            this.labelCity.Text = "City";
            // 
            // textBoxCity
            // 
            this.textBoxCity.Location = new System.Drawing.Point(100, 116);
            this.textBoxCity.Name = "textBoxCity";
            this.textBoxCity.Size = new System.Drawing.Size(200, 20);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(144, 146);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(225, 146);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            // 
            // Registration
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(312, 181);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.labelZoneID, this.textBoxZoneID, this.labelLat, this.textBoxLat, this.labelLong, this.textBoxLong, this.labelCountry, this.textBoxCountry, this.labelCity, this.textBoxCity,
                this.buttonOK, this.buttonCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Registration";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Register parking area with EasyPark";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelZoneID;
        private System.Windows.Forms.TextBox textBoxZoneID;
        private System.Windows.Forms.Label labelLat;
        private System.Windows.Forms.TextBox textBoxLat;
        private System.Windows.Forms.Label labelLong;
        private System.Windows.Forms.TextBox textBoxLong;
        private System.Windows.Forms.Label labelCountry;
        private System.Windows.Forms.TextBox textBoxCountry;
        private System.Windows.Forms.Label labelCity;
        private System.Windows.Forms.TextBox textBoxCity;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
