/*
 * Draws each lock as a 16x16 icon on first request and keeps it in a static field, so later gets
 * return that same Icon.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MiroLix.IO.Properties
{
    /// <summary>
    /// Lock icons for the settings panels (closed: settings locked, open: editable), drawn here.
    /// </summary>
    internal class Resources
    {
        private static Icon _encrypt;
        private static Icon _decrypt;

        internal static Icon encrypt
        {
            get { return _encrypt ?? (_encrypt = drawLock(true)); }
        }

        internal static Icon decrypt
        {
            get { return _decrypt ?? (_decrypt = drawLock(false)); }
        }

        private static Icon drawLock(bool closed)
        {
            Bitmap bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen shackle = new Pen(Color.DimGray, 2))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);
                // The shackle: on the body when closed, lifted to the right when open.
                int left = closed ? 4 : 8;
                // The shackle is the upper half of an 8x8 circle from x=left; closed, left=4 puts
                // its legs at x=4 and x=12, inside the body spanning x=2..14.
                g.DrawArc(shackle, left, 1, 8, 8, 180, 180);
                // The right leg reaches y=8 when closed, into the body (top at y=7), but stops at
                // y=6 when open, leaving a gap.
                g.DrawLine(shackle, left + 8, 5, left + 8, closed ? 8 : 6);
                if (closed)
                {
                    g.DrawLine(shackle, left, 5, left, 8);
                }
                g.FillRectangle(closed ? Brushes.Goldenrod : Brushes.YellowGreen, 2, 7, 12, 8);
                // The keyhole is 2x4, centred across the body's width.
                g.FillRectangle(Brushes.Black, 7, 9, 2, 4);
            }
            return Icon.FromHandle(bmp.GetHicon());
        }
    }
}
