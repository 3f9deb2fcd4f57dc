using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Release notes of firmware updates.
    /// </summary>
    public class RFUReleaseNotesDataModelCollection
    {
        public List<RFUReleaseNotesDataModel> ReleaseNotesList { get; set; }
    }
}
