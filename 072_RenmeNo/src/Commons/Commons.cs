// RenmeNo.Commons: the engine's base classes, proxy attributes, native loader and log formats,
// written from their callers (the repositories, factories and Extension/BaseClassProxy).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using RenmeNo.Enums;
using RenmeNo.Extension;
using RenmeNo.Modules;

namespace RenmeNo.Commons
{
    /// <summary>Base of every repository: carries the logger the proxies write to.</summary>
    public class BaseLib
    {
        public Action<LogLevelEx, string> Log { get; set; }
        public BaseLib(Action<LogLevelEx, string> Log) { this.Log = Log; }
    }

    /// <summary>Base of every install/uninstall step: logger, session values and the step's result (Fail until set).</summary>
    public class BaseFactoryLib : BaseLib
    {
        public Dictionary<string, string> Session { get; private set; }
        public Adapter Result { get; set; }
        public BaseFactoryLib(Action<LogLevelEx, string> log, Dictionary<string, string> session) : base(log)
        {
            Session = session;
            Result = new Adapter();
        }
    }

    /// <summary>Marker of the engine's interceptors (BaseClassProxy).</summary>
    public interface IBaseInterceptor { }

    /// <summary>Process start info plus the run's output; Dispose reports the exit code to OnProcessed once.</summary>
    public class ProcessStartInfoEx : IDisposable
    {
        public ProcessStartInfo Info { get; set; }
        public string LogFormat { get; set; }
        public string StandardOutput { get; set; }
        public string StandardError { get; set; }
        public int ExitCode { get; set; }
        public event Action<int, string, string> OnProcessed;
        public void Dispose()
        {
            OnProcessed?.Invoke(ExitCode, StandardOutput, StandardError);
            OnProcessed = null;
            LogFormat = null;
        }
    }

    /// <summary>
    /// Loads a native DLL at run time and calls one export through a delegate type named like the
    /// export. Under Mono the DLL "X.dll" is the stand-in lib X.so (stubs/native) beside Security.dll.
    /// </summary>
    public class Win32Wrapper
    {
        [DllImport("libdl.so.2")] static extern IntPtr dlopen(string file, int mode);
        [DllImport("libdl.so.2")] static extern IntPtr dlsym(IntPtr handle, string name);

        public string DllPath { get; private set; }
        public Win32Wrapper(string dllPath) { DllPath = dllPath; }

        public T DllImport<T>(Type delegateType, Func<Delegate, T> call)
        {
            var name = Path.GetFileNameWithoutExtension(DllPath);
            var lib = Path.Combine(Path.GetDirectoryName(typeof(Win32Wrapper).Assembly.Location), "lib" + name + ".so");
            var handle = dlopen(File.Exists(lib) ? lib : DllPath, 2);
            if (handle == IntPtr.Zero)
                throw new DllNotFoundException(DllPath);
            var proc = dlsym(handle, delegateType.Name);
            if (proc == IntPtr.Zero)
                throw new EntryPointNotFoundException(delegateType.Name);
            return call(Marshal.GetDelegateForFunctionPointer(proc, delegateType));
        }

        public void DllImport(Type delegateType, Action<Delegate> call)
        {
            DllImport<bool>(delegateType, d => { call(d); return true; });
        }
    }

    /// <summary>Log line formats of the engine.</summary>
    public static class LogFormatManager
    {
        public const string BaseInput = "[{0}.{1}.{2}] >>>";
        public const string BaseInputArgs = "[{0}.{1}.{2}] >>> Args={3}";
        public const string BaseOutput = "[{0}.{1}.{2}] <<< Return={3}";
        public const string BaseOutputArgs = "[{0}.{1}.{2}] <<< Args={3} Return={4}";
        public const string BaseAllow = "[{0}.{1}.{2}] allowed, Return={3} Memo={4}";
        public const string BaseAllowReturn = "[{0}.{1}.{2}] allowed, Args={3} Return={4} Memo={5}";
        public const string DefaultEx = "<ERROR> [{0}.{1}.{2}] Args={3} Return={4} Exception={5}";
        public const string ExecStart = "Exec start: {0} {1}";
        public const string ExecEnd = "Exec end: {0} {1} Result={2}";
        public const string ExecProcessNull = "Exec: no process to run";
        public const string OutputDataReceived = "[{0}] {1}";
        public const string ErrorDataReceived = "<ERROR> [{0}] {1}";
        public const string RegistryKeyStart = "RegistryKey open, View={0}";
        public const string RegistryKeyEnd = "RegistryKey closed, View={0}";
        public const string SqlConnectionStart = "SqlConnection open: {0}";
        public const string SqlConnectionEnd = "SqlConnection closed: {0}";
        public const string BRAVIBEX_getCfgData = "BRAVIBEX_getCfgData failed: {0}";
        public const string BRAVIBEX_setCfgData = "BRAVIBEX_setCfgData failed: {0}={1}";
        public const string BRAVIBEXSetting_MR_addAddrToHost = "MR_addAddrToHost failed";
        public const string BRAVIBEXSetting_MR_composeHostID = "MR_composeHostID failed";
        public const string BRAVIBEXSetting_DM_Encrypt = "DM_Encrypt failed: {0}";
        public const string BRAVIBEXSetting_BRAVIBEX_CfgRegister = "BRAVIBEX_CfgRegister failed: {0}";
        public const string ErrorRegProductInfo = "Registry write failed: {0}\\{1}={2}";
        public const string ErrorRegisterDotNetAssemblyCmd = "regasm failed: {0}";
    }
}

namespace RenmeNo.Extension
{
    /// <summary>Filter run by BaseClassProxy around a proxied call.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
    public abstract class BaseProxyAttribute : Attribute, IBaseProxy
    {
        public FilterScope Scope { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
        public object InvocationTarget { get; set; }
        public virtual void OnActionExecuting(IActionContext actionExecutingContext) { }
        public virtual void OnActionExecuted(IActionContexted actionExecutedContext) { }
        public virtual void OnActionAllow(IActionAllowContext actionAllowContext) { }
    }

    /// <summary>Exception filter: OnException may set the return value; Throw rethrows.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class ExceptionProxyAttribute : Attribute, IExceptionProxy
    {
        public bool Throw { get; set; }
        public ExceptionProxyAttribute(bool Throw) { this.Throw = Throw; }
        public virtual void OnException(IActionException actionException) { }
    }

    /// <summary>Removes a filter of this Name and Scope from a method (for the given Action, None = all).</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ActionRemoveAttribute : Attribute
    {
        public string Name { get; set; }
        public FilterScope Scope { get; set; }
        public ActionType Action { get; set; }
    }

    /// <summary>Thrown by a filter to end the call early with ReturnValue.</summary>
    public class AllowProceed : Exception
    {
        public object ReturnValue { get; set; }
        public bool SaftParseReturn { get; set; }
        public string Memo { get; set; }
    }
}
