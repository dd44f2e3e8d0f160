<%@ Page Language="C#" %>
<%-- The viewer controls of the web part on one page: ScriptManager serves their scripts from
     Imaging.dll; the page shows web/App_Data/images/sample.png, which run writes. The controls
     point their image URLs at ImageGear19.axd and Image.png beside the page, where web.config
     registers the handler. --%>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Viewer</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <ig:PageView ID="PageView1" runat="server" DocumentIdentifier="sample.png" ImageHandlerUrl="ImageGear19.axd" />
        <ig:ThumbnailView ID="ThumbnailView1" runat="server" DocumentIdentifier="sample.png" ImageHandlerUrl="Image.png" />
        <ig:ImageView ID="ImageView1" runat="server" DocumentIdentifier="sample.png" ImageHandlerUrl="ImageGear19.axd" ArtEnableMode="ReadOnly" />
    </form>
</body>
</html>
