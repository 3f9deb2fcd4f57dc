/*
 * Subscribes to a source's PropertyChanged event when constructed and runs the action only for
 * changes to one named property whose sender is a TModel. Dispose removes the handler, so the
 * subscription lasts until then.
 */
using System;
using System.ComponentModel;

namespace Model.Extensions.PropertyChangedSubscription
{
    internal class PropertyChangedUnsubscriber<TModel> : IDisposable
    {
        private readonly INotifyPropertyChanged _source;
        private readonly string _propertyName;
        private readonly Action<TModel> _action;

        private PropertyChangedUnsubscriber()
        {
        }

        public PropertyChangedUnsubscriber(INotifyPropertyChanged source, string propertyName, Action<TModel> action)
        {
            _source = source;
            _propertyName = propertyName;
            _action = action;
            _source.PropertyChanged += OnPropertyChanged;
        }

        public PropertyChangedUnsubscriber(INotifyPropertyChanged source, string propertyName, Action action)
        {
            _source = source;
            _propertyName = propertyName;
            // Wraps the parameterless action; it still runs only when the sender is a TModel.
            _action = _ => action();
            _source.PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The comparison is exact, so an event with a null or empty name, which by convention
            // means all properties changed, does not match a specific property name.
            if (e.PropertyName != _propertyName) return;

            if (sender is TModel model)
            {
                _action?.Invoke(model);
            }
        }

        public void Dispose()
        {
            _source.PropertyChanged -= OnPropertyChanged;
        }
    }
}
