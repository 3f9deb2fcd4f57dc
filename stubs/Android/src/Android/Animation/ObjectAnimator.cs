// Stand-in for Mono.Android (not served): Android.Animation.ObjectAnimator, moves properties of an object.
using System;
using System.Linq;
using System.Reflection;

namespace Android.Animation
{
    /// <summary>
    /// Each frame sets the named properties of the target (Java's camelCase names are matched to
    /// the .NET properties without regard to case).
    /// </summary>
    public sealed class ObjectAnimator : ValueAnimator
    {
        private PropertyValuesHolder[] _holders;

        private ObjectAnimator(Java.Lang.Object target, params PropertyValuesHolder[] holders)
        {
            Target = target;
            _holders = holders;
        }

        public Java.Lang.Object Target { get; set; }

        public string PropertyName => _holders.FirstOrDefault()?.PropertyName;

        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values)
        {
            var animator = new ObjectAnimator(target, PropertyValuesHolder.OfFloat(propertyName, values));
            animator.SetFloatValues(values);
            return animator;
        }

        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values)
        {
            var animator = new ObjectAnimator(target, PropertyValuesHolder.OfFloat(propertyName, Array.ConvertAll(values, v => (float)v)));
            animator.SetIntValues(values);
            return animator;
        }

        public static ObjectAnimator OfPropertyValuesHolder(Java.Lang.Object target, params PropertyValuesHolder[] values) =>
            new ObjectAnimator(target, values);

        public override Animator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        internal override void AnimateValue(float fraction)
        {
            foreach (var holder in _holders)
            {
                var start = holder.Values.Length == 1 ? Get(holder.PropertyName) : holder.Values[0];
                var values = holder.Values.Length == 1 ? new[] { start, holder.Values[0] } : holder.Values;
                Set(holder.PropertyName, Evaluate(values, fraction));
            }
        }

        private PropertyInfo Property(string name) =>
            Target?.GetType().GetProperties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) && p.CanWrite);

        private float Get(string name) => Convert.ToSingle(Property(name)?.GetValue(Target) ?? 0f);

        private void Set(string name, float value)
        {
            var property = Property(name);
            property?.SetValue(Target, Convert.ChangeType(value, property.PropertyType));
        }
    }
}
