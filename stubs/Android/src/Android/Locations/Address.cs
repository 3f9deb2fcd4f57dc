// Stand-in for Mono.Android (not served): Android.Locations.Address, an address of a place.
using System.Collections.Generic;

namespace Android.Locations
{
    public class Address : Java.Lang.Object
    {
        private readonly List<string> _lines = new List<string>();

        public string Locality { get; set; }

        public string PostalCode { get; set; }

        /// <summary>
        /// The index of the last address line, or -1 when there is none.
        /// </summary>
        public int MaxAddressLineIndex => _lines.Count - 1;

        public string GetAddressLine(int index) => index >= 0 && index < _lines.Count ? _lines[index] : null;

        public void SetAddressLine(int index, string line)
        {
            while (_lines.Count <= index)
            {
                _lines.Add(null);
            }

            _lines[index] = line;
        }
    }
}
