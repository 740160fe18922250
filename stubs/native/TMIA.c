/* Stands in for TMIA.dll, the C&C pattern engine (TMIAEngineWrapper loads it from ProductData\TMIA by
   LoadLibrary; the test or run copies libTMIA.so there as TMIA.dll). A plain stand-in: every set-up call
   succeeds (1), versions are 1.0.0, no pattern holds any key, so each lookup answers "record not found". */
#include <stdint.h>
#define TMIA_SUCCESS 1
#define TMIA_ERR_DB_REC_NOT_FOUND (-101)
static int handle;
int TMIA_enableLog(int enable) { return TMIA_SUCCESS; }
int TMIA_initLog(int enable, void *logFunc, void *logCheckFunc) { return TMIA_SUCCESS; }
int TMIA_createCnCDBOpenOptions(void **options) { *options = &handle; return TMIA_SUCCESS; }
int TMIA_createCnCDBImportOptions(void **options) { *options = &handle; return TMIA_SUCCESS; }
int TMIA_createCnCDBLookupOptions(void **options) { *options = &handle; return TMIA_SUCCESS; }
void TMIA_destroyCnCDBOpenOptions(void *options) { }
void TMIA_destroyCnCDBImportOptions(void *options) { }
void TMIA_destroyCnCDBLookupOptions(void *options) { }
int TMIA_setCnCDBImportOptionsNumOfVerToKeep(void *options, uint32_t keep) { return TMIA_SUCCESS; }
int TMIA_initialCnCDBPtn(void *options, const char *patternDir, const char *dbDir) { return TMIA_SUCCESS; }
int TMIA_openCnCDB(void **db, void *options, const char *dir) { *db = &handle; return TMIA_SUCCESS; }
void TMIA_closeCnCDB(void *db) { }
int TMIA_importCnCDB(void *db, void *options, const char *patternDir) { return TMIA_SUCCESS; }
int TMIA_lookupCnCDB(void *db, void *options, int32_t type, const char *key, uint32_t keyLen, char *value, uint32_t valueLen, uint32_t *returnLen)
{
    *returnLen = 0;
    return TMIA_ERR_DB_REC_NOT_FOUND;
}
int TMIA_getCnCDBPtnVersion(void *db, uint32_t *format, uint32_t *major, uint32_t *minor) { *format = *major = 1; *minor = 0; return TMIA_SUCCESS; }
int TMIA_getEngineVersion(uint32_t *major, uint32_t *minor, uint32_t *build) { *major = 1; *minor = *build = 0; return TMIA_SUCCESS; }
