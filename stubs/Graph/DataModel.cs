// Stand-in for the data model of the chart engine Valmebex.Graph (assembly Graph): ranges, point blocks, axes and their
// calculators, and the view state of a chart. None of it needs WPF beyond Point and Rect (WindowsBase).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using Valmebex.Graph.DataModel.AxisCalculation;
using Valmebex.Graph.DataModel.EventArgs;

namespace Valmebex.Graph.DataModel
{
	/// <summary>A span of values from Start to End.</summary>
	public class Range
	{
		//----------------------------------------------------------------
		private double m_dStart;
		private double m_dEnd;

		//----------------------------------------------------------------
		public Range()
		{
		}

		//----------------------------------------------------------------
		public Range(double a_dStart, double a_dEnd)
		{
			m_dStart = a_dStart;
			m_dEnd = a_dEnd;
		}

		//----------------------------------------------------------------
		public double Start { get { return m_dStart; } set { m_dStart = value; } }
		public double End { get { return m_dEnd; } set { m_dEnd = value; } }
		public double Size { get { return m_dEnd - m_dStart; } }
	}

	/// <summary>A run of points drawn joined; a trace breaks its line between blocks.</summary>
	public class PointBlock
	{
		//----------------------------------------------------------------
		private List<Point> m_objPointList = new List<Point>();

		//----------------------------------------------------------------
		public List<Point> PointList { get { return m_objPointList; } }

		//----------------------------------------------------------------
		/// <summary>How many of the points have been drawn.</summary>
		public int RenderedPoints { get; set; }
	}

	/// <summary>X or Y.</summary>
	public enum AxisOrientation
	{
		X,
		Y
	}

	/// <summary>Turns axis values into the text of the axis.</summary>
	public class AxisCalculator
	{
		//----------------------------------------------------------------
		public virtual string GetLabel(double a_dValue)
		{
			return a_dValue.ToString("G4", CultureInfo.CurrentCulture);
		}
	}

	/// <summary>The calculators an axis can have.</summary>
	public static class AxisCalculators
	{
		//----------------------------------------------------------------
		/// <summary>Values are days from the zero date.</summary>
		public static DateTimeAxisCalculator GetDateTimeCalculator(DateTime a_dtZeroDate)
		{
			return new DateTimeAxisCalculator(a_dtZeroDate);
		}

		//----------------------------------------------------------------
		/// <summary>Values are whole states (0, 1 ...) of the data on the axis.</summary>
		public static AxisCalculator GetStateCalculator(Axis a_objAxis)
		{
			return new StateAxisCalculator();
		}
	}

	/// <summary>Shows only whole values, the states of state data.</summary>
	public class StateAxisCalculator : AxisCalculator
	{
		//----------------------------------------------------------------
		public override string GetLabel(double a_dValue)
		{
			return Math.Round(a_dValue).ToString(CultureInfo.CurrentCulture);
		}
	}

	/// <summary>The view of an axis onto its data: data value = view value × Scale + Offset.</summary>
	public class AxisTransform
	{
		//----------------------------------------------------------------
		private double m_dScale = 1.0;
		private double m_dOffset;

		//----------------------------------------------------------------
		public double Scale { get { return m_dScale; } set { m_dScale = value; } }
		public double Offset { get { return m_dOffset; } set { m_dOffset = value; } }
	}

	/// <summary>One axis of a chart, shared by the traces attached to it.</summary>
	public class Axis
	{
		//----------------------------------------------------------------
		private string m_sKey;
		private AxisOrientation m_eOrientation;
		private ChartModel m_objChart;
		private AxisTransform m_objTransform = new AxisTransform();

		//----------------------------------------------------------------
		public Axis(string a_sKey, AxisOrientation a_eOrientation, ChartModel a_objChart)
		{
			m_sKey = a_sKey;
			m_eOrientation = a_eOrientation;
			m_objChart = a_objChart;
			AxisCalculator = new AxisCalculator();
			Label = "";
			UnitAbbreviation = "";
			UnitLabel = "";
		}

		//----------------------------------------------------------------
		public string Key { get { return m_sKey; } }
		public AxisTransform Transform { get { return m_objTransform; } }
		public AxisCalculator AxisCalculator { get; set; }
		public string Label { get; set; }
		public string UnitAbbreviation { get; set; }
		public string UnitLabel { get; set; }
		/// <summary>Drawn on the far side of the chart.</summary>
		public bool IsAltPosition { get; set; }

		//----------------------------------------------------------------
		/// <summary>The traces of the chart on this axis.</summary>
		public Trace[] AttachedTraces
		{
			get
			{
				List<Trace> objTraces = new List<Trace>();
				foreach (Trace objTrace in m_objChart.Traces)
				{
					if ((m_eOrientation == AxisOrientation.X ? objTrace.XAxis : objTrace.YAxis) == this)
					{
						objTraces.Add(objTrace);
					}
				}
				return objTraces.ToArray();
			}
		}

