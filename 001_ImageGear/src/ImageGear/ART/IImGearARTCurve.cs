using System;
using System.Collections.Generic;
using ImageGear.Core;
using ImageGear.Formats;


namespace ImageGear.ART
{
  /// <summary>
  /// ImGearARTCurve makes a <see cref="ImGearARTMark">mark</see> of curve type.
  /// </summary>
  public interface IImGearARTCurve
  {
    /// <summary>
    /// Gets a point of the curve from index.
    /// </summary>
    /// <param name="index">Zero-based index of element to get.</param>
    /// <returns><see cref="ImGearPoint"/> object.</returns>
    ImGearPoint GetPoint( int index);

    /// <summary>
    /// Sets a point for this mark.
    /// </summary>
    /// <param name="index">Zero-based index of element to set.</param>
    /// <param name="point">Specifies the value to assign to the element being set.</param>
    void SetPoint( int index, ImGearPoint point);
  
    /// <summary>
    /// Gets an array of the points that make up this curve mark.
    /// </summary>
    ImGearPoint[] Points{ get;}

    /// <summary>
    /// Gets the number of elements of <see cref="Points"/>.
    /// </summary>
    int NumberOfPoints{ get;}

    /// <summary>
    /// Sets the outline color in RGB format.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    IImGearRGBQuad Color{ get; set;}

    /// <summary>
    /// Gets or sets the outline width in pixels.
    /// When it is set 0, the line is the thinnest line which has 1 dot width, but the width depends on the output device.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Width{ get; set;}

    /// <summary>
    /// Gets or sets the pen style.
    /// </summary>
    ImGearARTPenStyle Style{ get; set;}

    /// <summary>
    /// Gets or sets the in-built curve tension.
    /// </summary>
    float Tension{ get; set;}
    
    /// <summary>
    /// Gets or sets the opacity of mark (range from 255 to 0). 255 shows completely opaque and 0 shows completely translucent.
    /// opacity is used with color for gray scale; it defaults to 255 for non-grayscale.
    /// </summary>
    ///<exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Opacity{ get; set;}
  }

  /// <summary>
  /// ImGearARTEllipse makes a <see cref="ImGearARTMark">mark</see> of ellipse type.  The mark is dragged by mouse to be drawn.
  /// </summary>
  public interface IImGearARTEllipse
  {
    /// <summary>
    /// Gets or sets the color used to fill body of mark in RGB format.
    /// </summary>
    IImGearRGBQuad FillColor{ get; set;}

    /// <summary>
    /// Gets or sets the Border object of this ImGearARTEllipse
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    ImGearARTBorder Border{ get; set;}

    /// <summary>
    /// Gets or sets the opacity of mark (range from 255 to 0). 255 shows completely opaque and 0 shows completely translucent.
    /// opacity is used with color for gray scale; it defaults to 255 for non-grayscale.
    /// </summary>
    ///<exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Opacity{ get; set;}
  }

  /// <summary>
  /// ImGearARTLine makes a <see cref="ImGearARTMark">mark</see> of line type.  The mark is dragged by mouse to be drawn.
  /// </summary>
  public interface IImGearARTLine
  {
    /// <summary>
    /// Gets or sets the start point of this line in image coordinates.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    ImGearPoint StartPoint{ get; set;}

    /// <summary>
    /// Gets or sets the end point of this line in image coordinates.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    ImGearPoint EndPoint{ get; set;}

    /// <summary>
    /// Gets or sets the color used to draw line in RGB format.
    /// </summary>
    IImGearRGBQuad Color{ get; set;}

    /// <summary>
    /// Gets or sets the line width in pixels.  
    /// When it is set 0, the line is the thinnest line which has 1 dot width, but the width depends on the output device.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Width{ get; set;}

    /// <summary>
    /// Gets or sets the pen style.
    /// </summary>
    ImGearARTPenStyle Style{ get; set;}

    /// <summary>
    /// Gets or sets the color used to fill the line heads in RGB format.
    /// </summary>
    IImGearRGBQuad HeadFillColor{ get; set;}

