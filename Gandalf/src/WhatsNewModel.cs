/*
 * Plain models for What's New content, with each item naming its header and body text by resource
 * key plus image and movie values.
 */
namespace Gandalf
{
    public class WhatsNewModel
    {
        public bool ForceWhatsNew { get; set; }

        public WhatsNewItemModel[] WhatsNewItems { get; set; }

        public bool ShowWhatsNew { get; set; }
    }

    public class WhatsNewItemModel
    {
        public string HeaderResourceKey { get; set; }

        public string BodyResourceKey { get; set; }

        public string Image { get; set; }

        public string Movie { get; set; }

    }
}
