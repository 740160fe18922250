/* Stand-in for the native BRAVIBEXSettingUtil.dll that 072's installer engine loads through Win32Wrapper
   (bin/libBRAVIBEXSettingUtil.so). DM_Encrypt encrypts a value in place with the BRAVIBEX component's own
   cipher, which can't be had here: it answers 0 (failed), so the callers take their own failure path. */
int BRAVIBEXSetting_DM_Encrypt(char *hash)
{
    (void)hash;
    return 0;
}
