// Client side of the PageView control (ASP.NET AJAX): shows the page image the ImageHandler
// serves for the viewer state, scaled to the control's width, and raises the page events.
Type.registerNamespace("Ext.ImageGear.Web.UI");

Ext.ImageGear.Web.UI.PageView = function (element) {
    Ext.ImageGear.Web.UI.PageView.initializeBase(this, [element]);
    this._values = {};
};

Ext.ImageGear.Web.UI.PageView.properties = ["artEnableMode", "clientDebug", "clientDebugErrorLevel",
    "imageHandler", "imageHandlerUrl", "magnifierHeight", "magnifierMagnification",
    "magnifierWidth", "mouseTool", "presentationQuality", "scrollBars", "viewerState"];
Ext.ImageGear.Web.UI.PageView.events = ["contextMenu", "markAdded", "markChanged", "markCreating", "markRemoved",
    "markReordered", "markSelectionChanged", "marksLoaded", "mouseDown", "mouseMove", "mouseUp", "pageClosed",
    "pageOpened", "pageOpening", "propertyChanged"];

Ext.ImageGear.Web.UI.PageView.prototype = {
    initialize: function () {
        Ext.ImageGear.Web.UI.PageView.callBaseMethod(this, "initialize");
        this.openPage();
    },
    // The server names the hidden field that keeps the viewer state as JSON (securedUrlClient,
    // pageNumber, ...), which post-backs carry back to it.
    readViewerState: function () {
        var field = document.getElementsByName(this._values.viewerState)[0];
        return field && field.value ? Sys.Serialization.JavaScriptSerializer.deserialize(field.value) : {};
    },
    // The state carries the encoded document identifier and the page number.
    openPage: function () {
        var state = this.readViewerState();
        var id = state.securedUrlClient || state.documentIdentifier;
        if (!id) return;
        var handler = this._values.imageHandlerUrl || this._values.imageHandler || "ImageHandler.ashx";
        var element = this.get_element();
        var width = element.clientWidth || 600;
        var image = document.createElement("img");
        var self = this;
        this._raise("pageOpening", {});
        image.onload = function () { self._raise("pageOpened", { width: image.width, height: image.height }); };
        image.alt = "page";
        image.className = "igPageViewImage";
        image.src = handler + (handler.indexOf("?") < 0 ? "?" : "&") + "i=" + encodeURIComponent(id) +
            "&p=" + (state.pageNumber || 0) + "&a=h&width=" + width + "&height=" + (element.clientHeight || width);
        element.innerHTML = "";
        element.appendChild(image);
    },
    _raise: function (name, args) {
        var handler = this.get_events().getHandler(name);
        if (handler) handler(this, args);
    },
    dispose: function () {
        this._raise("pageClosed", {});
        Ext.ImageGear.Web.UI.PageView.callBaseMethod(this, "dispose");
    }
};

(function (type) {
    var i;
    for (i = 0; i < type.properties.length; i++) {
        (function (name) {
            type.prototype["get_" + name] = function () { return this._values[name]; };
            type.prototype["set_" + name] = function (value) { this._values[name] = value; };
        })(type.properties[i]);
    }
    for (i = 0; i < type.events.length; i++) {
        (function (name) {
            type.prototype["add_" + name] = function (handler) { this.get_events().addHandler(name, handler); };
            type.prototype["remove_" + name] = function (handler) { this.get_events().removeHandler(name, handler); };
        })(type.events[i]);
    }
})(Ext.ImageGear.Web.UI.PageView);

Ext.ImageGear.Web.UI.PageView.registerClass("Ext.ImageGear.Web.UI.PageView", Sys.UI.Control);
if (typeof (Sys) !== "undefined") Sys.Application.notifyScriptLoaded();
