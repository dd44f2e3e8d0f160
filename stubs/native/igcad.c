/* STAND-IN for the native CAD engine igcad19nu, which is outside code not in this tree.
 * DXF: reads the public text form of DXF into a drawing of the vector stand-in (LINE, CIRCLE,
 * ARC, ELLIPSE, LWPOLYLINE, POLYLINE with VERTEX and SEQEND, SOLID, TEXT, and blocks with INSERT;
 * layers switched off are left out unless hidden layers are shown; ACI colours 1-9 and true
 * colour, group 420) and writes a drawing back as an R12 (AC1009) text DXF: every entity of the
 * first view, its transforms applied, as LINE, CIRCLE, ARC, POLYLINE, SOLID and TEXT, whatever
 * version is asked (other entities, ellipses and arcs under uneven scaling as polylines; fills,
 * line types, rasters and NURBS curves are not written).
 * DWG: the binary form is not rebuilt. DWG_detect knows it by its version signature (AC1.2 to
 * AC2.10, AC1001 to AC1032); reading or writing it fails with CAD_ERROR_DWG in the error list.
 * Entry points and their arguments follow the managed call sites (App.Plotting.FormatLocks,
 * DwgFormat, DxfFormat, ImGearCAD). */
#include "igvect.h"
#include <ctype.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define CAD_ERROR_FILE 1
#define CAD_ERROR_FORMAT 2
#define CAD_ERROR_DWG 3
#define CAD_ERROR_MEMORY 4

/* Dwf.ReadState, field for field. */
typedef struct {
	int Width, Height, ColorSpaceID, Bpp;
	unsigned char Palette[1024];
	void *pdrwng;
	void *lpBuffer;
} read_state;

/* A buffer handed back by CAD_write_dotnet. */
typedef struct { int kind; int size; unsigned char data[]; } cad_buffer;
#define K_CADBUF 0x43414401

IGV_EXPORT void CAD_init(void);
IGV_EXPORT int CAD_set_license_info(const char *info);
IGV_EXPORT int CAD_get_error_count(void);
IGV_EXPORT int CAD_get_error(int n, int *code, unsigned char *message, int length);
IGV_EXPORT int DWG_detect(void *fhd, const unsigned char *buffer, unsigned int size);
IGV_EXPORT int DXF_detect(void *fhd, const unsigned char *buffer, unsigned int size);
IGV_EXPORT int CAD_read_memory_dotnet(const unsigned char *buffer, int size, int width, const char *fontPath,
	int showHidden, int bkColor, const char *password, read_state *state);
IGV_EXPORT int CAD_read_dotnet(const char *fileName, int width, const char *fontPath, int showHidden, int bkColor,
	const char *password, read_state *state);
IGV_EXPORT int CAD_write_dotnet(void *drawing, void **buffer, int *size, const char *version, int format);
IGV_EXPORT void CADBUF_copyto(void *buffer, unsigned char *output);
IGV_EXPORT void CADBUF_destroy(void *buffer);

int i_IG_vect_text_get_textobj(void *text, int index, void **textobj);
int i_IG_vect_drwng_find_entityindex(void *drawing, const char *id, int start, int *index);
int i_IG_vect_drwng_get_entity(void *drawing, int index, void **entity);
int i_IG_vect_insertion_set_blockref(void *insertion, void *block);
int i_IG_vect_ent_scale(void *entity, float x, float y, float z, int premultiply);
int i_IG_vect_ellipse_set_radiusx(void *e, float v);
int i_IG_vect_ellipse_set_radiusy(void *e, float v);
int i_IG_vect_arc_set_radiusx(void *e, float v);
int i_IG_vect_arc_set_radiusy(void *e, float v);
int i_IG_vect_arc_set_startangle(void *e, float v);
int i_IG_vect_arc_set_endangle(void *e, float v);
int i_IG_vect_easyline_set_startpoint(void *e, igv_point3 *p);
int i_IG_vect_easyline_set_endpoint(void *e, igv_point3 *p);

static igv_errors errors;

void CAD_init(void)
{
	errors.count = 0;
}

/* The stand-in takes the licence text and checks nothing with it. */
int CAD_set_license_info(const char *info)
{
	(void)info;
	return 0;
}

int CAD_get_error_count(void)
{
	return errors.count;
}

int CAD_get_error(int n, int *code, unsigned char *message, int length)
{
	return igv_error_get(&errors, n, code, message, length);
}

/* ---------- detection ---------- */

int DWG_detect(void *fhd, const unsigned char *buffer, unsigned int size)
{
	(void)fhd;
	if (!buffer || size < 6 || buffer[0] != 'A' || buffer[1] != 'C')
		return 0;
	if (buffer[2] == '1' && buffer[3] == '0' && isdigit(buffer[4]) && isdigit(buffer[5]))
		return 1;
	/* The early releases: AC1.2, AC1.40, AC1.50, AC2.10. */
	return (buffer[2] == '1' || buffer[2] == '2') && buffer[3] == '.' && isdigit(buffer[4]);
}

