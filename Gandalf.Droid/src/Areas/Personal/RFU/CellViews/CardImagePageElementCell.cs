/*
 * Builds a list cell that shows one image centred inside a full-width card, and binds the card's
 * background colour and the image to a CardImagePageElementViewModel.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Personal.RFU.CellViews
{
    public class CardImagePageElementCell : FrameLayoutBase<CardImagePageElementCell, CardImagePageElementViewModel>
    {
        protected ImageControl _icon;
        protected CardView _card;

        public CardImagePageElementCell(Context context) : base(context) => Initialize();

        void Initialize()
        {
            // The cell fills its parent's width, and its height follows the card.
            LayoutParameters = new ViewGroup.MarginLayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            // Side padding (30) is larger than top and bottom padding (20), so the card is inset
            // from the cell edges; every value passes through GetPxValue before use.
            SetPadding(Context.GetPxValue(30), Context.GetPxValue(20), Context.GetPxValue(30), Context.GetPxValue(20));

            _card = this.InitAndAdd<CardView>();
            // The icon is a child of the card, not of the cell, so the card's background shows
            // around it.
            _icon = _card.InitAndAdd<ImageControl>();
            // Zero elevation removes the card's shadow, so it draws flat against the cell.
            _card.Elevation = 0;

            SetupLayouts();
        }

        void SetupLayouts()
        {
            // The card wraps its height, so it is the icon's height plus twice GetPxValue(20) from
            // the icon's margins.
            _card.AddFrameLayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent).AppendGravity(GravityFlags.Center);
            _icon.AddFrameLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent).AppendGravity(GravityFlags.Center)
                .SetMargins(Context.GetPxValue(20), Context.GetPxValue(20), Context.GetPxValue(20), Context.GetPxValue(20));
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<CardImagePageElementCell, CardImagePageElementViewModel> set)
        {
            // The card colour follows vm.CardColor, and the image follows vm.Image.IconName.
            set.Bind(_card).For("CardBackgroundColor").To(vm => vm.CardColor);
            // ImageSrc is bound on _icon.
            set.Bind(_icon).For("ImageSrc").To(vm => vm.Image.IconName);
        }
    }
}
