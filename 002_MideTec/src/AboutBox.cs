using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using MideTec.Properties;

namespace MideTec
{
    /// <summary>Program name, version and company from the assembly.</summary>
    public class AboutBox : Form
    {
        public AboutBox()
        {
            Assembly a = Assembly.GetExecutingAssembly();
            var company = (AssemblyCompanyAttribute)System.Attribute.GetCustomAttribute(a, typeof(AssemblyCompanyAttribute));
            var text = new Label
            {
                Location = new Point(12, 12),
                Size = new Size(300, 60),
                Text = string.Format("{0}{1}Version {2}{1}{3}", Resources.String100, System.Environment.NewLine,
                                     a.GetName().Version, company != null ? company.Company : string.Empty)
            };
            var ok = new Button { DialogResult = DialogResult.OK, Location = new Point(237, 80), Size = new Size(75, 23), Text = Resources.String102 };
            SuspendLayout();
            AcceptButton = ok;
            ClientSize = new Size(324, 115);
            Controls.AddRange(new Control[] { text, ok });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Icon = Resources.tbicon;
            Text = Resources.String602.Replace("&", "");
            ResumeLayout(false);
        }
    }
}