/* ---------- DXF groups ---------- */

typedef struct { int code; char *value; } group;
typedef struct { group *g; int count; } groups;

static void free_groups(groups *gs)
{
	int i;
	for (i = 0; i < gs->count; i++)
		free(gs->g[i].value);
	free(gs->g);
}

static int read_line(const unsigned char **p, const unsigned char *end, char *line, int size)
{
	int n = 0;
	if (*p >= end)
		return 0;
	while (*p < end && **p != '\n') {
		if (**p != '\r' && n < size - 1)
			line[n++] = (char)**p;
		(*p)++;
	}
	if (*p < end)
		(*p)++;
	line[n] = 0;
	return 1;
}

static char *trim(char *s)
{
	char *e;
	while (*s == ' ' || *s == '\t')
		s++;
	e = s + strlen(s);
	while (e > s && (e[-1] == ' ' || e[-1] == '\t'))
		*--e = 0;
	return s;
}

/* The group pairs of a text DXF; stops at the first line that is not a group code, or after
 * limit pairs (0 for all). Returns the pairs read. */
static int parse_groups(const unsigned char *data, int size, groups *out, int limit)
{
	const unsigned char *p = data, *end = data + size;
	char code[300], value[4096];
	int capacity = 0;
	out->g = NULL;
	out->count = 0;
	while (read_line(&p, end, code, sizeof code)) {
		char *c = trim(code), *stop;
		long number;
		if (!*c || !read_line(&p, end, value, sizeof value))
			break;
		number = strtol(c, &stop, 10);
		if (*stop)
			break;
		if (out->count == capacity) {
			group *bigger;
			capacity = capacity ? capacity * 2 : 256;
			bigger = realloc(out->g, (size_t)capacity * sizeof(group));
			if (!bigger)
				break;
			out->g = bigger;
		}
		out->g[out->count].code = (int)number;
		out->g[out->count].value = strdup(number == 1 ? value : trim(value));
		out->count++;
		if (limit && out->count >= limit)
			break;
	}
	return out->count;
}

/* The first group that is not a comment (999) must open a section. */
static int starts_as_dxf(groups *gs)
{
	int i;
	for (i = 0; i < gs->count; i++) {
		if (gs->g[i].code == 999)
			continue;
		return gs->g[i].code == 0 && strcmp(gs->g[i].value, "SECTION") == 0;
	}
	return 0;
}

int DXF_detect(void *fhd, const unsigned char *buffer, unsigned int size)
{
	groups gs;
	int result;
	(void)fhd;
	if (!buffer)
		return 0;
	/* The sample may end inside a pair; the pairs read before that decide. */
	parse_groups(buffer, (int)size, &gs, 8);
	result = starts_as_dxf(&gs);
	free_groups(&gs);
	return result;
}

/* ---------- colours ---------- */

static const unsigned char aci[10][3] = {
	{ 0, 0, 0 }, { 255, 0, 0 }, { 255, 255, 0 }, { 0, 255, 0 }, { 0, 255, 255 },
	{ 0, 0, 255 }, { 255, 0, 255 }, { 255, 255, 255 }, { 128, 128, 128 }, { 192, 192, 192 }
};

/* ACI 7 is white on a dark background and black on a light one. */
static igv_colorex color_of(int index, long truecolor, igv_color background)
{
	igv_colorex c;
	memset(&c, 0, sizeof c);
	c.c.a = 255;
	if (truecolor >= 0) {
		c.c.r = (unsigned char)(truecolor >> 16);
		c.c.g = (unsigned char)(truecolor >> 8);
		c.c.b = (unsigned char)truecolor;
		return c;
	}
	if (index < 0)
		index = -index;
	if (index == 7 || index == 0 || index == 256 || index > 9) {
		int dark = background.r * 299 + background.g * 587 + background.b * 114 < 128000;
		c.c.r = c.c.g = c.c.b = dark ? 255 : 0;
		return c;
	}
	c.c.r = aci[index][0];
	c.c.g = aci[index][1];
	c.c.b = aci[index][2];
	return c;
}

/* ---------- reading ---------- */

typedef struct {
	igv_drawing *drawing;
	igv_color background;
	char **hidden_layers;
	int nhidden, show_hidden;
} reader;

static const char *value_of(groups *gs, int from, int to, int code, const char *fallback)
{
	int i;
	for (i = from; i < to; i++)
		if (gs->g[i].code == code)
			return gs->g[i].value;
	return fallback;
}

static double real_of(groups *gs, int from, int to, int code, double fallback)
{
	const char *v = value_of(gs, from, to, code, NULL);
	return v ? strtod(v, NULL) : fallback;
}

static int layer_hidden(reader *r, const char *layer)
{
	int i;
	if (r->show_hidden || !layer)
		return 0;
	for (i = 0; i < r->nhidden; i++)
		if (strcmp(r->hidden_layers[i], layer) == 0)
			return 1;
	return 0;
}

