// Stand-in for the traces of the chart engine Valmebex.Graph (assembly Graph). A Trace keeps its points and axes with
// no WPF type in its fields, so the data side runs where WPF does not; what is drawn (TraceVisual, TraceDrawOptions)
// is made when first asked for.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Valmebex.Graph.DataModel;
using Valmebex.Graph.DataModel.EventArgs;
using Valmebex.Graph.Elements;

namespace Valmebex.Graph
{
	/// <summary>How a trace joins its points.</summary>
	public enum DrawMode
	{
		Line,
		Step,
		LineMarkers
	}

	/// <summary>How a trace is drawn.</summary>
	public class TraceDrawOptions
	{
		//----------------------------------------------------------------
		private DrawMode m_eDrawMode = DrawMode.Line;
		private Brush m_objStrokeColour = Brushes.Black;
		private double m_dLineWidth = 1.0;

		//----------------------------------------------------------------
		public DrawMode DrawMode { get { return m_eDrawMode; } set { m_eDrawMode = value; } }
		public Brush StrokeColour { get { return m_objStrokeColour; } set { m_objStrokeColour = value; } }
		public double LineWidth { get { return m_dLineWidth; } set { m_dLineWidth = value; } }
	}

	/// <summary>What is drawn of a trace: its lines, and its labels.</summary>
	public class TraceVisual
	{
		//----------------------------------------------------------------
		private Canvas m_objGeometry = new Canvas();
		private ChartLabelCollection m_objLabels;

		//----------------------------------------------------------------
		public TraceVisual(Trace a_objTrace)
		{
			m_objLabels = new ChartLabelCollection(a_objTrace);
		}

		//----------------------------------------------------------------
		public Canvas Geometry { get { return m_objGeometry; } }
		public ChartLabelCollection Labels { get { return m_objLabels; } }
	}

	/// <summary>The labels of a trace; each knows the trace it is on.</summary>
	public class ChartLabelCollection : ObservableCollection<ChartLabel>
	{
		//----------------------------------------------------------------
		private Trace m_objTrace;

		//----------------------------------------------------------------
		public ChartLabelCollection(Trace a_objTrace)
		{
			m_objTrace = a_objTrace;
		}

		//----------------------------------------------------------------
		protected override void InsertItem(int a_nIndex, ChartLabel a_objLabel)
		{
			a_objLabel.ParentTrace = m_objTrace;
			base.InsertItem(a_nIndex, a_objLabel);
		}
	}

	/// <summary>One series of a chart: blocks of points on an X and a Y axis.</summary>
	public class Trace
	{
		//----------------------------------------------------------------
		private Axis m_objXAxis;
		private Axis m_objYAxis;
		private ChartModel m_objParentChart;
		private List<PointBlock> m_objPointBlockList = new List<PointBlock>();
		private int m_nSuspendCount;
		private TraceDrawOptions m_objDrawOptions;
		private TraceVisual m_objVisual;

		/// <summary>Called when the bounds of the trace in view change.</summary>
		public delegate void BoundsChangedDelegate(Trace a_objTrace, RangeChangedEventArgs e);
		public event BoundsChangedDelegate BoundsChanged;

		//----------------------------------------------------------------
		/// <summary>A trace on the axes (see ChartModel.GetNewTrace); it is on a chart once added.</summary>
		public Trace(Axis a_objXAxis, Axis a_objYAxis)
		{
			m_objXAxis = a_objXAxis;
			m_objYAxis = a_objYAxis;
			Name = "";
		}

		//----------------------------------------------------------------
		public string Name { get; set; }
		public Axis XAxis { get { return m_objXAxis; } }
		public IList<PointBlock> PointBlockList { get { return m_objPointBlockList; } }

		//----------------------------------------------------------------
		/// <summary>The Y axis (one of the chart's, see ChartModel.GetNewTrace).</summary>
		public Axis YAxis
		{
			get { return m_objYAxis; }
			set { m_objYAxis = value; }
		}

		//----------------------------------------------------------------
		/// <summary>The chart the trace is on, or null before it is added.</summary>
		public ChartModel ParentChart
		{
			get { return m_objParentChart; }
			internal set { m_objParentChart = value; }
		}

		//----------------------------------------------------------------
		public TraceDrawOptions DrawOptions
		{
			get
			{
				if (m_objDrawOptions == null)
				{
					m_objDrawOptions = new TraceDrawOptions();
				}
				return m_objDrawOptions;
			}
		}

		//----------------------------------------------------------------
		public TraceVisual Visual
		{
			get
			{
				if (m_objVisual == null)
				{
					m_objVisual = new TraceVisual(this);
				}
				return m_objVisual;
			}
		}

		//----------------------------------------------------------------
		/// <summary>The drawn lines of the trace (hide it through its Visibility).</summary>
		public UIElement Geometry { get { return Visual.Geometry; } }
		public ChartLabelCollection Labels { get { return Visual.Labels; } }

		//----------------------------------------------------------------
		public int PointCount
		{
			get
			{
				int nCount = 0;
				foreach (PointBlock objBlock in m_objPointBlockList)
				{
					nCount += objBlock.PointList.Count;
				}
				return nCount;
			}
		}

		//----------------------------------------------------------------
		/// <summary>The smallest rectangle holding every point (in data values); empty at 0,0 with no points.</summary>
		public Rect DataBounds
		{
			get
			{
				Rect objBounds = Rect.Empty;
				foreach (PointBlock objBlock in m_objPointBlockList)
				{
					foreach (Point objPoint in objBlock.PointList)
					{
						objBounds.Union(objPoint);
					}
				}
				return objBounds.IsEmpty ? new Rect(0, 0, 0, 0) : objBounds;
			}
		}

		//----------------------------------------------------------------
		/// <summary>DataBounds in the view values of the trace's axes.</summary>
		public Rect AxisDerivedBounds
		{
			get
			{
				Rect objData = DataBounds;
				return new Rect(new Point(m_objXAxis.RemoveScaleAndOffset(objData.Left), m_objYAxis.RemoveScaleAndOffset(objData.Top)),
					new Point(m_objXAxis.RemoveScaleAndOffset(objData.Right), m_objYAxis.RemoveScaleAndOffset(objData.Bottom)));
			}
		}

		//----------------------------------------------------------------
		/// <summary>Holds back drawing while the points change; ResumeRedraw draws once.</summary>
		public void SuspendRedraw()
		{
			m_nSuspendCount++;
		}

		//----------------------------------------------------------------
		public void ResumeRedraw()
		{
			if (m_nSuspendCount > 0 && --m_nSuspendCount == 0 && m_objParentChart != null)
			{
				m_objParentChart.OnChanged();
			}
		}

		//----------------------------------------------------------------
		/// <summary>The point (data values) with X moved to the nearest point of the trace, so a label sits on the data.</summary>
		public Point AlignPointWithAxis(Point a_objPoint)
		{
			Point objResult = a_objPoint;
			double dNearest = double.MaxValue;
			foreach (PointBlock objBlock in m_objPointBlockList)
			{
				foreach (Point objPoint in objBlock.PointList)
				{
					if (Math.Abs(objPoint.X - a_objPoint.X) < dNearest)
					{
						dNearest = Math.Abs(objPoint.X - a_objPoint.X);
						objResult.X = objPoint.X;
					}
				}
			}
			return objResult;
		}

		//----------------------------------------------------------------
		internal void OnBoundsChanged(RangeChangedEventArgs e)
		{
			if (BoundsChanged != null)
			{
				BoundsChanged(this, e);
			}
		}
	}
}
