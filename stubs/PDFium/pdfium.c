/*
 * Stand-in for the product's own PDFium build (libpdfium.so beside 128, Lornetec.PDF.PDFium).
 *
 * The product shipped a PDFium with extra exports that 128 P/Invokes; the served PDFium
 * (bblanchon.PDFium.Linux) lacks them. This small library exports the ones the jobs reach and
 * does their work over the served PDFium's public API. It is linked against the served
 * libpdfium.so (other SONAME, RUNPATH to the served library's runtimes folder), so a lookup of
 * any other export through this library finds the served one.
 *
 * Three served exports are wrapped: FPDF_SaveAsCopy and FPDF_SaveWithVersion write the entries
 * FPDF_SetCatalogEntry put on the document into the saved file's catalog (as an incremental
 * update appended to what the served save wrote), and FPDF_CloseDocument forgets them; each then
 * calls the served export (dlsym RTLD_NEXT).
 *
 * Values the public API cannot give are noted where they are filled (see the README).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <math.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#include "fpdfview.h"
#include "fpdf_edit.h"
#include "fpdf_ppo.h"
#include "fpdf_save.h"
#include "fpdf_text.h"

/* ---------------------------------------------------------------- text page character records */

/* FPDF_EXT_CHARINFO as 128 declares it (PDFiumDocument.3.cs). */
typedef struct {
    int MatrixId;
    float A, B, C, D, E, F;
    float Left, Top, Right, Bottom;
    float OriginX, OriginY;
    int IsGenerated;
    unsigned int ColorARGB;
    int FontId;
    int FontCharIndex;
    float RawFontSize;
    unsigned int Unicode;
    unsigned int Charcode;
} FPDF_EXT_CHARINFO;

typedef struct {
    unsigned char is_bold, is_italic, is_embedded, is_standard_font;
    int ascent;
    int descent;
} FPDF_EXT_FONT_METRICS;

static FPDF_FONT font_of_char(FPDF_TEXTPAGE text_page, int index)
{
    FPDF_PAGEOBJECT text = FPDFText_GetTextObject(text_page, index);
    return text ? FPDFTextObj_GetFont(text) : NULL;
}

static int is_identity(const FS_MATRIX *m)
{
    return fabsf(m->a - 1) < 1e-6f && fabsf(m->b) < 1e-6f && fabsf(m->c) < 1e-6f && fabsf(m->d - 1) < 1e-6f;
}

/*
 * Fills count records from start_index. MatrixId numbers the distinct linear parts (a, b, c, d) of
 * the characters' matrices in page order, 0 being the identity; FontId numbers the distinct fonts
 * in page order and FontCharIndex is the first character shown in that font (the index the font
 * calls below take). CharacterBox is the character box relative to the matrix translation (E, F),
 * in the matrix's unrotated frame: page = [a c; b d] * box + (e, f).
 */
