// Stand-in for the chart labels of the chart engine Valmebex.Graph (assembly Graph): a note on a trace at a data point.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Valmebex.Graph.Elements
{
	/// <summary>A note on a trace, at a point in data values; it can be edited in place and shrunk to its point.</summary>
	public class ChartLabel : ContentControl
	{
		//----------------------------------------------------------------
		public static readonly RoutedEvent LabelChangedEvent = EventManager.RegisterRoutedEvent("LabelChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChartLabel));

		private string m_sTitle;
		private string m_sSummaryText;
		private Point m_objLocation;
		private Brush m_objPointBrush = Brushes.Black;
		private bool m_bRetracted;

		//----------------------------------------------------------------
		/// <summary>Raised when the text or the place of the label changed.</summary>
		public event RoutedEventHandler LabelChanged
		{
			add { AddHandler(LabelChangedEvent, value); }
			remove { RemoveHandler(LabelChangedEvent, value); }
		}

		//----------------------------------------------------------------
		public ChartLabel(string a_sTitle, string a_sSummaryText, Point a_objLocation)
		{
			m_sTitle = a_sTitle;
			m_sSummaryText = a_sSummaryText;
			m_objLocation = a_objLocation;
			Show();
		}

		//----------------------------------------------------------------
		public Trace ParentTrace { get; internal set; }

		//----------------------------------------------------------------
		public string SummaryText
		{
			get { return m_sSummaryText; }
			set
			{
				m_sSummaryText = value;
				Show();
			}
		}

		//----------------------------------------------------------------
		/// <summary>Where the label points, in data values of its trace.</summary>
		public Point Location
		{
			get { return m_objLocation; }
			set
			{
				m_objLocation = value;
				OnLabelChanged();
			}
		}

		//----------------------------------------------------------------
		public Brush PointBrush
		{
			get { return m_objPointBrush; }
			set
			{
				m_objPointBrush = value;
				Show();
			}
		}

		//----------------------------------------------------------------
		/// <summary>Shows only the point (true) or also the text (false).</summary>
		public void Retract(bool a_bRetract)
		{
			m_bRetracted = a_bRetract;
			Show();
		}

		//----------------------------------------------------------------
		/// <summary>Opens the text for editing in a box of the size; Enter or leaving the box keeps it.</summary>
		public void Edit(Size a_objSize, Size a_objMaxSize, bool a_bRetractAfter, bool a_bSelectAll)
		{
			TextBox objBox = new TextBox() { Text = m_sSummaryText, Width = a_objSize.Width, Height = a_objSize.Height, MaxWidth = a_objMaxSize.Width, MaxHeight = a_objMaxSize.Height, AcceptsReturn = false };
			bool bDone = false;
			Action objFinish = delegate
			{
				if (!bDone)
				{
					bDone = true;
					m_sSummaryText = objBox.Text;
					m_bRetracted = a_bRetractAfter;
					Show();
					OnLabelChanged();
				}
			};
			objBox.KeyDown += delegate(object sender, KeyEventArgs e) { if (e.Key == Key.Enter) { objFinish(); } };
			objBox.LostFocus += delegate { objFinish(); };
			Content = objBox;
			if (a_bSelectAll)
			{
				objBox.SelectAll();
			}
			objBox.Focus();
		}

		//----------------------------------------------------------------
		private void Show()
		{
			StackPanel objPanel = new StackPanel() { Orientation = Orientation.Horizontal };
			objPanel.Children.Add(new Ellipse() { Width = 6, Height = 6, Fill = m_objPointBrush, Margin = new Thickness(-3, -3, 2, 0), VerticalAlignment = VerticalAlignment.Top });
			if (!m_bRetracted)
			{
				string sText = string.IsNullOrEmpty(m_sTitle) ? m_sSummaryText : m_sTitle + ": " + m_sSummaryText;
				objPanel.Children.Add(new Border() { Background = Brushes.LightYellow, BorderBrush = m_objPointBrush, BorderThickness = new Thickness(1), Child = new TextBlock() { Text = sText, Margin = new Thickness(2) } });
			}
			Content = objPanel;
		}

		//----------------------------------------------------------------
		private void OnLabelChanged()
		{
			RaiseEvent(new RoutedEventArgs(LabelChangedEvent, this));
		}
	}
}