		//----------------------------------------------------------------
		/// <summary>A view value as a data value of this axis.</summary>
		public double ApplyScaleAndOffset(double a_dValue)
		{
			return a_dValue * m_objTransform.Scale + m_objTransform.Offset;
		}

		//----------------------------------------------------------------
		/// <summary>A data value of this axis as a view value.</summary>
		public double RemoveScaleAndOffset(double a_dValue)
		{
			return (a_dValue - m_objTransform.Offset) / m_objTransform.Scale;
		}

		//----------------------------------------------------------------
		/// <summary>The data values the chart shows on this axis.</summary>
		public Range GetCurrentRange()
		{
			Range objView = m_objChart.GetCurrentRange(m_eOrientation);
			return new Range(ApplyScaleAndOffset(objView.Start), ApplyScaleAndOffset(objView.End));
		}
	}

	/// <summary>Called when the view of a chart moves.</summary>
	public delegate void RangeChangedEventHandler(object sender, RangeChangedEventArgs e);

	/// <summary>
	/// What a chart shows, apart from drawing it: its traces, their axes by key, and the view (in view values, see
	/// AxisTransform) with the views zoomed away from.
	/// </summary>
	public class ChartModel
	{
		//----------------------------------------------------------------
		private List<Trace> m_objTraces = new List<Trace>();
		private Dictionary<string, Axis> m_objXAxisList = new Dictionary<string, Axis>();
		private Dictionary<string, Axis> m_objYAxisList = new Dictionary<string, Axis>();
		private Rect m_objView = new Rect(0, 0, 1, 1);
		private Stack<Rect> m_objHistory = new Stack<Rect>();

		/// <summary>Raised when the view moves, with the new view.</summary>
		public event RangeChangedEventHandler RangeChanged;
		/// <summary>Raised when a trace is added, removed or changed, so the chart is drawn again.</summary>
		public event EventHandler Changed;

		//----------------------------------------------------------------
		public List<Trace> Traces { get { return m_objTraces; } }
		public Dictionary<string, Axis> YAxisList { get { return m_objYAxisList; } }
		public Trace SelectedTrace { get; set; }

		//----------------------------------------------------------------
		/// <summary>A trace on the axes of those keys (made when new); it is shown once added.</summary>
		public Trace GetNewTrace(string a_sXAxisKey, string a_sYAxisKey)
		{
			return new Trace(GetAxis(m_objXAxisList, a_sXAxisKey, AxisOrientation.X), GetAxis(m_objYAxisList, a_sYAxisKey, AxisOrientation.Y));
		}

		//----------------------------------------------------------------
		private Axis GetAxis(Dictionary<string, Axis> a_objAxes, string a_sKey, AxisOrientation a_eOrientation)
		{
			Axis objAxis;
			if (!a_objAxes.TryGetValue(a_sKey, out objAxis))
			{
				objAxis = new Axis(a_sKey, a_eOrientation, this);
				a_objAxes.Add(a_sKey, objAxis);
			}
			return objAxis;
		}

		//----------------------------------------------------------------
		public void AddTrace(Trace a_objTrace)
		{
			if (!m_objTraces.Contains(a_objTrace))
			{
				m_objTraces.Add(a_objTrace);
				a_objTrace.ParentChart = this;
				OnChanged();
			}
		}

		//----------------------------------------------------------------
		public void RemoveTrace(Trace a_objTrace)
		{
			if (m_objTraces.Remove(a_objTrace))
			{
				a_objTrace.ParentChart = null;
				if (SelectedTrace == a_objTrace)
				{
					SelectedTrace = null;
				}
				OnChanged();
			}
		}

		//----------------------------------------------------------------
		public Range GetCurrentRange(AxisOrientation a_eOrientation)
		{
			return a_eOrientation == AxisOrientation.X ? new Range(m_objView.Left, m_objView.Right) : new Range(m_objView.Top, m_objView.Bottom);
		}

		//----------------------------------------------------------------
		/// <summary>Shows the range on one orientation; a_bAddToHistory lets UndoZoom come back to the view before.</summary>
		public void ViewRange(Range a_objRange, AxisOrientation a_eOrientation, bool a_bAddToHistory)
		{
			Rect objView = m_objView;
			if (a_eOrientation == AxisOrientation.X)
			{
				objView = new Rect(new Point(a_objRange.Start, m_objView.Top), new Point(a_objRange.End, m_objView.Bottom));
			}
			else
			{
				objView = new Rect(new Point(m_objView.Left, a_objRange.Start), new Point(m_objView.Right, a_objRange.End));
			}
			ViewRange(objView, a_bAddToHistory);
		}

