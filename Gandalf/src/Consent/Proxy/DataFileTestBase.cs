/*
 * Base for resource-backed data classes; all subclasses share one static JSON serializer.
 */
namespace Gandalf.Consent.Proxy
{
    public abstract class DataFileTestBase
    {
        protected static readonly JsonSerializerForTests DefaultSerializer = new JsonSerializerForTests();
        protected abstract string DataSubfolder { get; set; }
    }
}
