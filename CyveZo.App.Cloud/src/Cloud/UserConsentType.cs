/*
 * Three consent answers; zero, the default value, means no answer.
 */
namespace Cloud
{
    internal enum UserConsentType
    {
        NoAnswer = 0,
        Given = 1,
        Denied = 2
    }
}
