<%@ Page Language="C#" %>
<%-- The viewer controls of the web part on one page (W4): ScriptManager serves their scripts from
     Imaging.dll; the page shows web/App_Data/images/sample.png, which run writes. --%>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Viewer</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <ig:PageView ID="PageView1" runat="server" DocumentIdentifier="sample.png" ImageHandlerUrl="ImageHandler.ashx" />
        <ig:ThumbnailView ID="ThumbnailView1" runat="server" DocumentIdentifier="sample.png" ImageHandlerUrl="ImageHandler.ashx" />
        <ig:ImageView ID="ImageView1" runat="server" DocumentIdentifier="sample.png" ImageHandlerUrl="ImageHandler.ashx" ArtEnableMode="ReadOnly" />
    </form>
</body>
</html>