static void *add_entity(reader *r, void *container, int type, groups *gs, int from, int to)
{
	void *e = NULL;
	igv_colorex color;
	const char *tc = value_of(gs, from, to, 420, NULL);
	i_IG_vect_drwng_create_entity(r->drawing, type, value_of(gs, from, to, 5, ""), &e);
	if (!e)
		return NULL;
	i_IG_vect_entcont_add_entity(container, e);
	color = color_of((int)real_of(gs, from, to, 62, 256), tc ? strtol(tc, NULL, 10) : -1, r->background);
	i_IG_vect_ent_set_drawcolor(e, &color);
	return e;
}

static void add_vertex(void *container, double x, double y)
{
	igv_vertex v;
	int index;
	memset(&v, 0, sizeof v);
	v.p.x = (float)x;
	v.p.y = (float)y;
	i_IG_vect_vertexcont_create_vertex_ex1(container, &index);
	i_IG_vect_vertexcont_set_vertex_value(container, index, &v);
}

static const double deg = M_PI / 180.0;

/* One entity from groups [from, to); for a POLYLINE the VERTEX records up to SEQEND follow, and
 * the index after them is returned through next. */
static void read_entity(reader *r, void *container, groups *gs, int from, int to, int *next)
{
	const char *kind = gs->g[from].value;
	void *e, *vertices;
	*next = to;
	if (layer_hidden(r, value_of(gs, from + 1, to, 8, NULL))) {
		if (strcmp(kind, "POLYLINE") == 0)
			while (*next < gs->count && !(gs->g[*next].code == 0 && strcmp(gs->g[*next].value, "SEQEND") == 0))
				(*next)++;
		return;
	}
	from++;
	if (strcmp(kind, "LINE") == 0) {
		igv_point3 a = { (float)real_of(gs, from, to, 10, 0), (float)real_of(gs, from, to, 20, 0), (float)real_of(gs, from, to, 30, 0) };
		igv_point3 b = { (float)real_of(gs, from, to, 11, 0), (float)real_of(gs, from, to, 21, 0), (float)real_of(gs, from, to, 31, 0) };
		if ((e = add_entity(r, container, IGV_EASYLINE, gs, from, to))) {
			i_IG_vect_easyline_set_startpoint(e, &a);
			i_IG_vect_easyline_set_endpoint(e, &b);
		}
	} else if (strcmp(kind, "CIRCLE") == 0 || strcmp(kind, "ARC") == 0) {
		int arc = kind[0] == 'A';
		float radius = (float)real_of(gs, from, to, 40, 0);
		if ((e = add_entity(r, container, arc ? IGV_ARC : IGV_ELLIPSE, gs, from, to))) {
			if (arc) {
				i_IG_vect_arc_set_radiusx(e, radius);
				i_IG_vect_arc_set_radiusy(e, radius);
				i_IG_vect_arc_set_startangle(e, (float)(real_of(gs, from, to, 50, 0) * deg));
				i_IG_vect_arc_set_endangle(e, (float)(real_of(gs, from, to, 51, 360) * deg));
			} else {
				i_IG_vect_ellipse_set_radiusx(e, radius);
				i_IG_vect_ellipse_set_radiusy(e, radius);
			}
			i_IG_vect_ent_move(e, (float)real_of(gs, from, to, 10, 0), (float)real_of(gs, from, to, 20, 0), 0, 0);
		}
	} else if (strcmp(kind, "ELLIPSE") == 0) {
		double mx = real_of(gs, from, to, 11, 1), my = real_of(gs, from, to, 21, 0);
		double major = sqrt(mx * mx + my * my), ratio = real_of(gs, from, to, 40, 1);
		double s = real_of(gs, from, to, 41, 0), t = real_of(gs, from, to, 42, 2 * M_PI);
		int full = fabs(t - s - 2 * M_PI) < 1e-6 || fabs(t - s) < 1e-9;
		if ((e = add_entity(r, container, full ? IGV_ELLIPSE : IGV_ARC, gs, from, to))) {
			if (full) {
				i_IG_vect_ellipse_set_radiusx(e, (float)major);
				i_IG_vect_ellipse_set_radiusy(e, (float)(major * ratio));
			} else {
				i_IG_vect_arc_set_radiusx(e, (float)major);
				i_IG_vect_arc_set_radiusy(e, (float)(major * ratio));
				i_IG_vect_arc_set_startangle(e, (float)s);
				i_IG_vect_arc_set_endangle(e, (float)t);
			}
			i_IG_vect_ent_rotate(e, (float)atan2(my, mx), 0, 0, 1, 0);
			i_IG_vect_ent_move(e, (float)real_of(gs, from, to, 10, 0), (float)real_of(gs, from, to, 20, 0), 0, 0);
		}
	} else if (strcmp(kind, "LWPOLYLINE") == 0) {
		int closed = ((int)real_of(gs, from, to, 70, 0) & 1) != 0, i;
		double fx = 0, fy = 0, x = 0;
		int count = 0, havex = 0;
		if (!(e = add_entity(r, container, IGV_POLYLINE, gs, from, to)))
			return;
		i_IG_vect_polyline_get_vertexcont(e, &vertices);
		for (i = from; i < to; i++) {
			if (gs->g[i].code == 10) {
				x = strtod(gs->g[i].value, NULL);
				havex = 1;
			} else if (gs->g[i].code == 20 && havex) {
				double y = strtod(gs->g[i].value, NULL);
				if (count++ == 0) {
					fx = x;
					fy = y;
				}
				add_vertex(vertices, x, y);
				havex = 0;
			}
		}
		if (closed && count > 1)
			add_vertex(vertices, fx, fy);
	} else if (strcmp(kind, "POLYLINE") == 0) {
		int closed = ((int)real_of(gs, from, to, 70, 0) & 1) != 0, i = to, count = 0;
		double fx = 0, fy = 0;
		if (!(e = add_entity(r, container, IGV_POLYLINE, gs, from, to)))
			return;
		i_IG_vect_polyline_get_vertexcont(e, &vertices);
		while (i < gs->count && gs->g[i].code == 0 && strcmp(gs->g[i].value, "VERTEX") == 0) {
			int j = i + 1;
			double x, y;
			while (j < gs->count && gs->g[j].code != 0)
				j++;
			x = real_of(gs, i + 1, j, 10, 0);
			y = real_of(gs, i + 1, j, 20, 0);
			if (count++ == 0) {
				fx = x;
				fy = y;
			}
			add_vertex(vertices, x, y);
			i = j;
		}
		if (closed && count > 1)
			add_vertex(vertices, fx, fy);
		if (i < gs->count && gs->g[i].code == 0 && strcmp(gs->g[i].value, "SEQEND") == 0)
			i++;
		*next = i;
	} else if (strcmp(kind, "SOLID") == 0) {
		int k;
		if ((e = add_entity(r, container, IGV_SOLID, gs, from, to))) {
			igv_entity *s = e;
			for (k = 0; k < 4; k++) {
				s->p[k].x = (float)real_of(gs, from, to, 10 + k, k == 3 ? real_of(gs, from, to, 12, 0) : 0);
				s->p[k].y = (float)real_of(gs, from, to, 20 + k, k == 3 ? real_of(gs, from, to, 22, 0) : 0);
			}
		}
	} else if (strcmp(kind, "TEXT") == 0) {
		void *t;
		if ((e = add_entity(r, container, IGV_TEXT, gs, from, to))) {
			igv_colorex color;
			color = ((igv_entity *)e)->drawcolor;
			i_IG_vect_text_get_textobj(e, 0, &t);
			i_IG_vect_textobj_set_text(t, value_of(gs, from, to, 1, ""));
			i_IG_vect_textobj_set_fontheight(t, (float)real_of(gs, from, to, 40, 1));
			i_IG_vect_textobj_set_color(t, color);
			i_IG_vect_text_set_baseline(e, (float)(real_of(gs, from, to, 50, 0) * deg));
			i_IG_vect_ent_move(e, (float)real_of(gs, from, to, 10, 0), (float)real_of(gs, from, to, 20, 0), 0, 0);
		}
	} else if (strcmp(kind, "INSERT") == 0) {
		int index = -1;
		void *block = NULL;
		i_IG_vect_drwng_find_entityindex(r->drawing, value_of(gs, from, to, 2, ""), 0, &index);
		i_IG_vect_drwng_get_entity(r->drawing, index, &block);
		if (block && ((igv_entity *)block)->type == IGV_BLOCK && (e = add_entity(r, container, IGV_INSERTION, gs, from, to))) {
			i_IG_vect_insertion_set_blockref(e, block);
			i_IG_vect_ent_scale(e, (float)real_of(gs, from, to, 41, 1), (float)real_of(gs, from, to, 42, 1), 1, 0);
			i_IG_vect_ent_rotate(e, (float)(real_of(gs, from, to, 50, 0) * deg), 0, 0, 1, 0);
			i_IG_vect_ent_move(e, (float)real_of(gs, from, to, 10, 0), (float)real_of(gs, from, to, 20, 0), 0, 0);
		}
	}
}

