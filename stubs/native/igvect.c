/* STAND-IN for the native vector engine igvect19nu, which is outside code not in this tree.
 * It keeps a drawing in memory: the entities created through i_IG_vect_drwng_create_entity with
 * their attributes, geometry and transforms, the blocks and containers that hold them, the views,
 * line types, fill types and fonts, and hands all of it back through the same API. Only the entry
 * points the managed code calls are here, with the signatures of their call sites. Handles are
 * pointers to the objects; each object starts with its kind, and a handle of the wrong kind is
 * refused with IGV_BAD_HANDLE. Matrices are 16 floats, row-major, applied to row vectors
 * (x' = x*m[0] + y*m[4] + z*m[8] + m[12]); a transform given with premultiply set applies before
 * the entity's matrix, otherwise after it. */
#include "igvect.h"
#include <math.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define AS(type, kindval, handle) \
	type *self = (type *)(handle); \
	if (!self || self->kind != (kindval)) return IGV_BAD_HANDLE;
#define ENT(handle) AS(igv_entity, K_ENTITY, handle)

static char *dup_text(const char *text)
{
	char *copy;
	if (!text)
		return NULL;
	copy = malloc(strlen(text) + 1);
	if (copy)
		strcpy(copy, text);
	return copy;
}

static int grow(void **items, int *capacity, int needed, size_t size)
{
	int cap = *capacity;
	void *bigger;
	if (needed <= cap)
		return 1;
	while (cap < needed)
		cap = cap ? cap * 2 : 8;
	bigger = realloc(*items, (size_t)cap * size);
	if (!bigger)
		return 0;
	*items = bigger;
	*capacity = cap;
	return 1;
}

/* ---------- errors (each stand-in keeps its own list) ---------- */

void igv_error_add(igv_errors *errors, int code, const char *format, ...)
{
	va_list args;
	int slot = errors->count < 16 ? errors->count : 15;
	errors->codes[slot] = code;
	va_start(args, format);
	vsnprintf(errors->messages[slot], sizeof errors->messages[slot], format, args);
	va_end(args);
	if (errors->count < 16)
		errors->count++;
}

int igv_error_get(igv_errors *errors, int index, int *code, unsigned char *message, int size)
{
	if (index < 0 || index >= errors->count)
		return IGV_BAD_INDEX;
	if (code)
		*code = errors->codes[index];
	if (message && size > 0) {
		strncpy((char *)message, errors->messages[index], (size_t)size - 1);
		message[size - 1] = 0;
	}
	return IGV_OK;
}

/* ---------- containers ---------- */

static igv_vertices *new_vertices(void)
{
	igv_vertices *v = calloc(1, sizeof *v);
	if (v)
		v->kind = K_VERTICES;
	return v;
}

static void free_vertices(igv_vertices *v)
{
	if (!v)
		return;
	free(v->v);
	free(v->hidden);
	free(v->bulge);
	free(v->thickness);
	free(v->weight);
	free(v);
}

static int vertices_add(igv_vertices *self, const igv_vertex *vertex, int hidden)
{
	int cap = self->capacity;
	int cap2 = cap, cap3 = cap, cap4 = cap, cap5 = cap;
	int n = self->count + 1;
	if (!grow((void **)&self->v, &cap, n, sizeof(igv_vertex)) ||
		!grow((void **)&self->hidden, &cap2, n, sizeof(int)) ||
		!grow((void **)&self->bulge, &cap3, n, sizeof(float)) ||
		!grow((void **)&self->thickness, &cap4, n, sizeof(float)) ||
		!grow((void **)&self->weight, &cap5, n, sizeof(float)))
		return IGV_NO_MEMORY;
	self->capacity = cap;
	self->v[self->count] = *vertex;
	self->hidden[self->count] = hidden;
	self->bulge[self->count] = 0.0f;
	self->thickness[self->count] = 0.0f;
	self->weight[self->count] = 1.0f;
	self->count = n;
	return IGV_OK;
}

static int entities_add(igv_entities *self, igv_entity *entity)
{
	if (!grow((void **)&self->e, &self->capacity, self->count + 1, sizeof(igv_entity *)))
		return IGV_NO_MEMORY;
	self->e[self->count++] = entity;
	return IGV_OK;
}

static igv_entities *new_entities(void)
{
	igv_entities *e = calloc(1, sizeof *e);
	if (e)
		e->kind = K_ENTITIES;
	return e;
}

/* ---------- drawing ---------- */

static igv_drawing *new_drawing(void)
{
	igv_drawing *d = calloc(1, sizeof *d);
	if (d)
		d->kind = K_DRAWING;
	return d;
}

int i_IG_vect_data_create(void **data)
{
	if (!data)
		return IGV_BAD_HANDLE;
	*data = new_drawing();
	return *data ? IGV_OK : IGV_NO_MEMORY;
}

static void free_entity(igv_entity *e)
{
	int i;
	free(e->id);
	free(e->children.e);
	for (i = 0; i < e->ncontours; i++)
		free_vertices(e->contours[i]);
	free(e->contours);
	for (i = 0; i < e->nregions; i++) {
		free(e->regions[i]->e);
		free(e->regions[i]);
	}
	free(e->regions);
	for (i = 0; i < e->ntextobjs; i++) {
		free(e->textobjs[i]->text);
		free(e->textobjs[i]);
	}
	free(e->textobjs);
	free(e->points);
	free(e->knots.v);
	free(e->rdata);
	e->kind = 0;
	free(e);
}

