/*
 * Draws a horizontal row of page-indicator dots, one image per page of a ViewPager's adapter.
 * SetViewPager reads the page count once and builds the dots. It marks the first dot as selected,
 * then subscribes to PageSelected so the highlighted dot follows the current page. The dot array
 * and the count are shared between that setup and the event handler.
 */
using Android.Content;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Widget;

namespace Gandalf.Droid.Areas.TestPage
{
    public class DotsView : LinearLayout
	{
		private int _numberOfItems;
		ImageView[] dots;

		public DotsView(Context context)
			: base(context)
		{
			Initialize();
		}

		public DotsView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			Initialize();
		}

		public DotsView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			Initialize();
		}

		/// <summary>
		/// Every constructor calls this, so the dots run left to right even if the XML sets another
		/// orientation.
		/// </summary>
		private void Initialize()
		{
			Orientation = Android.Widget.Orientation.Horizontal;
		}

		public void SetViewPager(ViewPager viewPager)
		{
			_numberOfItems = viewPager.Adapter.Count;

			// With zero pages the view stays empty and no handler is attached, which also keeps
			// dots[0] from being indexed.
			if (_numberOfItems == 0)
			{
				return;
			}

			dots = new ImageView[_numberOfItems];
			for (int i = 0; i < _numberOfItems; i++)
			{
				dots[i] = new ImageView(Context);
				dots[i].SetImageDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.nonselecteditem_dot));
				// Each dot is as wide as its drawable, 100 pixels tall, with 4 pixels of margin on
				// each side.
				var layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, 100);
				layoutParams.SetMargins(4, 0, 4, 0);
				dots[i].LayoutParameters = layoutParams;
				AddView(dots[i]);
			}

			dots[0].SetImageDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.selecteditem_dot));

			// Resets every dot, then highlights the new position; moving to page 2 of 7 leaves
			// only dots[2] selected.
			viewPager.PageSelected += (object sender, ViewPager.PageSelectedEventArgs e) =>
			{
				for (int i = 0; i < _numberOfItems; i++)
				{
					dots[i].SetImageDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.nonselecteditem_dot));
				}

				dots[e.Position].SetImageDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.selecteditem_dot));
			};
		}
	}
}