FPDF_EXPORT FPDF_BOOL FPDF_CALLCONV FPDFText_GetCharInfo(FPDF_TEXTPAGE text_page, int start_index, int count,
                                                         FPDF_EXT_CHARINFO *infos)
{
    int total = FPDFText_CountChars(text_page);
    if (total < 0 || start_index < 0 || count < 0 || start_index > total || !infos)
        return 0;
    int end = start_index + count < total ? start_index + count : total;

    FS_MATRIX *matrices = malloc(sizeof(FS_MATRIX) * (size_t)(end + 1));
    FPDF_FONT *fonts = malloc(sizeof(FPDF_FONT) * (size_t)(end + 1));
    int *font_first = malloc(sizeof(int) * (size_t)(end + 1));
    int matrix_count = 0, font_count = 0;
    if (!matrices || !fonts || !font_first) {
        free(matrices); free(fonts); free(font_first);
        return 0;
    }

    for (int i = 0; i < end; i++) {
        FS_MATRIX m = {1, 0, 0, 1, 0, 0};
        FPDFText_GetMatrix(text_page, i, &m);
        int matrix_id = 0;
        if (!is_identity(&m)) {
            for (matrix_id = 1; matrix_id <= matrix_count; matrix_id++) {
                FS_MATRIX *k = &matrices[matrix_id - 1];
                if (k->a == m.a && k->b == m.b && k->c == m.c && k->d == m.d)
                    break;
            }
            if (matrix_id > matrix_count)
                matrices[matrix_count++] = m;
        }

        FPDF_FONT font = font_of_char(text_page, i);
        int font_id = -1;
        if (font) {
            for (font_id = 0; font_id < font_count && fonts[font_id] != font; font_id++) {
            }
            if (font_id == font_count) {
                fonts[font_count] = font;
                font_first[font_count++] = i;
            }
        }

        if (i < start_index)
            continue;

        FPDF_EXT_CHARINFO *info = &infos[i - start_index];
        memset(info, 0, sizeof(*info));
        info->MatrixId = matrix_id;
        info->A = m.a; info->B = m.b; info->C = m.c; info->D = m.d; info->E = m.e; info->F = m.f;

        double left = 0, right = 0, bottom = 0, top = 0;
        FPDFText_GetCharBox(text_page, i, &left, &right, &bottom, &top);
        /* The page box corners taken back through the matrix. */
        double det = (double)m.a * m.d - (double)m.b * m.c;
        if (fabs(det) < 1e-12) {
            info->Left = (float)(left - m.e); info->Right = (float)(right - m.e);
            info->Bottom = (float)(bottom - m.f); info->Top = (float)(top - m.f);
        } else {
            double xs[4] = {left, right, right, left}, ys[4] = {bottom, bottom, top, top};
            double minx = 0, maxx = 0, miny = 0, maxy = 0;
            for (int c = 0; c < 4; c++) {
                double dx = xs[c] - m.e, dy = ys[c] - m.f;
                double u = (m.d * dx - m.c * dy) / det;
                double v = (-m.b * dx + m.a * dy) / det;
                if (c == 0 || u < minx) minx = u;
                if (c == 0 || u > maxx) maxx = u;
                if (c == 0 || v < miny) miny = v;
                if (c == 0 || v > maxy) maxy = v;
            }
            info->Left = (float)minx; info->Right = (float)maxx; info->Bottom = (float)miny; info->Top = (float)maxy;
        }

        double x = 0, y = 0;
        FPDFText_GetCharOrigin(text_page, i, &x, &y);
        info->OriginX = (float)x;
        info->OriginY = (float)y;
        /* The spaces and line breaks the served text page adds (FPDFText_IsGenerated) are kept as
           text: 128's converter handles \r \n as characters and asserts IsGenerated == 0 on every
           record it keeps, so the product's build did not flag them either (README). */
        info->IsGenerated = 0;

        unsigned int r = 0, g = 0, b = 0, a = 255;
        if (FPDFText_GetFillColor(text_page, i, &r, &g, &b, &a))
            info->ColorARGB = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        else
            info->ColorARGB = 0xff000000u;

        info->FontId = font_id;
        info->FontCharIndex = font_id < 0 ? -1 : font_first[font_id];
        info->RawFontSize = (float)FPDFText_GetFontSize(text_page, i);
        info->Unicode = FPDFText_GetUnicode(text_page, i);
        /* The public API gives no character code of the font; left 0 (README). */
        info->Charcode = 0;
    }

    free(matrices); free(fonts); free(font_first);
    return 1;
}

/* The font of the character at char_index (the FontCharIndex of a record). */
FPDF_EXPORT FPDF_FONT FPDF_CALLCONV FPDFPage_GetFontFromCharIndex(FPDF_TEXTPAGE text_page, int char_index)
{
    return font_of_char(text_page, char_index);
}

static const char *const standard_fonts[] = {
    "Courier", "Courier-Bold", "Courier-BoldOblique", "Courier-Oblique",
    "Helvetica", "Helvetica-Bold", "Helvetica-BoldOblique", "Helvetica-Oblique",
    "Times-Roman", "Times-Bold", "Times-BoldItalic", "Times-Italic", "Symbol", "ZapfDingbats",
};

