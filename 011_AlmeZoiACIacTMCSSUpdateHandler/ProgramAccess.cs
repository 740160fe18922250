// PatternController is internal; Main (src/Program.cs) is built into IacTMCSSUpdateHandler.exe.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("IacTMCSSUpdateHandler")]
