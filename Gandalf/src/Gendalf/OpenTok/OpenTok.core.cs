/*
 * Holds a single string Result, as a simple response wrapper.
 */
using System;

namespace Gendalf.OpenTok
{
	public class CustomApiResponse
	{
		public String Result { get; set; }
	}

}
