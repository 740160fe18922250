using System;
using System.IO;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Security.Tests
{
    /// <summary>The test run's own registry: Mono's registry under the run's temp folder, for the tests' process and
    /// every program they start, so that no test writes into Mono's system-wide registry.</summary>
    static class TestRegistry
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseOwnRegistry()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") != null) return;
            var dir = Path.Combine(Path.GetTempPath(), "Security.Tests." + System.Diagnostics.Process.GetCurrentProcess().Id, "registry");
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir);
        }
    }
}
