/*
 * Stand-in of the CAD kernel library CADImportv2 (the real kernel can't be had here).
 *
 * CADImport(path, quality, edge, GDT, saveFile) reads a STEP (ISO-10303-21) file, collects
 * every CARTESIAN_POINT in it, and returns an X3D document holding one box that spans the
 * axis-aligned bounds of those points (a unit box at the origin when there are none). The
 * stages go, one line at a time, to "<path without extension>.log" and to the callback set
 * with InitCSharpDelegate. With saveFile set the X3D text is also written to
 * "<path without extension>.x3d". A file that can't be read or doesn't start with
 * "ISO-10303-21" (a UTF-8 BOM before it is allowed) gives "Not a valid STEP file." and
 * writes nothing. There are no edges or GD&T here; quality only shows in the log.
 *
 * The returned text stays valid until the next CADImport call. Not thread-safe.
 */
#define _POSIX_C_SOURCE 200809L
#include <locale.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*LogCallback)(const char *message, int size);

static const char NOT_STEP[] = "Not a valid STEP file.";
static const char MAGIC[] = "ISO-10303-21";

static LogCallback g_log;   /* latest callback from InitCSharpDelegate */
static char *g_result;      /* text returned by the last CADImport */

/* Numbers are parsed and printed in the C locale whatever the host set, switched per thread. */
static locale_t c_locale_begin(void)
{
    static locale_t c_loc;
    if (!c_loc)
        c_loc = newlocale(LC_ALL_MASK, "C", (locale_t)0);
    return c_loc ? uselocale(c_loc) : (locale_t)0;
}

static void c_locale_end(locale_t old)
{
    if (old)
        uselocale(old);
}

static void fmt_num(char out[32], double v)
{
    snprintf(out, 32, "%.9g", v + 0.0); /* + 0.0 turns -0 into 0 */
}

/* Reads the whole file, NUL-terminated. NULL if unreadable or not a STEP file. */
static char *read_step(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    size_t cap = 1 << 16, n = 0;
    char *buf = malloc(cap + 1);
    int checked = 0;
    while (buf) {
        size_t got = fread(buf + n, 1, cap - n, f);
        n += got;
        if (!checked && (n >= sizeof MAGIC + 2 || got == 0)) {
            size_t skip = (n >= 3 && memcmp(buf, "\xEF\xBB\xBF", 3) == 0) ? 3 : 0;
            if (n - skip < sizeof MAGIC - 1 || memcmp(buf + skip, MAGIC, sizeof MAGIC - 1) != 0)
                break;
            checked = 1;
        }
        if (got == 0) {
            if (ferror(f))
                break;
            fclose(f);
            buf[n] = '\0';
            *len = n;
            return buf;
        }
        if (n == cap) {
            char *bigger = realloc(buf, cap * 2 + 1);
            if (!bigger)
                break;
            buf = bigger;
            cap *= 2;
        }
    }
    free(buf);
    fclose(f);
    return NULL;
}

static int is_ident(char c)
{
    return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '_';
}

static char upper(char c)
{
    return (c >= 'a' && c <= 'z') ? (char)(c - 'a' + 'A') : c;
}

