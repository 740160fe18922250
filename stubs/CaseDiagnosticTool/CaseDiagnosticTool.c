/* CaseDiagnosticTool.exe: stands in for the Case Diagnostic Tool, another program (not in this code) that
   004's CmdHandler_CDT starts from <install>/CDT/ and watches by its process name. Built with gcc (a native
   program, so the process list names it CaseDiagnosticTool). It reads [Setting] SilentFolder and
   SilentDebugTime of CaseDiagnosticTool.ini beside it, writes start.txt there, collects until end.txt
   appears or SilentDebugTime seconds pass, then writes CDT_<time>.zip (one stored file, cdt.log) into
   SilentFolder and removes start.txt and end.txt. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <libgen.h>
#include <sys/stat.h>

static char dir[4096], folder[4096];
static int seconds = 0;

static void path(char *out, const char *name) { snprintf(out, 4096, "%s/%s", dir, name); }

static unsigned crc32(const char *s, size_t n)
{
    unsigned c = 0xFFFFFFFF;
    for (size_t i = 0; i < n; i++) { c ^= (unsigned char)s[i]; for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320 & -(c & 1)); }
    return ~c;
}

static void le(FILE *f, unsigned v, int n) { for (int i = 0; i < n; i++) fputc((v >> (8 * i)) & 0xFF, f); }

static void header(FILE *f, unsigned sig, int central, unsigned crc, unsigned size)
{
    le(f, sig, 4); if (central) le(f, 20, 2);
    le(f, 20, 2); le(f, 0, 2); le(f, 0, 2); le(f, 0, 2); le(f, 0, 2);   /* version, flags, stored, time, date */
    le(f, crc, 4); le(f, size, 4); le(f, size, 4); le(f, 7, 2); le(f, 0, 2);
    if (central) { le(f, 0, 2); le(f, 0, 2); le(f, 0, 2); le(f, 0, 4); le(f, 0, 4); }
    fputs("cdt.log", f);
}

int main(void)
{
    char buf[4096], ini[4096], start[4096], end[4096], zip[8192];
    ssize_t n = readlink("/proc/self/exe", buf, sizeof buf - 1);
    if (n <= 0) return 1;
    buf[n] = 0; strcpy(dir, dirname(buf));
    path(ini, "CaseDiagnosticTool.ini"); path(start, "start.txt"); path(end, "end.txt");
    FILE *f = fopen(ini, "r");
    if (!f) return 2;
    while (fgets(buf, sizeof buf, f)) {
        buf[strcspn(buf, "\r\n")] = 0;
        if (!strncmp(buf, "SilentFolder=", 13)) strcpy(folder, buf + 13);
        if (!strncmp(buf, "SilentDebugTime=", 16)) seconds = atoi(buf + 16);
    }
    fclose(f);
    if (!*folder) return 3;
    fclose(fopen(start, "w"));
    for (int i = 0; i < seconds * 10 && access(end, F_OK) != 0; i++) usleep(100000);
    mkdir(folder, 0755);
    snprintf(zip, sizeof zip, "%s/CDT_%ld.zip", folder, (long)time(NULL));
    snprintf(buf, sizeof buf, "Case Diagnostic Tool stand-in: collected %s\n", access(end, F_OK) == 0 ? "until stopped" : "for the debug time");
    size_t len = strlen(buf);
    unsigned crc = crc32(buf, len);
    if (!(f = fopen(zip, "wb"))) return 4;
    header(f, 0x04034b50, 0, crc, len); fwrite(buf, 1, len, f);
    long cd = ftell(f);
    header(f, 0x02014b50, 1, crc, len);
    long cdSize = ftell(f) - cd;
    le(f, 0x06054b50, 4); le(f, 0, 4); le(f, 1, 2); le(f, 1, 2); le(f, cdSize, 4); le(f, cd, 4); le(f, 0, 2);
    fclose(f);
    remove(start); remove(end);
    return 0;
}
