// The merge helpers of src/ are internal; Main (Program.cs) is built into ProductXmlMerger.exe.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ProductXmlMerger")]