FPDF_EXPORT FPDF_BOOL FPDF_CALLCONV FPDFText_GetExtendedFontMetrics(FPDF_TEXTPAGE text_page, int char_index,
                                                                    FPDF_EXT_FONT_METRICS *metrics)
{
    FPDF_FONT font = font_of_char(text_page, char_index);
    if (!font || !metrics)
        return 0;

    int flags = FPDFFont_GetFlags(font);
    int weight = FPDFFont_GetWeight(font);
    int italic_angle = 0;
    FPDFFont_GetItalicAngle(font, &italic_angle);
    /* Descriptor flags (ISO 32000-1 table 123): bit 7 Italic, bit 19 ForceBold. */
    metrics->is_bold = weight >= 600 || (flags > 0 && (flags & (1 << 18)));
    metrics->is_italic = italic_angle != 0 || (flags > 0 && (flags & (1 << 6)));
    metrics->is_embedded = FPDFFont_GetIsEmbedded(font) == 1;

    char name[256] = "";
    FPDFFont_GetBaseFontName(font, name, sizeof name);
    metrics->is_standard_font = 0;
    for (size_t k = 0; !metrics->is_embedded && k < sizeof standard_fonts / sizeof *standard_fonts; k++)
        if (strcmp(name, standard_fonts[k]) == 0)
            metrics->is_standard_font = 1;

    /* Glyph-space units (1000 to the em). */
    float ascent = 0, descent = 0;
    FPDFFont_GetAscent(font, 1000, &ascent);
    FPDFFont_GetDescent(font, 1000, &descent);
    metrics->ascent = (int)lroundf(ascent);
    metrics->descent = (int)lroundf(descent);
    return 1;
}

/*
 * property: 1 base font name, 2 family name, 3 face name, 4 the font's resource name on the page.
 * Returns the length with the terminating NUL; the value is written when it fits.
 */
FPDF_EXPORT unsigned int FPDF_CALLCONV FPDFText_GetFontStringProperty(FPDF_TEXTPAGE text_page, int char_index,
                                                                     int property, char *buffer,
                                                                     unsigned int length)
{
    FPDF_FONT font = font_of_char(text_page, char_index);
    if (buffer && length > 0)
        buffer[0] = '\0';
    if (!font)
        return 0;

    char value[1024] = "";
    switch (property) {
    case 1:
        FPDFFont_GetBaseFontName(font, value, sizeof value);
        break;
    case 2:
        FPDFFont_GetFamilyName(font, value, sizeof value);
        break;
    default:
        /* The face name (the font program's own name) and the resource name are not in the public
           API: no value (README). */
        return 0;
    }

    size_t needed = strlen(value) + 1;
    if (buffer && length >= needed)
        memcpy(buffer, value, needed);
    return (unsigned int)needed;
}

/* The box of the glyph for unicode, in glyph-space units (1000 to the em), from its outline. */
FPDF_EXPORT int FPDF_CALLCONV FPDF_GetGlyphCharBox(FPDF_FONT font, unsigned char unicode, int *left, int *bottom,
                                                   int *right, int *top)
{
    /* The served glyph path is in em units whatever the font size asked for. */
    FPDF_GLYPHPATH path = FPDFFont_GetGlyphPath(font, unicode, 1);
    int segments = path ? FPDFGlyphPath_CountGlyphSegments(path) : 0;
    float minx = 0, maxx = 0, miny = 0, maxy = 0;
    int points = 0;
    for (int i = 0; i < segments; i++) {
        float x, y;
        FPDF_PATHSEGMENT segment = FPDFGlyphPath_GetGlyphPathSegment(path, i);
        if (!segment || !FPDFPathSegment_GetPoint(segment, &x, &y))
            continue;
        if (points++ == 0) {
            minx = maxx = x;
            miny = maxy = y;
        }
        minx = fminf(minx, x); maxx = fmaxf(maxx, x);
        miny = fminf(miny, y); maxy = fmaxf(maxy, y);
    }
    if (points == 0)
        return 0;
    *left = (int)lroundf(minx * 1000);
    *right = (int)lroundf(maxx * 1000);
    *bottom = (int)lroundf(miny * 1000);
    *top = (int)lroundf(maxy * 1000);
    return 1;
}

