using Common;

namespace Model
{
    /// <summary>
    /// Brand settings read from common_conf.json.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CommonBrand
    {
        public bool TeleAudiologyEnabled { get; set; }
    }
}
