/*
 * Hosts an inline rename card whose edit box, icons, colours and error label are bound to a
 * SectionRenameViewModel once the view has been inflated and a data context exists. Child views
 * are looked up in OnFinishInflate, then BindView wires the bindings, either at once or deferred
 * through DelayBind until a data context arrives. Every text change is forwarded to the view
 * model's EditTextChangeCommand. A click on the clear icon runs the bound ClearTextCommand and
 * also asks the input method manager to show the soft keyboard for the edit box.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.ViewModels.Favorites;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    [Register("RenameView")]
    public class RenameView
        : GNRelativeLayout<SectionRenameViewModel>
    {
        #region Data attributes

        private Android.Support.V7.Widget.CardView _cardRenameContainer;
        private Shared.ViewControls.ImageControl _baseIcon;
        private EditText _editText;
        private Shared.ViewControls.ImageControl _centerIcon;
        private Shared.ViewControls.ImageControl _clearTextIcon;
        private Shared.ViewControls.LabelControl _errorLabel;
        /// <summary>
        /// Looked up lazily on the first clear click and then reused.
        /// </summary>
        private InputMethodManager imm;

        #endregion

        #region Constructors

        public RenameView(Context context) : base(context)
        {
            Initialize();
        }

        public RenameView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public RenameView(Context context, IAttributeSet attrs, int defStyle) 
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Lets the layout itself hold focus, including in touch mode, not only the edit box
            // inside it.
            Focusable = true;
            FocusableInTouchMode = true;
        }

        #endregion

        #region Public Methods

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            // These ids must exist in the inflated layout; a missing one leaves its field null and
            // makes BindView fail when it uses it.
            _cardRenameContainer = FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.rename_card);
            _baseIcon = FindViewById<Shared.ViewControls.ImageControl>(Resource.Id.rename_base_icon);
            _centerIcon = FindViewById<Shared.ViewControls.ImageControl>(Resource.Id.rename_ic_center);
            _editText = FindViewById<EditText>(Resource.Id.rename_edit_txt);
            _clearTextIcon = FindViewById<Shared.ViewControls.ImageControl>(Resource.Id.rename_clear_icon);
            _errorLabel = FindViewById<Shared.ViewControls.LabelControl>(Resource.Id.rename_error_label);


            // With no data context yet, DelayBind queues BindView to run once the context is set,
            // so the bindings are created only after the view model exists.
            if (DataContext != null)
            {
                BindView();
            }
            else
            {
                this.DelayBind(BindView);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Bind the view
        /// </summary>
        private void BindView()
        {
            // Guards the deferred call as well, so a context that is still null leaves the view
            // unbound instead of throwing.
            if (DataContext == null)
            {
                return;
            }

            var bindingSet = this.CreateBindingSet<RenameView, SectionRenameViewModel>();
            bindingSet.Bind(_cardRenameContainer).For("CardBackgroundColor").To(x => x.CardViewBackgroundColor);
            bindingSet.Bind(_baseIcon).To(x => x.BaseIcon);
            bindingSet.Bind(_centerIcon).To(x => x.CenterIcon);
            // Two-way, so typing writes FavoriteViewModel.Name and changes made to the name in the
            // view model are written back into the box.
            bindingSet.Bind(_editText).For(et => et.Text).To(x => x.FavoriteViewModel.Name).TwoWay();
            // The text colour follows the base icon's NormalColor, so text and icon stay the same
            // colour.
            bindingSet.Bind(_editText).For("TextColor").To(x => x.BaseIcon.NormalColor);
            bindingSet.Bind(_clearTextIcon).To(x => x.ClearTextIcon);
            // The click binding runs alongside the OnClearTextClick handler attached below; one
            // tap runs both the command and the handler.
            bindingSet.Bind(_clearTextIcon).For("Click").To(x => x.ClearTextCommand);
            bindingSet.Bind(_errorLabel).To(x => x.ErrorLabel);
            bindingSet.Apply();

            _baseIcon.Visibility = ViewStates.Visible;
            // Fires after every change, including text written by the two-way binding, so the
            // command sees each new value; the null check skips it while no view model is set.
            _editText.AfterTextChanged += delegate {
                ViewModel?.EditTextChangeCommand.Execute(_editText.Text);
            };

            _editText.SetTextStyle(SharedThemeManager.LightTheme.FontStyles.CardTitle1EditActive);
            _clearTextIcon.Click += OnClearTextClick;
        }

        #endregion

        #region EventHandler

        private void OnClearTextClick(object sender, System.EventArgs e)
        {
            if (imm == null)
            {
                imm = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
            }
            // Implicit is a request rather than a forced show; the system can decline to open the
            // keyboard.
            imm.ShowSoftInput(_editText, ShowFlags.Implicit);
            _editText.FocusableInTouchMode = true;
        }

        #endregion

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the handler attached in BindView before the base class disposes the
                // view.
                _clearTextIcon.Click -= OnClearTextClick;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
