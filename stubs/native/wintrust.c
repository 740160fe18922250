/* Stands in for wintrust.dll's WinVerifyTrust (Authenticode check of a file), called by
   AuthCodeChecker (100). There is no Windows trust store here, so no file is ever trusted: a file
   with no Authenticode signature (empty PE certificate table) gives TRUST_E_NOSIGNATURE, a signed
   one CERT_E_UNTRUSTEDROOT (its chain can't be verified here), a file that can't be read or is no
   PE file TRUST_E_SUBJECT_FORM_UNKNOWN. Only WTD_CHOICE_FILE (the path as UTF-16) is read. */
#include <stdio.h>
#include <stdint.h>

#define TRUST_E_SUBJECT_FORM_UNKNOWN ((int32_t)0x800B0003)
#define TRUST_E_NOSIGNATURE ((int32_t)0x800B0100)
#define CERT_E_UNTRUSTEDROOT ((int32_t)0x800B0109)

typedef struct { int32_t cbStruct; const uint16_t *pcwszFilePath; void *hFile, *pgKnownSubject; } WINTRUST_FILE_INFO;
typedef struct { int32_t cbStruct; void *pPolicyCallbackData, *pSIPClientData;
                 int32_t dwUIChoice, fdwRevocationChecks, dwUnionChoice; WINTRUST_FILE_INFO *pFile; } WINTRUST_DATA;

static int read_at(FILE *f, long pos, void *buf, size_t n)
{ return fseek(f, pos, SEEK_SET) == 0 && fread(buf, 1, n, f) == n; }

int32_t WinVerifyTrust(void *hwnd, const void *action, WINTRUST_DATA *data)
{
    char path[4096]; size_t n = 0;
    const uint16_t *w = data->pFile->pcwszFilePath;
    for (; *w && n < sizeof path - 5; w++) {   /* UTF-16 to UTF-8 */
        uint32_t c = *w;
        if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++w - 0xDC00);
        if (c < 0x80) path[n++] = c;
        else {
            int extra = c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
            path[n++] = ((0xFF00 >> (extra + 1)) & 0xFF) | (c >> (6 * extra));
            while (extra--) path[n++] = 0x80 | ((c >> (6 * extra)) & 0x3F);
        }
    }
    path[n] = 0;

    FILE *f = fopen(path, "rb");
    uint32_t pe, size; uint16_t magic; char sig[4];
    if (!f) return TRUST_E_SUBJECT_FORM_UNKNOWN;
    /* e_lfanew -> "PE\0\0"; optional header at +24; data directory 4 (certificate table) */
    int ok = read_at(f, 0x3C, &pe, 4) && read_at(f, pe, sig, 4) && sig[0] == 'P' && sig[1] == 'E' && !sig[2] && !sig[3]
          && read_at(f, pe + 24, &magic, 2) && read_at(f, pe + 24 + (magic == 0x20b ? 112 : 96) + 4 * 8 + 4, &size, 4);
    fclose(f);
    if (!ok) return TRUST_E_SUBJECT_FORM_UNKNOWN;
    return size == 0 ? TRUST_E_NOSIGNATURE : CERT_E_UNTRUSTEDROOT;
}
