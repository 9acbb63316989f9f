/*
 * xUnit tests that drive ChartForm only through MainClass's exported calls, as a native host
 * would, and then check the resulting ChartControl. They cover data from the SQL, series settings,
 * scripts and status callbacks, refresh, clear, maximize and close, and the not-found and error
 * boxes. The queries run against a Sales table through the SQLite-backed Advantage provider.
 * Form<T> turns a returned handle back into its form, and Boxes collects the message boxes that an
 * action shows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using BI;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using Xunit;
using static Helpers;

public class ChartTests
{
	/// <summary>
	/// Sorted by Region so the rows come in a fixed order; the tests expect four of them.
	/// </summary>
	const string ByRegion = "SELECT Region, SUM(Amount) AS Amount, COUNT(*) AS Items FROM Sales GROUP BY Region ORDER BY Region";

	/// <summary>
	/// Checks that each series setting in the struct reaches its chart series, and that the legend
	/// and axis patterns reach the chart.
	/// </summary>
	[Fact]
	public void OpenDrawsTheSeriesOfTheQuery() {
		BIChartSeries bars = Series("Amount", 1, "Region", "Amount");
		bars.ArgumentScaleType = 3;
		bars.ValueScaleType = 2;
		bars.CrosshairEnabled = 1;
		bars.PointLabelVisible = 1;
		BIChartSeries dashed = Series("Items", 14, "Region", "Items", "Items pane");
		dashed.Visible = false;
		BIChartStruct chart = Chart(ByRegion, bars, dashed);
		chart.LegendUseCheckBoxes = 1;
		chart.AxisXLabelTextPattern = "{A}";
		chart.AxisYLabelTextPattern = "{V:N0}";
		IntPtr handle = IntPtr.Zero;

		// No box may appear while opening, since an error box would mean the load failed.
		Assert.Empty(Boxes(() => handle = MainClass.ChartForm_Open(chart)));

		ChartControl control = Form<ChartForm>(handle).chartControl;
		DataTable data = (DataTable)control.DataSource;
		// SQLite returns SUM and COUNT as 64-bit integers, hence 240L and 3L; North is row 1
		// because the query sorts by region.
		Assert.Equal(new object[] { "North", 240L, 3L }, data.Rows[1].ItemArray);
		Assert.Equal(4, data.Rows.Count);
		Series first = control.Series[0], second = control.Series[1];
		Assert.Equal("Amount", first.Name);
		// View type 1 must not become a line view, while the hidden series of type 14 must be a
		// dashed line view in its named pane.
		Assert.IsNotType<LineSeriesView>(first.View);
		// Scale types 3 and 2 are Qualitative and Numerical by their position in ScaleType; the
		// flags set to 1 turn the crosshair and point labels on.
		Assert.Equal(new object[] { ScaleType.Qualitative, "Region", ScaleType.Numerical, "Amount", DefaultBoolean.True, DefaultBoolean.True, true },
			new object[] { first.ArgumentScaleType, first.ArgumentDataMember, first.ValueScaleType, first.ValueDataMembers[0], first.CrosshairEnabled, first.LabelsVisibility, first.Visible });
		// Left at its defaults, the second series has the crosshair off and its label visibility
		// untouched.
		Assert.Equal(new object[] { DefaultBoolean.False, DefaultBoolean.Default, false }, new object[] { second.CrosshairEnabled, second.LabelsVisibility, second.Visible });
		Assert.Equal(DashStyle.Dash, ((LineSeriesView)second.View).LineStyle.DashStyle);
		// The cast holds because the first series is not a pie.
		XYDiagram diagram = (XYDiagram)control.Diagram;
		Assert.Equal("Items pane", ((LineSeriesView)second.View).Pane.Name);
		// The pane must be the diagram's own pane object, not a separate one with the same name.
		Assert.Same(diagram.Panes[0], ((LineSeriesView)second.View).Pane);
		Assert.True(control.Legend.UseCheckBoxes);
		Assert.Equal("{A}", diagram.AxisX.Label.TextPattern);
		Assert.Equal("{V:N0}", diagram.AxisY.Label.TextPattern);
	}

	/// <summary>
	/// An empty SQL text leaves the chart without a data source.
	/// </summary>
	[Fact]
	public void OpenWithoutSqlLoadsNoData() {
		IntPtr handle = MainClass.ChartForm_Open(Chart("", Series("Amount", 1, "Region", "Amount")));

		Assert.Null(Form<ChartForm>(handle).chartControl.DataSource);
	}

	/// <summary>
	/// The scripts sit in reverse array order, yet the LoadingStarted one must run before any
	/// series is added and the LoadingFinished one after.
	/// </summary>
	[Fact]
	public void ScriptsRunWithTheFormAroundTheQueryAndStatusIsReported() {
		BIChartStruct chart = Chart(ByRegion, Series("Amount", 1, "Region", "Amount"));
		chart.Script[0] = new BIScript { EventId = BIChartScriptEvent.LoadingFinished, ScriptText = "public class After { public static void Execute(BI.ChartForm form) { form.Text += form.chartControl.Series.Count; } }" };
		// Before has an instance Execute and After a static one, and both must be called.
		chart.Script[1] = new BIScript { EventId = BIChartScriptEvent.LoadingStarted, ScriptText = "public class Before { public void Execute(BI.ChartForm form) { form.Text = \"before \" + form.chartControl.Series.Count + \" after \"; } }" };
		chart.ScriptCount = 2;
		List<string> statuses = new List<string>();
		chart.OwnerFormHandle = (IntPtr)42;
		// Records each status together with the owner handle it came with.
		chart.statusDelegate = (owner, status) => statuses.Add(owner + ":" + status);

		IntPtr handle = MainClass.ChartForm_Open(chart);

		// The first script writes "before 0 after " while there is no series yet, and the second
		// appends the count of 1.
		Assert.Equal("before 0 after 1", Form<ChartForm>(handle).Text);
		// Two reports arrive in order, each carrying owner handle 42.
		Assert.Equal(new[] { "42:1", "42:2" }, statuses);
	}

	/// <summary>
	/// Refresh replaces the query and every series with those of the new struct.
	/// </summary>
	[Fact]
	public void RefreshRebuildsTheChartFromTheNewStruct() {
		IntPtr handle = MainClass.ChartForm_Open(Chart(ByRegion, Series("Amount", 1, "Region", "Amount")));

		MainClass.ChartForm_Refresh(handle, Chart("SELECT Product, SUM(Amount) AS Amount FROM Sales GROUP BY Product", Series("Amount", 0, "Product", "Amount"), Series("Also", 2, "Product", "Amount")));

		ChartControl control = Form<ChartForm>(handle).chartControl;
		Assert.Equal(new[] { "Amount", "Also" }, control.Series.ConvertAll(s => s.Name));
		Assert.Equal("Product", control.Series[0].ArgumentDataMember);
		// The product query groups into three rows.
		Assert.Equal(3, ((DataTable)control.DataSource).Rows.Count);

		// Refreshing twice with the same named pane must not add a second pane to the diagram.
		MainClass.ChartForm_Refresh(handle, Chart(ByRegion, Series("Items", 0, "Region", "Items", "Items pane")));
		MainClass.ChartForm_Refresh(handle, Chart(ByRegion, Series("Items", 0, "Region", "Items", "Items pane")));

		Assert.Single(((XYDiagram)control.Diagram).Panes);
	}

	/// <summary>
	/// Clear leaves the series list empty.
	/// </summary>
	[Fact]
	public void ClearRemovesTheSeries() {
		IntPtr handle = MainClass.ChartForm_Open(Chart(ByRegion, Series("Amount", 1, "Region", "Amount")));

		MainClass.ChartForm_Clear(handle);

		Assert.Empty(Form<ChartForm>(handle).chartControl.Series);
	}

	[Fact]
	public void MaximizeAsksForTheMaximizedState() {
		IntPtr handle = MainClass.ChartForm_Open(Chart(""));

		MainClass.ChartForm_Maximize(handle);

		// With no window manager under Xvfb, Mono reads the state back from X as Normal, so the
		// state the form asked for is read from its field.
		Assert.Equal(FormWindowState.Maximized, typeof(Form).GetField("window_state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form<ChartForm>(handle)));
	}

	/// <summary>
	/// TestChart replaces the chart's data with the given query's result, which the filter cuts to
	/// two rows.
	/// </summary>
	[Fact]
	public void TestChartRunsTheGivenSql() {
		IntPtr handle = MainClass.ChartForm_Open(Chart(ByRegion, Series("Amount", 1, "Region", "Amount")));

		MainClass.ChartForm_TestChart(handle, "SELECT Region, Amount FROM Sales WHERE Amount > 100");

		Assert.Equal(2, ((DataTable)Form<ChartForm>(handle).chartControl.DataSource).Rows.Count);
	}

	/// <summary>
	/// After Close the form is disposed and its handle no longer maps to a control.
	/// </summary>
	[Fact]
	public void CloseDisposesTheForm() {
		IntPtr handle = MainClass.ChartForm_Open(Chart(ByRegion, Series("Amount", 1, "Region", "Amount")));
		ChartForm form = Form<ChartForm>(handle);

		MainClass.ChartForm_Close(handle);

		Assert.True(form.IsDisposed);
		Assert.Null(Control.FromHandle(handle));
	}

	/// <summary>
	/// TestArray shows a box for each dataset's name and SQL and then one for the count, and
	/// returns 1; boxes without a caption read as ": text".
	/// </summary>
	[Fact]
	public void InteropChecksAnswer() {
		BIDataset[] datasets = { new BIDataset { Name = "A", SQLText = "SELECT 1" }, new BIDataset { Name = "B", SQLText = "SELECT 2" } };
		int result = 0;

		List<string> boxes = Boxes(() => result = MainClass.TestArray(datasets, 2));

		Assert.Equal(new[] { ": A", ": SELECT 1", ": B", ": SELECT 2", ": 2" }, boxes);
		Assert.Equal(1, result);
		Assert.Equal(1, MainClass.TestMethod());
	}

	/// <summary>
	/// Each call with a handle that matches no form shows the not-found box and nothing else, and
	/// the string getter then returns an empty string.
	/// </summary>
	[Fact]
	public void AnUnknownHandleShowsTheNotFoundBox() {
		IntPtr unknown = (IntPtr)12345;
		string first = "";

		List<string> boxes = Boxes(() => {
			MainClass.ChartForm_Refresh(unknown, Chart(ByRegion));
			MainClass.PivotGridForm_Close(unknown);
			first = MainClass.PivotGridForm_GetRowAreaFirstField(unknown);
		});

		Assert.Equal(3, boxes.Count);
		Assert.All(boxes, box => Assert.Equal("Error: Window handle 12345 not found.", box));
		Assert.Equal("", first);
	}

	/// <summary>
	/// The error text comes from SQLite, which runs the queries behind the Advantage provider here.
	/// </summary>
	[Fact]
	public void BadSqlShowsAnErrorBox() {
		List<string> boxes = Boxes(() => MainClass.ChartForm_Open(Chart("SELECT Region FROM Nowhere", Series("Amount", 1, "Region", "Amount"))));

		Assert.StartsWith("Error: SQLite error", boxes[0]);
		Assert.Contains("no such table: Nowhere", boxes[0]);
	}

	/// <summary>
	/// A script that does not compile gives one box with the compiler error, and loading still
	/// finishes with all four rows.
	/// </summary>
	[Fact]
	public void AScriptThatDoesNotCompileShowsItsErrorAndTheChartStillLoads() {
		BIChartStruct chart = Chart(ByRegion, Series("Amount", 1, "Region", "Amount"));
		chart.Script[0] = new BIScript { EventId = BIChartScriptEvent.LoadingStarted, ScriptText = "public class Broken {" };
		chart.ScriptCount = 1;
		IntPtr handle = IntPtr.Zero;

		List<string> boxes = Boxes(() => handle = MainClass.ChartForm_Open(chart));

		Assert.Single(boxes);
		Assert.Contains("error CS", boxes[0]);
		Assert.Equal(4, ((DataTable)Form<ChartForm>(handle).chartControl.DataSource).Rows.Count);
	}
}