    /// <summary>
    /// Gets or sets the opacity of mark (range from 255 to 0). 255 shows completely opaque and 0 shows completely translucent.
    /// opacity is used with color for gray scale; it defaults to 255 for non-grayscale.
    /// </summary>
    ///<exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Opacity{ get; set;}

    /// <summary>
    /// Gets or sets the the start line head type.
    /// </summary>
    ImGearARTLineHeadType StartHeadType{ get; set;}

    /// <summary>
    /// Gets or sets the start line head angle in degrees. The default angle is 30 degrees.
    /// </summary>
    int StartHeadAngle{ get; set;}

    /// <summary>
    /// Gets or sets the start line head length in pixels. The default length is 30 pixels.
    /// </summary>
    int StartHeadLength{ get; set;}

    /// <summary>
    /// Gets or sets the end line head type.
    /// </summary>
    ImGearARTLineHeadType EndHeadType{ get; set;}

    /// <summary>
    /// Gets or sets the end line head angle in degrees. The default angle is 30 degrees.
    /// </summary>
    int EndHeadAngle{ get; set;}

    /// <summary>
    /// Gets or sets the end line head length in pixels. The default length is 30 pixels.
    /// </summary>
    int EndHeadLength{ get; set;}

  }


  /// <summary>
  /// Summary description for IImGearARTMarkIDEnumerable
  /// </summary>
  public interface IImGearARTMarkIDEnumerable : System.Collections.IEnumerable
  {
    /// <summary>
    /// Returns an instance of the IImGearARTMarkIDEnumerator
    /// </summary>
    IImGearARTMarkIDEnumerator GetEnumerator();
  }
  /// <summary>
  /// ImGearARTPoint makes a <see cref="ImGearARTMark">mark</see> of point type.  The mark is dragged by mouse to be drawn.
  /// </summary>
  public interface IImGearARTPoint
  {
    /// <summary>
    /// Gets or sets the origin point from the left edge of the base image in image coordinates.
    /// </summary>
    int X{ get; set;}

    /// <summary>
    /// Gets or sets the origin point from the top edge of the base image in image coordinates.
    /// </summary>
    int Y{ get; set;}

    /// <summary>
    /// Gets or sets the color used to draw point in RGB format.
    /// </summary>
    IImGearRGBQuad Color{ get; set;}

    /// <summary>
    /// Gets or sets the line width in pixels.  
    /// When it is set 0, the point is the thinnest point which has 1 dot width, but the width depends on the output device.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Width{ get; set;}

    /// <summary>
    /// Gets or sets the opacity of mark (range from 255 to 0). 255 shows completely opaque and 0 shows completely translucent.
    /// opacity is used with color for gray scale; it defaults to 255 for non-grayscale.
    /// </summary>
    ///<exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Opacity{ get; set;}
  }


  /// <summary>
  /// ImGearARTPolyRuler makes a <see cref="ImGearARTMark">mark</see> of multi-segment line type.
  /// The segemnts are showed with the distance.
  /// </summary>
  public interface IImGearARTPolyRuler
  {
    /// <summary>
	  /// Gets the collection of points.
    /// </summary>
    ImGearPoint[] Points{ get;}

    /// <summary>
    /// Gets a point from index.
    /// </summary>
    /// <param name="index">The zero-based index of element to get.</param>
    ImGearPoint GetPoint( int index);

    /// <summary>
    /// Sets a point for this mark.
    /// </summary>
    /// <param name="index">Zero-based index of element to set.</param>
    /// <param name="point">Specifies the value to assign to the element being set.</param>
    void SetPoint( int index, ImGearPoint point);

    /// <summary>
    /// Gets of sets the number of elements of <see cref="Points"/>.
    /// </summary>
    int NumberOfPoints{ get; set;}
    /// <summary>
    /// Gets or sets the color used to draw line in RGB format.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    IImGearRGBQuad Color{ get; set;}

    /// <summary>
    /// Gets or sets the line width in pixels.  
    /// When it is set 0, the line is the thinnest line which has 1 dot width, but the width depends on the output device.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Width{ get; set;}

    /// <summary>
    /// Gets or sets the pen style.
    /// </summary>
    ImGearARTPenStyle Style{ get; set;}

