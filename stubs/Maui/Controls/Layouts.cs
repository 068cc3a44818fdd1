// Stands in for MAUI (Microsoft.Maui.Controls): layouts and single-content views (no measuring or arranging here).
using System.Collections;
using System.Collections.ObjectModel;

namespace Microsoft.Maui.Controls
{
    [ContentProperty(nameof(Children))]
    public abstract class Layout : View, IEnumerable<IView>
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout));

        protected Layout() => Children = new ElementCollection<IView>(this);

        public IList<IView> Children { get; }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        public void Add(IView child) => Children.Add(child);

        internal override IEnumerable<Element> LogicalChildren => Children.OfType<Element>();

        public IEnumerator<IView> GetEnumerator() => Children.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class RowDefinition
    {
        public RowDefinition() { }
        public RowDefinition(GridLength height) => Height = height;
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public sealed class ColumnDefinition
    {
        public ColumnDefinition() { }
        public ColumnDefinition(GridLength width) => Width = width;
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public sealed class RowDefinitionCollection : Collection<RowDefinition> { }

    public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition> { }

    public class Grid : Layout
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

        public RowDefinitionCollection RowDefinitions { get; set; } = new();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new();

        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);
    }

    public class StackLayout : Layout
    {
        public StackOrientation Orientation { get; set; }
    }

    public class HorizontalStackLayout : Layout { }

    public class VerticalStackLayout : Layout { }

    /// <summary>A view with one Content child (ContentView, Border, ScrollView share this).</summary>
    static class SingleContent
    {
        public static BindableProperty Create(Type owner) => BindableProperty.Create("Content", typeof(View), owner,
            propertyChanged: (b, o, n) =>
            {
                if (o is Element old && old.Parent == b) old.Parent = null;
                if (n is Element e) e.Parent = (Element)b;
            });
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : View
    {
        public static readonly BindableProperty ContentProperty = SingleContent.Create(typeof(ContentView));
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        internal override IEnumerable<Element> LogicalChildren => Content is { } c ? new Element[] { c } : Array.Empty<Element>();
    }

    public class Frame : ContentView { }

    [ContentProperty(nameof(Content))]
    public class ScrollView : View
    {
        public static readonly BindableProperty ContentProperty = SingleContent.Create(typeof(ScrollView));
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        /// <summary>
        /// Orientation is a plain property in this stub, so bindings and styles cannot set it as
        /// they can MAUI's bindable ScrollView.Orientation; nothing scrolls either way.
        /// </summary>
        public ScrollOrientation Orientation { get; set; }
        internal override IEnumerable<Element> LogicalChildren => Content is { } c ? new Element[] { c } : Array.Empty<Element>();
    }

    [ContentProperty(nameof(Content))]
    public class Border : View
    {
        public static readonly BindableProperty ContentProperty = SingleContent.Create(typeof(Border));
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Border));
        public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Brush), typeof(Border));
        public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(Border), 1d);
        public static readonly BindableProperty StrokeShapeProperty = BindableProperty.Create(nameof(StrokeShape), typeof(object), typeof(Border));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
        public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
        /// <summary>The outline (a Shapes.RoundRectangle; looks only, so any value is kept).</summary>
        public object StrokeShape { get => GetValue(StrokeShapeProperty); set => SetValue(StrokeShapeProperty, value); }
        internal override IEnumerable<Element> LogicalChildren => Content is { } c ? new Element[] { c } : Array.Empty<Element>();
    }
}
