namespace CyveZo.App.HI.GN
{
    /// <summary>
    /// Diagnostic label only; data is not decoded.
    /// </summary>
    public class GNRFTWrite : Platform.PlatformProperty
    {

        public override string ToString()
        {
            return "GNR Write";
        }
    }
}
