using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Security.Permissions;
using System.Drawing;
using ImageGear.Web.UI;
using Annotations.Marks;

namespace ImageGear.Web.UI
{
    /// <summary>
	/// The Image view control is used for viewing a single version of an IMG image or viewing a
    /// single page of a PDF, TIFF, multi-page FAX, or other multi image file using
    /// .NET costumer server controls.  The control is embedded as 
    /// an image through a server control derived from System.Web.UI.WebControls.Image.
    /// The server control outputs an IMG tag that uses the view image as it's image. To
	/// render a larger image than the ImageView width and height propeties, the thumbnail
	/// associated with the image being viewed has several \"a=h\" scaled thumbnails that
	/// can be used dependent on the size of the ImageView Width and Height properties.
	/// </summary>
    /// <seealso cref="ImageGear.Web.UI.PageView">PageView class</seealso>
    [Designer("ImageGear.Web.UI.ViewerDesigner,Imaging")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("This control is deprecated. Try and use PageView instead.")]
    [ToolboxItem(false)]
    public class ImageView : PageView, INamingContainer, IPostBackDataHandler
    {


        string _imageIdentifier;
        string _onImageOpening;
        int _imagePageIndex = 0;
        string _onImageOpenedEventArgs;
        string _onImageClosedEventArgs;

        /// <summary>
        /// Constructs a new ImageView.
        /// </summary>
        public ImageView()
            : base()
        {

        }

        /// <summary>
        /// Documentidentifier of the document in associated datasource for this viewer.  Identifier type is string. At design-time, this value can
        /// be used to bind this PageView to the data source.
        /// </summary>
        [Obsolete("This property is deprecated. This property has been replaced by Documentidentifier.")]
        [Description("This property is deprecated. It has been replaced by the DocumentIdentifier property.")]
        [Category("ImageView Properties (deprecated)")]
        [Browsable(true)]
        public string ImageIdentifier
        {
            // The value comes from DocumentIdentifier, not the private field, so setting
            // DocumentIdentifier directly changes this result.
            get { return DocumentIdentifier; }
            set
            {
                DocumentIdentifier = value;
                // The private copy only records the last value set through this wrapper. The
                // getter never reads it.
                _imageIdentifier = value;
            }
        }

        /// <summary>
        /// The page number of the displayed page of the document.  This value is updated when the current Web 
        /// page "pages" through a multi-page document.  The page number is zero based (the first page has
        /// a page number of 0).
        /// </summary>
        [Obsolete("This property has been deprecated. This property has been replaced by PageNumber.")]
        [Description("This property is deprecated. It has been replaced by the PageNumber property.")]
        [Category("ImageView Properties (deprecated)")]
        [Browsable(true)]
        [DefaultValue(0)]
        public int ImagePageIndex
        {
            // Zero based, like PageNumber: 0 is the first page.
            get { return PageNumber; }
            set
            {
                PageNumber = value;
                _imagePageIndex = value;
            }
        }

        /// <summary>
        /// The encoded form of the document identifier, or null when no document identifier is set.
        /// </summary>
        [Obsolete("This property has been deprecated. This property has been replaced by EncodedDocumentidentifier.")]
        [Description("This property is deprecated. It has been replaced by the EncodedDocumentIdentifier property.")]
        [Category("ImageView Properties (deprecated)")]
        [Browsable(true)]
        public string EncodedImageIdentifier
        {
            get
            {
                // A null or empty identifier yields null and is not passed to the encoder.
                if (String.IsNullOrEmpty(DocumentIdentifier))
                    return (null);
                return DocumentIdentifierEncoder.Encode(DocumentIdentifier);
            }
        }

        /// <summary>
        /// The JScript function called before the image is opened by a web-page. Use the JScript
        /// function's imgId property to identify which control this event is for.
        /// </summary>
        [Obsolete("This property has been deprecated. This property has been replaced OnPageOpening.")]
        [Description("This property is deprecated. It has been replaced by the OnPageOpening property.")]
        [Category("ImageView Client Events")]
        public string OnImageOpening
        {
            // Reads OnPageOpening, so handlers assigned through either property show up here.
            get { return OnPageOpening; }
            set
            {
                OnPageOpening = value;
                _onImageOpening = value;
            }
        }

        /// <summary>
        /// The JScript function called after a remote function has returned to the Web browser.
        /// The useful properties of e are "errorCode", "errorString", "imgId", and "path".
        /// </summary>
        [Obsolete("This property has been deprecated. This property has been replaced OnPageOpened.")]
        [Description("This property is deprecated. It has been replaced by the OnPageOpened property.")]
        [Category("ImageView Client Events")]
        public string OnImageOpened
        {
            // Reads OnPageOpened. The setter writes both the new property and a private copy.
            get { return OnPageOpened; }
            set
            {
                OnPageOpened = value;
                _onImageOpenedEventArgs = value;
            }
        }

        /// <summary>
        /// The JScript function called after an image is closed. Use the function's imgId property
        /// to identify which control this event is for. Note: Closing occurs when the control is
        /// visible and a new image is being opened. The first opening of an image is not preceeded
        /// by a closing.
        /// </summary>
        [Category("ImageView Client Events")]
        [Obsolete("This property has been deprecated. This property has been replaced by OnPageClosed.")]
        [Description("This property is deprecated. It has been replaced by the OnPageClosed property.")]
        public string OnImageClosed
        {
            // Reads OnPageClosed. The private copy is set but never read back by the getter.
            get { return OnPageClosed; }
            set
            {
                OnPageClosed = value;
                _onImageClosedEventArgs = value;
            }

        }
    }
}
