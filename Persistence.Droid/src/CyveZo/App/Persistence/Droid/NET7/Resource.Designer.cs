#pragma warning disable 1591

namespace CyveZo.App.Persistence.Droid.NET7 {
    
    
    /// <summary>
    ///  Base class for a resource proxy.
    ///</summary>
    public partial class Resource: global::_Microsoft.Android.Resource.Designer.Resource {

		public Resource()
		{
		}
	
    }
}
#pragma warning restore 1591
