/* Stand-in for the Windows kernel32.dll profile (ini file) calls used through [DllImport("kernel32")]:
   GetPrivateProfileString, WritePrivateProfileString, GetPrivateProfileSectionNames and GetPrivateProfileSection
   do the real work on the ini file here.
   Strings come as UTF-8 (Mono's ANSI marshalling); sections and keys match without regard to case.
   Backslashes in the path are taken as folder separators, as Windows does; a NULL value deletes the key. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++) if (*c == '\\') *c = '/';
    return p;
}

static char *slurp(const char *path, long *len)
{
    FILE *f = fopen(path, "rb");
    char *buf;
    *len = 0;
    if (!f) return calloc(1, 1);
    fseek(f, 0, SEEK_END); *len = ftell(f); fseek(f, 0, SEEK_SET);
    buf = malloc(*len + 1);
    *len = fread(buf, 1, *len, f);
    buf[*len] = 0;
    fclose(f);
    return buf;
}

/* [b,e) trimmed of blanks */
static void trim(const char **b, const char **e)
{
    while (*b < *e && isspace((unsigned char)**b)) (*b)++;
    while (*e > *b && isspace((unsigned char)(*e)[-1])) (*e)--;
}

static int same(const char *b, const char *e, const char *s)
{
    return (size_t)(e - b) == strlen(s) && strncasecmp(b, s, e - b) == 0;
}

/* Scans the lines of text: sets *secEnd to the end of the last non-blank line of the section
   (NULL when absent) and *keyLine/*keyEnd to the key's line; *valB/*valE to its value. */
static void find(const char *text, const char *section, const char *key, const char **secEnd,
                 const char **keyLine, const char **keyEnd, const char **valB, const char **valE)
{
    const char *p = text;
    int in = 0;
    *secEnd = *keyLine = NULL;
    while (*p) {
        const char *nl = strchr(p, '\n'), *end = nl ? nl + 1 : p + strlen(p);
        const char *b = p, *e = nl ? nl : end, *eq;
        trim(&b, &e);
        if (b < e && *b == '[') {
            const char *cb = b + 1, *ce = memchr(cb, ']', e - cb);
            in = ce && (trim(&cb, &ce), same(cb, ce, section));
            if (in) *secEnd = end;
        } else if (in && b < e) {
            *secEnd = end;
            if (*b != ';' && (eq = memchr(b, '=', e - b)) != NULL) {
                const char *kb = b, *ke = eq;
                trim(&kb, &ke);
                if (!*keyLine && same(kb, ke, key)) {
                    *keyLine = p; *keyEnd = end; *valB = eq + 1; *valE = e;
                    trim(valB, valE);
                }
            }
        }
        p = end;
    }
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
    long len;
    char *upath = unix_path(path), *text = slurp(upath, &len);
    const char *secEnd, *line, *end, *vb = def ? def : "", *ve = vb + strlen(vb);
    int n;
    find(text, section, key, &secEnd, &line, &end, &vb, &ve);
    if (!line) { vb = def ? def : ""; ve = vb + strlen(vb); }
    if (ve - vb >= 2 && (*vb == '"' || *vb == '\'') && ve[-1] == *vb) { vb++; ve--; }
    n = (int)(ve - vb) < size - 1 ? (int)(ve - vb) : size - 1;
    if (size > 0) { memcpy(ret, vb, n); ret[n] = 0; } else n = 0;
    free(text);
    free(upath);
    return n;
}

int WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    long len;
    char *upath = unix_path(path), *text = slurp(upath, &len);
    const char *secEnd, *line, *end, *vb, *ve;
    FILE *f = NULL;
    find(text, section, key, &secEnd, &line, &end, &vb, &ve);
    if (!(f = fopen(upath, "wb"))) { free(text); free(upath); return 0; }
    if (line) {                 /* replace (or, for NULL, drop) the key's line */
        fwrite(text, 1, line - text, f);
        if (val) fprintf(f, "%s=%s\n", key, val);
        fputs(end, f);
    } else if (!val) {
        fputs(text, f);
    } else if (secEnd) {        /* add the key at the end of its section */
        fwrite(text, 1, secEnd - text, f);
        if (secEnd > text && secEnd[-1] != '\n') fputc('\n', f);
        fprintf(f, "%s=%s\n", key, val);
        fputs(secEnd, f);
    } else {                    /* add the section at the end of the file */
        fputs(text, f);
        if (len && text[len - 1] != '\n') fputc('\n', f);
        fprintf(f, "[%s]\n%s=%s\n", section, key, val);
    }
    fclose(f);
    free(text);
    free(upath);
    return 1;
}

/* Appends [b,e) and a '\0' to buf while it fits (leaving room for the final '\0'); returns the new length. */
static int put(char *buf, int size, int n, const char *b, const char *e)
{
    if (n + (e - b) + 2 > size) return n;
    memcpy(buf + n, b, e - b);
    n += (int)(e - b);
    buf[n++] = 0;
    return n;
}

/* section == NULL: the section names; else the section's "key=value" lines (comments left out).
   Each ends with '\0', the list with one more; returns the length without the last '\0'. */
static int list(const char *section, char *buf, int size, const char *path)
{
    long len;
    char *upath = unix_path(path), *text = slurp(upath, &len);
    const char *p = text;
    int in = 0, n = 0;
    while (*p) {
        const char *nl = strchr(p, '\n'), *end = nl ? nl + 1 : p + strlen(p), *b = p, *e = nl ? nl : end;
        trim(&b, &e);
        if (b < e && *b == '[') {
            const char *cb = b + 1, *ce = memchr(cb, ']', e - cb);
            if (ce) trim(&cb, &ce);
            if (!section && ce) n = put(buf, size, n, cb, ce);
            in = section && ce && same(cb, ce, section);
        } else if (in && b < e && *b != ';' && memchr(b, '=', e - b)) {
            n = put(buf, size, n, b, e);
        }
        p = end;
    }
    if (size > 0) buf[n < size ? n : size - 1] = 0;
    free(text);
    free(upath);
    return n;
}

int GetPrivateProfileSectionNames(char *buf, int size, const char *path)
{
    return list(NULL, buf, size, path);
}

int GetPrivateProfileSection(const char *section, char *buf, int size, const char *path)
{
    return list(section, buf, size, path);
}

/* LoadLibrary/GetProcAddress/FreeLibrary (TMIAEngineWrapper loads the C&C engine by its path): dlopen/dlsym
   of that file, its backslashes read as slashes. */
#include <dlfcn.h>
void *LoadLibrary(const char *name)
{
    char path[4096];
    size_t i;
    for (i = 0; name[i] && i < sizeof path - 1; i++) path[i] = name[i] == '\\' ? '/' : name[i];
    path[i] = 0;
    return dlopen(path, RTLD_NOW | RTLD_LOCAL);
}
void *GetProcAddress(void *module, const char *name) { return dlsym(module, name); }
int FreeLibrary(void *module) { return dlclose(module) == 0; }
