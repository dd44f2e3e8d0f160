/*
 * Renders a div-based image viewer and passes its settings and per-page state to a client-side
 * script component. Each postback, LoadPostData reads a JSON state string from a hidden field and
 * LoadClientViewerState applies its known keys to the properties, writing posted marks through
 * ArtConnection in ReadWrite mode. OnPreRender adds a stylesheet link and registers that hidden
 * field. GetScriptDescriptors and GetScriptReferences describe the client component and pick its
 * scripts by ArtEnableMode. When a document is set, RenderContents emits a noscript image fallback
 * and a startup script whose state text LoadViewerState rebuilds from the current properties and
 * stored marks.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Web.Script.Serialization;
using ImageGear.Core;
using Drawing.Resources;
using App.Layout;
using Annotations.Marks;

namespace ImageGear.Web.UI
{
    /// <summary>
    /// The PageView control is a web control that provides in-browser image viewing and a rich user interface for its client. The PageView control can be used with just a few lines of markup or can be customized extensively using API provided by the control. The viewer control is completely client side driven using java script.
    /// </summary>
    [
    ToolboxData("<{0}:PageView runat=server ></{0}:PageView>"),
    Designer("ImageGear.Web.UI.ViewerDesigner,Imaging"),
    ToolboxBitmap(typeof(PageView), "PageView.ico")
    ]
    public class PageView : ScriptControl, INamingContainer, IPostBackDataHandler
    {
        /// <summary>
        /// Created on first use by ClientViewerState. Filled from posted JSON in
        /// LoadClientViewerState, then cleared and rebuilt in LoadViewerState before each render.
        /// </summary>
        private Dictionary<string, object> _clientViewerState;
        private double _magnifierMagnification;
        private int _magnifierWidth;
        private int _magnifierHeight;
        /// <summary>
        /// Only this field and _scrollBars get explicit starting values. The rest start at their
        /// type defaults and are corrected or validated by their properties.
        /// </summary>
        private MouseTool _mouseTool = MouseTool.RectangleZoom;
        private FitType _imageFitType;
        private int _presentationQuality;
        private ScrollBars _scrollBars = ScrollBars.Auto;
        /// <summary>
        /// Written only through ViewRectangle, which also keeps _decimalViewRectangle in step.
        /// </summary>
        private RectangleF _viewRectangle;
        private Rotation _viewRotationDegreesClockwise;
        private ClientDebugErrorLevel _clientDebugErrorLevel;
        /// <summary>
        /// Holds the decoded marks from the last posted state. They are written to storage only in
        /// ReadWrite mode.
        /// </summary>
        private string _marks;
        /// <summary>
        /// Decimal copy of the view rectangle in which Right and Bottom hold width and height, not
        /// edge positions.
        /// </summary>
        private Margins _decimalViewRectangle;

        [EditorBrowsable(EditorBrowsableState.Never)]
        #region --Constructor and other protected and private members--

        public PageView()
        {
            // With no HttpContext, as in a designer, the size is forced and the request logging,
            // which reads Context.Request, is skipped.
            if (HttpContext.Current != null)
            {
                // A size already set is kept. Otherwise the control defaults to 254 by 226 pixels.
                if (this.Height.IsEmpty)
                    this.Height = Unit.Pixel(226);

                if (this.Width.IsEmpty)
                    this.Width = Unit.Pixel(254);

                // Browser details are formatted and traced only when a logger exists and
                // Information level is enabled.
                Logger logger = Logger.GetInstance();
                if (logger != null && logger.IsEnabled(SourceLevels.Information))
                {
                    var userAgent = string.Format(System.Globalization.CultureInfo.InvariantCulture , "[ImageGear.Web.UI.PageView.Constructor] Browser Identifier {0}", Context.Request.UserAgent);
                    logger.TraceInformation(userAgent);
                    var browserCapabilities = Context.Request.Browser;
                    var capabilities = String.Format(CultureInfo.InvariantCulture, "[ImageGear.Web.UI.PageView.Constructor] Browser : {0} EcmaScriptVersion {1} Crawler {2} "  , browserCapabilities.Browser, browserCapabilities.EcmaScriptVersion, browserCapabilities.Crawler);
                    logger.TraceInformation(capabilities);
                }
            }
            else
            {
                this.Width = Unit.Pixel(254);
                this.Height = Unit.Pixel(226);
            }

            // The document identifier starts empty, so RenderContents emits no fallback image and
            // no state script until one is assigned. The handler URL default comes from
            // StringDecryptor.
            this.ImageFitType = FitType.FullWidth;
            this.ImageHandlerUrl = StringDecryptor.Decrypt(454671009);
            this.PresentationQuality = 50;
            this.DocumentIdentifier = string.Empty;
            this.ArtEnableMode = ArtEnableOption.ReadWrite;
        }

        #endregion

        #region --Properties--

        [Description("Refers to the image file path or database field value.")]
        [Category("PageView Properties")]
        [Browsable(true)]
        public string DocumentIdentifier { get; set; }

        /// <summary>
        /// The value sent to the client and placed in the fallback image URL. LoadClientViewerState
        /// reverses it with DocumentIdentifierEncoder.Decode.
        /// </summary>
        [Description("A read only encoded DocumentIdentifier value.")]
        [Browsable(true)]
        [Category("PageView Properties")]
        public string EncodedDocumentIdentifier
        {
            get
            {
                // A null or empty identifier yields null instead of an encoded empty string.
                if (string.IsNullOrEmpty(DocumentIdentifier))
                    return null;
                return DocumentIdentifierEncoder.Encode(DocumentIdentifier);
            }
        }

        /// <summary>
        /// Overwritten by a posted pageNumber, and used with DocumentIdentifier as the key for
        /// ArtConnection reads and writes.
        /// </summary>
        [DefaultValue(0)]
        [Category("PageView Properties")]
        [Description("The page number of a multipage document to be displayed. A single page document has a value zero.")]
        [Browsable(true)]
        public int PageNumber { get; set; }

        [Browsable(true)]
        [DefaultValue("")]
        [Category("PageView Properties")]
        [Description("A string containing a fully qualified URL (absolute URL) to the ImageHandler. A relative URL is not acceptable.")]
        public string ImageHandlerUrl { get; set; }

        [Category("PageView Properties")]
        [Description("Magnification of the flying magnifier. The value should be in the range 1.5 to 8.0.")]
        [DefaultValue(3d)]
        [Browsable(true)]
        public double MagnifierMagnification
        {
            get
            {
                // The getter returns the stored value only when it is strictly between 1.5 and 8.
                // Anything else, such as the unset 0, is replaced by 3, stored and returned.
                if (_magnifierMagnification > 1.5 && _magnifierMagnification < 8d)
                    return _magnifierMagnification;
                _magnifierMagnification = 3d;
                return _magnifierMagnification;
            }
            set
            {
                // The setter accepts the closed range 1.5 to 8 and throws outside it.
                if (value < 1.5 || value > 8d)
                    throw new ArgumentOutOfRangeException(StringDecoder.DecodeString(454670938), StringDecoder2.GetString(454670976));
                _magnifierMagnification = value;
            }
        }

        [Category("PageView Properties")]
        [DefaultValue(250)]
        [Description("Flying magnifier width in window pixels in the range between 25 and 500")]
        [Browsable(true)]
        public int MagnifierWidth
        {
            get
            {
                // Returns the stored width when it is above 25 and at most 500. The unset 0 yields
                // 250, which is not stored back.
                if (_magnifierWidth > 25 && _magnifierWidth <= 500)
                    return _magnifierWidth;
                return 250;
            }
            set
            {
                if (value < 25 || value > 500)
                    throw new ArgumentOutOfRangeException(StringDecoder.DecodeString(454670938), StringDecoder2.GetString(454670977));
                _magnifierWidth = value;
            }
        }

        [Category("PageView Properties")]
        [DefaultValue(150)]
        [Description("Flying magnifier height in window pixels in the range between 25 and 500.")]
        [Browsable(true)]
        public int MagnifierHeight
        {
            get
            {
                // Returns the stored height only when it is strictly between 25 and 500. Otherwise
                // 150 is stored and returned, so an unset 0 becomes 150.
                if (_magnifierHeight > 25 && _magnifierHeight < 500)
                    return _magnifierHeight;
                _magnifierHeight = 150;
                return _magnifierHeight;
            }
            set
            {
                if (value < 25 || value > 500)
                    throw new ArgumentOutOfRangeException(StringDecoder2.GetString(454670880), StringDecryptor.Decrypt(454670978));
                _magnifierHeight = value;
            }
        }

        [Description("An enumeration value which represents the behavior of the left mouse button.")]
        [DefaultValue(MouseTool.RectangleZoom)]
        [Category("PageView Properties")]
        [Browsable(true)]
        public MouseTool MouseTool
        {
            get { return _mouseTool; }
            set
            {
                // Checks only the underlying integer range 0 to 13. Any cast integer inside that
                // range is accepted.
                if ((int)value < 0 || (int)value > 13)
                    throw new ArgumentOutOfRangeException(StringDecoder2.GetString(454670880), StringDecryptor.Decrypt(454670979));
                _mouseTool = value;
            }
        }

        [Category("PageView Properties")]
        [Browsable(true)]
        [DefaultValue(FitType.FullWidth)]
        [Description("An enumeration value which represents the initial Fit Type for the image to be displayed in the Viewer control.")]
        public FitType ImageFitType
        {
            get { return _imageFitType; }
            set
            {
                // Accepts the enum default plus five named fit types and throws for anything else.
                // LoadClientViewerState assigns through this setter, so a posted fitType outside
                // this set throws during postback.
                if (value != FitType.ActualSize && value != FitType.FullHeight && value != default(FitType) &&
                    value != FitType.FullWidth && value != FitType.OneToOne && value != FitType.Rectangle)
                    throw new ArgumentOutOfRangeException(StringDecryptor.Decrypt(454670945), StringDecoder.DecodeString(454670986));
                _imageFitType = value;
            }
        }

        [Category("PageView Properties")]
        [Description("An integer value ranging between 0 and 100 (0=poor quality)")]
        [DefaultValue(50)]
        [Browsable(true)]
        public int PresentationQuality
        {
            get
            {
                // An out-of-range backing value is reset to 50 when read.
                if (_presentationQuality < 0 || _presentationQuality > 100)
                    _presentationQuality = 50;
                return _presentationQuality;
            }
            set
            {
                if (value < 0 || value > 100)
                    throw new ArgumentOutOfRangeException(StringDecryptor.Decrypt(454670945), StringDecoder.DecodeString(454670987));
                _presentationQuality = value;
            }
        }

        [DefaultValue(ScrollBars.Auto)]
        [Description("The type of scroll bars to display in the Viewer control.")]
        [Browsable(true)]
        [Category("PageView Properties")]
        public ScrollBars ScrollBars
        {
            get { return _scrollBars; }
            set
            {
                // Accepts only Auto, Both and the enum default.
                if (value != ScrollBars.Auto && value != ScrollBars.Both && value != default(ScrollBars))
                    throw new ArgumentOutOfRangeException(StringDecoder2.GetString(454670880), StringDecryptor.Decrypt(454670980));
                _scrollBars = value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("The PageView Rectangle coordinates for display.")]
        [Category("PageView Properties")]
        [DefaultValue(typeof(RectangleF), "0, 0, 0, 0")]
        [Browsable(true)]
        public RectangleF ViewRectangle
        {
            get { return _viewRectangle; }
            set
            {
                // Each assignment also copies the rectangle into DecimalViewRectangle, creating it
                // on first use. For example, (10, 20, 300, 400) gives Left 10, Top 20, Right 300
                // and Bottom 400.
                _viewRectangle = value;
                if (DecimalViewRectangle == null)
                    DecimalViewRectangle = new Margins();
                DecimalViewRectangle.Left = (decimal)value.X;
                DecimalViewRectangle.Top = (decimal)value.Y;
                DecimalViewRectangle.Right = (decimal)value.Width;
                DecimalViewRectangle.Bottom = (decimal)value.Height;
            }
        }

        [Browsable(true)]
        [DefaultValue(default(Rotation))]
        [Description("This property enables you to provide rotation angle for viewing image in the PageView Control.")]
        [Category("PageView Properties")]
        public Rotation ViewRotationDegreesClockwise
        {
            get { return _viewRotationDegreesClockwise; }
            set
            {
                // Accepts the three quarter-turn values and the enum default. Posted rotations
                // pass through this check too.
                if (value != Rotation.Rotate180 && value != Rotation.Rotate270 && value != Rotation.Rotate90 && value != default(Rotation))
                    throw new ArgumentOutOfRangeException(StringDecryptor.Decrypt(454670945), StringDecoder.DecodeString(454670988));
                _viewRotationDegreesClockwise = value;
            }
        }

        [Category("PageView Properties")]
        [Browsable(true)]
        [Description("Gets or sets a value indicating whether Image mirror setting is required.")]
        [DefaultValue(false)]
        public bool ViewMirror { get; set; }

        /// <summary>
        /// ReadOnly loads the viewer script. ReadWrite loads the designer script, adds an extra
        /// client property and lets posted marks be written. Both modes read stored marks into the
        /// render state.
        /// </summary>
        [DefaultValue(ArtEnableOption.ReadWrite)]
        [Description("An enumeration value representing options for displaying and/or saving annotations.")]
        [Browsable(true)]
        [Category("PageView Properties")]
        public ArtEnableOption ArtEnableMode { get; set; }

        /// <summary>
        /// Names of client-side handler functions. Each one that is non-null is attached with
        /// AddEvent in GetScriptDescriptors, including an empty string.
        /// </summary>
        [Description("A user defined Javascript event handler to receive a call to the propertyChanged event.")]
        [Category("Client PageView Control Events")]
        public string OnPropertyChanged { get; set; }

        [Description("A user defined Javascript event handler to receive a call to the Client imageOpening Event.")]
        [Category("Client PageView Control Events")]
        public string OnPageOpening { get; set; }

        [Category("Client PageView Control Events")]
        [Description("A user defined Javascript event handler to receive a call to the Client imageOpened Event.")]
        public string OnPageOpened { get; set; }

        [Category("Client PageView Control Events")]
        [Description("A user defined Javascript event handler to receive a call to the Client imageClosed Event.")]
        public string OnPageClosed { get; set; }

        [Description("A user defined Javascript event handler to receive a call to the Client mouseDown Event.")]
        [Category("Client PageView Control Events")]
        public string OnMouseDown { get; set; }

        [Category("Client PageView Control Events")]
        [Description("A ser defined Javascript event handler to receive a call to the Client mouseUp Event.")]
        public string OnMouseUp { get; set; }

        [Description("A user defined Javascript event handler to receive a call to the Client mouseMove Event.")]
        [Category("Client PageView Control Events")]
        public string OnMouseMove { get; set; }

        [Category("Client PageView Control Events")]
        [Description("A user defined Javascript event handler to receive the Client markCreating Event.")]
        public string OnMarkCreating { get; set; }

        [Description("A user defined Javascript event handler to receive the Client markAdded Event.")]
        [Category("Client PageView Control Events")]
        public string OnMarkAdded { get; set; }

        [Category("Client PageView Control Events")]
        [Description("A user defined Javascript event handler to receive the Client markChanged Event.")]
        public string OnMarkChanged { get; set; }

        [Category("Client PageView Control Events")]
        [Description("A user defined Javascript event handler to receive the Client markRemoved Event.")]
        public string OnMarkRemoved { get; set; }

        [Category("Client PageView Control Events")]
        [Description("A user defined Javascript event handler to receive the Client markReordered Event.")]
        public string OnMarkReordered { get; set; }

        [Category("Client PageView Control Events")]
        [Description("A user defined Javascript event handler to receive the Client markSelectionChanged Event.")]
        public string OnMarkSelectionChanged { get; set; }

        [Description("A user defined Javascript event handler to receive the Client contextMenu Event.")]
        [Category("Client PageView Control Events")]
        public string OnContextMenu { get; set; }

        [Description("A user defined Javascript event handler to receive the Client marksLoaded Event.")]
        [Category("Client PageView Control Events")]
        public string OnMarksLoaded { get; set; }

        /// <summary>
        /// Sent to the client component as clientDebug, with its level as clientDebugErrorLevel.
        /// </summary>
        [DefaultValue(false)]
        [Browsable(true)]
        [Category("Clientside Error logging Properties")]
        [Description("Gets or sets a value indicating whether the Client side error logging is enabled.")]
        public bool ClientDebug { get; set; }

        [Browsable(true)]
        [Description("An enumeration value representing the amount of information the Client PageView control will log.")]
        [DefaultValue(default(ClientDebugErrorLevel))]
        [Category("Clientside Error logging Properties")]
        public ClientDebugErrorLevel ClientDebugErrorLevel
        {
            get { return _clientDebugErrorLevel; }
            set
            {
                // Accepts the enum default, Development and Detailed.
                if (value != default(ClientDebugErrorLevel) && value != ClientDebugErrorLevel.Development && value != ClientDebugErrorLevel.Detailed)
                    throw new ArgumentOutOfRangeException(StringDecoder2.GetString(454670880), StringDecryptor.Decrypt(454670981));
                _clientDebugErrorLevel = value;
            }
        }

        /// <summary>
        /// Stays null until ViewRectangle is first set. LoadViewerState checks for null before
        /// writing it out.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal Margins DecimalViewRectangle
        {
            get { return _decimalViewRectangle; }
            set { _decimalViewRectangle = value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected Dictionary<string, object> ClientViewerState
        {
            get
            {
                // Created on first access, so callers never see null.
                if (_clientViewerState == null)
                    _clientViewerState = new Dictionary<string, object>();
                return _clientViewerState;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected string ClientViewerStateKey
        {
            // The client ID plus a fixed suffix. The same name is used for the hidden field
            // registered in OnPreRender, the state read in LoadPostData and the viewerState
            // property sent to the client.
            get { return this.ClientID + StringDecryptor.Decrypt(454670982); }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override HtmlTextWriterTag TagKey
        {
            // The outer element is a div, and RenderContents nests another div inside it.
            get { return HtmlTextWriterTag.Div; }
        }

        #endregion

        #region --IPostBackDataHandler--

        /// <summary>
        /// The raw state string from the last post, compared with the next one. It starts empty on
        /// every new control instance.
        /// </summary>
        string _serverVisibleClientViewerState = string.Empty;

        /// <summary>
        /// A user defined callback for the propertyChanged event
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void RaisePostDataChangedEvent() { }

        /// <summary>
        /// Reads the form data
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            string isSync = this.Context.Request.Form[this.ClientID.ToString() + "_IsSync"];

            // State is applied only when the hidden field has content. An empty field leaves the
            // properties as configured.
            if (!string.IsNullOrEmpty(postCollection[this.ClientViewerStateKey]))
                this.LoadClientViewerState(postCollection[this.ClientViewerStateKey]);

            // Swaps in the new posted value and returns true when it differs from the one held.
            // Because the field starts empty, any post other than an empty string returns true,
            // including a missing field (null). ASP.NET then calls RaisePostDataChangedEvent,
            // which does nothing here.
            string presentValue = _serverVisibleClientViewerState;
            string postedValue = postCollection[postDataKey + StringDecryptor.Decrypt(454670982)];

            _serverVisibleClientViewerState = postedValue;

            if ((presentValue == null) || (!presentValue.Equals(postedValue)) )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Computes an enumeration of script descriptors that represent client components.
        /// </summary>
        /// <returns>An enumeration of script descriptors representing properties and events of client components that are associated with a client script object.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override IEnumerable<ScriptDescriptor> GetScriptDescriptors()
        {
            // A single descriptor binds the client component type to this control's client ID.
            ScriptControlDescriptor descriptor = new ScriptControlDescriptor("Ext.ImageGear.Web.UI.PageView", this.ClientID);

            // By default the handler URL is made absolute by resolving a relative path against the
            // current request URL.
            Uri imageHandlerUri = new Uri(HttpContext.Current.Request.Url, StringDecoder2.GetString(454670980));
            string imageHandler = imageHandlerUri.AbsoluteUri;

            if (!ImageHandlerUrl.StartsWith(StringDecoder2.GetString(454670848), System.StringComparison.Ordinal) &&
                ImageHandlerUrl.EndsWith(StringDecoder.DecodeString(454670990), System.StringComparison.OrdinalIgnoreCase) &&
                (ImageHandlerUrl.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) ||
                ImageHandlerUrl.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase)))
            {
                imageHandler = this.ResolveUrl(ImageHandlerUrl);
            }

            // Values are read through the property getters, so the fallbacks such as magnifier
            // size 250 by 150 reach the client.
            descriptor.AddProperty("imageHandler", imageHandler);
            descriptor.AddProperty("scrollBars", this.ScrollBars);


            descriptor.AddProperty("presentationQuality", this.PresentationQuality);
            descriptor.AddProperty("mouseTool", this.MouseTool);


            descriptor.AddProperty("magnifierHeight", this.MagnifierHeight);
            descriptor.AddProperty("magnifierWidth", this.MagnifierWidth);
            descriptor.AddProperty("magnifierMagnification", this.MagnifierMagnification);

            // Tells the client the name of the hidden field to fill with its state before the next
            // postback.
            descriptor.AddProperty("viewerState", this.ClientViewerStateKey);
            descriptor.AddProperty("clientDebug", this.ClientDebug);

            descriptor.AddProperty("clientDebugErrorLevel",this.ClientDebugErrorLevel);

            // The extra boolean property is sent only in ReadWrite mode. Other modes omit it
            // rather than sending false.
            if (ArtEnableMode == ArtEnableOption.ReadWrite)
                descriptor.AddProperty(StringDecoder.DecodeString(454670977), true);

            // Each event is registered only when its handler name is non-null.
            if (OnPageOpening != null)
                descriptor.AddEvent("pageOpening", OnPageOpening);

            if (OnMarkCreating != null)
                descriptor.AddEvent("markCreating", OnMarkCreating);

            if (OnMarkAdded != null)
                descriptor.AddEvent("markAdded", OnMarkAdded);

            if (OnMarkChanged != null)
                descriptor.AddEvent("markChanged", OnMarkChanged);

            if (OnMarkRemoved != null)
                descriptor.AddEvent("markRemoved", OnMarkRemoved);

            if (OnMarkReordered != null)
                descriptor.AddEvent("markReordered", OnMarkReordered);

            if (OnMarkSelectionChanged != null)
                descriptor.AddEvent("markSelectionChanged", OnMarkSelectionChanged);

            if (OnMarksLoaded != null)
                descriptor.AddEvent("marksLoaded", OnMarksLoaded);

            if (OnPageOpened != null)
                descriptor.AddEvent("pageOpened", OnPageOpened);

            if (OnPageClosed != null)
                descriptor.AddEvent("pageClosed", OnPageClosed);

            if (OnPropertyChanged != null)
                descriptor.AddEvent("propertyChanged", OnPropertyChanged);

            if (OnContextMenu != null)
                descriptor.AddEvent("contextMenu", OnContextMenu);

            if (OnMouseDown != null)
                descriptor.AddEvent("mouseDown", OnMouseDown);

            if (OnMouseMove != null)
                descriptor.AddEvent("mouseMove", OnMouseMove);

            if (OnMouseUp != null)
                descriptor.AddEvent("mouseUp", OnMouseUp);

            

            return new ScriptDescriptor[] { descriptor };
        }
        #endregion

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override IEnumerable<ScriptReference> GetScriptReferences()
        {
            // The annotation script for the mode is yielded before the main viewer script. Any
            // other mode loads only the viewer script.
            if (ArtEnableMode == ArtEnableOption.ReadOnly)
                yield return new ScriptReference("Ext.ImageGear.Web.UI.ArtViewer.js", this.GetType().Assembly.FullName);
            else if (ArtEnableMode == ArtEnableOption.ReadWrite)
            {
                yield return new ScriptReference("Ext.ImageGear.Web.UI.ArtDesigner.js", this.GetType().Assembly.FullName);
            }

            yield return new ScriptReference("Ext.ImageGear.Web.UI.PageView.js", this.GetType().Assembly.FullName);
        }

        #region --Protected members--

        /// <summary>
        /// Loads the viewer state posted by the client.
        /// </summary>
        /// <param name="fields"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected void LoadClientViewerState(string fields)
        {
            #region StateDeserilization

            // Deserializes the posted JSON into a dictionary. JSON that is not an object makes the
            // as-cast give null, and the enumeration below then throws.
            System.Web.Script.Serialization.JavaScriptSerializer builder = new System.Web.Script.Serialization.JavaScriptSerializer();

            System.Collections.Generic.Dictionary<string, object> clientState = builder.DeserializeObject(fields) as System.Collections.Generic.Dictionary<string, object>;

            IDictionaryEnumerator macros = (IDictionaryEnumerator)clientState.GetEnumerator();

            while (macros.MoveNext())
            {
                // Every posted key is copied into ClientViewerState. Known keys are then applied
                // with direct casts, which throw if the deserialized value has a different runtime
                // type.
                ClientViewerState[macros.Key as string] = macros.Value;

                if (((string)macros.Key).Equals("securedUrlClient"))
                {
                    // Restores the plain identifier from the encoded form produced by
                    // EncodedDocumentIdentifier.
                    DocumentIdentifier = DocumentIdentifierEncoder.Decode((string)ClientViewerState["securedUrlClient"]);
                }

                if (((string)macros.Key).Equals("pageNumber"))
                {
                    PageNumber = (int)ClientViewerState["pageNumber"];
                }

                if (((string)macros.Key).Equals("fitType"))
                {
                    // Assigning through the property runs its validation, so an unsupported fit
                    // type throws here.
                    ImageFitType = (FitType)ClientViewerState["fitType"];
                }

                if (((string)macros.Key).Equals("rotation"))
                {
                    ViewRotationDegreesClockwise = (Rotation)ClientViewerState["rotation"];
                }

                if (((string)macros.Key).Equals("mirror"))
                {
                    ViewMirror = (bool)ClientViewerState["mirror"];
                }

                if (((string)macros.Key).Equals("marks"))
                {
                    // In ReadWrite mode the marks are written under DocumentIdentifier and
                    // PageNumber as they stand at this point of the enumeration. Whether the
                    // posted securedUrlClient and pageNumber are already applied depends on key
                    // order in the posted object.
                    _marks = DocumentIdentifierEncoder.Decode(ClientViewerState["marks"].ToString());
                    if (ArtEnableMode == ArtEnableOption.ReadWrite)
                    {
                        ArtConnection conn = new ArtConnection();
                        conn.Write(DocumentIdentifier, PageNumber, _marks);
                        conn.Close();
                    }
                }
            }

            // The rectangle is read after the loop as a nested object with four numeric members.
            // They are converted with invariant culture and assigned through ViewRectangle, so the
            // decimal copy updates as well.
            if (ClientViewerState.ContainsKey(StringDecoder.DecodeString(454671000)))
            {
                var rectangle = ClientViewerState[StringDecoder.DecodeString(454671000)] as System.Collections.Generic.Dictionary<string, object>;

                var xFloat = Convert.ToSingle(rectangle[StringDecryptor.Decrypt(454670995)], CultureInfo.InvariantCulture);
                var yFloat = Convert.ToSingle(rectangle[StringDecoder2.GetString(454670996)], CultureInfo.InvariantCulture);
                var widthFloat = Convert.ToSingle(rectangle[StringDecoder.DecodeString(454671002)], CultureInfo.InvariantCulture);
                var heightFloat = Convert.ToSingle(rectangle[StringDecryptor.Decrypt(454670997)], CultureInfo.InvariantCulture);

                ViewRectangle = new RectangleF(xFloat, yFloat, widthFloat, heightFloat);
            }
            #endregion
            
        }
        /// <summary>
        /// Raises the Init event. This is an ASP.NET internal method and is not intended to be used directly from your code.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Registration makes the page call LoadPostData on every postback, even when no form
            // field matches this control's UniqueID.
            this.Page.RegisterRequiresPostBack(this);
        }

        /// <summary>
        /// Raises the PreRender event. This is an ASP.NET internal method and is not intended to be used directly from your code.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void OnPreRender(EventArgs e)
        {
            if (HttpContext.Current != null)
            {
                // The stylesheet link is inserted at the top of the page header once per page. Its
                // fixed ID lets further PageView instances detect it. This needs a server-side
                // head, or Page.Header is null.
                HtmlLink fileCss = new HtmlLink();
                fileCss.ID = @"linkCss";
                fileCss.Href = this.Page.ClientScript.GetWebResourceUrl(GetType(), @"PageView.artd-1.0.2.css");
                fileCss.Attributes.Add("rel" , "stylesheet");
                fileCss.Attributes.Add("type" , "text/css");
                bool alreadyAdded = false;
                foreach (Control control in this.Page.Header.Controls)
                {
                    if (control.ID == fileCss.ID)
                        alreadyAdded = true;
                }
                if (!alreadyAdded)
                    this.Page.Header.Controls.AddAt(0, fileCss);
            }

            // The hidden state field is registered empty on each render, and LoadPostData reads it
            // back on the next postback.
            ScriptManager.RegisterHiddenField(this, this.ClientViewerStateKey, string.Empty);
            base.OnPreRender(e);
        }

        /// <summary>
        /// Render the HTML markup for the control to the specified output stream.
        /// </summary>
        /// <param name="writer">An HtmlTextWriter that receives the rendered content.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Without a request context, as in a designer, nothing is rendered inside the outer
            // div.
            if (HttpContext.Current == null)
                return;

            // The inner div repeats the control's width and height as HTML attributes.
            writer.AddAttribute(HtmlTextWriterAttribute.Width, this.Width.ToString());
            writer.AddAttribute(HtmlTextWriterAttribute.Height, this.Height.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // The noscript fallback image and the state script are emitted only when a document
            // identifier is set.
            if (!String.IsNullOrEmpty(DocumentIdentifier))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Noscript);

                string encodedURL;
                if (HttpContext.Current != null)
                {
                    // The fallback image points by default to a fixed handler name resolved
                    // against the request URL.
                    Uri resolvedUri = new Uri(HttpContext.Current.Request.Url, "ImageGear19.axd");
                    encodedURL = resolvedUri.AbsoluteUri;
                }
                else
                    encodedURL = this.ResolveUrl("ImageGear19.axd");

                // Same rule as in GetScriptDescriptors: a configured absolute http or https URL
                // that passes the other two checks replaces the default.
                if (!ImageHandlerUrl.StartsWith(StringDecoder.DecodeString(454671006), System.StringComparison.Ordinal) &&
                    ImageHandlerUrl.EndsWith(StringDecryptor.Decrypt(454670998), System.StringComparison.OrdinalIgnoreCase) &&
                    (ImageHandlerUrl.StartsWith(@"http://", System.StringComparison.OrdinalIgnoreCase) ||
                    ImageHandlerUrl.StartsWith(@"https://", System.StringComparison.OrdinalIgnoreCase)))
                {
                    encodedURL = ResolveUrl(ImageHandlerUrl);
                }

                // The fallback always asks for rotation 0, Original fit and no mirror, whatever
                // the view properties hold. For page 2 the query ends with
                // pageNumber=2&rotation=0&fitType=Original&mirror=false.
                writer.AddAttribute(HtmlTextWriterAttribute.Src, encodedURL + "?securedUrlClient=" + this.EncodedDocumentIdentifier + "&pageNumber=" + this.PageNumber.ToString(CultureInfo.InvariantCulture) + @"&rotation=0&fitType=Original&mirror=false");
                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                writer.RenderEndTag();
                writer.RenderEndTag();

                // The state script is registered during rendering, after the fallback markup is
                // written.
                if (HttpContext.Current != null)
                    RegisterViewerState();
            }

            writer.RenderEndTag();
            base.RenderContents(writer);
        }

        /// <summary>
        /// Registers the startup script that hands the viewer state to the client.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void RegisterViewerState()
        {
            // Builds script text that declares a variable named after a fresh GUID, holding the
            // client ID and state text, and then invokes it. Every piece comes from decoded
            // fragments joined around those values.
            string viewerState = LoadViewerState();

            Guid stateGuid = Guid.NewGuid(); //Unique Guid to eliminate collision of state scripts
            string stateKey = stateGuid.ToString(StringDecoder2.GetString(454671018));

            string stateObject = String.Concat(StringDecoder.DecodeString(454670993), this.ClientID, StringDecryptor.Decrypt(454671017), viewerState, StringDecoder.DecodeString(454670994));
            string declaration = String.Concat(StringDecryptor.Decrypt(454671018), stateKey, StringDecoder.DecodeString(454670995), stateObject, StringDecoder2.GetString(454671019), stateKey, StringDecryptor.Decrypt(454671019));
            string invocation = StringDecryptor.Decrypt(454671020) + stateKey + StringDecryptor.Decrypt(454671022);
            string script = declaration + StringDecoder.DecodeString(454670997) + invocation;

            // Using typeof(string) with a GUID-based key gives each call its own startup script
            // entry. The final true argument makes the ScriptManager wrap it in script tags.
            ScriptManager.RegisterStartupScript(this, typeof(string), @"imageGearClientState" + stateKey, script, true);
        }

        /// <summary>
        /// Builds the viewer state that is sent to the client.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private string LoadViewerState()
        {
            #region StateSerilization

            // The dictionary is rebuilt from the current properties, dropping posted entries,
            // because Add would throw on keys that are already present.
            if (ClientViewerState.Count != 0) ClientViewerState.Clear();

            ClientViewerState.Add("securedUrlClient", this.EncodedDocumentIdentifier);
            ClientViewerState.Add("pageNumber", this.PageNumber);
            ClientViewerState.Add("fitType", ImageFitType);
            // The state text is appended in a fixed order: encoded identifier, page, fit type as
            // an integer, optional rectangle, rotation as an integer, mirror flag, optional marks,
            // then a closing fragment. Decoded separators sit between the values.
            StringBuilder imageGearPageView = new StringBuilder();
            imageGearPageView.Append(StringDecoder2.GetString(454671020));
            imageGearPageView.Append(ClientViewerState["securedUrlClient"]);
            imageGearPageView.Append(StringDecryptor.Decrypt(454671023));
            imageGearPageView.Append(ClientViewerState["pageNumber"]);
            imageGearPageView.Append(StringDecoder.DecodeString(454670998));
            // The fit type is written as its underlying integer, not its name, so the client
            // receives a number.
            var fitType = (int)ClientViewerState["fitType"];
            imageGearPageView.Append(fitType.ToString(CultureInfo.InvariantCulture));

            if (DecimalViewRectangle != null &&
                (DecimalViewRectangle.Left != 0m || DecimalViewRectangle.Top != 0m ||
                DecimalViewRectangle.Right != 0m || DecimalViewRectangle.Bottom == 0m))
            {
                imageGearPageView.Append(StringDecoder.DecodeString(454670999));
                // Decimals are formatted with invariant culture, so 10.5 stays 10.5 even on a
                // server whose culture uses a comma.
                imageGearPageView.Append(DecimalViewRectangle.Left.ToString(CultureInfo.InvariantCulture));
                imageGearPageView.Append(StringDecoder.DecodeString(454671016));
                imageGearPageView.Append(DecimalViewRectangle.Top.ToString(CultureInfo.InvariantCulture));
                imageGearPageView.Append(StringDecoder.DecodeString(454671017));
                imageGearPageView.Append(DecimalViewRectangle.Right.ToString(CultureInfo.InvariantCulture));
                imageGearPageView.Append(StringDecoder.DecodeString(454671018));
                imageGearPageView.Append(DecimalViewRectangle.Bottom.ToString(CultureInfo.InvariantCulture));
                imageGearPageView.Append(StringDecoder.DecodeString(454671020));
            }

            // Rotation is added only after the rectangle, so the dictionary and the text keep the
            // same order of steps.
            ClientViewerState.Add("rotation", ViewRotationDegreesClockwise);
            imageGearPageView.Append(StringDecoder.DecodeString(454671021));
            var rotation = (int)ClientViewerState["rotation"];
            imageGearPageView.Append(rotation.ToString(CultureInfo.InvariantCulture));

            ClientViewerState.Add("mirror", ViewMirror);
            imageGearPageView.Append(StringDecoder.DecodeString(454671022));

            // A lowercase literal is used because bool.ToString would give True or False.
            if (ViewMirror)
                imageGearPageView.Append("true");
            else
                imageGearPageView.Append("false");

            // Both annotation modes read the stored marks for the current document and page. They
            // are encoded the same way LoadClientViewerState decodes posted marks, and the
            // connection is closed after the read.
            if (ArtEnableMode == ArtEnableOption.ReadOnly || ArtEnableMode == ArtEnableOption.ReadWrite)
            {
                imageGearPageView.Append(StringDecryptor.Decrypt(454671011));
                ArtConnection conn = new ArtConnection();
                string marks = conn.Read(DocumentIdentifier, PageNumber);
                imageGearPageView.Append(DocumentIdentifierEncoder.Encode(marks));
                conn.Close();
            }

            imageGearPageView.Append(StringDecoder2.GetString(454671023));

            #endregion
            // The result is used by RegisterViewerState as the state part of the startup script.
            return imageGearPageView.ToString();
        }

        #endregion

    }
}
