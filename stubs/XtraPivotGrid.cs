// Stand-in for DevExpress.XtraPivotGrid: a pivot grid control that keeps its fields and their
// layout, computes the pivot summary of its DataSource for display and for the exports, and saves
// its data and layout to a compressed file that PivotFileDataSource reads back.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace DevExpress.XtraPivotGrid {
	public enum PivotArea { RowArea, ColumnArea, FilterArea, DataArea }
	public enum PivotSortOrder { Ascending, Descending }
	public enum PivotTopValueType { Absolute, Percent, Sum }

	public class PivotGridFieldSortBySummaryInfo {
		public string FieldName = "";
	}
	public class PivotGridField {
		public string FieldName;
		public PivotArea Area = PivotArea.FilterArea;
		public int AreaIndex;
		public PivotSortOrder SortOrder;
		public int TopValueCount;
		public PivotTopValueType TopValueType;
		public bool TopValueShowOthers;
		public PivotGridFieldSortBySummaryInfo SortBySummaryInfo = new PivotGridFieldSortBySummaryInfo();
	}
	public class PivotGridFieldCollection : List<PivotGridField> {
		public PivotGridField this[string fieldName] {
			get { return Find(f => f.FieldName == fieldName) ?? throw new ArgumentException("No field named " + fieldName); }
		}
	}
	/// <summary>
	/// The data and layout of a file written by PivotGridControl.SavePivotGridToFile.
	/// </summary>
	public class PivotFileDataSource {
		internal DataTable Table = new DataTable();
		internal string Layout;
		public PivotFileDataSource(string fileName) {
			using (BinaryReader reader = new BinaryReader(new GZipStream(File.OpenRead(fileName), CompressionMode.Decompress))) {
				Layout = reader.ReadString();
				Table.ReadXml(new StringReader(reader.ReadString()));
			}
		}
	}
	public class PivotGridControl : Control {
		const string Others = "Others";
		static XmlSerializer layoutSerializer = new XmlSerializer(typeof(PivotGridField[]));
		object dataSource;
		Form customizationForm;
		public PivotGridFieldCollection Fields = new PivotGridFieldCollection();

		public object DataSource {
			get { return dataSource; }
			set {
				dataSource = value;
				if (value is PivotFileDataSource)
					RestoreLayoutFromStream(new MemoryStream(Encoding.UTF8.GetBytes(((PivotFileDataSource)value).Layout)));
				Invalidate();
			}
		}
		DataTable Table {
			get { return dataSource is PivotFileDataSource ? ((PivotFileDataSource)dataSource).Table : (DataTable)dataSource; }
		}
		/// <summary>
		/// Adds a field in the filter area for each column that has none yet.
		/// </summary>
		public void RetrieveFields() {
			// Existing fields are kept and only missing columns are added, unlike DevExpress,
			// whose RetrieveFields clears the field collection first.
			foreach (DataColumn column in Table.Columns)
				if (!Fields.Exists(f => f.FieldName == column.ColumnName))
					Fields.Add(new PivotGridField { FieldName = column.ColumnName, AreaIndex = GetFieldsByArea(PivotArea.FilterArea).Count });
			Invalidate();
		}
		public List<PivotGridField> GetFieldsByArea(PivotArea area) {
			return Fields.Where(f => f.Area == area).OrderBy(f => f.AreaIndex).ToList();
		}
		public void SaveLayoutToStream(Stream stream) {
			using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
				layoutSerializer.Serialize(writer, Fields.ToArray());
		}
		public void RestoreLayoutFromStream(Stream stream) {
			PivotGridField[] fields = (PivotGridField[])layoutSerializer.Deserialize(stream);
			Fields.Clear();
			Fields.AddRange(fields);
			Invalidate();
		}
		/// <summary>
		/// Shows a window listing the fields.
		/// </summary>
		public void FieldsCustomization() {
			DestroyCustomization();
			customizationForm = new Form();
			customizationForm.Text = "PivotGrid Field List";
			ListBox list = new ListBox();
			list.Dock = DockStyle.Fill;
			foreach (PivotGridField field in Fields)
				list.Items.Add(field.FieldName);
			customizationForm.Controls.Add(list);
			customizationForm.Show();
		}
		public void DestroyCustomization() {
			if (customizationForm != null)
				customizationForm.Dispose();
			customizationForm = null;
		}
		/// <summary>
		/// The stand-in always compresses.
		/// </summary>
		public void SavePivotGridToFile(string path, bool compress) {
			MemoryStream layout = new MemoryStream();
			SaveLayoutToStream(layout);
			StringWriter data = new StringWriter();
			Table.WriteXml(data, XmlWriteMode.WriteSchema);
			using (BinaryWriter writer = new BinaryWriter(new GZipStream(File.Create(path), CompressionMode.Compress))) {
				writer.Write(Encoding.UTF8.GetString(layout.ToArray()));
				writer.Write(data.ToString());
			}
		}
		public void ExportToCsv(string filePath) {
			File.WriteAllLines(filePath, GetSummary().Select(line => string.Join(",", line.Select(cell => cell.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? cell : "\"" + cell.Replace("\"", "\"\"") + "\""))));
		}
		public void ExportToText(string filePath) {
			File.WriteAllLines(filePath, GetSummary().Select(line => string.Join("\t", line)));
		}
		public void ExportToHtml(string filePath) {
			File.WriteAllText(filePath, "<html><body><table>" + string.Concat(GetSummary().Select(line => "<tr><td>" + string.Join("</td><td>", line.Select(WebUtility.HtmlEncode)) + "</td></tr>")) + "</table></body></html>");
		}
		protected override void OnPaint(PaintEventArgs e) {
			int y = 0;
			foreach (string[] line in GetSummary()) {
				for (int i = 0; i < line.Length; i++)
					e.Graphics.DrawString(line[i], Font, Brushes.Black, i * 110, y);
				y += Font.Height + 4;
			}
		}

		static decimal ToDecimal(object value) {
			return value is DBNull ? 0 : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// The field's values in its sort order (by value, or by the summary of SortBySummaryInfo's
		/// field), cut to its Top N, with Others last where the rest is shown as one value.
		/// </summary>
		List<object> GetFieldValues(PivotGridField field) {
			string by = field.SortBySummaryInfo.FieldName ?? "";
			Func<IGrouping<object, DataRow>, decimal> summary = g => by == "" ? g.Count() : g.Sum(row => ToDecimal(row[by]));
			IEnumerable<IGrouping<object, DataRow>> groups = Table.Rows.Cast<DataRow>().GroupBy(row => row[field.FieldName]);
			groups = by == "" ? groups.OrderBy(g => g.Key) : groups.OrderBy(summary);
			List<IGrouping<object, DataRow>> ordered = (field.SortOrder == PivotSortOrder.Descending ? groups.Reverse() : groups).ToList();
			int count = ordered.Count;
			if (field.TopValueCount > 0) {
				if (field.TopValueType == PivotTopValueType.Absolute)
					count = Math.Min(count, field.TopValueCount);
				else if (field.TopValueType == PivotTopValueType.Percent)
					count = (int)Math.Ceiling(count * field.TopValueCount / 100.0);
				else {
					// Sum: the values whose running summary reaches TopValueCount percent of the total.
					decimal target = ordered.Sum(summary) * field.TopValueCount / 100, running = 0;
					count = 0;
					while (count < ordered.Count && running < target)
						running += summary(ordered[count++]);
				}
			}
			List<object> values = ordered.Take(count).Select(g => g.Key).ToList();
			if (count < ordered.Count && field.TopValueShowOthers)
				values.Add(Others);
			return values;
		}
		/// <summary>
		/// The positions of the row's values in the fields' value lists; null when a value was cut
		/// by a Top N without Others.
		/// </summary>
		static int[] GetKey(DataRow row, List<PivotGridField> fields, Dictionary<PivotGridField, List<object>> values) {
			int[] key = new int[fields.Count];
			for (int i = 0; i < fields.Count; i++) {
				key[i] = values[fields[i]].IndexOf(row[fields[i].FieldName]);
				if (key[i] < 0)
					key[i] = values[fields[i]].IndexOf(Others);
				if (key[i] < 0)
					return null;
			}
			return key;
		}
		static List<string> GetLabels(int[] key, List<PivotGridField> fields, Dictionary<PivotGridField, List<object>> values) {
			return key.Select((index, i) => Convert.ToString(values[fields[i]][index], CultureInfo.InvariantCulture)).ToList();
		}
		static List<int[]> Sort(IEnumerable<int[]> keys) {
			List<int[]> sorted = keys.ToList();
			sorted.Sort((a, b) => a.Zip(b, (x, y) => x - y).FirstOrDefault(d => d != 0));
			return sorted;
		}
		/// <summary>
		/// A header line, then a line for each combination of row-field values with the sums of
		/// each data field for each combination of column-field values.
		/// </summary>
		List<string[]> GetSummary() {
			// No total or grand total cells are produced, unlike the DevExpress pivot grid, which
			// shows totals by default.
			List<string[]> lines = new List<string[]>();
			if (Table == null)
				return lines;
			List<PivotGridField> rowFields = GetFieldsByArea(PivotArea.RowArea), columnFields = GetFieldsByArea(PivotArea.ColumnArea), dataFields = GetFieldsByArea(PivotArea.DataArea);
			Dictionary<PivotGridField, List<object>> values = rowFields.Concat(columnFields).ToDictionary(f => f, GetFieldValues);
			Dictionary<string, int[]> rowKeys = new Dictionary<string, int[]>(), columnKeys = new Dictionary<string, int[]>();
			Dictionary<string, decimal> sums = new Dictionary<string, decimal>();
			foreach (DataRow row in Table.Rows) {
				int[] rowKey = GetKey(row, rowFields, values), columnKey = GetKey(row, columnFields, values);
				if (rowKey == null || columnKey == null)
					continue;
				rowKeys[string.Join(",", rowKey)] = rowKey;
				columnKeys[string.Join(",", columnKey)] = columnKey;
				foreach (PivotGridField field in dataFields) {
					string cell = string.Join(",", rowKey) + "|" + string.Join(",", columnKey) + "|" + field.FieldName;
					decimal sum;
					sums.TryGetValue(cell, out sum);
					sums[cell] = sum + ToDecimal(row[field.FieldName]);
				}
			}
			List<int[]> columns = Sort(columnKeys.Values);
			List<string> header = rowFields.Select(f => f.FieldName).ToList();
			foreach (PivotGridField field in dataFields)
				header.AddRange(columns.Select(column => string.Join(" ", new[] { field.FieldName }.Concat(GetLabels(column, columnFields, values)))));
			lines.Add(header.ToArray());
			foreach (int[] rowKey in Sort(rowKeys.Values)) {
				List<string> line = GetLabels(rowKey, rowFields, values);
				foreach (PivotGridField field in dataFields)
					foreach (int[] column in columns) {
						decimal sum;
						line.Add(sums.TryGetValue(string.Join(",", rowKey) + "|" + string.Join(",", column) + "|" + field.FieldName, out sum) ? sum.ToString(CultureInfo.InvariantCulture) : "");
					}
				lines.Add(line.ToArray());
			}
			return lines;
		}
	}
}
