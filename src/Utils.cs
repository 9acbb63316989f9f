/*
 * Form helpers: an error box for a window handle that matches no form, and blank Top N defaults
 * that fully set an out parameter.
 */
using System;
using System.Windows.Forms;

namespace BI{
	public class Utils
	{
		public static void DisplayWinHandleNotFoundMsg(IntPtr winHandle) {
			MessageBox.Show("Window handle " + winHandle.ToString() + " not found.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		public static void Init_TopNStruct(out BIPivotGridTopNStruct topN) {
			topN.FieldName = "";
			topN.SortType = 0;
			topN.TopValueCount = 0;
			topN.TopValueType = 0;
			topN.SortByFieldName = "";
			topN.ShowOthers = 0;
		}
	}
}
