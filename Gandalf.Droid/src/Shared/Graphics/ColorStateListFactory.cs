using Android.Content.Res;

namespace Gandalf.Droid.Shared.Graphics
{
    /// <summary>
    /// Factory for ColorStateList.
    /// </summary>
    public static class ColorStateListFactory
    {
        /// <summary>
        /// Cretes a color state list based on widget specific state, current state, and default color.
        /// </summary>
        /// <param name="enabledColor">The color to be used when state is enabled.</param>
        /// <param name="disabledColor">The color to be used when state is disabled.</param>
        public static ColorStateList CreateEnabledList(GNColor enabledColor, GNColor disabledColor)
        {
            // A ColorStateList picks the first state set that matches the view's current state.
            // The negated attribute matches when that state is off.
            var states = new int[][] { new int[] { Android.Resource.Attribute.StateEnabled }, new int[] { -Android.Resource.Attribute.StateEnabled } };
            var colors = new int[] { new Android.Graphics.Color(enabledColor.Red, enabledColor.Green, enabledColor.Blue).ToArgb(), new Android.Graphics.Color(disabledColor.Red, disabledColor.Green, disabledColor.Blue).ToArgb() };

            return new ColorStateList(states, colors);
        }

        /// <summary>
        /// Cretes a color state list based on widget specific state, current state, and default color.
        /// </summary>
        /// <param name="unSelected">The default color when not selected.</param>
        /// <param name="selected">The color to be used when state is selected.</param>
        public static ColorStateList CreateSelectedList(GNColor selected, GNColor unSelected)
        {
            var states = new int[][] { new int[] { Android.Resource.Attribute.StateSelected }, new int[] { -Android.Resource.Attribute.StateSelected } };
            // Unlike the enabled list, this one keeps each colour's alpha.
            var colors = new int[] { new Android.Graphics.Color(selected.Red, selected.Green, selected.Blue, selected.Alpha).ToArgb(), new Android.Graphics.Color(unSelected.Red, unSelected.Green, unSelected.Blue, unSelected.Alpha).ToArgb() };

            return new ColorStateList(states, colors);
        }

        /// <summary>
        /// Creates a color state list based on widget specific state, current state, and default color.
        /// </summary>
        /// <param name="unPressed">The default color when not pressed.</param>
        /// <param name="pressed">The color to be used when state is pressed.</param>
        /// <param name="disabledColor">The color to be used when state is disabled.</param>
        public static ColorStateList CreatePressedEnabledList(GNColor unPressed, GNColor pressed, GNColor disabledColor = new GNColor())
        {
            // Order decides the result, because the first match wins. Disabled is checked first,
            // so a disabled view shows disabledColor even while pressed. An enabled view then gets
            // unPressed or pressed from the next two entries.
            var states = new int[][] { new int[] { -Android.Resource.Attribute.StateEnabled }, new int[] { -Android.Resource.Attribute.StatePressed }, new int[] { Android.Resource.Attribute.StatePressed }, new int[] { Android.Resource.Attribute.StateEnabled } };
            var colors = new int[] { new Android.Graphics.Color(disabledColor.Red, disabledColor.Green, disabledColor.Blue, disabledColor.Alpha).ToArgb(), new Android.Graphics.Color(unPressed.Red, unPressed.Green, unPressed.Blue, unPressed.Alpha).ToArgb(), new Android.Graphics.Color(pressed.Red, pressed.Green, pressed.Blue, pressed.Alpha).ToArgb(), new Android.Graphics.Color(unPressed.Red, unPressed.Green, unPressed.Blue, unPressed.Alpha).ToArgb() };

            return new ColorStateList(states, colors);
        }

        /// <summary>
        /// Creates a color state list based on widget specific press state.
        /// </summary>
        /// <param name="unPressed">The default color when not pressed.</param>
        /// <param name="pressed">The color to be used when state is pressed.</param>
        public static ColorStateList CreatePressedList(GNColor unPressed, GNColor pressed)
        {
            // Exactly one of these two sets matches any state, so the list always resolves to one
            // of the two colours.
            var states = new int[][] { new int[] { -Android.Resource.Attribute.StatePressed }, new int[] { Android.Resource.Attribute.StatePressed } };
            var colors = new int[] { new Android.Graphics.Color(unPressed.Red, unPressed.Green, unPressed.Blue).ToArgb(), new Android.Graphics.Color(pressed.Red, pressed.Green, pressed.Blue).ToArgb() };

            return new ColorStateList(states, colors);
        }
    }
}
