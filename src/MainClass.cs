/*
 * Provides static entry points through which a native host opens, drives and closes chart and
 * pivot grid forms, naming each open form only by its window handle. The two Open methods build a
 * form from a marshaled struct, can embed it as a borderless child of a host window, load its data
 * and return the form's handle. Every later call passes that handle back, Control.FromHandle turns
 * it into the live form, and the call is forwarded to that form. Most methods catch exceptions,
 * show them in a message box and return a default value. A form must be opened before any other
 * call on its handle, and closing it ends the handle's use.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BI
{
    public class MainClass
    {
        /// <summary>
        /// Index given to GetWindowLong and SetWindowLong so they read and write the window style.
        /// </summary>
        public static int GWL_STYLE = -16;
        /// <summary>
        /// Style bit OR-ed into the form's existing style in the Open methods, so Windows treats
        /// the form as a child of the host window and not as a top-level window.
        /// </summary>
        public static int WS_CHILD = 1073741824;

        /// <summary>
        /// The three user32 imports are used only by the Open methods, to re-parent a form into a
        /// host window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetParent")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// Returns a constant 1 and touches no form or state.
        /// </summary>
        public static int TestMethod()
        {
            return 1;
        }

        // Chart form

        public static IntPtr ChartForm_Open(BIChartStruct sBIChartStruct)
        {
            try
            {
                // The constructor takes the whole struct, and any exception from here to the
                // return, including one from ViewChart, goes to the catch below.
                ChartForm chartForm = new ChartForm(sBIChartStruct);
                // A nonzero ParentWinHandle embeds the chart in the host window, while IntPtr.Zero
                // opens it as an ordinary top-level form.
                if (sBIChartStruct.ParentWinHandle != IntPtr.Zero)
                {
                    chartForm.FormBorderStyle = FormBorderStyle.None;
                    // Only Location is applied, so the zero width and height are ignored and the
                    // form sits at the parent's top-left corner.
                    chartForm.SetBounds(0, 0, 0, 0, BoundsSpecified.Location);
                    // Reading Handle forces the native window to be created, which SetWindowLong
                    // and SetParent need, and the child style is added before the form is
                    // re-parented.
                    IntPtr handle = chartForm.Handle;
                    SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) | WS_CHILD);
                    SetParent(handle, sBIChartStruct.ParentWinHandle);
                    // Maximizing after SetParent makes the form fill the parent's client area
                    // instead of the screen.
                    chartForm.WindowState = FormWindowState.Maximized;
                    chartForm.Show();
                }
                else
                {
                    chartForm.Show();
                }
                // Only the empty string is excluded: SQLText "" skips ViewChart and leaves the
                // chart unloaded, while a null SQLText is not equal to "" and still reaches
                // ViewChart.
                if (sBIChartStruct.SQLText != "")
                {
                    chartForm.ViewChart();
                }
                // The host passes this handle to every other ChartForm_ method.
                return chartForm.Handle;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
                // IntPtr.Zero tells the caller the open failed, after the message has already been
                // shown.
                return IntPtr.Zero;
            }
        }

        public static void ChartForm_Close(IntPtr winHandle)
        {
            // Control.FromHandle returns null for a handle that no control in this process owns,
            // such as one whose form was disposed. The cast that follows assumes a ChartForm, and
            // a handle of another form type throws InvalidCastException, which this method does
            // not catch.
            if (Control.FromHandle(winHandle) != null)
            {
                ChartForm chartForm = (ChartForm)Control.FromHandle(winHandle);
                // Disposing destroys the form's window, so later lookups of this handle take the
                // not-found path, and GC.Collect then forces a full collection at once.
                chartForm.Dispose();
                GC.Collect();
            }
            else
            {
                Utils.DisplayWinHandleNotFoundMsg(winHandle);
            }
        }

        public static void ChartForm_Clear(IntPtr winHandle)
        {
            if (Control.FromHandle(winHandle) != null)
            {
                ChartForm chartForm = (ChartForm)Control.FromHandle(winHandle);
                // Unlike Close, the form and its handle stay in place after ClearChart.
                chartForm.ClearChart();
            }
            else
            {
                Utils.DisplayWinHandleNotFoundMsg(winHandle);
            }
        }

        public static void ChartForm_Refresh(IntPtr winHandle, BIChartStruct sBIChartStruct)
        {
            if (Control.FromHandle(winHandle) != null)
            {
                ChartForm chartForm = (ChartForm)Control.FromHandle(winHandle);
                // The new struct goes to the existing form, so the window and its handle stay the
                // same.
                chartForm.RefreshChart(sBIChartStruct);
            }
            else
            {
                Utils.DisplayWinHandleNotFoundMsg(winHandle);
            }
        }

        public static void ChartForm_Maximize(IntPtr winHandle)
        {
            if (Control.FromHandle(winHandle) != null)
            {
                ChartForm chartForm = (ChartForm)Control.FromHandle(winHandle);
                // Passing through Normal first makes the next assignment a real change of state,
                // so the form is sized again to its parent's current client area, for example
                // after the host window was resized.
                chartForm.WindowState = FormWindowState.Normal;
                chartForm.WindowState = FormWindowState.Maximized;
            }
            else
            {
                Utils.DisplayWinHandleNotFoundMsg(winHandle);
            }
        }

        public static void ChartForm_TestChart(IntPtr winHandle, string sqlText)
        {
            if (Control.FromHandle(winHandle) != null)
            {
                ChartForm chartForm = (ChartForm)Control.FromHandle(winHandle);
                chartForm.TestChart(sqlText);
            }
            else
            {
                Utils.DisplayWinHandleNotFoundMsg(winHandle);
            }
        }

        // Pivot grid form

        public static IntPtr PivotGridForm_Open(BIPivotGridStruct sBIPivotGrid)
        {
            try
            {
                // Unlike ChartForm_Open, ViewAnalytics below runs on every open, with no check of
                // the struct's contents.
                PivotGridForm pivotForm = new PivotGridForm(sBIPivotGrid);
                // These embedding steps match ChartForm_Open: the form is made borderless, given
                // the child style, re-parented to the host window and maximized to fill it.
                if (sBIPivotGrid.ParentWinHandle != IntPtr.Zero)
                {
                    pivotForm.FormBorderStyle = FormBorderStyle.None;
                    pivotForm.SetBounds(0, 0, 0, 0, BoundsSpecified.Location);
                    IntPtr handle = pivotForm.Handle;
                    SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) | WS_CHILD);
                    SetParent(handle, sBIPivotGrid.ParentWinHandle);
                    pivotForm.WindowState = FormWindowState.Maximized;
                    pivotForm.Show();
                }
                else
                {
                    pivotForm.Show();
                }
                pivotForm.ViewAnalytics();
                return pivotForm.Handle;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
                return IntPtr.Zero;
            }
        }

        public static void PivotGridForm_Close(IntPtr winHandle)
        {
            if (Control.FromHandle(winHandle) != null)
            {
                PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                // As with ChartForm_Close, disposing ends the handle's use and a full collection
                // is forced.
                pivotForm.Dispose();
                GC.Collect();
            }
            else
            {
                Utils.DisplayWinHandleNotFoundMsg(winHandle);
            }
        }

        public static void PivotGridFormSayHello(IntPtr winHandle)
        {
            if (Control.FromHandle(winHandle) != null)
            {
                PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                pivotForm.SayHello();
            }
            else
            {
                Utils.DisplayWinHandleNotFoundMsg(winHandle);
            }
        }

        public static void PivotGridForm_SetEmbeddedChartVisibility(IntPtr winHandle, int visible)
        {
            // From here on each pivot method wraps both the lookup and the call in try/catch, so
            // an exception, including a failed cast, is shown in a message box and not passed to
            // the host.
            try
            {
                if (Control.FromHandle(winHandle) != null)
                {
                    PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                    // The int flag goes to the form unchanged, and PivotGridForm decides how it is
                    // read.
                    pivotForm.SetEmbeddedChartVisibility(visible);
                }
                else
                {
                    Utils.DisplayWinHandleNotFoundMsg(winHandle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
        }

        public static void PivotGridForm_SetChartFormVisibility(IntPtr winHandle, int visible)
        {
            try
            {
                if (Control.FromHandle(winHandle) != null)
                {
                    PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                    pivotForm.SetChartFormVisibility(visible);
                }
                else
                {
                    Utils.DisplayWinHandleNotFoundMsg(winHandle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
        }

        public static void PivotGridForm_SetCustomisationFormVisibilty(IntPtr winHandle, int visible)
        {
            try
            {
                if (Control.FromHandle(winHandle) != null)
                {
                    PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                    pivotForm.SetCustomisationFormVisibilty(visible);
                }
                else
                {
                    Utils.DisplayWinHandleNotFoundMsg(winHandle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
        }

        public static void PivotGridForm_GetLayoutXML(IntPtr winHandle, out string Layout)
        {
            // Assigned before the try so the out parameter holds "" when the handle is not found
            // or the call throws.
            Layout = "";
            try
            {
                if (Control.FromHandle(winHandle) != null)
                {
                    PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                    Layout = pivotForm.GetLayoutXML();
                }
                else
                {
                    Utils.DisplayWinHandleNotFoundMsg(winHandle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
        }

        public static void PivotGridForm_SetLayoutXML(IntPtr winHandle, string LayoutXML)
        {
            try
            {
                if (Control.FromHandle(winHandle) != null)
                {
                    PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                    pivotForm.SetLayoutXML(LayoutXML);
                }
                else
                {
                    Utils.DisplayWinHandleNotFoundMsg(winHandle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
        }

        public static string PivotGridForm_GetRowAreaFirstField(IntPtr winHandle)
        {
            // Stays "" when the handle is unknown or an exception was shown.
            string result = "";
            try
            {
                if (Control.FromHandle(winHandle) != null)
                {
                    PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                    result = pivotForm.GetRowAreaFirstField();
                }
                else
                {
                    Utils.DisplayWinHandleNotFoundMsg(winHandle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
            return result;
        }

        public static string PivotGridForm_GetRowAreaFieldList(IntPtr winHandle, string seperator)
        {
            string result = "";
            try
            {
                if (Control.FromHandle(winHandle) != null)
                {
                    PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                    // The separator string is forwarded unchanged to the form.
                    result = pivotForm.GetRowAreaFieldList(seperator);
                }
                else
                {
                    Utils.DisplayWinHandleNotFoundMsg(winHandle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
            return result;
        }

        public static string PivotGridForm_GetDataAreaFieldList(IntPtr winHandle, string seperator)
        {
            string result = "";
            try
            {
                if (Control.FromHandle(winHandle) != null)
                {
                    PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                    // Same pattern as the row area list, applied to the data area fields.
                    result = pivotForm.GetDataAreaFieldList(seperator);
                }
                else
                {
                    Utils.DisplayWinHandleNotFoundMsg(winHandle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
            return result;
        }

        public static int PivotGridForm_TopNExists(IntPtr winHandle)
        {
            // 0 is returned both for an unknown handle and after a caught exception.
            int result = 0;
            try
            {
                if (Control.FromHandle(winHandle) != null)
                {
                    PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                    result = pivotForm.TopNExists();
                }
                else
                {
                    Utils.DisplayWinHandleNotFoundMsg(winHandle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
            return result;
        }

        public static int PivotGridForm_ClearTopN(IntPtr winHandle)
        {
            // As in TopNExists, 0 comes back for an unknown handle or a caught exception.
            int result = 0;
            try
            {
                if (Control.FromHandle(winHandle) != null)
                {
                    PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                    result = pivotForm.ClearTopN();
                }
                else
                {
                    Utils.DisplayWinHandleNotFoundMsg(winHandle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
            return result;
        }

        public static void PivotGridForm_SetTopN(IntPtr winHandle, BIPivotGridTopNStruct topN)
        {
            try
            {
                if (Control.FromHandle(winHandle) != null)
                {
                    PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                    pivotForm.SetTopN(topN);
                }
                else
                {
                    Utils.DisplayWinHandleNotFoundMsg(winHandle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
        }

        public static int PivotGridForm_GetTopN(IntPtr winHandle, out BIPivotGridTopNStruct topN)
        {
            int result = 0;
            // Init_TopNStruct fills topN before the try, because an out parameter must be assigned
            // on every path, including the one where the handle is not found and GetTopN never
            // runs.
            Utils.Init_TopNStruct(out topN);
            try
            {
                if (Control.FromHandle(winHandle) != null)
                {
                    PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                    result = pivotForm.GetTopN(out topN);
                }
                else
                {
                    Utils.DisplayWinHandleNotFoundMsg(winHandle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
            return result;
        }

        public static void PivotGridForm_ExportPivotGridToFile(IntPtr winHandle, int format, string filename)
        {
            try
            {
                if (Control.FromHandle(winHandle) != null)
                {
                    PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                    // format is a plain int, and its meaning is decided by
                    // PivotGridForm.ExportPivotGridToFile.
                    pivotForm.ExportPivotGridToFile(format, filename);
                }
                else
                {
                    Utils.DisplayWinHandleNotFoundMsg(winHandle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
        }

        public static void PivotGridForm_SavePivotGridToCompressedFile(IntPtr winHandle, string filename)
        {
            try
            {
                if (Control.FromHandle(winHandle) != null)
                {
                    PivotGridForm pivotForm = (PivotGridForm)Control.FromHandle(winHandle);
                    // filename is forwarded unchanged, and the form decides how the compressed
                    // file is written.
                    pivotForm.SavePivotGridToCompressedFile(filename);
                }
                else
                {
                    Utils.DisplayWinHandleNotFoundMsg(winHandle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
        }

        /// <summary>
        /// SizeParamIndex = 1 makes the marshaller size the array from len; the second item is
        /// shown only when there is one.
        /// </summary>
        public static int TestArray([In] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] BIDataset[] Dataset, int len)
        {
            // Dataset[0] is read with no length check, so the host must pass at least one element,
            // and len is read only by the marshaller. With len 3 the array has 3 items: items 0
            // and 1 are shown, then "3".
            MessageBox.Show(Dataset[0].Name);
            MessageBox.Show(Dataset[0].SQLText);
            if (Dataset.Length > 1)
            {
                MessageBox.Show(Dataset[1].Name);
                MessageBox.Show(Dataset[1].SQLText);
            }
            MessageBox.Show(Dataset.Length.ToString());
            return 1;
        }
    }
}
