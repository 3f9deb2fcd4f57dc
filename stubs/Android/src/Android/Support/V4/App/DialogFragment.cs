// Stand-in for the Android support library (not served): Android.Support.V4.App.DialogFragment, a fragment shown in a dialog.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    /// <summary>
    /// Its view goes into the dialog it makes; the dialog shows while the fragment is started and
    /// is dismissed with its view.
    /// </summary>
    public class DialogFragment : Fragment, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
    {
        public DialogFragment()
        {
        }

        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Dialog Dialog { get; private set; }

        public bool Cancelable { get; set; } = true;

        public bool ShowsDialog { get; set; } = true;

        public int Theme { get; private set; }

        public void SetStyle(int style, int theme) => Theme = theme;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity, Theme);

        public virtual void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();

        public int Show(FragmentTransaction transaction, string tag) => transaction.Add(this, tag).Commit();

        public virtual void Dismiss() => FragmentManager?.BeginTransaction().Remove(this).Commit();

        public void DismissAllowingStateLoss() => Dismiss();

        public virtual void OnDismiss(IDialogInterface dialog)
        {
        }

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        /// <summary>
        /// The dialog is made before the fragment's view (as its layout inflater is), so
        /// OnCreateView finds it.
        /// </summary>
        internal override View PerformCreateView(LayoutInflater inflater, ViewGroup container)
        {
            if (!ShowsDialog)
            {
                return base.PerformCreateView(inflater, container);
            }

            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(Cancelable);
            Dialog.SetOnDismissListener(this);
            Dialog.SetOnCancelListener(this);
            var view = base.PerformCreateView(inflater, container);
            if (view != null)
            {
                Dialog.SetContentView(view);
            }

            return view;
        }

        internal override void PerformStart() => Dialog?.Show();

        internal override void PerformStop() => Dialog?.Hide();

        internal override void PerformDestroyView()
        {
            var dialog = Dialog;
            Dialog = null;
            dialog?.Dismiss();
        }

        void IDialogInterfaceOnDismissListener.OnDismiss(IDialogInterface dialog)
        {
            OnDismiss(dialog);
            if (Dialog != null && IsAdded)
            {
                Dismiss();
            }
        }

        void IDialogInterfaceOnCancelListener.OnCancel(IDialogInterface dialog) => OnCancel(dialog);
    }
}
