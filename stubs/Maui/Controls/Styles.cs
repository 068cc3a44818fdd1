// Stands in for MAUI (Microsoft.Maui.Controls): resources, styles, setters, property triggers and data triggers.
using System.Collections.ObjectModel;

namespace Microsoft.Maui.Controls
{
    /// <summary>Keyed resources; lookups also search MergedDictionaries (the last merged first). A Style added without key is implicit for its TargetType.</summary>
    public class ResourceDictionary
    {
        readonly Dictionary<string, object> values = new();

        internal VisualElement Owner { get; set; }

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new Collection<ResourceDictionary>();

        /// <summary>The .xaml this dictionary was loaded from (the XAML loader reads it).</summary>
        public Uri Source { get; set; }

        public void Add(string key, object value)
        {
            values.Add(key, value);
            if (value is Style st && key == st.TargetType.FullName) Owner?.ResolveImplicitStyles();
        }

        public void Add(Style style) => Add(style.TargetType.FullName, style);

        public object this[string key]
            => TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");

        public bool TryGetValue(string key, out object value)
        {
            if (values.TryGetValue(key, out value)) return true;
            foreach (var merged in MergedDictionaries.Reverse())
                if (merged.TryGetValue(key, out value)) return true;
            return false;
        }
    }

    public class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        /// <summary>The value as the property's type; null when it cannot be (such a setter is not applied).</summary>
        internal bool TryGetValue(out object value) => ValueConverter.TryConvert(Value, Property.ReturnType, out value);
    }

    /// <summary>
    /// Unlike MAUI's Style, this stub has no BasedOn, so a style here cannot take setters from
    /// another style.
    /// </summary>
    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType) => TargetType = targetType;
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        internal void Apply(BindableObject target)
        {
            foreach (var s in Setters)
                if (s.Property != null && s.TryGetValue(out var v)) target.SetStyleValue(s.Property, v, clear: false);
            foreach (var t in Triggers) t.Attach(target);
        }

        internal void Unapply(BindableObject target)
        {
            foreach (var t in Triggers) t.Detach(target);
            foreach (var s in Setters)
                if (s.Property != null) target.SetStyleValue(s.Property, null, clear: true);
        }
    }

    /// <summary>A trigger's setters win over local values while its condition holds.</summary>
    public abstract class TriggerBase
    {
        /// <summary>
        /// Unlike MAUI's TriggerBase, this stub has no EnterActions or ExitActions, so only Setters
        /// take effect when a condition starts or stops holding.
        /// </summary>
        protected TriggerBase(Type targetType) => TargetType = targetType;
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal abstract void Attach(BindableObject target);
        internal abstract void Detach(BindableObject target);

        internal void Evaluate(BindableObject target, bool active)
        {
            foreach (var s in Setters)
                if (s.Property != null)
                {
                    if (!active) target.SetTriggerValue(s.Property, this, null, clear: true);
                    else if (s.TryGetValue(out var v)) target.SetTriggerValue(s.Property, this, v, clear: false);
                }
        }

        /// <summary>Condition value (often a XAML string) compared with the actual value, converted to its type.</summary>
        internal static bool Matches(object actual, object expected)
        {
            if (Equals(actual, expected)) return true;
            return actual != null && ValueConverter.TryConvert(expected, actual.GetType(), out var e) && Equals(actual, e);
        }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Trigger : TriggerBase
    {
        readonly Dictionary<BindableObject, System.ComponentModel.PropertyChangedEventHandler> attached = new();

        public Trigger(Type targetType) : base(targetType) { }
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal override void Attach(BindableObject target)
        {
            if (Property == null || attached.ContainsKey(target)) return;
            System.ComponentModel.PropertyChangedEventHandler h = (_, e) =>
            {
                if (e.PropertyName == Property.PropertyName) Evaluate(target, Matches(target.GetValue(Property), Value));
            };
            attached[target] = h;
            target.PropertyChanged += h;
            Evaluate(target, Matches(target.GetValue(Property), Value));
        }

        internal override void Detach(BindableObject target)
        {
            if (!attached.Remove(target, out var h)) return;
            target.PropertyChanged -= h;
            Evaluate(target, false);
        }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class DataTrigger : TriggerBase
    {
        readonly BindableProperty bound;

        public DataTrigger(Type targetType) : base(targetType)
            => bound = BindableProperty.Create("Binding", typeof(object), typeof(DataTrigger),
                propertyChanged: (b, o, n) => Evaluate(b, Matches(n, Value)));

        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override void Attach(BindableObject target)
        {
            if (Binding == null) return;
            target.SetBinding(bound, Binding);
            Evaluate(target, Matches(target.GetValue(bound), Value));
        }

        internal override void Detach(BindableObject target)
        {
            target.RemoveBinding(bound);
            Evaluate(target, false);
        }
    }

    /// <summary>An element's own Triggers: attached to it as they are added.</summary>
    sealed class TriggerCollection : Collection<TriggerBase>
    {
        readonly BindableObject owner;
        public TriggerCollection(BindableObject owner) => this.owner = owner;
        protected override void InsertItem(int index, TriggerBase item) { base.InsertItem(index, item); item.Attach(owner); }
        protected override void RemoveItem(int index) { this[index].Detach(owner); base.RemoveItem(index); }
        protected override void ClearItems() { foreach (var t in this) t.Detach(owner); base.ClearItems(); }
        protected override void SetItem(int index, TriggerBase item) { this[index].Detach(owner); base.SetItem(index, item); item.Attach(owner); }
    }
}
