/*
 * RecyclerView adapter for the home top carousel that sizes items so about 4.36 of them span the
 * carousel width, and tags program items with nudge data. OnCreateViewHolder records the parent
 * width and gives each holder its own binding context. InflateViewForHolder then applies the
 * computed width, and OnViewAttachedToWindow applies it again via the layout manager.
 * OnBindViewHolder passes the bound item to SetupNudgeTag, which matches it against the
 * NudgingManager singleton's entries.
 */
using System;
using System.Collections.Specialized;
using MvvmCross.Platform;
using Android.Views;
using MvvmCross.Binding.ExtensionMethods;
using Gandalf.Droid.Extensions;
using Gandalf.Home.Program;
using Gandalf.Nudging;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Binding.Droid.Views;
using Android.Support.V7.Widget;
using static Android.Support.V7.Widget.RecyclerView;
using MvvmCross.Binding.Droid.BindingContext;

namespace Gandalf.Droid.Areas.Home.TopCarousel
{
    public class TopCarouselAdapter : MvxRecyclerAdapter
    {
        protected IMvxAndroidBindingContext _bindingContext;
        protected LayoutManager _layoutManager;
        protected int _topCarouselWidth;
        NudgingManager _nudgingManager;

        /// <summary>
        /// A fractional count, so part of the next item stays visible.
        /// </summary>
        internal const float VisibleElements = 4.36f;


        public TopCarouselAdapter(IMvxAndroidBindingContext bindingContext, LayoutManager layoutManager)
        {
            _bindingContext = bindingContext;
            _layoutManager = layoutManager;
            _nudgingManager = Mvx.GetSingleton<NudgingManager>();
        }

        public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // CalculateItemWidth reads this, so widths stay 0 until the first holder is created.
            _topCarouselWidth = parent.MeasuredWidth;

            var bindingContext = new MvxAndroidBindingContext(parent.Context, _bindingContext.LayoutInflaterHolder);

            return new MvxRecyclerViewHolder(InflateViewForHolder(parent, viewType, bindingContext), bindingContext)
            {
                Click = ItemClick,
                LongClick = ItemLongClick,
            };
        }

        protected override View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext)
        {
            var view = base.InflateViewForHolder(parent, viewType, bindingContext);
            view.LayoutParameters.Width = CalculateItemWidth();
            return view;

        }

        public override void OnBindViewHolder(ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            if (!(holder is MvxRecyclerViewHolder mvxViewHolder))
            {
                return;
            }

            SetupNudgeTag(mvxViewHolder.ItemView, mvxViewHolder.DataContext);
        }

        private int CalculateItemWidth()
        {
            // Example: width 1080 with 10 items gives 1080 / 4.36, about 247; with 3 items it
            // gives 360, so the items fill the width.
            return (int)(_topCarouselWidth / Math.Min(VisibleElements, ItemsSource.Count()));
        }

        public override void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            // Calls the parameterless base, so e is dropped and every change becomes a full
            // refresh.
            base.NotifyDataSetChanged();
        }

        public override void OnViewAttachedToWindow(Java.Lang.Object holder)
        {
            base.OnViewAttachedToWindow(holder);
            var viewHolder = (ViewHolder)holder;
            // Looks the view up by adapter position; it can be null, for example when the position
            // is not laid out.
            var view = _layoutManager.FindViewByPosition(viewHolder.AdapterPosition);

            if (view != null)
            {
                view.LayoutParameters.Width = CalculateItemWidth();
            }
        }

        void SetupNudgeTag(View view, object dataContext)
        {
            if (!(dataContext is ProgramItemViewModel programItemViewModel))
            {
                return;
            }

            foreach (var nudgeInfo in _nudgingManager.NudgeFunctionalInfo)
            {
                // Matches only items with no Favorite. The first match sets the tag and stops.
                // Each mismatch before it sets the tag to 0, and an empty list leaves the tag as
                // it was.
                if ((long)(ulong)programItemViewModel.EnvironmentId == nudgeInfo.EnvironmentID &&
                    programItemViewModel.Favorite == null)
                {
                    view.Tag = nudgeInfo.NudgeItem.ToNudgeItemTag();
                    return;
                }
                else
                {
                    view.Tag = 0;
                }
            }
        }


    }

}
