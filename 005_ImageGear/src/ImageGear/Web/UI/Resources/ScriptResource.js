// Shared helper of the thumbnail script: builds handler URLs for a page.
Type.registerNamespace("ImageGear.Web.UI");

ImageGear.Web.UI.ScriptResource = {
    pageUrl: function (handlerUrl, encodedIdentifier, pageNumber, width, height) {
        return handlerUrl + "?i=" + encodeURIComponent(encodedIdentifier) + "&p=" + pageNumber +
            "&a=h&width=" + width + "&height=" + height;
    }
};
if (typeof (Sys) !== "undefined") Sys.Application.notifyScriptLoaded();
