/* Stands in for TmPrApi.dll, the product-registration (licence) API behind TmPRWrapper (016).
   A licence stand-in: every call refuses with PR_ERROR (0xE0010000) and fills nothing. */
#define PR_REFUSED ((int)0xE0010000)

int PR_generateServerContent(void *sc, void *content) { return PR_REFUSED; }
int PR_EncodeUniqueDeviceID(void *udi, int len, char *readable) { return PR_REFUSED; }
int PR_decomposeActivationCode(const char *ac, void *raw) { return PR_REFUSED; }
int PR_getLicenseInfo(void *lf, void *li) { return PR_REFUSED; }
int PR_getLicenseStatus(void *lf, int *state) { return PR_REFUSED; }
int PR_composeAcDash(const char *ac, char *dashAc) { return PR_REFUSED; }
int PR_removeAcDash(const char *dashAc, char *ac) { return PR_REFUSED; }
int PR_getNumberOfDaysBeforeExpired(void *lf, int *days) { return PR_REFUSED; }
int PR_activation(const char *ac, void *pip, void *lf, int *state) { return PR_REFUSED; }
int PR_initializeLicenseProfile(void *lf) { return PR_REFUSED; }
int PR_onlineUpdateLicense(void *net, void *pip, void *lf, int *state) { return PR_REFUSED; }
int PR_setProperty(unsigned int id, const char *content) { return PR_REFUSED; }