static int end_of_record(groups *gs, int i)
{
	for (i++; i < gs->count && gs->g[i].code != 0; i++)
		;
	return i;
}

static int read_dxf(const unsigned char *data, int size, int width, int show_hidden, int bk, read_state *state)
{
	groups gs;
	reader r;
	void *view, *model, *container, *block_container = NULL;
	int i, section = 0, extent_known = 0;
	igv_minmax extent;
	memset(&r, 0, sizeof r);
	memset(&extent, 0, sizeof extent);
	parse_groups(data, size, &gs, 0);
	if (!starts_as_dxf(&gs)) {
		free_groups(&gs);
		igv_error_add(&errors, CAD_ERROR_FORMAT, "The data is not a text DXF drawing.");
		return CAD_ERROR_FORMAT;
	}
	r.show_hidden = show_hidden != 0;
	/* The background is a COLORREF, 0x00BBGGRR. */
	r.background.r = (unsigned char)bk;
	r.background.g = (unsigned char)(bk >> 8);
	r.background.b = (unsigned char)(bk >> 16);
	r.background.a = 255;
	i_IG_vect_data_create((void **)&r.drawing);
	i_IG_vect_drwng_create_view(r.drawing, &view);
	i_IG_vect_drwng_create_entity(r.drawing, IGV_BLOCK, "*Model_Space", &model);
	i_IG_vect_view_set_content(view, model);
	i_IG_vect_view_set_bkcolor(view, r.background);
	i_IG_vect_block_get_entitycont(model, &container);

	for (i = 0; i < gs.count;) {
		group *g = &gs.g[i];
		int end = end_of_record(&gs, i), next;
		if (g->code != 0) {
			i++;
			continue;
		}
		if (strcmp(g->value, "SECTION") == 0) {
			const char *name = value_of(&gs, i + 1, end, 2, "");
			section = strcmp(name, "HEADER") == 0 ? 1 : strcmp(name, "TABLES") == 0 ? 2 :
				strcmp(name, "BLOCKS") == 0 ? 3 : strcmp(name, "ENTITIES") == 0 ? 4 : 0;
			if (section == 1) {
				/* Header variables: 9 names one, the groups after it hold its value. */
				int j;
				for (j = i + 1; j < gs.count && !(gs.g[j].code == 0); j++) {
					if (gs.g[j].code == 9 && (strcmp(gs.g[j].value, "$EXTMIN") == 0 || strcmp(gs.g[j].value, "$EXTMAX") == 0)) {
						int k = j + 1, last = j + 1, max = gs.g[j].value[4] == 'A';
						while (last < gs.count && gs.g[last].code != 9 && gs.g[last].code != 0)
							last++;
						if (max) {
							extent.xmax = (float)real_of(&gs, k, last, 10, 0);
							extent.ymax = (float)real_of(&gs, k, last, 20, 0);
						} else {
							extent.xmin = (float)real_of(&gs, k, last, 10, 0);
							extent.ymin = (float)real_of(&gs, k, last, 20, 0);
						}
						extent_known++;
					}
				}
				i = j;
				continue;
			}
		} else if (strcmp(g->value, "ENDSEC") == 0) {
			section = 0;
		} else if (section == 2 && strcmp(g->value, "LAYER") == 0 && value_of(&gs, i + 1, end, 2, NULL)) {
			if (real_of(&gs, i + 1, end, 62, 7) < 0) {
				char **bigger = realloc(r.hidden_layers, (size_t)(r.nhidden + 1) * sizeof(char *));
				if (bigger) {
					r.hidden_layers = bigger;
					r.hidden_layers[r.nhidden++] = strdup(value_of(&gs, i + 1, end, 2, ""));
				}
			}
		} else if (section == 3 && strcmp(g->value, "BLOCK") == 0) {
			void *block = NULL;
			i_IG_vect_drwng_create_entity(r.drawing, IGV_BLOCK, value_of(&gs, i + 1, end, 2, ""), &block);
			i_IG_vect_ent_move(block, -(float)real_of(&gs, i + 1, end, 10, 0), -(float)real_of(&gs, i + 1, end, 20, 0), 0, 0);
			i_IG_vect_block_get_entitycont(block, &block_container);
		} else if (section == 3 && strcmp(g->value, "ENDBLK") == 0) {
			block_container = NULL;
		} else if ((section == 3 && block_container) || section == 4) {
			read_entity(&r, section == 3 ? block_container : container, &gs, i, end, &next);
			i = next;
			continue;
		}
		i = end;
	}
	free_groups(&gs);
	for (i = 0; i < r.nhidden; i++)
		free(r.hidden_layers[i]);
	free(r.hidden_layers);

	/* The page shows the header's extent, or else the extent of what was read. */
	if (extent_known < 2 || !(extent.xmax > extent.xmin) || !(extent.ymax > extent.ymin))
		igv_extent(r.drawing, &extent);
	i_IG_vect_view_set_minmax(view, &extent);

	if (width <= 0)
		width = 512;
	state->Width = width;
	state->Height = extent.xmax > extent.xmin ?
		(int)lround(width * (extent.ymax - extent.ymin) / (extent.xmax - extent.xmin)) : width;
	if (state->Height < 1)
		state->Height = 1;
	state->ColorSpaceID = 1;
	state->Bpp = 24;
	state->pdrwng = r.drawing;
	state->lpBuffer = NULL;
	return 0;
}

