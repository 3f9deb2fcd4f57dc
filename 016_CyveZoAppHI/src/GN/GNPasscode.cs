using System;

namespace CyveZo.App.HI.GN
{
    /// <summary>
    /// Read-only accessor over the string value.
    /// </summary>
    public class GNPasscode : StringProperty
    {
        public String GetPasscode()
        {
            return GetString();
        }

    }
}
