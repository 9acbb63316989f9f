/*
 * A pivot grid window that a host drives through its public methods. ViewAnalytics fills the grid
 * either from a saved pivot file or by running each dataset's SQL over Advantage with the struct's
 * parameters. It then runs the struct's C# scripts for each event, and applies the saved layout or
 * makes fields from the columns. Status changes go to the host's delegate together with its owner
 * window handle. The layout, Top N, field-list and export methods read and change the grid, which
 * can also feed an embedded chart or a separate ChartForm. The connection string is built on Load,
 * so data loading expects a form that has been loaded.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using DevExpress.XtraPivotGrid;
using Advantage.Data.Provider;
using CSScriptLibrary;

namespace BI{
	public class PivotGridForm : DevExpress.XtraEditors.XtraForm
	{
		public DevExpress.XtraPivotGrid.PivotGridControl pivotGridControl;
		public DevExpress.XtraCharts.ChartControl chartControl;
		/// <summary>
		/// The host's settings; every loading, script and status call reads them from here.
		/// </summary>
		public BIPivotGridStruct biPivotGridStruct;
		/// <summary>
		/// Built in PivotGridForm_Load; null until then.
		/// </summary>
		string connectionString;
		/// <summary>
		/// The tables loaded by the last database load, one per dataset in struct order.
		/// </summary>
		System.Data.DataSet ds;
		/// <summary>
		/// A separate chart window, made on first request and bound to the grid.
		/// </summary>
		ChartForm chartForm;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Only stores the struct; nothing is loaded until ViewAnalytics is called.
		/// </summary>
		public PivotGridForm(BIPivotGridStruct sBIPivotGrid) {
			InitializeComponent();
			biPivotGridStruct = sBIPivotGrid;
		}
		/// <summary>
		/// Same as ChartForm's: each script of the event is compiled and run with the form, and a
		/// failing script does not stop the later ones.
		/// </summary>
		private void RunScript(int eventId) {
			// Counts from 1 to ScriptCount and reads Script[i-1], so only the first ScriptCount
			// entries are looked at, in array order; with ScriptCount 2, Script[0] and then
			// Script[1] are checked.
			for (int i=1; i<= biPivotGridStruct.ScriptCount; i++) {
				try {
					if (biPivotGridStruct.Script[i-1].EventId == eventId) {
						AsmHelper script = new AsmHelper(CSScript.LoadCode(biPivotGridStruct.Script[i-1].ScriptText));
						// Calls the script's Execute with this form as its only argument, so a
						// script can reach the public controls and the struct.
						script.Invoke("*.Execute",this);
					}
				}catch(Exception caught){
					// The box shows the compile or run error, and the loop goes on to the next
					// script.
					MessageBox.Show(caught.ToString());
				}
			}
		}
		private void UpdateStatus(int status) {
			// With no delegate the status is simply not reported.
			if (biPivotGridStruct.statusDelegate != null) {
				biPivotGridStruct.statusDelegate.Invoke(biPivotGridStruct.OwnerFormHandle,status);
			}
		}
		private void PivotGridForm_Load(object sender, System.EventArgs e)
		{
			connectionString = AdsUtils.GetADSConnectionString(biPivotGridStruct.Connection);
		}
		#region pivot grid
		/// <summary>
		/// Loads the datasets (or the saved pivot data file for DatasourceType 1) and applies the
		/// layout; the first dataset is the grid's data source.
		/// </summary>
		public void ViewAnalytics() {
			try {
				this.UpdateStatus(BIPivotGridStatus.LoadingStarted);
				if (biPivotGridStruct.DatasourceType == 1) {
					pivotGridControl.DataSource = new PivotFileDataSource(biPivotGridStruct.PivotDataFileName);
				} else {
					// The same parameter array is passed to every dataset's query; with
					// ParameterCount 0 it is empty.
					AdsParameter[] parameters = new AdsParameter[biPivotGridStruct.ParameterCount];
					for (int i=1; i <= biPivotGridStruct.ParameterCount; i++)
						parameters[i-1] = new AdsParameter(biPivotGridStruct.Parameter[i-1].Name, biPivotGridStruct.Parameter[i-1].SelectedValue);
					ds = new DataSet();
					for (int i=1; i <= biPivotGridStruct.DatasetCount; i++) {
						// The first result table is copied because a DataTable can belong to only
						// one DataSet, and the returned one still holds it.
						DataTable table = AdsHelper.ExecuteDataset(connectionString, CommandType.Text, biPivotGridStruct.Dataset[i-1].SQLText, parameters).Tables[0].Copy();
						// Renaming lets scripts find each table in ds by its dataset name.
						table.TableName = biPivotGridStruct.Dataset[i-1].Name;
						ds.Tables.Add(table);
					}
					// Only the first dataset feeds the grid; the others stay in ds for scripts.
					pivotGridControl.DataSource = ds.Tables[0];
				}
				// Runs after the data source is set and before the layout is applied or fields are
				// made.
				this.RunScript(BIPivotGridScriptEvent.PrepareCustomFields);
				// An empty layout makes the grid build its fields from the data columns instead.
				if (biPivotGridStruct.LayoutXML != "")
					this.SetLayoutXML(biPivotGridStruct.LayoutXML);
				else
					pivotGridControl.RetrieveFields();
				this.RunScript(BIPivotGridScriptEvent.LoadingFinished);
				this.UpdateStatus(BIPivotGridStatus.LoadingFinished);
			}catch(Exception caught){
				MessageBox.Show(caught.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		public void SayHello() {
			MessageBox.Show("Hello from PivotGridForm");
		}
		/// <summary>
		/// Returns the layout as UTF-8 text, the same encoding that SetLayoutXML reads.
		/// </summary>
		public string GetLayoutXML() {
			MemoryStream stream = new MemoryStream();
			pivotGridControl.SaveLayoutToStream(stream);
			return Encoding.UTF8.GetString(stream.ToArray());
		}
		public void SetLayoutXML(string layoutXML) {
			pivotGridControl.RestoreLayoutFromStream(new MemoryStream(Encoding.UTF8.GetBytes(layoutXML)));
		}
		public string GetRowAreaFirstField() {
			// The name of the first row-area field, or an empty string when the row area is empty.
			return pivotGridControl.GetFieldsByArea(PivotArea.RowArea).Select(f => f.FieldName).FirstOrDefault() ?? "";
		}
		/// <summary>
		/// Field names in the order GetFieldsByArea returns them, joined by the given separator;
		/// empty when the area has none.
		/// </summary>
		public string GetRowAreaFieldList(string seperator) {
			return string.Join(seperator, pivotGridControl.GetFieldsByArea(PivotArea.RowArea).Select(f => f.FieldName));
		}
		public string GetDataAreaFieldList(string seperator) {
			return string.Join(seperator, pivotGridControl.GetFieldsByArea(PivotArea.DataArea).Select(f => f.FieldName));
		}
		/// <summary>
		/// Format 0 is CSV, 1 HTML and 2 plain text; any other value throws, and the exception
		/// reaches the caller.
		/// </summary>
		public void ExportPivotGridToFile(int format, string filename) {
			switch (format) {
				case 0:
					pivotGridControl.ExportToCsv(filename);
					break;
				case 1:
					pivotGridControl.ExportToHtml(filename);
					break;
				case 2:
					pivotGridControl.ExportToText(filename);
					break;
				default:
					throw new ArgumentException("Unknown export format " + format);
			}
		}
		public void SavePivotGridToCompressedFile(string filename) {
			pivotGridControl.SavePivotGridToFile(filename, true);
		}
		#endregion

		#region Top N
		/// <summary>
		/// Returns 1 when any field has a Top N count above 0, otherwise 0.
		/// </summary>
		public int TopNExists() {
			return pivotGridControl.Fields.Exists(f => f.TopValueCount > 0) ? 1 : 0;
		}
		/// <summary>
		/// Reports whether a Top N was set before every field's count is cleared.
		/// </summary>
		public int ClearTopN() {
			int result = TopNExists();
			foreach (PivotGridField field in pivotGridControl.Fields)
				field.TopValueCount = 0;
			return result;
		}
		/// <summary>
		/// SortType 0 is ascending and 1 descending; TopValueType 0 is Absolute, 1 Percent and 2 Sum.
		/// </summary>
		public void SetTopN(BIPivotGridTopNStruct topN) {
			// Looks the field up by name; SortByFieldName names the field whose summary orders its
			// values.
			PivotGridField field = pivotGridControl.Fields[topN.FieldName];
			field.SortOrder = topN.SortType == 1 ? PivotSortOrder.Descending : PivotSortOrder.Ascending;
			field.TopValueCount = topN.TopValueCount;
			field.TopValueType = (PivotTopValueType)topN.TopValueType;
			field.SortBySummaryInfo.FieldName = topN.SortByFieldName;
			// Any nonzero ShowOthers value turns on the grouped remainder.
			field.TopValueShowOthers = topN.ShowOthers != 0;
			// Repaints so the new Top N shows.
			pivotGridControl.Invalidate();
		}
		public int GetTopN(out BIPivotGridTopNStruct topN) {
			// Fills topN with blanks first, so the out value is complete even when 0 is returned.
			Utils.Init_TopNStruct(out topN);
			// Only the first field with a Top N count is reported; 1 is returned when one is
			// found.
			PivotGridField field = pivotGridControl.Fields.Find(f => f.TopValueCount > 0);
			if (field == null)
				return 0;
			topN.FieldName = field.FieldName;
			topN.SortType = field.SortOrder == PivotSortOrder.Descending ? 1 : 0;
			topN.TopValueCount = field.TopValueCount;
			topN.TopValueType = (int)field.TopValueType;
			topN.SortByFieldName = field.SortBySummaryInfo.FieldName;
			topN.ShowOthers = field.TopValueShowOthers ? 1 : 0;
			return 1;
		}
		#endregion

		#region chart and customisation windows
		public void SetEmbeddedChartVisibility(int visible) {
			// The chart is bound to the grid on every call, whether it is shown or hidden; only 1
			// shows it.
			chartControl.DataSource = pivotGridControl;
			chartControl.Visible = visible == 1;
		}
		/// <summary>
		/// The chart form is made once, its chart bound to the grid.
		/// </summary>
		public void SetChartFormVisibility(int visible) {
			// A new chart form is made when there is none or the last one was disposed, as after
			// the user closes it.
			if (chartForm == null || chartForm.IsDisposed) {
				chartForm = new ChartForm();
				chartForm.chartControl.DataSource = pivotGridControl;
			}
			chartForm.Visible = visible == 1;
		}
		/// <summary>
		/// 1 opens the field list; any other value closes it.
		/// </summary>
		public void SetCustomisationFormVisibilty(int visible) {
			if (visible == 1)
				pivotGridControl.FieldsCustomization();
			else
				pivotGridControl.DestroyCustomization();
		}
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
				// The chart form belongs to this form and is disposed with it.
				if(chartForm != null)
				{
					chartForm.Dispose();
				}
				// Also closes the field list window if one is open.
				pivotGridControl.DestroyCustomization();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.pivotGridControl = new DevExpress.XtraPivotGrid.PivotGridControl();
			this.chartControl = new DevExpress.XtraCharts.ChartControl();
			((System.ComponentModel.ISupportInitialize)(this.chartControl)).BeginInit();
			this.SuspendLayout();
			// 
			// pivotGridControl
			// 
			this.pivotGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pivotGridControl.Location = new System.Drawing.Point(0, 0);
			this.pivotGridControl.Name = "pivotGridControl";
			this.pivotGridControl.Size = new System.Drawing.Size(629, 273);
			this.pivotGridControl.TabIndex = 0;
			// 
			// chartControl
			// 
			this.chartControl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.chartControl.Name = "chartControl";
			this.chartControl.Size = new System.Drawing.Size(629, 150);
			this.chartControl.TabIndex = 1;
			this.chartControl.Visible = false;
			// 
			// PivotGridForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(629, 423);
			this.Controls.Add(this.pivotGridControl);
			this.Controls.Add(this.chartControl);
			this.Name = "PivotGridForm";
			this.Text = "PivotGridForm";
			this.Load += new System.EventHandler(this.PivotGridForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.chartControl)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
