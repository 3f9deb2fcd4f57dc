/*
 * Label whose font size follows an expanded flag, choosing between ExpandTextSize and
 * ShrinkTextSize. IsExpanded is the path that applies a size: it copies FontStyle, sets Size on
 * the copy and assigns the whole style back. The two colors are only stored; nothing in this class
 * reads them.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.FineTuning;

namespace Gandalf.ViewModels.Favorites
{
    public class ExpandLabelViewModel : LabelViewModel
    {
        public ExpandLabelViewModel()
        {
        }

        #region Internal Variable
        float _expandTextSize;
        GNColor shrinkTextColor, expandTextColor;
        float _shrinkTextSize;

        bool _isExpanded;

        #endregion


        #region Public Properties

        public float ExpandTextSize
        {
            get => _expandTextSize;
            set
            {
                _expandTextSize = value;
                if (_isExpanded)
                {
                    FontStyle tempStyle = FontStyle;
                    tempStyle.Size = _expandTextSize;
                }
            }
        }

        public GNColor ShrinkTextColor
        {
            get => shrinkTextColor; set
            {
                shrinkTextColor = value;
                //currently son't have logic have to update text color dynamically.
            }
        }
        public GNColor ExpandTextColor
        {
            get => expandTextColor; set
            {
                expandTextColor = value;
                //currently son't have logic have to update text color dynamically.
            }
        }
        /// <summary>
        /// The new modifier hides a ShrinkTextSize member of LabelViewModel, so code that holds
        /// this object as a LabelViewModel reaches the base member, not this one.
        /// </summary>
        public new float ShrinkTextSize
        {
            get => _shrinkTextSize;
            set
            {
                _shrinkTextSize = value;
                if (!_isExpanded)
                {
                    FontStyle tempStyle = FontStyle;
                    tempStyle.Size = _shrinkTextSize;
                }
            }
        }

        public bool IsExpanded 
        { 
            get =>_isExpanded;
            set
            {
                // Setting the current value again returns before FontStyle is touched. Example:
                // with IsExpanded false, setting true applies ExpandTextSize; setting true a
                // second time changes nothing.
                if (_isExpanded == value) return;
                    _isExpanded = value;
                FontStyle tempFontStyle = this.FontStyle;
                if (_isExpanded)
                {
                    tempFontStyle.Size = ExpandTextSize;
                }
                else
                {

                    tempFontStyle.Size = ShrinkTextSize;
                }
                // Assigning the modified copy back is what makes the new size take effect on the
                // label's FontStyle property.
                this.FontStyle = tempFontStyle;
            }

        }
        #endregion
    }
}
