// Stand-in for MvvmCross 5.1 (not served): a binding between a data-context path and a view.
using System;
using System.Globalization;
using MvvmCross.Binding.Binders;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Binding.Bindings
{
    /// <summary>
    /// Makes the target binding through the registered IMvxTargetBindingFactory. One-way, two-way
    /// and one-time bindings put the (converted) source value on the view when the data context is
    /// set and, except one-time, whenever the path's value changes; two-way and one-way-to-source
    /// bindings write what the view reports back to the path's last property. A binding whose
    /// mode is Default takes the target binding's default mode.
    /// </summary>
    public class MvxFullBinding : MvxBinding, IMvxUpdateableBinding
    {
        private readonly MvxBindingDescription _description;
        private readonly IMvxTargetBinding _targetBinding;
        private readonly MvxSourcePath _sourcePath;
        private readonly MvxBindingMode _mode;
        private bool _targetUpdated;
        private bool _disposed;

        public MvxFullBinding(object target, MvxBindingDescription description, object dataContext)
        {
            _description = description;
            Mvx.TryResolve(out IMvxTargetBindingFactory factory);
            _targetBinding = factory?.CreateBinding(target, description.TargetName);
            if (_targetBinding == null)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Warning, "No binding for '{0}' on {1}", description.TargetName, target?.GetType().Name);
            }
            _mode = description.Mode != MvxBindingMode.Default ? description.Mode
                : _targetBinding?.DefaultMode ?? MvxBindingMode.OneWay;
            if (_mode == MvxBindingMode.Default)
            {
                _mode = MvxBindingMode.OneWay;
            }
            if (_targetBinding != null && (_mode == MvxBindingMode.TwoWay || _mode == MvxBindingMode.OneWayToSource))
            {
                _targetBinding.SubscribeToEvents();
                _targetBinding.ValueChanged += OnTargetValueChanged;
            }
            _sourcePath = new MvxSourcePath(description.SourcePath, UpdateTargetFromSource);
            DataContext = dataContext;
        }

        private object _dataContext;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                _targetUpdated = false;
                _sourcePath.Attach(value);
                UpdateTargetFromSource();
            }
        }

        private void UpdateTargetFromSource()
        {
            if (_disposed || _targetBinding == null || _mode == MvxBindingMode.OneWayToSource
                || (_mode == MvxBindingMode.OneTime && _targetUpdated))
            {
                return;
            }
            _targetUpdated = true;
            var value = SourceValueForTarget();
            InvokeOnMainThread(() =>
            {
                if (!_disposed)
                {
                    _targetBinding.SetValue(value);
                }
            });
        }

        private object SourceValueForTarget()
        {
            if (!_sourcePath.TryGetValue(out var value))
            {
                return _description.FallbackValue;
            }
            var converter = _description.Converter;
            if (converter == null && value != null && Mvx.TryResolve(out IMvxAutoValueConverters autoConverters))
            {
                converter = autoConverters.Find(value.GetType(), _targetBinding.TargetType);
            }
            if (converter == null)
            {
                return value;
            }
            try
            {
                return converter.Convert(value, _targetBinding.TargetType, _description.ConverterParameter, CultureInfo.CurrentUICulture);
            }
            catch (Exception e)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Converter {0} failed on '{1}': {2}", converter.GetType().Name, value, e.Message);
                return _description.FallbackValue;
            }
        }

        private void OnTargetValueChanged(object sender, MvxTargetChangedEventArgs e)
        {
            if (_disposed)
            {
                return;
            }
            // With a converter set, this stub traces a warning and drops every value the view
            // reports. MvvmCross instead passes that value through the converter's ConvertBack and
            // writes the result to the source.
            if (_description.Converter != null)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Warning, "'{0}' is not written back: its converter has no way back", _description.SourcePath);
                return;
            }
            if (!_sourcePath.TrySetValue(e.Value))
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Cannot write '{0}' back to the source", _description.SourcePath);
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && !_disposed)
            {
                _disposed = true;
                _sourcePath.Dispose();
                if (_targetBinding != null)
                {
                    _targetBinding.ValueChanged -= OnTargetValueChanged;
                    _targetBinding.Dispose();
                }
            }
            base.Dispose(isDisposing);
        }
    }
}
