/*
 * Fluent helpers for LabelViewModel. Each reads the label's FontStyle, changes one attribute,
 * assigns it back through the FontStyle property and returns the same label, so calls chain, as in
 * label.CenterAligned().Bolded(). MessagePageElementViewModelExtensions builds on them.
 */
using Gandalf.ViewModels.Common;

namespace Gandalf
{
    public static class LabelViewModelExtensions
    {
        public static LabelViewModel CenterAligned(this LabelViewModel lbl)
        {
            FontStyle fontStyle = lbl.FontStyle;
            fontStyle.HorizontalAlignment = Alignment.Center;
            lbl.FontStyle = fontStyle;
            return lbl;
        }

        public static LabelViewModel LeftAligned(this LabelViewModel lbl)
        {
            FontStyle fontStyle = lbl.FontStyle;
            fontStyle.HorizontalAlignment = Alignment.Left;
            lbl.FontStyle = fontStyle;
            return lbl;
        }

        public static LabelViewModel RightAligned(this LabelViewModel lbl)
        {
            FontStyle fontStyle = lbl.FontStyle;
            fontStyle.HorizontalAlignment = Alignment.Right;
            lbl.FontStyle = fontStyle;
            return lbl;
        }

        public static LabelViewModel Bolded(this LabelViewModel lbl)
        {
            FontStyle fontStyle = lbl.FontStyle;
            // Uses the same weight string as FontStyleExtensions.Bolded; Weighted accepts any
            // other weight string.
            fontStyle.Weight = "Bold";
            lbl.FontStyle = fontStyle;
            return lbl;
        }

        public static LabelViewModel Weighted(this LabelViewModel lbl, string weight)
        {
            FontStyle fontStyle = lbl.FontStyle;
            fontStyle.Weight = weight;
            lbl.FontStyle = fontStyle;
            return lbl;
        }

        public static LabelViewModel Spaced(this LabelViewModel lbl, float space, LineSpaceUnit unit)
        {
            FontStyle fontStyle = lbl.FontStyle;
            // Line spacing and its unit are set together, so the number is read in the unit given.
            fontStyle.LineSpace = space;
            fontStyle.LineSpaceUnit = unit;
            lbl.FontStyle = fontStyle;
            return lbl;
        }
    }
}
