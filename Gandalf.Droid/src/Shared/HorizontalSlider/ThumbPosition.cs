/*
 * Holds a thumb's centre point together with a touch box widened by SENSITIVITY on every side, so
 * a touch near the thumb can select it, and moves the point only while it is selected.
 */
using Android.Graphics;

namespace Gandalf.Droid.Shared.HorizontalSlider
{
    public class ThumbPosition : PointF
    {
        public static float RADIUS = 30;

        private static int SENSITIVITY = 60;
        float left, top, right, bottom;
        bool isSelected;

        public ThumbPosition(float x, float y) 
        {
            this.X = x;
            this.Y = y;

            // The box reaches further up and right than down and left: at (100, 100) it spans x 10
            // to 220 and y -20 to 190.
            this.left = x - RADIUS - SENSITIVITY;
            this.top = y - 2 * RADIUS - SENSITIVITY;
            this.right = x + 2 * RADIUS + SENSITIVITY;
            this.bottom = y + RADIUS + SENSITIVITY;
        }

        public void MoveY(float newY)
        {
            if (isSelected)
            {
                this.Y = newY;

                this.left = this.X - RADIUS - SENSITIVITY;
                this.top =  this.Y - RADIUS - SENSITIVITY;
                this.right = this.X + RADIUS + SENSITIVITY;
                this.bottom = this.Y + RADIUS + SENSITIVITY;
            }
        }

        public void MoveX(float newX)
        {
            if(isSelected)
            {
                this.X = newX;

                this.left = this.X - RADIUS - SENSITIVITY;
                this.top = this.Y - RADIUS - SENSITIVITY;
                // After a horizontal move the box reaches 4 * RADIUS past the point on the right.
                this.right = this.X + 4 * RADIUS+ SENSITIVITY;
                this.bottom = this.Y + RADIUS + SENSITIVITY;
            }
        }

        public bool isThumbSelected()
        {
            return isSelected;
        }

        public void setSelected(float x, float y)
        {
            // All four bounds are strict, so a touch exactly on an edge does not select.
            isSelected = x > left && x <right && y < bottom && y > top;
        }

        public void setSelected(bool selected) 
        {
            isSelected = selected;
        }
    }
}
