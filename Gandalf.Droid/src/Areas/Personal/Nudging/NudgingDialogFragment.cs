/*
 * Shows a translucent full-screen dialog that dims the screen except for rectangles supplied by
 * the view model, and places a card with title, message and buttons next to the first rectangle,
 * with an arrow pointing at it. Bindings push rectangles, direction and colours into this
 * fragment's properties. The NudgeRectangles setter turns each rectangle into a hole.
 * SetupDialogAndHoles adds the overlay and a global-layout handler, which places the arrow and
 * card once view sizes are known. Bindings are applied before setup, so rectangles pushed by the
 * binding are already holes when the overlay receives them.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Nudging;
using Gandalf.ViewModels.Nudging;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using static Android.Views.ViewGroup;

namespace Gandalf.Droid.Areas.Personal.Nudging
{

    [Android.Runtime.Register("gandalf.droid.areas.personal.nudging.NudgingDialogFragment")]
    public class NudgingDialogFragment : MvxDialogFragment<NudgingDialogViewModel>
    {
        public static int ARROW_LEFT = 0;
        public static int ARROW_RIGHT = 1;
        public static int ARROW_TOP = 2;
        public static int ARROW_BOTTOM = 3;

        #region Contols & Properties
        LabelControl title;
        LabelControl message;

        /// <summary>
        /// One RectF per nudge rectangle, in left/top/right/bottom form; the NudgeRectangles setter
        /// builds it and the overlay uses it for its cut-outs.
        /// </summary>
        RectF[] holes;

        ImageView arrow_left;
        ImageView arrow_top;
        ImageView arrow_right;
        ImageView arrow_bottom;

        CardView dlg;
        Shared.TalriVia.HorizontalEqualLayout buttonsContainer;

        NudgeRectangle[] nudgeRectangles;
        NudgeDirection nudgeDirection;
        #endregion

        #region Lifecycle
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // The translucent, title-less theme lets the screen show through around the card and
            // overlay, and the popup style animates the window in and out.
            var dialog = new Android.App.Dialog(Activity, Android.Resource.Style.ThemeTranslucentNoTitleBar)
            {
                Window =
                {
                    Attributes =
                    {
                        WindowAnimations = Resource.Style.AnimationScreenPopup2
                    }
                }
            };
            return dialog;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            base.OnCreateView(inflater, container, savedInstanceState);
            base.EnsureBindingContextSet(savedInstanceState);

            var root = this.BindingInflate(Resource.Layout.dialog_nudging_content, container);

            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            Cancelable = true;

            title = root.FindViewById<LabelControl>(Resource.Id.dialog_nudging_title);
            message = root.FindViewById<LabelControl>(Resource.Id.dialog_nudging_message);

            dlg = root.FindViewById<CardView>(Resource.Id.dialogCardView);

            dlg.PreventCornerOverlap = false;
            dlg.UseCompatPadding = true;
            // Converts 5 dp to pixels, for example 10 px at density 2.
            dlg.Radius = 5 * Resources.DisplayMetrics.Density; // retrieve cornerRadius in dp
            dlg.Elevation = 0;

            buttonsContainer = root.FindViewById<Shared.TalriVia.HorizontalEqualLayout>(Resource.Id.nudging_buttons_container);

            buttonsContainer.ShowDividers = true;
            buttonsContainer.DividerColor = SharedThemeManager.LightTheme.Divider.ToDroidColor(1f);
            buttonsContainer.ItemTemplateId = Resource.Layout.nudging_button_text_cell;

            // Set the bindings
            var set = this.CreateBindingSet<NudgingDialogFragment, NudgingDialogViewModel>();
            set.Bind(title).To(vm => vm.TitleViewModel);
            set.Bind(message).To(vm => vm.MessageViewModel);
            set.Bind(this).For(t => t.NudgeRectangles).To(vm => vm.NudgeRectangles);
            set.Bind(this).For(t => t.NudgeDirection).To(vm => vm.NudgeDirection);
            set.Bind(this).For(t => t.CardColor).To(vm => vm.BackgroundColor);
            set.Bind(this).For(t => t.ButtonsColor).To(vm => vm.ButtonBackgroundColor);
            set.Bind(buttonsContainer).For(t => t.ItemsSource).To(vm => vm.Buttons);

            // Apply pushes the current view model values into the properties bound above, such as
            // NudgeRectangles, before SetupDialogAndHoles reads them.
            set.Apply();

            SetupDialogAndHoles(root);

            return root;
        }

        /// <summary>
        /// Setting the colour also stores it in bgColor, which tints the top, left and right arrows
        /// so they match the card.
        /// </summary>
        public Android.Graphics.Color CardColor { get { return Android.Graphics.Color.AliceBlue; } set { dlg.SetCardBackgroundColor(value.ToArgb()); bgColor = value; } }
        Android.Graphics.Color bgColor = Android.Graphics.Color.ParseColor("#6D6D72");
        Android.Graphics.Color bgColorButtons = Android.Graphics.Color.ParseColor("#6D6D72");
        /// <summary>
        /// The stored bgColorButtons tints only the bottom arrow.
        /// </summary>
        public Android.Graphics.Color ButtonsColor { get { return Android.Graphics.Color.AliceBlue; } set { buttonsContainer.SetBackgroundColor(value); bgColorButtons = value; } }


        private void SetupDialogAndHoles(View view)
        {
            //main igraphical elements
            FrameLayout parentView = view.FindViewById<FrameLayout>(Resource.Id.activity_main_content_fragment);

            // Adding the overlay with the rectangles to parent view
            OverlayWithHoles drawingView = new OverlayWithHoles(Activity, null);
            // Index 0 puts the overlay behind the existing children, so the card and arrows are
            // drawn on top of it.
            parentView.AddView(drawingView, 0);
            drawingView.SetHoles(holes);

            // Runs on every global layout pass. Views made visible here can still report zero size
            // on the first pass, so positions settle on later passes.
            parentView.ViewTreeObserver.GlobalLayout += (object sender, EventArgs args) =>
            {
                if (NudgeRectangles == null)
                {
                    return;
                }
                if (NudgeRectangles.Length > 0)
                {
                    // For Left_Right the arrow goes above or below the first rectangle, depending
                    // on whether the rectangle lies in the lower or upper half of the parent.
                    if (NudgeDirection.Equals(NudgeDirection.Left_Right))
                    {
                        if (NudgeRectangles[0].NudgeWindowY > parentView.Height / 2)
                        {
                            arrow_bottom = view.FindViewById<ImageView>(Resource.Id.arrow_bottom);
                            arrow_bottom.Visibility = ViewStates.Visible;
                            arrow_bottom.SetColorFilter(bgColorButtons);

                            // Skips placement until the arrow has been measured after being made
                            // visible.
                            if (arrow_bottom.Height > 0)
                            {
                                // Centres the arrow horizontally on the rectangle. With X=100,
                                // width 200 and an arrow 40 wide, the arrow goes to X=180.
                                arrow_bottom.SetX(NudgeRectangles[0].NudgeWindowX + (NudgeRectangles[0].NudgeWindowWidth - arrow_bottom.Width) / 2);
                                // Puts the arrow a quarter of its height above the rectangle. With
                                // Y=600 and arrow height 40, the arrow goes to Y=550.
                                arrow_bottom.SetY(NudgeRectangles[0].NudgeWindowY - arrow_bottom.Height * 5 / 4);

                                ((MarginLayoutParams)dlg.LayoutParameters).LeftMargin = arrow_bottom.Width;
                                ((MarginLayoutParams)dlg.LayoutParameters).RightMargin = arrow_bottom.Width;
                                // The card's bottom overlaps the arrow by a quarter of the arrow
                                // height. With the arrow at 550, a card 300 high and the arrow 40
                                // high, the card goes to Y=260.
                                dlg.SetY(arrow_bottom.GetY() - dlg.Height + arrow_bottom.Height / 4);
                                dlg.RequestLayout();
                            }
                        }
                        else
                        {
                            arrow_top = view.FindViewById<ImageView>(Resource.Id.arrow_top);
                            arrow_top.Visibility = ViewStates.Visible;
                            arrow_top.SetColorFilter(bgColor);

                            if (arrow_top.Height > 0)
                            {
                                // The bottom edge of the first rectangle, from which the arrow and
                                // card below it are placed.
                                int arrowTopPosY = (int)(NudgeRectangles[0].NudgeWindowY + NudgeRectangles[0].NudgeWindowHeight);
                                arrow_top.SetX(NudgeRectangles[0].NudgeWindowX + (NudgeRectangles[0].NudgeWindowWidth - arrow_top.Width) / 2);
                                arrow_top.SetY(arrowTopPosY + arrow_top.Height / 4);

                                ((MarginLayoutParams)dlg.LayoutParameters).LeftMargin = arrow_top.Width;
                                ((MarginLayoutParams)dlg.LayoutParameters).RightMargin = arrow_top.Width;
                                // The arrow spans from a quarter to five quarters of its height
                                // below the rectangle, so a card starting one arrow height below
                                // overlaps the arrow by a quarter.
                                dlg.SetY(arrowTopPosY + arrow_top.Height);
                                dlg.RequestLayout();
                            }
                        }
                    }
                    else
                    {
                        //----------------------------------------Arrow Left/Right---------------------------------------------
                        int y = (int)(NudgeRectangles[0].NudgeWindowY + (0.5) * (NudgeRectangles[0].NudgeWindowHeight - dlg.Height));
                        ((MarginLayoutParams)dlg.LayoutParameters).TopMargin = y;
                        int loopID = 0;

                        foreach (NudgeRectangle rect in nudgeRectangles)
                        {

                            // A rectangle whose X lies past half the card width gets an arrow on
                            // the card's right; otherwise it gets one on the left. Each rectangle
                            // is checked, so both arrows can end up visible.
                            if (NudgeRectangles[loopID].NudgeWindowX > dlg.Width / 2)
                            {
                                arrow_right = view.FindViewById<ImageView>(Resource.Id.arrow_right);
                                arrow_right.Visibility = ViewStates.Visible;
                                arrow_right.SetColorFilter(bgColor);
                                // Centres the arrow vertically on the card.
                                arrow_right.SetY(dlg.Top + (dlg.Height - arrow_right.Height) / 2);
                                // The arrow's left edge sits a quarter of its width inside the
                                // card's right edge, so three quarters of it stick out.
                                arrow_right.SetX(dlg.Left + dlg.Width - arrow_right.Width / 4);

                            }
                            else
                            {
                                arrow_left = view.FindViewById<ImageView>(Resource.Id.arrow_left);
                                arrow_left.Visibility = ViewStates.Visible;
                                arrow_left.SetColorFilter(bgColor);
                                arrow_left.SetY(dlg.Top + (dlg.Height - arrow_left.Height) / 2);
                                // Three quarters of the arrow's width lie left of the card, so it
                                // overlaps the card by a quarter.
                                arrow_left.SetX(dlg.Left - arrow_left.Width * 3 / 4);
                            }
                            loopID++;
                        }
                        // Side margins of twice the arrow width leave room for an arrow on either
                        // side. The left arrow's width is used when that arrow was found.
                        int dlgMargin = (arrow_left != null ? arrow_left.Width : arrow_right.Width) * 2;
                        ((MarginLayoutParams)dlg.LayoutParameters).LeftMargin = dlgMargin;
                        ((MarginLayoutParams)dlg.LayoutParameters).RightMargin = dlgMargin;
                        dlg.RequestLayout();

                    }
                }
            };
        }

        #endregion

        /// <summary>
        /// Replaces the rectangles and rebuilds holes, converting X, Y, width and height to left,
        /// top, right and bottom: X=100, Y=600, W=200, H=80 gives (100, 600, 300, 680).
        /// </summary>
        public NudgeRectangle[] NudgeRectangles { get { return nudgeRectangles; } set { nudgeRectangles = value; holes = new RectF[nudgeRectangles.Length]; int holeId = 0; foreach (NudgeRectangle rect in nudgeRectangles) holes[holeId++] = new RectF(rect.NudgeWindowX, rect.NudgeWindowY, rect.NudgeWindowX + rect.NudgeWindowWidth, rect.NudgeWindowY + rect.NudgeWindowHeight); } }
        /// <summary>
        /// Read by the layout handler to choose between above/below placement (Left_Right) and
        /// left/right placement (any other value).
        /// </summary>
        public NudgeDirection NudgeDirection { get { return nudgeDirection; } set { nudgeDirection = value; } }
    }
}