    /// <summary>
    /// Gets or sets the opacity of mark (range from 255 to 0). 255 shows completely opaque and 0 shows completely translucent.
    /// opacity is used with color for gray scale; it defaults to 255 for non-grayscale.
    /// </summary>
    ///<exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Opacity{ get; set;}

    /// <summary>
    /// Gets or sets the x ratio numerator.
    /// </summary>
    int AspectNumeratorX{ get; set;}

    /// <summary>
    /// Gets or sets the x ratio denominator.
    /// </summary>
    int AspectDenominatorX{ get; set;}

    /// <summary>
    /// Gets or sets the y ratio numerator.
    /// </summary>
    int AspectNumeratorY{ get; set;}

    /// <summary>
    /// Gets or sets the y ratio denominator.
    /// </summary>
    int AspectDenominatorY{ get; set;}

    /// <summary>
    /// Gets or sets the length of stard line in pixel.
    /// </summary>
    int StartLineLength{ get; set;}

    /// <summary>
    /// Gets or sets the length of end line in pixel.
    /// </summary>
    int EndLineLength{ get; set;}

    /// <summary>
    /// Gets or sets the decimal point of rule.
    /// </summary>
    int Precision{ get; set;}

    /// <summary>
    /// Gets or sets the label text of this mark.
    /// </summary>
    String Label{ get; set;}

    /// <summary>
    /// Gets or sets the font name.
    /// </summary>
    String FontName{ get; set;}

    /// <summary>
    /// Gets or sets the font size in points.
    /// </summary>
    float FontSize{ get; set;}

    /// <summary>
    /// Gets or sets the font style that has flag option.
    /// </summary>
    ImGearARTFontStyles FontStyleART{ get; set;}

    /// <summary>
    /// Gets or sets whether scaling or zooming affects point size of font.
    /// </summary>
    /// <remarks>If it is true, scaling or zooming doesn't affect a size of font.</remarks>
    bool FontDisablePPM { get; set; }

  }

  /// <summary>
  /// ImGearARTPolygon makes a <see cref="ImGearARTMark">mark</see> of polygon type. The mark is dragged by mouse to be drawn.
  /// </summary>
  public interface IImGearARTPolygon
  {

    /// <summary>
    /// Gets a point from index.
    /// </summary>
    /// <param name="index">The zero-based index of element to get.</param>
    ImGearPoint GetPoint( int index);

    /// <summary>
    /// Sets a point for this mark.
    /// </summary>
    /// <param name="index">Zero-based index of element to set.</param>
    /// <param name="point">Specifies the value to assign to the element being set.</param>
    void SetPoint( int index, ImGearPoint point);


    /// <summary>
    /// An array of the corner points that make up this polygon mark.
    /// <note><see cref="ImGearPoint"/> shows a point that has a value in image coordinates.
    /// Users has to convert image coordinates into device coordinates in order to use coordinate values for drawing them on the view.
    /// Please refer to <see cref="ImGearARTRectangle"/> sample code to convert image coordinates into device coordinates.</note>
    /// </summary>
    ImGearPoint[] Points{ get;}

    /// <summary>
    /// Gets the number of elements of <see cref="Points"/>.
    /// </summary>
    int NumberOfPoints{ get; set;}

    /// <summary>
    /// Gets or sets the color used to fill polygon in RGB format.
    /// </summary>
    IImGearRGBQuad FillColor{ get; set;}

    /// <summary>
    /// Gets or sets the Border object of mark
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    ImGearARTBorder Border{ get; set;}

    /// <summary>
    /// Gets or sets the opacity of mark (range from 255 to 0). 255 shows completely opaque and 0 shows completely translucent.
    /// opacity is used with color for gray scale; it defaults to 255 for non-grayscale.
    /// </summary>
    ///<exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Opacity{ get; set;}

  }

  /// <summary>
  /// ImGearARTPolyline makes a <see cref="ImGearARTMark">mark</see> of multi-segment line type.
  /// The first point of this mark contains the x, y coordinates and mark width, while the other points have x, y coordinates.
  /// </summary>
  public interface IImGearARTPolyline
  {

