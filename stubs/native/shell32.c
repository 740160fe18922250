/* Stand-in for shell32.dll's CommandLineToArgvW and kernel32.dll's LocalFree as WiX's BootstrapperCore.dll
   calls them (Command.GetCommandLineArgs), mapped by <dllmap> in BootstrapperCore.dll.config: splits a
   UTF-16 command line at blanks, double quotes group (a quote doubled inside quotes is a quote, \" is a
   quote); one block holds the pointers and the strings, freed by LocalFree. */
#include <stdint.h>
#include <stdlib.h>

uint16_t **CommandLineToArgvW(const uint16_t *cmd, int *argc)
{
    size_t len = 0;
    while (cmd[len]) len++;
    uint16_t **argv = malloc((len / 2 + 2) * sizeof(uint16_t *) + (len + 1) * 2 * sizeof(uint16_t));
    uint16_t *out = (uint16_t *)(argv + len / 2 + 2);
    int n = 0;
    const uint16_t *p = cmd;
    while (*p) {
        while (*p == ' ' || *p == '\t') p++;
        if (!*p) break;
        argv[n++] = out;
        int quoted = 0;
        while (*p && (quoted || (*p != ' ' && *p != '\t'))) {
            if (*p == '\\' && p[1] == '"') { *out++ = '"'; p += 2; }
            else if (*p == '"') { if (quoted && p[1] == '"') { *out++ = '"'; p++; } else quoted = !quoted; p++; }
            else *out++ = *p++;
        }
        *out++ = 0;
    }
    argv[n] = 0;
    *argc = n;
    return argv;
}

void *LocalFree(void *mem)
{
    free(mem);
    return 0;
}