int i_IG_vect_data_destroy(void *data)
{
	int i;
	AS(igv_drawing, K_DRAWING, data);
	for (i = 0; i < self->nentities; i++)
		free_entity(self->entities[i]);
	for (i = 0; i < self->nviews; i++)
		free(self->views[i]);
	for (i = 0; i < self->nlinetypes; i++)
		free(self->linetypes[i]);
	for (i = 0; i < self->nfilltypes; i++)
		free(self->filltypes[i]);
	for (i = 0; i < self->nfonts; i++) {
		free(self->fonts[i]->face);
		free(self->fonts[i]);
	}
	free(self->entities);
	free(self->views);
	free(self->linetypes);
	free(self->filltypes);
	free(self->fonts);
	free(self->blob);
	self->kind = 0;
	free(self);
	return IGV_OK;
}

static void identity(float *m)
{
	memset(m, 0, 16 * sizeof(float));
	m[0] = m[5] = m[10] = m[15] = 1.0f;
}

int i_IG_vect_text_create_textobj(void *text, int index, void **textobj);

static igv_entity *new_entity(igv_drawing *d, int type, const char *id)
{
	igv_entity *e = calloc(1, sizeof *e);
	int cap = d->capacity;
	if (!e)
		return NULL;
	if (!grow((void **)&d->entities, &cap, d->nentities + 1, sizeof(igv_entity *))) {
		free(e);
		return NULL;
	}
	d->capacity = cap;
	e->kind = K_ENTITY;
	e->type = type;
	e->drawing = d;
	e->id = dup_text(id ? id : "");
	identity(e->m);
	e->drawcolor.c.a = e->fillcolor.c.a = 255;
	e->linetype = e->filltype = -1;
	e->children.kind = K_ENTITIES;
	e->knots.kind = K_FLOATS;
	e->steps = 10;
	e->index = d->nentities;
	d->entities[d->nentities++] = e;
	if (type == IGV_POLYLINE || type == IGV_POLYLINEEX || type == IGV_NURBS) {
		e->contours = malloc(sizeof(igv_vertices *));
		e->contours[0] = new_vertices();
		e->ncontours = 1;
	}
	if (type == IGV_FIGURE) {
		e->regions = malloc(sizeof(igv_entities *));
		e->regions[0] = new_entities();
		e->nregions = 1;
	}
	if (type == IGV_TEXT) {
		void *first;
		i_IG_vect_text_create_textobj(e, -1, &first);
	}
	return e;
}

int i_IG_vect_drwng_create_entity(void *drawing, int type, const char *id, void **entity)
{
	AS(igv_drawing, K_DRAWING, drawing);
	if (!entity)
		return IGV_BAD_HANDLE;
	*entity = new_entity(self, type, id);
	return *entity ? IGV_OK : IGV_NO_MEMORY;
}

int i_IG_vect_drwng_find_entityindex(void *drawing, const char *id, int start, int *index)
{
	int i;
	AS(igv_drawing, K_DRAWING, drawing);
	*index = -1;
	for (i = start < 0 ? 0 : start; i < self->nentities; i++) {
		if (strcmp(self->entities[i]->id, id ? id : "") == 0) {
			*index = i;
			return IGV_OK;
		}
	}
	return IGV_BAD_INDEX;
}

int i_IG_vect_drwng_get_entity(void *drawing, int index, void **entity)
{
	AS(igv_drawing, K_DRAWING, drawing);
	*entity = NULL;
	if (index < 0 || index >= self->nentities)
		return IGV_BAD_INDEX;
	*entity = self->entities[index];
	return IGV_OK;
}

int i_IG_vect_drwng_create_view(void *drawing, void **view)
{
	igv_view *v;
	AS(igv_drawing, K_DRAWING, drawing);
	if (!grow((void **)&self->views, &(int){self->nviews}, self->nviews + 1, sizeof(igv_view *)))
		return IGV_NO_MEMORY;
	v = calloc(1, sizeof *v);
	if (!v)
		return IGV_NO_MEMORY;
	v->kind = K_VIEW;
	v->bkcolor.r = v->bkcolor.g = v->bkcolor.b = v->bkcolor.a = 255;
	self->views[self->nviews++] = v;
	*view = v;
	return IGV_OK;
}

int i_IG_vect_drwng_get_view(void *drawing, int index, void **view)
{
	AS(igv_drawing, K_DRAWING, drawing);
	*view = NULL;
	if (index < 0 || index >= self->nviews)
		return IGV_BAD_INDEX;
	*view = self->views[index];
	return IGV_OK;
}

int i_IG_vect_drwng_get_linetypeindex(void *drawing, int pattern, float length, int *index)
{
	int i;
	igv_linetype *t;
	AS(igv_drawing, K_DRAWING, drawing);
	for (i = 0; i < self->nlinetypes; i++) {
		if (self->linetypes[i]->pattern == pattern && self->linetypes[i]->length == length) {
			*index = i;
			return IGV_OK;
		}
	}
	if (!grow((void **)&self->linetypes, &(int){self->nlinetypes}, self->nlinetypes + 1, sizeof(void *)) ||
		!(t = calloc(1, sizeof *t)))
		return IGV_NO_MEMORY;
	t->kind = K_LINETYPE;
	t->pattern = pattern;
	t->length = length;
	self->linetypes[self->nlinetypes] = t;
	*index = self->nlinetypes++;
	return IGV_OK;
}

