/*
 * Provides the shared fixtures for the pivot tests. It builds a SQLite database from company.sql
 * in a temp file on first use, and builds chart and pivot structs that point at it. It also builds
 * pivot layout XML and captures and dismisses message boxes while code runs. The database path is
 * cached in a static field, so later Connection calls reuse the same file, though each call
 * returns a new config object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BI;
using Mono.Data.Sqlite;
using Xunit;

// One X connection serves every window, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Helpers
{
	/// <summary>
	/// Stays null until Connection first runs, then holds the temp database path; nothing shown
	/// resets it.
	/// </summary>
	static string database;

	/// <summary>
	/// A connection to a database made once from stubs/company.sql.
	/// </summary>
	public static AdsConnectionConfig Connection {
		get {
			if (database == null) {
				// The GUID in the name keeps separate test runs from writing into the same file.
				database = Path.Combine(Path.GetTempPath(), "bi-tests-" + Guid.NewGuid() + ".db");
				using (SqliteConnection connection = new SqliteConnection("Data Source=" + database)) {
					connection.Open();
					// The whole script is passed as one command text; company.sql is read from the
					// directory the test assembly runs from.
					new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "company.sql")), connection).ExecuteNonQuery();
				}
			}
			return new AdsConnectionConfig { CompanyPath = database, UserName = "user", Password = "secret", ServerType = 1 };
		}
	}

	/// <summary>
	/// Runs the action, closing each message box it shows; returns "caption: text" for each.
	/// </summary>
	public static List<string> Boxes(Action action) {
		List<string> boxes = new List<string>();
		// A Windows Forms timer ticks on the UI thread, and a modal message box keeps pumping
		// messages, so ticks keep firing while action() is blocked inside a box.
		using (Timer timer = new Timer { Interval = 50 }) {
			timer.Tick += (sender, e) => {
				// Boxes are found by the type name MessageBoxForm, and their text is read from the
				// private field msgbox_text. ToList takes a copy first, because Close changes
				// OpenForms during the loop.
				foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList()) {
					boxes.Add(form.Text + ": " + form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
					form.Close();
				}
			};
			timer.Start();
			// action runs synchronously; the timer is disposed as soon as it returns, so boxes
			// shown afterwards are not caught.
			action();
		}
		return boxes;
	}

	public static BIChartSeries Series(string name, int viewType, string argument, string value, string pane = "") {
		return new BIChartSeries { SeriesName = name, Visible = true, ViewType = viewType, ArgumentDataMember = argument, ValueDataMember = value, PaneName = pane };
	}

	public static BIChartStruct Chart(string sql, params BIChartSeries[] series) {
		// Series and Script get 10 fixed slots; only the first series.Length are filled and
		// SeriesCount says how many count, so more than 10 series makes CopyTo throw.
		BIChartStruct chart = new BIChartStruct { Connection = Connection, SQLText = sql, Series = new BIChartSeries[10], SeriesCount = series.Length, AxisXLabelTextPattern = "", AxisYLabelTextPattern = "", Script = new BIScript[10] };
		series.CopyTo(chart.Series, 0);
		return chart;
	}

	public static BIPivotGridStruct Pivot(string layoutXML, params BIDataset[] datasets) {
		// As with Chart, the arrays have fixed sizes (20 parameters, 10 datasets, 10 scripts) and
		// the Count fields mark how many slots are used.
		BIPivotGridStruct pivot = new BIPivotGridStruct { Connection = Connection, Parameter = new BIParameter[20], Dataset = new BIDataset[10], DatasetCount = datasets.Length, Script = new BIScript[10], LayoutXML = layoutXML, PivotDataFileName = "" };
		datasets.CopyTo(pivot.Dataset, 0);
		return pivot;
	}

	public static BIDataset Sales = new BIDataset { Name = "Sales", SQLText = "SELECT * FROM Sales" };

	public static string Layout(string rows, string data) {
		// Example: Layout("Region,Product", "Amount") puts Region at RowArea index 0, Product at
		// RowArea index 1 and Amount at DataArea index 0.
		return "<ArrayOfPivotGridField>" + string.Concat(rows.Split(',').Select((f, i) => Field(f, "RowArea", i))) + Field(data, "DataArea", 0) + "</ArrayOfPivotGridField>";
	}

	static string Field(string name, string area, int index) {
		return "<PivotGridField><FieldName>" + name + "</FieldName><Area>" + area + "</Area><AreaIndex>" + index + "</AreaIndex></PivotGridField>";
	}

	public static T Form<T>(IntPtr handle) where T : Control {
		// Returns null when no managed control owns the handle.
		return (T)Control.FromHandle(handle);
	}
}
