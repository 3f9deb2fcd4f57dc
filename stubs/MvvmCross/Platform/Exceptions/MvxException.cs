// Stand-in for MvvmCross 5.1 (not served): the exception the container and view model loader throw.
using System;

namespace MvvmCross.Platform.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message, params object[] args)
            : base(args == null || args.Length == 0 ? message : string.Format(message, args))
        {
        }

        public MvxException(Exception innerException, string message, params object[] args)
            : base(args == null || args.Length == 0 ? message : string.Format(message, args), innerException)
        {
        }
    }
}