int i_IG_vect_drwng_get_linetype(void *drawing, int index, void **linetype)
{
	AS(igv_drawing, K_DRAWING, drawing);
	*linetype = NULL;
	if (index < 0 || index >= self->nlinetypes)
		return IGV_BAD_INDEX;
	*linetype = self->linetypes[index];
	return IGV_OK;
}

int i_IG_vect_linetype_get_pattern(void *linetype, int *pattern)
{
	AS(igv_linetype, K_LINETYPE, linetype);
	*pattern = self->pattern;
	return IGV_OK;
}

int i_IG_vect_linetype_get_patternlen(void *linetype, float *length)
{
	AS(igv_linetype, K_LINETYPE, linetype);
	*length = self->length;
	return IGV_OK;
}

int i_IG_vect_drwng_get_filltypeindex(void *drawing, int pattern, int material, int *index)
{
	int i;
	igv_filltype *t;
	AS(igv_drawing, K_DRAWING, drawing);
	for (i = 0; i < self->nfilltypes; i++) {
		if (self->filltypes[i]->pattern == pattern && self->filltypes[i]->material == material) {
			*index = i;
			return IGV_OK;
		}
	}
	if (!grow((void **)&self->filltypes, &(int){self->nfilltypes}, self->nfilltypes + 1, sizeof(void *)) ||
		!(t = calloc(1, sizeof *t)))
		return IGV_NO_MEMORY;
	t->kind = K_FILLTYPE;
	t->pattern = pattern;
	t->material = material;
	self->filltypes[self->nfilltypes] = t;
	*index = self->nfilltypes++;
	return IGV_OK;
}

int i_IG_vect_drwng_create_font(void *drawing, const char *typeface, int weight, int italic, int isvector, void **font)
{
	igv_font *f;
	AS(igv_drawing, K_DRAWING, drawing);
	if (!grow((void **)&self->fonts, &(int){self->nfonts}, self->nfonts + 1, sizeof(void *)) ||
		!(f = calloc(1, sizeof *f)))
		return IGV_NO_MEMORY;
	f->kind = K_FONT;
	f->face = dup_text(typeface ? typeface : "");
	f->weight = weight;
	f->italic = italic;
	f->isvector = isvector;
	self->fonts[self->nfonts++] = f;
	*font = f;
	return IGV_OK;
}

/* The stand-in takes the licence text and checks nothing with it. */
int GPb_vect_set_license_info(const char *info)
{
	(void)info;
	return IGV_OK;
}

/* ---------- views ---------- */

int i_IG_vect_view_get_content(void *view, void **content)
{
	AS(igv_view, K_VIEW, view);
	*content = self->content;
	return IGV_OK;
}

int i_IG_vect_view_set_content(void *view, void *content)
{
	AS(igv_view, K_VIEW, view);
	if (content && ((igv_entity *)content)->kind != K_ENTITY)
		return IGV_BAD_HANDLE;
	self->content = content;
	return IGV_OK;
}

int i_IG_vect_view_get_minmax(void *view, igv_minmax *minmax)
{
	AS(igv_view, K_VIEW, view);
	*minmax = self->minmax;
	return IGV_OK;
}

int i_IG_vect_view_set_minmax(void *view, igv_minmax *minmax)
{
	AS(igv_view, K_VIEW, view);
	self->minmax = *minmax;
	return IGV_OK;
}

int i_IG_vect_view_get_bkcolor(void *view, igv_color *color)
{
	AS(igv_view, K_VIEW, view);
	*color = self->bkcolor;
	return IGV_OK;
}

int i_IG_vect_view_set_bkcolor(void *view, igv_color color)
{
	AS(igv_view, K_VIEW, view);
	self->bkcolor = color;
	return IGV_OK;
}

/* ---------- entities: common ---------- */

int i_IG_vect_ent_get_type(void *entity, int *type)
{
	ENT(entity);
	*type = self->type;
	return IGV_OK;
}

int i_IG_vect_ent_set_ID(void *entity, const char *id)
{
	ENT(entity);
	free(self->id);
	self->id = dup_text(id ? id : "");
	return IGV_OK;
}

int i_IG_vect_ent_get_deleted(void *entity, int *deleted)
{
	ENT(entity);
	*deleted = self->deleted;
	return IGV_OK;
}

int i_IG_vect_ent_get_matrix(void *entity, float *matrix)
{
	ENT(entity);
	memcpy(matrix, self->m, sizeof self->m);
	return IGV_OK;
}

int i_IG_vect_ent_set_matrix(void *entity, const float *matrix)
{
	ENT(entity);
	memcpy(self->m, matrix, sizeof self->m);
	return IGV_OK;
}

static void multiply(const float *a, const float *b, float *r)
{
	float t[16];
	int i, j, k;
	for (i = 0; i < 4; i++)
		for (j = 0; j < 4; j++) {
			t[i * 4 + j] = 0.0f;
			for (k = 0; k < 4; k++)
				t[i * 4 + j] += a[i * 4 + k] * b[k * 4 + j];
		}
	memcpy(r, t, sizeof t);
}

static void transform(igv_entity *e, const float *x, int premultiply)
{
	if (premultiply)
		multiply(x, e->m, e->m);
	else
		multiply(e->m, x, e->m);
}

