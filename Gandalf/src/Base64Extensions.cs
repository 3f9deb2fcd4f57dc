/*
 * Decodes Base64 text to a string by reading the decoded bytes as UTF-8; input that is not valid
 * Base64 throws FormatException.
 */
using System;
using System.Text;

namespace Gandalf
{
	public static class Base64Extensions
    {
		public static string DecodeFrom64(this string encoded64String)
        {
            var bytes = Convert.FromBase64String(encoded64String);
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
       	}
    }
}
