/*
 * Pairs a UI test identifier with display text, so UI strings carry their identifier through
 * formatting and concatenation. The one-argument constructor looks up the text as a static
 * property of Resources.Strings by reflection and falls back to empty text with a warning. Every
 * transforming method and operator returns a new instance that keeps an identifier. Equality,
 * hashing and ToString all use both the identifier and the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Common.Logging;
using MvvmCross.Platform;

namespace Gandalf.Classes
{
    [System.Diagnostics.DebuggerDisplay("Text = {Text} UITestID = {UITestID}")]
    public partial class StringsIds : IEquatable<StringsIds>
    {
        #region Constructors

        /// <summary>
        /// Null identifier and empty text.
        /// </summary>
        public StringsIds() : this(null, string.Empty)
        {
        }

        public StringsIds(string uiTestID, string text)
        {
            UITestID = uiTestID;
            Text = text;
        }

        public StringsIds(string uiTestID)
        {
            UITestID = uiTestID;

            // A null or empty identifier skips the lookup and yields empty text.
            if (String.IsNullOrEmpty(UITestID))
            {
                Text = string.Empty;
                return;
            }

            var stringsType = typeof(Resources.Strings);
            // The identifier names a static property, so GetValue is passed null; an unknown name
            // gives a null property and therefore null text.
            var stringProperty = stringsType.GetRuntimeProperty(uiTestID);
            var stringValue = stringProperty?.GetValue(null);

            Text = stringValue?.ToString();

            // Missing properties and null values both end up here, which leaves Text empty rather
            // than null.
            if (Text == null)
            {
                Text = string.Empty;
                logger.Warn("Lookup of '{0}' failed!", uiTestID);
            }
        }

        #endregion

        #region Properties

        public string UITestID { get; }

        public string Text { get; }

        public int Length => Text?.Length ?? 0;

        #endregion

        #region Move-safe overloads

        public StringsIds ToLower() => new StringsIds(this.UITestID, this.Text?.ToLower());
        public StringsIds ToUpper() => new StringsIds(this.UITestID, this.Text?.ToUpper());

        #endregion

        #region Operators

        /// <summary>
        /// The result keeps the left operand's identifier, and null operands or texts concatenate
        /// as empty, so null + x takes x's text with a null identifier.
        /// </summary>
        public static StringsIds operator +(StringsIds first, StringsIds second)
        {
            return new StringsIds(first?.UITestID, first?.Text + second?.Text);
        }

        public static StringsIds operator +(StringsIds first, string second)
        {
            return new StringsIds(first?.UITestID, first?.Text + second);
        }

        /// <summary>
        /// Here the identifier comes from the StringsIds on the right.
        /// </summary>
        public static StringsIds operator +(string first, StringsIds second)
        {
            return new StringsIds(second?.UITestID, first + second?.Text);
        }

        /// <summary>
        /// Two nulls are equal and one null is not; otherwise both the identifier and the text must
        /// match ordinally.
        /// </summary>
        public static bool operator ==(StringsIds first, StringsIds second)
        {
            var firstIsNull = ReferenceEquals(first, null);
            var secondIsNull = ReferenceEquals(second, null);

            if (firstIsNull && secondIsNull)
                return true;

            if (firstIsNull || secondIsNull)
                return false;

            return
                (first.UITestID == second.UITestID) &&
                (first.Text == second.Text);
        }

        public static bool operator != (StringsIds first, StringsIds second)
        {
            return !(first == second);
        }

        #endregion

        #region Formatting methods

        public StringsIds Format(params object[] args)
        {
            return new StringsIds(this.UITestID, string.Format(this.Text, args));
        }

        /// <summary>
        /// A negative length takes the rest of the text: for "Confirm", Substring(3) gives "firm"
        /// and Substring(3, 2) gives "fi".
        /// </summary>
        public StringsIds Substring(int from, int length = -1)
        {
            return new StringsIds(this.UITestID,
                (length < 0) ? this.Text?.Substring(from) : this.Text?.Substring(from, length));
        }

        public StringsIds Replace(string before, string after)
        {
            return new StringsIds(this.UITestID, this.Text?.Replace(before, after));
        }

        #endregion

        #region Object overrides

        /// <summary>
        /// Combines the same two fields that == compares, so equal instances share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 624755824;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UITestID);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Text);
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            var item = obj as StringsIds;
            return item != null && Equals(item);
        }

        /// <summary>
        /// Marks null and empty text explicitly and appends the identifier when present; for text
        /// "" and identifier "Ok" it returns the type name followed by ": &lt;empty&gt; (Ok)".
        /// </summary>
        public override string ToString()
        {
            string text = this.Text;

            if (text == null) text = "<null>";
            else if (text == "") text = "<empty>";

            if (!String.IsNullOrEmpty(UITestID))
            {
                text += " (" + this.UITestID + ")";
            }

            return base.ToString() + ": " + text;
        }

        #endregion

        #region original System.String methods

        /// <summary>
        /// Returns false instead of throwing when either string is null.
        /// </summary>
        public bool Contains(string value)
        {
            if (this.Text == null || value == null) return false;
            else return this.Text.Contains(value);
        }

        #endregion

        #region IEquatable<T> implementation

        /// <summary>
        /// Test for equality with another instance of the same type
        /// </summary>
        /// <param name="other">The object to compare this instance with</param>
        /// <returns></returns>
        public bool Equals(StringsIds other)
        {
            // Delegates to ==, so a null argument gives false.
            return (this == other);
        }

        #endregion

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<StringsIds>();
    }
}