    /// <summary>
    /// Gets a point from index.
    /// </summary>
    /// <param name="index">The zero-based index of element to get.</param>
    ImGearPoint GetPoint( int index);

    /// <summary>
    /// Sets a point for this mark.
    /// </summary>
    /// <param name="index">Zero-based index of element to set.</param>
    /// <param name="point">Specifies the value to assign to the element being set.</param>
    void SetPoint( int index, ImGearPoint point);

    /// <summary>
    /// Gets an array of the points that make up this polyline mark.
    /// </summary>
    ImGearPoint[] Points{ get;}

    /// <summary>
    /// Gets or sets the number of elements of <see cref="Points"/>.
    /// </summary>
    int NumberOfPoints{ get; set;}

    /// <summary>
    /// Gets or sets the color used to draw polyline in RGB format.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    IImGearRGBQuad Color{ get; set;}

    /// <summary>
    /// Gets or sets the polyline width in pixels.  
    /// When it is set 0, the polyline is the thinnest line which has 1 dot width, but the width depends on the output device.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Width{ get; set;}

    /// <summary>
    /// Gets or sets the pen style.
    /// </summary>
    ImGearARTPenStyle Style{ get; set;}

    /// <summary>
    /// Gets or sets the opacity of mark (range from 255 to 0). 255 shows completely opaque and 0 shows completely translucent.
    /// opacity is used with color for gray scale; it defaults to 255 for non-grayscale.
    /// </summary>
    ///<exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Opacity{ get; set;}

    /// <summary>
    /// Gets or sets the value that makes polyline closed.
    /// If it is true, the polyline which has more than one segment is drawn as closed shape.
    /// If it is false, the polyline which has more than one segment is drawn as opened line. 
    /// </summary>
    bool IsClosed{ get; set;}

    /// <summary>
    /// Gets or sets the color used to fill the line heads.
    /// </summary>
    IImGearRGBQuad HeadFillColor{ get; set;}


    /// <summary>
    /// Gets or sets the end line head angle in degrees. The default angle is 30 degrees.
    /// </summary>
    int EndHeadAngle{ get; set;}

    /// <summary>
    /// Gets or sets the end line head length in pixels. The default length is 30 pixels.
    /// </summary>
    int EndHeadLength{ get; set;}

    /// <summary>
    /// Gets or sets the the end line head type.
    /// </summary>
    ImGearARTLineHeadType EndHeadType{ get; set;}
    /// <summary>
    /// Gets or sets the start line head angle in degrees. The default angle is 30 degrees.
    /// </summary>
    int StartHeadAngle{ get; set;}

    /// <summary>
    /// Gets or sets the start line head length in pixels. The default length is 30 pixels.
    /// </summary>
    int StartHeadLength{ get; set;}

    /// <summary>
    /// Gets or sets the the start line head type.
    /// </summary>
    ImGearARTLineHeadType StartHeadType{ get; set;}

  }


  /// <summary>
  /// ImGearARTProtractor makes a <see cref="ImGearARTMark">mark</see> of protractor type.  The mark is dragged by mouse to be drawn.
  /// </summary>
  public interface IImGearARTProtractor
  {
    /// <summary>
    /// Gets or sets start point.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    ImGearPoint StartPoint{ get; set;}

    /// <summary>
    /// Gets or sets the head point.
    /// </summary>
    ImGearPoint HeadPoint{ get; set;}

    /// <summary>
    /// Gets or sets the end point.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    ImGearPoint EndPoint{ get; set;}


    /// <summary>
    /// Gets or sets the color used to draw line in RGB format.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    IImGearRGBQuad Color{ get; set;}

    /// <summary>
    /// Gets or sets the line width in pixels.  
    /// When it is set 0, the line is the thinnest line which has 1 dot width, but the width depends on the output device.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Width{ get; set;}

    /// <summary>
    /// Gets or sets the pen style.
    /// </summary>
    ImGearARTPenStyle Style{ get; set;}

    /// <summary>
    /// Gets or sets the opacity of mark (range from 255 to 0). 255 shows completely opaque and 0 shows completely translucent.
    /// opacity is used with color for gray scale; it defaults to 255 for non-grayscale.
    /// </summary>
    ///<exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Opacity{ get; set;}