int i_IG_vect_ent_move(void *entity, float x, float y, float z, int premultiply)
{
	float t[16];
	ENT(entity);
	identity(t);
	t[12] = x;
	t[13] = y;
	t[14] = z;
	transform(self, t, premultiply);
	return IGV_OK;
}

int i_IG_vect_ent_scale(void *entity, float x, float y, float z, int premultiply)
{
	float t[16];
	ENT(entity);
	identity(t);
	t[0] = x;
	t[5] = y;
	t[10] = z;
	transform(self, t, premultiply);
	return IGV_OK;
}

int i_IG_vect_ent_rotate(void *entity, float angle, float x, float y, float z, int premultiply)
{
	float t[16], c = cosf(angle), s = sinf(angle), n = sqrtf(x * x + y * y + z * z);
	float col[3][3];
	int i, j;
	ENT(entity);
	if (n == 0.0f)
		return IGV_OK;
	x /= n;
	y /= n;
	z /= n;
	/* The rotation about the axis for column vectors; a row-vector matrix is its transpose. */
	col[0][0] = c + x * x * (1 - c);     col[0][1] = x * y * (1 - c) - z * s; col[0][2] = x * z * (1 - c) + y * s;
	col[1][0] = y * x * (1 - c) + z * s; col[1][1] = c + y * y * (1 - c);     col[1][2] = y * z * (1 - c) - x * s;
	col[2][0] = z * x * (1 - c) - y * s; col[2][1] = z * y * (1 - c) + x * s; col[2][2] = c + z * z * (1 - c);
	identity(t);
	for (i = 0; i < 3; i++)
		for (j = 0; j < 3; j++)
			t[i * 4 + j] = col[j][i];
	transform(self, t, premultiply);
	return IGV_OK;
}

int i_IG_vect_ent_set_drawcolor(void *entity, igv_colorex *color) { ENT(entity); self->drawcolor = *color; return IGV_OK; }
int i_IG_vect_ent_get_drawcolor(void *entity, igv_colorex *color) { ENT(entity); *color = self->drawcolor; return IGV_OK; }
int i_IG_vect_ent_set_fillcolor(void *entity, igv_colorex *color) { ENT(entity); self->fillcolor = *color; return IGV_OK; }
int i_IG_vect_ent_get_fillcolor(void *entity, igv_colorex *color) { ENT(entity); *color = self->fillcolor; return IGV_OK; }
int i_IG_vect_ent_set_linetypeindex(void *entity, int index) { ENT(entity); self->linetype = index; return IGV_OK; }
int i_IG_vect_ent_get_linetypeindex(void *entity, int *index) { ENT(entity); *index = self->linetype; return IGV_OK; }
int i_IG_vect_ent_set_filltypeindex(void *entity, int index) { ENT(entity); self->filltype = index; return IGV_OK; }
int i_IG_vect_ent_get_filltypeindex(void *entity, int *index) { ENT(entity); *index = self->filltype; return IGV_OK; }
int i_IG_vect_ent_set_linethickness(void *entity, float value) { ENT(entity); self->thickness = value; return IGV_OK; }
int i_IG_vect_ent_get_linethickness(void *entity, float *value) { ENT(entity); *value = self->thickness; return IGV_OK; }

/* ---------- containers of entities ---------- */

int i_IG_vect_block_get_entitycont(void *block, void **container)
{
	ENT(block);
	*container = &self->children;
	return IGV_OK;
}

int i_IG_vect_entcont_get_count(void *container, int *count)
{
	AS(igv_entities, K_ENTITIES, container);
	*count = self->count;
	return IGV_OK;
}

int i_IG_vect_entcont_add_entity(void *container, void *entity)
{
	AS(igv_entities, K_ENTITIES, container);
	if (!entity || ((igv_entity *)entity)->kind != K_ENTITY)
		return IGV_BAD_HANDLE;
	return entities_add(self, entity);
}

int i_IG_vect_entcont_get_entity(void *container, int index, void **entity)
{
	AS(igv_entities, K_ENTITIES, container);
	*entity = NULL;
	if (index < 0 || index >= self->count)
		return IGV_BAD_INDEX;
	*entity = self->e[index];
	return IGV_OK;
}

int i_IG_vect_insertion_get_blockref(void *insertion, void **block) { ENT(insertion); *block = self->ref; return IGV_OK; }

int i_IG_vect_insertion_set_blockref(void *insertion, void *block)
{
	ENT(insertion);
	if (block && ((igv_entity *)block)->kind != K_ENTITY)
		return IGV_BAD_HANDLE;
	self->ref = block;
	return IGV_OK;
}

int i_IG_vect_viewport_set_content(void *viewport, void *content)
{
	ENT(viewport);
	if (content && ((igv_entity *)content)->kind != K_ENTITY)
		return IGV_BAD_HANDLE;
	self->ref = content;
	return IGV_OK;
}

int i_IG_vect_viewport_set_vpmin(void *viewport, igv_point3 *p) { ENT(viewport); self->vpmin = *p; return IGV_OK; }
int i_IG_vect_viewport_set_vpmax(void *viewport, igv_point3 *p) { ENT(viewport); self->vpmax = *p; return IGV_OK; }
int i_IG_vect_viewport_set_viewmin(void *viewport, igv_point3 *p) { ENT(viewport); self->viewmin = *p; return IGV_OK; }
int i_IG_vect_viewport_set_viewmax(void *viewport, igv_point3 *p) { ENT(viewport); self->viewmax = *p; return IGV_OK; }

