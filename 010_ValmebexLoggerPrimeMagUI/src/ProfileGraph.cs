using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Valmebex.Logger.PrimeMag.UI
{
    /// <summary>
    /// Scrolling trace graph. Values holds the points, oldest first; AddValue drops the oldest point and puts the
    /// new one at the right. The trace is drawn from Min (bottom) to Max (top), over an optional grid, zero axis
    /// and the axis values.
    /// </summary>
    public class ProfileGraph : UserControl
    {
        #region Private Class Members

        private double[] m_Values = new double[0];
        /// <summary>
        /// Points added since the graph was cleared; only these are drawn.
        /// </summary>
        private int m_Count;
        private double m_Max = 1;
        private double m_Min = -1;
        private Color m_ColorGrid = Color.DarkGreen;
        private Color m_ColorTrace = Color.Lime;
        private Color m_ColourAxis = Color.Lime;
        private bool m_ShowAxis;
        private bool m_ShowAxisValues;
        private bool m_ShowGrid;
        #endregion

        #region Constructor

        /// <summary>
        /// Create an instance.
        /// </summary>
        public ProfileGraph()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }
        #endregion

        #region Properties

        /// <summary>
        /// The points, oldest first. Setting the array shows all of its points; its length is the number of
        /// points the graph holds.
        /// </summary>
        public double[] Values
        {
            get { return this.m_Values; }
            set
            {
                this.m_Values = value ?? new double[0];
                this.m_Count = this.m_Values.Length;
                this.Invalidate();
            }
        }

        /// <summary>
        /// The value at the top of the graph.
        /// </summary>
        public double Max
        {
            get { return this.m_Max; }
            set { this.m_Max = value; this.Invalidate(); }
        }

        /// <summary>
        /// The value at the bottom of the graph.
        /// </summary>
        public double Min
        {
            get { return this.m_Min; }
            set { this.m_Min = value; this.Invalidate(); }
        }

        public Color ColorGrid
        {
            get { return this.m_ColorGrid; }
            set { this.m_ColorGrid = value; this.Invalidate(); }
        }

        public Color ColorTrace
        {
            get { return this.m_ColorTrace; }
            set { this.m_ColorTrace = value; this.Invalidate(); }
        }

        public Color ColourAxis
        {
            get { return this.m_ColourAxis; }
            set { this.m_ColourAxis = value; this.Invalidate(); }
        }

        /// <summary>
        /// Draws the zero line when it lies between Min and Max.
        /// </summary>
        public bool ShowAxis
        {
            get { return this.m_ShowAxis; }
            set { this.m_ShowAxis = value; this.Invalidate(); }
        }

        /// <summary>
        /// Writes Max at the top and Min at the bottom.
        /// </summary>
        public bool ShowAxisValues
        {
            get { return this.m_ShowAxisValues; }
            set { this.m_ShowAxisValues = value; this.Invalidate(); }
        }

        public bool ShowGrid
        {
            get { return this.m_ShowGrid; }
            set { this.m_ShowGrid = value; this.Invalidate(); }
        }
        #endregion

        #region Public Instance Methods

        /// <summary>
        /// Sets every point to 0 and empties the trace.
        /// </summary>
        public void ClearGraph()
        {
            Array.Clear(this.m_Values, 0, this.m_Values.Length);
            this.m_Count = 0;
            this.Invalidate();
        }

        /// <summary>
        /// Scrolls the trace one point to the left and adds the value at the right.
        /// </summary>
        /// <param name="dblValue">The new point.</param>
        public void AddValue(double dblValue)
        {
            if (this.m_Values.Length == 0)
            {
                return;
            }
            Array.Copy(this.m_Values, 1, this.m_Values, 0, this.m_Values.Length - 1);
            this.m_Values[this.m_Values.Length - 1] = dblValue;
            this.m_Count = Math.Min(this.m_Count + 1, this.m_Values.Length);
            this.Invalidate();
        }
        #endregion

        #region Painting

        /// <summary>
        /// The height in pixels of a value, clamped to the graph.
        /// </summary>
        private float ToY(double dblValue, Rectangle rcPlot)
        {
            double dblRange = this.m_Max - this.m_Min;
            double dblFraction = dblRange == 0 ? 0.5 : (this.m_Max - dblValue) / dblRange;
            dblFraction = Math.Max(0, Math.Min(1, dblFraction));
            return (float)(rcPlot.Top + dblFraction * rcPlot.Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle rcPlot = new Rectangle(0, 0, Math.Max(1, this.ClientSize.Width - 1), Math.Max(1, this.ClientSize.Height - 1));
            if (this.m_ShowGrid)
            {
                using (Pen penGrid = new Pen(this.m_ColorGrid))
                {
                    for (int i = 1; i < 4; i++)
                    {
                        int y = rcPlot.Top + rcPlot.Height * i / 4;
                        e.Graphics.DrawLine(penGrid, rcPlot.Left, y, rcPlot.Right, y);
                    }
                    for (int i = 1; i < 10; i++)
                    {
                        int x = rcPlot.Left + rcPlot.Width * i / 10;
                        e.Graphics.DrawLine(penGrid, x, rcPlot.Top, x, rcPlot.Bottom);
                    }
                }
            }
            if (this.m_ShowAxis && this.m_Min <= 0 && this.m_Max >= 0)
            {
                using (Pen penAxis = new Pen(this.m_ColourAxis))
                {
                    float y = this.ToY(0, rcPlot);
                    e.Graphics.DrawLine(penAxis, rcPlot.Left, y, rcPlot.Right, y);
                }
            }
            if (this.m_ShowAxisValues)
            {
                using (Brush brAxis = new SolidBrush(this.m_ColourAxis))
                {
                    e.Graphics.DrawString(this.m_Max.ToString("G4", CultureInfo.CurrentCulture), this.Font, brAxis, rcPlot.Left + 2, rcPlot.Top + 2);
                    e.Graphics.DrawString(this.m_Min.ToString("G4", CultureInfo.CurrentCulture), this.Font, brAxis, rcPlot.Left + 2, rcPlot.Bottom - this.Font.Height - 2);
                }
            }
            if (this.m_Count > 1)
            {
                // The last m_Count points, the newest at the right edge.
                PointF[] arPoints = new PointF[this.m_Count];
                int iFirst = this.m_Values.Length - this.m_Count;
                float fStep = this.m_Values.Length > 1 ? (float)rcPlot.Width / (this.m_Values.Length - 1) : 0;
                for (int i = 0; i < this.m_Count; i++)
                {
                    arPoints[i] = new PointF(rcPlot.Left + (iFirst + i) * fStep, this.ToY(this.m_Values[iFirst + i], rcPlot));
                }
                using (Pen penTrace = new Pen(this.m_ColorTrace, 2))
                {
                    e.Graphics.DrawLines(penTrace, arPoints);
                }
            }
        }
        #endregion
    }
}
