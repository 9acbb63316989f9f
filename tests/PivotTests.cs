/*
 * Tests the pivot grid form only through the MainClass entry points, using the handle each Open
 * returns and, where needed, the managed form behind it. Most tests open a form over the Sales
 * dataset from the shared database. Others supply their own datasets, parameters and scripts, or
 * reopen from a compressed file. Calls that may show a dialog run inside Boxes, so a test never
 * blocks waiting on one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BI;
using DevExpress.XtraPivotGrid;
using Xunit;
using static Helpers;

public class PivotTests
{
	static IntPtr Open(string layoutXML) {
		return MainClass.PivotGridForm_Open(Pivot(layoutXML, Sales));
	}

	[Fact]
	public void OpenLoadsTheDatasetsWithTheParametersAndRunsTheScripts() {
		// The North query has a :Region placeholder that is filled from parameter slot 0;
		// ParameterCount 1 makes only that slot count.
		BIPivotGridStruct pivot = Pivot("", new BIDataset { Name = "North", SQLText = "SELECT * FROM Sales WHERE Region = :Region" }, new BIDataset { Name = "Regions", SQLText = "SELECT * FROM Regions" });
		pivot.Parameter[0] = new BIParameter { Name = "Region", SelectedValue = "North" };
		pivot.ParameterCount = 1;
		// The scripts sit in the array in the reverse of their event order. The expected title "0
		// then 4" shows they run by event: PrepareCustomFields sets the title while the grid has 0
		// fields, then LoadingFinished appends the count of 4.
		pivot.Script[0] = new BIScript { EventId = BIPivotGridScriptEvent.LoadingFinished, ScriptText = "public class After { public static void Execute(BI.PivotGridForm form) { form.Text += form.pivotGridControl.Fields.Count; } }" };
		pivot.Script[1] = new BIScript { EventId = BIPivotGridScriptEvent.PrepareCustomFields, ScriptText = "public class Before { public static void Execute(BI.PivotGridForm form) { form.Text = form.pivotGridControl.Fields.Count + \" then \"; } }" };
		pivot.ScriptCount = 2;
		List<int> statuses = new List<int>();
		pivot.statusDelegate = (owner, status) => statuses.Add(status);
		IntPtr handle = IntPtr.Zero;

		// An empty list means opening showed no error dialog.
		Assert.Empty(Boxes(() => handle = MainClass.PivotGridForm_Open(pivot)));

		PivotGridForm form = Form<PivotGridForm>(handle);
		// The grid is bound to the first dataset's table, and every dataset becomes a table, named
		// after BIDataset.Name, in one shared DataSet.
		DataTable data = (DataTable)form.pivotGridControl.DataSource;
		Assert.Equal(new[] { "North", "Regions" }, data.DataSet.Tables.Cast<DataTable>().Select(t => t.TableName));
		// Only three products come back, which shows that the Region parameter filtered the query.
		Assert.Equal(new[] { "Apples", "Pears", "Plums" }, data.Rows.Cast<DataRow>().Select(r => r["Product"]));
		Assert.Equal(4, data.DataSet.Tables["Regions"].Rows.Count);
		Assert.Equal("0 then 4", form.Text);
		// The status callback receives LoadingStarted and then LoadingFinished, in that order.
		Assert.Equal(new[] { BIPivotGridStatus.LoadingStarted, BIPivotGridStatus.LoadingFinished }, statuses);
	}

	[Fact]
	public void LayoutXmlRoundTrips() {
		IntPtr handle = Open("");
		string layout;

		// Getting the layout back after setting it returns indented XML. The edited text is then
		// set again to move Region from the row area to the column area.
		MainClass.PivotGridForm_SetLayoutXML(handle, Layout("Region", "Amount"));
		MainClass.PivotGridForm_GetLayoutXML(handle, out layout);
		MainClass.PivotGridForm_SetLayoutXML(handle, layout.Replace("RowArea", "ColumnArea"));
		MainClass.PivotGridForm_GetLayoutXML(handle, out layout);

		// Removing \r lets the match hold whichever line ending the XML writer uses.
		Assert.Contains("<FieldName>Region</FieldName>\n    <Area>ColumnArea</Area>", layout.Replace("\r", ""));
		// Once Region has moved to the column area, the row area is empty and the list is "".
		Assert.Equal("", MainClass.PivotGridForm_GetRowAreaFieldList(handle, ";"));
		Assert.Equal("Amount", MainClass.PivotGridForm_GetDataAreaFieldList(handle, ";"));
	}

	[Fact]
	public void FieldListsFollowTheAreaOrder() {
		IntPtr handle = Open(Layout("Region,Product", "Amount"));
		// A second form with no layout checks that GetRowAreaFirstField returns "" rather than
		// failing.
		IntPtr empty = Open("");

		Assert.Equal("Region", MainClass.PivotGridForm_GetRowAreaFirstField(handle));
		// Fields are joined with the given separator in AreaIndex order.
		Assert.Equal("Region;Product", MainClass.PivotGridForm_GetRowAreaFieldList(handle, ";"));
		Assert.Equal("Amount", MainClass.PivotGridForm_GetDataAreaFieldList(handle, ";"));
		Assert.Equal("", MainClass.PivotGridForm_GetRowAreaFirstField(empty));
	}

	[Fact]
	public void ChartAndCustomisationWindowsShowAndHide() {
		IntPtr handle = Open("");
		PivotGridControl grid = Form<PivotGridForm>(handle).pivotGridControl;
		// The chart window is found by its binding to this grid, so windows left open by other
		// tests do not match; SingleOrDefault throws if two match.
		Func<Form> chartForm = () => Application.OpenForms.OfType<ChartForm>().SingleOrDefault(f => f.chartControl.DataSource == grid);
		Func<Form> fieldList = () => Application.OpenForms.Cast<Form>().SingleOrDefault(f => f.Text == "PivotGrid Field List");

		// A value of 1 shows a window and 0 hides it; the embedded chart is bound directly to the
		// grid.
		MainClass.PivotGridForm_SetEmbeddedChartVisibility(handle, 1);
		MainClass.PivotGridForm_SetChartFormVisibility(handle, 1);
		MainClass.PivotGridForm_SetCustomisationFormVisibilty(handle, 1);

		Assert.True(Form<PivotGridForm>(handle).chartControl.Visible);
		Assert.Same(grid, Form<PivotGridForm>(handle).chartControl.DataSource);
		Assert.True(chartForm().Visible);
		// The field list's only ListBox names the columns in table order.
		Assert.Equal(new[] { "Region", "Product", "Month", "Amount" }, fieldList().Controls.OfType<ListBox>().Single().Items.Cast<string>());

		MainClass.PivotGridForm_SetEmbeddedChartVisibility(handle, 0);
		MainClass.PivotGridForm_SetChartFormVisibility(handle, 0);
		MainClass.PivotGridForm_SetCustomisationFormVisibilty(handle, 0);

		Assert.False(Form<PivotGridForm>(handle).chartControl.Visible);
		Assert.False(chartForm().Visible);
		// Hiding the field list closes it, while the chart form stays open but hidden.
		Assert.Null(fieldList());
	}

	[Fact]
	public void SayHelloAndClose() {
		IntPtr handle = Open("");
		PivotGridForm form = Form<PivotGridForm>(handle);

		Assert.Single(Boxes(() => MainClass.PivotGridFormSayHello(handle)));
		MainClass.PivotGridForm_Close(handle);

		// Close disposes the form and releases its handle, so FromHandle finds nothing.
		Assert.True(form.IsDisposed);
		Assert.Null(Control.FromHandle(handle));
	}

	[Fact]
	public void TopNIsSetReadAndCleared() {
		IntPtr handle = Open(Layout("Product", "Amount"));
		BIPivotGridTopNStruct topN = new BIPivotGridTopNStruct { FieldName = "Product", SortType = 1, TopValueCount = 2, TopValueType = 1, SortByFieldName = "Amount", ShowOthers = 1 };
		BIPivotGridTopNStruct read;

		// GetTopN returns 0 while no TopN is set and 1 once one exists.
		Assert.Equal(0, MainClass.PivotGridForm_GetTopN(handle, out read));
		MainClass.PivotGridForm_SetTopN(handle, topN);

		Assert.Equal(1, MainClass.PivotGridForm_TopNExists(handle));
		Assert.Equal(1, MainClass.PivotGridForm_GetTopN(handle, out read));
		Assert.Equal(topN, read);
		// ClearTopN returns 1 when it removed a TopN and 0 when there was none, as the second call
		// shows.
		Assert.Equal(1, MainClass.PivotGridForm_ClearTopN(handle));
		Assert.Equal(0, MainClass.PivotGridForm_TopNExists(handle));
		Assert.Equal(0, MainClass.PivotGridForm_ClearTopN(handle));
		Assert.Equal(0, MainClass.PivotGridForm_GetTopN(handle, out read));
		// With no TopN, the out struct comes back with zero numbers and empty, not null, strings.
		Assert.Equal(new BIPivotGridTopNStruct { FieldName = "", SortByFieldName = "" }, read);
	}

	[Fact]
	public void ExportWritesTheSummaryWithTheTopN() {
		IntPtr handle = Open(Layout("Product", "Amount"));
		// With TopValueCount 2 and ShowOthers 1, the two products with the highest Amount are kept
		// and the rest are summed into an Others row, here 80.
		MainClass.PivotGridForm_SetTopN(handle, new BIPivotGridTopNStruct { FieldName = "Product", SortType = 1, TopValueCount = 2, SortByFieldName = "Amount", ShowOthers = 1 });
		string csv = Path.GetTempFileName(), html = Path.GetTempFileName(), text = Path.GetTempFileName();

		// Format codes: 0 is CSV, 1 is HTML and 2 is tab-separated text.
		MainClass.PivotGridForm_ExportPivotGridToFile(handle, 0, csv);
		MainClass.PivotGridForm_ExportPivotGridToFile(handle, 1, html);
		MainClass.PivotGridForm_ExportPivotGridToFile(handle, 2, text);

		Assert.Equal(new[] { "Product,Amount", "Apples,410", "Pears,190", "Others,80" }, File.ReadAllLines(csv));
		Assert.StartsWith("<html><body><table><tr><td>Product</td><td>Amount</td></tr><tr><td>Apples</td><td>410</td></tr>", File.ReadAllText(html));
		// Index 1 is the first data row, after the header line.
		Assert.Equal("Apples\t410", File.ReadAllLines(text)[1]);
	}

	[Fact]
	public void TheCompressedFileReopensWithoutTheDatabase() {
		IntPtr handle = Open(Layout("Region", "Amount"));
		string file = Path.GetTempFileName(), before = Path.GetTempFileName(), after = Path.GetTempFileName();
		// This export gives the baseline that the reopened grid must reproduce.
		MainClass.PivotGridForm_ExportPivotGridToFile(handle, 0, before);

		MainClass.PivotGridForm_SavePivotGridToCompressedFile(handle, file);
		BIPivotGridStruct pivot = Pivot("");
		// An empty connection, DatasourceType 1 and PivotDataFileName make Open read both data and
		// layout from the saved file instead of the database.
		pivot.Connection = new AdsConnectionConfig();
		pivot.DatasourceType = 1;
		pivot.PivotDataFileName = file;
		IntPtr reopened = MainClass.PivotGridForm_Open(pivot);
		MainClass.PivotGridForm_ExportPivotGridToFile(reopened, 0, after);

		// 1f 8b is the gzip magic number, so the saved file is gzip-compressed.
		Assert.Equal(new byte[] { 0x1f, 0x8b }, File.ReadAllBytes(file).Take(2));
		Assert.Equal("Region;Amount", MainClass.PivotGridForm_GetRowAreaFieldList(reopened, ";") + ";" + MainClass.PivotGridForm_GetDataAreaFieldList(reopened, ";"));
		Assert.Equal(File.ReadAllLines(before), File.ReadAllLines(after));
		// The exact line count catches rows being dropped or added on reopen.
		Assert.Equal(5, File.ReadAllLines(after).Length);
	}

	[Fact]
	public void BadCallsShowAnErrorBox() {
		IntPtr handle = Open(Layout("Product", "Amount"));
		IntPtr badSql = IntPtr.Zero;

		List<string> boxes = Boxes(() => {
			// Colour is not a field, so SetTopN shows an error and leaves no TopN behind, as
			// TopNExists shows below.
			MainClass.PivotGridForm_SetTopN(handle, new BIPivotGridTopNStruct { FieldName = "Colour", TopValueCount = 2 });
			MainClass.PivotGridForm_ExportPivotGridToFile(handle, 7, Path.GetTempFileName());
			// A query against a missing table shows SQLite's error text, yet Open still returns a
			// non-zero handle.
			badSql = MainClass.PivotGridForm_Open(Pivot("", new BIDataset { Name = "Bad", SQLText = "SELECT * FROM Nowhere" }));
		});

		// The boxes are recorded in the order the calls ran.
		Assert.Equal(new[] { "Error: No field named Colour", "Error: Unknown export format 7" }, boxes.Take(2));
		Assert.Contains("no such table: Nowhere", boxes[2]);
		Assert.StartsWith("Error: ", boxes[2]);
		Assert.Equal(0, MainClass.PivotGridForm_TopNExists(handle));
		Assert.NotEqual(IntPtr.Zero, badSql);
	}
}
