<%@ Page Language="C#" %>
<%-- The page that a linked slide opens in the 'Details' dialog: it shows the linked page. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        string url = Request.QueryString["url"];
        if (!String.IsNullOrEmpty(url)) Response.Redirect(url);
    }
</script>
