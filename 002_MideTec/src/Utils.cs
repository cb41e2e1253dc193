/*
 * Fits a window location and size to the working area (screen minus taskbars) of the screen that
 * shows the given control. Each helper looks up that screen on its own, so neither depends on the
 * other.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace MideTec
{
    static class Utils
    {
        public static Point GetValidLocation(Control ctrl, Point loc,
                    int MinPixelToRightOrBottom)
        {
            Screen scr = Screen.FromControl(ctrl);
            if (MinPixelToRightOrBottom >= scr.WorkingArea.Width
                        || MinPixelToRightOrBottom >= scr.WorkingArea.Height)
            {
                // A margin at least as wide or tall as the working area would leave no room, so it
                // falls back to 100 pixels.
                MinPixelToRightOrBottom = 100;
            }
            Rectangle wa = new Rectangle(scr.WorkingArea.X, scr.WorkingArea.Y,
                        scr.WorkingArea.Width - MinPixelToRightOrBottom,
                        scr.WorkingArea.Height - MinPixelToRightOrBottom);
            if (wa.Contains(loc))
                return loc;
            // Any point outside the shrunk area, even one only past the right edge, moves both
            // coordinates to its corner: with a 1920x1080 area at 0,0 and a margin of 200, point
            // (1800,100) becomes (1720,880).
            return new Point(wa.Right, wa.Bottom);
        }

        public static Size GetValidSize(Control ctrl, Size suggestedSize,
                    int minWidth, int minHeight)
        {
            Screen scr = Screen.FromControl(ctrl);
            if (scr.WorkingArea.Width < suggestedSize.Width ||
                    scr.WorkingArea.Height < suggestedSize.Height
                    || suggestedSize.Width < minWidth
                    || suggestedSize.Height < minHeight)
            {
                // An oversized or undersized suggestion is replaced by the whole working area
                // size, not clamped to the minimum.
                return scr.WorkingArea.Size;
            }
            return suggestedSize;
        }
    }
}
