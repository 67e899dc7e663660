// Stand-in for SharePoint Server's ScriptLink control (Microsoft.SharePoint.dll can't be had here).
// It writes the two SharePoint script calls that the web part's markup makes: SP.SOD.executeFunc,
// which runs its callback at once, and SP.UI.ModalDialog.showModalDialog, which opens the url in a new window.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class ScriptLink : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<script type=\"text/javascript\">\n"
                + "var SP = {SOD: {executeFunc: function (key, name, callback) { if (callback) callback(); }},\n"
                + "  UI: {ModalDialog: {showModalDialog: function (options) { window.open(options.url, '_blank'); }}}};\n"
                + "</script>\n");
        }
    }
}
