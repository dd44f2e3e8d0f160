/* STAND-IN for the native DWF engine igDWF19nu, which is outside code not in this tree.
 * A DWF package is the signature "(DWF V06.00)" followed by a ZIP archive; this engine reads the
 * archive's central directory (stored and deflated entries) and takes its entries in order as the
 * pages: raster pages are the images it holds (PNG, JPEG, BMP, TIFF, GIF, PCX, Sun Raster, ...),
 * handed to the caller encoded, for the toolkit's own codecs; vector pages are entries .igv, the
 * vector stand-in's own text form of a drawing. W2D graphics (.w2d) are counted as pages but not
 * read (an error names them); other entries (manifest, descriptors, fonts) are not pages. Files of
 * the older, unpackaged DWF versions are detected but not read.
 * The writer makes a one-page package of stored entries: the drawing given (vector) or the
 * encoded image given (raster, kept as encoded by the caller).
 * Entry points and their arguments follow the managed call sites in App.Dxf.Arcs.ImageFormatCodec:
 * GetPageType hands back the page kind (0 raster) and the raster's size, ReadVectorPage the
 * drawing and the page's width and height, CreateWriter takes the drawing, the page's width and
 * height, the output format number and the raster's bytes, and FlushInternalBuffer copies length
 * bytes from offset. */
#include "igvect.h"
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zlib.h>

#define DWF_ERROR_FORMAT 1
#define DWF_ERROR_PAGE 2
#define DWF_ERROR_UNSUPPORTED 3
#define DWF_ERROR_MEMORY 4

#define K_READER 0x44574601
#define K_WRITER 0x44574602

enum { PAGE_RASTER = 0, PAGE_VECTOR = 1, PAGE_W2D = 2 };

typedef struct {
	char name[256];
	long offset; /* of the entry's data in the file */
	unsigned int csize, usize;
	int method, kind;
} dwf_page;

typedef struct {
	int kind;
	unsigned char *data;
	int size, width, npages;
	dwf_page *pages;
} dwf_reader;

typedef struct {
	int kind;
	unsigned char *data;
	int size;
} dwf_writer;

IGV_EXPORT int DWFDetect(const unsigned char *buffer, int size);
IGV_EXPORT void *DWFCreateReader(const unsigned char *data, int size, int width);
IGV_EXPORT void DWFDestroyReader(void *reader);
IGV_EXPORT int DWFGetPageCount(void *reader);
IGV_EXPORT void DWFGetPageType(void *reader, int page, int *type, int *size);
IGV_EXPORT void DWFReadRasterPage(void *reader, int page, unsigned char *buffer, int size);
IGV_EXPORT void DWFReadVectorPage(void *reader, int page, void **drawing, int *width, int *height);
IGV_EXPORT void *DWFCreateWriter(void *drawing, int width, int height, int format, const unsigned char *raster, int rasterSize);
IGV_EXPORT void *DWFDestroyWriter(void *writer);
IGV_EXPORT int DWFWriteContent(void *writer);
IGV_EXPORT void DWFFlushInternalBuffer(void *writer, unsigned char *buffer, int offset, int length);
IGV_EXPORT int DWFGetErrorCount(void);
IGV_EXPORT int DWFGetError(int index, int *code, unsigned char *message, int size);
IGV_EXPORT void DWFClearErrors(void);

static igv_errors errors;

int DWFGetErrorCount(void) { return errors.count; }
int DWFGetError(int index, int *code, unsigned char *message, int size) { return igv_error_get(&errors, index, code, message, size); }
void DWFClearErrors(void) { errors.count = 0; }

static const char signature[] = "(DWF V06.00)";

/* "(DWF Vnn.nn)", any version. */
int DWFDetect(const unsigned char *b, int size)
{
	return b && size >= 12 && memcmp(b, "(DWF V", 6) == 0 && b[6] >= '0' && b[6] <= '9' && b[7] >= '0' &&
		b[7] <= '9' && b[8] == '.' && b[9] >= '0' && b[9] <= '9' && b[10] >= '0' && b[10] <= '9' && b[11] == ')';
}

static unsigned int u16(const unsigned char *p) { return p[0] | (p[1] << 8); }
static unsigned int u32(const unsigned char *p) { return p[0] | (p[1] << 8) | (p[2] << 16) | ((unsigned int)p[3] << 24); }

static int ends_with(const char *name, const char *suffix)
{
	size_t n = strlen(name), m = strlen(suffix);
	return n >= m && strcasecmp(name + n - m, suffix) == 0;
}

