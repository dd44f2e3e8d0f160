/* STAND-IN for the native vector engine igvect19nu (outside code, not in this tree): the helpers
 * the other stand-ins share. A drawing written as text and read back (the DWF stand-in keeps its
 * vector pages in this form; it is the stand-in's own, not a published format), and the extent of
 * a drawing's first view. One line a record, tokens separated by blanks, names in hex:
 *   IGVECT 1
 *   linetype PATTERN LENGTH | filltype PATTERN MATERIAL | font WEIGHT ITALIC VECTOR FACE
 *   entity TYPE ID, then its records (m, attr, arc, points, children, ref, contour + v,
 *   region, text, textobj, bezier, knots, raster, viewport), then end
 *   view CONTENT XMIN XMAX YMIN YMAX ZMIN ZMAX R G B A
 * Entities are numbered in order of appearance; references name those numbers (-1 for none). */
#include "igvect.h"
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int i_IG_vect_drwng_get_linetypeindex(void *drawing, int pattern, float length, int *index);
int i_IG_vect_drwng_get_filltypeindex(void *drawing, int pattern, int material, int *index);
int i_IG_vect_drwng_create_font(void *drawing, const char *typeface, int weight, int italic, int isvector, void **font);
int i_IG_vect_polylineex_set_contour(void *polyline, int index);
int i_IG_vect_figure_set_region(void *figure, int region);
int i_IG_vect_beziercurve_add_point(void *e, igv_point3 *p);
int i_IG_vect_dblcont_add_value(void *container, float value);
int i_IG_vect_raster_init(void *e, int width, int height);

typedef struct { char *data; int length, capacity; } out_buffer;

static void put(out_buffer *out, const char *format, ...) __attribute__((format(printf, 2, 3)));

#include <stdarg.h>
static void put(out_buffer *out, const char *format, ...)
{
	va_list args;
	int n;
	for (;;) {
		int room = out->capacity - out->length;
		va_start(args, format);
		n = vsnprintf(out->data ? out->data + out->length : NULL, out->data ? (size_t)room : 0, format, args);
		va_end(args);
		if (out->data && n < room) {
			out->length += n;
			return;
		}
		out->capacity = (out->capacity + n + 1) * 2;
		out->data = realloc(out->data, (size_t)out->capacity);
		if (!out->data)
			return;
	}
}

static void put_name(out_buffer *out, const char *name)
{
	const unsigned char *p = (const unsigned char *)(name ? name : "");
	put(out, " ");
	if (!*p)
		put(out, "-");
	for (; *p; p++)
		put(out, "%02x", *p);
}

static int entity_number(igv_entity *e)
{
	return e ? e->index : -1;
}

