using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Annotations.Marks;

namespace ImageGear.Web.UI
{
    /// <summary>
    /// The ThumbnailView can be used to display a rubber stamp represenation of a document, optionaly with annotations.
    /// It can optionally send its selected thumbnails to a paired PageView control.
    /// </summary>
    /// <example>
    /// <para>ASPX page example:</para>
    /// <para>
    /// &lt;form id="form1" runat="server"&gt;
    ///     &lt;asp:scriptmanager id="manager" runat="server" /&gt;
    ///     &lt;igmp:ThumbnailView id=tv1 runat="server" ArtEnableMode="ReadWrite" DocumentIdentifier="Both.tiff" /&gt;
    ///     &nbsp;&nbsp;&nbsp;&nbsp;&lt;igmp:PageView id="pv1" runat="server" ArtEnableMode="ReadWrite" /&gt;
    ///     &lt;br /&gt;
    /// &lt;/form&gt;
    /// </para>
    /// <para>
    /// &lt;form id="form1" runat="server"&gt;   <br/>
    ///     &lt;asp:scriptmanager id="manager" runat="server" />  <br/>
    ///     &lt;igmp:thumbnailview id="ThumbnailView1" runat="server" Width="140px" Height="110px" ArtEnableMode="ReadWrite" DocumentIdentifier="Both.tif" />   <br/>
    /// &nbsp;&nbsp; &nbsp;&nbsp;&lt;igmp:PageView id="pv1" runat="server" ArtEnableMode="ReadWrite" />   <br/>
    /// &lt;/form&gt;
    /// </para>
    /// </example>
    [System.Drawing.ToolboxBitmap(typeof(ThumbnailView), "ThumbnailView.ico")]
    [System.ComponentModel.Designer("ImageGear.Web.UI.ViewerDesigner,Imaging")]
    [System.Web.UI.ToolboxData("<{0}:ThumbnailView runat=server Width=\"140px\" Height=\"110px\" ></{0}:ThumbnailView>")]
    public class ThumbnailView : ScriptControl,
        INamingContainer,
        IPostBackDataHandler
    {
        /// <summary>
        /// Used by page designers to specify the image file path or database field value.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ThumbnailView Properties")]
        [System.ComponentModel.Description(@"This property refers to the image file path or database field value.")]
        public string DocumentIdentifier
        {
            get { return this.documentIdentifier; }
            set { this.documentIdentifier = value; }
        }


        /// <summary>
        /// This property is deprecated. Use DocumentIdentifier instead. It refers to the image file path or database field value.
        /// </summary>
        /// <remarks>
        /// This property is deprecated. Use DocumentIdentifier instead. It refers to the image file path or database field value.
        /// </remarks>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ThumbnailView Properties (deprecated)")]
        [System.ComponentModel.Description("This property is deprecated. It has been replaced by the DocumentIdentifier property.")]
        [Obsolete("This property is deprecated. Use DocumentIdentifier instead. It refers to the image file path or database field value.", false)]
        public string ImageIdentifier
        {
            get { return this.DocumentIdentifier; }
            set
            {
                DocumentIdentifier = value;
                this.imageIdentifier = value;
            }
        }

        /// <summary>
        /// A Client properties alias for the DocumentIdenifier property.
        /// </summary>
        [Browsable(false)]
        [System.ComponentModel.Category("ThumbnailView Properties (deprecated)")]
        [System.ComponentModel.Description("This property is deprecated. It has been replaced by the EncodedDocumentIdentifier property.")]
        [Obsolete("This property is deprecated. Use EncodedDocumentIdentifier instead. It refers to the image file path or database field value.", false)]
        public string EncodedImageIdentifier
        {
            get
            {
                if (string.IsNullOrEmpty(this.DocumentIdentifier))
                {
                    return null;
                }

                return DocumentIdentifierEncoder.Encode(this.DocumentIdentifier);
            }
        }

        /// <summary>
        /// A Client properties alias for the DocumentIdenifier property.
        /// </summary>
        [Browsable(true)]
        [System.ComponentModel.Category("ThumbnailView Properties")]
        [System.ComponentModel.Description("A read only encoded DocumentIdentifier value.")]
        public string EncodedDocumentIdentifier
        {
            get
            {
                if (string.IsNullOrEmpty(this.DocumentIdentifier))
                {
                    return null;
                }

                return DocumentIdentifierEncoder.Encode(this.DocumentIdentifier);
            }
        }

        /// <summary>
        /// Used by page designers to specify the page number of a multipage document to be displayed. A single page document has a value zero(0).
        /// </summary>
        /// <remarks>
        /// The default value is zero.
        /// </remarks>
        [DefaultValue(0)]
        [Browsable(true)]
        [Category("ThumbnailView Properties")]
        [Description("The page number of a multipage document to be displayed. A single page document has a value zero(0).")]
        public int PageNumber
        {
            get { return this.pageNumber; }
            set { this.pageNumber = value; }
        }

        /// <summary>
        /// This property is deprecated. It has been replaced by the PageNumber property.
        /// </summary>
        /// <remarks>
        /// This property is deprecated. It has been replaced by the PageNumber property.
        /// </remarks>
        [DefaultValue(0)]
        [Browsable(true)]
        [Category("ThumbnailView Properties (deprecated)")]
        [Description("This property is deprecated. It has been replaced by the PageNumber property.")]
        [Obsolete("This property is deprecated. It has been replaced by the PageNumber property.", false)]
        public int ImagePageIndex
        {
            get { return this.PageNumber; }
            set { this.PageNumber = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this thumbnail is required to be displayed in the asosciated PageView window.
        /// </summary>
        [DefaultValue(false)]
        [Browsable(true)]
        [Category("ThumbnailView Properties")]
        [Description(" Gets or sets a value indicating whether this thumbnail is required to be displayed in the asosciated PageView window.")]
        public bool Selected
        {
            get { return this.selected; }
            set { this.selected = value; }
        }

        /// <summary>
        /// Used to specify a fully qualified URL(absolute URL) to the ImageHandler. A relative URL is not acceptable.
        /// </summary>
        [DefaultValue("")]
        [Browsable(true)]
        [Category("ThumbnailView Properties")]
        [Description("A fully qualified URL(absolute URL) to the ImageHandler. A relative URL is not acceptable.")]
        public string ImageHandlerUrl
        {
            get { return this.imageHandlerUrl; }
            set { this.imageHandlerUrl = value; }
        }

        /// <summary>
        /// PageView control ID where the thumbnail image when selected will be displayed.
        /// </summary>
        [DefaultValue("")]
        [Browsable(true)]
        [Category("ThumbnailView Properties")]
        [Description("PageView control ID where the thumbnail image when selected will be displayed.")]
        public string PageViewID
        {
            get { return this.pageViewID; }
            set { this.pageViewID = value; }
        }

        /// <summary>
        /// This property is deprecated. It has been replaced by the PageViewID property.
        /// </summary>
        /// <remarks>
        /// This property is deprecated. It has been replaced by the PageViewID property.
        /// </remarks>
        [DefaultValue("")]
        [Browsable(true)]
        [Category("ThumbnailView Properties (deprecated)")]
        [Description("This property is deprecated. It has been replaced by the PageViewID property.")]
        [Obsolete("This property is deprecated. It has been replaced by the PageViewID property.", false)]
        public string ImageViewID
        {
            get { return this.PageViewID; }
            set { this.PageViewID = value; }
        }

        /// <summary>
        /// Gets or sets the annotation permissions for this ThumbnailView control.
        /// </summary>
        /// <remarks>
        /// The default value is ReadWrite.
        /// </remarks>
        [DefaultValue(ArtEnableOption.ReadWrite)]
        [Browsable(true)]
        [Category("ThumbnailView Properties")]
        [Description("An enumeration value representing options for displaying and/or saving annotations.")]
        public ArtEnableOption ArtEnableMode
        {
            get { return this.artEnableMode; }
            set { this.artEnableMode = value; }
        }

        #region Client Events.

        /// <summary>
        /// A user defined Javascript event handler to receive a call to the propertyChanged event.
        /// This event is fired when a client side property is updated.
        /// </summary>
        [Category("ThumbnailView Client Events")]
        [Description("A user defined Javascript event handler to receive a call to the propertyChanged event.")]
        public string OnPropertyChanged
        {
            get { return this.onPropertyChanged; }
            set { this.onPropertyChanged = value; }
        }

        /// <summary>
        /// This Client Event has been deprecated. Use OnPageOpening instead. A user defined Javascript event handler
        /// to receive a call to the client imageOpening event.
        /// This event occurs before the image is opened and can be canceled.
        /// </summary>
        /// <remarks>
        /// This Client Event has been deprecated. Use OnPageOpening instead. A user defined Javascript event handler
        /// to receive a call to the client imageOpening event.
        /// </remarks>
        [Category("ThumbnailView Client Events (deprecated)")]
        [Obsolete("This Client Event is deprecated. It has been replaced by the OnPageOpening Client Event.", false)]
        [Description("This Client Event has been deprecated. Use OnPageOpening instead. A user defined Javascript event handler to receive a call to the client imageOpening event.")]
        public string OnImageOpening
        {
            get { return this.OnPageOpening; }
            set { this.OnPageOpening = value; }
        }

        /// <summary>
        /// This Client Event has been deprecated. Use OnPageOpened instead. A user defined Javascript event handler
        /// to receive a call to the client imageOpened event.
        /// This event occurs after the image has been opened and provides an image property to access the opened image information.
        /// </summary>
        /// <remarks>
        /// This Client Event has been deprecated. Use OnPageOpened instead. A user defined Javascript event handler
        /// to receive a call to the client imageOpened event.
        /// </remarks>
        [Category("ThumbnailView Client Events (deprecated)")]
        [Obsolete("This Client Event is deprecated. It has been replaced by the OnPageOpened client event.", false)]
        [Description("This Client Event has been deprecated. Use OnPageOpened instead. A user defined Javascript event handler to receive a call to the client imageOpened event.")]
        public string OnImageOpened
        {
            get { return this.OnPageOpened; }
            set { this.OnPageOpened = value; }
        }

        /// <summary>
        /// This Client Event has been deprecated. Use OnPageClosed instead. A user defined Javascript event handler
        /// to receive a call to the client imageClosed event.
        /// </summary>
        /// <remarks>
        /// This Client Event has been deprecated. Use OnPageClosed instead. A user defined Javascript event handler
        /// to receive a call to the client imageClosed event.
        /// </remarks>
        [Category("ThumbnailView Client Events (deprecated)")]
        [Obsolete("This Client Event is deprecated. It has been replaced by the OnPageClosed client event.", false)]
        [Description("This Client Event has been deprecated. Use OnPageClosed instead. A user defined Javascript event handler to receive a call to the client imageClosed event.")]
        public string OnImageClosed
        {
            get { return this.OnPageClosed; }
            set { this.OnPageClosed = value; }
        }

        /// <summary>
        /// A user defined Javascript event handler
        /// to receive a call to the Client pageOpening Event.
        /// This event is fired when a document is about to be opened in a PageView window.
        /// </summary>
        [Category("ThumbnailView Client Events")]
        [Description("A user defined Javascript event handler to receive a call to the Client pageOpening Event.")]
        public string OnPageOpening
        {
            get { return this.onPageOpening; }
            set { this.onPageOpening = value; }
        }

        /// <summary>
        /// A user defined Javascript event handler
        /// to receive a call to the Client pageOpened Event.
        /// This event occurs after the image has been opened and provides an image property to access the opened image information.
        /// </summary>
        [Category("ThumbnailView Client Events")]
        [Description("A user defined Javascript event handler to receive a call to the Client pageOpened Event.")]
        public string OnPageOpened
        {
            get { return this.onPageOpened; }
            set { this.onPageOpened = value; }
        }

        /// <summary>
        /// A user defined Javascript event handler
        /// to receive a call to the Client pageClosed Event.
        /// This Client event occurs after the image has been cleared from the display.
        /// </summary>
        [Category("ThumbnailView Client Events")]
        [Description("A user defined Javascript event handler to receive a call to the Client pageClosed Event.")]
        public string OnPageClosed
        {
            get { return this.onPageClosed; }
            set { this.onPageClosed = value; }
        }

        /// <summary>
        /// A user defined Javascript event handler
        /// to receive a call to the Client mouseDown Event.
        /// This Client event occurs when the user clicks the left mouse button on the thumbnail image and
        /// provides a Location struct property defining the clicking mouse position.
        /// </summary>
        [Category("ThumbnailView Client Events")]
        [Description("A user defined Javascript event handler to receive a call to the Client mouseDown Event.")]
        public string OnMouseDown
        {
            get { return this.onMouseDown; }
            set { this.onMouseDown = value; }
        }

        /// <summary>
        /// A user defined Javascript event handler
        /// to receive a call to the Client mouseUp Event.
        /// This Client event occurs when the user depresses the left mouse button on the thumbnail image and
        /// provides a Location struct property defining the clicking mouse position.
        /// </summary>
        [Category("ThumbnailView Client Events")]
        [Description("A user defined Javascript event handler to receive a call to the Client mouseUp Event.")]
        public string OnMouseUp
        {
            get { return this.onMouseUp; }
            set { this.onMouseUp = value; }
        }

        /// <summary>
        /// A user defined Javascript event handler
        /// to receive a call to the Client mouseMove Event.
        /// This Client event occurs when the user moves the thumbnail image and
        /// provides a Location struct property defining the current position.
        /// </summary>
        [Category("ThumbnailView Client Events")]
        [Description("A user defined Javascript event handler to receive a call to the Client mouseMove Event.")]
        public string OnMouseMove
        {
            get { return this.onMouseMove; }
            set { this.onMouseMove = value; }
        }

        #endregion

        /// <summary>
        /// Gets or sets a value indicating that client side errors will be returned rather than handled by the browser's error handler.
        /// </summary>
        [Category("Clientside Error logging Properties")]
        [DefaultValue(false)]
        [Browsable(true)]
        [Description("Gets or sets a value indicating whether client side error logging is enabled.")]
        public bool ClientDebug
        {
            get { return this.clientDebug; }
            set { this.clientDebug = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating the amount of information to return from the client side.
        /// </summary>
        [Category("Clientside Error logging Properties")]
        [DefaultValue(ClientDebugErrorLevel.Production)]
        [Description("An enumeration value representing the amount of information the Client PageView control will log.")]
        [Browsable(true)]
        public ClientDebugErrorLevel ClientDebugErrorLevel
        {
            get
            {
                return this.clientDebugErrorLevel;
            }
            set
            {
                if (value == ClientDebugErrorLevel.Production || value == ClientDebugErrorLevel.Detailed || value == ClientDebugErrorLevel.Development)
                {
                    this.clientDebugErrorLevel = value;
                    return;
                }

                throw new ArgumentOutOfRangeException("value", "The value is not a valid ClientDebugErrorLevel value.");
            }
        }

        private Dictionary<string, object> clientViewerState = null;

        /// <summary>
        /// Gets the client-side state.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected Dictionary<string, object> ClientViewerState
        {
            get
            {
                if (this.clientViewerState == null)
                {
                    this.clientViewerState = new Dictionary<string, object>();
                }
                return this.clientViewerState;
            }
        }

        /// <summary>
        /// Gets the HtmlTextWriterTag value that corresponds to this Web server control.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }
        /// <summary>
        /// A key used to access the state dictionary. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected string ClientViewerStateKey
        {
            get
            {
                return this.ClientID + "_state";
            }
        }

        /// <summary>
        /// When implemented by a class, enables a server control to process an event raised when a form is posted to the server.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void RaisePostDataChangedEvent()
        {
        }

        /// <summary>
        ///  Processes the posted client state of this ThumbnailView control.
        ///  The return value reports whether the posted value has changed and is used to drive the PostDataChanged event.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            if (string.IsNullOrEmpty(postCollection[ClientViewerStateKey]) == false)
            {
                LoadClientViewerState(postCollection[ClientViewerStateKey]);
            }

            var previous = this.postedState;
            var current = postCollection[postDataKey + "_state"];

            if (previous == null || !previous.Equals(current))
            {
                this.postedState = current;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the parameter string that describes the displayed document page and, when enabled, its annotations.
        /// </summary>
        /// <returns>The parameter string passed to the client control.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal string BuildStateMarkup()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("extra=");
            sb.Append(EncodedDocumentIdentifier);
            sb.Append("&page=");
            sb.Append(this.PageNumber.ToString(CultureInfo.InvariantCulture));
            if (this.ArtEnableMode == ArtEnableOption.ReadOnly || this.ArtEnableMode == ArtEnableOption.ReadWrite)
            {
                sb.Append("&art=");
                ArtConnection artConnection = new ArtConnection();
                string readString = artConnection.Read(this.DocumentIdentifier, this.PageNumber);
                string encodedString = DocumentIdentifierEncoder.Encode(readString);
                sb.Append(encodedString);
                artConnection.Close();
            }
            sb.Append("&art=");
            return sb.ToString();
        }

        /// <summary>
        /// Raises the Init event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Page.RegisterRequiresPostBack(this);
        }

        /// <summary>
        /// Raises the PreRender event and registers the hidden field that carries the client state.
        /// </summary>
        /// <param name="e">An EventArgs containing the event data.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void OnPreRender(System.EventArgs e)
        {
            if (HttpContext.Current != null)
            {
                HtmlLink css = new HtmlLink();
                css.ID = "thumbnailview_css";
                css.Href = this.Page.ClientScript.GetWebResourceUrl(GetType(), "ImageGear.Web.UI.ThumbnailView.css");
                css.Attributes.Add("rel", "stylesheet");
                css.Attributes.Add("type", "text/css");
                bool registered = false;
                foreach(System.Web.UI.Control control in this.Page.Header.Controls)
                {
                    if(control.ID == css.ID)
                    {
                        registered = true;
                        break;
                    }
                }
                if(!registered)
                {
                    this.Page.Header.Controls.AddAt(0, css);
                }
            }

            ScriptManager.RegisterHiddenField(this, ClientViewerStateKey, string.Empty);
            base.OnPreRender(e);
        }

        #region From ISupportsScript

        /// <summary>
        /// Gets a collection of ScriptDescriptor objects that represent ScriptControlDescriptor and ScriptComponentDescriptor objects.
        /// The collection is written to the server control.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override IEnumerable<ScriptDescriptor> GetScriptDescriptors()
        {
            System.Web.UI.ScriptControlDescriptor descriptor = new System.Web.UI.ScriptControlDescriptor("ImageGear.Web.UI.ThumbnailView", this.ClientID);
            
            descriptor.AddProperty("clientViewerStateKey", ClientViewerStateKey);
            descriptor.AddProperty("selected", this.Selected);

            if (this.ArtEnableMode == ArtEnableOption.ReadWrite)
            {
                descriptor.AddProperty("artEnableMode", true);
            }
            else
            {
                descriptor.AddProperty("artEnableMode", false);
            }
            if (!string.IsNullOrEmpty(this.OnPropertyChanged))
            {
                descriptor.AddEvent("onPropertyChanged", this.OnPropertyChanged);
            }
            if (!string.IsNullOrEmpty(this.OnPageOpening))
            {
                descriptor.AddEvent("onPageOpening", this.OnPageOpening);
            }
            if (!string.IsNullOrEmpty(this.OnPageOpened))
            {
                descriptor.AddEvent("onPageOpened", this.OnPageOpened);
            }
            if (!string.IsNullOrEmpty(this.OnPageClosed))
            {
                descriptor.AddEvent("onPageClosed", this.OnPageClosed);
            }
            if (!string.IsNullOrEmpty(this.OnMouseDown))
            {
                descriptor.AddEvent("onMouseDown", this.OnMouseDown);
            }
            if (!string.IsNullOrEmpty(this.OnMouseUp))
            {
                descriptor.AddEvent("onMouseUp", this.OnMouseUp);
            }
            if(!string.IsNullOrEmpty(this.OnMouseMove))
            {
                descriptor.AddEvent("onMouseMove", this.OnMouseMove);
            }

            Uri absoluteurl = new Uri(HttpContext.Current.Request.Url, "Image.png");
            string url = absoluteurl.AbsoluteUri;
            if (ImageHandlerUrl.EndsWith("ImageHandler", StringComparison.OrdinalIgnoreCase)
                && (ImageHandlerUrl.StartsWith("~/", StringComparison.OrdinalIgnoreCase) || ImageHandlerUrl.StartsWith("ImageHandler", StringComparison.OrdinalIgnoreCase)
                || ImageHandlerUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || ImageHandlerUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
            {
                url = this.ResolveUrl(ImageHandlerUrl);
            }
            descriptor.AddProperty("imageHandlerUrl", url);
            descriptor.AddProperty("pageViewID", this.PageViewID);
            descriptor.AddProperty("debug", this.ClientDebug);
            descriptor.AddProperty("debugLevel", this.ClientDebugErrorLevel);
            return new ScriptDescriptor[] { descriptor };
        }

        /// <summary>
        /// Gets an enumeration object for javascript files used by the server control.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override IEnumerable<ScriptReference> GetScriptReferences()
        {
            string scriptname = System.IO.Path.GetFileName("ThumbnailView.js");
            yield return new ScriptReference("ImageGear.Web.UI." + scriptname, this.GetType().Assembly.FullName);
            scriptname = System.IO.Path.GetFileName("ScriptResource.js");
            yield return new ScriptReference("ImageGear.Web.UI." + scriptname, this.GetType().Assembly.FullName);
        }

        #endregion
        
        /// <summary>
        /// Loads a stringified JSON object into a Dictionary collection variable.
        /// </summary>
        /// <param name="fieldsValue">
        /// A a passed string from client javascript for deserialization into a Dictionary<string, object> Collection Class variable.
        /// </param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected void LoadClientViewerState(string fieldsValue)
        {
            Dictionary<string, object> fields = null;

            //// Unserialize using the JavaScriptSerializer
            JavaScriptSerializer s = new JavaScriptSerializer();
            fields = s.DeserializeObject(fieldsValue) as Dictionary<string, object>;

            if (fields.ContainsKey("documentIdentifier"))
            {
                this.DocumentIdentifier = DocumentIdentifierEncoder.Decode(fields["documentIdentifier"] as string);
            }
            if (fields.ContainsKey("pageNumber"))
            {
                this.PageNumber = (int)fields["pageNumber"];
            }
            if (fields.ContainsKey("selected"))
            {
                this.Selected = (bool)fields["selected"];
            }
            if (fields.ContainsKey("outputParameters"))
            {
                this.outputParameters = DocumentIdentifierEncoder.Decode(fields["outputParameters"].ToString());
                if (this.ArtEnableMode == ArtEnableOption.ReadWrite)
                {
                    ArtConnection artConnection = new ArtConnection();
                    artConnection.Write(this.DocumentIdentifier, this.PageNumber, this.outputParameters);
                    artConnection.Close();
                }
            }
        }
        /// <summary>
        /// Writes the content of a server control's tags.
        /// </summary>
        /// <remarks>
        /// This method renders the img tags.
        /// </remarks>
        /// <param name="writer">The stream, an HtmlTextWriter, to which content is rendered.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (System.Web.HttpContext.Current == null)
            {
                return;
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Width, this.Width.ToString());
            writer.AddAttribute(HtmlTextWriterAttribute.Height, this.Height.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            if (!string.IsNullOrEmpty(this.DocumentIdentifier))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Noscript);
                Uri absoluteurl = new Uri(HttpContext.Current.Request.Url, "Image.png");
                string src = absoluteurl.AbsoluteUri;
                if (this.ImageHandlerUrl.EndsWith("ImageHandler", StringComparison.OrdinalIgnoreCase)
                    && (this.ImageHandlerUrl.StartsWith("~/", StringComparison.OrdinalIgnoreCase) || this.ImageHandlerUrl.StartsWith("ImageHandler", StringComparison.OrdinalIgnoreCase)
                    || this.ImageHandlerUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || this.ImageHandlerUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
                {
                    src = this.ResolveUrl(this.ImageHandlerUrl);
                }
                writer.AddAttribute(HtmlTextWriterAttribute.Src, src + "?extra=" + this.EncodedDocumentIdentifier + "&page=" + this.PageNumber.ToString(CultureInfo.InvariantCulture) + "&annotations=");
                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                writer.RenderEndTag();
                writer.RenderEndTag();
                this.ArtRegisterStartupScript();
            }
            writer.RenderEndTag();
            base.RenderContents(writer);
        }

        #region Private Members
        private string documentIdentifier = null;
        private ArtEnableOption artEnableMode = ArtEnableOption.ReadWrite;
        private ClientDebugErrorLevel clientDebugErrorLevel = ClientDebugErrorLevel.Production;
        private string outputParameters;
        private string postedState;
        private string onPropertyChanged = string.Empty;
        private string onPageOpening = string.Empty;
        private string onPageOpened = string.Empty;
        private string onPageClosed = string.Empty;
        private string onMouseDown = string.Empty;
        private string onMouseUp = string.Empty;
        private string onMouseMove = string.Empty;
        private int pageNumber = 0;
        private bool selected = false;
        private string imageHandlerUrl = string.Empty;
        private string pageViewID = string.Empty;
        private bool clientDebug = false;
        private string imageIdentifier = null;

        /// <summary>
        /// Registers the startup script that creates and initializes the client control.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void ArtRegisterStartupScript()
        {
            string parms = BuildStateMarkup();
            System.Guid newguid = Guid.NewGuid();
            string thisguid = newguid.ToString("N");
            string html = "new ImageGear.Web.JSObject('" + this.ClientID + "', '" + parms + "')";
            string script = "var ViewerControl_" + thisguid + " = " + html + "; ViewerControl_" + thisguid + ".openImageTime = 500;";
            string timer = "setTimeout(\"ViewerControl_" + thisguid + ".initializeClient()\", 500);";
            script = script + " " + timer;
            ScriptManager.RegisterStartupScript(this, typeof(string), "Register script_" + thisguid, script, true);
        }

        #endregion
    }
}