/* A figure's regions: selecting the region one past the last adds an empty one. */
int i_IG_vect_figure_get_entitycont(void *figure, void **container)
{
	ENT(figure);
	*container = self->nregions ? self->regions[self->region] : NULL;
	return self->nregions ? IGV_OK : IGV_BAD_INDEX;
}

int i_IG_vect_figure_get_regioncount(void *figure, int *count) { ENT(figure); *count = self->nregions; return IGV_OK; }

int i_IG_vect_figure_set_region(void *figure, int region)
{
	igv_entities *added;
	ENT(figure);
	if (region < 0 || region > self->nregions)
		return IGV_BAD_INDEX;
	if (region == self->nregions) {
		if (!grow((void **)&self->regions, &(int){self->nregions}, self->nregions + 1, sizeof(void *)) ||
			!(added = new_entities()))
			return IGV_NO_MEMORY;
		self->regions[self->nregions++] = added;
	}
	self->region = region;
	return IGV_OK;
}

/* ---------- vertices ---------- */

int i_IG_vect_polyline_get_vertexcont(void *polyline, void **container)
{
	ENT(polyline);
	*container = self->ncontours ? self->contours[0] : NULL;
	return self->ncontours ? IGV_OK : IGV_BAD_INDEX;
}

int i_IG_vect_NURBScurve_get_vertexcont(void *curve, void **container)
{
	return i_IG_vect_polyline_get_vertexcont(curve, container);
}

int i_IG_vect_polylineex_get_vertexcont(void *polyline, void **container)
{
	ENT(polyline);
	*container = self->ncontours ? self->contours[self->contour] : NULL;
	return self->ncontours ? IGV_OK : IGV_BAD_INDEX;
}

int i_IG_vect_polylineex_get_contourcount(void *polyline, int *count) { ENT(polyline); *count = self->ncontours; return IGV_OK; }

/* Selecting the contour one past the last adds an empty one. */
int i_IG_vect_polylineex_set_contour(void *polyline, int index)
{
	igv_vertices *added;
	ENT(polyline);
	if (index < 0 || index > self->ncontours)
		return IGV_BAD_INDEX;
	if (index == self->ncontours) {
		if (!grow((void **)&self->contours, &(int){self->ncontours}, self->ncontours + 1, sizeof(void *)) ||
			!(added = new_vertices()))
			return IGV_NO_MEMORY;
		self->contours[self->ncontours++] = added;
	}
	self->contour = index;
	return IGV_OK;
}

int i_IG_vect_vertexcont_get_count(void *container, int *count)
{
	AS(igv_vertices, K_VERTICES, container);
	*count = self->count;
	return IGV_OK;
}

int i_IG_vect_vertexcont_create_vertex_ex1(void *container, int *index)
{
	igv_vertex zero;
	int result;
	AS(igv_vertices, K_VERTICES, container);
	memset(&zero, 0, sizeof zero);
	result = vertices_add(self, &zero, 0);
	if (result == IGV_OK && index)
		*index = self->count - 1;
	return result;
}

int i_IG_vect_vertexcont_get_vertex_value(void *container, int index, igv_vertex *vertex)
{
	AS(igv_vertices, K_VERTICES, container);
	if (index < 0 || index >= self->count)
		return IGV_BAD_INDEX;
	*vertex = self->v[index];
	return IGV_OK;
}

int i_IG_vect_vertexcont_set_vertex_value(void *container, int index, igv_vertex *vertex)
{
	AS(igv_vertices, K_VERTICES, container);
	if (index < 0 || index >= self->count)
		return IGV_BAD_INDEX;
	self->v[index] = *vertex;
	return IGV_OK;
}

int i_IG_vect_vertexcont_get_hidden_ex1(void *container, int index, int *hidden)
{
	AS(igv_vertices, K_VERTICES, container);
	if (index < 0 || index >= self->count)
		return IGV_BAD_INDEX;
	*hidden = self->hidden[index];
	return IGV_OK;
}

int i_IG_vect_vertexcont_set_hidden_ex1(void *container, int index, int hidden)
{
	AS(igv_vertices, K_VERTICES, container);
	if (index < 0 || index >= self->count)
		return IGV_BAD_INDEX;
	self->hidden[index] = hidden ? -1 : 0;
	return IGV_OK;
}

/* data is a set of ImGearVectVertexData flags: BULGE 2, THICKNESS 4, WEIGHT 8. */
int i_IG_vect_vertexcont_set_attrib_ex1(void *container, int index, int data, float value)
{
	AS(igv_vertices, K_VERTICES, container);
	if (index < 0 || index >= self->count)
		return IGV_BAD_INDEX;
	if (data & 2)
		self->bulge[index] = value;
	if (data & 4)
		self->thickness[index] = value;
	if (data & 8)
		self->weight[index] = value;
	return IGV_OK;
}

int i_IG_vect_NURBScurve_get_knotcont(void *curve, void **container) { ENT(curve); *container = &self->knots; return IGV_OK; }
int i_IG_vect_NURBScurve_set_order(void *curve, int order) { ENT(curve); self->order = order; return IGV_OK; }
int i_IG_vect_NURBScurve_get_order(void *curve, int *order) { ENT(curve); *order = self->order; return IGV_OK; }

