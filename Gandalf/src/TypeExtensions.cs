/*
 * Gives Type a typed attribute lookup: reflection returns attributes of T, optionally inherited,
 * and only those of type T are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Platform;

namespace Gandalf
{
    public static class TypeExtensions
    {
        public static IEnumerable<T> GetCustomAttributes<T>(this Type type, bool inherit) where T : Attribute =>
           type.GetCustomAttributes(typeof(T), inherit).OfType<T>();
    }
}
