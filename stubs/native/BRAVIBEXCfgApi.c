/* Stand-in for the native BRAVIBEXCfgApi.dll that BRAVIBEXInstaller.exe (071) calls through
   P/Invoke (mapped by <dllmap> in BRAVIBEXInstaller.exe.config). The real library compares the
   packed BRAVIBEX version/build with the installed one; this stand-in has no installed BRAVIBEX to
   look at, so it leaves both strings as they are and answers 0 (not the new version, so setup runs). */
int BRAVIBEX_CheckBRAVIBEXVersion(char **version, char **build)
{
    (void)version;
    (void)build;
    return 0;
}