int i_IG_vect_dblcont_add_value(void *container, float value)
{
	AS(igv_floats, K_FLOATS, container);
	if (!grow((void **)&self->v, &self->capacity, self->count + 1, sizeof(float)))
		return IGV_NO_MEMORY;
	self->v[self->count++] = value;
	return IGV_OK;
}

/* ---------- geometry ---------- */

int i_IG_vect_ellipse_get_radiusx(void *e, float *v) { ENT(e); *v = self->rx; return IGV_OK; }
int i_IG_vect_ellipse_set_radiusx(void *e, float v) { ENT(e); self->rx = v; return IGV_OK; }
int i_IG_vect_ellipse_get_radiusy(void *e, float *v) { ENT(e); *v = self->ry; return IGV_OK; }
int i_IG_vect_ellipse_set_radiusy(void *e, float v) { ENT(e); self->ry = v; return IGV_OK; }
int i_IG_vect_arc_get_radiusx(void *e, float *v) { ENT(e); *v = self->rx; return IGV_OK; }
int i_IG_vect_arc_set_radiusx(void *e, float v) { ENT(e); self->rx = v; return IGV_OK; }
int i_IG_vect_arc_get_radiusy(void *e, float *v) { ENT(e); *v = self->ry; return IGV_OK; }
int i_IG_vect_arc_set_radiusy(void *e, float v) { ENT(e); self->ry = v; return IGV_OK; }
int i_IG_vect_arc_get_startangle(void *e, float *v) { ENT(e); *v = self->start; return IGV_OK; }
int i_IG_vect_arc_set_startangle(void *e, float v) { ENT(e); self->start = v; return IGV_OK; }
int i_IG_vect_arc_get_endangle(void *e, float *v) { ENT(e); *v = self->end; return IGV_OK; }
int i_IG_vect_arc_set_endangle(void *e, float v) { ENT(e); self->end = v; return IGV_OK; }
int i_IG_vect_arc_get_clockwise(void *e, int *v) { ENT(e); *v = self->clockwise; return IGV_OK; }
int i_IG_vect_arc_set_clockwise(void *e, int v) { ENT(e); self->clockwise = v; return IGV_OK; }
int i_IG_vect_arc_get_closetype(void *e, int *v) { ENT(e); *v = self->closetype; return IGV_OK; }
int i_IG_vect_arc_set_closetype(void *e, int v) { ENT(e); self->closetype = v; return IGV_OK; }

int i_IG_vect_easyline_get_startpoint(void *e, igv_point3 *p) { ENT(e); *p = self->p[0]; return IGV_OK; }
int i_IG_vect_easyline_set_startpoint(void *e, igv_point3 *p) { ENT(e); self->p[0] = *p; return IGV_OK; }
int i_IG_vect_easyline_get_endpoint(void *e, igv_point3 *p) { ENT(e); *p = self->p[1]; return IGV_OK; }
int i_IG_vect_easyline_set_endpoint(void *e, igv_point3 *p) { ENT(e); self->p[1] = *p; return IGV_OK; }

int i_IG_vect_solid_get_point(void *e, int index, igv_point3 *p)
{
	ENT(e);
	if (index < 0 || index > 3)
		return IGV_BAD_INDEX;
	*p = self->p[index];
	return IGV_OK;
}

int i_IG_vect_beziercurve_get_pointcount(void *e, int *count) { ENT(e); *count = self->npoints; return IGV_OK; }
int i_IG_vect_beziercurve_set_stepcount(void *e, int count) { ENT(e); self->steps = count; return IGV_OK; }
int i_IG_vect_beziercurve_set_degree(void *e, int degree) { ENT(e); self->degree = degree; return IGV_OK; }
int i_IG_vect_beziercurve_get_degree(void *e, int *degree) { ENT(e); *degree = self->degree; return IGV_OK; }

int i_IG_vect_beziercurve_get_point(void *e, int index, igv_point3 *p)
{
	ENT(e);
	if (index < 0 || index >= self->npoints)
		return IGV_BAD_INDEX;
	*p = self->points[index];
	return IGV_OK;
}

int i_IG_vect_beziercurve_add_point(void *e, igv_point3 *p)
{
	int cap;
	ENT(e);
	cap = self->npoints;
	if (!grow((void **)&self->points, &cap, self->npoints + 1, sizeof(igv_point3)))
		return IGV_NO_MEMORY;
	self->points[self->npoints++] = *p;
	return IGV_OK;
}

/* Raster corners: left-top, right-top, left-bottom, right-bottom in p[0..3]. */
int i_IG_vect_raster_init(void *e, int width, int height)
{
	igv_color *data;
	ENT(e);
	if (width < 0 || height < 0)
		return IGV_BAD_INDEX;
	data = calloc((size_t)width * (size_t)height + 1, sizeof(igv_color));
	if (!data)
		return IGV_NO_MEMORY;
	free(self->rdata);
	self->rdata = data;
	self->rwidth = width;
	self->rheight = height;
	return IGV_OK;
}

int i_IG_vect_raster_set_lefttop_value(void *e, igv_point3 *p) { ENT(e); self->p[0] = *p; return IGV_OK; }
int i_IG_vect_raster_set_righttop_value(void *e, igv_point3 *p) { ENT(e); self->p[1] = *p; return IGV_OK; }
int i_IG_vect_raster_set_leftbottom_value(void *e, igv_point3 *p) { ENT(e); self->p[2] = *p; return IGV_OK; }
int i_IG_vect_raster_set_rightbottom_value(void *e, igv_point3 *p) { ENT(e); self->p[3] = *p; return IGV_OK; }

