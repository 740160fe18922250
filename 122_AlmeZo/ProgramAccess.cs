// The LogProcessor classes of src/ are mostly internal; Main (Program.cs) is built into LogProcessor.exe,
// and the tests drive the batch reader (internal MQStatusLogBatchReader) as Main does.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("LogProcessor")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CriticalThreatMigrationTool")] // 113 calls 122's TMIARetriver
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