int CAD_read_memory_dotnet(const unsigned char *buffer, int size, int width, const char *fontPath,
	int showHidden, int bkColor, const char *password, read_state *state)
{
	(void)fontPath;
	(void)password;
	if (!buffer || size <= 0 || !state) {
		igv_error_add(&errors, CAD_ERROR_FORMAT, "No drawing data was given.");
		return CAD_ERROR_FORMAT;
	}
	if (DWG_detect(NULL, buffer, (unsigned int)size)) {
		igv_error_add(&errors, CAD_ERROR_DWG, "DWG drawings (%.6s) are not read by this engine.", (const char *)buffer);
		return CAD_ERROR_DWG;
	}
	return read_dxf(buffer, size, width, showHidden, bkColor, state);
}

int CAD_read_dotnet(const char *fileName, int width, const char *fontPath, int showHidden, int bkColor,
	const char *password, read_state *state)
{
	FILE *f = fileName ? fopen(fileName, "rb") : NULL;
	unsigned char *data;
	long size;
	int result;
	if (!f) {
		igv_error_add(&errors, CAD_ERROR_FILE, "The file %s cannot be opened.", fileName ? fileName : "");
		return CAD_ERROR_FILE;
	}
	fseek(f, 0, SEEK_END);
	size = ftell(f);
	fseek(f, 0, SEEK_SET);
	data = malloc(size > 0 ? (size_t)size : 1);
	if (!data || fread(data, 1, (size_t)size, f) != (size_t)size) {
		fclose(f);
		free(data);
		igv_error_add(&errors, CAD_ERROR_FILE, "The file %s cannot be read.", fileName);
		return CAD_ERROR_FILE;
	}
	fclose(f);
	result = CAD_read_memory_dotnet(data, (int)size, width, fontPath, showHidden, bkColor, password, state);
	free(data);
	return result;
}

