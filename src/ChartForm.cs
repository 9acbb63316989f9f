/*
 * Draws a DevExpress chart from the rows an SQL query returns from an Advantage database, with
 * series, panes and axis label patterns taken from a BIChartStruct. ViewChart may show a busy
 * panel, then calls the DoWork handler directly to fill ds and, if ds is not null, calls the
 * completed handler, which binds ds.Tables[0] and rebuilds the series. Scripts and the status
 * delegate are run for each loading event, before the query and after a successful build. The
 * connection string is only set in the Load handler, so the form must have loaded before a query
 * can use it.
 */
using System;
using System.Data;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using DevExpress.XtraPivotGrid;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Advantage.Data.Provider;
using System.ComponentModel;
using CSScriptLibrary;

namespace BI{
	public class ChartForm : DevExpress.XtraEditors.XtraForm
	{
		/// <summary>
		/// Holds an id, a name and an age, each readable and writable through a property.
		/// </summary>
		public class Record {
			int id;
			int age;
			string name;
			public Record(int id, string name, int age) {
				this.id = id;
				this.name = name;
				this.age = age;
			}
			public int ID {
				get { return id; }
				set { id = value; }
			}
			public string Name {
				get { return name; }
				set { name = value; }
			}
			public int Age {
				get { return age; }
				set { age = value; }
			}
		}
		/// <summary>
		/// Both constructors point this at chartControl1, so callers reach the designer's chart
		/// through it.
		/// </summary>
		public DevExpress.XtraCharts.ChartControl chartControl;
		public BIChartStruct biChartStruct;
		string connectionString;
		/// <summary>
		/// Latest query result, read by the completed handler; set to null when the query throws.
		/// </summary>
		System.Data.DataSet ds;
		private DevExpress.XtraCharts.ChartControl chartControl1;
		private System.ComponentModel.BackgroundWorker backgroundWorker1;
		private DevExpress.XtraWaitForm.ProgressPanel progressPanel1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        public ChartForm()
		{
			InitializeComponent();
			chartControl = chartControl1;
		}
		public ChartForm(BIChartStruct sBIChart) {
			InitializeComponent();
			biChartStruct = sBIChart;
			chartControl = chartControl1;
		}
		/// <summary>
		/// If the worker is busy, this asks it to cancel and pumps messages until it stops, so
		/// ViewChart does not run while the worker is still busy.
		/// </summary>
		public void RefreshChart(BIChartStruct sBIChart) {
			biChartStruct = sBIChart;
			if (backgroundWorker1.IsBusy)
			{
				backgroundWorker1.CancelAsync();
			}
			while (backgroundWorker1.IsBusy)
			{
				Application.DoEvents();
			}
			this.ViewChart();
		}
		/// <summary>
		/// The loop counts from 1 and indexes with i-1. Each script whose EventId matches is
		/// compiled from its text with CS-Script and its Execute method is called with this form. A
		/// failing script shows its exception, and the loop goes on with the next script.
		/// </summary>
		private void RunScript(int eventId) {
			for (int i=1; i<= biChartStruct.ScriptCount; i++) {
				try {
					if (biChartStruct.Script[i-1].EventId == eventId) {
						AsmHelper script = new AsmHelper(CSScript.LoadCode(biChartStruct.Script[i-1].ScriptText));
						script.Invoke("*.Execute",this);
					}
				}catch(Exception caught){
					MessageBox.Show(caught.ToString());
				}
			}
		}
		/// <summary>
		/// Only SQLText in the stored settings changes, so the new query is drawn with the existing
		/// series settings.
		/// </summary>
		public void TestChart(string sqlText) {
			biChartStruct.SQLText = sqlText;
			this.ViewChart();
		}
		public void ClearChart() {
			chartControl1.Series.Clear();
		}
		public void ViewChart()
		{
			try {
				// The panel is centred across the form and placed 40 px above mid-height. For
				// example, Height 300 and Width 629 with the 144 px panel give Top 110 and Left
				// 242. DoEvents lets it paint before the query blocks the UI thread.
				if (biChartStruct.ShowBusyPanel==1) {
					this.progressPanel1.Top = this.Height / 2 - 40;
					this.progressPanel1.Left = (this.Width - this.progressPanel1.Width)/2;
					this.progressPanel1.Visible=true;
					Application.DoEvents();
				}
				// Both handlers are called with null arguments, so everything runs on the calling
				// thread. A null ds means the query failed, so only the panel is hidden.
				backgroundWorker1_DoWork(null,null);
				if (ds != null)
					backgroundWorker1_RunWorkerCompleted(null,null);
				else
					this.progressPanel1.Visible=false;
			}catch(Exception caught){
				MessageBox.Show(caught.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		private void UpdateStatus(int status) {
			if (biChartStruct.statusDelegate != null) {
				biChartStruct.statusDelegate.Invoke(biChartStruct.OwnerFormHandle,status);
			}
		}
		#region chart

		#region backgroundWorker1
		private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			this.RunScript(BIChartScriptEvent.LoadingStarted);
			this.UpdateStatus(BIChartStatus.LoadingStarted);
			try {
				// If the query fails, ds is null and the chart keeps what it showed before.
				ds = AdsHelper.ExecuteDataset(connectionString, System.Data.CommandType.Text, biChartStruct.SQLText);
			}catch(Exception ex) {
				ds = null;
				MessageBox.Show(ex.Message, "Error");
			}
		}

		private void ChartForm_Load(object sender, System.EventArgs e)
		{
			connectionString = AdsUtils.GetADSConnectionString(biChartStruct.Connection);
		}

		/// <summary>
		/// Codes 0 to 14 are mapped, and 14 gives Line like 0. The completed handler draws code 14
		/// dashed. Unknown codes fall back to Line.
		/// </summary>
		private static ViewType GetViewType(int viewType) {
			switch (viewType) {
				case 0:
					return ViewType.Line;
				case 1:
					return ViewType.Bar;
				case 2:
					return ViewType.Pie;
				case 3:
					return ViewType.Area;
				case 4:
					return ViewType.Bubble;
				case 5:
					return ViewType.SideBySideStackedBar;
				case 6:
					return ViewType.Spline;
				case 7:
					return ViewType.SplineArea;
				case 8:
					return ViewType.StackedArea;
				case 9:
					return ViewType.StackedBar;
				case 10:
					return ViewType.StackedLine;
				case 11:
					return ViewType.StackedSplineArea;
				case 12:
					return ViewType.Stock;
				case 13:
					return ViewType.SwiftPlot;
				case 14:
					return ViewType.Line;
				default:
					return ViewType.Line;
			}
		}
		/// <summary>
		/// Codes 0 to 3 are mapped; any other code gives Auto.
		/// </summary>
		private static ScaleType GetScaleType(int scaleType) {
			switch (scaleType) {
				case 0:
					return ScaleType.Auto;
				case 1:
					return ScaleType.DateTime;
				case 2:
					return ScaleType.Numerical;
				case 3:
					return ScaleType.Qualitative;
				default:
					return ScaleType.Auto;
			}
		}
		private void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			try {
				// Clearing this stops series from being generated from a table column, so only the
				// series built below appear.
				this.chartControl1.SeriesDataMember = null;
				this.chartControl1.DataSource = ds.Tables[0];
				// The panes are made again from the series' pane names below.
				if (chartControl1.Diagram is XYDiagram)
					((XYDiagram)chartControl1.Diagram).Panes.Clear();
				this.chartControl1.Series.Clear();
				this.chartControl1.BeginInit();
				if (biChartStruct.LegendUseCheckBoxes == 1)
					chartControl1.Legend.UseCheckBoxes = true;
				else
					chartControl1.Legend.UseCheckBoxes = false;
				// Series are bound to table columns by name, and only the first value member is
				// set.
				for ( int i=1; i <= biChartStruct.SeriesCount; i++ ) {
					Series s = new Series(biChartStruct.Series[i-1].SeriesName, GetViewType(biChartStruct.Series[i-1].ViewType));
					s.Visible = biChartStruct.Series[i-1].Visible;
					s.ArgumentScaleType = GetScaleType(biChartStruct.Series[i-1].ArgumentScaleType);
					s.ArgumentDataMember = biChartStruct.Series[i-1].ArgumentDataMember;
					s.ValueScaleType = GetScaleType(biChartStruct.Series[i-1].ValueScaleType);
					s.ValueDataMembers[0] = biChartStruct.Series[i-1].ValueDataMember;
					if (biChartStruct.Series[i-1].CrosshairEnabled == 1)
						s.CrosshairEnabled = DefaultBoolean.True;
					else
						s.CrosshairEnabled = DefaultBoolean.False;
					// A value of 0 leaves label visibility at its default rather than turning
					// labels off.
					if (biChartStruct.Series[i-1].PointLabelVisible == 1)
						s.LabelsVisibility = DefaultBoolean.True;
					// This cast holds because GetViewType maps code 14 to Line.
					if (biChartStruct.Series[i-1].ViewType == 14) {//14 Line
						((LineSeriesView)s.View).LineStyle.DashStyle = DashStyle.Dash;
					}
					chartControl1.Series.Add(s);
					// Series[i-1] is the series just added, because the collection was cleared and
					// series are added in order. Each named series gets a new pane, even when two
					// series share a name.
					if (biChartStruct.Series[i-1].PaneName != "" && chartControl1.Diagram is XYDiagram) {
						// Pane names are ignored when the diagram is not an XY diagram, for
						// example with Pie.
						XYDiagram diagram = chartControl1.Diagram as XYDiagram;
						XYDiagramPane pane = new XYDiagramPane(biChartStruct.Series[i-1].PaneName);
						diagram.Panes.Add(pane);
						((XYDiagramSeriesViewBase)this.chartControl1.Series[i-1].View).Pane = pane;
					}
				}
				this.chartControl1.EndInit();
				// Axis patterns are applied after EndInit, and only when the pattern is non-empty
				// and the diagram is an XY diagram.
				if (biChartStruct.AxisXLabelTextPattern != "" && chartControl1.Diagram is XYDiagram) {
					XYDiagram diagram = chartControl1.Diagram as XYDiagram;
					diagram.AxisX.Label.TextPattern = biChartStruct.AxisXLabelTextPattern;
				}
				if (biChartStruct.AxisYLabelTextPattern != "" && chartControl1.Diagram is XYDiagram) {
					XYDiagram diagram = chartControl1.Diagram as XYDiagram;
					diagram.AxisY.Label.TextPattern = biChartStruct.AxisYLabelTextPattern;
				}
				if (this.progressPanel1.Visible)
					this.progressPanel1.Visible=false;
				// This is reached only if the build did not throw; an exception skips the
				// LoadingFinished script and status.
				this.RunScript(BIChartScriptEvent.LoadingFinished);
				this.UpdateStatus(BIChartStatus.LoadingFinished);
			}catch(Exception ex) {
				this.progressPanel1.Visible=false;
				MessageBox.Show(ex.Message, "Error");
			}
		}

		#endregion

		#endregion
		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// The chart fills the form. The hidden progress panel is added before the chart, which
		/// puts it in front of the chart. The worker's events are wired to the two handlers.
		/// </summary>
		private void InitializeComponent()
		{
			this.chartControl1 = new DevExpress.XtraCharts.ChartControl();
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			this.progressPanel1 = new DevExpress.XtraWaitForm.ProgressPanel();
			((System.ComponentModel.ISupportInitialize)(this.chartControl1)).BeginInit();
			this.SuspendLayout();
			// 
			// chartControl1
			// 
			this.chartControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chartControl1.Location = new System.Drawing.Point(0, 0);
			this.chartControl1.Name = "chartControl1";
			this.chartControl1.PaletteRepository.Add("Palette 1", new DevExpress.XtraCharts.Palette("Palette 1", DevExpress.XtraCharts.PaletteScaleMode.Repeat, new DevExpress.XtraCharts.PaletteEntry[] {
																																	   new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.FromArgb(((System.Byte)(79)), ((System.Byte)(129)), ((System.Byte)(189))), System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(90)), ((System.Byte)(136)))),
																																	   new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(80)), ((System.Byte)(77))), System.Drawing.Color.FromArgb(((System.Byte)(139)), ((System.Byte)(52)), ((System.Byte)(49)))),
																																	   new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.FromArgb(((System.Byte)(155)), ((System.Byte)(187)), ((System.Byte)(89))), System.Drawing.Color.FromArgb(((System.Byte)(111)), ((System.Byte)(137)), ((System.Byte)(56)))),
																																	   new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(100)), ((System.Byte)(162))), System.Drawing.Color.FromArgb(((System.Byte)(89)), ((System.Byte)(69)), ((System.Byte)(115)))),
																																	   new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.FromArgb(((System.Byte)(75)), ((System.Byte)(172)), ((System.Byte)(198))), System.Drawing.Color.FromArgb(((System.Byte)(46)), ((System.Byte)(124)), ((System.Byte)(145)))),
																																	   new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.FromArgb(((System.Byte)(247)), ((System.Byte)(150)), ((System.Byte)(70))), System.Drawing.Color.FromArgb(((System.Byte)(213)), ((System.Byte)(101)), ((System.Byte)(9))))}));
			this.chartControl1.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
			this.chartControl1.Size = new System.Drawing.Size(629, 273);
			this.chartControl1.TabIndex = 0;
			// 
			// backgroundWorker1
			// 
			this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
			this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
			// 
			// progressPanel1
			// 
			this.progressPanel1.Appearance.BackColor = System.Drawing.Color.White;
			this.progressPanel1.Appearance.Options.UseBackColor = true;
			this.progressPanel1.AppearanceCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
			this.progressPanel1.AppearanceCaption.Options.UseFont = true;
			this.progressPanel1.AppearanceDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.progressPanel1.AppearanceDescription.Options.UseFont = true;
			this.progressPanel1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
			this.progressPanel1.Description = "Please Wait ...";
			this.progressPanel1.Location = new System.Drawing.Point(249, 103);
			this.progressPanel1.Name = "progressPanel1";
			this.progressPanel1.ShowCaption = false;
			this.progressPanel1.Size = new System.Drawing.Size(144, 58);
			this.progressPanel1.TabIndex = 11;
			this.progressPanel1.Text = "progressPanel1";
			this.progressPanel1.Visible = false;
			// 
			// ChartForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(629, 273);
			this.Controls.Add(this.progressPanel1);
			this.Controls.Add(this.chartControl1);
			this.Name = "ChartForm";
			this.Text = "ChartForm";
			this.Load += new System.EventHandler(this.ChartForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.chartControl1)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
