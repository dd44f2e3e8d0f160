/*
 * Declares the operations a mark renderer offers: painting annotation marks and classifying a
 * point against them as outside, on the boundary or on the mark. The caller hands each drawing and
 * hit-test member a DrawContext and a Conversion.CoordinateConverter. Draw and HitTest are
 * overloaded per mark class, and C# binds an overload from the argument's compile-time type. A
 * caller holding only an ImGearARTMark reference can therefore reach DrawMark or the ImGearARTMark
 * HitTest overload, but none of the typed ones.
 */
namespace PageCoordinates
{
  using ImageGear.Core;
  using ImageGear.ART;
  using ImageGear.Display;

  /// <summary>
  /// Draws marks and tests points against them.
  /// </summary>
  internal interface IMarkRenderer
  {
	/// <summary>
	/// BeginRender and EndRender receive only the context, with no mark or converter, so they
	/// cannot depend on any single mark.
	/// </summary>
	void BeginRender( DrawContext context);
	void EndRender( DrawContext context);
	/// <summary>
	/// DrawMark is the one drawing member that accepts the base mark type, and the only one that
	/// also takes a double and a bool besides the context and converter.
	/// </summary>
	void DrawMark ( ImGearARTMark mark, DrawContext context, Conversion.CoordinateConverter converter, double factor, bool flag);
	void Draw( ImGearARTRectangle mark, DrawContext context, Conversion.CoordinateConverter converter);
	void Draw( ImGearARTText mark, DrawContext context, Conversion.CoordinateConverter converter);
	/// <summary>
	/// The page display is passed by ref, so an implementation can replace the caller's reference,
	/// not only use the object it points to.
	/// </summary>
	void Draw( ImGearARTImage mark, DrawContext context, Conversion.CoordinateConverter converter, ref IImGearPageDisplay pageDisplay);
	void Draw( ImGearARTPolygon mark, DrawContext context, Conversion.CoordinateConverter converter);
	void Draw( ImGearARTPolyline mark, DrawContext context, Conversion.CoordinateConverter converter);
	void Draw( ImGearARTLine mark, DrawContext context, Conversion.CoordinateConverter converter);
	void Draw( ImGearARTEllipse mark, DrawContext context, Conversion.CoordinateConverter converter);
	void Draw( ImGearARTRuler mark, DrawContext context, Conversion.CoordinateConverter converter);
	void Draw( ImGearARTPolyRuler mark, DrawContext context, Conversion.CoordinateConverter converter);
	void Draw( ImGearARTProtractor mark, DrawContext context, Conversion.CoordinateConverter converter);
	void Draw( ImGearARTPoint mark, DrawContext context, Conversion.CoordinateConverter converter);
	void Draw( ImGearARTCurve mark, DrawContext context, Conversion.CoordinateConverter converter);
	void Draw( ImGearARTCustomMark mark, DrawContext context, Conversion.CoordinateConverter converter);
	/// <summary>
	/// The test point is an ImGearDoublePoint, so it keeps fractional coordinates, while the result
	/// is one of the three ImGearARTMarkHitTest values.
	/// </summary>
	ImGearARTMarkHitTest HitTest( ImGearARTLine mark, ImGearDoublePoint point, DrawContext context, Conversion.CoordinateConverter converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTText mark, ImGearDoublePoint point, DrawContext context, Conversion.CoordinateConverter converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTEllipse mark, ImGearDoublePoint point, DrawContext context, Conversion.CoordinateConverter converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTPolygon mark, ImGearDoublePoint point, DrawContext context, Conversion.CoordinateConverter converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTPolyline mark, ImGearDoublePoint point, DrawContext context, Conversion.CoordinateConverter converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTRectangle mark, ImGearDoublePoint point, DrawContext context, Conversion.CoordinateConverter converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTRuler mark, ImGearDoublePoint point, DrawContext context, Conversion.CoordinateConverter converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTPolyRuler mark, ImGearDoublePoint point, DrawContext context, Conversion.CoordinateConverter converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTProtractor mark, ImGearDoublePoint point, DrawContext context, Conversion.CoordinateConverter converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTPoint mark, ImGearDoublePoint point, DrawContext context, Conversion.CoordinateConverter converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTCurve mark, ImGearDoublePoint point, DrawContext context, Conversion.CoordinateConverter converter, bool flag);
	/// <summary>
	/// Overload resolution picks this base-class form whenever the mark argument's static type is
	/// ImGearARTMark.
	/// </summary>
	ImGearARTMarkHitTest HitTest( ImGearARTMark mark, ImGearDoublePoint point, DrawContext context, Conversion.CoordinateConverter converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTCustomMark mark, ImGearDoublePoint point, DrawContext context, Conversion.CoordinateConverter converter, bool flag);
  }
}