/* ---------------------------------------------------------------- page objects */

/*
 * The public API has no getter for an object's blend mode. An object without transparency draws
 * with Normal; for a transparent one the mode cannot be read, and Normal is given too (README).
 * Returns the name's length; the name is written when it fits.
 */
FPDF_EXPORT int FPDF_CALLCONV FPDFPageObj_GetBlendMode(FPDF_PAGEOBJECT page_object, int length, char *buffer)
{
    (void)FPDFPageObj_HasTransparency(page_object);
    static const char name[] = "Normal";
    int needed = (int)strlen(name);
    if (buffer && length >= needed)
        memcpy(buffer, name, (size_t)needed);
    return needed;
}

/* FPDF_PATH_POINT as 128 declares it. */
typedef struct {
    float X, Y;
    int SegmentType;
    int Close;
} FPDF_PATH_POINT;

FPDF_EXPORT int FPDF_CALLCONV FPDFPath_GetPointCount(FPDF_PAGEOBJECT path)
{
    int count = FPDFPath_CountSegments(path);
    return count < 0 ? 0 : count;
}

FPDF_EXPORT FPDF_BOOL FPDF_CALLCONV FPDFPath_GetPoints(FPDF_PAGEOBJECT path, FPDF_PATH_POINT *points)
{
    int count = FPDFPath_CountSegments(path);
    if (count < 0 || !points)
        return 0;
    for (int i = 0; i < count; i++) {
        FPDF_PATHSEGMENT segment = FPDFPath_GetPathSegment(path, i);
        if (!segment || !FPDFPathSegment_GetPoint(segment, &points[i].X, &points[i].Y))
            return 0;
        points[i].SegmentType = FPDFPathSegment_GetType(segment);
        points[i].Close = FPDFPathSegment_GetClose(segment) ? 1 : 0;
    }
    return 1;
}

FPDF_EXPORT int FPDF_CALLCONV FPDFPath_GetFillMode(FPDF_PAGEOBJECT path)
{
    int fill_mode = FPDF_FILLMODE_NONE;
    FPDF_BOOL stroke = 0;
    FPDFPath_GetDrawMode(path, &fill_mode, &stroke);
    return fill_mode;
}

FPDF_EXPORT FPDF_BOOL FPDF_CALLCONV FPDFPath_GetStrokeEnabled(FPDF_PAGEOBJECT path)
{
    int fill_mode = FPDF_FILLMODE_NONE;
    FPDF_BOOL stroke = 0;
    FPDFPath_GetDrawMode(path, &fill_mode, &stroke);
    return stroke;
}

FPDF_EXPORT float FPDF_CALLCONV FPDFPath_GetLineWidth(FPDF_PAGEOBJECT path)
{
    float width = 0;
    FPDFPageObj_GetStrokeWidth(path, &width);
    return width;
}

FPDF_EXPORT int FPDF_CALLCONV FPDFPath_GetLineCap(FPDF_PAGEOBJECT path)
{
    int cap = FPDFPageObj_GetLineCap(path);
    return cap < 0 ? FPDF_LINECAP_BUTT : cap;
}

FPDF_EXPORT int FPDF_CALLCONV FPDFPath_GetLineJoin(FPDF_PAGEOBJECT path)
{
    int join = FPDFPageObj_GetLineJoin(path);
    return join < 0 ? FPDF_LINEJOIN_MITER : join;
}

/* ---------------------------------------------------------------- page import */

