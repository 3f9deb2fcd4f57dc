/*
 * Keeps Xamarin's linker from stripping members that MvvmCross bindings reach only through
 * reflection, by naming them in ordinary code. What the method bodies do is beside the point. Each
 * Include references the events, properties and constructors that a binding target uses, such as
 * Click, CheckedChange, Text, Hint, Progress and Rating, so these are compiled into the app.
 */
using System;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.IoC;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace Gandalf.Droid
{
    /// <summary>
    /// Preserve with AllMembers keeps this class and every Include method through linking.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class LinkerPleaseInclude
    {
        public void Include(MvxPropertyInjector injector)
        {
            // Assigning to the parameter serves only to reference MvxPropertyInjector's
            // parameterless constructor.
            injector = new MvxPropertyInjector();
        }

        public void Include(Button button)
        {
            // Reading and writing Text inside the handler keeps the Click event and both accessors
            // of Text.
            button.Click += (s, e) => { button.Text = $"{button.Text}"; };
        }

        public void Include(CheckBox checkBox)
        {
            checkBox.CheckedChange += (sender, args) =>
            {
                // References CheckedChange together with the getter and setter of Checked.
                checkBox.Checked = !checkBox.Checked;
            };
        }

        public void Include(Switch @switch)
        {
            @switch.CheckedChange += (sender, args) =>
            {
                @switch.Checked = !@switch.Checked;
            };
        }

        public void Include(View view)
        {
            view.Click += (s, e) => { view.ContentDescription = $"{view.ContentDescription}"; };
        }

        public void Include(TextView text)
        {
            text.AfterTextChanged += (sender, args) => { text.Text = $"{text.Text}"; };
            // Hint is referenced because bindings can target it as well as Text.
            text.Hint = "" + text.Hint;
        }

        public void Include(CheckedTextView text)
        {
            text.AfterTextChanged += (sender, args) => { text.Text = $"{text.Text}"; };
            text.Hint = "" + text.Hint;
        }

        public void Include(CompoundButton cb)
        {
            cb.CheckedChange += (sender, args) => { cb.Checked = !cb.Checked; };
        }

        public void Include(SeekBar sb)
        {
            // Keeps ProgressChanged and both accessors of Progress.
            sb.ProgressChanged += (sender, args) => { sb.Progress = 1 + sb.Progress; };
        }

        public void Include(RadioGroup radioGroup)
        {
            radioGroup.CheckedChange += (sender, args) => { radioGroup.Check(args.CheckedId); };
        }

        public void Include(RadioButton radioButton)
        {
            radioButton.CheckedChange += (sender, args) => { radioButton.Checked = args.IsChecked; };
        }

        public void Include(RatingBar ratingBar)
        {
            ratingBar.RatingBarChange +=
                (sender, args) => { ratingBar.Rating = 0 + ratingBar.Rating; };
        }

        public void Include(Activity act)
        {
            act.Title = "" + act.Title;
        }

        public void Include(System.Collections.Specialized.INotifyCollectionChanged changed)
        {
            // The format call reads each NotifyCollectionChangedEventArgs property that collection
            // bindings inspect.
            changed.CollectionChanged +=
                (s, e) => { string.Format("{0}{1}{2}{3}{4}", e.Action, e.NewItems, e.NewStartingIndex, e.OldItems, e.OldStartingIndex); };
        }

        public void Include(System.Windows.Input.ICommand command)
        {
            // References CanExecuteChanged, CanExecute and Execute, the three ICommand members
            // that command bindings rely on.
            command.CanExecuteChanged += (s, e) =>
            {
                if (command.CanExecute(null))
                    command.Execute(null);
            }
                ;
        }

        public void Include(System.ComponentModel.INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) => { var s = e.PropertyName; };
        }

        public void Include(MvxTaskBasedBindingContext context)
        {
            context.Dispose();
            // Keeps both the instance Dispose and the parameterless constructor of
            // MvxTaskBasedBindingContext.
            new MvxTaskBasedBindingContext().Dispose();
        }

        public void Include(MvxNavigationService service, IMvxViewModelLoader loader)
        {
            // References the MvxNavigationService constructor that takes a view model loader; the
            // first argument is passed as null.
            service = new MvxNavigationService(null, loader);
        }
    }
}
