// Stands in for MAUI (Microsoft.Maui.Controls): bindable objects and properties, bindings and value conversion.
using Microsoft.Maui.StandIn;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
    public delegate object CoerceValueDelegate(BindableObject bindable, object value);

    public sealed class BindableProperty
    {
        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged,
            BindingPropertyChangingDelegate propertyChanging, CoerceValueDelegate coerceValue)
        {
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue))
                throw new ArgumentException($"Default value of {declaringType.Name}.{propertyName} is not a {returnType.Name}", nameof(defaultValue));
            PropertyName = propertyName; ReturnType = returnType; DeclaringType = declaringType; DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue; PropertyChanged = propertyChanged; PropertyChanging = propertyChanging; CoerceValue = coerceValue;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null)
            => new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null)
            => Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue);

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        public override string ToString() => $"{DeclaringType.Name}.{PropertyName}";
    }

    /// <summary>
    /// Values of bindable properties in three layers (trigger over local/bound over style over default).
    /// A change of the effective value runs, in order: coerce (on set), store, write-back of a two-way binding,
    /// OnPropertyChanged (PropertyChanged event), the property's propertyChanged callback. An equal value raises nothing.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        sealed class Slot
        {
            public object Value, Local, Style;
            public bool HasLocal, HasStyle;
            public List<KeyValuePair<object, object>> Triggers;
            public BindingExpression Binding;
        }

        readonly Dictionary<BindableProperty, Slot> slots = new();
        readonly List<BindingExpression> bindings = new();
        object bindingContext;
        bool contextIsExplicit;

        public event PropertyChangedEventHandler PropertyChanged;

        public IDispatcher Dispatcher => UiLoop.Dispatcher;

        public object BindingContext
        {
            get => bindingContext;
            set { contextIsExplicit = true; SetBindingContext(value); }
        }

        internal void SetInheritedBindingContext(object value)
        {
            if (!contextIsExplicit) SetBindingContext(value);
        }

        void SetBindingContext(object value)
        {
            if (ReferenceEquals(bindingContext, value)) return;
            bindingContext = value;
            foreach (var b in bindings.ToArray()) b.Apply();
            OnBindingContextChanged();
            OnPropertyChanged(nameof(BindingContext));
        }

        protected virtual void OnBindingContextChanged() { }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public object GetValue(BindableProperty property)
        {
            lock (slots) return slots.TryGetValue(property, out var s) ? s.Value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (!ValueConverter.TryConvert(value, property.ReturnType, out var v))
                throw new ArgumentException($"{value} ({value?.GetType().Name}) is not a valid value for {property}");
            if (property.ValidateValue != null && !property.ValidateValue(this, v))
                throw new ArgumentException($"{value} is not a valid value for {property}");
            SetLocal(property, v, fromBinding: false);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            var e = new BindingExpression(this, targetProperty, (Binding)binding);
            Slot_(targetProperty).Binding = e;
            bindings.Add(e);
            e.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            var s = Slot_(property);
            if (s.Binding == null) return;
            s.Binding.Detach();
            bindings.Remove(s.Binding);
            s.Binding = null;
        }

        internal void SetLocal(BindableProperty property, object value, bool fromBinding)
        {
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);
            var s = Slot_(property);
            s.HasLocal = true; s.Local = value;
            Update(property, s, writeBack: !fromBinding);
        }

        internal void SetStyleValue(BindableProperty property, object value, bool clear)
        {
            var s = Slot_(property);
            s.HasStyle = !clear; s.Style = clear ? null : value;
            Update(property, s, writeBack: false);
        }

        internal void SetTriggerValue(BindableProperty property, object owner, object value, bool clear)
        {
            var s = Slot_(property);
            s.Triggers ??= new();
            s.Triggers.RemoveAll(t => t.Key == owner);
            if (!clear) s.Triggers.Add(new(owner, value));
            Update(property, s, writeBack: false);
        }

        Slot Slot_(BindableProperty p)
        {
            lock (slots)
            {
                if (!slots.TryGetValue(p, out var s)) slots[p] = s = new Slot { Value = p.DefaultValue };
                return s;
            }
        }

        void Update(BindableProperty p, Slot s, bool writeBack)
        {
            var value = s.Triggers?.Count > 0 ? s.Triggers[^1].Value : s.HasLocal ? s.Local : s.HasStyle ? s.Style : p.DefaultValue;
            var old = s.Value;
            if (Equals(old, value)) return;
            // Only the property's own propertyChanging callback runs here. MAUI's BindableObject
            // also raises a PropertyChanging event and calls OnPropertyChanging; this stub has
            // neither.
            p.PropertyChanging?.Invoke(this, old, value);
            s.Value = value;
            if (writeBack) s.Binding?.WriteBack(value);
            OnPropertyChanged(p.PropertyName);
            p.PropertyChanged?.Invoke(this, old, value);
        }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// Unlike MAUI's BindingBase, this stub has no TargetNullValue, so a null from the source
    /// reaches the target unchanged.
    /// </summary>
    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public object FallbackValue { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        /// <summary>
        /// Paths are split on dots only. MAUI also accepts indexer segments such as Items[0]; here
        /// such a segment is looked up as a property name and fails to resolve.
        /// </summary>
        internal string[] Parts => string.IsNullOrEmpty(Path) || Path == "." ? Array.Empty<string>() : Path.Split('.');

        /// <summary>The path's value on source, or false when a segment cannot be resolved.</summary>
        internal bool TryGetValue(object source, out object value)
        {
            value = source;
            foreach (var part in Parts)
            {
                var pi = value == null ? null : ValueConverter.FindProperty(value.GetType(), part);
                if (pi == null) { value = null; return false; }
                value = pi.GetValue(value);
            }
            return true;
        }
    }

    /// <summary>One applied binding: follows every segment of the path and updates the target (on the UI loop).</summary>
    sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly Binding binding;
        readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> subscriptions = new();
        object leafOwner;
        PropertyInfo leafProperty;
        bool writing;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            this.target = target; this.property = property; this.binding = binding;
        }

        BindingMode Mode => binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;

        public void Detach()
        {
            foreach (var (src, h) in subscriptions) src.PropertyChanged -= h;
            subscriptions.Clear();
            leafOwner = null; leafProperty = null;
        }

        public void Apply()
        {
            Detach();
            object current = binding.Source ?? target.BindingContext;
            var parts = binding.Parts;
            var resolved = current != null;
            for (int i = 0; resolved && i < parts.Length; i++)
            {
                var part = parts[i];
                if (current is INotifyPropertyChanged npc)
                {
                    PropertyChangedEventHandler h = (_, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == part) SourceChanged();
                    };
                    npc.PropertyChanged += h;
                    subscriptions.Add((npc, h));
                }
                var pi = ValueConverter.FindProperty(current.GetType(), part);
                if (pi == null) { resolved = false; break; }
                if (i == parts.Length - 1) { leafOwner = current; leafProperty = pi; }
                current = pi.GetValue(current);
                if (current == null && i < parts.Length - 1) resolved = false;
            }
            if (Mode == BindingMode.OneWayToSource) return;

            object value;
            if (!resolved) value = binding.FallbackValue ?? property.DefaultValue;
            else
            {
                value = current;
                if (binding.Converter != null)
                    value = binding.Converter.Convert(value, property.ReturnType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
                if (binding.StringFormat != null) value = string.Format(CultureInfo.CurrentCulture, binding.StringFormat, value);
            }
            if (ValueConverter.TryConvert(value, property.ReturnType, out var v))
                target.SetLocal(property, v, fromBinding: true);
        }

        void SourceChanged()
        {
            if (writing) return;
            if (UiLoop.IsUiThread) Apply();
            else UiLoop.Post(Apply);
        }

        /// <summary>Two-way: the target's new value goes to the source property (Convert.ChangeType to its type).</summary>
        public void WriteBack(object value)
        {
            if (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource) return;
            if (leafOwner == null || leafProperty?.SetMethod == null || !leafProperty.SetMethod.IsPublic) return;
            if (binding.Converter != null)
                value = binding.Converter.ConvertBack(value, leafProperty.PropertyType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            var type = Nullable.GetUnderlyingType(leafProperty.PropertyType) ?? leafProperty.PropertyType;
            try
            {
                if (value != null && !type.IsInstanceOfType(value))
                    value = type.IsEnum ? Enum.ToObject(type, value) : System.Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
            }
            catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException or ArgumentException) { return; }
            writing = true;
            try { leafProperty.SetValue(leafOwner, value); }
            finally { writing = false; }
        }
    }

    static class ValueConverter
    {
        /// <summary>A public instance property by name; the most derived one when a property is hidden with 'new'.</summary>
        public static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (pi != null && pi.GetIndexParameters().Length == 0 && pi.GetMethod != null) return pi;
            }
            return null;
        }

        /// <summary>Converts value to type as MAUI does for bindings and setters; false when it cannot.</summary>
        public static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (value == null)
            {
                if (type.IsValueType && Nullable.GetUnderlyingType(type) == null) result = Activator.CreateInstance(type);
                return true;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value)) return true;
            try
            {
                if (type == typeof(string)) { result = System.Convert.ToString(value, CultureInfo.InvariantCulture); return true; }
                if (type.IsEnum)
                {
                    result = value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, value);
                    return true;
                }
                // MAUI reads these words only for IsVisible, through its visibility type
                // converter, and ignores their case. Here every bool property accepts them, but
                // only in the exact spellings shown.
                if (type == typeof(bool) && value is string vis && vis is "Visible" or "Collapse" or "Hidden")
                {
                    result = vis == "Visible"; return true;
                }
                if (value is IConvertible && (type.IsPrimitive || type == typeof(decimal)))
                {
                    result = System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture); return true;
                }
                var op = FindImplicit(type, value.GetType(), type) ?? FindImplicit(value.GetType(), value.GetType(), type);
                if (op != null) { result = op.Invoke(null, new[] { value }); return true; }
            }
            catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException or ArgumentException) { }
            result = null;
            return false;
        }

        static MethodInfo FindImplicit(Type on, Type from, Type to)
            => on.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == to
                && m.GetParameters() is { Length: 1 } ps && ps[0].ParameterType.IsAssignableFrom(from));
    }
}
