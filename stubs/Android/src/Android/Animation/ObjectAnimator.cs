// Stand-in for Mono.Android (not served): Android.Animation.ObjectAnimator, moves properties of an object.
using System;
using System.Linq;
using System.Reflection;

namespace Android.Animation
{
    /// <summary>
    /// Each frame sets the named properties of the target through the setters it exports to Java,
    /// else its .NET properties (Java's camelCase names matched without regard to case).
    /// </summary>
    public sealed class ObjectAnimator : ValueAnimator
    {
        private PropertyValuesHolder[] _holders;
        private float[] _starts;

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

        public override void Start()
        {
            _starts = null;
            base.Start();
        }

        /// <summary>
        /// A property given one value moves from where it stood at the animation's first frame.
        /// </summary>
        internal override void AnimateValue(float fraction)
        {
            _starts ??= Array.ConvertAll(_holders, h => h.Values.Length == 1 ? Get(h.PropertyName) : h.Values[0]);
            for (var i = 0; i < _holders.Length; i++)
            {
                var values = _holders[i].Values.Length == 1 ? new[] { _starts[i], _holders[i].Values[0] } : _holders[i].Values;
                Set(_holders[i].PropertyName, Evaluate(values, fraction));
            }
        }

        private PropertyInfo Property(string name) =>
            Target?.GetType().GetProperties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) && p.CanWrite);

        /// <summary>
        /// The getter or setter the target exports to Java (getName, setName), as Java's animator calls them.
        /// </summary>
        private MethodInfo Exported(string prefix, string name) =>
            Target?.GetType().GetMethods().FirstOrDefault(m => string.Equals(m.Name, prefix + name, StringComparison.OrdinalIgnoreCase) && m.IsDefined(typeof(Java.Interop.ExportAttribute)));

        private float Get(string name) => Convert.ToSingle((Exported("get", name) is MethodInfo getter ? getter.Invoke(Target, null) : Property(name)?.GetValue(Target)) ?? 0f);

        private void Set(string name, float value)
        {
            if (Exported("set", name) is MethodInfo setter)
            {
                setter.Invoke(Target, new object[] { value });
                return;
            }
            var property = Property(name);
            property?.SetValue(Target, Convert.ChangeType(value, property.PropertyType));
        }
    }
}
