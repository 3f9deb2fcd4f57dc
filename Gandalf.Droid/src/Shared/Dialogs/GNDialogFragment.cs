/*
 * Builds a modal dialog whose title, message, icon, background, test identifier, button
 * orientation and buttons all come from a DialogViewModel through MvvmCross bindings. OnCreateView
 * inflates the layout and applies the binding set, and the Buttons binding feeds AddButtons.
 * AddButtons rebuilds the button panel captured during inflation. OnCreateDialog makes the dialog
 * untitled and non-cancelable. OnStart adjusts the window each time the fragment starts, moving it
 * to the top when the view model gives a vertical offset.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf;
using Gandalf.Droid;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Cross.Converters;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Support.V4;
using Newtonsoft.Json.Linq;

namespace Gandalf.Droid.Shared.Dialogs
{
    [Register("gandalf.droid.shared.dialogs.GNDialogFragment")]
    public class GNDialogFragment : MvxDialogFragment<DialogViewModel>
    {
		/// <summary>
		/// Assigned in OnCreateView; AddButtons uses it, so buttons can only be added once the view
		/// has been inflated.
		/// </summary>
		private LinearLayout _buttonsContainer;
		/// <summary>
		/// The same instance is passed for every button that AddButtons adds.
		/// </summary>
		private LinearLayout.LayoutParams _buttonLayoutParams;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Runs before BindingInflate and CreateBindingSet, which use the fragment's binding
			// context.
			EnsureBindingContextSet(savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.dialog_base, container);

			var titleLabel 	= view.FindViewById<LabelControl>(Resource.Id.txt_title);
            var messageLabel = view.FindViewById<LabelControl>(Resource.Id.txt_message);
            _buttonsContainer = view.FindViewById<LinearLayout>(Resource.Id.button_panel);
            var divider = view.FindViewById<View>(Resource.Id.line_divider);
			var icon = view.FindViewById<ImageControl>(Resource.Id.icon);

            // With ShowDividers.Middle the line is drawn only between buttons, never before the
            // first or after the last.
            _buttonsContainer.SetDividerDrawable(CreateDividerDrawable());
            _buttonsContainer.ShowDividers = ShowDividers.Middle;
			_buttonLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

			divider.SetBackgroundColor(SharedThemeManager.LightTheme.Divider.ToDroidColor(1));


            var bindingSet = this.CreateBindingSet<GNDialogFragment, DialogViewModel>();

            bindingSet.Bind(view)                .For(v => v.BindTestIdentifier()).To(vm => vm.DialogUITestID);
            bindingSet.Bind(titleLabel)          .To(vm => vm.TitleViewModel);
            bindingSet.Bind(view)                .For("BackgroundColor").To(vm => vm.BackgroundColor).WithConversion("DroidColorFromColor");
            bindingSet.Bind(messageLabel)        .To(vm => vm.MessageViewModel);
            bindingSet.Bind(icon)                .To(vm => vm.Icon);
            // AddButtons reads this orientation, so button sizing follows whatever orientation the
            // panel has when the buttons arrive.
            bindingSet.Bind(_buttonsContainer)   .For(t => t.Orientation).To(vm => vm.Orientation).SetValueConverter(typeof(OrientationValueConverter));
            // Targets this fragment's own Buttons property, so each update of the view model's
            // list runs AddButtons.
            bindingSet.Bind()                    .For(t => t.Buttons).To((vm => vm.Buttons));

            bindingSet.Apply();

			return view;
		}

		private Drawable CreateDividerDrawable()
        {
            var drawable = new GradientDrawable();
            drawable.SetShape(ShapeType.Rectangle);

			drawable.SetColor(SharedThemeManager.LightTheme.Divider.ToDroidColor(1).ToArgb());

			// Both dimensions use the same GetPxValue(1) size, so the divider is equally thin in a
			// horizontal or a vertical panel.
			drawable.SetSize(Context.GetPxValue(1), Context.GetPxValue(1));
			return drawable;
        }

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var dialog = base.OnCreateDialog(savedInstanceState);
			dialog.Window.Attributes.WindowAnimations = Resource.Style.dialogAnimation;
			dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);

			// Together with Cancelable = false, neither an outside touch nor the back key closes
			// the dialog.
			dialog.SetCanceledOnTouchOutside(false);
			this.Cancelable = false;

			return dialog;
		}

        public override void OnStart()
        {
            base.OnStart();

            RemoveDimAroundDialog();

            // Without a view model or a YOffset the window keeps its default placement.
            if (ViewModel != null)
            {
				if (ViewModel.YOffset.HasValue){
					{
	                    PositionDialogBasedOnVievModel();
				    }
                }
            }

        }

        private void RemoveDimAroundDialog()
		{
			// Attributes are read, changed and assigned back, because editing the copy alone does
			// not update the window.
			var window = Dialog.Window;
			var windowParams = window.Attributes;

                        windowParams.DimAmount =  0;
                        windowParams.Flags |=  WindowManagerFlags.DimBehind;
            window.Attributes = windowParams;
		}

		private void PositionDialogBasedOnVievModel()
		{
			Dialog.Window.SetGravity(GravityFlags.CenterHorizontal | GravityFlags.Top);
			var windowParams = Dialog.Window.Attributes;
			// Top gravity makes Y a distance from the top of the screen; a YOffset of 20 on a
			// display with density 2 gives Y = 40 pixels.
			windowParams.Y = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, ViewModel.YOffset.Value,
				Resources.DisplayMetrics);
			Dialog.Window.Attributes = windowParams;
		}

		private  void AddButtons(List<DialogButtonViewModel> buttons)
		{
			// Clearing the panel first makes each assignment replace the old buttons; a null list
			// throws at the foreach.
			_buttonsContainer.RemoveAllViews();

			foreach (var buttonViewModel in buttons)
			{
				var button = new ButtonControl(Context);
				button.DataContext = buttonViewModel;

				//divide the buttons horizontally
				if (_buttonsContainer.Orientation == Orientation.Horizontal)
				{
					// Weight 1 with width 0 shares the row evenly: three buttons each get a third
					// of the width.
					_buttonLayoutParams.Weight = 1;
					_buttonLayoutParams.Width = 0;
				}

				_buttonsContainer.AddView(button, _buttonLayoutParams);
			}
		}

		public List<DialogButtonViewModel> Buttons
		{
			get { return null; }
			set { AddButtons(value); }
		}
    }
}
