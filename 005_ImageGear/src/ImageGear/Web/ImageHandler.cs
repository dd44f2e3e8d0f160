/*
 * Serves page images over HTTP. ProcessRequest reads the document identifier and page index from
 * the query string, fetches the source stream from the configured image data provider, and hands
 * the stream to ProcessImage. ProcessImage turns the action parameters into an ImageComponentData
 * request. It then acquires a worker from the shared WorkerPool through CreateProcessor, and the
 * worker writes the result straight into the response output stream. The pool is set up once under
 * a static lock, and the component choice for non-PDF sources is read from configuration once and
 * cached in static fields shared by all requests.
 */
using System;
using System.Diagnostics;
using System.Configuration;
using System.Web;
using System.Web.Configuration;
using System.Globalization;
using System.IO;
using ImageGear.Web.DataProviders;
using System.Drawing;
using System.Threading;
using Annotations.Marks;
using App.Layout;
using App.DocumentStorage;

namespace ImageGear.Web
{
    /// <summary>
    /// Serves images of document pages.
    /// </summary>
    public class ImageHandler : IHttpHandler
    {
        #region IHttpHandler Members

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request, so all shared state
        /// lives in the static fields below.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// Process an image request
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            Logger logger = Logger.GetInstance();
            string identifier;
            bool requestAborted = false;

            try
            {
                int sleeptime;
                // The delay applies only when debugging is enabled in configuration and the value
                // parses as a non-negative number of milliseconds; for example,
                // image_handler_sleep=500 pauses for half a second.
                if(context.IsDebuggingEnabled && Int32.TryParse(context.Request.QueryString["image_handler_sleep"], out sleeptime) && sleeptime >= 0)
                    System.Threading.Thread.Sleep(sleeptime);

                // "imi" takes precedence, and "i" is read only when "imi" is missing or empty; the
                // decoded value is what the provider and the log see.
                string docIdentifier = context.Request.QueryString["imi"];
                if (String.IsNullOrEmpty(docIdentifier))
                    docIdentifier = context.Request.QueryString["i"];
                 identifier = DocumentIdentifierEncoder.Decode(docIdentifier);

                string pageIndexString = context.Request.QueryString["pagenum"];
                if (String.IsNullOrEmpty(pageIndexString))
                    pageIndexString = context.Request.QueryString["p"];
                int pageIndex;
                // A missing or non-numeric page value falls back to index 0 instead of failing the
                // request.
                if (!Int32.TryParse(pageIndexString, out pageIndex))
                    pageIndex = 0;

                if (logger != null && logger.IsEnabled(SourceLevels.Information))
                {
                    logger.TraceInformation(String.Format(CultureInfo.InvariantCulture, "Processing Request imgid:{0} pagenum:{1}", identifier, pageIndex));
                }

                // Until the stream passes its checks, any exception is answered with 404, because
                // the image could not be located or opened. After the checks the flag is cleared,
                // so later failures become 500.
                requestAborted = true;
                // Select the session
                using (Stream providerStream = ImageDataProviderManager.Provider.GetImage(identifier))
                {
                    // Null means the provider has no image for this identifier.
                    if (providerStream == null)
                    {
                        string message = String.Format(CultureInfo.InvariantCulture, "Request could not be processed because image {0} was not found.",identifier);
                        // The identifier comes from the query string and is echoed into the body,
                        // so the message is HTML-encoded first.
                        context.Response.Write(context.Server.HtmlEncode(message));
                        context.Response.StatusCode = 404;
                        return;
                    }
                    // A stream that cannot be read or has zero length is also treated as not
                    // found.
                    if (!providerStream.CanRead || providerStream.Length < 1)
                    {
                        string message = String.Format(CultureInfo.InvariantCulture, "Request could not be processed because image {0} could not be read.", identifier);
                        context.Response.Write(context.Server.HtmlEncode(message));
                        context.Response.StatusCode = 404;
                        return;
                    }

                    requestAborted = false;
                    // Sources that match the header signature go straight to DrarivanImage. All
                    // other sources use ImageComponent, which ProcessImage resolves through
                    // DetectComponent.
                    if (IsPdf(providerStream))
                    {
                        ProcessImage(context, providerStream, null, ComponentControl.DrarivanImage, pageIndex);
                    }
                    else
                        ProcessImage(context, providerStream, null, ComponentControl.ImageComponent, pageIndex);
                }
            }
            catch (Exception ex)
            {
                int debugLevelErr = -1;
                string errmessage = String.Format(CultureInfo.InvariantCulture, "ImageHandler.ProcessRequest request exception - '{0}'", ex.Message);
                logger.TraceError(debugLevelErr, errmessage);
                if (ex.InnerException != null && !String.IsNullOrEmpty(ex.InnerException.Message))
                {
                    errmessage = String.Format(CultureInfo.InvariantCulture, "    Inner-Exception: '{0}'", ex.InnerException.Message);
                    logger.TraceError(debugLevelErr, errmessage);
                }

                // Some exceptions reach this point after the stream checks, including the 400
                // HttpExceptions thrown while ProcessImage parses action parameters. These arrive
                // with requestAborted false and are recorded as a 500 error on the context.
                if (!requestAborted)
                {
                    HttpException http500 = new HttpException(500, "ImageHandler.ProcessRequest request exception - " + ex.Message, ex);
                    context.AddError(http500);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
            }
        }