/* The colours of the whole raster, row by row, width times height of them. */
int i_IG_vect_raster_set_data_value(void *e, const igv_color *colors)
{
	ENT(e);
	if (!self->rdata)
		return IGV_BAD_INDEX;
	memcpy(self->rdata, colors, (size_t)self->rwidth * (size_t)self->rheight * sizeof(igv_color));
	return IGV_OK;
}

/* ---------- text ---------- */

int i_IG_vect_text_create_textobj(void *text, int index, void **textobj)
{
	igv_textobj *t;
	ENT(text);
	if (index > self->ntextobjs)
		return IGV_BAD_INDEX;
	if (index < 0)
		index = self->ntextobjs;
	if (!grow((void **)&self->textobjs, &(int){self->ntextobjs}, self->ntextobjs + 1, sizeof(void *)) ||
		!(t = calloc(1, sizeof *t)))
		return IGV_NO_MEMORY;
	t->kind = K_TEXTOBJ;
	t->text = dup_text("");
	t->fontheight = 1.0f;
	t->color.c.a = 255;
	memmove(self->textobjs + index + 1, self->textobjs + index, (size_t)(self->ntextobjs - index) * sizeof(void *));
	self->textobjs[index] = t;
	self->ntextobjs++;
	*textobj = t;
	return IGV_OK;
}

int i_IG_vect_text_get_textobj(void *text, int index, void **textobj)
{
	ENT(text);
	*textobj = NULL;
	if (index < 0 || index >= self->ntextobjs)
		return IGV_BAD_INDEX;
	*textobj = self->textobjs[index];
	return IGV_OK;
}

int i_IG_vect_text_get_textobjcount(void *text, int *count) { ENT(text); *count = self->ntextobjs; return IGV_OK; }
int i_IG_vect_text_set_alignment(void *text, int alignment) { ENT(text); self->alignment = alignment; return IGV_OK; }
int i_IG_vect_text_get_baseline(void *text, float *v) { ENT(text); *v = self->baseline; return IGV_OK; }
int i_IG_vect_text_set_baseline(void *text, float v) { ENT(text); self->baseline = v; return IGV_OK; }
int i_IG_vect_text_set_alignpoint(void *text, igv_point2 *p) { ENT(text); self->alignpoint = *p; return IGV_OK; }
int i_IG_vect_text_set_restrictpoint(void *text, igv_point2 *p) { ENT(text); self->restrictpoint = *p; return IGV_OK; }

#define TOBJ(handle) AS(igv_textobj, K_TEXTOBJ, handle)

/* The text is copied up to its terminating zero. */
int i_IG_vect_textobj_set_text(void *textobj, const char *text)
{
	TOBJ(textobj);
	free(self->text);
	self->text = dup_text(text ? text : "");
	return IGV_OK;
}

int i_IG_vect_textobj_get_text(void *textobj, unsigned char *buffer, int size)
{
	TOBJ(textobj);
	if (!buffer || size <= 0)
		return IGV_BAD_INDEX;
	strncpy((char *)buffer, self->text, (size_t)size - 1);
	buffer[size - 1] = 0;
	return IGV_OK;
}

int i_IG_vect_textobj_set_font(void *textobj, void *font)
{
	TOBJ(textobj);
	if (font && ((igv_font *)font)->kind != K_FONT)
		return IGV_BAD_HANDLE;
	self->font = font;
	return IGV_OK;
}

int i_IG_vect_textobj_set_fontwidth(void *t, float v) { TOBJ(t); self->fontwidth = v; return IGV_OK; }
int i_IG_vect_textobj_get_fontheight(void *t, float *v) { TOBJ(t); *v = self->fontheight; return IGV_OK; }
int i_IG_vect_textobj_set_fontheight(void *t, float v) { TOBJ(t); self->fontheight = v; return IGV_OK; }
int i_IG_vect_textobj_set_charbase(void *t, float v) { TOBJ(t); self->charbase = v; return IGV_OK; }
int i_IG_vect_textobj_set_charup(void *t, float v) { TOBJ(t); self->charup = v; return IGV_OK; }
int i_IG_vect_textobj_set_charspacing(void *t, float v) { TOBJ(t); self->spacing = v; return IGV_OK; }
int i_IG_vect_textobj_get_color(void *t, igv_colorex *c) { TOBJ(t); *c = self->color; return IGV_OK; }
int i_IG_vect_textobj_set_color(void *t, igv_colorex c) { TOBJ(t); self->color = c; return IGV_OK; }

/* The advance of the text: each character takes the font width (six tenths of the height when
 * no width is set) and the character spacing. */
int i_IG_vect_textobj_get_textwidth(void *textobj, const char *text, float *width)
{
	float advance;
	size_t n;
	TOBJ(textobj);
	n = text ? strlen(text) : 0;
	advance = self->fontwidth > 0.0f ? self->fontwidth : self->fontheight * 0.6f;
	*width = (float)n * advance + (n > 1 ? (float)(n - 1) * self->spacing : 0.0f);
	return IGV_OK;
}

/* ---------- copy ---------- */

static igv_entity *mapped(igv_drawing *to, igv_entity *from)
{
	return from ? to->entities[from->index] : NULL;
}

