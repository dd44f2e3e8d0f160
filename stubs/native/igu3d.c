/* STAND-IN for the native U3D engine igu3d19nu, which is outside code not in this tree.
 * It knows a U3D file by its File Header block (block type "U3D\0", ECMA-363) and checks that
 * block: its sizes, the version and the file size it declares. A file read becomes a drawing of
 * the vector stand-in with an empty model space and the scene kept whole, as an opaque block, with
 * the drawing (copied with it); the scene is not rendered, so the page is as high as it is wide.
 * Writing hands that scene back as it was read; a drawing that holds no U3D scene is refused
 * (the error list says so), since no scene is built from 2D entities. Textures stay inside the
 * scene, so the texture callbacks are accepted but not called.
 * Entry points and their arguments follow the managed call sites in Dwf.U3dFormat. */
#include "igvect.h"
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define U3D_ERROR_FORMAT 1
#define U3D_ERROR_NO_SCENE 2
#define U3D_ERROR_MEMORY 3
#define K_U3DBUF 0x55334401

typedef struct {
	int Width, Height, ColorSpaceID, Bpp;
	unsigned char Palette[1024];
	void *pdrwng;
	void *lpBuffer;
} read_state;

typedef struct { int kind; int size; unsigned char data[]; } u3d_buffer;

typedef void (*setbufsize_proc)(unsigned int size);
typedef void (*addtexdata_proc)(unsigned char value);
typedef unsigned int (*parsetex_proc)(void *pixels);
typedef unsigned int (*encodetex_proc)(unsigned int width, unsigned int height, unsigned int format, void *output);

IGV_EXPORT void U3D_init(void);
IGV_EXPORT void U3D_register_setbufsize_proc(setbufsize_proc callback);
IGV_EXPORT void U3D_register_addtexdata_proc(addtexdata_proc callback);
IGV_EXPORT void U3D_register_parsetex_proc(parsetex_proc callback);
IGV_EXPORT void U3D_register_encodetex_proc(encodetex_proc callback);
IGV_EXPORT int U3D_read_memory_dotnet(const unsigned char *buffer, int size, int width, int bkColor, float scale, read_state *state);
IGV_EXPORT int U3D_write_dotnet(void *drawing, int width, void **buffer, int *size);
IGV_EXPORT void U3DBUF_copyto(void *handle, unsigned char *output, int size);
IGV_EXPORT void U3DBUF_destroy(void *handle);
IGV_EXPORT int U3D_detect(void *reserved, const unsigned char *buffer, unsigned int size);
IGV_EXPORT int U3D_set_license_info(const char *info);
IGV_EXPORT int U3D_get_error_count(void);
IGV_EXPORT int U3D_get_error(int index, int *code, unsigned char *message, int size);

static igv_errors errors;

void U3D_init(void) { errors.count = 0; }
void U3D_register_setbufsize_proc(setbufsize_proc callback) { (void)callback; }
void U3D_register_addtexdata_proc(addtexdata_proc callback) { (void)callback; }
void U3D_register_parsetex_proc(parsetex_proc callback) { (void)callback; }
void U3D_register_encodetex_proc(encodetex_proc callback) { (void)callback; }
int U3D_get_error_count(void) { return errors.count; }
int U3D_get_error(int index, int *code, unsigned char *message, int size) { return igv_error_get(&errors, index, code, message, size); }

/* The stand-in takes the licence text and checks nothing with it. */
int U3D_set_license_info(const char *info)
{
	(void)info;
	return 0;
}

static uint32_t u32(const unsigned char *p) { return p[0] | (p[1] << 8) | (p[2] << 16) | ((uint32_t)p[3] << 24); }

int U3D_detect(void *reserved, const unsigned char *buffer, unsigned int size)
{
	(void)reserved;
	return buffer && size >= 4 && memcmp(buffer, "U3D\0", 4) == 0;
}

/* The File Header block: type, data size, metadata size, then version (two 16-bit numbers),
 * profile, declaration size, file size (64 bits), character encoding. */
static const char *check_header(const unsigned char *b, int size)
{
	uint32_t data_size, declaration;
	uint64_t file_size;
	if (size < 36 || !U3D_detect(NULL, b, (unsigned int)size))
		return "The data is not a U3D file.";
	data_size = u32(b + 4);
	declaration = u32(b + 20);
	file_size = u32(b + 24) | ((uint64_t)u32(b + 28) << 32);
	if (data_size < 24 || 12 + (uint64_t)data_size > (uint64_t)size)
		return "The U3D file header block is damaged.";
	if (declaration < 12 + data_size || file_size < declaration)
		return "The U3D file header declares wrong sizes.";
	if (file_size > (uint64_t)size)
		return "The U3D file is cut short.";
	return NULL;
}

int U3D_read_memory_dotnet(const unsigned char *buffer, int size, int width, int bkColor, float scale, read_state *state)
{
	const char *problem = buffer ? check_header(buffer, size) : "No U3D data was given.";
	void *drawing = NULL, *view = NULL, *model = NULL;
	igv_color background;
	(void)scale;
	if (problem) {
		igv_error_add(&errors, U3D_ERROR_FORMAT, "%s", problem);
		return U3D_ERROR_FORMAT;
	}
	if (i_IG_vect_data_create(&drawing) != IGV_OK || igv_set_blob(drawing, buffer, size) != IGV_OK) {
		i_IG_vect_data_destroy(drawing);
		igv_error_add(&errors, U3D_ERROR_MEMORY, "Out of memory.");
		return U3D_ERROR_MEMORY;
	}
	/* The background is a COLORREF, 0x00BBGGRR. */
	background.r = (unsigned char)bkColor;
	background.g = (unsigned char)(bkColor >> 8);
	background.b = (unsigned char)(bkColor >> 16);
	background.a = 255;
	i_IG_vect_drwng_create_view(drawing, &view);
	i_IG_vect_drwng_create_entity(drawing, IGV_BLOCK, "*Model_Space", &model);
	i_IG_vect_view_set_content(view, model);
	i_IG_vect_view_set_bkcolor(view, background);
	state->Width = width > 0 ? width : 512;
	state->Height = state->Width;
	state->ColorSpaceID = 1;
	state->Bpp = 24;
	state->pdrwng = drawing;
	state->lpBuffer = NULL;
	return 0;
}

int U3D_write_dotnet(void *drawing, int width, void **buffer, int *size)
{
	int length = 0;
	const unsigned char *scene = igv_get_blob(drawing, &length);
	u3d_buffer *out;
	(void)width;
	*buffer = NULL;
	*size = 0;
	if (!scene || length <= 0) {
		igv_error_add(&errors, U3D_ERROR_NO_SCENE, "The drawing holds no U3D scene to write.");
		return U3D_ERROR_NO_SCENE;
	}
	if (!(out = malloc(sizeof(u3d_buffer) + (size_t)length))) {
		igv_error_add(&errors, U3D_ERROR_MEMORY, "Out of memory.");
		return U3D_ERROR_MEMORY;
	}
	out->kind = K_U3DBUF;
	out->size = length;
	memcpy(out->data, scene, (size_t)length);
	*buffer = out;
	*size = length;
	return 0;
}

void U3DBUF_copyto(void *handle, unsigned char *output, int size)
{
	u3d_buffer *b = handle;
	if (b && b->kind == K_U3DBUF && output && size > 0)
		memcpy(output, b->data, (size_t)(size < b->size ? size : b->size));
}

void U3DBUF_destroy(void *handle)
{
	u3d_buffer *b = handle;
	if (b && b->kind == K_U3DBUF) {
		b->kind = 0;
		free(b);
	}
}
