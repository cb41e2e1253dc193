using System.Globalization;
using System.Windows.Forms;

namespace MideTec
{
    public partial class FormTree : Form
    {
        /// <summary>
        /// Raised with the new culture so subscribed forms can reload their text.
        /// </summary>
        public delegate void LanguageChangedDelegate(object sender, CultureInfo newCulture);

        public event LanguageChangedDelegate LanguageHasChanged;
    }
}