/* ---------- writing ---------- */

typedef struct { char *data; int length, capacity; } text_out;

static void out(text_out *o, const char *format, ...) __attribute__((format(printf, 2, 3)));

#include <stdarg.h>
static void out(text_out *o, const char *format, ...)
{
	va_list args;
	int n;
	for (;;) {
		int room = o->capacity - o->length;
		va_start(args, format);
		n = vsnprintf(o->data ? o->data + o->length : NULL, o->data ? (size_t)room : 0, format, args);
		va_end(args);
		if (o->data && n < room) {
			o->length += n;
			return;
		}
		o->capacity = (o->capacity + n + 1) * 2;
		if (!(o->data = realloc(o->data, (size_t)o->capacity)))
			return;
	}
}

static void apply(const float *m, float x, float y, double *tx, double *ty)
{
	*tx = x * m[0] + y * m[4] + m[12];
	*ty = x * m[1] + y * m[5] + m[13];
}

static void mul(const float *a, const float *b, float *r)
{
	int i, j, k;
	for (i = 0; i < 4; i++)
		for (j = 0; j < 4; j++) {
			r[i * 4 + j] = 0;
			for (k = 0; k < 4; k++)
				r[i * 4 + j] += a[i * 4 + k] * b[k * 4 + j];
		}
}

/* ACI of an exact match among 1-9, 7 for black or white, and the true colour beside it. */
static void color_groups(text_out *o, igv_color c)
{
	int i, index = 7;
	for (i = 1; i < 10; i++)
		if (aci[i][0] == c.r && aci[i][1] == c.g && aci[i][2] == c.b)
			index = i;
	if (c.r == 0 && c.g == 0 && c.b == 0)
		index = 7;
	out(o, "  8\n0\n 62\n%d\n420\n%ld\n", index, ((long)c.r << 16) | ((long)c.g << 8) | c.b);
}

static void polyline_start(text_out *o, igv_color c, int closed)
{
	out(o, "  0\nPOLYLINE\n");
	color_groups(o, c);
	out(o, " 66\n1\n 10\n0.0\n 20\n0.0\n 30\n0.0\n 70\n%d\n", closed ? 1 : 0);
}

static void polyline_vertex(text_out *o, double x, double y)
{
	out(o, "  0\nVERTEX\n  8\n0\n 10\n%.10g\n 20\n%.10g\n 30\n0.0\n", x, y);
}

static void polyline_end(text_out *o)
{
	out(o, "  0\nSEQEND\n  8\n0\n");
}

/* An arc or ellipse as a polyline, in entity coordinates through m. */
static void curve_polyline(text_out *o, const float *m, igv_entity *e, double start, double sweep, int closed)
{
	int i, steps = 64;
	double x, y;
	polyline_start(o, e->drawcolor.c, closed);
	for (i = 0; i <= steps - (closed ? 1 : 0); i++) {
		double a = start + sweep * i / steps;
		apply(m, (float)(e->rx * cos(a)), (float)(e->ry * sin(a)), &x, &y);
		polyline_vertex(o, x, y);
	}
	polyline_end(o);
}