/* Skips whitespace and comments. */
static const char *skip_ws(const char *p, const char *end)
{
    for (;;) {
        while (p < end && (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n' || *p == '\f' || *p == '\v'))
            p++;
        if (end - p >= 2 && p[0] == '/' && p[1] == '*') {
            const char *q = p + 2;
            while (end - q >= 2 && !(q[0] == '*' && q[1] == '/'))
                q++;
            p = (end - q >= 2) ? q + 2 : end;
        } else {
            return p;
        }
    }
}

/* p is just after "CARTESIAN_POINT": parses "( 'name' , ( x , y [, z] ) )". Returns the
 * position after it and fills xyz, or NULL if it can't be parsed. */
static const char *parse_point(const char *p, const char *end, double xyz[3])
{
    p = skip_ws(p, end);
    if (p >= end || *p != '(')
        return NULL;
    p = skip_ws(p + 1, end);
    if (p < end && *p == '\'') {
        for (p++;; p++) {
            if (p >= end)
                return NULL;
            if (*p == '\'') {
                if (p + 1 < end && p[1] == '\'')
                    p++;
                else
                    break;
            }
        }
        p++;
    } else if (p < end && (*p == '$' || *p == '*')) {
        p++;
    } else {
        return NULL;
    }
    p = skip_ws(p, end);
    if (p >= end || *p != ',')
        return NULL;
    p = skip_ws(p + 1, end);
    if (p >= end || *p != '(')
        return NULL;
    int count = 0;
    xyz[2] = 0.0;
    for (;;) {
        p = skip_ws(p + 1, end);
        char *q;
        double v = strtod(p, &q);
        if (q == p || q > end || !isfinite(v) || count == 3)
            return NULL;
        xyz[count++] = v;
        p = skip_ws(q, end);
        if (p < end && *p == ',')
            continue;
        if (p < end && *p == ')')
            break;
        return NULL;
    }
    if (count < 2)
        return NULL;
    p = skip_ws(p + 1, end);
    if (p >= end || *p != ')')
        return NULL;
    return p + 1;
}

/* Bounds of every CARTESIAN_POINT outside strings and comments. Returns the point count. */
static long point_bounds(const char *text, size_t len, double lo[3], double hi[3])
{
    static const char KEY[] = "CARTESIAN_POINT";
    const size_t klen = sizeof KEY - 1;
    const char *p = text, *end = text + len;
    long n = 0;
    while (p < end) {
        if (*p == '\'') { /* string: '' inside it toggles twice, so this is enough */
            p++;
            while (p < end && *p != '\'')
                p++;
            if (p < end)
                p++;
            continue;
        }
        if (end - p >= 2 && p[0] == '/' && p[1] == '*') {
            p = skip_ws(p, end);
            continue;
        }
        if ((size_t)(end - p) > klen && upper(*p) == 'C' && (p == text || !is_ident(p[-1]))) {
            size_t i = 0;
            while (i < klen && upper(p[i]) == KEY[i])
                i++;
            if (i == klen && !is_ident(p[klen])) {
                double xyz[3];
                const char *after = parse_point(p + klen, end, xyz);
                if (after) {
                    for (int a = 0; a < 3; a++) {
                        if (n == 0 || xyz[a] < lo[a])
                            lo[a] = xyz[a];
                        if (n == 0 || xyz[a] > hi[a])
                            hi[a] = xyz[a];
                    }
                    n++;
                    p = after;
                } else {
                    p += klen;
                }
                continue;
            }
        }
        p++;
    }
    if (n == 0) {
        for (int a = 0; a < 3; a++) {
            lo[a] = -0.5;
            hi[a] = 0.5;
        }
    }
    return n;
}

/* Writes one stage line to the log file (truncated on the first line) and the callback. */
static void log_line(const char *log_path, int *first, const char *line)
{
    FILE *f = fopen(log_path, *first ? "w" : "a");
    *first = 0;
    if (f) {
        fputs(line, f);
        fputc('\n', f);
        fclose(f);
    }
    if (g_log)
        g_log(line, (int)strlen(line));
}

void InitCSharpDelegate(LogCallback log)
{
    g_log = log;
}

const char *CADImport(const char *stpPath, float quality, int edge, int GDT, int saveFile)
{
    (void)edge;
    (void)GDT;
    free(g_result);
    g_result = NULL;
    if (!stpPath)
        return NOT_STEP;

    size_t len;
    char *text = read_step(stpPath, &len);
    if (!text)
        return NOT_STEP;

    /* base: the path up to its last '.', as the caller builds its .log / .x3d paths */
    const char *dot = strrchr(stpPath, '.');
    size_t base_len = dot ? (size_t)(dot - stpPath) : strlen(stpPath);
    char *log_path = malloc(base_len + 5);
    char *x3d_path = malloc(base_len + 5);
    /* name: the file name without directory and extension, limited to [A-Za-z0-9_-] */
    const char *name_start = stpPath;
    for (const char *c = stpPath; *c; c++)
        if (*c == '/' || *c == '\\')
            name_start = c + 1;
    const char *name_end = strrchr(name_start, '.');
    if (!name_end)
        name_end = name_start + strlen(name_start);
    size_t name_len = (size_t)(name_end - name_start);
    char *name = malloc(name_len + 6);
    if (!log_path || !x3d_path || !name) {
        free(text);
        free(log_path);
        free(x3d_path);
        free(name);
        return "";
    }
    memcpy(log_path, stpPath, base_len);
    memcpy(log_path + base_len, ".log", 5);
    memcpy(x3d_path, stpPath, base_len);
    memcpy(x3d_path + base_len, ".x3d", 5);
    for (size_t i = 0; i < name_len; i++) {
        char c = name_start[i];
        name[i] = (is_ident(c) || c == '-') ? c : '_';
    }
    name[name_len] = '\0';
    if (name_len == 0)
        strcpy(name, "shape");

    int first = 1;
    char line[128], q[32];
    log_line(log_path, &first, "Reading a STEP file..");

    locale_t old = c_locale_begin();
    double lo[3], hi[3];
    long points = point_bounds(text, len, lo, hi);
    snprintf(q, sizeof q, "%g", (double)quality);
    c_locale_end(old);
    free(text);

    snprintf(line, sizeof line, "Found %ld points.", points);
    log_line(log_path, &first, line);
    snprintf(line, sizeof line, "Tessellating shapes (quality %s)..", q);
    log_line(log_path, &first, line);
    log_line(log_path, &first, "Writing X3D..");

    old = c_locale_begin();
    char c[3][32], s[3][32];
    for (int a = 0; a < 3; a++) {
        fmt_num(c[a], (lo[a] + hi[a]) * 0.5);
        fmt_num(s[a], hi[a] - lo[a]);
    }
    c_locale_end(old);

    static const char FORMAT[] =
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
        "<X3D profile=\"Interchange\" version=\"3.3\">\n"
        "<Scene>\n"
        "<Transform id=\"%s\" translation=\"%s %s %s\">\n"
        "<Shape DEF=\"%s_body\">\n"
        "<Appearance><Material id=\"%s_material\" diffuseColor=\"0.8 0.8 0.8\"/></Appearance>\n"
        "<Box size=\"%s %s %s\"/>\n"
        "</Shape>\n"
        "</Transform>\n"
        "</Scene>\n"
        "</X3D>\n";
    int size = snprintf(NULL, 0, FORMAT, name, c[0], c[1], c[2], name, name, s[0], s[1], s[2]);
    g_result = size >= 0 ? malloc((size_t)size + 1) : NULL;
    if (g_result)
        snprintf(g_result, (size_t)size + 1, FORMAT, name, c[0], c[1], c[2], name, name, s[0], s[1], s[2]);

    if (g_result && saveFile) {
        FILE *f = fopen(x3d_path, "wb");
        int ok = f && fwrite(g_result, 1, (size_t)size, f) == (size_t)size;
        if (f && fclose(f) != 0)
            ok = 0;
        if (!ok)
            log_line(log_path, &first, "Could not write the X3D file.");
    }
    log_line(log_path, &first, "Done.");

    free(log_path);
    free(x3d_path);
    free(name);
    return g_result ? g_result : "";
}
