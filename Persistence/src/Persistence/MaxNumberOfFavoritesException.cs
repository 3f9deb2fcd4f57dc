/*
 * Exception for the favorites limit, derived from CommonException, with the three usual
 * constructors that pass the message and inner exception to the base.
 */
using Common;
using System;

namespace Persistence
{
    public class MaxNumberOfFavoritesException : CommonException
    {
        public MaxNumberOfFavoritesException()
        {
        }

        public MaxNumberOfFavoritesException(string message)
            : base(message)
        {
        }

        public MaxNumberOfFavoritesException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
