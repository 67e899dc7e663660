<%@ Page Language="C#" ValidateRequest="false" %>
<%@ Import Namespace="System.ComponentModel" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="System.Web.UI.WebControls.WebParts" %>
<%@ Import Namespace="SlideshowWebpart" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- Stand-in for a SharePoint web part page: it does the host's part for one Slideshow web part (see README). --%>
<script runat="server">
    // Plays SharePoint's query-string filter web part: it provides the value of ?filter=.
    class QueryStringFilter : IWebPartField
    {
        public string Value;
        public PropertyDescriptor Schema { get { return null; } }
        public void GetFieldValue(FieldCallback callback) { callback(Value); }
    }

    protected string RenderPart()
    {
        Slideshow part = new Slideshow();
        part.ID = "Slideshow1";
        part.Page = this;
        StringWriter html = new StringWriter();
        HtmlTextWriter writer = new HtmlTextWriter(html);
        // The saved properties, as the tool pane sets them: each browsable one by its own name.
        PropertyDescriptorCollection browsable = TypeDescriptor.GetProperties(part, new Attribute[] { WebBrowsableAttribute.Yes });
        foreach (string name in Request.QueryString.AllKeys)
        {
            PropertyDescriptor property = name == null ? null : browsable.Find(name, false);
            if (property == null) continue;
            try { property.SetValue(part, property.Converter.ConvertFromInvariantString(Request.QueryString[name])); }
            catch (Exception) { writer.Write(HttpUtility.HtmlEncode(name) + ": the value is not valid.<br>"); }
        }
        if (Request.QueryString["Title"] != null) part.Title = Request.QueryString["Title"];
        if (Request.QueryString["filter"] != null) part.SetConnectionInterface(new QueryStringFilter { Value = Request.QueryString["filter"] });
        // The web part zone's part: the part's frame and its contents.
        writer.Write("<div id=\"" + part.ClientID + "\">");
        typeof(Slideshow).GetMethod("RenderContents", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(part, new object[] { writer });
        writer.Write("</div>");
        // The tool pane, in edit mode.
        if (Request.QueryString["ToolPaneView"] == "2")
        {
            foreach (EditorPart editor in part.CreateEditorParts()) editor.RenderControl(writer);
        }
        return html.ToString();
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Slideshow web part</title></head>
<body>
<SharePoint:ScriptLink runat="server"/>
<%= RenderPart() %>
</body>
</html>
