using System.Drawing;
using System.Windows.Forms;

namespace MideTec
{
    /// <summary>
    /// Where a child window opens: centred on its owner, or at a saved place, kept on the screen
    /// by Utils.GetValidLocation and Utils.GetValidSize.
    /// </summary>
    public static class WindowPosAndSize
    {
        // Part of a window that must stay inside the working area, right and bottom.
        private const int MinVisible = 100;

        public static Point GetLocation(Form owner, Form child)
        {
            var p = new Point(owner.Left + (owner.Width - child.Width) / 2, owner.Top + (owner.Height - child.Height) / 2);
            Rectangle wa = Screen.FromControl(owner).WorkingArea;
            return Utils.GetValidLocation(owner, new Point(System.Math.Max(p.X, wa.X), System.Math.Max(p.Y, wa.Y)), MinVisible);
        }

        /// <summary>A saved location of (0, 0) or less means none was saved.</summary>
        public static Point GetLocation(Form owner, Form child, Point saved)
        {
            if (saved.X <= 0 && saved.Y <= 0)
                return GetLocation(owner, child);
            return Utils.GetValidLocation(owner, saved, MinVisible);
        }

        /// <summary>An empty saved size keeps the child's own size.</summary>
        public static Size GetSize(Form owner, Form child, Size saved)
        {
            if (saved.IsEmpty)
                return child.Size;
            return Utils.GetValidSize(owner, saved, child.MinimumSize.Width, child.MinimumSize.Height);
        }
    }
}
