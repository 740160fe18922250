/*
 * Runs one shell command through cmd.exe, captures its output, and reports the result by appending
 * to a log file or by printing to the console. Main parses the -c=, -w= and -d= arguments, checks
 * them, starts the child process, and builds a single message in strMsgToLog: a header line, then
 * optional [Output] and [Error] sections. Child standard output reaches the shared static
 * strOutput through OutputDataReceived, and a nonzero exit code is recorded in strError. Every
 * failure path returns -500 and success returns 0.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace CommandExecutor
{    
    class Program
    {
        /// <summary>
        /// Filled by OutputDataReceived on a background thread while the child runs, and read only
        /// after WaitForExit.
        /// </summary>
        public static StringBuilder strOutput = new StringBuilder("");        
        /// <summary>
        /// Nonempty only when the child exits with a nonzero code, and that is what makes Main
        /// report failure.
        /// </summary>
        public static StringBuilder strError = new StringBuilder("");

        /// <summary>
        /// Called once per line the child writes to standard output; the final call at end of
        /// stream carries null Data, which StringBuilder.Append ignores.
        /// </summary>
        public static void OutputDataReceived(Object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            strOutput.Append(e.Data);
        }
        
        /// <summary>
        /// Execute the command, from the arguments.
        /// -c= gives the command to execute.
        /// -w= gives the working directory.
        /// -d= gives the log file path.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        static int Main(string [] args)
        {
            StringBuilder strMsgToLog = new StringBuilder("");
            string strCommand = string.Empty;            
            bool isSetWorkingDirecotry = false;
            string strWorkingDirecotry = string.Empty;
            bool isOutputFile = false;
            string strOutputFile = string.Empty;

            try
            {
                if (args.Length < 1)
                {
                    Console.WriteLine("Usage: CommandExecutor.exe -c=[command] -w=[working directory] -d=[log file path]");
                    return -500;
                }

                // Arguments without a known prefix are ignored, and a repeated prefix keeps its
                // last value.
                foreach (string strArg in args)
                {
                    if (strArg.StartsWith("-c="))
                    {
                        strCommand = strArg.Substring(3);
                    }
                    else if (strArg.StartsWith("-w="))
                    {
                        isSetWorkingDirecotry = true;
                        strWorkingDirecotry = strArg.Substring(3);
                    }
                    else if (strArg.StartsWith("-d="))
                    {                        
                        isOutputFile = true;
                        strOutputFile = strArg.Substring(3);
                    }
                }

                // -c= must give a non-empty command, and -w= or -d= must carry a value if present;
                // for example, "-c=dir -d=" sets isOutputFile with an empty path and prints usage.
                if ((strOutputFile.Length <= 0 && isOutputFile != false) || (
                        strCommand.Length <= 0 ||
                        (strWorkingDirecotry.Length <= 0 && isSetWorkingDirecotry != false)
                        ))
                {
                    Console.WriteLine("Usage: CommandExecutor.exe -c=[command] -w=[working directory] -d=[log file path]");
                    return -500;
                }
                
                //Check if the directory exists
                if (isSetWorkingDirecotry && !Directory.Exists(strWorkingDirecotry))
                {
                    // Reported before the header is built, so the message holds only this error.
                    strMsgToLog.AppendFormat("Error: The working directory '{0}' does not exists.", strWorkingDirecotry);
                    if (isOutputFile)
                    {
                        File.AppendAllText(strOutputFile, strMsgToLog.ToString());
                    }
                    else
                    {
                        Console.WriteLine("{0}", strMsgToLog.ToString());
                    }
                    return -500;
                }

                // When -w= or -d= is absent, its field in this header is left empty.
                strMsgToLog.AppendFormat("Command={0}, Working direcotry={1}, LogFile={2}\n", strCommand, strWorkingDirecotry, strOutputFile);

                System.Diagnostics.Process proc1 = new System.Diagnostics.Process();              
                System.Diagnostics.ProcessStartInfo crawlerStartInfo = new System.Diagnostics.ProcessStartInfo();
                crawlerStartInfo.UseShellExecute = false;
                crawlerStartInfo.RedirectStandardOutput = true;
                crawlerStartInfo.RedirectStandardError = true;
                //Prevent a windows to be popup-ed.
                crawlerStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                crawlerStartInfo.FileName = @"cmd.exe";
                // The /C switch makes cmd.exe run the command and then exit, so WaitForExit can
                // return.
                crawlerStartInfo.Arguments = "/C " + strCommand;
                if (isSetWorkingDirecotry)
                {
                    crawlerStartInfo.WorkingDirectory = strWorkingDirecotry;
                }

                proc1.StartInfo = crawlerStartInfo;

                //Add handlers on output data and async on output data to use it.                
                proc1.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(OutputDataReceived);
                proc1.Start();
                // Standard output is read asynchronously while standard error is read
                // synchronously below, so both pipes are drained at once and the child cannot
                // block on a full buffer.
                proc1.BeginOutputReadLine();

                string strExitLog = "";
                using (StreamReader reader = proc1.StandardError)
                {
                    // Blocks until the child closes its error stream, normally when it exits.
                    strExitLog = reader.ReadToEnd();
                }
                proc1.WaitForExit();
                // Text on standard error with exit code 0 is not reported.
                if (proc1.ExitCode != 0)
                {
                    strError.AppendLine(string.Format("Exit code: {0}, Error message: {1}.", proc1.ExitCode, strExitLog));
                }

                //With the below code, we dispose the object.
                proc1.Close();
                proc1.Dispose();

                
                // The Output section is added only on success or alongside an error; the log
                // destination is the same either way.
                if (!string.IsNullOrEmpty(strOutput.ToString()))
                {
                    strMsgToLog.AppendFormat("[Output] {0}\n", strOutput.ToString());
                }

                if (!string.IsNullOrEmpty(strError.ToString()))
                {
                    strMsgToLog.AppendFormat("[Error] {0}\n", strError.ToString());
                    if (isOutputFile)
                    {
                        File.AppendAllText(strOutputFile, strMsgToLog.ToString());
                    } else
                    {
                        Console.WriteLine("{0}", strMsgToLog.ToString());
                    }
                    return -500;
                }
            }
            catch (Exception e)
            {
                // Any exception, including a failure to start cmd.exe or to write the log file,
                // ends here; if the log write itself throws, this handler's own File.AppendAllText
                // can throw again.
                strMsgToLog.AppendFormat("CommandExecutor: Error: {0}\n", e.Message);
                if (isOutputFile)
                {
                    File.AppendAllText(strOutputFile, strMsgToLog.ToString());
                } else
                {
                    Console.WriteLine("{0}", strMsgToLog.ToString());
                }
                return -500;
            }
            // Success path: the header plus any Output section go to the log file when -d= was
            // given, otherwise to the console.
            if (isOutputFile)
            {
                File.AppendAllText(strOutputFile, strMsgToLog.ToString());
            }
            else
            {
                Console.WriteLine("{0}", strMsgToLog.ToString());
            }
            return 0;
        } //end main from Program.cs
    }
}