static int page_kind(const char *name)
{
	static const char *images[] = { ".png", ".jpg", ".jpeg", ".bmp", ".tif", ".tiff", ".gif", ".pcx", ".ras",
		".pnm", ".ppm", ".pgm", ".pbm", ".tga", ".psd", ".sgi", ".rgb", ".cal", ".xwd", NULL };
	int i;
	if (ends_with(name, ".igv"))
		return PAGE_VECTOR;
	if (ends_with(name, ".w2d"))
		return PAGE_W2D;
	for (i = 0; images[i]; i++)
		if (ends_with(name, images[i]))
			return PAGE_RASTER;
	return -1;
}

/* The ZIP after the signature: its end record, then its central directory. Offsets count from
 * the start of the archive. */
static int read_directory(dwf_reader *r)
{
	const unsigned char *zip = r->data + 12;
	long size = r->size - 12, end, at;
	unsigned int count, i;
	for (end = size - 22; end >= 0 && end >= size - 22 - 65535; end--)
		if (u32(zip + end) == 0x06054b50)
			break;
	if (end < 0 || end < size - 22 - 65535) {
		igv_error_add(&errors, DWF_ERROR_FORMAT, "The DWF package holds no ZIP directory.");
		return 0;
	}
	count = u16(zip + end + 10);
	at = u32(zip + end + 16);
	r->pages = calloc(count ? count : 1, sizeof(dwf_page));
	if (!r->pages)
		return 0;
	for (i = 0; i < count; i++) {
		unsigned int method, csize, usize, nlen, xlen, clen, local;
		char name[256];
		int kind;
		long data;
		if (at < 0 || at + 46 > end || u32(zip + at) != 0x02014b50) {
			igv_error_add(&errors, DWF_ERROR_FORMAT, "The DWF package's ZIP directory is damaged.");
			return 0;
		}
		method = u16(zip + at + 10);
		csize = u32(zip + at + 20);
		usize = u32(zip + at + 24);
		nlen = u16(zip + at + 28);
		xlen = u16(zip + at + 30);
		clen = u16(zip + at + 32);
		local = u32(zip + at + 42);
		if (at + 46 + nlen > end)
			return 0;
		memcpy(name, zip + at + 46, nlen < 255 ? nlen : 255);
		name[nlen < 255 ? nlen : 255] = 0;
		at += 46 + nlen + xlen + clen;
		kind = page_kind(name);
		if (kind < 0 || (long)local + 30 > size || u32(zip + local) != 0x04034b50)
			continue;
		data = (long)local + 30 + u16(zip + local + 26) + u16(zip + local + 28);
		if (data + (long)csize > size)
			continue;
		strcpy(r->pages[r->npages].name, name);
		r->pages[r->npages].offset = 12 + data;
		r->pages[r->npages].csize = csize;
		r->pages[r->npages].usize = usize;
		r->pages[r->npages].method = (int)method;
		r->pages[r->npages].kind = kind;
		r->npages++;
	}
	return 1;
}

void *DWFCreateReader(const unsigned char *data, int size, int width)
{
	dwf_reader *r;
	if (!DWFDetect(data, size)) {
		igv_error_add(&errors, DWF_ERROR_FORMAT, "The data is not a DWF file.");
		return NULL;
	}
	if (memcmp(data, signature, 6) == 0 && data[6] == '0' && data[7] < '6') {
		igv_error_add(&errors, DWF_ERROR_UNSUPPORTED, "DWF %.5s files (not packaged) are not read by this engine.", data + 6);
		return NULL;
	}
	if (!(r = calloc(1, sizeof *r)) || !(r->data = malloc((size_t)size))) {
		free(r);
		igv_error_add(&errors, DWF_ERROR_MEMORY, "Out of memory.");
		return NULL;
	}
	r->kind = K_READER;
	memcpy(r->data, data, (size_t)size);
	r->size = size;
	r->width = width > 0 ? width : 512;
	if (!read_directory(r)) {
		DWFDestroyReader(r);
		return NULL;
	}
	return r;
}

void DWFDestroyReader(void *reader)
{
	dwf_reader *r = reader;
	if (!r || r->kind != K_READER)
		return;
	r->kind = 0;
	free(r->data);
	free(r->pages);
	free(r);
}

static dwf_page *page_of(void *reader, int page)
{
	dwf_reader *r = reader;
	if (!r || r->kind != K_READER) {
		igv_error_add(&errors, DWF_ERROR_FORMAT, "No DWF file is open.");
		return NULL;
	}
	if (page < 0 || page >= r->npages) {
		igv_error_add(&errors, DWF_ERROR_PAGE, "The DWF file has no page %d.", page);
		return NULL;
	}
	return &r->pages[page];
}

int DWFGetPageCount(void *reader)
{
	dwf_reader *r = reader;
	if (!r || r->kind != K_READER) {
		igv_error_add(&errors, DWF_ERROR_FORMAT, "No DWF file is open.");
		return 0;
	}
	return r->npages;
}

