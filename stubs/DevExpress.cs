// Stand-in for the DevExpress form, editor, utility and wait-form types that BI uses: plain
// WinForms classes with only the members BI calls.
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors {
	public class XtraForm : Form {}
}
namespace DevExpress.XtraEditors.Controls {
	public enum BorderStyles { Default, Simple }
}
namespace DevExpress.Utils {
	public enum DefaultBoolean { True, False, Default }
}
namespace DevExpress.XtraWaitForm {
	public class AppearanceOptions {
		public bool UseBackColor;
		public bool UseFont;
	}
	public class AppearanceObject {
		public Color BackColor;
		public Font Font;
		public AppearanceOptions Options = new AppearanceOptions();
	}
	public class ProgressPanel : Control {
		public AppearanceObject Appearance = new AppearanceObject();
		public AppearanceObject AppearanceCaption = new AppearanceObject();
		public AppearanceObject AppearanceDescription = new AppearanceObject();
		public DevExpress.XtraEditors.Controls.BorderStyles BorderStyle;
		public string Description;
		public bool ShowCaption;
	}
}
