namespace ImageGear.Web.UI
{
    /// <summary>
    /// Values rise with the amount of client-side debug output, from Production at zero to Detailed
    /// at two.
    /// </summary>
    public enum ClientDebugErrorLevel
    {
        Production = 0,
        Development = 1,
        Detailed = 2
    };


    /// <summary>
    /// Mouse tool assigned to left mouse button.
    /// </summary>
    public enum MouseTool
    {
        /// <summary>
        /// No mouse tool is turned on.
        /// </summary>
        None = 0,
        /// <summary>
        /// The left mouse button is the magnifier tool.
        /// </summary>
        Magnifier = 1,
        /// <summary>
        /// Assign the left mouse button to draw a rectangle that is use to
        /// specify the area of the image to zoom into.
        /// </summary>
        RectangleZoom = 2,
        /// <summary>
        /// Drag the image and take a look at a new location without using the
        /// Pan direction buttons.
        /// </summary>
        HandPan = 3,
        /// <summary>
        /// Use the left mouse button to select annotations.
        /// </summary>
        Select = 4,
        /// <summary>
        /// Create a new rectangle annotation on the left mouse button click.
        /// </summary>
        CreateRectangleMark = 5,
        /// <summary>
        /// Create a new ellipse annotation on the left mouse button click.
        /// </summary>
        CreateEllipseMark = 6,
        /// <summary>
        /// Create a new line annotation on the left mouse button click.
        /// </summary>
        CreateLineMark = 7,
        /// <summary>
        /// Create a new polyline annotation on the left mouse button click.
        /// </summary>
        CreatePolylineMark = 8,
        /// <summary>
        /// Create a new freehand annotation when the mouse button is held down
        /// as the mouse is moved around the image.
        /// </summary>
        CreateFreehandMark = 9,
        /// <summary>
        /// Explicit values continue the run above; keep them stable, since callers may store or
        /// compare the numbers.
        /// </summary>
        CreatePolygonMark = 10,
        CreateTextMark = 11,
        EditMarks = 12,
        RunMarks = 13
    };

    /// <summary>
    /// Specifies the way in which the image is sized when it is first loaded.
    /// </summary>
    public enum FitType
    {
        /// <summary>
        /// Zero is the default for an unset FitType field, so a new viewer starts with the whole
        /// image shown.
        /// </summary>
        FullImage = 0,
        FullWidth = 1,
        FullHeight = 2,
        ActualSize = 3,
        OneToOne = 4,
        Rectangle = 5
    };

    /// <summary>
    /// The viewer can display horizontal and vertical scroll bars around
    /// the viewing area.
    /// </summary>
    public enum ScrollBars
    {
        /// <summary>
        /// Values skip 1 and 2, so casting those integers gives no named member; keep them unused
        /// unless matching values are added.
        /// </summary>
        None = 0,
        Both = 3,
        Auto = 4
    };


    /// <summary>
    /// Each value equals its angle in degrees clockwise from none, so it can be used directly as an
    /// angle, for example Rotate270 is 270.
    /// </summary>
    public enum Rotation
    {
        RotateNone = 0,
        Rotate90   = 90,
        Rotate180 = 180,
        Rotate270 = 270
    };

    /// <summary>
    /// Specifies which image operations are allowed.
    /// </summary>
    public enum ArtEnableOption
    {
        /// <summary>
        /// No image manipulations are allowed.
        /// </summary>
        None = 0,
        /// <summary>
        /// The image is read only.
        /// </summary>
        ReadOnly,
        /// <summary>
        /// The image can be read and written.
        /// </summary>
        ReadWrite
    };
}
