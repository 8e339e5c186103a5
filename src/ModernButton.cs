using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ChayumiInstaller
{
    /// <summary>
    /// A Button drawn flat: Primary is the filled indigo→violet call to action, otherwise the
    /// light look of the path card. Being a Button, it keeps mouse, keyboard and PerformClick.
    /// </summary>
    internal sealed class ModernButton : Button
    {
        private bool _primary;

        public ModernButton()
        {
            Cursor = Cursors.Hand;
        }

        public bool Primary
        {
            get { return _primary; }
            set { _primary = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle rect = ClientRectangle;
            Color textColor;
            if (_primary)
            {
                using (LinearGradientBrush brush = new LinearGradientBrush(rect,
                    Color.FromArgb(79, 70, 229), Color.FromArgb(124, 58, 237), 0f))
                    g.FillRectangle(brush, rect);
                textColor = Color.White;
            }
            else
            {
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(248, 250, 252)))
                    g.FillRectangle(brush, rect);
                using (Pen pen = new Pen(Color.FromArgb(226, 232, 240)))
                    g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                textColor = Color.FromArgb(30, 41, 59);
            }
            TextRenderer.DrawText(g, Text, Font, rect, textColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }
    }
}
