/*
 * Keeps a list of toggle choices for a picker element, registers each one with a selection manager
 * that does not allow multi-select, and turns that manager's selection changes into this element's
 * navigation blocking. Subclasses build options through CreateAndAddChoice, and SelectedChoice
 * reads the first selected toggle. Dispose detaches the handler and releases the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Gandalf.Classes;
using Gandalf.Managers;

namespace Gandalf.ViewModels.Common.Pages
{
    /// <summary>
    /// Abstract base class for a collection of <see cref="ToggleViewModel{T}"/> that maintains a single selection
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class BasePickerViewModel<T> : ChoicePageElementViewModel<T>
    {
        /// <summary>
        /// Toggles reach this list only through CreateAndAddChoice, which also tracks them; adding
        /// to the list directly would skip the selection manager.
        /// </summary>
        protected List<ToggleViewModel<T>> Choices { get; private set; } = new List<ToggleViewModel<T>>();

        protected BasePickerViewModel()
        {
            SelectionManager = new SelectionManager(this, false)
            {
                AllowMultiSelect = false
            };
            // Turned off so this element's own IsSelected does not overwrite BlocksNavigation;
            // blocking then comes only from OnSelectionChanged.
            UpdateNavigationOnSelectedChanged = false;
            SelectionManager.SelectionChanged += SelectionManager_SelectionChanged;
        }


        /// <summary>
        /// Calculates <see cref="BlocksNavigation"/> base on <see cref="SelectionManager.SelectedItemsCount"/>
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            BlocksNavigation = SelectionManager.SelectedItemsCount < 1;
        }

        /// <summary>
        /// Gets the child choices that can be selected
        /// </summary>
        public IEnumerable<ToggleViewModel<T>> ChoiceElements => Choices.AsEnumerable();


        protected SelectionManager SelectionManager { get; private set; }

        /// <summary>
        /// Gets a collection of currently selected choices
        /// </summary>
        public IEnumerable<T> SelectedValues
        {
            get
            {
                if(!SelectionManager.AllowMultiSelect)
                {
                    yield break;
                }
                foreach (var item in Choices.Where(x => x.IsSelected))
                {
                    yield return item.SelectedValue;
                }
            }
        }

        /// <summary>
        /// Gets the currently selected choice
        /// </summary>
        public T SelectedChoice
        {
            get
            {
                var choice = Choices.FirstOrDefault(x => x.IsSelected);
                // With no toggle selected the result is default(T), such as 0 for int or null for
                // a reference type, and this cannot be told apart from a choice whose value is
                // that default.
                return choice is null ? default(T) : choice.SelectedValue;
            }
        }

        /// <summary>
        /// The toggle is not put into ChildElements here, so the caller decides where it is shown;
        /// the returned item lets the caller place it or adjust it.
        /// </summary>
        protected ToggleViewModel<T> CreateAndAddChoice(StringsIds text, T value, string selectedIconName = null, string unselectedIconName = null, uint EnvironmentID = 0)
        {
            var item = new ToggleViewModel<T>(text, value, selectedIconName, unselectedIconName, EnvironmentID);

            Choices.Add(item);
            SelectionManager.Track(item);

            return item;
        }

        private void SelectionManager_SelectionChanged(object sender, EventArgs e)
        {
            OnSelectionChanged();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The null check makes a second Dispose a no-op. The handler is removed before the
            // manager is disposed, so no selection event can reach OnSelectionChanged with a null
            // manager.
            if (disposing && SelectionManager is object)
            {
                SelectionManager.SelectionChanged -= SelectionManager_SelectionChanged;

                SelectionManager.Dispose();
                SelectionManager = null;
            }
        }

        ~BasePickerViewModel()
        {
            Dispose(false);
        }
    }
}
