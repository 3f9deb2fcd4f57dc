/*
 * Hosts a nudging dialog whose content is prepared before navigation. A caller uses a static
 * ShowDialog overload to get a NudgingDialogViewModelInitArguments from the
 * NudgingDialogViewModelStateManager singleton, fills it and gets back its Guid. That Guid travels
 * through navigation to Init, which takes the arguments out of the manager and copies every value
 * into bindable properties. Init also wraps the Click of each button flagged IsCloseButton so that
 * pressing it closes the dialog. Each setter raises a change notification, so bound views update
 * as Init assigns values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gandalf.Classes;
using Gandalf.Nudging;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Gandalf.ViewModels.Nudging
{
    /// <summary>
    /// This base dialog view model provides a base abstract class for creating nudging dialogs
    /// It expects an argument GUID that corresponds to an instance in the AnnotationKeyStateManager.cs
    /// It will use a default style and one Button (with dismiss action) and CloseIcon action unless
    /// the subclass overrides the default state in the OnInit function.
    /// </summary>
    public class NudgingDialogBaseViewModel : MvxViewModel
    {
        /// <summary>
        /// Backing fields for the bindable properties below; Init fills every one of them from the
        /// registered arguments, and after that they change only through the setters.
        /// </summary>
        private NudgeRectangle[] nudgeRectangles;

        /// <summary>
        /// New changes: nudging data has a list of buttons for the dialog.
        /// </summary>
        /// <value>The buttons.</value>
        private List<NudgingDialogButtonViewModel> buttons;

        private bool displayCloseIcon;

        private NudgeDirection nudgeDirection;
        private LabelViewModel titleViewModel;
        private LabelViewModel messageViewModel;
        private string nudgingImage;
        private TipType nudgingMessageType;

        private GNColor backgroundColor;

        /// <summary>
        /// The button background color.
        /// </summary>
        private GNColor buttonBackgroundColor;

        private GNColor imageTint;

        private float cornerRadius;

        /// <summary>
        /// It is important to override this function before inheriting classes exeucte it in their functions.
        /// </summary>
        /// <param name="argumentsId">Arguments identifier.</param>
        public void Init(Guid argumentsId)
        {
            // Every failure in this block, including a missing state manager registration or a
            // null Buttons list, is rethrown as one Exception that carries the original as
            // InnerException.
            try
            {
                NudgingDialogViewModelStateManager dataManager = Mvx.GetSingleton<NudgingDialogViewModelStateManager>();

                NudgingDialogViewModelInitArguments state;
                // Arguments are used once: a found entry is removed at once, so a second Init with
                // the same Guid, or any unknown Guid, takes the defaults branch and gets no stale
                // data.
                if (dataManager.TryGetItem(argumentsId, out state))
                {
                    dataManager.Remove(argumentsId);
                }
                else
                {
                    // The fallback gives empty title and message text, no image, one OK button
                    // that only closes the dialog, and default colours.
                    state = new NudgingDialogViewModelInitArguments();
                    state.FillDefaultArguments(new StringsIds(), new StringsIds());
                }

                // Each assignment raises its own change notification, so views get one
                // notification per property.
                this.Buttons = state.Buttons;
                this.DisplayCloseIcon = state.DisplayCloseIcon;
                this.TitleViewModel = state.TitleViewModel;
                this.MessageViewModel = state.MessageViewModel;
                this.NudgeDirection = state.NudgeDirection;
                this.NudgeRectangles = state.NudgeRectangles;
                this.BackgroundColor = state.BackgroundColor;
                this.NudgingImage = state.NudgingImage;
                this.NudgingMessageType = state.NudgingMessageType;
                this.ButtonBackgroundColor = state.ButtonBackgroundColor;
                this.ImageTint = state.ImageTintColor;
                this.CornerRadius = state.CornerRadius;

               // set the DisplayCloseIcon action for all of the buttons of specific type
				foreach (NudgingDialogButtonViewModel b in this.Buttons.Where(x => x.IsCloseButton))
                {
                    // The original command is captured before Click is replaced so the new lambda
                    // calls it and not itself. The caller's action runs first and then the dialog
                    // closes. A null original is tolerated by the ?. call, and the button then
                    // only closes.
                    var handlerCmd = b.Click;
                    b.Click = new MvxCommand(
                        () =>
                        {
                            handlerCmd?.Execute();
                            this.Close(this);
                        });
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to init the Nud\t$$gingDialogViewModel. Make sure you have registered a NudgingDialogViewModelStateManager singleton (e.g. in Setup.cs call Mvx.RegisterSingleton (() => new NudgingDialogViewModelStateManager ())). Also, if you have registered init arguments by id, make sure it is the same id you use in your ShowViewModel call.", e);
            }
        }

        /// <summary>
        /// The state manager is asked to start an entry for a fresh Guid; the returned object's Id
        /// is what ShowDialog hands back for navigation and what Init later looks up.
        /// </summary>
        public static NudgingDialogViewModelInitArguments CreateAndRegisterArguments()
        {
            var dataManager = Mvx.GetSingleton<NudgingDialogViewModelStateManager>();
            return dataManager.StartNew(Guid.NewGuid());
        }

        /// <summary>
        /// Registers arguments built by FillDefaultArguments (one OK close button, no close icon)
        /// and returns their Id without navigating. A null rectangles array leaves NudgeRectangles
        /// as it is, and TipType.NoTip leaves NudgingMessageType as it is, so NoTip means no
        /// override. NudgeDirection is not set here.
        /// </summary>
        public static Guid ShowDialog(NudgeInformation NudgeMessage, NudgeRectangle[] rectangles = null, TipType NudgingMessageType = TipType.NoTip)
        {
            var state = CreateAndRegisterArguments();

            state.FillDefaultArguments(new StringsIds(NudgeMessage.NudgeKeyHeader), new StringsIds(NudgeMessage.NudgeKey), NudgeMessage.NudgeImage);

            if (rectangles != null)
            {
                state.NudgeRectangles = rectangles;
            }

            if (NudgingMessageType != TipType.NoTip)
            {
                state.NudgingMessageType = NudgingMessageType;
            }

            return state.Id;
        }

        public static Guid ShowDialog(NudgeInformation NudgeMessage, IEnumerable<NudgingDialogButtonViewModel> buttons, NudgeRectangle[] rectangles = null, TipType NudgingMessageType = TipType.NoTip)
        {
            // Checked before registering, so a null argument leaves no entry behind in the state
            // manager.
            if (buttons == null)
            {
                throw new ArgumentNullException(nameof(buttons));
            }

            var state = CreateAndRegisterArguments();

            // FillDefaultArguments is not called, so Buttons starts as the empty list from the
            // property initializer and ends up holding only the caller's buttons; DisplayCloseIcon
            // stays false and the colours keep their initializer values.
            state.TitleViewModel = NudgingDialogViewModelInitArguments.CreateDefaultTitleViewModel(new StringsIds(NudgeMessage.NudgeKeyHeader));
            state.MessageViewModel = NudgingDialogViewModelInitArguments.CreateDefaultMessageViewModel(new StringsIds(NudgeMessage.NudgeKey));
            // The direction follows the nudged item: NudgeItem.Cards gives Down, and any other
            // item gives Right.
            state.NudgeDirection = (NudgeMessage.NudgeItem == NudgeItem.Cards) ? NudgeDirection.Down : NudgeDirection.Right;
            state.NudgingImage = NudgeMessage.NudgeImage;

            if (NudgingMessageType != TipType.NoTip)
            {
                state.NudgingMessageType = NudgingMessageType;
            }

            state.Buttons.AddRange(buttons);

            if (rectangles != null)
            {
                state.NudgeRectangles = rectangles;
            }

            return state.Id;
        }

        public static void ShowDialog(Guid id)
        {
        }

        /// <summary>
        /// Like every property in this class, the setter raises PropertyChanged on each assignment,
        /// even when the value does not change.
        /// </summary>
        public NudgeRectangle[] NudgeRectangles
        {
            get
            {
                return this.nudgeRectangles;
            }

            set
            {
                this.nudgeRectangles = value;
                this.RaisePropertyChanged(() => this.NudgeRectangles);
            }
        }

        public GNColor ImageTint
        {
            get
            {
                return this.imageTint;
            }

            set
            {
                this.imageTint = value;
                this.RaisePropertyChanged(() => this.ImageTint);
            }
        }

        /// <summary>
        /// List of Buttons to show in the Nudging Dialog. 
        /// </summary>
        /// <value>The buttons.</value>
        public List<NudgingDialogButtonViewModel> Buttons
        {
            get
            {
                return this.buttons;
            }

            set
            {
                this.buttons = value;
                this.RaisePropertyChanged(() => this.Buttons);
            }
        }

        public NudgeDirection NudgeDirection
        {
            get
            {
                return this.nudgeDirection;
            }

            set
            {
                this.nudgeDirection = value;
                this.RaisePropertyChanged(() => this.NudgeDirection);
            }
        }

        public bool DisplayCloseIcon
        {
            get
            {
                return this.displayCloseIcon;
            }

            set
            {
                this.displayCloseIcon = value;
                this.RaisePropertyChanged(() => this.DisplayCloseIcon);
            }
        }

        public LabelViewModel TitleViewModel
        {
            get
            {
                return this.titleViewModel;
            }

            set
            {
                this.titleViewModel = value;
                this.RaisePropertyChanged(() => this.TitleViewModel);
            }
        }

        public string NudgingImage
        {
            get
            {
                return this.nudgingImage;
            }

            set
            {
                this.nudgingImage = value;
                this.RaisePropertyChanged(() => this.NudgingImage);
            }
        }

        public LabelViewModel MessageViewModel
        {
            get
            {
                return this.messageViewModel;
            }

            set
            {
                this.messageViewModel = value;
                this.RaisePropertyChanged(() => this.MessageViewModel);
            }
        }

        public TipType NudgingMessageType
        {
            get
            {
                return this.nudgingMessageType;
            }

            set
            {
                this.nudgingMessageType = value;
                this.RaisePropertyChanged(() => this.NudgingMessageType);
            }
        }

		public GNColor BackgroundColor
		{
			get
			{
				return this.backgroundColor;
			}

			set
			{
				this.backgroundColor = value;
				this.RaisePropertyChanged(() => this.BackgroundColor);
			}
		}

        public GNColor ButtonBackgroundColor
        {
            get
            {
                return this.buttonBackgroundColor;
            }

            set
            {
                this.buttonBackgroundColor = value;
                this.RaisePropertyChanged(() => this.ButtonBackgroundColor);
            }
        }

        public float CornerRadius
        {
            get
            {
                return this.cornerRadius;
            }

            set
            {
                this.cornerRadius = value;
                this.RaisePropertyChanged(() => this.CornerRadius);
            }
        }
    }
}
