using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ChayumiInstaller
{
    /// <summary>
    /// A light track with an indigo→violet fill over Value percent (0 to 100) of its width.
    /// </summary>
    internal sealed class ModernProgressBar : Control
    {
        private int _value;

        public ModernProgressBar()
        {
            DoubleBuffered = true;
        }

        public int Value
        {
            get { return _value; }
            set { _value = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            using (SolidBrush track = new SolidBrush(Color.FromArgb(226, 232, 240)))
                g.FillRectangle(track, ClientRectangle);
            int fillWidth = Width * _value / 100;
            // A gradient brush cannot be made over an empty rectangle, so 0% draws the track only.
            if (fillWidth <= 0) return;
            Rectangle fill = new Rectangle(0, 0, fillWidth, Height);
            using (LinearGradientBrush brush = new LinearGradientBrush(fill,
                Color.FromArgb(79, 70, 229), Color.FromArgb(124, 58, 237), 0f))
                g.FillRectangle(brush, fill);
        }
    }
}