int igv_write_text(void *drawing, char **text, int *length)
{
	igv_drawing *d = drawing;
	out_buffer out = { NULL, 0, 0 };
	int i, j, k;
	if (!d || d->kind != K_DRAWING)
		return IGV_BAD_HANDLE;
	put(&out, "IGVECT 1\n");
	for (i = 0; i < d->nlinetypes; i++)
		put(&out, "linetype %d %.9g\n", d->linetypes[i]->pattern, d->linetypes[i]->length);
	for (i = 0; i < d->nfilltypes; i++)
		put(&out, "filltype %d %d\n", d->filltypes[i]->pattern, d->filltypes[i]->material);
	for (i = 0; i < d->nfonts; i++) {
		put(&out, "font %d %d %d", d->fonts[i]->weight, d->fonts[i]->italic, d->fonts[i]->isvector);
		put_name(&out, d->fonts[i]->face);
		put(&out, "\n");
	}
	for (i = 0; i < d->nentities; i++) {
		igv_entity *e = d->entities[i];
		put(&out, "entity %d", e->type);
		put_name(&out, e->id);
		put(&out, "\nm");
		for (j = 0; j < 16; j++)
			put(&out, " %.9g", e->m[j]);
		put(&out, "\nattr %u %u %u %u %d %u %u %u %u %d %d %d %.9g %d\n",
			e->drawcolor.c.r, e->drawcolor.c.g, e->drawcolor.c.b, e->drawcolor.c.a, e->drawcolor.flags,
			e->fillcolor.c.r, e->fillcolor.c.g, e->fillcolor.c.b, e->fillcolor.c.a, e->fillcolor.flags,
			e->linetype, e->filltype, e->thickness, e->deleted);
		put(&out, "arc %.9g %.9g %.9g %.9g %d %d\npoints", e->rx, e->ry, e->start, e->end, e->clockwise, e->closetype);
		for (j = 0; j < 4; j++)
			put(&out, " %.9g %.9g %.9g", e->p[j].x, e->p[j].y, e->p[j].z);
		put(&out, "\nchildren %d", e->children.count);
		for (j = 0; j < e->children.count; j++)
			put(&out, " %d", entity_number(e->children.e[j]));
		put(&out, "\nref %d\n", entity_number(e->ref));
		for (j = 0; j < e->ncontours; j++) {
			igv_vertices *v = e->contours[j];
			put(&out, "contour %d\n", v->count);
			for (k = 0; k < v->count; k++)
				put(&out, "v %.9g %.9g %.9g %u %d %.9g %.9g %.9g\n", v->v[k].p.x, v->v[k].p.y, v->v[k].p.z,
					v->v[k].flags, v->hidden[k], v->bulge[k], v->thickness[k], v->weight[k]);
		}
		for (j = 0; j < e->nregions; j++) {
			put(&out, "region %d", e->regions[j]->count);
			for (k = 0; k < e->regions[j]->count; k++)
				put(&out, " %d", entity_number(e->regions[j]->e[k]));
			put(&out, "\n");
		}
		put(&out, "text %d %.9g %.9g %.9g %.9g %.9g\n", e->alignment, e->baseline,
			e->alignpoint.x, e->alignpoint.y, e->restrictpoint.x, e->restrictpoint.y);
		for (j = 0; j < e->ntextobjs; j++) {
			igv_textobj *t = e->textobjs[j];
			int font = -1;
			for (k = 0; k < d->nfonts; k++)
				if (d->fonts[k] == t->font)
					font = k;
			put(&out, "textobj %.9g %.9g %.9g %.9g %.9g %u %u %u %u %d %d", t->fontwidth, t->fontheight,
				t->charbase, t->charup, t->spacing, t->color.c.r, t->color.c.g, t->color.c.b, t->color.c.a,
				t->color.flags, font);
			put_name(&out, t->text);
			put(&out, "\n");
		}
		put(&out, "bezier %d %d %d", e->degree, e->steps, e->npoints);
		for (j = 0; j < e->npoints; j++)
			put(&out, " %.9g %.9g %.9g", e->points[j].x, e->points[j].y, e->points[j].z);
		put(&out, "\nknots %d %d", e->order, e->knots.count);
		for (j = 0; j < e->knots.count; j++)
			put(&out, " %.9g", e->knots.v[j]);
		put(&out, "\n");
		if (e->rdata) {
			put(&out, "raster %d %d ", e->rwidth, e->rheight);
			for (j = 0; j < e->rwidth * e->rheight; j++)
				put(&out, "%02x%02x%02x%02x", e->rdata[j].r, e->rdata[j].g, e->rdata[j].b, e->rdata[j].a);
			put(&out, "\n");
		}
		put(&out, "viewport %.9g %.9g %.9g %.9g %.9g %.9g %.9g %.9g %.9g %.9g %.9g %.9g\nend\n",
			e->vpmin.x, e->vpmin.y, e->vpmin.z, e->vpmax.x, e->vpmax.y, e->vpmax.z,
			e->viewmin.x, e->viewmin.y, e->viewmin.z, e->viewmax.x, e->viewmax.y, e->viewmax.z);
	}
	for (i = 0; i < d->nviews; i++) {
		igv_view *v = d->views[i];
		put(&out, "view %d %.9g %.9g %.9g %.9g %.9g %.9g %u %u %u %u\n", entity_number(v->content),
			v->minmax.xmin, v->minmax.xmax, v->minmax.ymin, v->minmax.ymax, v->minmax.zmin, v->minmax.zmax,
			v->bkcolor.r, v->bkcolor.g, v->bkcolor.b, v->bkcolor.a);
	}
	if (!out.data)
		return IGV_NO_MEMORY;
	*text = out.data;
	*length = out.length;
	return IGV_OK;
}