/* Parses "1,3,5-7" (1-based) into 0-based indices; NULL means every page. */
static int parse_page_ranges(const char *ranges, int page_count, int **out)
{
    int capacity = page_count > 0 ? page_count : 1, n = 0;
    int *pages = malloc(sizeof(int) * (size_t)capacity);
    if (!pages)
        return -1;
    if (!ranges) {
        for (n = 0; n < page_count; n++)
            pages[n] = n;
        *out = pages;
        return n;
    }
    const char *p = ranges;
    while (*p) {
        while (*p == ' ' || *p == ',') p++;
        if (!*p) break;
        char *end;
        long first = strtol(p, &end, 10), last;
        if (end == p) { free(pages); return -1; }
        p = end;
        while (*p == ' ') p++;
        if (*p == '-') {
            p++;
            last = strtol(p, &end, 10);
            if (end == p) { free(pages); return -1; }
            p = end;
        } else {
            last = first;
        }
        if (first < 1 || last < first || last > page_count) { free(pages); return -1; }
        for (long k = first; k <= last; k++) {
            if (n == capacity) {
                int *grown = realloc(pages, sizeof(int) * (size_t)(capacity *= 2));
                if (!grown) { free(pages); return -1; }
                pages = grown;
            }
            pages[n++] = (int)(k - 1);
        }
    }
    *out = pages;
    return n;
}

/*
 * Imports the source pages named by page_ranges (all when NULL), page k before the destination's
 * original page number destinations[k] (0-based; the original page count appends), so the source
 * pages interleave with the destination's.
 */
FPDF_EXPORT FPDF_BOOL FPDF_CALLCONV FPDF_ImportPagesInterleaved(FPDF_DOCUMENT dest, FPDF_DOCUMENT src,
                                                                const char *page_ranges, const char *destinations)
{
    if (!dest || !src || !destinations)
        return 0;
    int original = FPDF_GetPageCount(dest);
    int *pages = NULL;
    int n = parse_page_ranges(page_ranges, FPDF_GetPageCount(src), &pages);
    if (n < 0)
        return 0;
    int *positions = malloc(sizeof(int) * (size_t)(n > 0 ? n : 1));
    if (!positions) { free(pages); return 0; }

    const char *p = destinations;
    int m = 0;
    while (*p) {
        while (*p == ' ' || *p == ',') p++;
        if (!*p) break;
        char *end;
        long position = strtol(p, &end, 10);
        if (end == p || m == n || position < 0 || position > original) { m = -1; break; }
        positions[m++] = (int)position;
        p = end;
    }

    FPDF_BOOL ok = m == n;
    for (int k = 0; ok && k < n; k++) {
        int index = positions[k];
        for (int j = 0; j < k; j++)
            if (positions[j] <= positions[k])
                index++;
        ok = FPDF_ImportPagesByIndex(dest, src, &pages[k], 1, index);
    }
    free(pages);
    free(positions);
    return ok;
}

/* ---------------------------------------------------------------- catalog entries */

typedef struct CatalogEntry {
    FPDF_DOCUMENT document;
    char *key;
    char *value; /* a name; NULL removes the key */
    struct CatalogEntry *next;
} CatalogEntry;

static CatalogEntry *catalog_entries;

/* Puts /key /value into the document's catalog; it is written by the next save. */
FPDF_EXPORT int FPDF_CALLCONV FPDF_SetCatalogEntry(FPDF_DOCUMENT document, const char *key, const char *value)
{
    if (!document || !key || !*key)
        return 0;
    CatalogEntry *entry = catalog_entries;
    while (entry && !(entry->document == document && strcmp(entry->key, key) == 0))
        entry = entry->next;
    if (!entry) {
        entry = calloc(1, sizeof *entry);
        if (!entry || !(entry->key = strdup(key))) { free(entry); return 0; }
        entry->document = document;
        entry->next = catalog_entries;
        catalog_entries = entry;
    }
    free(entry->value);
    entry->value = value ? strdup(value) : NULL;
    return 1;
}

static void forget_catalog_entries(FPDF_DOCUMENT document)
{
    CatalogEntry **link = &catalog_entries;
    while (*link) {
        CatalogEntry *entry = *link;
        if (entry->document == document) {
            *link = entry->next;
            free(entry->key); free(entry->value); free(entry);
        } else {
            link = &entry->next;
        }
    }
}

typedef struct {
    char *data;
    size_t length, capacity;
} Buffer;

