/*
 * Returns the family-name text through the inherited GetString.
 */
namespace BLE.HI.GN
{
	public class GNDevInfoFamilyName : StringProperty
	{
		public string GetDevInfoFamilyName()
		{
			return GetString();
		}
	}
}
