namespace App.Dxf.Arcs
{
	/// <summary>
	/// The elements of a binary CGM (ISO/IEC 8632-3) that the reader handles. An element's value is its
	/// command header word without the parameter length: class << 12 | id << 5, as ReadMaskedUInt16
	/// returns it.
	/// </summary>
	internal enum MetafileElementCode : ushort
	{
		// class 0: delimiter elements (BEGIN METAFILE is what CgmFormat detects)
		BEGIN_METAFILE = (0 << 12) | (1 << 5),
		END_METAFILE = (0 << 12) | (2 << 5),
		BEGIN_PICTURE = (0 << 12) | (3 << 5),
		BEGIN_PICTURE_BODY = (0 << 12) | (4 << 5),
		END_PICTURE = (0 << 12) | (5 << 5),
		BEGIN_SEGMENT = (0 << 12) | (6 << 5),
		END_SEGMENT = (0 << 12) | (7 << 5),
		BEGIN_FIGURE = (0 << 12) | (8 << 5),
		END_FIGURE = (0 << 12) | (9 << 5),
		BEGIN_TILE_ARRAY = (0 << 12) | (19 << 5),
		END_TILE_ARRAY = (0 << 12) | (20 << 5),

		// class 1: metafile descriptor elements
		METAFILE_VERSION = (1 << 12) | (1 << 5),
		VDC_TYPE = (1 << 12) | (3 << 5),
		INTEGER_PRECISION = (1 << 12) | (4 << 5),
		REAL_PRECISION = (1 << 12) | (5 << 5),
		INDEX_PRECISION = (1 << 12) | (6 << 5),
		COLOR_PRECISION = (1 << 12) | (7 << 5),
		COLOR_INDEX_PRECISION = (1 << 12) | (8 << 5),
		MAXIMUM_COLOUR_INDEX = (1 << 12) | (9 << 5),
		METAFILE_DEFAULTS_REPLACEMENT = (1 << 12) | (12 << 5),
		FONT_LIST = (1 << 12) | (13 << 5),
		COLOR_MODEL = (1 << 12) | (19 << 5),

		// class 2: picture descriptor elements
		SCALING_MODE = (2 << 12) | (1 << 5),
		COLOR_SELECTION_MODE = (2 << 12) | (2 << 5),
		LINE_WIDTH_SPECIFICATION_MODE = (2 << 12) | (3 << 5),
		MARKER_SIZE_SPECIFICATION_MODE = (2 << 12) | (4 << 5),
		EDGE_WIDTH_SPECIFICATION_MODE = (2 << 12) | (5 << 5),
		VDC_EXTENT = (2 << 12) | (6 << 5),
		BACKGROUND_COLOUR = (2 << 12) | (7 << 5),
		LINE_REPRESENTATION = (2 << 12) | (11 << 5),
		MARKER_REPRESENTATION = (2 << 12) | (12 << 5),
		TEXT_REPRESENTATION = (2 << 12) | (13 << 5),
		FILL_REPRESENTATION = (2 << 12) | (14 << 5),
		EDGE_REPRESENTATION = (2 << 12) | (15 << 5),
		INTERIOR_STYLE_SPECIFICATION_MODE = (2 << 12) | (16 << 5),
		LINE_AND_EDGE_TYPE_DEFINITION = (2 << 12) | (17 << 5),

		// class 3: control elements
		VDC_INTEGER_PRECISION = (3 << 12) | (1 << 5),
		VDC_REAL_PRECISION = (3 << 12) | (2 << 5),
		CLIP_RECTANGLE = (3 << 12) | (5 << 5),
		NEW_REGION = (3 << 12) | (10 << 5),
		TRANSPARENT_CELL_COLOR = (3 << 12) | (20 << 5),