static int buffer_append(Buffer *b, const void *data, size_t length)
{
    if (b->length + length > b->capacity) {
        size_t capacity = b->capacity ? b->capacity : 65536;
        while (capacity < b->length + length) capacity *= 2;
        char *grown = realloc(b->data, capacity);
        if (!grown) return 0;
        b->data = grown;
        b->capacity = capacity;
    }
    memcpy(b->data + b->length, data, length);
    b->length += length;
    return 1;
}

static int buffer_printf(Buffer *b, const char *format, ...) __attribute__((format(printf, 2, 3)));
static int buffer_printf(Buffer *b, const char *format, ...)
{
    char text[512];
    va_list args;
    va_start(args, format);
    int n = vsnprintf(text, sizeof text, format, args);
    va_end(args);
    return n >= 0 && (size_t)n < sizeof text && buffer_append(b, text, (size_t)n);
}

typedef struct {
    FPDF_FILEWRITE write; /* first, so the served save's self pointer is this record */
    Buffer buffer;
} CapturingWrite;

static int capture_block(FPDF_FILEWRITE *self, const void *data, unsigned long size)
{
    return buffer_append(&((CapturingWrite *)self)->buffer, data, size);
}

static int is_space(char c) { return c == ' ' || c == '\n' || c == '\r' || c == '\t' || c == '\f' || c == '\0'; }
static int is_delimiter(char c) { return strchr("()<>[]{}/%", c) != NULL; }

/* Last occurrence of needle in data[from, to). */
static const char *find_last(const char *data, size_t from, size_t to, const char *needle)
{
    size_t n = strlen(needle);
    for (size_t i = to >= n ? to - n + 1 : 0; i-- > from;)
        if (memcmp(data + i, needle, n) == 0)
            return data + i;
    return NULL;
}

/* End of the PDF object starting at p (a dictionary, array, string, name or simple token). */
static const char *skip_object(const char *p, const char *end)
{
    while (p < end && is_space(*p)) p++;
    if (p >= end) return end;
    if (p + 1 < end && p[0] == '<' && p[1] == '<') {
        p += 2;
        for (;;) {
            while (p < end && is_space(*p)) p++;
            if (p + 1 < end && p[0] == '>' && p[1] == '>') return p + 2;
            if (p >= end) return end;
            p = skip_object(p, end);
        }
    }
    if (*p == '[') {
        p++;
        for (;;) {
            while (p < end && is_space(*p)) p++;
            if (p < end && *p == ']') return p + 1;
            if (p >= end) return end;
            p = skip_object(p, end);
        }
    }
    if (*p == '(') {
        int depth = 0;
        for (; p < end; p++) {
            if (*p == '\\') { p++; continue; }
            if (*p == '(') depth++;
            if (*p == ')' && --depth == 0) return p + 1;
        }
        return end;
    }
    if (*p == '<') {
        const char *close = memchr(p, '>', (size_t)(end - p));
        return close ? close + 1 : end;
    }
    if (*p == '/') p++;
    if (*p == ']' || *p == '>' || *p == ')' || *p == '{' || *p == '}') return p + 1;
    while (p < end && !is_space(*p) && !is_delimiter(*p)) p++;
    return p;
}

/* Reads "n g R" at p into *n; returns the end or NULL. */
static const char *read_reference(const char *p, const char *end, long *n, long *g)
{
    char *after;
    while (p < end && is_space(*p)) p++;
    *n = strtol(p, &after, 10);
    if (after == p) return NULL;
    p = after;
    *g = strtol(p, &after, 10);
    if (after == p) return NULL;
    p = after;
    while (p < end && is_space(*p)) p++;
    return p < end && *p == 'R' ? p + 1 : NULL;
}

static int append_name(Buffer *b, const char *name)
{
    if (!buffer_append(b, "/", 1)) return 0;
    for (const unsigned char *c = (const unsigned char *)name; *c; c++) {
        if (*c < 0x21 || *c > 0x7e || *c == '#' || is_delimiter((char)*c)) {
            if (!buffer_printf(b, "#%02X", *c)) return 0;
        } else if (!buffer_append(b, c, 1)) {
            return 0;
        }
    }
    return 1;
}

