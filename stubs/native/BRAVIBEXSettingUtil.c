/* Stand-in for the native BRAVIBEXSettingUtil.dll that 072's installer engine loads through Win32Wrapper
   (bin/libBRAVIBEXSettingUtil.so). What these compute (the BRAVIBEX component's cipher, its message-routing
   host addresses and IDs, its product registration) can't be had here: each answers failed (DM_Encrypt 0,
   the others 1), so the callers take their own failure path. */
int BRAVIBEXSetting_DM_Encrypt(char *hash) { (void)hash; return 0; }
int BRAVIBEXSetting_MR_addAddrToHost(const char *addr, int port, char *host) { (void)addr; (void)port; (void)host; return 1; }
int BRAVIBEXSetting_MR_composeHostID(const char *upper, const char *proxy, const char *host, char *id) { (void)upper; (void)proxy; (void)host; (void)id; return 1; }
int BRAVIBEXSetting_BRAVIBEX_CfgRegister(const char *productId) { (void)productId; return 1; }
