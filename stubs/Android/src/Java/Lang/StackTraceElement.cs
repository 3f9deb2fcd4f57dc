// Stand-in for Mono.Android (not served): Java.Lang.StackTraceElement, one frame of a Java stack.
namespace Java.Lang
{
    public sealed class StackTraceElement : Object
    {
        private readonly string _declaringClass;
        private readonly string _methodName;
        private readonly string _fileName;
        private readonly int _lineNumber;

        public StackTraceElement(string declaringClass, string methodName, string fileName, int lineNumber)
        {
            _declaringClass = declaringClass;
            _methodName = methodName;
            _fileName = fileName;
            _lineNumber = lineNumber;
        }

        /// <summary>
        /// Java's form: "Class.method(File.java:12)", without the line when it is not known.
        /// </summary>
        public override string ToString() =>
            $"{_declaringClass}.{_methodName}({_fileName ?? "Unknown Source"}{(_lineNumber > 0 ? $":{_lineNumber}" : "")})";
    }
}