/*
 * Appends to the saved file an incremental update whose catalog is the last one written, with
 * the document's entries set. The trailer of the last section gives /Root, /Size, /Info and /ID.
 */
static int append_catalog_update(Buffer *file, FPDF_DOCUMENT document)
{
    const char *data = file->data;
    const char *startxref = find_last(data, 0, file->length, "startxref");
    if (!startxref) return 0;
    long prev = strtol(startxref + 9, NULL, 10);
    if (prev <= 0 || (size_t)prev >= file->length) return 0;

    /* The last trailer dictionary: after "trailer", or the cross-reference stream's dictionary. */
    const char *section = data + prev;
    const char *section_end = startxref;
    const char *trailer = find_last(data, (size_t)prev, (size_t)(section_end - data), "trailer");
    const char *dict = trailer ? trailer + 7 : section;
    while (dict < section_end && !(dict[0] == '<' && dict[1] == '<')) dict++;
    if (dict >= section_end) return 0;
    const char *dict_end = skip_object(dict, section_end);

    long root = -1, root_gen = 0, size = -1;
    const char *info = NULL, *info_end = NULL, *id = NULL, *id_end = NULL;
    for (const char *p = dict + 2; p < dict_end - 2;) {
        while (p < dict_end && is_space(*p)) p++;
        if (*p != '/') break;
        const char *key = p, *key_end = skip_object(p, dict_end);
        const char *value = key_end, *value_end = skip_object(value, dict_end);
        long n, g;
        const char *ref_end = read_reference(value, dict_end, &n, &g);
        if (ref_end) value_end = ref_end;
        size_t key_length = (size_t)(key_end - key);
        if (key_length == 5 && memcmp(key, "/Root", 5) == 0 && ref_end) { root = n; root_gen = g; }
        if (key_length == 5 && memcmp(key, "/Size", 5) == 0) size = strtol(value, NULL, 10);
        if (key_length == 5 && memcmp(key, "/Info", 5) == 0) { info = value; info_end = value_end; }
        if (key_length == 3 && memcmp(key, "/ID", 3) == 0) { id = value; id_end = value_end; }
        p = value_end;
    }
    if (root < 0 || size <= root) return 0;

    /* The catalog object: its last definition "root gen obj". */
    char header[64];
    snprintf(header, sizeof header, "%ld %ld obj", root, root_gen);
    const char *object = NULL;
    for (size_t to = file->length; (object = find_last(data, 0, to, header)) != NULL; to = (size_t)(object - data))
        if (object == data || is_space(object[-1]))
            break;
    if (!object) return 0;
    const char *catalog = object + strlen(header);
    while (catalog < data + file->length && is_space(*catalog)) catalog++;
    if (!(catalog[0] == '<' && catalog[1] == '<')) return 0;
    const char *catalog_end = skip_object(catalog, data + file->length);

    Buffer update = {0};
    int ok = buffer_printf(&update, "\n%ld %ld obj\n<<", root, root_gen);
    /* The catalog's own entries, but those the document sets. */
    for (const char *p = catalog + 2; ok && p < catalog_end - 2;) {
        while (p < catalog_end && is_space(*p)) p++;
        if (*p != '/') break;
        const char *key = p, *key_end = skip_object(p, catalog_end);
        const char *value_end = skip_object(key_end, catalog_end);
        long n, g;
        const char *ref_end = read_reference(key_end, catalog_end, &n, &g);
        if (ref_end) value_end = ref_end;
        int replaced = 0;
        for (CatalogEntry *e = catalog_entries; e; e = e->next)
            if (e->document == document && strlen(e->key) == (size_t)(key_end - key - 1) &&
                memcmp(e->key, key + 1, (size_t)(key_end - key - 1)) == 0)
                replaced = 1;
        if (!replaced)
            ok = buffer_append(&update, key, (size_t)(value_end - key)) && buffer_append(&update, "\n", 1);
        p = value_end;
    }
    for (CatalogEntry *e = catalog_entries; ok && e; e = e->next)
        if (e->document == document && e->value)
            ok = append_name(&update, e->key) && buffer_append(&update, " ", 1) && append_name(&update, e->value) &&
                 buffer_append(&update, "\n", 1);
    ok = ok && buffer_printf(&update, ">>\nendobj\n");

    size_t xref = file->length + update.length;
    ok = ok && buffer_printf(&update, "xref\n0 1\n0000000000 65535 f \n%ld 1\n%010lu %05ld n \n", root,
                             (unsigned long)(file->length + 1), root_gen);
    ok = ok && buffer_printf(&update, "trailer\n<</Size %ld /Root %ld %ld R /Prev %ld", size, root, root_gen, prev);
    if (ok && info) ok = buffer_printf(&update, " /Info") && buffer_append(&update, info, (size_t)(info_end - info));
    if (ok && id) ok = buffer_printf(&update, " /ID") && buffer_append(&update, id, (size_t)(id_end - id));
    ok = ok && buffer_printf(&update, ">>\nstartxref\n%lu\n%%%%EOF\n", (unsigned long)xref);
    ok = ok && buffer_append(file, update.data, update.length);
    free(update.data);
    return ok;
}