    /// <summary>
    /// Gets or sets the x ratio numerator.
    /// </summary>
    int AspectNumeratorX{ get; set;}

    /// <summary>
    /// Gets or sets the x ratio denominator.
    /// </summary>
    int AspectDenominatorX{ get; set;}

    /// <summary>
    /// Gets or sets the y ratio numerator.
    /// </summary>
    int AspectNumeratorY{ get; set;}

    /// <summary>
    /// Gets or sets the y ratio denominator.
    /// </summary>
    int AspectDenominatorY{ get; set;}

    /// <summary>
    /// Gets or sets the arc radius.
    /// </summary>
    int ArcRadius{ get; set;}

    /// <summary>
    /// Gets or sets the decimal point of rule.
    /// </summary>
    int Precision{ get; set;}

    /// <summary>
    /// Gets or sets the font name.
    /// </summary>
    String FontName{ get; set;}

    /// <summary>
    /// Gets or sets the font size in points.
    /// </summary>
    float FontSize{ get; set;}

    /// <summary>
    /// Gets or sets the font style of the label text of this protractor.
    /// </summary>
    [Obsolete( "Please use FontStyleART instead.")]
    System.Drawing.FontStyle FontStyle{ get; set;}

    /// <summary>
    /// Gets or sets the font style that has flag option.
    /// </summary>
    ImGearARTFontStyles FontStyleART{ get; set;}

    /// <summary>
    /// Gets or sets whether scaling or zooming affects point size of font.
    /// </summary>
    /// <remarks>If it is true, scaling or zooming doesn't affect a size of font.</remarks>
    bool FontDisablePPM { get; set; }

  }


  /// <summary>
  /// ImGearARTRectangle makes a <see cref="ImGearARTMark">mark</see> of rectangle type.  The mark is dragged by mouse to be drawn.
  /// </summary>
  public interface IImGearARTRectangle
  {

    /// <summary>
    /// Gets or sets the color used to fill body of mark in RGB format.
    /// </summary>
    IImGearRGBQuad FillColor{ get; set;}

    /// <summary>
    /// Gets or sets the Border object of this ImGearARTRectangle.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    ImGearARTBorder Border{ get; set;}

    /// <summary>
    /// Gets or sets the opacity of mark (range from 255 to 0). 255 shows completely opaque and 0 shows completely translucent.
    /// opacity is used with color for gray scale; it defaults to 255 for non-grayscale.
    /// </summary>
    ///<exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Opacity{ get; set;}

  }

  /// <summary>
  /// ImGearARTRuler makes a <see cref="ImGearARTMark">mark</see> of line type with a distance lable.
  /// </summary>
  public interface IImGearARTRuler
  {
    /// <summary>
    /// Gets or sets the start point of this ruler in image coordinates.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    ImGearPoint StartPoint{ get; set;}

    /// <summary>
    /// Gets or sets the end point of this ruler in image coordinates.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    ImGearPoint EndPoint{ get; set;}

    /// <summary>
    /// Gets or sets the color used to draw ruler in RGB format.
    /// </summary>
    IImGearRGBQuad Color{ get; set;}

    /// <summary>
    /// Gets or sets the line width in pixels.  
    /// When it is set 0, the line is the thinnest line which has 1 dot width, but the width depends on the output device.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Width{ get; set;}

    /// <summary>
    /// Gets or sets the pen style.
    /// </summary>
    ImGearARTPenStyle Style{ get; set;}

    /// <summary>
    /// Gets or sets the opacity of mark (range from 255 to 0). 255 shows completely opaque and 0 shows completely translucent.
    /// opacity is used with color for gray scale; it defaults to 255 for non-grayscale.
    /// </summary>
    ///<exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Opacity{ get; set;}

    /// <summary>
    /// Gets or sets the x ratio numerator.
    /// </summary>
    int AspectNumeratorX{ get; set;}

    /// <summary>
    /// Gets or sets the x ratio denominator.
    /// </summary>
    int AspectDenominatorX{ get; set;}

    /// <summary>
    /// Gets or sets the y ratio numerator.
    /// </summary>
    int AspectNumeratorY{ get; set;}