/* ---------- reading ---------- */

typedef struct { const char *p, *end; } cursor;

static int next_token(cursor *c, char *token, int size)
{
	int n = 0;
	while (c->p < c->end && (*c->p == ' ' || *c->p == '\t' || *c->p == '\r'))
		c->p++;
	if (c->p >= c->end || *c->p == '\n')
		return 0;
	while (c->p < c->end && *c->p != ' ' && *c->p != '\t' && *c->p != '\r' && *c->p != '\n') {
		if (n < size - 1)
			token[n++] = *c->p;
		c->p++;
	}
	token[n] = 0;
	return 1;
}

static void next_line(cursor *c)
{
	while (c->p < c->end && *c->p != '\n')
		c->p++;
	if (c->p < c->end)
		c->p++;
}

static double number(cursor *c)
{
	char token[64];
	return next_token(c, token, sizeof token) ? strtod(token, NULL) : 0.0;
}

static int integer(cursor *c)
{
	return (int)number(c);
}

/* A hex name; "-" is the empty one. The result is malloc'd. */
static char *name(cursor *c)
{
	char *token = malloc((size_t)(c->end - c->p) + 1), *out;
	int i, n;
	if (!token)
		return NULL;
	if (!next_token(c, token, (int)(c->end - c->p) + 1) || strcmp(token, "-") == 0) {
		token[0] = 0;
		return token;
	}
	n = (int)strlen(token) / 2;
	out = token;
	for (i = 0; i < n; i++) {
		unsigned int byte = 0;
		sscanf(token + 2 * i, "%2x", &byte);
		out[i] = (char)byte;
	}
	out[n] = 0;
	return out;
}

static igv_entity *entity_at(igv_drawing *d, int number)
{
	return number >= 0 && number < d->nentities ? d->entities[number] : NULL;
}

