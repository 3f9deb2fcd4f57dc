using System.Threading.Tasks;

namespace CyveZo.App.HI.SafePlatform
{
	/// <summary>
	/// Represents an asynchronous method that performs an action on behalf of another method
	/// </summary>
	public delegate Task<T> SafeAction<T>();
}