    /// <summary>
    /// Gets or sets the y ratio denominator.
    /// </summary>
    int AspectDenominatorY{ get; set;}

    /// <summary>
    /// Gets or sets the length of stard line in pixel.
    /// </summary>
    int StartLineLength{ get; set;}

    /// <summary>
    /// Gets or sets the length of end line in pixel.
    /// </summary>
    int EndLineLength{ get; set;}

    /// <summary>
    /// Gets or sets the decimal point of rule.
    /// </summary>
    int Precision{ get; set;}

    /// <summary>
    /// Gets or sets the label text of this mark.
    /// </summary>
    String Label{ get; set;}

    /// <summary>
    /// Gets or sets the font name.
    /// </summary>
    String FontName{ get; set;}

    /// <summary>
    /// Gets or sets the font size in points.
    /// </summary>
    float FontSize{ get; set;}

    /// <summary>
    /// Gets or sets the font style of the label text of this ruler.
    /// </summary>
    [Obsolete( "Please use FontStyleART instead.")]
    System.Drawing.FontStyle FontStyle{ get; set;}

    /// <summary>
    /// Gets or sets the font style that has flag option.
    /// </summary>
    ImGearARTFontStyles FontStyleART{ get; set;}

    /// <summary>
    /// Gets or sets whether scaling or zooming affects point size of font.
    /// </summary>
    /// <remarks>If it is true, scaling or zooming doesn't affect a size of font.</remarks>
    bool FontDisablePPM { get; set; }

  }

  /// <summary>
  /// ImGearARTText makes a <see cref="ImGearARTMark">mark</see> of text type.
  /// </summary>
  public interface IImGearARTText
  {

    /// <summary>
    /// Gets or sets a text on the text mark.
    /// </summary>
    String Text{ get; set;}

    /// <summary>
    /// Gets the actual text on the text mark.
    /// </summary>
    String ActualText{ get; set;}

    /// <summary>
    /// Gets or sets how the Text property should be interpreted.
    /// </summary>
    ImGearARTTextType TextType{ get; set;}

    /// <summary>
    /// Gets or sets the the color of text in RGB format.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    IImGearRGBQuad TextColor{ get; set;}

    /// <summary>
    /// Gets or sets the color used to fill the text mark in RGB format.
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    IImGearRGBQuad FillColor{ get; set;}

    /// <summary>
    /// Gets or sets the Border object of this ImGearARTText
    /// </summary>
    /// <exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    ImGearARTBorder Border{ get; set;}

    /// <summary>
    /// Gets or sets the opacity of mark (range from 255 to 0). 255 shows completely opaque and 0 shows completely translucent.
    /// opacity is used with color for gray scale; it defaults to 255 for non-grayscale.
    /// </summary>
    ///<exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int Opacity{ get; set;}

    /// <summary>
    /// Gets or sets the opacity of the text (range from 255 to 0). 255 shows completely opaque and 0 shows completely translucent.
    /// opacity is used with color for gray scale; it defaults to 255 for non-grayscale.
    /// </summary>
    ///<exception cref="ImGearArtException">The exception that is thrown when an ART specific error has occurred.</exception>
    int TextOpacity{ get; set;}

    /// <summary>
    /// Gets or sets the border shading.
    /// </summary>
    bool BorderShading{ get; set;}

    /// <summary>
    /// Gets or sets the place where the base point is located.
    /// </summary>
    ImGearARTPin Pin{ get; set;}

    /// <summary>
    /// Gets or sets the information about callout such as points and callout type and line style.
    /// </summary>
    ImGearARTCallout Callout{ get; set;}

    /// <summary>
    /// Gets or sets the font name.
    /// </summary>
    String FontName{ get; set;}

    /// <summary>
    /// Gets or sets the font size in points.
    /// </summary>
    float FontSize{ get; set;}

    /// <summary>
    /// Gets or sets the font style of the text of this mark.
    /// </summary>
    [Obsolete("Please use FontStyleART instead.")]
    System.Drawing.FontStyle FontStyle { get; set; }

    /// <summary>
    /// Gets or sets the font style that has flag option.
    /// </summary>
    ImGearARTFontStyles FontStyleART { get; set; }

