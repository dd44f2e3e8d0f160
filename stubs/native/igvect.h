/* STAND-IN: shared header of the stand-ins for the native vector engines (igvect19nu, igcad19nu,
 * igDWF19nu, igu3d19nu). The real engines are outside code that is not in this tree. The vector
 * stand-in keeps a drawing in memory: entities created and set through its API, held in blocks,
 * views and containers, and read back through the same API. The CAD, DWF and U3D stand-ins build
 * and read their drawings through it; this header gives them its structures and a few helpers
 * that are not P/Invoke entry points. */
#ifndef IGVECT_STANDIN_H
#define IGVECT_STANDIN_H

#include <stddef.h>

#define IGV_EXPORT __attribute__((visibility("default")))

/* Return codes of every entry point. */
#define IGV_OK 0
#define IGV_BAD_HANDLE 1
#define IGV_BAD_INDEX 2
#define IGV_NO_MEMORY 3

/* Entity types (ImGearVectEntities). */
enum {
	IGV_UNKNOWN = 0, IGV_BLOCK = 1, IGV_EASYLINE = 2, IGV_POLYLINE = 3, IGV_POLYLINEEX = 4,
	IGV_ELLIPSE = 5, IGV_ARC = 6, IGV_TEXT = 7, IGV_BEZIER = 8, IGV_NURBS = 9,
	IGV_FIGURE = 12, IGV_CONNECTION = 13, IGV_RASTER = 14, IGV_VIEWPORT = 15, IGV_SOLID = 19,
	IGV_INSERTION = 20
};

/* The managed structures, field for field. */
typedef struct { float x, y, z; } igv_point3;
typedef struct { float x, y; } igv_point2;
typedef struct { igv_point3 p; unsigned int flags; } igv_vertex;
typedef struct { unsigned char r, g, b, a; } igv_color;
typedef struct { igv_color c; int flags; } igv_colorex;
typedef struct { float xmin, xmax, ymin, ymax, zmin, zmax; } igv_minmax;

/* Each object starts with its kind, so a handle of the wrong kind is refused, not followed. */
enum { K_DRAWING = 0x56440001, K_ENTITY, K_VERTICES, K_ENTITIES, K_FLOATS, K_TEXTOBJ, K_FONT,
	K_LINETYPE, K_FILLTYPE, K_VIEW };

typedef struct igv_vertices {
	int kind, count, capacity;
	igv_vertex *v;
	int *hidden;
	float *bulge, *thickness, *weight;
} igv_vertices;

struct igv_entity;
typedef struct igv_entities {
	int kind, count, capacity;
	struct igv_entity **e;
} igv_entities;

typedef struct igv_floats { int kind, count, capacity; float *v; } igv_floats;

typedef struct igv_font { int kind; char *face; int weight, italic, isvector; } igv_font;

typedef struct igv_textobj {
	int kind;
	char *text;
	float fontwidth, fontheight, charbase, charup, spacing;
	igv_colorex color;
	igv_font *font;
} igv_textobj;

typedef struct igv_linetype { int kind; int pattern; float length; } igv_linetype;
typedef struct igv_filltype { int kind; int pattern; int material; } igv_filltype;

struct igv_drawing;
typedef struct igv_entity {
	int kind, type, index;
	struct igv_drawing *drawing;
	char *id;
	float m[16];
	igv_colorex drawcolor, fillcolor;
	int linetype, filltype, deleted;
	float thickness;
	/* ellipse and arc */
	float rx, ry, start, end;
	int clockwise, closetype;
	/* easyline: p[0], p[1]; solid: p[0..3]; raster corners: lt, rt, lb, rb */
	igv_point3 p[4];
	/* block: children; insertion: ref (a block); viewport: ref (its content) */
	igv_entities children;
	struct igv_entity *ref;
	/* polyline: one contour; polylineex: several; the current one is read and written */
	igv_vertices **contours;
	int ncontours, contour;
	/* figure: regions, each a container of entities */
	igv_entities **regions;
	int nregions, region;
	/* text */
	igv_textobj **textobjs;
	int ntextobjs, alignment;
	float baseline;
	igv_point2 alignpoint, restrictpoint;
	/* bezier curve */
	igv_point3 *points;
	int npoints, degree, steps;
	/* NURBS curve: contours[0] holds the control points */
	igv_floats knots;
	int order;
	/* raster */
	int rwidth, rheight;
	igv_color *rdata;
	/* viewport */
	igv_point3 vpmin, vpmax, viewmin, viewmax;
} igv_entity;

