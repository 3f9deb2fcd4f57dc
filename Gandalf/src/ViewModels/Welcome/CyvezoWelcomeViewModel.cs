/*
 * Builds the ordered list of logo images with their spacing for the welcome intro. The constructor
 * adds seven elements, from part6 down to the plain logo, and the space width falls step by step
 * from 17.5 to 0.
 */
using System.Collections.Generic;

namespace Gandalf.ViewModels.Welcome
{
    public class CyvezoWelcomeViewModel
    {
        public readonly List<SoundbarElementViewModel> SoundbarElements = new List<SoundbarElementViewModel>();

        public CyvezoWelcomeViewModel()
        {
            AddSoundbarElement("logo_intro_part6", 17.5f);
            AddSoundbarElement("logo_intro_part5", 17.5f);
            AddSoundbarElement("logo_intro_part4", 15f);
            AddSoundbarElement("logo_intro_part3", 14.5f);
            AddSoundbarElement("logo_intro_part2", 13f);
            AddSoundbarElement("logo_intro_part1", 10.5f);
            AddSoundbarElement("logo_intro", 0f);
        }

        /// <summary>
        /// Appends to the end of the list, so the order of the calls is the display order.
        /// </summary>
        private void AddSoundbarElement(string imageName, float spaceWidth)
        {
            SoundbarElements.Add(new SoundbarElementViewModel {
                ImageName = imageName,
                SpaceWidth = spaceWidth
            });
        }
    }

    public class SoundbarElementViewModel
    {
        public string ImageName { get; set; }
        public float SpaceWidth { get; set; }
    }
}
