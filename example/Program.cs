// Plays the native host's part: fills the struct from the arguments, opens the window through
// MainClass, runs the message loop until the window closes, then calls the matching _Close.
//   chart <database> <sql> <argument column> <value column>
//   pivot <database> <sql> [layout xml file]
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BI;

static class Program
{
	static void Main(string[] args)
	{
		AdsConnectionConfig connection = new AdsConnectionConfig { CompanyPath = args[1], UserName = "", Password = "" };
		if (args[0] == "chart") {
			BIChartStruct chart = new BIChartStruct { Connection = connection, SQLText = args[2], Series = new BIChartSeries[10], SeriesCount = 1, AxisXLabelTextPattern = "", AxisYLabelTextPattern = "", Script = new BIScript[10] };
			chart.Series[0] = new BIChartSeries { SeriesName = args[4], Visible = true, ViewType = 1, ArgumentDataMember = args[3], ValueDataMember = args[4], PaneName = "" };
			IntPtr handle = MainClass.ChartForm_Open(chart);
			RunUntilClosed(handle);
			MainClass.ChartForm_Close(handle);
		} else {
			BIPivotGridStruct pivot = new BIPivotGridStruct { Connection = connection, Parameter = new BIParameter[20], Dataset = new BIDataset[10], DatasetCount = 1, Script = new BIScript[10], LayoutXML = args.Length > 3 ? File.ReadAllText(args[3]) : "", PivotDataFileName = "" };
			pivot.Dataset[0] = new BIDataset { Name = "Data", SQLText = args[2] };
			IntPtr handle = MainClass.PivotGridForm_Open(pivot);
			RunUntilClosed(handle);
			MainClass.PivotGridForm_Close(handle);
		}
	}
	/// <summary>
	/// Pumps messages until the window is asked to close, leaving the form to the _Close call
	/// (Application.ExitThread would dispose it).
	/// </summary>
	static void RunUntilClosed(IntPtr handle)
	{
		bool open = true;
		Control.FromHandle(handle).FindForm().FormClosing += (sender, e) => { e.Cancel = true; open = false; };
		while (open) {
			Application.DoEvents();
			Thread.Sleep(20);
		}
	}
}
