/* Stand-in for the native BRAVIBEXCfgApi.dll that BRAVIBEXInstaller.exe (071) calls through
   P/Invoke (mapped by <dllmap> in BRAVIBEXInstaller.exe.config) and 072's installer engine loads through
   Win32Wrapper. The real library compares the
   packed BRAVIBEX version/build with the installed one; this stand-in has no installed BRAVIBEX to
   look at, so it leaves both strings as they are and answers 0 (not the new version, so setup runs). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/stat.h>

int BRAVIBEX_CheckBRAVIBEXVersion(char **version, char **build)
{
    (void)version;
    (void)build;
    return 0;
}

/* The configuration store (072's ConfigBRAVIBEX and RegProductInfo steps): BRAVIBEX.cfg, "NAME=value" lines, in
   <install folder>/../COMMON/BRAVIBEX/, where the product's migration reads it (..\COMMON\BRAVIBEX\BRAVIBEX.cfg
   from the install folder). The install folder is HKLM\SOFTWARE\AlmeZo\TVCS HomeDirectory in Mono's registry files
   ($MONO_REGISTRY_PATH or /etc/mono/registry; Mono writes them some 3 seconds after a change, so it waits up to 6). */

static int cfg_path(char *out, int cap)
{
    char path[1024], buf[65536], *p, *q;
    const char *root = getenv("MONO_REGISTRY_PATH");
    snprintf(path, sizeof path, "%s/LocalMachine/software/almezo/tvcs/values.xml", root ? root : "/etc/mono/registry");
    for (int i = 0; i < 60; i++, usleep(100000)) {
        FILE *f = fopen(path, "r");
        if (!f) continue;
        buf[fread(buf, 1, sizeof buf - 1, f)] = 0;
        fclose(f);
        if (!(p = strstr(buf, "name=\"HomeDirectory\"")) || !(p = strchr(p, '>')) || !(q = strchr(++p, '<'))) continue;
        *q = 0;
        snprintf(out, cap, "%s/../COMMON", p);
        mkdir(out, 0755);
        strncat(out, "/BRAVIBEX", cap - strlen(out) - 1);
        mkdir(out, 0755);
        strncat(out, "/BRAVIBEX.cfg", cap - strlen(out) - 1);
        return 1;
    }
    return 0;
}

/* 0 when name=value is written (a line of that name is replaced), 1 when there is no install folder */
int BRAVIBEX_setCfgData(const char *name, const char *value)
{
    char path[1024], line[4096], *text = calloc(1, 1);
    size_t len = 0, n = strlen(name);
    if (!cfg_path(path, sizeof path)) { free(text); return 1; }
    FILE *f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f))
        if (strncmp(line, name, n) || line[n] != '=') { text = realloc(text, len + strlen(line) + 1); strcpy(text + len, line); len += strlen(line); }
    if (f) fclose(f);
    if (!(f = fopen(path, "w"))) { free(text); return 1; }
    fprintf(f, "%s%s=%s\n", text, name, value);
    fclose(f);
    free(text);
    return 0;
}

/* 0 and the value in buf when it fits in *len characters; else *len is set to the length needed and 1 */
int BRAVIBEX_getCfgData(const char *name, char *buf, unsigned short *len)
{
    char path[1024], line[4096];
    size_t n = strlen(name);
    FILE *f = cfg_path(path, sizeof path) ? fopen(path, "r") : NULL;
    while (f && fgets(line, sizeof line, f)) {
        if (strncmp(line, name, n) || line[n] != '=') continue;
        fclose(f);
        line[strcspn(line, "\r\n")] = 0;
        if (strlen(line + n + 1) >= *len) { *len = strlen(line + n + 1) + 1; return 1; }
        strcpy(buf, line + n + 1);
        return 0;
    }
    if (f) fclose(f);
    return 1;
}