void DWFGetPageType(void *reader, int page, int *type, int *size)
{
	dwf_page *p = page_of(reader, page);
	*type = p ? (p->kind == PAGE_RASTER ? 0 : 1) : 1;
	*size = p ? (int)p->usize : 0;
}

/* The entry's bytes, inflated when deflated; malloc'd. */
static unsigned char *entry_data(dwf_reader *r, dwf_page *p)
{
	unsigned char *out = malloc(p->usize ? p->usize : 1);
	if (!out)
		return NULL;
	if (p->method == 0 && p->csize == p->usize) {
		memcpy(out, r->data + p->offset, p->usize);
		return out;
	}
	if (p->method == 8) {
		z_stream z;
		int result;
		memset(&z, 0, sizeof z);
		if (inflateInit2(&z, -15) == Z_OK) {
			z.next_in = r->data + p->offset;
			z.avail_in = p->csize;
			z.next_out = out;
			z.avail_out = p->usize;
			result = inflate(&z, Z_FINISH);
			inflateEnd(&z);
			if (result == Z_STREAM_END && z.total_out == p->usize)
				return out;
		}
	}
	free(out);
	igv_error_add(&errors, DWF_ERROR_FORMAT, "The DWF entry %s cannot be unpacked.", p->name);
	return NULL;
}

void DWFReadRasterPage(void *reader, int page, unsigned char *buffer, int size)
{
	dwf_page *p = page_of(reader, page);
	unsigned char *data;
	if (!p)
		return;
	if (p->kind != PAGE_RASTER) {
		igv_error_add(&errors, DWF_ERROR_PAGE, "Page %d of the DWF file is not a raster page.", page);
		return;
	}
	if ((data = entry_data(reader, p))) {
		memcpy(buffer, data, (size_t)size < p->usize ? (size_t)size : p->usize);
		free(data);
	}
}

void DWFReadVectorPage(void *reader, int page, void **drawing, int *width, int *height)
{
	dwf_reader *r = reader;
	dwf_page *p = page_of(reader, page);
	unsigned char *data;
	igv_minmax extent;
	void *view = NULL;
	*drawing = NULL;
	if (!p)
		return;
	if (p->kind != PAGE_VECTOR) {
		igv_error_add(&errors, DWF_ERROR_UNSUPPORTED, p->kind == PAGE_W2D ?
			"W2D graphics (%s) are not read by this engine." : "%s is not a vector page.", p->name);
		return;
	}
	if (!(data = entry_data(r, p)))
		return;
	*drawing = igv_read_text((const char *)data, (int)p->usize);
	free(data);
	if (!*drawing) {
		igv_error_add(&errors, DWF_ERROR_FORMAT, "The vector page %s is damaged.", p->name);
		return;
	}
	/* The page is as wide as asked, as high as the view's proportions make it. */
	i_IG_vect_drwng_get_view(*drawing, 0, &view);
	if (view)
		extent = ((igv_view *)view)->minmax;
	if (!view || !(extent.xmax > extent.xmin) || !(extent.ymax > extent.ymin))
		igv_extent(*drawing, &extent);
	*width = r->width;
	*height = extent.xmax > extent.xmin ? (int)lround(r->width * (extent.ymax - extent.ymin) / (extent.xmax - extent.xmin)) : r->width;
	if (*height < 1)
		*height = 1;
}

/* ---------- writing ---------- */

static const char *image_extension(const unsigned char *b, int size)
{
	if (size >= 8 && memcmp(b, "\x89PNG", 4) == 0) return "png";
	if (size >= 3 && b[0] == 0xFF && b[1] == 0xD8) return "jpg";
	if (size >= 2 && b[0] == 'B' && b[1] == 'M') return "bmp";
	if (size >= 4 && (memcmp(b, "II*", 4) == 0 || memcmp(b, "MM\0*", 4) == 0)) return "tif";
	if (size >= 4 && memcmp(b, "GIF8", 4) == 0) return "gif";
	if (size >= 4 && u32(b) == 0x956aa659) return "ras";
	if (size >= 1 && b[0] == 0x0A) return "pcx";
	if (size >= 2 && b[0] == 'P' && b[1] >= '1' && b[1] <= '6') return "pnm";
	return "bmp";
}

typedef struct { unsigned char *data; size_t length, capacity; } bytes;

static void add_bytes(bytes *b, const void *data, size_t n)
{
	if (b->length + n > b->capacity) {
		size_t cap = (b->length + n) * 2 + 256;
		unsigned char *bigger = realloc(b->data, cap);
		if (!bigger)
			return;
		b->data = bigger;
		b->capacity = cap;
	}
	memcpy(b->data + b->length, data, n);
	b->length += n;
}

static void le16(bytes *b, unsigned int v) { unsigned char x[2] = { (unsigned char)v, (unsigned char)(v >> 8) }; add_bytes(b, x, 2); }
static void le32(bytes *b, unsigned int v) { le16(b, v & 0xFFFF); le16(b, v >> 16); }