void *igv_read_text(const char *text, int length)
{
	cursor c = { text, text + length };
	char word[32];
	void *handle;
	igv_drawing *d;
	igv_entity *e = NULL;
	int pass, i, n, index, numbered, contours_read = 0, regions_read = 0, textobjs_read = 0;
	if (length < 8 || strncmp(text, "IGVECT 1", 8) != 0)
		return NULL;
	if (i_IG_vect_data_create(&handle) != IGV_OK)
		return NULL;
	d = handle;
	/* The first pass makes the entities, so the second can resolve references to later ones. */
	for (pass = 0; pass < 2; pass++) {
		c.p = text;
		next_line(&c);
		numbered = 0;
		while (c.p < c.end) {
			const char *line = c.p;
			if (!next_token(&c, word, sizeof word)) {
				next_line(&c);
				continue;
			}
			if (pass == 0) {
				if (strcmp(word, "entity") == 0) {
					int type = integer(&c);
					char *id = name(&c);
					i_IG_vect_drwng_create_entity(d, type, id, &handle);
					free(id);
				}
				next_line(&c);
				continue;
			}
			if (strcmp(word, "linetype") == 0) {
				int pattern = integer(&c);
				i_IG_vect_drwng_get_linetypeindex(d, pattern, (float)number(&c), &index);
			} else if (strcmp(word, "filltype") == 0) {
				int pattern = integer(&c);
				i_IG_vect_drwng_get_filltypeindex(d, pattern, integer(&c), &index);
			} else if (strcmp(word, "font") == 0) {
				int weight = integer(&c), italic = integer(&c), vector = integer(&c);
				char *face = name(&c);
				i_IG_vect_drwng_create_font(d, face, weight, italic, vector, &handle);
				free(face);
			} else if (strcmp(word, "entity") == 0) {
				e = entity_at(d, numbered++);
				contours_read = regions_read = textobjs_read = 0;
			} else if (strcmp(word, "view") == 0) {
				igv_view *v;
				i_IG_vect_drwng_create_view(d, &handle);
				v = handle;
				v->content = entity_at(d, integer(&c));
				v->minmax.xmin = (float)number(&c); v->minmax.xmax = (float)number(&c);
				v->minmax.ymin = (float)number(&c); v->minmax.ymax = (float)number(&c);
				v->minmax.zmin = (float)number(&c); v->minmax.zmax = (float)number(&c);
				v->bkcolor.r = (unsigned char)integer(&c); v->bkcolor.g = (unsigned char)integer(&c);
				v->bkcolor.b = (unsigned char)integer(&c); v->bkcolor.a = (unsigned char)integer(&c);
			} else if (e && strcmp(word, "m") == 0) {
				for (i = 0; i < 16; i++)
					e->m[i] = (float)number(&c);
			} else if (e && strcmp(word, "attr") == 0) {
				e->drawcolor.c.r = (unsigned char)integer(&c); e->drawcolor.c.g = (unsigned char)integer(&c);
				e->drawcolor.c.b = (unsigned char)integer(&c); e->drawcolor.c.a = (unsigned char)integer(&c);
				e->drawcolor.flags = integer(&c);
				e->fillcolor.c.r = (unsigned char)integer(&c); e->fillcolor.c.g = (unsigned char)integer(&c);
				e->fillcolor.c.b = (unsigned char)integer(&c); e->fillcolor.c.a = (unsigned char)integer(&c);
				e->fillcolor.flags = integer(&c);
				e->linetype = integer(&c);
				e->filltype = integer(&c);
				e->thickness = (float)number(&c);
				e->deleted = integer(&c);
			} else if (e && strcmp(word, "arc") == 0) {
				e->rx = (float)number(&c); e->ry = (float)number(&c);
				e->start = (float)number(&c); e->end = (float)number(&c);
				e->clockwise = integer(&c); e->closetype = integer(&c);
			} else if (e && strcmp(word, "points") == 0) {
				for (i = 0; i < 4; i++) {
					e->p[i].x = (float)number(&c); e->p[i].y = (float)number(&c); e->p[i].z = (float)number(&c);
				}
			} else if (e && strcmp(word, "children") == 0) {
				n = integer(&c);
				for (i = 0; i < n; i++) {
					igv_entity *child = entity_at(d, integer(&c));
					if (child)
						i_IG_vect_entcont_add_entity(&e->children, child);
				}
			} else if (e && strcmp(word, "ref") == 0) {
				e->ref = entity_at(d, integer(&c));
			} else if (e && strcmp(word, "contour") == 0) {
				/* A polyline is made with one empty contour: the first record fills it. */
				if (contours_read >= e->ncontours)
					i_IG_vect_polylineex_set_contour(e, contours_read);
				e->contour = contours_read++;
			} else if (e && strcmp(word, "v") == 0 && e->ncontours) {
				igv_vertex vertex;
				igv_vertices *v = e->contours[e->contour];
				int hidden;
				float bulge, thickness, weight;
				vertex.p.x = (float)number(&c); vertex.p.y = (float)number(&c); vertex.p.z = (float)number(&c);
				vertex.flags = (unsigned int)number(&c);
				hidden = integer(&c);
				bulge = (float)number(&c); thickness = (float)number(&c); weight = (float)number(&c);
				i_IG_vect_vertexcont_create_vertex_ex1(v, &index);
				i_IG_vect_vertexcont_set_vertex_value(v, index, &vertex);
				v->hidden[index] = hidden;
				v->bulge[index] = bulge;
				v->thickness[index] = thickness;
				v->weight[index] = weight;
			} else if (e && strcmp(word, "region") == 0) {
				int target = regions_read++;
				if (target >= e->nregions)
					i_IG_vect_figure_set_region(e, target);
				n = integer(&c);
				for (i = 0; i < n; i++) {
					igv_entity *child = entity_at(d, integer(&c));
					if (child)
						i_IG_vect_entcont_add_entity(e->regions[target], child);
				}
				e->region = 0;
			} else if (e && strcmp(word, "text") == 0) {
				e->alignment = integer(&c);
				e->baseline = (float)number(&c);
				e->alignpoint.x = (float)number(&c); e->alignpoint.y = (float)number(&c);
				e->restrictpoint.x = (float)number(&c); e->restrictpoint.y = (float)number(&c);
			} else if (e && strcmp(word, "textobj") == 0) {
				igv_textobj *t;
				int font;
				char *value;
				/* A text is made with its first text object: the first record fills it. */
				if (textobjs_read < e->ntextobjs)
					handle = e->textobjs[textobjs_read];
				else
					i_IG_vect_text_create_textobj(e, -1, &handle);
				textobjs_read++;
				t = handle;
				t->fontwidth = (float)number(&c); t->fontheight = (float)number(&c);
				t->charbase = (float)number(&c); t->charup = (float)number(&c); t->spacing = (float)number(&c);
				t->color.c.r = (unsigned char)integer(&c); t->color.c.g = (unsigned char)integer(&c);
				t->color.c.b = (unsigned char)integer(&c); t->color.c.a = (unsigned char)integer(&c);
				t->color.flags = integer(&c);
				font = integer(&c);
				t->font = font >= 0 && font < d->nfonts ? d->fonts[font] : NULL;
				value = name(&c);
				i_IG_vect_textobj_set_text(t, value);
				free(value);
			} else if (e && strcmp(word, "bezier") == 0) {
				e->degree = integer(&c);
				e->steps = integer(&c);
				n = integer(&c);
				for (i = 0; i < n; i++) {
					igv_point3 p;
					p.x = (float)number(&c); p.y = (float)number(&c); p.z = (float)number(&c);
					i_IG_vect_beziercurve_add_point(e, &p);
				}
			} else if (e && strcmp(word, "knots") == 0) {
				e->order = integer(&c);
				n = integer(&c);
				for (i = 0; i < n; i++)
					i_IG_vect_dblcont_add_value(&e->knots, (float)number(&c));
			} else if (e && strcmp(word, "raster") == 0) {
				int width = integer(&c), height = integer(&c);
				char *hex = malloc((size_t)(c.end - c.p) + 1);
				if (hex && i_IG_vect_raster_init(e, width, height) == IGV_OK && next_token(&c, hex, (int)(c.end - c.p) + 1)) {
					for (i = 0; i < width * height && (size_t)(8 * i + 8) <= strlen(hex); i++) {
						unsigned int r, g, b, a;
						sscanf(hex + 8 * i, "%2x%2x%2x%2x", &r, &g, &b, &a);
						e->rdata[i].r = (unsigned char)r; e->rdata[i].g = (unsigned char)g;
						e->rdata[i].b = (unsigned char)b; e->rdata[i].a = (unsigned char)a;
					}
				}
				free(hex);
			} else if (e && strcmp(word, "viewport") == 0) {
				igv_point3 *q[4] = { &e->vpmin, &e->vpmax, &e->viewmin, &e->viewmax };
				for (i = 0; i < 4; i++) {
					q[i]->x = (float)number(&c); q[i]->y = (float)number(&c); q[i]->z = (float)number(&c);
				}
			} else if (strcmp(word, "end") == 0) {
				if (e)
					e->contour = 0;
				e = NULL;
			} else {
				/* An unknown record: the text is not this form. */
				(void)line;
				i_IG_vect_data_destroy(d);
				return NULL;
			}
			next_line(&c);
		}
	}
	return d;
}

