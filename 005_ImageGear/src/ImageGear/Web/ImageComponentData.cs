/*
 * Holds the settings for one image as plain read-write properties: crop box, dimensions, scale,
 * bit depth, resolution, format, compression, page, quality, PNG output, thumbnail size and
 * action. The constructor fills in defaults for a few of them.
 */
namespace ImageGear.Web
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Extends PegasusComponentData. Each property passes straight through to its private field
    /// with no validation, so any value, including a negative quality or page index, is stored as
    /// given.
    /// </summary>
    public class ImageComponentData : PegasusComponentData
    {
        private System.Drawing.RectangleF _CropArea;
        private System.Drawing.Size _imageDimensions;
        private double _scale;
        private Int32 _NumBitsPerPixel;
        private System.Drawing.SizeF _Resolution;
        private String _Format;
        private String _Compression;
        private Int32 _DisplayPage;
        private Int32 _ImageQuality;
        private Boolean _ConvertToPng;
        private System.Drawing.Size _ThumbnailSize;
        private ImageAction _Action;

        public ImageComponentData()
            : base()
        {
            // Fields that InitializeState does not set keep their type defaults: empty sizes and
            // rectangles, zero bit depth and page, and the zero value of ImageAction for Action.
            this.InitializeState();
        }

        public Boolean IsPngOutput
        {
            get
            {
                return _ConvertToPng;
            }
            set
            {
                _ConvertToPng = value;
            }
        }

        public System.Drawing.Size ImageThumbnail
        {
            get
            {
                return _ThumbnailSize;
            }
            set
            {
                _ThumbnailSize = value;
            }
        }

        public Int32 ImageQuality
        {
            get
            {
                return _ImageQuality;
            }
            set
            {
                _ImageQuality = value;
            }
        }

        /// <summary>
        /// Stored in _DisplayPage; nothing here checks it against the number of pages in an image.
        /// </summary>
        public Int32 PageIndex
        {
            get
            {
                return _DisplayPage;
            }
            set
            {
                _DisplayPage = value;
            }
        }

        public String ImageCompression
        {
            get
            {
                return _Compression;
            }
            set
            {
                _Compression = value;
            }
        }

        public String ImageFormat
        {
            get
            {
                return _Format;
            }
            set
            {
                _Format = value;
            }
        }

        public System.Drawing.SizeF ImageResolution
        {
            get
            {
                return _Resolution;
            }
            set
            {
                _Resolution = value;
            }
        }

        public Int32 ImageBitDepth
        {
            get
            {
                return _NumBitsPerPixel;
            }
            set
            {
                _NumBitsPerPixel = value;
            }
        }

        public ImageAction Action
        {
            get
            {
                return _Action;
            }
            set
            {
                _Action = value;
            }
        }

        public System.Drawing.RectangleF ImageCropBox
        {
            get
            {
                return _CropArea;
            }
            set
            {
                _CropArea = value;
            }
        }

        public System.Drawing.Size ImageDimensions
        {
            get
            {
                return _imageDimensions;
            }
            set
            {
                _imageDimensions = value;
            }
        }

        /// <summary>
        /// A plain double with no range check; the constructor sets it to 1.0.
        /// </summary>
        public double ImageScale
        {
            get
            {
                return _scale;
            }
            set
            {
                _scale = value;
            }
        }
        
        /// <summary>
        /// Called only from the constructor, so a value assigned through a property afterwards is
        /// never reset by it. Format and compression take their starting values from resource
        /// strings rather than literals here.
        /// </summary>
        private void InitializeState()
        {
            _scale = 1.0;
            _ImageQuality = 50;
            _Format = ResourceStrings.StringConstant_DataProviderAttribute_MIMETypeVal;
            _Compression = ResourceStrings.StringConstant_ImageCompression;
            _ConvertToPng = false;
        }
    }
}
