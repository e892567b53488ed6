using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LibCtrl
{
    /// <summary>
    /// A round LED: a filled circle in LedColor.
    /// </summary>
    public class ClassLedCircle : UserControl
    {
        private Color m_LedColor = Color.Gray;

        public ClassLedCircle()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        public Color LedColor
        {
            get { return m_LedColor; }
            set
            {
                m_LedColor = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int d = System.Math.Min(ClientRectangle.Width, ClientRectangle.Height) - 1;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (SolidBrush brush = new SolidBrush(m_LedColor))
            {
                e.Graphics.FillEllipse(brush, 0, 0, d, d);
            }
            e.Graphics.DrawEllipse(Pens.DimGray, 0, 0, d, d);
        }
    }
}
