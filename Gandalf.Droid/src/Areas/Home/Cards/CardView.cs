/*
 * Binds a card's child views to a CardViewModel through an MvvmCross binding set that is built and
 * applied in the constructor. The view model's CenterVolumeVisible drives IsVolumeVisible. That
 * property is not stored anywhere: it is read from and written to the smart buttons container's
 * alpha. DataContext forwards to the binding context, and Dispose clears the bindings.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Runtime;
using Gandalf.Droid.Areas.Home.Cards.CardCenter;
using Gandalf.Droid.Areas.Home.Cards.SmartButtons;
using Gandalf.Droid.Extensions;
using Gandalf.Home;
using Gandalf.Nudging;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform.Core;

namespace Gandalf.Droid.Areas.Home.Cards
{
	[Register("gandalf.droid.areas.home.cards.CardView")]
	public partial class CardView : CardLayout, IMvxBindingContextOwner
	{
		public CardView(Context context, IAttributeSet attrs)
			: base(context, attrs)
        {
			Initialize();
		}

		private void Initialize()
		{
			// The binding context must exist before CreateBindingSet is called. The cast throws if
			// the hosting Context does not implement IMvxLayoutInflaterHolder.
			BindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context);

            var set = this.CreateBindingSet<CardView, CardViewModel>();
            set.Bind(_cardBackgroundColor).For("BackgroundColor").To(vm => vm.BackgroundColor);
            set.Bind(_cardBgImage).For("ImageSrc").To(vm => vm.CenterCardBackgroundImage);
            set.Bind(_cardBgImage).For(v => v.Alpha).To(vm => vm.CenterCardBackgroundImageAlpha);
            set.Bind(_cardCenterContainer).For(v => v.CenterCards).To(vm => vm.CenterCards);
            set.Bind(_smartButtonsContainer).For("Visible").To(vm => vm.SmartButtonsVisible);
            set.Bind(_smartButtonsContainer).For(v => v.ItemsSource).To(vm => vm.SmartButtons);
            // Bind() with no target binds this view itself, so the view model toggles
            // IsVolumeVisible directly.
            set.Bind().For(v => v.IsVolumeVisible).To(vm => vm.CenterVolumeVisible);
            set.Apply();

            // These tags mark the card and its smart buttons as nudge items.
            Tag = NudgeItem.CardCenter.ToNudgeItemTag();
            _smartButtonsContainer.Tag = NudgeItem.CardSmartButtons.ToNudgeItemTag();
        }

        public bool IsVolumeVisible
        {
            // Volume counts as visible only when the buttons are fully transparent. Any partial
            // alpha, such as 0.5, reads as not visible.
            get => Math.Abs(_smartButtonsContainer.Alpha) < Single.Epsilon;
            set
            {
                // True hides the buttons (alpha 0) and false shows them (alpha 1). Nothing is
                // written when the state already matches.
                if (IsVolumeVisible != value)
                    _smartButtonsContainer.Alpha = value ? 0 : 1;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Bindings are cleared only on a managed dispose. BindingContext must be non-null by
            // then, which Initialize ensures.
            if (disposing)
            {
                //Clean up all bindings
                BindingContext.ClearAllBindings();
            }
            base.Dispose(disposing);
        }

        public IMvxBindingContext BindingContext { get; set; }

        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }

        /// <summary>
        /// This is a hard cast, so it throws if DataContext holds any other type.
        /// </summary>
        protected CardViewModel ViewModel => (CardViewModel)DataContext;
    }
}
