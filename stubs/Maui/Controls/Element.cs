// Stands in for MAUI (Microsoft.Maui.Controls): the element tree (Element, VisualElement, View) and its small types.
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Primitives;

namespace Microsoft.Maui.Primitives
{
    public enum LayoutAlignment { Start, Center, End, Fill }
}

namespace Microsoft.Maui.Controls
{
    /// <summary>Names the property that a XAML element's content (its child elements or text) goes to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;
        public string Name { get; }
    }

    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum StackOrientation { Vertical, Horizontal }

    public readonly struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment) => Alignment = alignment;
        public LayoutAlignment Alignment { get; }
        public static readonly LayoutOptions Start = new(LayoutAlignment.Start);
        public static readonly LayoutOptions Center = new(LayoutAlignment.Center);
        public static readonly LayoutOptions End = new(LayoutAlignment.End);
        public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill);
    }

    /// <summary>A child list that makes its owner the parent of what is added.</summary>
    class ElementCollection<T> : Collection<T>
    {
        readonly Element owner;
        readonly Action changed;
        public ElementCollection(Element owner, Action changed = null) { this.owner = owner; this.changed = changed; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Adopt(item); changed?.Invoke(); }
        protected override void SetItem(int index, T item) { Release(this[index]); base.SetItem(index, item); Adopt(item); changed?.Invoke(); }
        protected override void RemoveItem(int index) { Release(this[index]); base.RemoveItem(index); changed?.Invoke(); }
        protected override void ClearItems() { foreach (var i in this) Release(i); base.ClearItems(); changed?.Invoke(); }
        void Adopt(T item) { if (item is Element e) e.Parent = owner; }
        void Release(T item) { if (item is Element e && e.Parent == owner) e.Parent = null; }
    }

    public abstract class Element : BindableObject
    {
        public static readonly BindableProperty ClassIdProperty = BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element));
        Element parent;

        public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }
        public string StyleId { get; set; }

        /// <summary>The x:Name that XAML gave this element (stand-in: MAUI keeps it in a name scope).</summary>
        public string XName { get; set; }

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value) return;
                parent = value;
                if (value != null) SetInheritedBindingContext(value.BindingContext);
                OnParentSet();
            }
        }

        protected virtual void OnParentSet() { }

        /// <summary>The children that take part in the tree: content, layout children, item views, shell items.</summary>
        internal virtual IEnumerable<Element> LogicalChildren => Array.Empty<Element>();

        internal virtual ResourceDictionary OwnResources => null;

        internal IEnumerable<Element> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in LogicalChildren)
                foreach (var d in c.SelfAndDescendants()) yield return d;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var c in LogicalChildren) c.SetInheritedBindingContext(BindingContext);
        }

        /// <summary>The element named x:Name=name in this element's XAML (not inside other XAML-built views it holds).</summary>
        public object FindByName(string name) => InScope(this).FirstOrDefault(e => e.XName == name);

        static IEnumerable<Element> InScope(Element e)
        {
            yield return e;
            foreach (var c in e.LogicalChildren)
            {
                if (c is ContentView or Page && c.GetType().Assembly != typeof(Element).Assembly) continue;
                foreach (var d in InScope(c)) yield return d;
            }
        }

        /// <summary>A StaticResource lookup: this element's and its ancestors' Resources, then Application.Current's.</summary>
        public bool TryFindResource(string key, out object value)
        {
            for (var e = this; e != null; e = e.Parent)
                if (e.OwnResources is { } rd && rd.TryGetValue(key, out value)) return true;
            if (Application.Current?.OwnResources is { } app && app.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement));
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement));
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MaximumWidthRequestProperty = BindableProperty.Create(nameof(MaximumWidthRequest), typeof(double), typeof(VisualElement), double.PositiveInfinity);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement),
            propertyChanged: (b, o, n) => ((VisualElement)b).StyleChanged((Style)o));

        ResourceDictionary resources;
        Style implicitStyle;

        public VisualElement() => Triggers = new TriggerCollection(this);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public double MaximumWidthRequest { get => (double)GetValue(MaximumWidthRequestProperty); set => SetValue(MaximumWidthRequestProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }

        public IList<TriggerBase> Triggers { get; }

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary { Owner = this };
            set { resources = value; if (value != null) value.Owner = this; ResolveImplicitStyles(); }
        }

        internal override ResourceDictionary OwnResources => resources;

        /// <summary>
        /// In this stub these events fire only through SendLoaded and SendUnloaded. MAUI raises
        /// them as the platform view joins and leaves the window.
        /// </summary>
        public event EventHandler Loaded;
        public event EventHandler Unloaded;
        internal void SendLoaded() => Loaded?.Invoke(this, EventArgs.Empty);
        internal void SendUnloaded() => Unloaded?.Invoke(this, EventArgs.Empty);

        /// <summary>The size a drawing or a gesture position uses: the requested size, else 800x400 (no layout here).</summary>
        internal Size DrawSize => new(WidthRequest > 0 ? WidthRequest : 800, HeightRequest > 0 ? HeightRequest : 400);

        protected override void OnParentSet()
        {
            base.OnParentSet();
            ResolveImplicitStyles();
        }

        /// <summary>Implicit styles (keyed by type) for this element and all below it, found up the tree.</summary>
        internal void ResolveImplicitStyles()
        {
            foreach (var v in SelfAndDescendants().OfType<VisualElement>()) v.ResolveImplicitStyle();
        }

        void ResolveImplicitStyle()
        {
            // Only a style whose TargetType is exactly this element's type is applied. MAUI also
            // applies a base type's implicit style when that style sets ApplyToDerivedTypes.
            var found = Style == null && TryFindResource(GetType().FullName, out var s) && s is Style st && st.TargetType == GetType() ? st : null;
            if (found == implicitStyle) return;
            implicitStyle?.Unapply(this);
            implicitStyle = found;
            found?.Apply(this);
        }

        void StyleChanged(Style old)
        {
            old?.Unapply(this);
            if (implicitStyle != null) { implicitStyle.Unapply(this); implicitStyle = null; }
            if (Style != null) Style.Apply(this);
            else ResolveImplicitStyle();
        }
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class View : VisualElement, IView
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public View() => GestureRecognizers = new ElementCollection<IGestureRecognizer>(this);

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var g in GestureRecognizers.OfType<Element>()) g.SetInheritedBindingContext(BindingContext);
        }
    }
}
