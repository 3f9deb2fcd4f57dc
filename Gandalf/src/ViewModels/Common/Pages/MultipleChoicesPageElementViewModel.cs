/*
 * A choice element that acts as a header. When selected, it shows a divider and its child choices
 * beneath it and tracks them in its own selection manager; when deselected, it removes and
 * untracks them. The first selected child is mirrored into SelectedValue and SelectedChild, and
 * navigation stays blocked until the header and at least one child are selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gandalf.Classes;
using Gandalf.Managers;

namespace Gandalf.ViewModels.Common.Pages
{
    /// <summary>
    /// Empty, so a type check against it matches a header of any T.
    /// </summary>
    public interface IMultipleChoiceHeaderPageElementViewModel
    {
    }

    public class MultipleChoiceHeaderPageElementViewModel<T> : ChoicePageElementViewModel<T>, IMultipleChoiceHeaderPageElementViewModel
    {
        private readonly ChoicePageElementViewModel<T>[] children;
        private readonly SelectionManager selectionManager;

        private ChoicePageElementViewModel<T> selectedChild;

        readonly DividerPageElementViewModel Divider;

        /// <summary>
        /// When children is null, no selection handler is attached and
        /// UpdateNavigationOnSelectedChanged stays on, so the element behaves like a plain choice
        /// whose blocking follows its own IsSelected.
        /// </summary>
        public MultipleChoiceHeaderPageElementViewModel(StringsIds text, T value, ChoicePageElementViewModel<T>[] children = null) : base(text, value)
        {
            this.children = children;

            Text = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft,
                Text = text,
            };

            Divider = new DividerPageElementViewModel();

            selectionManager = new SelectionManager(this, false);

            if(children != null)
            {
                UpdateNavigationOnSelectedChanged = false;
                selectionManager.SelectionChanged += (object sender, EventArgs e) =>
                {
                    BlocksNavigation = selectionManager.SelectedItemsCount < 1;
                    // An empty selection, or a first item that is not a
                    // ChoicePageElementViewModel<T>, resets SelectedValue to default(T) and
                    // SelectedChild to null.
                    if(selectionManager.SelectedItems.FirstOrDefault() is ChoicePageElementViewModel<T> selectedChoiceModel)
                    {
                        SelectedValue = selectedChoiceModel.SelectedValue;
                        SelectedChild = selectedChoiceModel;
                    }
                    else
                    {
                        SelectedValue = default(T);
                        SelectedChild = null;
                    }
                };
            }
        }

        public ChoicePageElementViewModel<T> SelectedChild
        {
            get => selectedChild;
            private set
            {
                selectedChild = value;
                RaisePropertyChanged(nameof(SelectedChild));
            }
        }

        protected override void OnSelectedChanged()
        {
            base.OnSelectedChanged();

            if(children != null)
            {
                if(IsSelected)
                {
                    // Adding the divider first puts it ahead of the children in ChildElements.
                    // Each add or remove raises ChildAdded or ChildRemoved, which is how the
                    // owning page inserts or drops them.
                    ChildElements.Add(Divider);
                }
                else
                {
                    ChildElements.Remove(Divider);
                }

                foreach(var child in children)
                {
                    if(IsSelected)
                    {
                        ChildElements.Add(child);
                        selectionManager.Track(child);
                    }
                    else
                    {
                        ChildElements.Remove(child);
                        selectionManager.UnTrack(child);
                    }
                }

                // Example: a selected header with no child selected gives !true || !false = true,
                // so navigation is blocked. A deselected header is blocked whatever the children
                // hold, since they were just untracked.
                this.BlocksNavigation = !IsSelected || !(selectionManager.SelectedItemsCount > 0);
            }
        }
    }
}
