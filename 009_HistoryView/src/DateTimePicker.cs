using System;
using System.Drawing;
using System.Windows.Forms;

namespace HistoryView
{
    /// <summary>
    /// Dialog to pick one end of a time range. The value stays within min..max and does not pass the
    /// opposite end: at or before it when picking the start, at or after it when picking the end.
    /// </summary>
    public class DateTimePicker : Form
    {
        private System.Windows.Forms.DateTimePicker _picker;

        /// <summary>
        /// The picked date and time.
        /// </summary>
        public DateTime NewDateTime { get { return _picker.Value; } }

        public DateTimePicker(DateTime current, DateTime min, DateTime max, DateTime opposite)
        {
            if (current <= opposite)
                max = max > min && max < opposite ? max : opposite;
            else
                min = min > opposite ? min : opposite;
            // Bounds outside what the control can show, or an empty range, leave it unbounded.
            if (min < System.Windows.Forms.DateTimePicker.MinimumDateTime || min > max)
                min = System.Windows.Forms.DateTimePicker.MinimumDateTime;
            if (max > System.Windows.Forms.DateTimePicker.MaximumDateTime || max < min)
                max = System.Windows.Forms.DateTimePicker.MaximumDateTime;

            Text = "Date and Time";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.Manual;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(230, 70);
            _picker = new System.Windows.Forms.DateTimePicker
            {
                Format = DateTimePickerFormat.Custom,
                CustomFormat = "yyyy-MM-dd HH:mm:ss",
                MinDate = min,
                MaxDate = max,
                Location = new Point(10, 10),
                Width = 210,
            };
            _picker.Value = current < min ? min : current > max ? max : current;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(60, 40) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(145, 40) };
            Controls.AddRange(new Control[] { _picker, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
