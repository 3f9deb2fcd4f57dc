// Stand-in for Mono.Android (not served): Android.App.Dialog, a small window over an activity.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Keeps whether it is showing and what it holds; nothing reaches a screen. The host sees the
    /// dialogs showing (Instrumentation.Dialogs).
    /// </summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private static readonly List<Dialog> ShowingDialogs = new List<Dialog>();

        private IDialogInterfaceOnDismissListener _onDismissListener;
        private IDialogInterfaceOnCancelListener _onCancelListener;
        private bool _dismissed;

        public Dialog(Context context) : this(context, 0)
        {
        }

        /// <summary>
        /// The context and theme id are kept as given; Android wraps the context in a theme wrapper
        /// and, for an id of 0, takes the default dialog theme.
        /// </summary>
        public Dialog(Context context, int themeResId)
        {
            Context = context;
            ThemeResId = themeResId;
            Window = new Window(context);
        }

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public event EventHandler ShowEvent;

        public Context Context { get; }

        public int ThemeResId { get; }

        public Window Window { get; }

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public bool CanceledOnTouchOutside { get; private set; } = true;

        public virtual void SetContentView(View view)
        {
            Window.ContentParent.RemoveAllViews();
            Window.ContentParent.AddView(view);
        }

        public virtual void SetContentView(int layoutResID)
        {
            Window.ContentParent.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, Window.ContentParent);
        }

        public View FindViewById(int id) => Window.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public bool RequestWindowFeature(int featureId) => Window.RequestFeature((WindowFeatures)featureId);

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;

        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => _onDismissListener = listener;

        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => _onCancelListener = listener;

        public virtual void Show()
        {
            if (IsShowing)
            {
                return;
            }

            IsShowing = true;
            _dismissed = false;
            lock (ShowingDialogs)
            {
                ShowingDialogs.Add(this);
            }

            Window.DecorView.DispatchAttachedToWindow();
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Hide() => Unlist();

        private void Unlist()
        {
            IsShowing = false;
            lock (ShowingDialogs)
            {
                ShowingDialogs.Remove(this);
            }
        }

        internal static IReadOnlyList<Dialog> Showing
        {
            get
            {
                lock (ShowingDialogs)
                {
                    return ShowingDialogs.ToList();
                }
            }
        }

        internal static void DismissAll() => Showing.ToList().ForEach(d => d.Dismiss());

        public virtual void Dismiss()
        {
            // A dialog that was never shown still raises DismissEvent and calls its listener here;
            // Android's dismiss returns at once when the dialog is not showing.
            if (_dismissed)
            {
                return;
            }

            _dismissed = true;
            if (Window.DecorView.IsAttachedToWindow)
            {
                Window.DecorView.DispatchDetachedFromWindow();
            }

            Unlist();
            DismissEvent?.Invoke(this, EventArgs.Empty);
            _onDismissListener?.OnDismiss(this);
        }

        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            _onCancelListener?.OnCancel(this);
            Dismiss();
        }
    }
}