/* ---------- extent ---------- */

static void include(igv_minmax *box, int *any, const float *m, float x, float y, float z)
{
	float tx = x * m[0] + y * m[4] + z * m[8] + m[12];
	float ty = x * m[1] + y * m[5] + z * m[9] + m[13];
	if (!*any) {
		box->xmin = box->xmax = tx;
		box->ymin = box->ymax = ty;
		*any = 1;
		return;
	}
	if (tx < box->xmin) box->xmin = tx;
	if (tx > box->xmax) box->xmax = tx;
	if (ty < box->ymin) box->ymin = ty;
	if (ty > box->ymax) box->ymax = ty;
}

static void combine(const float *a, const float *b, float *r)
{
	int i, j, k;
	for (i = 0; i < 4; i++)
		for (j = 0; j < 4; j++) {
			r[i * 4 + j] = 0.0f;
			for (k = 0; k < 4; k++)
				r[i * 4 + j] += a[i * 4 + k] * b[k * 4 + j];
		}
}

static void extent_of(igv_entity *e, const float *parent, igv_minmax *box, int *any, int depth)
{
	float m[16];
	int i, j;
	if (!e || e->deleted || depth > 32)
		return;
	combine(e->m, parent, m);
	switch (e->type) {
	case IGV_BLOCK:
		for (i = 0; i < e->children.count; i++)
			extent_of(e->children.e[i], m, box, any, depth + 1);
		break;
	case IGV_FIGURE:
		for (j = 0; j < e->nregions; j++)
			for (i = 0; i < e->regions[j]->count; i++)
				extent_of(e->regions[j]->e[i], m, box, any, depth + 1);
		break;
	case IGV_INSERTION:
	case IGV_VIEWPORT:
		extent_of(e->ref, m, box, any, depth + 1);
		break;
	case IGV_EASYLINE:
		include(box, any, m, e->p[0].x, e->p[0].y, e->p[0].z);
		include(box, any, m, e->p[1].x, e->p[1].y, e->p[1].z);
		break;
	case IGV_SOLID:
	case IGV_RASTER:
		for (i = 0; i < 4; i++)
			include(box, any, m, e->p[i].x, e->p[i].y, e->p[i].z);
		break;
	case IGV_ELLIPSE:
	case IGV_ARC:
		for (i = 0; i < 64; i++) {
			double a = 2 * M_PI * i / 64;
			include(box, any, m, (float)(e->rx * cos(a)), (float)(e->ry * sin(a)), 0.0f);
		}
		break;
	case IGV_TEXT:
		for (i = 0; i < e->ntextobjs; i++) {
			float h = e->textobjs[i]->fontheight, w = (float)strlen(e->textobjs[i]->text) * h * 0.6f;
			include(box, any, m, 0.0f, -1.5f * h * (float)i, 0.0f);
			include(box, any, m, w, h - 1.5f * h * (float)i, 0.0f);
		}
		break;
	case IGV_BEZIER:
		for (i = 0; i < e->npoints; i++)
			include(box, any, m, e->points[i].x, e->points[i].y, e->points[i].z);
		break;
	default:
		for (j = 0; j < e->ncontours; j++)
			for (i = 0; i < e->contours[j]->count; i++)
				include(box, any, m, e->contours[j]->v[i].p.x, e->contours[j]->v[i].p.y, e->contours[j]->v[i].p.z);
		break;
	}
}

int igv_extent(void *drawing, igv_minmax *extent)
{
	igv_drawing *d = drawing;
	float id[16] = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
	int any = 0;
	memset(extent, 0, sizeof *extent);
	if (!d || d->kind != K_DRAWING || d->nviews == 0)
		return 0;
	extent_of(d->views[0]->content, id, extent, &any, 0);
	return any;
}
