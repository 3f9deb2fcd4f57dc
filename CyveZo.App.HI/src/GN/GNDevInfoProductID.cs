/*
 * Returns the product id text with trailing space characters removed.
 */
using System;

namespace BLE.HI.GN
{
	public class GNDevInfoProductID : StringProperty
	{
		public string GetDevInfoProductID()
		{
			return GetString().TrimEnd(' ');
		}
	}
}
