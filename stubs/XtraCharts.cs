// Stand-in for DevExpress.XtraCharts (a chart renderer, not rebuilt): it stores what BI gives it
// and draws nothing.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraCharts {
	public enum ViewType { Line, Bar, Pie, Area, Bubble, SideBySideStackedBar, Spline, SplineArea, StackedArea, StackedBar, StackedLine, StackedSplineArea, Stock, SwiftPlot }
	public enum ScaleType { Auto, DateTime, Numerical, Qualitative }
	public enum PaletteScaleMode { Repeat, Extrapolate }
	public enum DashStyle { Solid, Dash }

	/// <summary>
	/// The palette constructors ignore their arguments, unlike DevExpress, where entries keep their
	/// colours and a palette keeps its entries.
	/// </summary>
	public class PaletteEntry {
		public PaletteEntry(Color color, Color color2) {}
	}
	public class Palette {
		public Palette(string name, PaletteScaleMode scaleMode, PaletteEntry[] entries) {}
	}
	public class Legend {
		public bool UseCheckBoxes;
	}
	public class LineStyle {
		public DashStyle DashStyle;
	}
	public class SeriesViewBase {}
	public class XYDiagramSeriesViewBase : SeriesViewBase {
		public XYDiagramPane Pane;
	}
	public class LineSeriesView : XYDiagramSeriesViewBase {
		public LineStyle LineStyle = new LineStyle();
	}
	public class Series {
		public string Name;
		public SeriesViewBase View;
		public bool Visible = true;
		public ScaleType ArgumentScaleType;
		public ScaleType ValueScaleType;
		public string ArgumentDataMember;
		public string[] ValueDataMembers = new string[1];
		public DefaultBoolean CrosshairEnabled = DefaultBoolean.Default;
		public DefaultBoolean LabelsVisibility = DefaultBoolean.Default;
		/// <summary>
		/// Only Pie and Line get their own views here and every other type gets a plain XY view,
		/// unlike DevExpress, which builds the view of the type given.
		/// </summary>
		public Series(string name, ViewType viewType) {
			Name = name;
			if (viewType == ViewType.Pie)
				View = new SeriesViewBase();
			else if (viewType == ViewType.Line)
				View = new LineSeriesView();
			else
				View = new XYDiagramSeriesViewBase();
		}
	}
	public class Diagram {}
	public class AxisLabel {
		public string TextPattern;
	}
	public class Axis {
		public AxisLabel Label = new AxisLabel();
	}
	public class XYDiagramPane {
		public string Name;
		public XYDiagramPane(string name) {
			Name = name;
		}
	}
	public class XYDiagram : Diagram {
		public Axis AxisX = new Axis();
		public Axis AxisY = new Axis();
		public List<XYDiagramPane> Panes = new List<XYDiagramPane>();
	}
	public class ChartControl : Control, ISupportInitialize {
		XYDiagram xyDiagram = new XYDiagram();
		public object DataSource;
		public string SeriesDataMember;
		public Series[] SeriesSerializable;
		public Legend Legend = new Legend();
		public List<Series> Series = new List<Series>();
		public Dictionary<string, Palette> PaletteRepository = new Dictionary<string, Palette>();
		/// <summary>
		/// An XY diagram, kept across calls, unless the first series is a pie.
		/// </summary>
		public Diagram Diagram {
			get { return Series.Count > 0 && !(Series[0].View is XYDiagramSeriesViewBase) ? new Diagram() : xyDiagram; }
		}
		public void BeginInit() {}
		public void EndInit() {}
	}
}
