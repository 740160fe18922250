/*
 * Runs an external diagnostic tool in the background and reports its progress through a numeric
 * command interface. handleMessage routes each command to CreateJob, CreateStopSignal or
 * QueryProgress. CreateJob starts DoJob on one static worker thread. DoJob writes the tool's INI
 * settings, launches the tool, waits for it to exit, and uploads its zip output to the "CDT" blob
 * container. checkCDTStatus works out the state from three things: whether the process is running,
 * which signal files exist, and what is in the output folder and blob container.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.AzureUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET
{
	/// <summary>
	/// Result codes returned as integers by handleMessage; with default numbering Success is 0,
	/// Failed 1, InvalidParams 2 and JobNotExist 3.
	/// </summary>
	internal enum eStatus
	{
		Success,
		Failed,
		InvalidParams,
		JobNotExist
	}
	/// <summary>
	/// Tool states reported by checkCDTStatus and sent as integers in the progress JSON: UnKnow is
	/// -1, then None 0 through Done 5.
	/// </summary>
	internal enum eCDTSatus
	{
		UnKnow=-1,
		None,
		Ini,
		CanStart,
		UserStop,
		WaitingUpload,
		Done
	}
	/// <summary>
	/// Command IDs accepted by handleMessage; their numbers must match the cmdID values that
	/// callers send.
	/// </summary>
	internal enum eCDTAction
	{
		UnKnow = 0,
		Start = 1001,
		QueryProgress= 1002,
		Stop= 1003
	}

	public class CmdHandler_CDT
	{
		private static readonly ILog m_logger = log4net.LogManager.GetLogger(typeof(CmdHandler_CDT));
		private static readonly string m_Mod = "[cmdCDT]";
		/// <summary>
		/// Paths, output folder, debug time and worker thread are static, so every instance shares
		/// them, and each constructor call overwrites the paths.
		/// </summary>
		private bool bCancel;
		private string m_strJobID;
		private static int m_iDebugTime;
		private static string m_strUserGuid;
		private static string m_strCDTexe;
		private static string m_strCDTStartSignal;
		private static string m_strCDTStopSignal;
		private static string m_strCDTini;
		private static string m_strCDTOutputPath;
		private static object m_Lock = new object();
		private static Thread _doCDTJob = null;
		/// <summary>
		/// Builds the executable, INI and signal-file paths from the install path stored under
		/// "m_strTMS_InstallPath" in the system configuration.
		/// </summary>
		public CmdHandler_CDT()
		{
			SystemConfigurationXmlWrapper wrapper = new SystemConfigurationXmlWrapper();
			wrapper.LoadFromFile(@"");
			string strTMSinstallPath = wrapper.GetValueByParameterName("m_strTMS_InstallPath");
			m_strCDTexe = Path.Combine(strTMSinstallPath, @"CDT\CaseDiagnosticTool.exe");
			m_strCDTini = Path.Combine(strTMSinstallPath, @"CDT\CaseDiagnosticTool.ini");
			m_strCDTStartSignal= Path.Combine(strTMSinstallPath, @"CDT\start.txt");
			m_strCDTStopSignal= Path.Combine(strTMSinstallPath, @"CDT\end.txt");
		}
		/// <summary>
		/// Returns false without starting anything if a previous worker thread is still alive or if
		/// the executable or INI file is missing. Otherwise it records the job and returns true as
		/// soon as the thread starts.
		/// </summary>
		public bool CreateJob(string parameters, string userGuid)
		{
			// This alive check runs before the lock is taken, so two concurrent calls can both
			// pass it.
			if (_doCDTJob != null && _doCDTJob.IsAlive)
			{
				m_logger.ErrorFormat("{0}: The CDT is progressing , please waiting for exsit or stop it first",m_Mod);
				return false;
			}
			lock (m_Lock)
			{
				if (File.Exists(m_strCDTini) && File.Exists(m_strCDTexe))
				{
					IniFile iniFile = new IniFile(m_strCDTini);
					// The output folder is read only here. Until a job has been created,
					// m_strCDTOutputPath stays null and checkCDTStatus treats the folder as
					// absent.
					m_strCDTOutputPath = iniFile.IniReadValue("Setting", "SilentFolder");
					m_logger.WarnFormat("{0}: File.Exists {1}",m_Mod, m_strCDTOutputPath);
					try
					{
						m_logger.DebugFormat("{0}: >>>> Enter {1}.{2}" , m_Mod ,this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						m_strJobID = Guid.NewGuid().ToString();
						// Text that does not parse, such as "abc", gives a debug time of 0. DoJob
						// then does not launch the tool.
						if (!int.TryParse(parameters, out m_iDebugTime))
						{
							m_iDebugTime = 0;
						}

						m_strUserGuid = userGuid;
						//launch job
						_doCDTJob = new Thread(DoJob);
						_doCDTJob.Start();

						m_logger.DebugFormat("{0}: <<<< Leave {1}.{2}, JobID={3}" , m_Mod , this.GetType().Name, MethodBase.GetCurrentMethod().Name, m_strJobID);
						return true;
					}
					catch (Exception ex)
					{
						m_logger.ErrorFormat("{0}:  CreateJob exception ,ex :{1}" , m_Mod , ex.ToString());
						return false;
					}
				}
				else
				{
					m_logger.ErrorFormat("{0}: File missing please check {1} and {2}" , m_Mod , m_strCDTexe, m_strCDTini);
					return false;
				}
			}
		}
		/// <summary>
		/// Runs on the worker thread and does nothing if a CaseDiagnosticTool process already
		/// exists. Any exception is logged and ends the job.
		/// </summary>
		public void DoJob()
		{
			try
			{
				m_logger.WarnFormat("{0}: Do Job {1}" , m_Mod , m_strCDTOutputPath);
				if (Process.GetProcessesByName("CaseDiagnosticTool").Length == 0)
				{
			
					m_logger.WarnFormat("{0}: Do Job m_iDebugTime :{1}" , m_Mod , m_iDebugTime);
					// The INI settings are rewritten before every launch, and the tool is started
					// only when a positive debug time was supplied.
					if (m_iDebugTime > 0)
					{
						IniFile iniFile = new IniFile(m_strCDTini);
						iniFile.IniWriteValue("Setting", "SilentDebugTime", m_iDebugTime.ToString());
						iniFile.IniWriteValue("Setting", "CDT_DebugLevel", "4");
						iniFile.IniWriteValue("Setting", "RunDebugMode", "1");
						iniFile.IniWriteValue("Setting", "SilentMode", "1");
						iniFile.IniWriteValue("Setting", "SilentDebugState", "1");
						iniFile.IniWriteValue("Setting", "SilentMode_ExitWithoutQuery", "1");
						iniFile.IniWriteValue("ExInterface", "DebugLevel", "9");
						iniFile.IniWriteValue("ExInterface", "ExInterface1", "ApexCentral_2019");
						// Passing null as the value makes WritePrivateProfileString delete that
						// key from the section.
						iniFile.IniWriteValue("ExInterface", "ExInterface2", null);
						iniFile.IniWriteValue("EventList", "ExInterface1", "1,2,3,4,5,6,7,8,9,10,11");
						iniFile.IniWriteValue("EventList", "ExInterface2", null);

						Process.Start(m_strCDTexe);
						m_logger.WarnFormat("{0}: after Sleep checkCDTStatus(1)",checkCDTStatus());
						// Polls every 30 seconds with no timeout while the tool is running; once
						// it exits, polling ends whether or not a zip was left.
						eCDTSatus cdtStatus = checkCDTStatus();
						while (cdtStatus == eCDTSatus.Ini || cdtStatus == eCDTSatus.CanStart || cdtStatus == eCDTSatus.UserStop)
						{
							Thread.Sleep(30000);
							cdtStatus = checkCDTStatus();
						}
						// Only the first zip found is considered. If the output folder does not
						// exist, GetFiles throws and the catch below logs it.
						string[] files = Directory.GetFiles(m_strCDTOutputPath, "*.zip");
						m_logger.WarnFormat("{0}: files.Length :{1}" , m_Mod , files.Length);
						if (files.Length > 0)
						{
							var fi = new FileInfo(files[0]);
							if (fi.Name.StartsWith(@"CDT"))
							{
								var blob = new StorageBlob();
								List<Uri> uriList = null;
								try
								{
									uriList = blob.ListBlob("CDT");
								}
								catch (Exception)
								{
									uriList = new List<Uri>();
								}
								// The container is emptied first, so it holds only the latest
								// upload and QueryProgress's first URL points to it.
								if (uriList.Count > 0)
									blob.DeleteAllBlob("CDT");
								blob.UploadFile("CDT", fi.Name, files[0]);

							}
							m_logger.WarnFormat("{0}: file.Name.StartsWith(CDT) :{1}" , m_Mod , fi.Name.StartsWith(@"CDT"));
							// The whole output folder is deleted whenever a zip was present, even
							// when the file name did not start with "CDT" and nothing was
							// uploaded.
							Directory.Delete(m_strCDTOutputPath, true);
						}
					}

				}
				else
				{
					m_logger.WarnFormat("{0}: The CDT is progressing , please waiting for exsit or stop it first" , m_Mod);
				}
			}
			catch (Exception ex)
			{
				m_logger.ErrorFormat("{0}:  DoJob exception ,ex :{1}" , m_Mod , ex.ToString());
			}
		}
		/// <summary>
		/// Returns JSON holding the integer status and the first blob URL in the "CDT" container,
		/// or an empty downloadurl when the container is empty or cannot be listed.
		/// </summary>
		public string QueryProgress()
		{
			Newtonsoft.Json.Linq.JObject report = new Newtonsoft.Json.Linq.JObject();
			report.Add("status", (int)this.checkCDTStatus());
			var lst = GetBlobFileList();
			if (lst.Count > 0)
			{
				report.Add("downloadurl", (lst[0]));
			}
			else
			{
				report.Add("downloadurl", "");
			}
			return Newtonsoft.Json.JsonConvert.SerializeObject(report);
		}

		/// <summary>
		/// Returns UnKnow when the executable is missing. If the process is gone, a zip in the
		/// output folder gives WaitingUpload; otherwise an empty blob container gives None and a
		/// non-empty one gives Done. If the process is running, the stop file is checked before the
		/// start file, so UserStop wins when both exist; with neither file present the state is
		/// Ini.
		/// </summary>
		private eCDTSatus checkCDTStatus()
		{
			eCDTSatus cdtSatus = eCDTSatus.UnKnow;
			if (File.Exists(m_strCDTexe))
			{
				var lst = GetBlobFileList();
				Process[] pList = Process.GetProcessesByName("CaseDiagnosticTool");
				if (pList.Length == 0)
				{
					if (Directory.Exists(m_strCDTOutputPath))
					{
						if (Directory.GetFiles(m_strCDTOutputPath, "*.zip").Length > 0)
						{
							cdtSatus = eCDTSatus.WaitingUpload;
						}
						else
						{
							if (lst.Count == 0)
							{
								cdtSatus = eCDTSatus.None;
							}
							else
							{
								cdtSatus = eCDTSatus.Done;
							}
						}
					}
					else
					{
						if (lst.Count == 0)
						{
							cdtSatus = eCDTSatus.None;
						}
						else
						{
							cdtSatus = eCDTSatus.Done;
						}
					}
				}
				else
				{
					if (pList.Length > 0)
					{
						if (File.Exists(m_strCDTStopSignal))
						{
							cdtSatus = eCDTSatus.UserStop;
						}
						else if (File.Exists(m_strCDTStartSignal))
						{
							cdtSatus  = eCDTSatus.CanStart;
						}
						else
						{
							cdtSatus = eCDTSatus.Ini;
						}
					}
				}
			}
			
			return cdtSatus;
		}
		/// <summary>
		/// Swallows listing failures and never returns null, so callers can read Count directly.
		/// </summary>
		private List<Uri> GetBlobFileList()
		{
			List<Uri> uriList = null;
			try
			{
				var blob = new StorageBlob();
				uriList = blob.ListBlob("CDT");
			}
			catch (Exception e)
			{
				m_logger.WarnFormat("{0}:  GetBlobFileList exception ,ex :{1}", m_Mod, e.ToString());
			}
			if(uriList!=null)
			{
				return uriList;
			}
			else
			{
				return new List<Uri>();
			}
			
		}
		/// <summary>
		/// Creates the stop file only while the tool is running in the CanStart state and no stop
		/// file exists yet. The using block closes the new file's handle right away.
		/// </summary>
		private void CreateStopSignal()
		{
			if(checkCDTStatus() == eCDTSatus.CanStart && File.Exists(m_strCDTStartSignal) && (!File.Exists(m_strCDTStopSignal)))
			{
				using (File.Create(m_strCDTStopSignal))
				{
					m_logger.WarnFormat("{0}: CreateStopSignal ", m_Mod);
				}
			}
		}



		/// <summary>
		/// Start success clears strResponse; a Start failure leaves it unchanged and returns
		/// Failed. Stop reports Success even when no stop file was created. An unknown cmdID
		/// returns InvalidParams, and an exception returns Failed.
		/// </summary>
		public int handleMessage(Int32 cmdID, string strParam, string strParam2, ref string strResponse)
		{
			eStatus status = eStatus.Failed;
			try
			{
				switch (cmdID)
				{
					// CDT
					case (int)eCDTAction.Start:
						if (CreateJob(strParam, strParam2))
						{
							status = eStatus.Success;
							strResponse = string.Empty;
						}
						break;
					case (int)eCDTAction.Stop:
						CreateStopSignal();
						status = eStatus.Success;

						break;
					case (int)eCDTAction.QueryProgress:
						strResponse = QueryProgress();
						status = eStatus.Success;
						break;
					default:
						status = eStatus.InvalidParams;
						break;
				}

			}
			catch (Exception ex)
			{
				m_logger.ErrorFormat("{0}:  handleMessage exception ,ex :{1}" , m_Mod , ex.ToString());
			}

			return (int)status;
		}
	}


	public class IniFile
	{
		public string path;

		[DllImport("kernel32")]//kernel32包含c函数WritePrivateProfileString，WritePrivateProfileString用于向ini文件写入数据，在使用前需要声明
		private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

		[DllImport("kernel32")]//kernel32包含c函数GetPrivateProfileString，GetPrivateProfileString用于读取ini文件数据，在使用前需要声明
		private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

		/// <summary>
		/// INI文件的路径
		/// </summary>
		/// <param name="INIPath"></param>
		public IniFile(string INIPath)
		{
			path = INIPath;
		}

		/// <summary>
		/// 写入值
		/// </summary>
		/// <param name="Section">节点名称，如[TypeName]</param>
		/// <param name="Key">键</param>
		/// <param name="Value">值</param>
		public void IniWriteValue(string Section, string Key, string Value)
		{
			WritePrivateProfileString(Section, Key, Value, this.path);
		}

		/// <summary>
		/// 读取值 
		/// </summary>
		/// <param name="Section">节点名称</param>
		/// <param name="Key">键</param>
		/// <returns>读取的值</returns>
		public string IniReadValue(string Section, string Key)
		{
			// Values longer than the 255-character buffer come back truncated. A missing key
			// returns the empty default.
			StringBuilder temp = new StringBuilder(255);
			GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
			return temp.ToString();
		}
	}
}
