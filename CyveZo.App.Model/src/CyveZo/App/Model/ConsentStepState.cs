/*
 * Answer state of one consent step; Unknown is the default value.
 */
namespace CyveZo.App.Model
{
    public enum ConsentStepState
    {
        Unknown,
        Declined,
        Accepted,
        Selected
    }
}
