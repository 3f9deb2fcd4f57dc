/*
 * Builds a page element from five parts: a header label with its background color, a first
 * instruction, an image, and a second instruction. CreateDefault fills all five from string ids
 * and an icon name using the shared ROS styling helpers. Each property setter goes through the
 * base class's SetProperty, so a part replaced after creation is handled by the base class.
 */
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;

namespace Gandalf.ROS.Common
{
    /// <summary>
    /// Reusable element with a header, an image and an instruction text
    /// </summary>
    public class BillboardViewModel : PageElementViewModel
    {
        /// <summary>
        /// Each part stays null until CreateDefault or a setter assigns it, so a billboard made
        /// with a plain constructor has no header, labels or image.
        /// </summary>
        private LabelViewModel headerLabel;
        private GNColor headerBackgroundColor;
        private LabelViewModel instructionLabel1;
        private LabelViewModel instructionLabel2;
        private IconViewModel image;

        public LabelViewModel HeaderLabel
        {
            get
            {
                return this.headerLabel;
            }
            set
            {
                SetProperty(ref this.headerLabel, value);
            }
        }

        public GNColor HeaderBackgroundColor
        {
            get
            {
                return this.headerBackgroundColor;
            }
            set
            {
                SetProperty(ref this.headerBackgroundColor, value);
            }
        }

        public LabelViewModel InstructionLabel1
        {
            get
            {
                return this.instructionLabel1;
            }
            set
            {
                SetProperty(ref this.instructionLabel1, value);
            }
        }

        /// <summary>
        /// The image holds only an icon name and color, and no picture data of its own.
        /// </summary>
        public IconViewModel Image
        {
            get
            {
                return this.image;
            }
            set
            {
                SetProperty(ref this.image, value);
            }
        }

        public LabelViewModel InstructionLabel2
        {
            get
            {
                return this.instructionLabel2;
            }
            set
            {
                SetProperty(ref this.instructionLabel2, value);
            }
        }

        /// <summary>
        /// imageName is used both as the icon name and as the icon's UI test id, so two billboards
        /// with the same image share one test id. The first instruction is weighted and the second
        /// is bolded, and both get one line of spacing. The image gets GNColor.Empty as its normal
        /// color.
        /// </summary>
        public static BillboardViewModel CreateDefault(StringsIds headerText, StringsIds instruction1,
            string imageName, StringsIds instruction2)
        {
            // Sets the backing fields directly, which avoids property-change notifications during
            // construction.
            return new BillboardViewModel
            {
                headerLabel = RosStylingHelper.CreateHeaderLabel(headerText),
                headerBackgroundColor = RosStylingHelper.MessageHeaderBackgroundColor,

                instructionLabel1 =
                    RosStylingHelper.CreateCenteredMessageLabel(instruction1)
                        .Weighted("")
                        .Spaced(1f, LineSpaceUnit.Lines),

                image = new IconViewModel
                {
                    NormalColor = GNColor.Empty,
                    IconName = imageName,
                    UITestID = imageName
                },

                instructionLabel2 =
                    RosStylingHelper.CreateCenteredMessageLabel(instruction2)
                                    .Bolded()
                                    .Spaced(1f, LineSpaceUnit.Lines),
            };
        }
    }
}
