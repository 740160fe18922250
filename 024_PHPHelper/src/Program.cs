/*
 * Command-line entry point that sets date.timezone in php.ini from the machine's current time
 * zone. Main parses the arguments, then converts the Windows standard name and the current region
 * to an Olson id through OlsonTimeZone. If that lookup finds nothing, it retries using the
 * registry key name. It then takes the php.ini path from -phpini or from CommonRegistry and writes
 * the setting with IniFile. Any exception is printed rather than rethrown.
 */
using System;
using System.Xml.Schema;
using Microsoft.Win32;
using System.Globalization;

namespace PHPHelper{
    partial class Program{
		private static void PrintHelp()
		{
			//for Command Display
			Console.WriteLine("Set PHP timezone in php.ini: -settz -s [Unicode CLDR Windows Zones]");
			Console.WriteLine("Set PHP timezone in php.ini: -settz -s [Unicode CLDR Windows Zones] -phpini \"C:\\PHP\\php.ini\"");
			Console.WriteLine("Ex: PHPHelper.exe -settz -s windowsZones.xml\n");
		}
		static void Main(string[] args) {
			try {
				// Only 3 or 5 tokens are accepted, e.g. -settz -s file, or that plus -phpini path;
				// the flags may come in any order.
				if (args.Length != 3 && args.Length != 5)
				{
					//for Command Display
					PrintHelp();
					
					return;
				}

				String strWindowsZonesXml = String.Empty;
				String strPHPIniPathTmp = String.Empty;

				for (int index = 0; index < args.Length; index++)
				{
					switch (args[index])
					{
						case "-settz":
							continue;
						case "-s":
							// The option consumes the following token as its value.
							strWindowsZonesXml = args[++index];

							continue;
						case "-phpini":
							strPHPIniPathTmp = args[++index];

							continue;
						default:
							//for Command Display
							PrintHelp();

							return;
					}
				}

				Console.WriteLine("Standard Time = {0}", TimeZone.CurrentTimeZone.StandardName);
				Console.WriteLine("Region Code = {0}", RegionInfo.CurrentRegion.TwoLetterISORegionName);

				OlsonTimeZone olsonTimeZone = new OlsonTimeZone(strWindowsZonesXml);
				String strOlsonTimeZone = olsonTimeZone.GetOlsonTimeZone(TimeZone.CurrentTimeZone.StandardName,
											RegionInfo.CurrentRegion.TwoLetterISORegionName);

				if (String.IsNullOrEmpty(strOlsonTimeZone))    //may include chinese characters
				{
					// The standard name can be localized and then fail to match the mapping. So
					// each Time Zones subkey is checked for a Std value equal to it, and that
					// subkey's name is used for a second lookup.
					using (RegistryKey timeZones = Registry.LocalMachine.OpenSubKey(
						@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones"))
					{
						foreach (String mlSubKeyName in timeZones.GetSubKeyNames())
						{

							String strMultilingualStandard = (String)Registry.GetValue(
											String.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones\{0}", 
											mlSubKeyName), "Std", String.Empty);

							if (strMultilingualStandard == TimeZone.CurrentTimeZone.StandardName)
							{
								strOlsonTimeZone = olsonTimeZone.GetOlsonTimeZone(mlSubKeyName, 
													RegionInfo.CurrentRegion.TwoLetterISORegionName);
								break;
							}
						}
					}
				}

                Console.WriteLine("Olson time zone = {0}", strOlsonTimeZone);

				String strPHPIniPath = String.Empty;

				if (strPHPIniPathTmp.Equals(String.Empty))
				{
                    //Get php.ini path from registry
                    CommonRegistry interpreterCommRegis = new CommonRegistry();

					strPHPIniPath = interpreterCommRegis.GetPHPInstallPath();
				}
				else
				{
					strPHPIniPath = strPHPIniPathTmp;
				}

				Console.WriteLine("PHP ini path = {0}", strPHPIniPath);
                
                //Set date.timezone in php.ini
                IniFile iniFile = new IniFile(strPHPIniPath);
                // An empty zone id is written as-is when neither lookup found one.
                iniFile.WriteIniValue("Date", "date.timezone", strOlsonTimeZone);
            } 
			catch (Exception ex) {
				Console.WriteLine("Exception occurs! {0}",ex);
			}
		}
	}
}
