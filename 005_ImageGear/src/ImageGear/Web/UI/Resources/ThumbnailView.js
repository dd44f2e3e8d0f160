// Client side of the ThumbnailView control (ASP.NET AJAX): shows a thumbnail of one page from
// the ImageHandler and marks it selected on click.
Type.registerNamespace("ImageGear.Web.UI");

ImageGear.Web.UI.ThumbnailView = function (element) {
    ImageGear.Web.UI.ThumbnailView.initializeBase(this, [element]);
    this._values = {};
};

ImageGear.Web.UI.ThumbnailView.properties = ["artEnableMode", "clientViewerStateKey", "debug", "debugLevel",
    "imageHandlerUrl", "pageViewID", "selected", "viewerState"];
ImageGear.Web.UI.ThumbnailView.events = ["onMouseDown", "onMouseMove", "onMouseUp", "onPageClosed", "onPageOpened",
    "onPageOpening", "onPropertyChanged"];

ImageGear.Web.UI.ThumbnailView.prototype = {
    initialize: function () {
        ImageGear.Web.UI.ThumbnailView.callBaseMethod(this, "initialize");
        var state = this._values.viewerState || {};
        var element = this.get_element();
        if (!state.documentIdentifier) return;
        var image = document.createElement("img");
        image.alt = "thumbnail";
        image.src = ImageGear.Web.UI.ScriptResource.pageUrl(this._values.imageHandlerUrl, state.documentIdentifier,
            state.pageNumber || 0, element.clientWidth || 96, element.clientHeight || 96);
        var self = this;
        $addHandler(element, "click", function () {
            self._values.selected = true;
            Sys.UI.DomElement.addCssClass(element, "igThumbnailSelected");
        });
        element.appendChild(image);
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
})(ImageGear.Web.UI.ThumbnailView);

ImageGear.Web.UI.ThumbnailView.registerClass("ImageGear.Web.UI.ThumbnailView", Sys.UI.Control);
if (typeof (Sys) !== "undefined") Sys.Application.notifyScriptLoaded();