        #endregion

        /// <summary>
        /// Counter passed to AcquireWorker and incremented on every CreateProcessor call.
        /// </summary>
        private static long s_componentThreadId;
        /// <summary>
        /// Stays null until the first CreateProcessor call sets up the pool.
        /// </summary>
        private static WorkerPool s_componentManager = null;
        private static Object s_lock = new Object();
        /// <summary>
        /// Unknown means DetectComponent has not read configuration yet.
        /// </summary>
        private static ComponentControl s_useThisComponent = ComponentControl.Unknown;

        /// <summary>
        /// Sets up the shared WorkerPool with double-checked locking, so only the first caller
        /// reads configuration; every caller then acquires a worker for the requested component
        /// type.
        /// </summary>
        internal static ComponentWorker CreateProcessor(ComponentControl componentControl)
        {
            if (s_componentManager == null)
            {
                lock (s_lock)
                {
                    try
                    {
                        if (s_componentManager == null)
                        {
                            s_componentThreadId = 0;
                            s_componentManager = WorkerPool.GetInstance();
                            // Optional setting; when it is absent or empty, SetSlotSize is not
                            // called and the pool keeps its own slot size.
                            string componentNumberString = ConfigurationManager.AppSettings["OutstandingComponentsPerComponentType"];
                            if (componentNumberString != null && componentNumberString.Length > 0)
                            {
                                int componentCount;
                                if (Int32.TryParse(componentNumberString, out componentCount))
                                {
                                    // Values below one are raised to one, so "0" and "-3" both
                                    // give a slot size of 1. A non-numeric value skips SetSlotSize
                                    // entirely.
                                    if (componentCount < 1)
                                        componentCount = 1;   // minimum number of Pegasus components per type
                                    WorkerPool.SetSlotSize(componentCount);
                                }

                                Logger logger = WorkerPool.GetLogger();
                                if (logger != null)
                                {
                                    string message = String.Format(CultureInfo.InvariantCulture, "Creating a maximum {0} simultaneous image request-handlers per type of component.", componentCount);
                                    logger.TraceInformation(message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Initialisation errors are logged and swallowed, and execution still
                        // falls through to AcquireWorker.
                        Logger logger = WorkerPool.GetLogger();
                        if (logger != null)
                        {
                            string errmessage = String.Format(CultureInfo.InvariantCulture, "ImageHandler component initialization exception - '{0}'", ex.Message);
                            logger.TraceError(-1, errmessage);
                        }
                    }
                }
            }
            // The counter is read and then incremented, so successive calls pass 0, 1, 2 and so
            // on.
            return WorkerPool.AcquireWorker(componentControl, s_componentThreadId++);
        }

        internal static bool IsPdf(Stream stream)
        {
            byte[] aHeader = new byte[4];
            // The stream is rewound before the header is read and again afterwards, so the imaging
            // component receives it at the start. The stream must therefore be seekable.
            stream.Seek(0, SeekOrigin.Begin);
            stream.Read(aHeader, 0, 4);
            stream.Seek(0, SeekOrigin.Begin);

            // Compares the first four bytes with a fixed signature. A stream shorter than four
            // bytes leaves zeros in the unread positions, so the check fails.
            if (aHeader[0] == 0x25 && aHeader[1] == 0x50 && aHeader[2] == 0x44 && aHeader[3] == 0x46)
                return true;
            return false;
        }

        internal static ComponentControl DetectComponent()
        {
            // The result is cached in a static field, so later changes to the setting are not
            // picked up while the process runs.
            if (s_useThisComponent != ComponentControl.Unknown)
                return s_useThisComponent;

            string imagComponent = ConfigurationManager.AppSettings["ThumbnailRequestHandler"];
            if (!String.IsNullOrEmpty(imagComponent))
            {
                // Any value containing "ImagXpress" selects ImagXpress. Any other non-empty value,
                // or no value at all, selects DrarivanImage.
                if (imagComponent.Contains("ImagXpress"))
                    s_useThisComponent = ComponentControl.ImagXpress;
                else
                    s_useThisComponent = ComponentControl.DrarivanImage;
            }
            else
            {
                s_useThisComponent = ComponentControl.DrarivanImage;
            }

            return s_useThisComponent;
        }

        internal void ProcessImage(HttpContext aContext, Stream streamGet, String imageUrl, ComponentControl componentControl, int pageIndex)
        {
            ComponentWorker data = null;
            // Only the generic ImageComponent is resolved through configuration; an explicitly
            // named component passes through unchanged.
            if (componentControl == ComponentControl.ImageComponent)
                componentControl = DetectComponent();
            string action = aContext.Request.QueryString["a"]; // "action"
            ImageComponentData cd = new ImageComponentData();
            cd.ImageSourceStream = streamGet;
            // The worker writes its output directly into the response stream, so nothing is
            // buffered here.
            cd.ImageDestinationStream = aContext.Response.OutputStream;
            cd.PageIndex = pageIndex;
            cd.Context = aContext;

            if (imageUrl != null && imageUrl.Length > 0)
            {
                cd.ImageRequestUrl = new Uri(imageUrl);
            }

            // Only set cache if the client requests it
            bool isCached;
            // A missing or unparsable "c" counts as true, so responses are publicly cacheable
            // unless the client sends c=false.
            if (!bool.TryParse(aContext.Request.QueryString["c"], out isCached))  // cache
                isCached = true;
            if (isCached)
                aContext.Response.Cache.SetCacheability(HttpCacheability.Public);
            else
                aContext.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // The "t" action queries attributes and skips quality parsing.
            if (action == "t")
            {
                cd.Action = ImageAction.QueryAttribute;
            }
            else
            {
                int imageQuality;
                // Quality defaults to 75 when "q" is absent or not an integer; no range check is
                // applied here.
                if (!int.TryParse(aContext.Request.QueryString["q"], out imageQuality)) // quality
                    imageQuality = 75;
                cd.ImageQuality = imageQuality;
                if (action == "x")
                {
                    cd.Action = ImageAction.Full;
                }
                else if (action == "s") // scale
                {
                    double scale;
                    // Parsing with the invariant culture means "0.5" is accepted whatever the
                    // server's culture is.
                    if (!double.TryParse(aContext.Request.QueryString["scale"], NumberStyles.Float, CultureInfo.InvariantCulture, out scale))
                        throw new HttpException(400,"Scale parameter not used or was not parsable by the generic scaling handler.");
                    cd.Action = ImageAction.Scale;
                    cd.ImageScale = scale;
                }
                else if (action == "g") // scale & crop
                {
                    double scale;
                    if (!double.TryParse(aContext.Request.QueryString["scale"], NumberStyles.Float, CultureInfo.InvariantCulture, out scale))
                        throw new HttpException(400, "Scale parameter not used or was not parsable by the generic scaling & cropping handler.");

                    int width;
                    if (!int.TryParse(aContext.Request.QueryString["width"], NumberStyles.Integer, CultureInfo.InvariantCulture, out width))
                        throw new HttpException(400, "Width parameter not used or was not parsable by the generic scaling & cropping handler.");
                    int height;
                    if (!int.TryParse(aContext.Request.QueryString["height"], NumberStyles.Integer, CultureInfo.InvariantCulture, out height))
                        throw new HttpException(400, "Height parameter not used or was not parsable by the generic scaling & cropping handler.");
                    int x;
                    if (!int.TryParse(aContext.Request.QueryString["x"], NumberStyles.Integer, CultureInfo.InvariantCulture, out x))
                        throw new HttpException(400, "X parameter not used or was not parsable by the generic scaling & cropping handler");
                    int y;
                    if (!int.TryParse(aContext.Request.QueryString["y"], NumberStyles.Integer, CultureInfo.InvariantCulture, out y))
                        throw new HttpException(400, "Y parameter not used or was not parsable by the generic scaling & cropping handler");
                    cd.Action = ImageAction.ScaleCrop;
                    cd.ImageScale = scale;
                    // The crop box is built as (x, y, width, height); for example, x=10, y=20,
                    // width=100, height=50 covers (10,20) to (110,70).
                    cd.ImageCropBox = new RectangleF(x, y, width, height);
                }
                else if (action == "h") // thumbnail
                {
                    int width;
                    if (!int.TryParse(aContext.Request.QueryString["width"], NumberStyles.Integer, CultureInfo.InvariantCulture, out width))
                        throw new HttpException(400, "Width parameter not used or was not parsable by the generic scaling & cropping handler.");
                    int height;
                    if (!int.TryParse(aContext.Request.QueryString["height"], NumberStyles.Integer, CultureInfo.InvariantCulture, out height))
                        throw new HttpException(400, "Height parameter not used or was not parsable by the generic scaling & cropping handler.");

                    cd.Action = ImageAction.Thumbnail;
                    // A thumbnail needs only width and height; scale is not read.
                    cd.ImageThumbnail = new Size(width, height);
                }
                else
                {
                    // A request with no "a" parameter also ends up here.
                    throw new HttpException(400, "Query Parameter does not match a supported action.");
                }
            }

            // Find component in cache
            try
            {
                // May return null when no worker could be obtained; that case is logged and raised
                // as a 500.
                data = CreateProcessor(componentControl);
                if (data == null)
                {
                    string message = String.Format(CultureInfo.InvariantCulture, "Cound not find an instance of the imaging component{0} for processing", componentControl);
                    Logger.GetInstance().TraceError(-1, message);
                    throw new HttpException(500, message);
                }

                // Set the ThreadIdentity so that the Data knows what thread it's running on.
                cd.ThreadIdentity = data.DataRequest.ThreadIdentity;
                data.CreateImage(cd);
                data.TryDrainWorkers();
            }
            catch
            {
                // On any failure after a worker was acquired, the worker's slot is released with
                // ReleaseComponent(false). The exception is not rethrown, so ProcessRequest's
                // catch never sees it.
                if (data != null)
                    WorkerPool.SelectSlot(data.Control, data.QueueIndex).ReleaseComponent(false);
            }
        }
    }
}
