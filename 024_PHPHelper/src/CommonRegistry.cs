/*
 * Finds php.ini by reading the PHP install directory from HKEY_LOCAL_MACHINE and appending the
 * file name. The subkey it reads depends on getOSArchitecture, which classifies the machine's
 * PROCESSOR_ARCHITECTURE variable as x86 or x64.
 */
using System;
using Microsoft.Win32;

namespace PHPHelper {
	partial class Program {
        public class CommonRegistry
        {
            string PHP_Key = "SOFTWARE\\AlmeZo\\PHP";
            string PHP_Key64 = "SOFTWARE\\Wow6432Node\\PHP";
            string PHP_InstallPath = "InstallDir";
            string ENV_ProcessorArcitecture = "PROCESSOR_ARCHITECTURE";
            string X86_StringPattern = "x86";

            RegistryKey hklm = Registry.LocalMachine;

            public String GetPHPInstallPath()
            {
                // x86 machines read PHP_Key; every other architecture reads the Wow6432Node key.
                String keyPath = (getOSArchitecture() == ProcessorArchitecture.x86) ? PHP_Key : PHP_Key64;

                RegistryKey PHP_InstallPathKey = hklm.OpenSubKey(keyPath);

                // The key itself must exist, since the fallback path applies only when InstallDir
                // is missing. InstallDir needs a trailing backslash, e.g. C:\PHP\ gives
                // C:\PHP\php.ini.
                return PHP_InstallPathKey.GetValue(PHP_InstallPath, 
                        @"C:\Program Files (x86)\PHP\").ToString() + "php.ini";
            }

            private enum ProcessorArchitecture
            {
                x86, x64
            }

            private ProcessorArchitecture getOSArchitecture()
            {
                String processorArchitecture = Environment.GetEnvironmentVariable(ENV_ProcessorArcitecture, EnvironmentVariableTarget.Machine);

                // Case-insensitive compare of the first three characters, so AMD64 yields x64,
                // while x86 or an unset variable yields x86.
                if (!String.IsNullOrEmpty(processorArchitecture) && String.Compare(processorArchitecture, 0, X86_StringPattern, 0, 3, true) != 0)
                {
                    return ProcessorArchitecture.x64;
                }

                return ProcessorArchitecture.x86;
            }
        }
    }
}