    /// <summary>
    /// Gets or sets whether scaling or zooming affects point size of font.
    /// </summary>
    /// <remarks>If it is true, scaling or zooming doesn't affect a size of font.</remarks>
    bool FontDisablePPM { get; set; }

    /// <summary>
    /// Gets or sets the option whether to show ellipsis when text is trimmed.
    /// </summary>
    ImGearARTTextTrimming TextTrimming { get; set; }

  }

  /// <summary>Enumerate whether annotation mark is locked or unlocked.</summary>
  public enum ImGearARTAccess
  {
    /// <summary>Prevent the mark from being moved with the mouse</summary>
    LOCKED = 1,
    /// <summary>Allow the mark to be moved with the mouse</summary>
    UNLOCKED = 2,
  }

  /// <summary>Enumerate annotations to burn in</summary>
  public enum ImGearARTBurnInOptions
  {
    /// <summary>All marks transfer</summary>
    ALL = 1,
    /// <summary>Visible marks transfer</summary>
    VISIBLE = 8,
    /// <summary>Selected mark transfer</summary>
    SELECTED = 16,
    /// <summary>Moves marks to image and deletes original marks</summary>
    DELETE_MARKS = 65536,
  }

  /// <summary>Enumerate whether the mark's state is the highlighted state or normal state</summary>
  public enum ImGearARTButtonState
  {
    /// <summary>Customization in different modes</summary>
    NORMAL = 0,
    /// <summary>Customization for user click events</summary>
    PRESSED = 1
  }

  /// <summary>Enumerates the type of callout(callout with line, callout with arrow).</summary>
  public enum ImGearARTCalloutType
  {
    /// <summary>Only line callout.</summary>
    LINE,
    /// <summary>Callout with triangle arrow.</summary>
    TRIANGLE
  }

  /// <summary>Enumerates coordinate systems.</summary>
  public enum ImGearARTCoordinatesType
  {
    /// <summary>Image coordinates.</summary>
    IMAGE_COORD = 1,

    /// <summary>Display coordinates.</summary>
    DEVICE_COORD = 2
  };

  /// <summary>Enumerate annotations font styles</summary>
  [Flags]
  public enum ImGearARTFontStyles
  {
    /// <summary>No special attribute.</summary>
    Regular = 0,

    /// <summary>Bold.</summary>
    Bold = 1,

    /// <summary>Italic.</summary>
    Italic = 2,

    /// <summary>Underline.</summary>
    Underline = 4,

    /// <summary>Cross out.</summary>
    Strikeout = 8
  }
  /// <summary>
  /// Enumerates Line Head Shape
  /// </summary>
  public enum ImGearARTLineHeadType
  {
    /// <summary>
    /// Pointer
    /// </summary>
    POINTER = 0,

    /// <summary>
    /// Solid arrow
    /// </summary>
    SOLID = 1,

    /// <summary>
    /// Open arrow
    /// </summary>
    OPEN = 2,

    /// <summary>
    /// Pointer with solid arrow
    /// </summary>
    POINTER_SOLID = 3,

    /// <summary>
    /// No line head
    /// </summary>
    NONE = 4
  }

  /// <summary>
  /// Represents the method that will handle the event of a mark.
  /// </summary>
  public delegate void ImGearARTMarkEventHandler(Object sender, ImGearARTMarkEventArgs e);

  /// <summary>
  /// Represents the method that will handle the mark event triggered by a mouse.  
  /// </summary>
  public delegate void ImGearARTMarkPointEventHandler(Object sender, ImGearARTMarkPointEventArgs e);

  /// <summary>
  /// Enumerate mark hit test response
  /// </summary>
  public enum ImGearARTMarkHitTest
  {
    /// <summary>outside of the mark</summary>
    OUTSIDE = 1,
    /// <summary>on the boudary of mark</summary>
    INBOUNDARY = 2,
    /// <summary>on the mark surface</summary>
    ONMARK = 3
  }

