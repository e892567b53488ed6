// Stand-in for the chart element of the chart engine Valmebex.Graph (assembly Graph): it draws the traces of its
// ChartModel plainly (a line per point block, the range of the view at the edges) and passes on clicks and drags.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Valmebex.Graph.DataModel;
using Valmebex.Graph.DataModel.EventArgs;

namespace Valmebex.Graph.Elements
{
	/// <summary>A chart of traces over a date (or other) X axis and one or more Y axes.</summary>
	public class Chart : Canvas
	{
		//----------------------------------------------------------------
		private ChartModel m_objModel = new ChartModel();
		private Point? m_objDragStart;

		/// <summary>Raised when the view moves, with the new view (in view values).</summary>
		public event RangeChangedEventHandler RangeChanged;
		/// <summary>Raised by a click on the chart that is no drag.</summary>
		public event MouseButtonEventHandler ChartAreaClick;

		//----------------------------------------------------------------
		public Chart()
		{
			Background = Brushes.White;
			ClipToBounds = true;
			AllowNavigation = true;
			m_objModel.Changed += delegate { RedrawAll(); };
			m_objModel.RangeChanged += delegate(object sender, RangeChangedEventArgs e)
			{
				RedrawAll();
				if (RangeChanged != null)
				{
					RangeChanged(this, e);
				}
			};
			SizeChanged += delegate { RedrawAll(); };
		}

		//----------------------------------------------------------------
		public List<Trace> Traces { get { return m_objModel.Traces; } }
		public Dictionary<string, Axis> YAxisList { get { return m_objModel.YAxisList; } }
		public IInputElement TraceArea { get { return this; } }
		/// <summary>A drag pans the view while this is set.</summary>
		public bool AllowNavigation { get; set; }

		//----------------------------------------------------------------
		public Trace SelectedTrace
		{
			get { return m_objModel.SelectedTrace; }
			set
			{
				m_objModel.SelectedTrace = value;
				RedrawAll();
			}
		}

		//----------------------------------------------------------------
		public Trace GetNewTrace(string a_sXAxisKey, string a_sYAxisKey)
		{
			return m_objModel.GetNewTrace(a_sXAxisKey, a_sYAxisKey);
		}

		//----------------------------------------------------------------
		public void AddTrace(Trace a_objTrace, bool a_bRedraw)
		{
			m_objModel.AddTrace(a_objTrace);
		}

		//----------------------------------------------------------------
		public void RemoveTrace(Trace a_objTrace, bool a_bRedraw)
		{
			m_objModel.RemoveTrace(a_objTrace);
		}

		//----------------------------------------------------------------
		public Range GetCurrentRange(AxisOrientation a_eOrientation)
		{
			return m_objModel.GetCurrentRange(a_eOrientation);
		}

		//----------------------------------------------------------------
		/// <summary>Shows the range; the stand-in moves at once, with or without a_bAnimate.</summary>
		public void ViewRange(Range a_objRange, AxisOrientation a_eOrientation, bool a_bAnimate, bool a_bAddToHistory)
		{
			m_objModel.ViewRange(a_objRange, a_eOrientation, a_bAddToHistory);
		}

		//----------------------------------------------------------------
		public void ViewRange(Rect a_objView, bool a_bAddToHistory, bool a_bAnimate)
		{
			m_objModel.ViewRange(a_objView, a_bAddToHistory);
		}

		//----------------------------------------------------------------
		public void UndoZoom(bool a_bAnimate)
		{
			m_objModel.UndoZoom();
		}

		//----------------------------------------------------------------
		public void ViewEntireDataRange(bool a_bAnimate, bool a_bAddToHistory)
		{
			m_objModel.ViewEntireDataRange(a_bAddToHistory);
		}

		//----------------------------------------------------------------
		public void Zoom(double a_dFactor)
		{
			m_objModel.Zoom(a_dFactor);
		}

		//----------------------------------------------------------------
		/// <summary>Lays the chart out again after its size was changed by hand (printing).</summary>
		public void OnResize(Size a_objPreviousSize)
		{
			UpdateLayout();
			RedrawAll();
		}

		//----------------------------------------------------------------
		/// <summary>The screen point as data values of the trace's axes.</summary>
		public Point GetLabelPointFromScreen(Point a_objScreen, Trace a_objTrace)
		{
			Point objView = ScreenToView(a_objScreen);
			return new Point(a_objTrace.XAxis.ApplyScaleAndOffset(objView.X), a_objTrace.YAxis.ApplyScaleAndOffset(objView.Y));
		}

		//----------------------------------------------------------------
		private Point ScreenToView(Point a_objScreen)
		{
			Range objX = m_objModel.GetCurrentRange(AxisOrientation.X);
			Range objY = m_objModel.GetCurrentRange(AxisOrientation.Y);
			return new Point(objX.Start + a_objScreen.X / Math.Max(1, ActualWidth) * objX.Size,
				objY.End - a_objScreen.Y / Math.Max(1, ActualHeight) * objY.Size);
		}

