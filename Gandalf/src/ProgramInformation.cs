/*
 * Program record read from JSON, with icon names, smart button keys and an optional Favorite.
 * Equality identifies a program by its favorite's Id when both sides have one, and otherwise by
 * Index and EnvironmentId.
 */
using System;
using Newtonsoft.Json;
using Gandalf.Favorites;

namespace Gandalf
{
    public class ProgramInformation
	{
        [JsonProperty("environmentid")]
		public uint EnvironmentId {get; set; }
        [JsonProperty("name")]
		public string Name { get; set; }
		/// <summary>
		/// Favorite, NameHi and Index have no JsonProperty attribute, so Json.NET maps them by
		/// their property names.
		/// </summary>
		public Favorite Favorite { get; set; }
        [JsonProperty("smartButton1Key")]
        public string Smartbutton1Key { get; set; }
        [JsonProperty("smartButton2Key")]
        public string Smartbutton2Key { get; set; }
        [JsonProperty("smartButton3Key")]
        public string Smartbutton3Key { get; set; }
		public string NameHi { get; set; }
        [JsonProperty("icon")]
        public string Icon { get; set; }
        [JsonProperty("iconselected")]
        public string IconSelected { get; set; }
        [JsonProperty("iconlarge")]
        public string IconLarge { get; set; }
        [JsonProperty("iconlargeselected")]
        public string IconLargeSelected { get; set; }
        [JsonProperty("iconsmall")]
        public string IconSmall { get; set; }
        [JsonProperty("iconextrasmall")]
        public string IconExtraSmall { get; set; }
        /// <summary>
        /// Derived from IconExtraSmall by replacing every "xs" with "vs", so "prog_xs" gives
        /// "prog_vs"; a blank or null name gives an empty string.
        /// </summary>
        public string IconVerySmall { 
            get
            {
                if (!string.IsNullOrWhiteSpace(this.IconExtraSmall))
                    return this.IconExtraSmall.Replace("xs", "vs");
                else
                    return String.Empty;
            }
        }
		public ushort Index { get; set; }
        [JsonProperty("iconbackground")]
        public string IconBackground { get; set; }
        [JsonProperty("icondisabled")]
        public string IconDisabled { get; set; }
        [JsonProperty("iconmuted")]
        public string IconMuted { get; set; }

		public override bool Equals(object obj)
		{
			var program = (obj as ProgramInformation);
			if (program == null)
				return false;
			// A program with a favorite never equals one without, even when Index and
			// EnvironmentId match.
			if (program.Favorite == null && this.Favorite == null)
				return this.Index == program.Index && this.EnvironmentId == program.EnvironmentId;
			else if (program.Favorite != null && this.Favorite != null)
				return program.Favorite.Id == this.Favorite.Id;
			else
				return false;
		}

		public override int GetHashCode()
		{
			// Hashes the same fields Equals compares, so equal programs hash alike in sets
			// and dictionaries.
			if (this.Favorite != null)
				return this.Favorite.Id.GetHashCode();
			// Index 2 and EnvironmentId 5 give 794 ^ 5, which is 799.
			return (this.Index.GetHashCode() * 397) ^ this.EnvironmentId.GetHashCode();
		}
	}
}
