using System;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace ProcessEventSender
{
	public enum ProcessEventType
	{
		NONE,
		FORCE_START,
		FORCE_STOP,
	}
	
	class ProcessEventSender
	{
		public class ProcessCommand
		{
			public static ushort SC_CMD_SCM_PROCESS_FORCESTART_REQUEST = 0x749;
			public static ushort SC_CMD_SCM_PROCESS_FORCESTART_REPLY = 0x74A;
			public static ushort SC_CMD_SCM_PROCESS_FORCESTOP_REQUEST = 0x74B;
			public static ushort SC_CMD_SCM_PROCESS_FORCESTOP_REPLY = 0x74C;
		}
		
		/// <summary>
		/// The order here must match ProcessEventType, because the constructor casts the matching
		/// index straight to the enum; "FORCE_STOP" at index 2 becomes FORCE_STOP.
		/// </summary>
		public string[] ProcessEventTypeString = {"NONE", "FORCE_START", "FORCE_STOP"};
				
		private ushort m_usReceiverPort;
		private ushort m_usTimeoutValue;
		private string m_ProcessName;
		// Event Type
		private ProcessEventType m_Command = ProcessEventType.NONE;

		/// <summary>
		/// A zero timeout or port selects the default, so a timeout of 0 becomes 10 and a port of 0
		/// becomes 20501. Event text that matches no entry exactly leaves m_Command at NONE, and
		/// Run then returns -3; the text "NONE" gives the same result.
		/// </summary>
		private ProcessEventSender (string strCommand, string strProcessName, ushort usTimeout, ushort usPort)
		{
			// Init
			m_usReceiverPort = (usPort > 0) ? usPort : (ushort)20501;
			m_usTimeoutValue = (usTimeout > 0) ? usTimeout : (ushort)10;
			m_ProcessName = strProcessName;
	
			// Check event
			for (int i = 0; i < ProcessEventTypeString.Length; i++)
			{
				if (strCommand.CompareTo(ProcessEventTypeString[i]) == 0)
				{
					m_Command = (ProcessEventType)i;
					return;
				}
			}
		}
		
		~ProcessEventSender()
		{
		}
		
		private int Run()
		{
			// nRet = 0, Success;
			// -1, connection timeout or no response
			// -2, incorrect ProcessName
			// -3, incorrect argument or count
			// -4, incorrect connection (IPC port)
			// -5, incorrect response, check log
			int nRet = 0;
			// Each event sets a request code and the reply code that the response must echo. Any
			// other event returns -3 before anything is sent.
			ushort Command = 0;
			ushort ReplyCommand = 0;
			
			using (AlmeZo.CALLEDOR.Utilities.IPC.StreamBuffer sb = new AlmeZo.CALLEDOR.Utilities.IPC.StreamBuffer())
			{
				sb.AddSalt (AlmeZo.CALLEDOR.Utilities.IPC.Helper.Secret);
				// Check command
				switch (m_Command)
				{
					case ProcessEventType.FORCE_START:
						Command = ProcessCommand.SC_CMD_SCM_PROCESS_FORCESTART_REQUEST;
						ReplyCommand = ProcessCommand.SC_CMD_SCM_PROCESS_FORCESTART_REPLY;
						break;
					case ProcessEventType.FORCE_STOP:
						Command = ProcessCommand.SC_CMD_SCM_PROCESS_FORCESTOP_REQUEST;
						ReplyCommand = ProcessCommand.SC_CMD_SCM_PROCESS_FORCESTOP_REPLY;
						break;
					default:
						nRet = -3;
						return nRet;
				}
				
				// The request body holds, in this order, the command code, the timeout and the
				// process name as an ANSI string.
				sb.AddUInt16 (Command);
				sb.AddUInt16 (m_usTimeoutValue);
				sb.AddAnsiStr (m_ProcessName);
				
				byte[] reply;
				
				// Send request and wait
				try
				{
					// Only a SocketException becomes -4 here; other SystemExceptions reach the
					// handler in Main and give -6.
					reply = (new AlmeZo.CALLEDOR.Utilities.IPC.IPCClient("127.0.0.1", m_usReceiverPort)).Send(sb);
				}
			    catch (SocketException)
				{
					nRet = -4;
					return nRet;
				}

				// In the reply, the first two bytes are the echoed reply code and the next two are
				// a signed result code. A mismatched reply code gives -5; otherwise the result
				// code becomes the return value.
				if (reply == null)
				{
					// Timeout, no response
					nRet = -1;
				}
				else
				{
					// Check command
					if (ReplyCommand != BitConverter.ToUInt16 (reply, 0))
					{
						nRet = -5;
						return nRet;
					}
					// Result code
					nRet = BitConverter.ToInt16 (reply, 2);
				}
			}
			
			return nRet;
		}

		private static int Main (string[] args)
		{
			int ReturnValue = 0;
			
			if (args.Length != 0)
			{
				// With a single argument the code is -3 and no request is sent, but the result is
				// still printed.
				if (args.Length < 2)
				{
					ReturnValue = -3;
				}
				
				try
				{
					if (ReturnValue == 0)
					{
						string ProcessName;
						string Command;
						ushort Timeout = 0;
						ushort Port = 0;
	
						// Fixed variable
						Command = args[0];
						ProcessName = args[1];
						// Convert.ToUInt16 throws on non-numeric or out-of-range text such as
						// "70000", and the catch below turns that into -6.
						Timeout = (args.Length >= 3) ? Convert.ToUInt16(args[2]) : (ushort)0;
						Port = (args.Length >= 4) ? Convert.ToUInt16(args[3]) : (ushort)0;
						
						// Run.
						ProcessEventSender evt = new ProcessEventSender (Command, ProcessName, Timeout, Port);
						ReturnValue = evt.Run ();
					}
				}
				catch (SystemException e)
				{
					Console.WriteLine ("Exception: {0}", e.Message);
					ReturnValue = -6;
				}
				
				Console.WriteLine ("Return value = {0}", ReturnValue);
			}
			else
			{
				Console.WriteLine ();
				Console.WriteLine(" -------------- Help ---------------");
				Console.WriteLine(">> ProcessEventSender.exe Param1 Param2 Param3 Param4");
				Console.WriteLine("  [Required] Param1: Event type, [FORCE_STOP|FORCE_START] ");
				Console.WriteLine("  [Required] Param2: Process ID defined in ProcessManager.xml");
				Console.WriteLine("  [Optional] Param3: Timeout value for waiting process to start/stop. ");
				Console.WriteLine("                     Default = 10.");
				Console.WriteLine("  [Optional] Param4: ProcessManager.exe’s IPC listen port.  Default = 20501.");
				Console.WriteLine(" -----------------------------------");
				Console.WriteLine(" ------------- Error Code ----------");
				Console.WriteLine(" 0, success ");
				Console.WriteLine(" -1, connection timeout or no response ");
				Console.WriteLine(" -2, incorrect process name ");
				Console.WriteLine(" -3, incorrect argument or count ");
				Console.WriteLine(" -4, incorrect connection (IPC port) ");
				Console.WriteLine(" -5, incorrect response, check log ");
				Console.WriteLine(" -6, there is an exception, check log ");
			}
			
			return ReturnValue;
		}
	}
}
