/*
 * Image view that picks one of five fixed square sizes, the one nearest to the space it is given,
 * and shows a drawable whose name is a base name plus that size's suffix. OnMeasure reports the
 * nearest size, so the measured size is always one of the five. OnLayout recomputes the nearest
 * size from the actual bounds and reloads only when it changes. Setting ImageBaseName also
 * reloads.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Gandalf.Droid.Extensions;
using System;
using System.Collections.Generic;
using Android.Support.V4.Content.Res;
using Android.Widget;
using Android.Views;

namespace Gandalf.Droid.Areas.Home.Cards.CardCenter
{
    public class ScalingImageView : ImageView
    {
        private List<ImageDefinition> definitions;
        private string imageBaseName = string.Empty;
        /// <summary>
        /// Stays -1 until the first layout; ReloadImage does nothing before then.
        /// </summary>
        private int currentIndex = -1;

        public ScalingImageView(Context context) : base(context) { Initialize(); }

        public ScalingImageView(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }

        public ScalingImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }

        private void Initialize()
        {
            // Ordered from largest to smallest; the values 130 to 50 go through GetPxValue.
            definitions = new List<ImageDefinition>
            {
                new ImageDefinition{Name = "_l", Size = new Rect(0,0, Context.GetPxValue(130),Context.GetPxValue(130))},
                new ImageDefinition{Name = "_m", Size = new Rect(0,0, Context.GetPxValue(105),Context.GetPxValue(105))},
                new ImageDefinition{Name = "_s", Size = new Rect(0,0, Context.GetPxValue(85),Context.GetPxValue(85))},
                new ImageDefinition{Name = "_ss", Size = new Rect(0,0, Context.GetPxValue(60),Context.GetPxValue(60))},
                new ImageDefinition{Name = "_vs", Size = new Rect(0,0, Context.GetPxValue(50),Context.GetPxValue(50))}
            };
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
            // Reloads the drawable only when the chosen size changes.
            if (ValidateSize(right - left, bottom - top))
                ReloadImage();
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Spec modes are ignored; only the spec sizes decide the result.
            var maxDefinition = GetMaxDefinition(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
            SetMeasuredDimension(maxDefinition.Size.Width(), maxDefinition.Size.Height());
        }

        private bool ValidateSize(int width, int height)
        {
            var newIndex = GetImageDefinitionIndex(width, height);
            if (newIndex != currentIndex)
            {
                currentIndex = newIndex;
                return true;
            }
            return false;
        }

        private ImageDefinition GetMaxDefinition(int width, int height)
        {
            var index = GetImageDefinitionIndex(width, height);
            // With a non-empty list and finite distances the first entry always sets an index, so
            // this falls back to the largest size.
            if (index == -1)
                index = 0;
            return definitions[index];
        }

        private int GetImageDefinitionIndex(int width, int height)
        {
            float minDistance = float.MaxValue;
            int index = -1;
            int currentIndex = 0;
            foreach (var def in definitions)
            {
                // Straight-line distance between the given size and each definition. Example: for
                // 100x100 against 105 and 85, the distances are about 7.1 and 21.2, so "_m" wins.
                var differentiate = (float)(Math.Sqrt(Math.Pow(width - def.Size.Width(), 2) + Math.Pow(height - def.Size.Height(), 2)));
                // A strict comparison means ties keep the earlier, larger size.
                if (differentiate < minDistance)
                {
                    minDistance = (float)differentiate;
                    index = currentIndex;
                }
                currentIndex++;
            }
            return index;
        }

        private void ReloadImage()
        {
            if (currentIndex != -1)
            {
                if (string.IsNullOrEmpty(ImageBaseName))
                    return;

                var resourceId = DrawableHelper.GetDrawableId(ImageBaseName + definitions[currentIndex].Name); 
                // A zero id stops the reload, and the current image stays.
                if (resourceId == 0)
                    return;

                using (var image = ResourcesCompat.GetDrawable(this.Resources, resourceId, null))
                {
                    SetImageDrawable(image);
                }
            }
        }

        public string ImageBaseName
        {
            get { return imageBaseName; }
            set
            {
                // Drops the last two characters. Example: "icon_l" becomes "icon", and "_m" is
                // added back at load. Null or strings of two or fewer characters become empty,
                // which blocks loading.
                string newValue = value != null && value.Length > 2 ? value.Substring(0, value.Length - 2) : string.Empty;
                if (imageBaseName != newValue)
                {
                    imageBaseName = newValue;
                    ReloadImage();
                }
            }
        }

    }

    class ImageDefinition
    {
        public string Name { get; set; }
        public Rect Size { get; set; }
    }
}