typedef struct igv_view {
	int kind;
	igv_entity *content;
	igv_minmax minmax;
	igv_color bkcolor;
} igv_view;

typedef struct igv_drawing {
	int kind;
	igv_entity **entities;
	int nentities, capacity;
	igv_view **views;
	int nviews;
	igv_linetype **linetypes;
	int nlinetypes;
	igv_filltype **filltypes;
	int nfilltypes;
	igv_font **fonts;
	int nfonts;
	/* Data a reader keeps with the drawing as it came (the U3D scene); copied with it. */
	unsigned char *blob;
	int bloblen;
} igv_drawing;

/* Entry points the other stand-ins call (the same ones the managed code calls). */
IGV_EXPORT int i_IG_vect_data_create(void **data);
IGV_EXPORT int i_IG_vect_data_destroy(void *data);
IGV_EXPORT int i_IG_vect_drwng_create_view(void *drawing, void **view);
IGV_EXPORT int i_IG_vect_drwng_get_view(void *drawing, int index, void **view);
IGV_EXPORT int i_IG_vect_view_set_content(void *view, void *content);
IGV_EXPORT int i_IG_vect_view_set_minmax(void *view, igv_minmax *minmax);
IGV_EXPORT int i_IG_vect_view_set_bkcolor(void *view, igv_color color);
IGV_EXPORT int i_IG_vect_drwng_create_entity(void *drawing, int type, const char *id, void **entity);
IGV_EXPORT int i_IG_vect_block_get_entitycont(void *block, void **container);
IGV_EXPORT int i_IG_vect_entcont_add_entity(void *container, void *entity);
IGV_EXPORT int i_IG_vect_ent_move(void *entity, float x, float y, float z, int premultiply);
IGV_EXPORT int i_IG_vect_ent_rotate(void *entity, float angle, float x, float y, float z, int premultiply);
IGV_EXPORT int i_IG_vect_ent_set_drawcolor(void *entity, igv_colorex *color);
IGV_EXPORT int i_IG_vect_polyline_get_vertexcont(void *polyline, void **container);
IGV_EXPORT int i_IG_vect_vertexcont_create_vertex_ex1(void *container, int *index);
IGV_EXPORT int i_IG_vect_vertexcont_set_vertex_value(void *container, int index, igv_vertex *vertex);
IGV_EXPORT int i_IG_vect_text_create_textobj(void *text, int index, void **textobj);
IGV_EXPORT int i_IG_vect_textobj_set_text(void *textobj, const char *text);
IGV_EXPORT int i_IG_vect_textobj_set_fontheight(void *textobj, float value);
IGV_EXPORT int i_IG_vect_textobj_set_color(void *textobj, igv_colorex color);
IGV_EXPORT int i_IG_vect_text_set_baseline(void *text, float value);

/* Helpers of the stand-ins, not called from managed code. */
/* The drawing as text (the stand-in's own form), in a malloc'd buffer the caller frees. */
IGV_EXPORT int igv_write_text(void *drawing, char **text, int *length);
/* A drawing read back from igv_write_text's form; 0 when the text is not that form. */
IGV_EXPORT void *igv_read_text(const char *text, int length);
IGV_EXPORT int igv_set_blob(void *drawing, const void *data, int length);
IGV_EXPORT const unsigned char *igv_get_blob(void *drawing, int *length);
/* The extent of the first view's content, its transforms applied; 0 when it holds nothing. */
IGV_EXPORT int igv_extent(void *drawing, igv_minmax *extent);

/* Errors kept by each stand-in, read back through its get_error entry points. */
typedef struct { int count; int codes[16]; char messages[16][256]; } igv_errors;
IGV_EXPORT void igv_error_add(igv_errors *errors, int code, const char *format, ...);
IGV_EXPORT int igv_error_get(igv_errors *errors, int index, int *code, unsigned char *message, int size);

#endif