		//----------------------------------------------------------------
		public void ViewRange(Rect a_objView, bool a_bAddToHistory)
		{
			if (a_objView.IsEmpty || a_objView.Width == 0 || a_objView.Height == 0)
			{
				return;
			}
			if (a_bAddToHistory)
			{
				m_objHistory.Push(m_objView);
			}
			m_objView = a_objView;
			foreach (Trace objTrace in m_objTraces.ToArray())
			{
				objTrace.OnBoundsChanged(new RangeChangedEventArgs(new Rect(
					new Point(objTrace.XAxis.ApplyScaleAndOffset(m_objView.Left), objTrace.YAxis.ApplyScaleAndOffset(m_objView.Top)),
					new Point(objTrace.XAxis.ApplyScaleAndOffset(m_objView.Right), objTrace.YAxis.ApplyScaleAndOffset(m_objView.Bottom)))));
			}
			if (RangeChanged != null)
			{
				RangeChanged(this, new RangeChangedEventArgs(m_objView));
			}
		}

		//----------------------------------------------------------------
		/// <summary>Goes back to the view before the last one that was kept; false when there is none.</summary>
		public bool UndoZoom()
		{
			if (m_objHistory.Count == 0)
			{
				return false;
			}
			ViewRange(m_objHistory.Pop(), false);
			return true;
		}

		//----------------------------------------------------------------
		/// <summary>Shows the data of every trace.</summary>
		public void ViewEntireDataRange(bool a_bAddToHistory)
		{
			Rect objAll = Rect.Empty;
			foreach (Trace objTrace in m_objTraces)
			{
				if (objTrace.PointCount > 0)
				{
					objAll.Union(objTrace.AxisDerivedBounds);
				}
			}
			ViewRange(objAll, a_bAddToHistory);
		}

		//----------------------------------------------------------------
		/// <summary>Scales the X view about its middle (above 1 shows more).</summary>
		public void Zoom(double a_dFactor)
		{
			double dMiddle = (m_objView.Left + m_objView.Right) / 2;
			double dHalf = m_objView.Width / 2 * a_dFactor;
			ViewRange(new Range(dMiddle - dHalf, dMiddle + dHalf), AxisOrientation.X, true);
		}

		//----------------------------------------------------------------
		internal void OnChanged()
		{
			if (Changed != null)
			{
				Changed(this, System.EventArgs.Empty);
			}
		}
	}
}

namespace Valmebex.Graph.DataModel.AxisCalculation
{
	/// <summary>Axis values are days (and parts of days) from ZeroValueDate.</summary>
	public class DateTimeAxisCalculator : AxisCalculator
	{
		//----------------------------------------------------------------
		private DateTime m_dtZeroValueDate;

		//----------------------------------------------------------------
		public DateTimeAxisCalculator(DateTime a_dtZeroValueDate)
		{
			m_dtZeroValueDate = a_dtZeroValueDate;
		}

		//----------------------------------------------------------------
		public DateTime ZeroValueDate { get { return m_dtZeroValueDate; } }

		//----------------------------------------------------------------
		public double DateTimeToDouble(DateTime a_dtValue)
		{
			return (a_dtValue - m_dtZeroValueDate).TotalDays;
		}

		//----------------------------------------------------------------
		/// <summary>The date of the value, held within the dates a DateTime can have.</summary>
		public DateTime DoubleToDateTime(double a_dValue)
		{
			double dTicks = a_dValue * TimeSpan.TicksPerDay + m_dtZeroValueDate.Ticks;
			if (dTicks <= DateTime.MinValue.Ticks)
			{
				return DateTime.MinValue;
			}
			return dTicks >= DateTime.MaxValue.Ticks ? DateTime.MaxValue : new DateTime((long)Math.Round(dTicks));
		}

		//----------------------------------------------------------------
		public override string GetLabel(double a_dValue)
		{
			return DoubleToDateTime(a_dValue).ToString("g", CultureInfo.CurrentCulture);
		}
	}
}

namespace Valmebex.Graph.DataModel.EventArgs
{
	/// <summary>The new bounds of a view: X from Left to Right, Y from Top to Bottom.</summary>
	public class RangeChangedEventArgs : System.EventArgs
	{
		//----------------------------------------------------------------
		private Range m_objX;
		private Range m_objY;

		//----------------------------------------------------------------
		public RangeChangedEventArgs(Rect a_objBounds)
		{
			m_objX = new Range(a_objBounds.Left, a_objBounds.Right);
			m_objY = new Range(a_objBounds.Top, a_objBounds.Bottom);
		}

		//----------------------------------------------------------------
		public Range X { get { return m_objX; } }
		public Range Y { get { return m_objY; } }
	}
}
