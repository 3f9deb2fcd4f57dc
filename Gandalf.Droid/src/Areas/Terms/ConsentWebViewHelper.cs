/*
 * Listens to a list's scrolling and writes two flags to a page view model: whether the list still
 * has content below the visible area, and whether the user has stopped scrolling at the end.
 * Nothing happens until the list's web view has been measured. OnEvaluateViewSize marks new
 * content, so the next scroll that finds more room below clears the at-bottom flag.
 */
using System;
using Gandalf.Droid.Extensions;
using Android.Runtime;
using Android.Widget;
using Android.Webkit;
using Java.Lang;
using Gandalf.ViewModels.Common.Pages;

namespace Gandalf.Droid.Areas.Terms
{
    public class ConsentWebViewHelper : Java.Lang.Object, AbsListView.IOnScrollListener
    {
        private PageViewModelBase _viewModel;
        /// <summary>
        /// Set by OnEvaluateViewSize and reset by the first OnScroll that can still scroll down.
        /// </summary>
        private bool newContent = false;

        public ConsentWebViewHelper(PageViewModelBase viewModel)
        {
            _viewModel = viewModel;
        }

        private bool IsWebViewReady(WebView webView)
        {
            return webView != null && webView.MeasuredHeight > 0;
        }

        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            var webView = view.FindWebViewInList();

            if (!IsWebViewReady(webView))
                return;

            // CanScrollList(1) is true while content remains below the visible area.
            if (view.CanScrollList(1))
            {
                _viewModel.IsScrollNecesarry = true;
                if (newContent)
                {
                    _viewModel.IsScrollAtBottom = false;
                    newContent = false;
                }
            }
            else
            {
                _viewModel.IsScrollNecesarry = false;
            }
        }

        public void OnScrollStateChanged(AbsListView view, [GeneratedEnum] Android.Widget.ScrollState scrollState)
        {
            // This only sets the at-bottom flag; it is cleared in OnScroll after new content
            // arrives.
            if (!view.CanScrollList(1) && scrollState == Android.Widget.ScrollState.Idle)
            {
                _viewModel.IsScrollAtBottom = true;
            }
        }

        public void OnEvaluateViewSize(object sender, EventArgs e)
        {
            newContent = true;
        }
    }
}