static void write_entity(text_out *o, igv_entity *e, const float *parent, int depth)
{
	float m[16];
	double x, y, x2, y2;
	int i, j;
	if (!e || e->deleted || depth > 32)
		return;
	mul(e->m, parent, m);
	switch (e->type) {
	case IGV_BLOCK:
		for (i = 0; i < e->children.count; i++)
			write_entity(o, e->children.e[i], m, depth + 1);
		return;
	case IGV_FIGURE:
		for (j = 0; j < e->nregions; j++)
			for (i = 0; i < e->regions[j]->count; i++)
				write_entity(o, e->regions[j]->e[i], m, depth + 1);
		return;
	case IGV_INSERTION:
	case IGV_VIEWPORT:
		write_entity(o, e->ref, m, depth + 1);
		return;
	case IGV_EASYLINE:
		apply(m, e->p[0].x, e->p[0].y, &x, &y);
		apply(m, e->p[1].x, e->p[1].y, &x2, &y2);
		out(o, "  0\nLINE\n");
		color_groups(o, e->drawcolor.c);
		out(o, " 10\n%.10g\n 20\n%.10g\n 30\n0.0\n 11\n%.10g\n 21\n%.10g\n 31\n0.0\n", x, y, x2, y2);
		return;
	case IGV_SOLID:
		out(o, "  0\nSOLID\n");
		color_groups(o, e->drawcolor.c);
		for (i = 0; i < 4; i++) {
			apply(m, e->p[i].x, e->p[i].y, &x, &y);
			out(o, " %d\n%.10g\n %d\n%.10g\n %d\n0.0\n", 10 + i, x, 20 + i, y, 30 + i);
		}
		return;
	case IGV_ELLIPSE:
	case IGV_ARC: {
		/* A circle or circular arc stays one when the transform keeps shapes (rotation, even
		 * scale, move); anything else is written as a polyline. */
		double a = m[0], b = m[1], c = m[4], d = m[5];
		double sx = sqrt(a * a + b * b), sy = sqrt(c * c + d * d), det = a * d - b * c;
		int similar = fabs(sx - sy) < 1e-4 * (sx + sy) && fabs(a * c + b * d) < 1e-4 * (sx * sy + 1e-12);
		double rotation = atan2(b, a), start = e->start, end = e->end, sweep;
		int ccw = !e->clockwise;
		if (e->type == IGV_ELLIPSE) {
			start = 0;
			end = 2 * M_PI;
		}
		sweep = end - start;
		if (ccw) {
			while (sweep <= 0) sweep += 2 * M_PI;
			while (sweep > 2 * M_PI) sweep -= 2 * M_PI;
		} else {
			while (sweep >= 0) sweep -= 2 * M_PI;
			while (sweep < -2 * M_PI) sweep += 2 * M_PI;
		}
		if (!similar || fabs(e->rx - e->ry) > 1e-6 * (fabs(e->rx) + 1)) {
			curve_polyline(o, m, e, start, sweep, e->type == IGV_ELLIPSE || e->closetype != 0);
			return;
		}
		apply(m, 0, 0, &x, &y);
		if (e->type == IGV_ELLIPSE || fabs(fabs(sweep) - 2 * M_PI) < 1e-9) {
			out(o, "  0\nCIRCLE\n");
			color_groups(o, e->drawcolor.c);
			out(o, " 10\n%.10g\n 20\n%.10g\n 30\n0.0\n 40\n%.10g\n", x, y, e->rx * sx);
			return;
		}
		if (det < 0) {
			/* A mirror turns the sweep around. */
			start = -start;
			sweep = -sweep;
		}
		start += rotation;
		if (sweep < 0) {
			start += sweep;
			sweep = -sweep;
		}
		out(o, "  0\nARC\n");
		color_groups(o, e->drawcolor.c);
		out(o, " 10\n%.10g\n 20\n%.10g\n 30\n0.0\n 40\n%.10g\n 50\n%.10g\n 51\n%.10g\n", x, y, e->rx * sx,
			fmod(start / deg + 720.0, 360.0), fmod((start + sweep) / deg + 720.0, 360.0));
		return;
	}
	case IGV_TEXT: {
		double rotation = atan2(m[1], m[0]), scale = sqrt(m[0] * m[0] + m[1] * m[1]);
		for (i = 0; i < e->ntextobjs; i++) {
			igv_textobj *t = e->textobjs[i];
			float h = t->fontheight;
			apply(m, (float)(sin(e->baseline) * 1.5 * h * i), (float)(-cos(e->baseline) * 1.5 * h * i), &x, &y);
			out(o, "  0\nTEXT\n");
			color_groups(o, t->color.c);
			out(o, " 10\n%.10g\n 20\n%.10g\n 30\n0.0\n 40\n%.10g\n  1\n%s\n 50\n%.10g\n", x, y, h * scale, t->text,
				fmod((e->baseline + rotation) / deg + 720.0, 360.0));
		}
		return;
	}
	case IGV_BEZIER: {
		/* Pieces of the curve's degree (all its points but one when unset) that share their end
		 * points, each in its steps. */
		int n = e->degree > 0 && e->degree < e->npoints ? e->degree : e->npoints - 1, steps = e->steps > 0 ? e->steps : 10, piece;
		if (e->npoints < 2)
			return;
		polyline_start(o, e->drawcolor.c, 0);
		apply(m, e->points[0].x, e->points[0].y, &x, &y);
		polyline_vertex(o, x, y);
		for (piece = 0; piece + n < e->npoints; piece += n) {
			int s;
			for (s = 1; s <= steps; s++) {
				double t = (double)s / steps, px[16], py[16];
				int k, l, count = n + 1 > 16 ? 16 : n + 1;
				for (k = 0; k < count; k++) {
					px[k] = e->points[piece + k].x;
					py[k] = e->points[piece + k].y;
				}
				for (l = 1; l < count; l++)
					for (k = 0; k < count - l; k++) {
						px[k] = px[k] * (1 - t) + px[k + 1] * t;
						py[k] = py[k] * (1 - t) + py[k + 1] * t;
					}
				apply(m, (float)px[0], (float)py[0], &x, &y);
				polyline_vertex(o, x, y);
			}
		}
		polyline_end(o);
		return;
	}
	default:
		break;
	}
	/* Polylines: each contour, cut after hidden vertices; a contour that ends where it starts is
	 * written closed. */
	if (e->type != IGV_POLYLINE && e->type != IGV_POLYLINEEX && e->type != IGV_CONNECTION)
		return;
	for (j = 0; j < e->ncontours; j++) {
		igv_vertices *v = e->contours[j];
		int first = 0;
		while (first < v->count) {
			int last = first, closed;
			while (last < v->count - 1 && !v->hidden[last])
				last++;
			closed = last - first >= 3 && v->v[first].p.x == v->v[last].p.x && v->v[first].p.y == v->v[last].p.y;
			if (last > first) {
				polyline_start(o, e->drawcolor.c, closed || e->type == IGV_POLYLINEEX);
				for (i = first; i <= last - (closed ? 1 : 0); i++) {
					apply(m, v->v[i].p.x, v->v[i].p.y, &x, &y);
					polyline_vertex(o, x, y);
				}
				polyline_end(o);
			}
			first = last + 1;
		}
	}
}