		//----------------------------------------------------------------
		private Point DataToScreen(Trace a_objTrace, Point a_objData)
		{
			Range objX = m_objModel.GetCurrentRange(AxisOrientation.X);
			Range objY = m_objModel.GetCurrentRange(AxisOrientation.Y);
			double dX = a_objTrace.XAxis.RemoveScaleAndOffset(a_objData.X);
			double dY = a_objTrace.YAxis.RemoveScaleAndOffset(a_objData.Y);
			return new Point((dX - objX.Start) / objX.Size * ActualWidth, (objY.End - dY) / objY.Size * ActualHeight);
		}

		//----------------------------------------------------------------
		/// <summary>Draws every trace and label again, and the range of the view at the edges.</summary>
		public void RedrawAll()
		{
			Children.Clear();
			foreach (Trace objTrace in m_objModel.Traces)
			{
				Canvas objGeometry = objTrace.Visual.Geometry;
				objGeometry.Children.Clear();
				foreach (PointBlock objBlock in objTrace.PointBlockList)
				{
					Polyline objLine = new Polyline();
					objLine.Stroke = objTrace.DrawOptions.StrokeColour;
					objLine.StrokeThickness = objTrace.DrawOptions.LineWidth;
					for (int i = 0; i < objBlock.PointList.Count; i++)
					{
						Point objPoint = DataToScreen(objTrace, objBlock.PointList[i]);
						if (objTrace.DrawOptions.DrawMode == DrawMode.Step && i > 0)
						{
							objLine.Points.Add(new Point(objPoint.X, objLine.Points[objLine.Points.Count - 1].Y));
						}
						objLine.Points.Add(objPoint);
						if (objTrace.DrawOptions.DrawMode == DrawMode.LineMarkers)
						{
							Rectangle objMarker = new Rectangle() { Width = 3, Height = 3, Fill = objTrace.DrawOptions.StrokeColour };
							SetLeft(objMarker, objPoint.X - 1.5);
							SetTop(objMarker, objPoint.Y - 1.5);
							objGeometry.Children.Add(objMarker);
						}
					}
					objBlock.RenderedPoints = objBlock.PointList.Count;
					objGeometry.Children.Add(objLine);
				}
				foreach (ChartLabel objLabel in objTrace.Labels)
				{
					Point objPoint = DataToScreen(objTrace, objLabel.Location);
					SetLeft(objLabel, objPoint.X);
					SetTop(objLabel, objPoint.Y);
					objGeometry.Children.Add(objLabel);
				}
				Children.Add(objGeometry);
			}
			AddAxisText();
		}

		//----------------------------------------------------------------
		private void AddAxisText()
		{
			Trace objTrace = m_objModel.SelectedTrace ?? (m_objModel.Traces.Count > 0 ? m_objModel.Traces[0] : null);
			if (objTrace == null)
			{
				return;
			}
			Range objX = objTrace.XAxis.GetCurrentRange();
			Range objY = objTrace.YAxis.GetCurrentRange();
			AddText(objTrace.XAxis.AxisCalculator.GetLabel(objX.Start), 2, ActualHeight - 16);
			AddText(objTrace.XAxis.AxisCalculator.GetLabel(objX.End), ActualWidth - 120, ActualHeight - 16);
			AddText(objTrace.YAxis.AxisCalculator.GetLabel(objY.End) + " " + objTrace.YAxis.UnitAbbreviation, 2, 2);
			AddText(objTrace.YAxis.AxisCalculator.GetLabel(objY.Start), 2, ActualHeight - 32);
			AddText(objTrace.YAxis.Label, 2, 18);
		}

		//----------------------------------------------------------------
		private void AddText(string a_sText, double a_dLeft, double a_dTop)
		{
			TextBlock objText = new TextBlock() { Text = a_sText, Foreground = Brushes.DimGray };
			SetLeft(objText, a_dLeft);
			SetTop(objText, a_dTop);
			Children.Add(objText);
		}

		//----------------------------------------------------------------
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			m_objDragStart = e.GetPosition(this);
			CaptureMouse();
		}

		//----------------------------------------------------------------
		/// <summary>A drag (while AllowNavigation) pans the view; a click raises ChartAreaClick.</summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			ReleaseMouseCapture();
			if (m_objDragStart == null)
			{
				return;
			}
			Point objStart = ScreenToView(m_objDragStart.Value);
			Point objEnd = ScreenToView(e.GetPosition(this));
			Vector objMove = m_objDragStart.Value - e.GetPosition(this);
			m_objDragStart = null;
			if (AllowNavigation && objMove.Length > 4)
			{
				Range objX = GetCurrentRange(AxisOrientation.X);
				Range objY = GetCurrentRange(AxisOrientation.Y);
				double dX = objStart.X - objEnd.X;
				double dY = objStart.Y - objEnd.Y;
				m_objModel.ViewRange(new Rect(new Point(objX.Start + dX, objY.Start + dY), new Point(objX.End + dX, objY.End + dY)), true);
			}
			else if (ChartAreaClick != null)
			{
				ChartAreaClick(this, e);
			}
		}
	}
}
