namespace ComponentFactory
{
    /// <summary>
    /// The kind of a mark as the viewer's script numbers it.
    /// </summary>
    internal enum ShapeKind
    {
        Select = 0,
        Rectangle = 1,
        Ellipse = 2,
        Line = 3,
        Polyline = 4,
        Polygon = 5,
        Text = 6
    }

    /// <summary>
    /// Line style of a mark's outline, numbered as the annotation XML stores it.
    /// </summary>
    internal enum FillStyle
    {
        Solid = 0
    }

    /// <summary>
    /// Head at either end of a line, numbered as the annotation XML stores it.
    /// </summary>
    internal enum HeadType
    {
        None = 4
    }

    /// <summary>
    /// Shape of a text mark's callout, numbered as the annotation XML stores it.
    /// </summary>
    internal enum CalloutShape
    {
        Triangle = 1
    }

    /// <summary>
    /// Font style flags of a text mark, numbered as the annotation XML stores them.
    /// </summary>
    internal enum FontStyle
    {
        Regular = 0
    }

    /// <summary>
    /// Horizontal placement of text in its mark.
    /// </summary>
    internal enum HorizontalAlignment
    {
        Left = 0
    }

    /// <summary>
    /// Vertical placement of text in its mark.
    /// </summary>
    internal enum VerticalAlignment
    {
        Top = 0
    }

    /// <summary>
    /// Direction of text in its mark.
    /// </summary>
    internal enum TextOrientation
    {
        Top_Left = 0
    }
}
