/*
 * Entry point that runs the log forwarder only when launched with -start and no other process
 * holds the global named mutex. After these checks it enables TLS 1.0 to 1.2 for outgoing
 * connections, starts the time zone monitor, runs the guardian until StartWaitforExit returns,
 * then stops the monitor and releases the mutex. Any exception in this sequence is written to the
 * console and ends the program.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Net;

namespace LogForwarder
{
    /// <summary>
    /// Program.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Mutex.
        /// </summary>
        private static Mutex mutexSingleInstance = null;

        /// <summary>
        /// Mutex.
        /// </summary>
        private static Mutex MutexSingleInstance 
        {
            get 
            {
                try
                {
                    // Each read of this property builds a new Mutex on the same name and stores it
                    // in the field; the Global\ prefix makes the name shared across sessions, and
                    // ownership is granted at creation only if the mutex did not already exist.
                    mutexSingleInstance = new Mutex(true, "Global\\{7BA54F18-6462-4B3A-B669-525653BC1F27}_LogForwarder");
                    return mutexSingleInstance;
                }
                catch (UnauthorizedAccessException)
                {
                    Console.WriteLine("The named mutex exists, but the user does not have the security access required to use it.");
                    return null;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unable to create the Mutex because of the exception: " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// main.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                string[] sCmd = Environment.GetCommandLineArgs();
                // Index 0 is the program path, so a valid launch looks like LogForwarder.exe
                // -start.
                if (sCmd.Length < 2 || sCmd[1] != "-start")
                {
                    Console.WriteLine("Incorrect Parameter.");
                    return;
                }

                if (MutexSingleInstance == null)
                {
                    Console.WriteLine("Stop the program.");
                    return;
                }

                // Only one instance is running at the same time
                if (MutexSingleInstance.WaitOne(TimeSpan.Zero, true) == false)
                {
                    // With a zero timeout WaitOne returns false at once while another process owns
                    // the mutex, so this branch exits instead of waiting.
                    Console.WriteLine("Another instance is running...");
                    return;
                }

                // Set the allowed security protocols.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // TimeZone Setting Monitor
                TimeZoneMonitor.Instance.Start();

                LogForwarderGuardian guardian = new LogForwarderGuardian();
                // Stopping the monitor and releasing the mutex happen only after this call
                // returns.
                guardian.StartWaitforExit();

                // TimeZone Setting Monitor
                TimeZoneMonitor.Instance.Stop();

                // Releasing ownership lets a later instance pass the WaitOne check.
                MutexSingleInstance.ReleaseMutex();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to run the program because of the exception: " + ex.Message);
            }
        }
    }
}
