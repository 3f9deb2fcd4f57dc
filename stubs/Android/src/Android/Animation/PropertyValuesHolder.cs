// Stand-in for Mono.Android (not served): Android.Animation.PropertyValuesHolder, a property and the values it moves through.
namespace Android.Animation
{
    public class PropertyValuesHolder : Java.Lang.Object
    {
        private PropertyValuesHolder(string propertyName, float[] values)
        {
            PropertyName = propertyName;
            Values = values;
        }

        public string PropertyName { get; }

        internal float[] Values { get; }

        public static PropertyValuesHolder OfFloat(string propertyName, params float[] values) => new PropertyValuesHolder(propertyName, values);
    }
}
