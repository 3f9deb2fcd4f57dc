namespace CyveZo.App.Diagnostics.Firebase.Utilities;

/// <summary>
/// One frame of a .NET stack trace; LineNumber is 0 when the trace names no line.
/// </summary>
public sealed record StackFrameInfo(string ClassName, string MethodName, string FileName, int LineNumber);
