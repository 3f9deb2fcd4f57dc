// Stand-in for Mono.Android (not served): Android.Util.IAttributeSet, the attributes of a view in a layout.
namespace Android.Util
{
    public interface IAttributeSet
    {
        int AttributeCount { get; }

        int StyleAttribute { get; }

        string GetAttributeName(int index);

        string GetAttributeValue(int index);

        string GetAttributeValue(string namespaceUri, string name);
    }
}
