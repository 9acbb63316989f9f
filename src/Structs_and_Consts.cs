/*
 * Declares the delegate, structs and constant groups that carry data between native code and the
 * BI forms, laid out so the marshaller can map them field by field onto native structures.
 * Sequential layout with Ansi strings means the field order and types here must match the native
 * side exactly. Each fixed-size array sits inline and is followed by a count field. The chart and
 * pivot grid structs both embed AdsConnectionConfig and BIScript arrays, and the static classes
 * and field-less structs hold status and script-event numbers.
 */
using System;
using System.Runtime.InteropServices;

namespace BI
{
    
    // This is a delegate function pointer to be used for sending notification back from C# to CPP about events like DataSource Loading Finished.
    public delegate void BIStatusDelegate(IntPtr FormHandle, int status);

    // start of structures / constants used for communication BETWEEN CPP and C#

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct BIScript
    {
        public int EventId;
        public string ScriptText;
    }
    // Pivot Grid Structs and constants
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct BIPivotGridStruct
    {
        public Int32 DatasourceType;
        public string UserName;
        public IntPtr OwnerFormHandle;
        public IntPtr ParentWinHandle;
        /// <summary>
        /// A delegate field in a marshaled struct is passed as a native function pointer, and the
        /// marshaller wraps it in a delegate.
        /// </summary>
        public BIStatusDelegate statusDelegate;
        public int ObjectId;
        public AdsConnectionConfig Connection;
        /// <summary>
        /// ByValArray with SizeConst 20 embeds exactly 20 BIParameter slots inline, so the native
        /// struct must reserve 20 even when ParameterCount is smaller.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public BIParameter[] Parameter;
        public int ParameterCount;
        /// <summary>
        /// Dataset, and Script below it, each hold 10 inline slots in the same way.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public BIDataset[] Dataset;
        public int DatasetCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public BIScript[] Script;
        public int ScriptCount;
        public string LayoutXML;
        public string PivotDataFileName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct BIParameter
    {
        public string Name;
        public string SelectedValue;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct BIDataset
    {
        public string Name;
        public string SQLText;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct AdsConnectionConfig
    {
        public string CompanyPath;
        public string UserName;
        public string Password;
        public int ServerType;
    }
    public static class BIPivotGridStatus
    {
        /// <summary>
        /// These status numbers form their own set apart from the script-event ids below, even
        /// though LoadingFinished is 2 in both.
        /// </summary>
        public const int LoadingStarted = 1;
        public const int LoadingFinished = 2;
    }
    /// <summary>
    /// With no instance fields, this struct only holds its constants.
    /// </summary>
    public struct BIPivotGridScriptEvent
    {
        public const int PrepareCustomFields = 1;
        public const int LoadingFinished = 2;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct BIPivotGridTopNStruct
    {
        public string FieldName;
        public int SortType;
        public int TopValueCount;
        public int TopValueType;
        public string SortByFieldName;
        public int ShowOthers;
    }
    //End of Pivot Grid Structs and constants

    //Chart Structs and constants
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct BIChartStruct
    {
        public string UserName;
        public IntPtr OwnerFormHandle;
        public IntPtr ParentWinHandle;
        public BIStatusDelegate statusDelegate;
        public int ShowBusyPanel;
        public AdsConnectionConfig Connection;
        public string SQLText;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public BIChartSeries[] Series;
        public int SeriesCount;
        public int LegendUseCheckBoxes;
        public string AxisXLabelTextPattern;
        public string AxisYLabelTextPattern;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public BIScript[] Script;
        public int ScriptCount;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct BIChartSeries
    {
        public string SeriesName;
        /// <summary>
        /// A bool field marshals by default as a 4-byte Win32 BOOL, while the other on/off fields
        /// in this struct are declared as int.
        /// </summary>
        public bool Visible;
        public int ViewType;
        public int ArgumentScaleType;
        public string ArgumentDataMember;
        public int ValueScaleType;
        public string ValueDataMember;
        public int PointLabelVisible;
        public int CrosshairEnabled;
        public string PaneName;
    }
    public static class BIChartStatus
    {
        public const int LoadingStarted = 1;
        public const int LoadingFinished = 2;
    }
    public struct BIChartScriptEvent
    {
        /// <summary>
        /// These numbers equal those in BIChartStatus but belong to a separate group for script
        /// events.
        /// </summary>
        public const int LoadingStarted = 1;
        public const int LoadingFinished = 2;
    }
    //End of Chart Structs and constants
    // end of structures / constants used for communication BETWEEN CPP and C#

}
