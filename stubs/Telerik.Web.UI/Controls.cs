// Stand-in for the commercial control suite of this namespace, which no registry serves: only the
// types and members that Test.aspx and its code use, written from those callers (see README.md).
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>Renders nothing: the page works by full postbacks.</summary>
    public class RadScriptManager : Control { }

    /// <summary>Renders nothing: the page works by full postbacks.</summary>
    public class RadAjaxManagerProxy : Control { }

    /// <summary>Renders nothing: the page works by full postbacks.</summary>
    public class RadAjaxLoadingPanel : Control { }

    /// <summary>A plain control; the page only hides the grid pager's page-size box.</summary>
    public class RadComboBox : WebControl { }

    /// <summary>Holds the input settings declared in its markup; no client-side key filter.</summary>
    [ParseChildren(true, "InputSettings")]
    public class RadInputManager : Control
    {
        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public List<NumericTextBoxSetting> InputSettings { get; } = new List<NumericTextBoxSetting>();

        public NumericTextBoxSetting GetSettingByBehaviorID(string behaviorID) =>
            InputSettings.Find(setting => setting.BehaviorID == behaviorID);
    }

    public class NumericTextBoxSetting
    {
        public string BehaviorID { get; set; }

        public List<TargetInput> TargetControls { get; } = new List<TargetInput>();
    }

    /// <summary>A text box, by its UniqueID, that a setting applies to.</summary>
    public class TargetInput
    {
        public TargetInput(string controlID, bool enabled)
        {
            ControlID = controlID;
            Enabled = enabled;
        }

        public string ControlID { get; }

        public bool Enabled { get; }
    }
}
