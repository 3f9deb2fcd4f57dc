/*
 * Sources of a consent. User is an alias of App, both with the value 2, so LitePast continues at
 * 3.
 */
namespace Model.Consent
{
    public enum ConsentOrigin
    {
        Undefined,
        FittingSoftware,
        App,
        User = App,
        LitePast,
        LiteFuture,
        FromNewVersion,
        FromTermsChange,
        FromStartupScreen
    }
}