static int has_catalog_entries(FPDF_DOCUMENT document)
{
    for (CatalogEntry *e = catalog_entries; e; e = e->next)
        if (e->document == document)
            return 1;
    return 0;
}

typedef FPDF_BOOL (*SaveAsCopy)(FPDF_DOCUMENT, FPDF_FILEWRITE *, FPDF_DWORD);
typedef FPDF_BOOL (*SaveWithVersion)(FPDF_DOCUMENT, FPDF_FILEWRITE *, FPDF_DWORD, int);
typedef void (*CloseDocument)(FPDF_DOCUMENT);

/* Runs the served save into memory, adds the catalog entries and hands the bytes on. */
static FPDF_BOOL save(FPDF_DOCUMENT document, FPDF_FILEWRITE *file_write, FPDF_DWORD flags, int version,
                      int with_version)
{
    SaveAsCopy served_save = (SaveAsCopy)dlsym(RTLD_NEXT, "FPDF_SaveAsCopy");
    SaveWithVersion served_save_version = (SaveWithVersion)dlsym(RTLD_NEXT, "FPDF_SaveWithVersion");
    if (!served_save || !served_save_version)
        return 0;
    if (!has_catalog_entries(document) || !file_write)
        return with_version ? served_save_version(document, file_write, flags, version)
                            : served_save(document, file_write, flags);

    CapturingWrite capture = {{1, capture_block}, {0}};
    FPDF_BOOL ok = with_version ? served_save_version(document, &capture.write, flags, version)
                                : served_save(document, &capture.write, flags);
    ok = ok && append_catalog_update(&capture.buffer, document);
    ok = ok && file_write->WriteBlock(file_write, capture.buffer.data, capture.buffer.length);
    free(capture.buffer.data);
    return ok;
}

FPDF_EXPORT FPDF_BOOL FPDF_CALLCONV FPDF_SaveAsCopy(FPDF_DOCUMENT document, FPDF_FILEWRITE *file_write,
                                                    FPDF_DWORD flags)
{
    return save(document, file_write, flags, 0, 0);
}

FPDF_EXPORT FPDF_BOOL FPDF_CALLCONV FPDF_SaveWithVersion(FPDF_DOCUMENT document, FPDF_FILEWRITE *file_write,
                                                         FPDF_DWORD flags, int file_version)
{
    return save(document, file_write, flags, file_version, 1);
}

FPDF_EXPORT void FPDF_CALLCONV FPDF_CloseDocument(FPDF_DOCUMENT document)
{
    forget_catalog_entries(document);
    CloseDocument served_close = (CloseDocument)dlsym(RTLD_NEXT, "FPDF_CloseDocument");
    if (served_close)
        served_close(document);
}