		// class 4: graphical primitive elements
		POLYLINE = (4 << 12) | (1 << 5),
		DISJOINT_POLYLINE = (4 << 12) | (2 << 5),
		POLYMARKER = (4 << 12) | (3 << 5),
		TEXT = (4 << 12) | (4 << 5),
		RESTRICTED_TEXT = (4 << 12) | (5 << 5),
		APPEND_TEXT = (4 << 12) | (6 << 5),
		POLYGON = (4 << 12) | (7 << 5),
		POLYGONSET = (4 << 12) | (8 << 5),
		CELL_ARRAY = (4 << 12) | (9 << 5),
		RECTANGLE = (4 << 12) | (11 << 5),
		CIRCLE = (4 << 12) | (12 << 5),
		CIRCULAR_ARC_3_POINT = (4 << 12) | (13 << 5),
		CIRCULAR_ARC_3_POINT_CLOSE = (4 << 12) | (14 << 5),
		CIRCULAR_ARC_CENTRE = (4 << 12) | (15 << 5),
		CIRCULAR_ARC_CENTRE_CLOSE = (4 << 12) | (16 << 5),
		ELLIPSE = (4 << 12) | (17 << 5),
		ELLIPTICAL_ARC = (4 << 12) | (18 << 5),
		ELLIPTICAL_ARC_CLOSE = (4 << 12) | (19 << 5),
		CIRCULAR_ARC_CENTRE_REVERSED = (4 << 12) | (20 << 5),
		CONNECTING_EDGE = (4 << 12) | (21 << 5),
		NON_UNIFORM_B_SPLINE = (4 << 12) | (24 << 5),
		NON_UNIFORM_RATIONAL_B_SPLINE = (4 << 12) | (25 << 5),
		POLYBEZIER = (4 << 12) | (26 << 5),
		BITONAL_TILE = (4 << 12) | (28 << 5),
		TILE = (4 << 12) | (29 << 5),

		// class 5: attribute elements
		LINE_BUNDLE_INDEX = (5 << 12) | (1 << 5),
		LINE_TYPE = (5 << 12) | (2 << 5),
		LINE_WIDTH = (5 << 12) | (3 << 5),
		LINE_COLOR = (5 << 12) | (4 << 5),
		MARKER_BUNDLE_INDEX = (5 << 12) | (5 << 5),
		MARKER_TYPE = (5 << 12) | (6 << 5),
		MARKER_SIZE = (5 << 12) | (7 << 5),
		MARKER_COLOR = (5 << 12) | (8 << 5),
		TEXT_BUNDLE_INDEX = (5 << 12) | (9 << 5),
		TEXT_FONT_INDEX = (5 << 12) | (10 << 5),
		CHARACTER_EXPANSION_FACTOR = (5 << 12) | (12 << 5),
		CHARACTER_SPACING = (5 << 12) | (13 << 5),
		TEXT_COLOR = (5 << 12) | (14 << 5),
		CHARACTER_HEIGHT = (5 << 12) | (15 << 5),
		CHARACTER_ORIENTATION = (5 << 12) | (16 << 5),
		TEXT_PATH = (5 << 12) | (17 << 5),
		TEXT_ALIGNMENT = (5 << 12) | (18 << 5),
		FILL_BUNDLE_INDEX = (5 << 12) | (21 << 5),
		INTERIOR_STYLE = (5 << 12) | (22 << 5),
		FILL_COLOR = (5 << 12) | (23 << 5),
		HATCH_INDEX = (5 << 12) | (24 << 5),
		EDGE_BUNDLE_INDEX = (5 << 12) | (26 << 5),
		EDGE_TYPE = (5 << 12) | (27 << 5),
		EDGE_WIDTH = (5 << 12) | (28 << 5),
		EDGE_COLOR = (5 << 12) | (29 << 5),
		EDGE_VISIBILITY = (5 << 12) | (30 << 5),
		PATTERN_TABLE = (5 << 12) | (32 << 5),
		COLOR_TABLE = (5 << 12) | (34 << 5),
		ASPECT_SOURCE_FLAGS = (5 << 12) | (35 << 5),
		RESTRICTED_TEXT_TYPE = (5 << 12) | (42 << 5),

		// class 8: segment control elements
		COPY_SEGMENT = (8 << 12) | (1 << 5),
		SEGMENT_DISPLAY_PRIORITY = (8 << 12) | (6 << 5),
	}
}
