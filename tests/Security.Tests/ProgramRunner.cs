using System;
using System.Diagnostics;
using System.IO;

namespace Security.Tests
{
    /// <summary>Starts a program of bin/ the way the README does (mono bin/X.exe ...) and reads what it gave.</summary>
    public static class ProgramRunner
    {
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Security.sln")))
                dir = dir.Parent;
            return dir?.FullName ?? throw new InvalidOperationException("Security.sln not found");
        }

        /// <summary>The exit code a program returning <paramref name="code"/> shows on this OS (0..255).</summary>
        public static int Code(int code) => code & 0xFF;

        static int display = 100;

        /// <summary>xvfb-run's "-a", from a server number of each call's own: programs started at once by "-a" alone
        /// can pick the same free display, and one of them then fails to start. The server does not reset when its last
        /// client leaves: Mono's WinForms opens and closes a connection before its own, which fails while a busy server resets.</summary>
        public static string XvfbAuto => "-a -n " + System.Threading.Interlocked.Increment(ref display) + " -s \"-noreset -screen 0 1280x1024x24\"";

        /// <summary>A TCP port on 127.0.0.1 that was free a moment ago.</summary>
        public static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Runs a shell script from bin/ in a PID namespace of its own: a program there that kills the product's
        /// processes by name (ManageService's stop, TerminateTMCMProcess) sees and kills only those the script started.</summary>
        public static (int ExitCode, string Output) RunAlone(string script)
        {
            var psi = new ProcessStartInfo("unshare", "--pid --fork --mount-proc sh -c \"" + script + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Path.Combine(Root, "bin") };
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        public static (int ExitCode, string Output) Run(string exe, string arguments, string stdin = null,
            string workDir = null, int timeoutMs = 60000, bool xvfb = false, bool ioMap = true, string registry = null)
        {
            var path = Path.Combine(Root, "bin", exe);
            var psi = new ProcessStartInfo(xvfb ? "xvfb-run" : "mono",
                (xvfb ? XvfbAuto + " mono " : "") + "\"" + path + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = workDir ?? Path.Combine(Root, "bin"),
            };
            psi.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs", "cmd") + ":" + Environment.GetEnvironmentVariable("PATH");
            if (ioMap) psi.EnvironmentVariables["MONO_IOMAP"] = "all"; else psi.EnvironmentVariables.Remove("MONO_IOMAP"); // off where the code makes C:\ paths
            if (registry != null) psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry; // the test's own Mono registry
            using (var p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEndAsync();
                if (stdin != null) p.StandardInput.Write(stdin);
                p.StandardInput.Close();
                if (!p.WaitForExit(timeoutMs)) { p.Kill(); throw new TimeoutException(exe + " " + arguments); }
                p.WaitForExit();
                return (p.ExitCode, output.Result + err.Result);
            }
        }
    }
}
