// STAND-IN: the image component that ImageGear.Web.ImageHandler loads by reflection from the
// path in the appSetting DrarivanImagePathReference. The real component is outside code that
// is not in this tree; this one renders page images with System.Drawing (PNG, JPEG, BMP, GIF,
// TIFF pages) for the handler's actions: attributes, full page, scale, scale and crop (region),
// thumbnail. Built into its own assembly, StandInImageComponent.dll, by web/run and .ci/run.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace ImageGear.Web.Stubs
{
    /// <summary>
    /// Renders the page the handler asks for into the response stream.
    /// </summary>
    public class StandInImageComponent : IImageComponent
    {
        private PegasusComponentData m_request = new ImageComponentData();

        public PegasusComponentData ImageDataRequest
        {
            get { return m_request; }
            set { m_request = value; }
        }

        public bool IsControlLicensed { get; set; }

        /// <summary>
        /// Renders the request; without a licence the page is rendered through
        /// <see cref="PerformUnlicensedTask"/>, which marks it.
        /// </summary>
        /// <returns>0 when an image or the attributes were written.</returns>
        public int PerformTask()
        {
            ImageComponentData data = m_request as ImageComponentData;
            if (data == null || data.ImageSourceStream == null)
                throw new InvalidOperationException("The request holds no image data.");
            if (!IsControlLicensed)
                return PerformUnlicensedTask(data);
            return Render(data, false);
        }

        /// <summary>
        /// Renders the request with an "UNLICENSED" band drawn across the page.
        /// </summary>
        public int PerformUnlicensedTask(ImageComponentData imageComponentData)
        {
            return Render(imageComponentData, true);
        }

        public void Shutdown()
        {
            m_request = null;
        }

        private static int Render(ImageComponentData data, bool mark)
        {
            data.ImageSourceStream.Seek(0, SeekOrigin.Begin);
            using (Image image = Image.FromStream(data.ImageSourceStream))
            {
                int pageCount = 1;
                FrameDimension pages = new FrameDimension(image.FrameDimensionsList[0]);
                if (pages.Guid == FrameDimension.Page.Guid)
                    pageCount = image.GetFrameCount(pages);
                if (data.PageIndex < 0 || data.PageIndex >= pageCount)
                    throw new ArgumentOutOfRangeException("PageIndex", data.PageIndex, "The document has " + pageCount + " page(s).");
                if (pageCount > 1)
                    image.SelectActiveFrame(pages, data.PageIndex);

                data.ImageDimensions = image.Size;
                data.ImageResolution = new SizeF(image.HorizontalResolution, image.VerticalResolution);
                data.ImageBitDepth = Image.GetPixelFormatSize(image.PixelFormat);

                if (data.Action == ImageAction.QueryAttribute || data.Action == ImageAction.DoNothing)
                {
                    string json = String.Format(CultureInfo.InvariantCulture,
                        "{{\"width\":{0},\"height\":{1},\"pageCount\":{2},\"bitDepth\":{3},\"xResolution\":{4},\"yResolution\":{5}}}",
                        image.Width, image.Height, pageCount, data.ImageBitDepth, image.HorizontalResolution, image.VerticalResolution);
                    SetContentType(data, "application/json");
                    byte[] bytes = Encoding.UTF8.GetBytes(json);
                    data.ImageDestinationStream.Write(bytes, 0, bytes.Length);
                    return 0;
                }

                Size size;
                Rectangle source;
                switch (data.Action)
                {
                    case ImageAction.Scale:
                        CheckScale(data.ImageScale);
                        size = new Size(Math.Max(1, (int)Math.Round(image.Width * data.ImageScale)), Math.Max(1, (int)Math.Round(image.Height * data.ImageScale)));
                        source = new Rectangle(0, 0, image.Width, image.Height);
                        break;
                    case ImageAction.ScaleCrop:
                        {
                            // The crop box is given in the scaled page's pixels.
                            CheckScale(data.ImageScale);
                            RectangleF box = data.ImageCropBox;
                            RectangleF scaledPage = new RectangleF(0, 0, (float)(image.Width * data.ImageScale), (float)(image.Height * data.ImageScale));
                            box.Intersect(scaledPage);
                            if (box.Width < 1 || box.Height < 1)
                                throw new ArgumentOutOfRangeException("ImageCropBox", "The region lies outside the page.");
                            size = new Size((int)Math.Round(box.Width), (int)Math.Round(box.Height));
                            source = Rectangle.Round(new RectangleF((float)(box.X / data.ImageScale), (float)(box.Y / data.ImageScale),
                                (float)(box.Width / data.ImageScale), (float)(box.Height / data.ImageScale)));
                            break;
                        }
                    case ImageAction.Thumbnail:
                        {
                            Size bounds = data.ImageThumbnail;
                            if (bounds.Width < 1 || bounds.Height < 1)
                                throw new ArgumentOutOfRangeException("ImageThumbnail", "The thumbnail size must be positive.");
                            double fit = Math.Min((double)bounds.Width / image.Width, (double)bounds.Height / image.Height);
                            size = new Size(Math.Max(1, (int)Math.Round(image.Width * fit)), Math.Max(1, (int)Math.Round(image.Height * fit)));
                            source = new Rectangle(0, 0, image.Width, image.Height);
                            break;
                        }
                    default:
                        size = image.Size;
                        source = new Rectangle(0, 0, image.Width, image.Height);
                        break;
                }

                using (Bitmap output = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(output))
                    {
                        g.Clear(Color.White);
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.DrawImage(image, new Rectangle(0, 0, size.Width, size.Height), source, GraphicsUnit.Pixel);
                        if (mark)
                            DrawUnlicensedMark(g, size);
                    }
                    Save(output, data);
                }
            }
            return 0;
        }

        private static void CheckScale(double scale)
        {
            if (!(scale > 0) || Double.IsInfinity(scale))
                throw new ArgumentOutOfRangeException("ImageScale", scale, "The scale must be positive.");
        }

        private static void DrawUnlicensedMark(Graphics g, Size size)
        {
            using (Pen pen = new Pen(Color.FromArgb(160, 255, 0, 0), Math.Max(1, Math.Min(size.Width, size.Height) / 40f)))
            {
                g.DrawLine(pen, 0, 0, size.Width, size.Height);
                g.DrawLine(pen, size.Width, 0, 0, size.Height);
            }
        }

        private static void Save(Bitmap output, ImageComponentData data)
        {
            bool png = data.IsPngOutput || String.Equals(data.ImageFormat, "image/png", StringComparison.OrdinalIgnoreCase);
            if (png)
            {
                SetContentType(data, "image/png");
                // PNG encoding needs a seekable stream; the response stream is not.
                using (MemoryStream buffer = new MemoryStream())
                {
                    output.Save(buffer, ImageFormat.Png);
                    buffer.WriteTo(data.ImageDestinationStream);
                }
                return;
            }

            SetContentType(data, "image/jpeg");
            ImageCodecInfo jpeg = null;
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
                if (codec.FormatID == ImageFormat.Jpeg.Guid)
                    jpeg = codec;
            using (EncoderParameters parameters = new EncoderParameters(1))
            using (MemoryStream buffer = new MemoryStream())
            {
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Math.Max(1, Math.Min(100, data.ImageQuality)));
                output.Save(buffer, jpeg, parameters);
                buffer.WriteTo(data.ImageDestinationStream);
            }
        }

        private static void SetContentType(ImageComponentData data, string contentType)
        {
            if (data.Context != null)
                data.Context.Response.ContentType = contentType;
        }
    }
}
