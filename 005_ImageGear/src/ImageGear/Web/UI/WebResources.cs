using System.Web.UI;

// Scripts and styles of the viewer controls, embedded under these names (see the
// EmbeddedResource items of Imaging.csproj); ScriptManager and GetWebResourceUrl serve them.
[assembly: WebResource("Ext.ImageGear.Web.UI.PageView.js", "text/javascript")]
[assembly: WebResource("Ext.ImageGear.Web.UI.ArtViewer.js", "text/javascript")]
[assembly: WebResource("Ext.ImageGear.Web.UI.ArtDesigner.js", "text/javascript")]
[assembly: WebResource("PageView.artd-1.0.2.css", "text/css")]
[assembly: WebResource("ImageGear.Web.UI.ThumbnailView.js", "text/javascript")]
[assembly: WebResource("ImageGear.Web.UI.ScriptResource.js", "text/javascript")]
[assembly: WebResource("ImageGear.Web.UI.ThumbnailView.css", "text/css")]
