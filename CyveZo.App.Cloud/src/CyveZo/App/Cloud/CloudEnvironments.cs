/*
 * Plain enum of nine environment names, numbered 0 to 8 with Production first.
 */
namespace Cloud
{
    public enum CloudEnvironments
    {
        Production,
        Alpha,
        Verification,
        Evaluation,
        Integration,
        Staging,
        Test,
        Education,
        Development
    }
}
