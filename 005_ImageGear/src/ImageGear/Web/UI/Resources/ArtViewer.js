// Read-only annotations for PageView: draws the page's marks (SVG text kept in the viewer
// state under "marks") over the page image.
Type.registerNamespace("Ext.ImageGear.Web.UI");

Ext.ImageGear.Web.UI.ArtViewer = {
    draw: function (pageView, svgMarks) {
        if (!svgMarks) return null;
        var layer = document.createElement("div");
        layer.className = "igArtLayer";
        layer.innerHTML = svgMarks;
        pageView.get_element().appendChild(layer);
        return layer;
    }
};
if (typeof (Sys) !== "undefined") Sys.Application.notifyScriptLoaded();
