/*
 * Renders a view model's HTML message in a WebView-based control with fixed side and bottom
 * padding. Bindings push the message text, test identifier, text colour and background colour into
 * the control. Each new text is loaded as an HTML document, sometimes preceded by an embedded font
 * style, and then a parent ListView, if SetParent supplied one, is scrolled back to its first
 * item. While the control is bound but has no text, measuring shrinks it to its bottom padding.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Webkit;

using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.Common.Pages;

using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform.WeakSubscription;
using Gandalf.Droid.Cross.Bindings;
using Color = Android.Graphics.Color;
using Android.Widget;
using Gandalf.ViewModels.Common;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
	public class HtmlMessageControl : WebViewBase<HtmlMessageControl, HtmlMessagePageElementViewModel>
	{
		int _topBottomPadding;
		ListView _listViewParent;

		public HtmlMessageControl(Context context) : base(context)
		{
			Initialize();
		}

		public HtmlMessageControl(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public HtmlMessageControl(Context context, IAttributeSet attrs, int defStyle) :
			base(context, attrs, defStyle)
		{
			Initialize();
		}

		void Initialize()
		{
			// Converts 10 dp and 4 dp to device pixels for the current screen; the 4 dp value is
			// kept in a field because OnMeasure reuses it as the height of an empty message.
			var leftRightPadding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 10, Context.Resources.DisplayMetrics);
			_topBottomPadding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 4, Context.Resources.DisplayMetrics);
			SetPadding(leftRightPadding, 0, leftRightPadding, _topBottomPadding);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			// ContentHeight stays 0 until the page has rendered, so the consent view model is
			// asked to re-evaluate its size only once there is laid-out content.
			if (ContentHeight > 0 &&  ViewModel != null && ViewModel.BaseConsentViewModel != null)
			{
				ViewModel.BaseConsentViewModel.EvaluateSize();
			}

			// A bound control with blank text drops the height the base measure produced and keeps
			// only its bottom padding.
			if (DataContext != null && string.IsNullOrWhiteSpace(HtmlText))
			{
                SetMeasuredDimension(MeasuredWidth, _topBottomPadding);
			}
		}
	    
        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<HtmlMessageControl, HtmlMessagePageElementViewModel> set)
        {
            set.Bind(this).For(v => v.HtmlText).To(vm => vm.Message.Text.Text);

            set.Bind(this).For(v => v.BindTestIdentifier()).To(vm => vm.Message.Text.UITestID);

            set.Bind(this).For("TextColor").To(vm => vm.Message.CurrentColor);
            set.Bind(this).For("BackgroundColor").To(vm => vm.BackgroundColor);

            // Also loads the view model's current text directly, so content is shown as soon as
            // the bindings are prepared.
            UpdateWebContent(ViewModel.Message.Text.Text);
        }


		string _htmlText;
		public string HtmlText 
		{
			get
			{
				return _htmlText;
			}
			set
			{
				this.SetProperty(ref _htmlText, value, UpdateWebContent);
			}
		}

        void UpdateWebContent(string text)
        {
            // When the dark theme's title font name contains ROBOTO no style is added; otherwise a
            // style block that declares a bundled font face and applies it to every element is put
            // in front of the HTML.
            var style = SharedThemeManager.DarkTheme.FontStyles.Title.FullName.ToUpper().Contains("ROBOTO") ? "" : @"<style type=""text/css"">@font-face {font-family: MyFont;src: url(""file:///android_asset/fonts/FSElliotPro-Regular.otf"")}body,* {font-family: MyFont; font-size: medium;}</style>";
            LoadDataWithBaseURL("http://localhost/", style + text, "text/html; charset=utf-8", "UTF-8", "");

            ScrollToTop();

            // A new BrowserIntentWebViewClient is installed on every load.
            SetWebViewClient(new BrowserIntentWebViewClient());
        }

        public void SetParent(ListView listViewParent)
		{
			_listViewParent = listViewParent;
            ScrollToTop();
		}

        /// <summary>
        /// Does nothing until SetParent has supplied a ListView.
        /// </summary>
        private void ScrollToTop() 
        {
            if (_listViewParent != null)
            {
                _listViewParent.SmoothScrollToPosition(0);
            }
        }
    }
}
