namespace Conversion
{
  using System;
  using System.Drawing;
  using ImageGear.ART;
  using ImageGear.ART.XML;
  using ImageGear.Core;

  /// <summary>
  /// Represents conversion service between imagegear,annotation and system drawing.  [Supported .NET only]
  /// </summary>
  internal interface IGeometryConverter
  {
	/// <summary>
	/// Retrieves the maximum stringwidth based on loaded all font.
	/// </summary>
	int GetResolution();

	/// <summary>
	/// Generates the point size depending on current screen scale
	/// </summary>
	/// <param name="scale"></param>
	/// <param name="fontSize"></param>
	float ToDeviceUnits( float scale, float fontSize);

	/// <summary>
	/// Generates the point size depending on the last screen scale
	/// </summary>
	/// <param name="fontSize"></param>
	float ToPoints( float fontSize);

	/// <summary>
	/// Generates the font object depending on the current screen scale.
	/// </summary>
	/// <param name="font"></param>
	/// <param name="fontSize"></param>
	Font CreateFont( ImGearARTXMLfont font, float fontSize);

	/// <summary>
	/// Generates the font object depending on the last screen scale.
	/// </summary>
	/// <param name="font"></param>
	Font GetFont( ImGearARTXMLfont font);

  /// <summary>Negotiate array between immediate type and default</summary>
  void ConvertArrayToPoints( System.Array array);

    /// <summary>
    /// Converts point array types from immediate to default.
    /// </summary>
    /// <param name="array">point array for conversion</param>
  void ConvertArrayFromPoints( System.Array array);

	/// <summary>
	/// Converts rectangle immediate types to drawing rectangle.
	/// </summary>
	/// <param name="rect">rectangle in image coordinates</param>
	/// <returns>drawing rectangle</returns>
	Rectangle ToDrawingRectangle( IImGearRectangle rect);

	/// <summary>
	/// Converts drawing rectangle to imagegear rectangle.
	/// </summary>
	/// <param name="rect">drawing rectangle</param>
	Rectangle ToGearRectangle( IImGearRectangle rect);

	/// <summary>
	/// Converts imagegear immediate types to drawing point.
	/// </summary>
	/// <param name="point">immediate type point in image coordinates</param>
	/// <returns>System Point type</returns>
	Point ToDrawingPoint( IImGearPoint point);

	/// <summary>
	/// Converts drawing point to imagegear point.
	/// </summary>
	/// <param name="point">draing point</param>
	/// <returns>imagegear point</returns>
	ImGearPoint ToGearPoint( IImGearPoint point);

	/// <summary>
	/// Scales the value
	/// </summary>
	/// <param name="n">value</param>
	/// <returns>scaled value</returns>
	int ToDeviceUnits( int n);

	/// <summary>
	/// Returns an unscaled value.
	/// </summary>
	/// <param name="n">value</param>
	int ToImageUnits( int n);

	/// <summary>
	/// Converts immediate type size to size.
	/// </summary>
	/// <param name="sz">immediate type size</param>
	Size ToDrawingSize( IImGearSize sz);

	/// <summary>
	/// Converts default type size to size.
	/// </summary>
	/// <param name="sz">default type size</param>
	Size ToGearSize( IImGearSize sz);

	/// <summary>
	/// current point in draw coordinate
	/// </summary>
	IImGearPoint Origin{ get;set;}
  }
}
