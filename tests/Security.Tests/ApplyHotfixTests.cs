using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using Microsoft.CSharp;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    [Collection("ProductRegistry")]
    public class ApplyHotfixTests
    {
        const string HotfixKey = @"SOFTWARE\AlmeZo\TVCS\HOTFIX";

        // The code's temp root is C:\ : the run folder's "C:\" link makes it the root /, as the stand-ins take it.
        static string RunDir()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "hotfix-" + Path.GetRandomFileName())).FullName;
            Process.Start("ln", $"-s / \"{dir}/C:\\\\\"").WaitForExit();
            return dir;
        }

        static (int, string) Run(string args) => ProgramRunner.Run("ApplyHotfix.exe", args, workDir: RunDir(), ioMap: false);

        // A hotfix package: patch.exe of build 4321 that, like the real installer, records its build in the registry.
        static byte[] Package(string dir)
        {
            var exe = Path.Combine(dir, "patch.exe");
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters(new[] { "System.dll" }, exe) { GenerateExecutable = true },
                "[assembly: System.Reflection.AssemblyFileVersion(\"6.0.0.4321\")] class P { static void Main(string[] a) {" +
                " Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"" + HotfixKey + "\").SetValue(\"HotfixVersion\", \"4321\");" +
                " System.Console.WriteLine(\"patch applied \" + string.Join(\" \", a)); } }");
            Assert.Empty(result.Errors);
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
                using (var entry = zip.CreateEntry("patch.exe").Open())
                    entry.Write(File.ReadAllBytes(exe), 0, (int)new FileInfo(exe).Length);
                return ms.ToArray();
            }
        }


        [Fact]
        public void DownloadsZipAndAppliesHotfix()
        {
            var body = Package(RunDir());
            var port = ProgramRunner.FreePort();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            http.BeginGetContext(ar => { var c = http.EndGetContext(ar); c.Response.OutputStream.Write(body, 0, body.Length); c.Response.Close(); }, null);
            Registry.LocalMachine.DeleteSubKeyTree(HotfixKey, false);
            try
            {
                var (code, output) = Run($"-durl http://127.0.0.1:{port}/hotfix.zip -dusn admin -dpsw secret");
                Assert.Equal(0, code);
                Assert.Contains("patch applied /S", output);
                Assert.Contains("{\"settings\":{\"ret_code\":\"0\",\"ret_message\":\"Success\"}}", output);
                Assert.Empty(Directory.GetDirectories("/", "ApplyHotfixTemp*"));
            }
            finally { http.Close(); Registry.LocalMachine.DeleteSubKeyTree(HotfixKey, false); }
        }

        [Fact]
        public void UrlNeitherZipNorExeIsUnsupported()
        {
            var (code, output) = Run("-durl http://127.0.0.1:1/hotfix.txt");
            Assert.Equal(5, code);
            Assert.Contains("\"ret_message\":\"UnsupportFileFormat\"", output);
        }

        [Fact]
        public void UnreachableServerCannotDownload()
        {
            var (code, output) = Run($"-durl http://127.0.0.1:{ProgramRunner.FreePort()}/patch.exe");
            Assert.Equal(6, code);
            Assert.Contains("\"ret_message\":\"CannotDownloadHotfixFile\"", output);
        }
    }
}
