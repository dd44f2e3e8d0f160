// Editable annotations for PageView: the read-only drawing plus keeping the edited marks in the
// hidden viewer-state field, which the control reads back on post-back.
Type.registerNamespace("Ext.ImageGear.Web.UI");

Ext.ImageGear.Web.UI.ArtDesigner = {
    draw: function (pageView, svgMarks) {
        var layer = document.createElement("div");
        layer.className = "igArtLayer igArtDesigner";
        layer.innerHTML = svgMarks || "";
        pageView.get_element().appendChild(layer);
        return layer;
    },
    store: function (pageView, marks) {
        var field = document.getElementsByName(pageView.get_viewerState())[0];
        var state = pageView.readViewerState();
        state.marks = marks;
        if (field) field.value = Sys.Serialization.JavaScriptSerializer.serialize(state);
    }
};
if (typeof (Sys) !== "undefined") Sys.Application.notifyScriptLoaded();
