/* Stands in for tmufeng.dll, the URL-filtering engine behind TMUFEWrapper (017). A plain stand-in:
   init/alloc/free/uninit succeed, and TM_UF_normalizeURL hands the raw URL back unchanged as the
   "normalized" URL. */
#include <string.h>

typedef struct {
    char cszHost[256]; unsigned int uiHostLen;
    char cszPort[5]; unsigned int uiPortLen;
    char cszPath[2309]; unsigned int uiPathLen;
    char cszQueryString[2309]; unsigned int uiQueryStringLen;
} TM_UF_URL_INFO;

typedef struct {
    char szURL[2309];
    unsigned int ui32URLLen;
    TM_UF_URL_INFO URLInfo;
} TM_UF_NORMALIZED_URL_INFO2;

int TM_UF_initEngEx(const char *license, const char *vendor, void *reserved) { return 0; }
int TM_UF_allocEnv(void) { return 0; }
int TM_UF_freeEnv(void) { return 0; }
int TM_UF_uninitEngEx(void) { return 0; }

int TM_UF_normalizeURL(int reqType, const unsigned char *req, int reqLen, int opt, TM_UF_NORMALIZED_URL_INFO2 *out)
{
    if (reqType != 0 || req == 0 || reqLen < 0 || reqLen >= (int)sizeof(out->szURL))
        return -1;
    memset(out, 0, sizeof(*out));
    memcpy(out->szURL, req, reqLen);
    out->ui32URLLen = (unsigned int)reqLen;
    return 0;
}
