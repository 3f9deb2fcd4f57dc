/*
 * Keeps arbitrary objects under newly generated GUID strings, so a caller can pass a short id
 * instead of the object and fetch it later; entries are never removed one by one, and shutdown
 * drops the whole dictionary.
 */
using System;
using System.Collections.Generic;

namespace Gandalf
{
    public class ParameterCache : global::Common.IManager
    {
        public string storeParameter(object parameter)
        {
            var guid = Guid.NewGuid().ToString();
            _parameters[guid] = parameter;
          
            return guid;
        }

        /// <summary>
        /// Returns null for a null or empty id, an unknown id, or a failed lookup, so a caller
        /// cannot tell a stored null from a missing entry.
        /// </summary>
        public object fetchParameter(string paramterId)
        {
            if (string.IsNullOrEmpty(paramterId)) {
                return null;
            }

            if (!_parameters.ContainsKey(paramterId)) {
                return null;
            }

            try
            {
                return _parameters[paramterId];
            }
            catch
            {
                return null;
            }
        }

        public void OnManagerSystemReady()
        {
        }

        public void OnManagerSystemShutdown()
        {
            _parameters = null;
        }

        private Dictionary<string, object> _parameters = new Dictionary<string, object>();
    }
}