  /// <summary>Enumerate annotation mark types.</summary>
  public enum ImGearARTMarkType
  {
    SELECT = 0,
    IMAGE_EMBEDDED = 1,
    IMAGE_REFERENCE = 2,
    LINE = 3,
    FREEHAND_LINE = 4,
    HOLLOW_RECTANGLE = 5,
    FILLED_RECTANGLE = 6,
    TYPED_TEXT = 7,
    TEXT_FROM_FILE = 8,
    TEXT_STAMP = 9,
    ATTACH_A_NOTE = 10,
    FILLED_POLYGON = 500,
    HOLLOW_POLYGON = 501,
    POLYLINE = 502,
    AUDIO = 503,
    FILLED_ELLIPSE = 504,
    HOLLOW_ELLIPSE = 505,
    ARROW = 506,
    HOTSPOT = 507,
    REDACTION = 508,
    ENCRYPTION = 509,
    RULER = 510,
    PROTRACTOR = 511,
    BUTTON = 512,
    PIN_UP_TEXT = 513,
    HIGHLIGHTER = 514,
    RICH_TEXT = 515,
    POINT = 516,
    CURVE = 517,
    CALLOUT = 518,
    RECTANGLE = 600,
    ELLIPSE = 601,
    POLYGON = 604,
    TEXT = 605,
    IMAGE = 606,
    POLYRULER = 607,
    CUSTOM = 800
  }

  /// <summary>Enumerate annotation pen styles</summary>
  public enum ImGearARTPenStyle
  {
    /// <summary>Solid(-------------)</summary>
    SOLID,
    /// <summary>Dash(- - - - - - -)</summary>
    DASH,
    /// <summary>Dot(.............)</summary>
    DOT,
    /// <summary>Dashdot(- - - \ - - - \ - - -)</summary>
    DASHDOT,
    /// <summary>Dashdotdot(- - - \ - - - \ - - -)</summary>
    DASHDOTDOT,
    /// <summary>PDFDash1(---)</summary>
    PDFDASH1,
    /// <summary>PDFDash2(- - -)</summary>
    PDFDASH2,
    /// <summary>PDFDash3(- - -)</summary>
    PDFDASH3,
    /// <summary>PDFDash4(-------- - - - -)</summary>
    PDFDASH4,
    /// <summary>PDFDash5(-------- - - - -)</summary>
    PDFDASH5,
    /// <summary>PDFDash6(------ --- ---)</summary>
    PDFDASH6
  }

  /// <summary>Enumerate pin locations for text marks</summary>
  public enum ImGearARTPinAlignment
  {
    /// <summary>Base point of text mark is left top corner.</summary>
    LEFT_TOP = 0,
    /// <summary>Base point of text mark is left bottom corner.</summary>
    LEFT_BOTTOM = 1,
    /// <summary>Base point of text mark is right top corner.</summary>
    RIGHT_TOP = 2,
    /// <summary>Base point of text mark is right bottom corner.</summary>
    RIGHT_BOTTON = 3,
    /// <summary>Base point of text mark is right bottom corner.</summary>
    RIGHT_BOTTOM = 3
  }

  /// <summary>Enumerate ways to save annotations</summary>
  public enum ImGearARTSaveType
  {
    /// <summary>XML annotation format</summary>
    XML = 1,
    /// <summary>Legacy annotation format</summary>
    LEGACY = 2,
    /// <summary>Wang annotation format</summary>
    WANG = 3
  }

  /// <summary>Enumerate mark selection types[Unsupported]</summary>
  public enum ImGearARTSelectionType
  {
    /// <summary>
    /// rectangle
    /// </summary>
    Rectangle = (1)
    ,
    /// <summary>
    /// list of points.
    /// </summary>
    PointList = (2)
  };

  /// <summary>Enumerate ways to trim a text</summary>
  public enum ImGearARTTextTrimming
  {
    /// <summary>No trimming applied to a text.</summary>
    None,
    /// <summary>Text is trimmed at the end of parent area and an ellipsis is shown.</summary>
    WordEllipsis
  }

  /// <summary>Enumerate text string type</summary>
  public enum ImGearARTTextType
  {
    /// <summary>Direct text.</summary>
    DIRECT_TEXT = 0,

    /// <summary>Text is the name of the file which contains text data.</summary>
    FILE_NAME = 1
  }
}
