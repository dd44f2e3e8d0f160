// Client side of the ThumbnailView control (ASP.NET AJAX): shows a thumbnail of one page from
// the ImageHandler and marks it selected on click.
Type.registerNamespace("ImageGear.Web.UI");

ImageGear.Web.UI.ThumbnailView = function (element) {
    ImageGear.Web.UI.ThumbnailView.initializeBase(this, [element]);
    this._values = {};
};

ImageGear.Web.UI.ThumbnailView.properties = ["artEnableMode", "clientViewerStateKey", "debug", "debugLevel",
    "imageHandlerUrl", "pageViewID", "selected"];
ImageGear.Web.UI.ThumbnailView.events = ["onMouseDown", "onMouseMove", "onMouseUp", "onPageClosed", "onPageOpened",
    "onPageOpening", "onPropertyChanged"];

ImageGear.Web.UI.ThumbnailView.prototype = {
    initialize: function () {
        ImageGear.Web.UI.ThumbnailView.callBaseMethod(this, "initialize");
        var element = this.get_element();
        var self = this;
        $addHandler(element, "click", function () {
            self._values.selected = true;
            Sys.UI.DomElement.addCssClass(element, "igThumbnailSelected");
        });
    },
    // Shows the page of the encoded document identifier.
    showPage: function (documentIdentifier, pageNumber) {
        var element = this.get_element();
        var image = document.createElement("img");
        image.alt = "thumbnail";
        image.src = ImageGear.Web.UI.ScriptResource.pageUrl(this._values.imageHandlerUrl, documentIdentifier,
            pageNumber || 0, element.clientWidth || 96, element.clientHeight || 96);
        element.appendChild(image);
    }
};

// Made by the control's start-up script with the control's id and its state as a query string
// (extra: the encoded document identifier, page: the page number); initializeClient hands the
// page to the control, which the application has made by then.
ImageGear.Web.JSObject = function (clientID, state) {
    this.clientID = clientID;
    this.state = {};
    var pairs = state.split("&");
    for (var i = 0; i < pairs.length; i++) {
        var pair = pairs[i].split("=");
        this.state[pair[0]] = pair[1];
    }
};

ImageGear.Web.JSObject.prototype = {
    initializeClient: function () {
        var control = $find(this.clientID);
        if (control) control.showPage(this.state.extra, this.state.page);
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
