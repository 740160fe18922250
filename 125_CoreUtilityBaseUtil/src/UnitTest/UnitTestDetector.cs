/*
 * Reports whether an NUnit framework assembly is loaded, checked once in the static constructor by
 * a case-insensitive prefix match on assembly names.
 */
using System;

namespace Core.Utility.BaseUtil.UnitTest
{
    public static class UnitTestDetector
    {
        static UnitTestDetector()
        {
            // Only assemblies already loaded at first use of the class are seen.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.FullName.ToLowerInvariant().StartsWith("nunit.framework"))
                {
                    _runningFromNUnit = true;
                    break;
                }
            }
        }

        private static bool _runningFromNUnit;

        public static bool IsRunningFromNUnit
        {
            get { return _runningFromNUnit; }
        }
    }
}
