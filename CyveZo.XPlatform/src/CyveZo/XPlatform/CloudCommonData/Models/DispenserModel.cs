namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Contact details of the patient's dispenser.
    /// </summary>
    public class DispenserModel
    {
    }
}
