namespace CyveZo.App.Diagnostics.Firebase.Utilities;

using System.Text.RegularExpressions;

/// <summary>
/// Reads the frames out of an exception's stack trace text, lines of the form
/// "   at Namespace.Class.Method(Type arg) in /path/File.cs:line 12".
/// </summary>
public static class StackTraceParser
{
    private static readonly Regex Frame = new(
        @"^\s*at (?<class>.+?)\.(?<method>\.?[^.(]+)\(.*?\)(?: in (?<file>.+):line (?<line>\d+))?\s*$",
        RegexOptions.Multiline);

    public static IEnumerable<StackFrameInfo> Parse(Exception exception) =>
        Frame.Matches(exception.StackTrace ?? string.Empty).Select(match => new StackFrameInfo(
            match.Groups["class"].Value,
            match.Groups["method"].Value,
            match.Groups["file"].Success ? match.Groups["file"].Value : null,
            match.Groups["line"].Success ? int.Parse(match.Groups["line"].Value) : 0));
}
