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
	void BeginRender( Ⴀ context);
	void EndRender( Ⴀ context);
	void DrawMark ( ImGearARTMark mark, Ⴀ context, Conversion.k converter, double factor, bool flag);
	void Draw( ImGearARTRectangle mark, Ⴀ context, Conversion.k converter);
	void Draw( ImGearARTText mark, Ⴀ context, Conversion.k converter);
	void Draw( ImGearARTImage mark, Ⴀ context, Conversion.k converter, ref IImGearPageDisplay pageDisplay);
	void Draw( ImGearARTPolygon mark, Ⴀ context, Conversion.k converter);
	void Draw( ImGearARTPolyline mark, Ⴀ context, Conversion.k converter);
	void Draw( ImGearARTLine mark, Ⴀ context, Conversion.k converter);
	void Draw( ImGearARTEllipse mark, Ⴀ context, Conversion.k converter);
	void Draw( ImGearARTRuler mark, Ⴀ context, Conversion.k converter);
	void Draw( ImGearARTPolyRuler mark, Ⴀ context, Conversion.k converter);
	void Draw( ImGearARTProtractor mark, Ⴀ context, Conversion.k converter);
	void Draw( ImGearARTPoint mark, Ⴀ context, Conversion.k converter);
	void Draw( ImGearARTCurve mark, Ⴀ context, Conversion.k converter);
	void Draw( ImGearARTCustomMark mark, Ⴀ context, Conversion.k converter);
	ImGearARTMarkHitTest HitTest( ImGearARTLine mark, ImGearDoublePoint point, Ⴀ context, Conversion.k converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTText mark, ImGearDoublePoint point, Ⴀ context, Conversion.k converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTEllipse mark, ImGearDoublePoint point, Ⴀ context, Conversion.k converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTPolygon mark, ImGearDoublePoint point, Ⴀ context, Conversion.k converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTPolyline mark, ImGearDoublePoint point, Ⴀ context, Conversion.k converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTRectangle mark, ImGearDoublePoint point, Ⴀ context, Conversion.k converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTRuler mark, ImGearDoublePoint point, Ⴀ context, Conversion.k converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTPolyRuler mark, ImGearDoublePoint point, Ⴀ context, Conversion.k converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTProtractor mark, ImGearDoublePoint point, Ⴀ context, Conversion.k converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTPoint mark, ImGearDoublePoint point, Ⴀ context, Conversion.k converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTCurve mark, ImGearDoublePoint point, Ⴀ context, Conversion.k converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTMark mark, ImGearDoublePoint point, Ⴀ context, Conversion.k converter, bool flag);
	ImGearARTMarkHitTest HitTest( ImGearARTCustomMark mark, ImGearDoublePoint point, Ⴀ context, Conversion.k converter, bool flag);
  }
}
