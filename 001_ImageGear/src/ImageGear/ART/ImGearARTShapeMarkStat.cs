/*
 * Computes the area and perimeter of a shape mark by switching on the mark's type and passing its
 * geometry to polygon or ellipse helpers on the base stat class. Polygon kinds pass their point
 * lists, and ellipse kinds pass their width and height. Any other type falls back to the
 * bounding-box figures.
 */
using ImageGear.Core;

namespace ImageGear.ART
{
	public class ImGearARTShapeMarkStat : ImGearARTMarkStat
	{
		/// <summary>
		/// Internal, so only code within this assembly creates these stats for a given mark.
		/// </summary>
		internal ImGearARTShapeMarkStat(ImGearARTMark mark) : base(mark)
		{
		}

		public double Area
		{
			get
			{
				switch (Mark.Type)
				{
					case ImGearARTMarkType.FILLED_POLYGON:
						// Each case expects Mark.Type to match the concrete class of _mark,
						// because the as-cast yields null otherwise.
						return ImGearARTMarkStat.PolygonArea((_mark as ImGearARTFilledPolygon).Points);
					case ImGearARTMarkType.HOLLOW_POLYGON:
						return ImGearARTMarkStat.PolygonArea((_mark as ImGearARTHollowPolygon).Points);
					case ImGearARTMarkType.POLYGON:
						return ImGearARTMarkStat.PolygonArea((_mark as ImGearARTPolygon).Points);
					case ImGearARTMarkType.FILLED_ELLIPSE:
						return ImGearARTMarkStat.EllipseArea((_mark as ImGearARTFilledEllipse).Width, (_mark as ImGearARTFilledEllipse).Height);
					case ImGearARTMarkType.HOLLOW_ELLIPSE:
						return ImGearARTMarkStat.EllipseArea((_mark as ImGearARTHollowEllipse).Width, (_mark as ImGearARTHollowEllipse).Height);
					case ImGearARTMarkType.ELLIPSE:
						return ImGearARTMarkStat.EllipseArea((_mark as ImGearARTEllipse).Width, (_mark as ImGearARTEllipse).Height);
					case ImGearARTMarkType.POLYLINE:
					case ImGearARTMarkType.AUDIO:
					default:
						// Polylines, audio marks and unlisted types use the bounding-box area
						// instead of a shape formula.
						return BoundsArea;
				}
			}
		}

		public double Perimeter
		{
			get
			{
				switch (Mark.Type)
				{
					case ImGearARTMarkType.POLYGON:
						// Passing close: true counts the edge from the last point back to the
						// first, which a polygon outline needs.
						return ImGearARTMarkStat.PolygonPerimeter((_mark as ImGearARTPolygon).Points, close: true);
					case ImGearARTMarkType.FILLED_POLYGON:
						return ImGearARTMarkStat.PolygonPerimeter((_mark as ImGearARTFilledPolygon).Points, close: true);
					case ImGearARTMarkType.HOLLOW_POLYGON:
						return ImGearARTMarkStat.PolygonPerimeter((_mark as ImGearARTHollowPolygon).Points, close: true);
					case ImGearARTMarkType.FILLED_ELLIPSE:
						return ImGearARTMarkStat.EllipsePerimeter((_mark as ImGearARTFilledEllipse).Width, (_mark as ImGearARTFilledEllipse).Height);
					case ImGearARTMarkType.HOLLOW_ELLIPSE:
						return ImGearARTMarkStat.EllipsePerimeter((_mark as ImGearARTHollowEllipse).Width, (_mark as ImGearARTHollowEllipse).Height);
					case ImGearARTMarkType.ELLIPSE:
						return ImGearARTMarkStat.EllipsePerimeter((_mark as ImGearARTEllipse).Width, (_mark as ImGearARTEllipse).Height);
					case ImGearARTMarkType.POLYLINE:
					case ImGearARTMarkType.AUDIO:
					default:
						// Polylines, audio marks and unlisted types use the bounding-box
						// perimeter.
						return BoundsPerimeter;
				}
			}
		}
	}
}
