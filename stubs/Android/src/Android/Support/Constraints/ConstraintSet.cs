// Stand-in for the Android support library (not served): Android.Support.Constraints.ConstraintSet, constraints to apply to a constraint layout.
using System.Collections.Generic;
using System.Linq;

namespace Android.Support.Constraints
{
    /// <summary>
    /// Side-to-side connections between views by id: copied from a layout, changed, and applied
    /// back to it.
    /// </summary>
    public class ConstraintSet : Java.Lang.Object
    {
        public const int ParentId = 0;
        public const int Left = 1;
        public const int Right = 2;
        public const int Top = 3;
        public const int Bottom = 4;
        public const int Baseline = 5;
        public const int Start = 6;
        public const int End = 7;

        private Dictionary<(int ViewId, int Side), (int ViewId, int Side)> _connections = new Dictionary<(int, int), (int, int)>();

        public void Clone(ConstraintLayout constraintLayout) =>
            _connections = new Dictionary<(int, int), (int, int)>(constraintLayout.Connections);

        /// <summary>
        /// The connections of the constraint layout that the layout resource holds.
        /// </summary>
        public void Clone(Content.Context context, int constraintLayoutId) =>
            Clone((ConstraintLayout)Views.LayoutInflater.From(context).Inflate(constraintLayoutId, null));

        public void Connect(int startID, int startSide, int endID, int endSide) => _connections[(startID, startSide)] = (endID, endSide);

        public void Clear(int viewId, int anchor) => _connections.Remove((viewId, anchor));

        public void Clear(int viewId)
        {
            foreach (var key in _connections.Keys.Where(k => k.ViewId == viewId).ToList())
            {
                _connections.Remove(key);
            }
        }

        public void ApplyTo(ConstraintLayout constraintLayout)
        {
            constraintLayout.Connections = new Dictionary<(int, int), (int, int)>(_connections);
            constraintLayout.RequestLayout();
        }
    }
}