static void copy_entities(igv_drawing *to, igv_entities *dst, const igv_entities *src)
{
	int i;
	for (i = 0; i < src->count; i++)
		entities_add(dst, mapped(to, src->e[i]));
}

static void copy_vertices(igv_vertices *dst, const igv_vertices *src)
{
	int i;
	for (i = 0; i < src->count; i++) {
		vertices_add(dst, &src->v[i], src->hidden[i]);
		dst->bulge[i] = src->bulge[i];
		dst->thickness[i] = src->thickness[i];
		dst->weight[i] = src->weight[i];
	}
}

int i_IG_vect_data_copy(void *source, void **destination)
{
	igv_drawing *to;
	int i, j, index;
	void *handle;
	AS(igv_drawing, K_DRAWING, source);
	if (!destination || !(to = new_drawing()))
		return IGV_NO_MEMORY;
	for (i = 0; i < self->nlinetypes; i++)
		i_IG_vect_drwng_get_linetypeindex(to, self->linetypes[i]->pattern, self->linetypes[i]->length, &index);
	for (i = 0; i < self->nfilltypes; i++)
		i_IG_vect_drwng_get_filltypeindex(to, self->filltypes[i]->pattern, self->filltypes[i]->material, &index);
	for (i = 0; i < self->nfonts; i++)
		i_IG_vect_drwng_create_font(to, self->fonts[i]->face, self->fonts[i]->weight, self->fonts[i]->italic, self->fonts[i]->isvector, &handle);
	/* Every entity first, so references can be mapped by index. */
	for (i = 0; i < self->nentities; i++)
		new_entity(to, self->entities[i]->type, self->entities[i]->id);
	for (i = 0; i < self->nentities; i++) {
		igv_entity *s = self->entities[i], *d = to->entities[i];
		memcpy(d->m, s->m, sizeof s->m);
		d->drawcolor = s->drawcolor;
		d->fillcolor = s->fillcolor;
		d->linetype = s->linetype;
		d->filltype = s->filltype;
		d->deleted = s->deleted;
		d->thickness = s->thickness;
		d->rx = s->rx; d->ry = s->ry; d->start = s->start; d->end = s->end;
		d->clockwise = s->clockwise;
		d->closetype = s->closetype;
		memcpy(d->p, s->p, sizeof s->p);
		copy_entities(to, &d->children, &s->children);
		d->ref = mapped(to, s->ref);
		for (j = 0; j < s->ncontours; j++) {
			if (j >= d->ncontours)
				i_IG_vect_polylineex_set_contour(d, j);
			copy_vertices(d->contours[j], s->contours[j]);
		}
		d->contour = s->contour;
		for (j = 0; j < s->nregions; j++) {
			if (j >= d->nregions)
				i_IG_vect_figure_set_region(d, j);
			copy_entities(to, d->regions[j], s->regions[j]);
		}
		d->region = s->region;
		for (j = 0; j < s->ntextobjs; j++) {
			igv_textobj *t;
			/* A text is made with its first text object. */
			if (j < d->ntextobjs)
				handle = d->textobjs[j];
			else
				i_IG_vect_text_create_textobj(d, -1, &handle);
			t = handle;
			free(t->text);
			*t = *s->textobjs[j];
			t->text = dup_text(s->textobjs[j]->text);
			for (index = 0; index < self->nfonts; index++)
				if (self->fonts[index] == s->textobjs[j]->font)
					t->font = to->fonts[index];
		}
		d->alignment = s->alignment;
		d->baseline = s->baseline;
		d->alignpoint = s->alignpoint;
		d->restrictpoint = s->restrictpoint;
		for (j = 0; j < s->npoints; j++)
			i_IG_vect_beziercurve_add_point(d, &s->points[j]);
		d->degree = s->degree;
		d->steps = s->steps;
		for (j = 0; j < s->knots.count; j++)
			i_IG_vect_dblcont_add_value(&d->knots, s->knots.v[j]);
		d->order = s->order;
		if (s->rdata) {
			i_IG_vect_raster_init(d, s->rwidth, s->rheight);
			i_IG_vect_raster_set_data_value(d, s->rdata);
		}
		d->vpmin = s->vpmin; d->vpmax = s->vpmax; d->viewmin = s->viewmin; d->viewmax = s->viewmax;
	}
	for (i = 0; i < self->nviews; i++) {
		igv_view *v;
		i_IG_vect_drwng_create_view(to, &handle);
		v = handle;
		v->content = mapped(to, self->views[i]->content);
		v->minmax = self->views[i]->minmax;
		v->bkcolor = self->views[i]->bkcolor;
	}
	igv_set_blob(to, self->blob, self->bloblen);
	*destination = to;
	return IGV_OK;
}

int igv_set_blob(void *drawing, const void *data, int length)
{
	AS(igv_drawing, K_DRAWING, drawing);
	free(self->blob);
	self->blob = NULL;
	self->bloblen = 0;
	if (data && length > 0) {
		if (!(self->blob = malloc((size_t)length)))
			return IGV_NO_MEMORY;
		memcpy(self->blob, data, (size_t)length);
		self->bloblen = length;
	}
	return IGV_OK;
}

const unsigned char *igv_get_blob(void *drawing, int *length)
{
	igv_drawing *self = drawing;
	if (!self || self->kind != K_DRAWING) {
		*length = 0;
		return NULL;
	}
	*length = self->bloblen;
	return self->blob;
}
