/*
 * Base for selectable, enableable UI elements that keeps CurrentColor in step with their state. A
 * change to Selected, Enabled or any of the four color properties recomputes CurrentColor.
 * CurrentColor has a private setter, so only ReflectCurrentColorFromState writes it. Subclasses
 * such as ButtonViewModel and LabelViewModel fill the colors in SetupColors.
 */
namespace Gandalf.ViewModels.Common
{
    public abstract class UISelectorViewModel : ThemedMvxViewModel
    {
        // State that can change in a single instance
        bool _selected = false;
		private bool _moved = false;

        // Configurable variables that can be used on multiple instances
        bool _enabled = true;
		private GNColor _currentColor;
        private GNColor _selectedColor;
        private GNColor _normalColor;
        private GNColor _disabledColor;
        private GNColor _disabledSelectedColor;

        public virtual bool Selected
        {
            get { return _selected; }
            set
            {
                // Recomputes only when the value really changes, so setting the same value again
                // raises nothing.
                if (SetProperty(ref _selected, value))
                {
                    ReflectCurrentColorFromState();
                }
            }
        }

        public virtual bool Moved
        {
            get { return _moved; }
            set
            {
                // Moved has no effect on the color.
                SetProperty(ref _moved, value);
            }
        }

        public virtual bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (SetProperty(ref _enabled, value))
                {
                    ReflectCurrentColorFromState();
                }
            }
        }

		/// <summary>
		/// Holds GNColor's default value until a state or color setter reports a change.
		/// </summary>
		public virtual GNColor CurrentColor
		{
			get => _currentColor;
			private set => SetProperty(ref _currentColor, value);
		}

        /// <summary>
        /// What is the color of this UI element when it is selected
        /// </summary>
        public virtual GNColor SelectedColor
        {
            get => _selectedColor;
            set
            {
                if (SetProperty(ref _selectedColor, value))
                {
                    ReflectCurrentColorFromState();
                }
            }
        }

        public virtual GNColor NormalColor
        {
            get => _normalColor;
            set
            {
                if (SetProperty(ref _normalColor, value))
                {
                    ReflectCurrentColorFromState();
                }
            }
        }

        public virtual GNColor DisabledColor
        {
            get => _disabledColor;
            set
            {
                if (SetProperty(ref _disabledColor, value))
                {
                    ReflectCurrentColorFromState();
                }
            }
        }

        public virtual GNColor DisabledSelectedColor
        {
            get => _disabledSelectedColor;
            set
            {
                if (SetProperty(ref _disabledSelectedColor, value))
                {
                    ReflectCurrentColorFromState();
                }
            }
        }

        /// <summary>
        /// Enabled and selected gives SelectedColor, and enabled but unselected gives NormalColor.
        /// When disabled, Selected is ignored. For example, Enabled true with Selected true shows
        /// SelectedColor; setting Enabled false then switches to the disabled form of NormalColor.
        /// </summary>
        protected virtual void ReflectCurrentColorFromState()
        {
            if (_enabled)
            {
                if (_selected)
                {
                    CurrentColor = SelectedColor;
                }
                else
                {
                    CurrentColor = NormalColor;
                }
            }
            else
            {
				// Derived from NormalColor, so DisabledColor and DisabledSelectedColor do not
				// enter into CurrentColor in this branch.
				CurrentColor = NormalColor.DefaultDisabledColor();
			}
        }
    }
}
