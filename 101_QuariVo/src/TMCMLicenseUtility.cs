/*
 * Deploys an activation (AC) key through the license wrapper and reports success as a bool. It
 * first reads the keys already applied. If the given key matches one of them, it renews the
 * license online; otherwise it activates the key against the previous key in the same product
 * slot. Renewal and activation both read version and build strings from the registry, and they
 * turn any exception into PrErrorFail. After some successful outcomes, the current settings are
 * pushed to the DDCloud service, but a failed push never changes the result.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Data.SqlClient;
using System.Data;
using log4net;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Net;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule;
using Microsoft.Win32;

using ALMEZO.PR.SERVER;
using PR_ERROR = ALMEZO.PR.SERVER.TmPRWrapper.PR_ERROR;

namespace QuariVo
{
	public class TMCMLicenseUtility
	{
		/// <summary>
		/// One static logger is shared by every method of this class, for both trace and error
		/// output.
		/// </summary>
		static private log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(TMCMLicenseUtility));

		private const PR_ERROR PrSuccess = 0;
		private const PR_ERROR PrErrorFail = unchecked((PR_ERROR)(-536805376));
		private const PR_ERROR PrErrorCanActivateOldSerialNumber = unchecked((PR_ERROR)(-536805327));
		private const PR_ERROR PrErrorAlreadyAppliedTrialLicense = (PR_ERROR)1610678305;

		/// <summary>
		/// Returns true only when both strings end up non-empty. When the registry key is missing,
		/// the ref values are left as the caller passed them, so callers that pass string.Empty get
		/// false.
		/// </summary>
		private static bool GetFullVersionInfo( ref string strVersion, ref string strBuildNum )
		{
			m_log.DebugFormat("GetFullVersionInfo: GetFullVersionInfo() >>>" );
			
			bool bRtn = true;

			try
			{
				// The 32-bit view is read explicitly, so the same key is found whether or not the
				// process runs as 64-bit.
				RegistryKey rootKey = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
				
				RegistryKey tmcfKey = rootKey.OpenSubKey(@"SOFTWARE\AlmeZo\TVCS", false);
				if (tmcfKey != null)
				{
					// The defaults apply only when the key exists but the value is absent. A
					// non-string value throws on the cast, which the catch below turns into false.
					strVersion = (string)tmcfKey.GetValue("Version", "7.0");
					strBuildNum = (string)tmcfKey.GetValue("BuildVersion", "1000");
				}

				m_log.DebugFormat( "GetFullVersionInfo: strVersion={0}, strBuildNum={1}", strVersion, strBuildNum );

				if( (string.IsNullOrEmpty( strVersion )) || (string.IsNullOrEmpty( strBuildNum )) )
				{
					bRtn = false;
				}
				else
				{
					bRtn = true;
				}
			}
			catch( Exception ex )
			{
				m_log.ErrorFormat( "GetFullVersionInfo: Exception={0}", ex.ToString() );
				bRtn = false;
			}

			m_log.DebugFormat( "GetFullVersionInfo: GetFullVersionInfo() <<<" );

			return bRtn;
		}

		/// <summary>
		/// Returns a PR_ERROR code as an int, where 0 means success. Identical old and new keys are
		/// rejected with PrErrorCanActivateOldSerialNumber before the wrapper is touched. This
		/// comparison is case-sensitive.
		/// </summary>
		private static int ActivateTMCMAC( string strOldAC, string strNewAC )
		{
			int iRtn = 0;

			try
			{
				if( strOldAC == strNewAC )
				{
					m_log.ErrorFormat( "ActivateTMCMAC: The new AC key is identical to the Old one." );
					iRtn = (int)PrErrorCanActivateOldSerialNumber;
					return iRtn;
				}

				AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule.TM_PR_Wrapper prWrapper = new AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule.TM_PR_Wrapper();
				// The wrapper's root folder is set before any wrapper call, as in every method
				// here.
				prWrapper.m_strCMRootFolder = CommonUtility.GetTMCMInstallPath();

                string strVersion = string.Empty;
				string strBuildNum = string.Empty;
                if( !GetFullVersionInfo( ref strVersion, ref strBuildNum ) )
                {
                    throw new Exception( "Fail to get version info from registry key" );
                }

				// Non-zero wrapper codes are returned unchanged so the caller can log them.
				iRtn = prWrapper.ActivateProduct( strNewAC, strVersion, strBuildNum, true );
				if( iRtn == 0 )
				{
					m_log.InfoFormat( "ActivateTMCMAC: Activate success" );
				}
			}
			catch( Exception ex )
			{
				m_log.ErrorFormat( "ActivateTMCMAC: Exception={0}", ex.ToString() );
				// Every exception, including the missing-version throw above, collapses to
				// PrErrorFail.
				iRtn = (int)PrErrorFail;
			}

			return iRtn;
		}

		/// <summary>
		/// Renews the license for the given product code online. Wrapper codes pass through
		/// unchanged, and exceptions become PrErrorFail.
		/// </summary>
		private static int RenewTMCMAC( string strProductCode )
		{
			int iRtn = 0;

			try
			{
				AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule.TM_PR_Wrapper prWrapper = new AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule.TM_PR_Wrapper();
				prWrapper.m_strCMRootFolder = CommonUtility.GetTMCMInstallPath();
				
				string strVersion = string.Empty;
				string strBuildNum = string.Empty;
                if( !GetFullVersionInfo( ref strVersion, ref strBuildNum ) )
                {
                    throw new Exception( "Fail to get version info from registry key" );
                }
				
				iRtn = prWrapper.PROnlineUpdateLicense( strProductCode, strVersion, strBuildNum );
			}
			catch( Exception ex )
			{
				m_log.ErrorFormat( "RenewTMCMAC: Exception={0}", ex.ToString() );
				iRtn = (int)PrErrorFail;
			}

			return iRtn;
		}

		public static bool DeployTMCMACKey( string strAC )
		{
			m_log.DebugFormat( "DeployTMCMACKey: DeployTMCMACKey() >>>" );
			bool bRtn = false;
			bool bSendApi = false;
			bool bIsCloudSingleProduct = true;

			try
			{
				PRInfoSet setInfo = new PRInfoSet();
				AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule.TM_PR_Wrapper prWrapper = new AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule.TM_PR_Wrapper();
				
				string strProductCode = "TM";
				// AC codes the wrapper recognizes as DDCloud codes use product code "AD"; all
				// others use "TM". Only "TM" counts as a single cloud product.
				if (prWrapper.isDDCloudAcCode(strAC))
				{
					bIsCloudSingleProduct = false;
					strProductCode = "AD";
				}
				

				prWrapper.m_strCMRootFolder = CommonUtility.GetTMCMInstallPath();
				// Fills setInfo with the currently applied keys, which decides between the renew
				// path and the activate path below.
				prWrapper.GetTMCMACInfo( ref setInfo );

				// Matching is case-insensitive. For example, a stored "abc-1" and an input "ABC-1"
				// take the renew path. The DDCloud key only counts when it is activated.
				if( (setInfo.m_ACKey.ToUpper() == strAC.ToUpper()) || (setInfo.DDCloud.IsActivated && setInfo.DDCloud.ACKey.ToUpper() == strAC.ToUpper()) )
				{
					m_log.DebugFormat( "DeployTMCMACKey: The AC key has already been deployed. Try to renew the license information." );
					PR_ERROR enRtn = (PR_ERROR)RenewTMCMAC(strProductCode);
					switch( enRtn )
					{
						case PrSuccess:
						// An already-applied trial license is treated as success. It does not set
						// bSendApi, so no DDCloud update follows.
						case PrErrorAlreadyAppliedTrialLicense:
							if( enRtn == PrErrorAlreadyAppliedTrialLicense )
							{
								m_log.DebugFormat( "DeployTMCMACKey: Re-deploy trial AC key, ignore the '{0}' error cdoe.", enRtn.ToString() );
							}
							else
							{
								m_log.DebugFormat( "DeployTMCMACKey: The AC key has been renewed sucessfully." );
								// On renewal, only the "AD" product triggers the DDCloud update.
								if ("AD" == strProductCode)
								{
									bSendApi = true;
								}
							}
							bRtn = true;
							break;
						default:
							m_log.ErrorFormat( "DeployTMCMACKey: Fail to renew the AC key. Error Code = {0}({1})", (int)enRtn, enRtn.ToString() );
							bRtn = false;
							break;
					}
				}
				else
				{
					// Deploy AC key, activate AD AC or TM AC depending on productCode
					PR_ERROR enRtn = PrErrorFail;
					if (strProductCode == "AD")
					{
						// The old key comes from the slot matching the product code. A null key
						// becomes empty, so the identical-key check fails only when strAC is also
						// empty.
						enRtn = (PR_ERROR)ActivateTMCMAC(string.IsNullOrEmpty(setInfo.DDCloud.ACKey) ? string.Empty : setInfo.DDCloud.ACKey, strAC);
					}
					else
					{
						enRtn = (PR_ERROR)ActivateTMCMAC(string.IsNullOrEmpty(setInfo.m_ACKey) ? string.Empty : setInfo.m_ACKey, strAC);
					}
					if (enRtn != PrSuccess)
					{
						m_log.ErrorFormat( "DeployTMCMACKey: Fail to deploy the AC key to TMCM. Error Code = {0}({1})", (int)enRtn, enRtn.ToString() );
						bRtn = false;
					}
					else
					{
						m_log.DebugFormat( "DeployTMCMACKey: The AC key has been deployed sucessfully." );
						bRtn = true;
						// Of the codes chosen above, only "TM" sets bSendApi after activation. An
						// "AD" activation does not send.
						if (strProductCode == "TM" || strProductCode == "OS")
						{
							bSendApi = true;
						}
					}
				}

				// Call Send API
				if( bSendApi )
				{			
					try
					{
						AlmeZo.CALLEDOR.Utilities.DDCloud.DDCloudSettings ddSettings = (new AlmeZo.CALLEDOR.Utilities.DDCloud.DDCloudSettingsManager( AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.Config.ConnectionString )).GetSettings();

						// The update is sent only when a DDCloud AC is stored in the settings.
						if( false == string.IsNullOrEmpty(ddSettings.DDCloudAC) )
						{
							ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
							AlmeZo.CALLEDOR.Utilities.DDCloud.DDCloudService ddCloudService = new AlmeZo.CALLEDOR.Utilities.DDCloud.DDCloudService( AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.Config.ConnectionString );

							if (bIsCloudSingleProduct)
							{
								// For "TM", the new key is written into the settings before
								// sending. For "AD", TMCMAC is left as it was.
								ddSettings.TMCMAC = strAC;
							}
						
							// Invoke  API
							if( false == ddCloudService.UpdateToDDCloudServer( ddSettings ) )
							{
								m_log.WarnFormat( "DeployTMCMACKey: Fail to send DDCloud update API." );
								// fall through
							}
						}
						else
						{
							m_log.InfoFormat( "DeployTMCMACKey: The DDCloud service is not registered, skip sending DDCloud update API." );
						}
					}
					catch( Exception ex )
					{
						// This inner catch keeps a failed send from reaching the outer catch, so
						// bRtn keeps the deploy result.
						m_log.WarnFormat( "DeployTMCMACKey: Fail to send DDCloud update API. Exception={0}", ex.ToString() );
						// fall through
					}
				}
			}
			catch( Exception ex )
			{
				// Reached on wrapper failures or on a null key, where ToUpper throws. The result
				// is then false.
				m_log.ErrorFormat( "DeployTMCMACKey: Exception={0}", ex.ToString() );
				bRtn = false;
			}

			m_log.DebugFormat( "DeployTMCMACKey: DeployTMCMACKey() <<<" );

			return bRtn;
		}
	}
}
