// The LogProcessor classes of src/ are mostly internal; Main (Program.cs) is built into LogProcessor.exe.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("LogProcessor")]