int CAD_write_dotnet(void *drawing, void **buffer, int *size, const char *version, int format)
{
	igv_drawing *d = drawing;
	text_out o = { NULL, 0, 0 };
	float id[16] = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
	igv_minmax extent;
	cad_buffer *result;
	(void)version;
	*buffer = NULL;
	*size = 0;
	if (!d || d->kind != K_DRAWING) {
		igv_error_add(&errors, CAD_ERROR_FORMAT, "No drawing was given.");
		return CAD_ERROR_FORMAT;
	}
	if (format != 1) {
		igv_error_add(&errors, CAD_ERROR_DWG, "DWG drawings are not written by this engine.");
		return CAD_ERROR_DWG;
	}
	igv_extent(d, &extent);
	out(&o, "999\nDXF written by the CAD engine stand-in\n");
	out(&o, "  0\nSECTION\n  2\nHEADER\n  9\n$ACADVER\n  1\nAC1009\n");
	out(&o, "  9\n$EXTMIN\n 10\n%.10g\n 20\n%.10g\n 30\n0.0\n", extent.xmin, extent.ymin);
	out(&o, "  9\n$EXTMAX\n 10\n%.10g\n 20\n%.10g\n 30\n0.0\n  0\nENDSEC\n", extent.xmax, extent.ymax);
	out(&o, "  0\nSECTION\n  2\nENTITIES\n");
	if (d->nviews > 0)
		write_entity(&o, d->views[0]->content, id, 0);
	out(&o, "  0\nENDSEC\n  0\nEOF\n");
	if (!o.data || !(result = malloc(sizeof(cad_buffer) + (size_t)o.length))) {
		free(o.data);
		igv_error_add(&errors, CAD_ERROR_MEMORY, "Out of memory.");
		return CAD_ERROR_MEMORY;
	}
	result->kind = K_CADBUF;
	result->size = o.length;
	memcpy(result->data, o.data, (size_t)o.length);
	free(o.data);
	*buffer = result;
	*size = o.length;
	return 0;
}

/* Copies the whole buffer; output must hold the size CAD_write_dotnet gave. */
void CADBUF_copyto(void *buffer, unsigned char *output)
{
	cad_buffer *b = buffer;
	if (b && b->kind == K_CADBUF && output)
		memcpy(output, b->data, (size_t)b->size);
}

void CADBUF_destroy(void *buffer)
{
	cad_buffer *b = buffer;
	if (b && b->kind == K_CADBUF) {
		b->kind = 0;
		free(b);
	}
}
