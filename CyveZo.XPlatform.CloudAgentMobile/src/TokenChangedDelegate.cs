using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudAgentMobile;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.XPlatform.CloudAgentMobile
{
	/// <summary>
	/// Raised when the token changes
	/// </summary>
	/// <param name="token">New token</param>
	public delegate void TokenChangedDelegate(Token token);
}