/* A package of stored entries; the offsets count from the archive's start. */
static void write_package(bytes *out, const char **names, const unsigned char **data, const unsigned int *sizes, int count)
{
	bytes central = { NULL, 0, 0 };
	unsigned int offsets[8], crcs[8];
	size_t zip_start;
	int i;
	add_bytes(out, signature, 12);
	zip_start = out->length;
	for (i = 0; i < count; i++) {
		unsigned int n = (unsigned int)strlen(names[i]);
		crcs[i] = (unsigned int)crc32(0L, data[i], sizes[i]);
		offsets[i] = (unsigned int)(out->length - zip_start);
		le32(out, 0x04034b50); le16(out, 10); le16(out, 0); le16(out, 0); le16(out, 0); le16(out, 0x21);
		le32(out, crcs[i]); le32(out, sizes[i]); le32(out, sizes[i]); le16(out, n); le16(out, 0);
		add_bytes(out, names[i], n);
		add_bytes(out, data[i], sizes[i]);
	}
	for (i = 0; i < count; i++) {
		unsigned int n = (unsigned int)strlen(names[i]);
		le32(&central, 0x02014b50); le16(&central, 20); le16(&central, 10); le16(&central, 0); le16(&central, 0);
		le16(&central, 0); le16(&central, 0x21); le32(&central, crcs[i]); le32(&central, sizes[i]); le32(&central, sizes[i]);
		le16(&central, n); le16(&central, 0); le16(&central, 0); le16(&central, 0); le16(&central, 0); le32(&central, 0);
		le32(&central, offsets[i]);
		add_bytes(&central, names[i], n);
	}
	{
		unsigned int at = (unsigned int)(out->length - zip_start);
		add_bytes(out, central.data, central.length);
		le32(out, 0x06054b50); le16(out, 0); le16(out, 0); le16(out, (unsigned int)count); le16(out, (unsigned int)count);
		le32(out, (unsigned int)central.length); le32(out, at); le16(out, 0);
	}
	free(central.data);
}

void *DWFCreateWriter(void *drawing, int width, int height, int format, const unsigned char *raster, int rasterSize)
{
	dwf_writer *w;
	bytes out = { NULL, 0, 0 };
	char manifest[512], page[64];
	const char *names[2];
	const unsigned char *data[2];
	unsigned int sizes[2];
	char *text = NULL;
	int length = 0;
	if (drawing) {
		if (igv_write_text(drawing, &text, &length) != IGV_OK) {
			igv_error_add(&errors, DWF_ERROR_FORMAT, "The vector page holds no drawing.");
			return NULL;
		}
		snprintf(page, sizeof page, "page1.igv");
		data[1] = (const unsigned char *)text;
		sizes[1] = (unsigned int)length;
	} else if (raster && rasterSize > 0) {
		snprintf(page, sizeof page, "page1.%s", image_extension(raster, rasterSize));
		data[1] = raster;
		sizes[1] = (unsigned int)rasterSize;
	} else {
		igv_error_add(&errors, DWF_ERROR_PAGE, "No page was given to write.");
		return NULL;
	}
	/* The manifest names the page, its size and the output format asked for. */
	snprintf(manifest, sizeof manifest,
		"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Manifest><Page href=\"%s\" width=\"%d\" height=\"%d\" format=\"%d\"/></Manifest>\n",
		page, width, height, format);
	names[0] = "manifest.xml";
	data[0] = (const unsigned char *)manifest;
	sizes[0] = (unsigned int)strlen(manifest);
	names[1] = page;
	write_package(&out, names, data, sizes, 2);
	free(text);
	if (!out.data || !(w = calloc(1, sizeof *w))) {
		free(out.data);
		igv_error_add(&errors, DWF_ERROR_MEMORY, "Out of memory.");
		return NULL;
	}
	w->kind = K_WRITER;
	w->data = out.data;
	w->size = (int)out.length;
	return w;
}

int DWFWriteContent(void *writer)
{
	dwf_writer *w = writer;
	return w && w->kind == K_WRITER ? w->size : 0;
}

void DWFFlushInternalBuffer(void *writer, unsigned char *buffer, int offset, int length)
{
	dwf_writer *w = writer;
	if (!w || w->kind != K_WRITER || offset < 0 || length <= 0 || offset > w->size)
		return;
	if (length > w->size - offset)
		length = w->size - offset;
	memcpy(buffer, w->data + offset, (size_t)length);
}

void *DWFDestroyWriter(void *writer)
{
	dwf_writer *w = writer;
	if (w && w->kind == K_WRITER) {
		w->kind = 0;
		free(w->data);
		free(w);
	}
	return NULL;
}
