using System.Windows.Forms;

namespace EasyPark
{
    /// <summary>
    /// Shows the parking area to register (its zone id and centre) and asks for the country and
    /// city; the centre may be corrected before OK.
    /// </summary>
    public partial class Registration : Form
    {
        public string ZoneID
        {
            get { return textBoxZoneID.Text; }
            set { textBoxZoneID.Text = value; }
        }

        public string Lat
        {
            get { return textBoxLat.Text; }
            set { textBoxLat.Text = value; }
        }

        public string Long
        {
            get { return textBoxLong.Text; }
            set { textBoxLong.Text = value; }
        }

        public string Country
        {
            get { return textBoxCountry.Text; }
            set { textBoxCountry.Text = value; }
        }

        public string City
        {
            get { return textBoxCity.Text; }
            set { textBoxCity.Text = value; }
        }

        public Registration()
        {
            InitializeComponent();
        }
    }
}
