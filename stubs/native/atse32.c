/* Stands in for atse32.dll, the scan engine behind ATSEWrapper (090). A plain stand-in for the
   engine: sessions, config, extension and archive switches are accepted; VSVirusScanFile finds no
   virus and, when the CDMD_V1 file-information block is enabled (VSSetConfig EVENT_ENABLE, 22),
   calls the callback with that block holding the file's real SHA-1. Codes: 0 done, -90 bad
   session, -94 file can't be opened. */
#include <stdio.h>
#include <stdint.h>
#include <string.h>

#define AFI_CDMD_V1_ID 22
#define VSCFG_AFI_EVENT_ENABLE ((1u << 24) + 0xFFFD)

typedef struct { uint32_t uiID, uiVersion, uiStatus, uiSize; void *pNext; } VSAFIH;
typedef struct { VSAFIH header; uint32_t uiFilter; uint8_t sha1[20]; } VSAFI_CDMD_V1;
typedef int (*AFI_CALLBACK)(int, void *, void *);

static int s_session;
static AFI_CALLBACK s_callback;
static int s_cdmd;

static uint32_t rol(uint32_t x, int n) { return (x << n) | (x >> (32 - n)); }

static void sha1_block(uint32_t h[5], const uint8_t *p)
{
    uint32_t w[80], a = h[0], b = h[1], c = h[2], d = h[3], e = h[4], f, k, t;
    for (int i = 0; i < 16; i++) w[i] = (uint32_t)p[4*i] << 24 | p[4*i+1] << 16 | p[4*i+2] << 8 | p[4*i+3];
    for (int i = 16; i < 80; i++) w[i] = rol(w[i-3] ^ w[i-8] ^ w[i-14] ^ w[i-16], 1);
    for (int i = 0; i < 80; i++) {
        if (i < 20) { f = (b & c) | (~b & d); k = 0x5A827999; }
        else if (i < 40) { f = b ^ c ^ d; k = 0x6ED9EBA1; }
        else if (i < 60) { f = (b & c) | (b & d) | (c & d); k = 0x8F1BBCDC; }
        else { f = b ^ c ^ d; k = 0xCA62C1D6; }
        t = rol(a, 5) + f + e + k + w[i]; e = d; d = c; c = rol(b, 30); b = a; a = t;
    }
    h[0] += a; h[1] += b; h[2] += c; h[3] += d; h[4] += e;
}

static int sha1_file(const char *path, uint8_t out[20])
{
    FILE *f = fopen(path, "rb");
    if (!f) return -1;
    uint32_t h[5] = { 0x67452301, 0xEFCDAB89, 0x98BADCFE, 0x10325476, 0xC3D2E1F0 };
    uint8_t buf[128]; uint64_t len = 0; size_t n;
    while ((n = fread(buf, 1, 64, f)) == 64) { sha1_block(h, buf); len += 64; }
    fclose(f);
    len += n;
    memset(buf + n, 0, sizeof buf - n);
    buf[n] = 0x80;
    size_t total = n + 1 + 8 <= 64 ? 64 : 128;
    for (int i = 0; i < 8; i++) buf[total - 1 - i] = (uint8_t)((len * 8) >> (8 * i));
    sha1_block(h, buf);
    if (total == 128) sha1_block(h, buf + 64);
    for (int i = 0; i < 20; i++) out[i] = (uint8_t)(h[i / 4] >> (24 - 8 * (i % 4)));
    return 0;
}

int VSInit(int callerID, const char *logID, int oldCfgSession, int *newSession)
{ *newSession = ++s_session; s_callback = 0; s_cdmd = 0; return 0; }
int VSQuit(int vsc) { return vsc == s_session ? 0 : -90; }
int VSSetAdvFileInfoCallBackFunc(int vsc, AFI_CALLBACK pfn) { if (vsc != s_session) return -90; s_callback = pfn; return 0; }
int VSAddProcessExtName(int vsc, const char *ext) { return vsc == s_session ? 0 : -90; }
int VSSetExtractArchiveFlag(int vsc, int enabled) { return vsc == s_session ? 0 : -90; }
int VSSetConfig(int vsc, uint32_t cfgID, uint32_t newValue, int *oldValue)
{
    if (vsc != s_session) return -90;
    *oldValue = 0;
    if (cfgID == VSCFG_AFI_EVENT_ENABLE && newValue == AFI_CDMD_V1_ID) s_cdmd = 1;
    return 0;
}
int VSVirusScanFile(int vsc, const char *file, void *para)
{
    if (vsc != s_session) return -90;
    VSAFI_CDMD_V1 block = { { AFI_CDMD_V1_ID, 1, 0, sizeof(VSAFI_CDMD_V1), 0 }, 0, { 0 } };
    if (sha1_file(file, block.sha1) != 0) return -94;
    if (s_cdmd && s_callback) s_callback(vsc, &block, para);
    return 0;
}
