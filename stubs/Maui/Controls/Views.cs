// Stands in for MAUI (Microsoft.Maui.Controls): the controls (text, buttons, sliders, pickers, entries, check and radio boxes, images, graphics).
using Microsoft.Maui.StandIn;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    [ContentProperty(nameof(Text))]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Label));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Button));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Button), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Button));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get; set; }
        public Color BorderColor { get; set; }
        public double BorderWidth { get; set; } = -1;
        public Thickness Padding { get; set; }

        public event EventHandler Clicked;
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double oldValue, double newValue) { OldValue = oldValue; NewValue = newValue; }
        public double OldValue { get; }
        public double NewValue { get; }
    }

    /// <summary>No clamping of Value to [Minimum, Maximum] (MAUI clamps only once a platform handler is attached).</summary>
    public class Slider : View
    {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(Slider), 0d);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(Slider), 1d);
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(Slider), 0d, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Slider)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs((double)o, (double)n)));

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
    }

    /// <summary>Items come from ItemsSource (shown through ItemDisplayBinding) or Items; SelectedIndex stays in [-1, Items.Count-1].</summary>
    public class Picker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker),
            propertyChanged: (b, o, n) => ((Picker)b).ItemsSourceChanged((IList)o, (IList)n));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
            coerceValue: (b, v) => Math.Clamp((int)v, -1, ((Picker)b).Items.Count - 1),
            propertyChanged: (b, o, n) => ((Picker)b).SelectedIndexChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Picker));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Picker), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Picker));

        readonly ObservableCollection<string> items = new();
        BindingBase itemDisplayBinding;
        bool resetting;

        public Picker() => items.CollectionChanged += (_, _) => { if (!resetting) ClampSelection(); };

        public IList<string> Items => items;
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        /// <summary>
        /// SelectedItem is read-only in this stub, derived from SelectedIndex, whereas MAUI's
        /// SelectedItem is a two-way bindable property that can also be set to choose an item.
        /// </summary>
        public object SelectedItem => SelectedIndex < 0 ? null : ItemsSource != null ? ItemsSource[SelectedIndex] : Items[SelectedIndex];
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public BindingBase ItemDisplayBinding
        {
            get => itemDisplayBinding;
            set { itemDisplayBinding = value; ResetItems(); }
        }

        public event EventHandler SelectedIndexChanged;

        void ItemsSourceChanged(IList old, IList now)
        {
            if (old is INotifyCollectionChanged o) o.CollectionChanged -= SourceCollectionChanged;
            if (now is INotifyCollectionChanged n) n.CollectionChanged += SourceCollectionChanged;
            if (now == null) items.Clear();
            ResetItems();
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (UiLoop.IsUiThread) ResetItems();
            else UiLoop.Post(ResetItems);
        }

        void ResetItems()
        {
            if (ItemsSource == null) return;
            resetting = true;
            items.Clear();
            foreach (var item in ItemsSource)
                items.Add(itemDisplayBinding is Binding b && b.TryGetValue(item, out var shown) ? shown?.ToString() : item?.ToString());
            resetting = false;
            ClampSelection();
        }

        void ClampSelection() => SelectedIndex = Math.Clamp(SelectedIndex, -1, items.Count - 1);
    }

    public class Entry : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Entry), null, BindingMode.TwoWay);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        /// <summary>
        /// MaxLength is a plain property in this stub, and nothing here checks Text against it,
        /// whereas MAUI's MaxLength is a bindable property.
        /// </summary>
        public int MaxLength { get; set; } = int.MaxValue;
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) => Value = value;
        public bool Value { get; }
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    /// <summary>Checking one unchecks the others of its GroupName on the same page (or, without a GroupName, its siblings).</summary>
    [ContentProperty(nameof(Content))]
    public class RadioButton : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(RadioButton), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((RadioButton)b).OnCheckedChanged((bool)n));

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public object Content { get; set; }
        public string GroupName { get; set; }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        void OnCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                Element scope = Parent;
                if (!string.IsNullOrEmpty(GroupName))
                    while (scope?.Parent != null && scope is not Page) scope = scope.Parent;
                var group = scope == null ? Enumerable.Empty<RadioButton>()
                    : !string.IsNullOrEmpty(GroupName) ? scope.SelfAndDescendants().OfType<RadioButton>().Where(r => r.GroupName == GroupName)
                    : scope.LogicalChildren.OfType<RadioButton>().Where(r => string.IsNullOrEmpty(r.GroupName));
                foreach (var other in group.ToList())
                    if (other != this) other.IsChecked = false;
            }
            CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(isChecked));
        }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator), false);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
    }

    public abstract class ImageSource
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        /// <summary>
        /// Every string becomes a FileImageSource in this stub, a web address too, whereas MAUI
        /// makes a UriImageSource from an absolute URI that is not a file URI.
        /// </summary>
        public static implicit operator ImageSource(string source) => FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
    }

    public class Image : View
    {
        public ImageSource Source { get; set; }
    }

    public abstract class Brush
    {
        public static SolidColorBrush Orange { get; } = new(Colors.Orange);
        public static implicit operator Brush(Color color) => new SolidColorBrush(color);
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) => Color = color;
        public Color Color { get; set; }
        public override bool Equals(object obj) => obj is SolidColorBrush b && Equals(b.Color, Color);
        public override int GetHashCode() => Color?.GetHashCode() ?? 0;
    }

    public class TouchEventArgs : EventArgs
    {
        public TouchEventArgs(PointF[] points, bool isInsideBounds) { Touches = points; IsInsideBounds = isInsideBounds; }
        public PointF[] Touches { get; }
        public bool IsInsideBounds { get; }
    }

    /// <summary>Invalidate() draws the Drawable on a recording PictureCanvas at the view's size, on the UI loop.</summary>
    public class GraphicsView : View
    {
        public static readonly BindableProperty DrawableProperty = BindableProperty.Create(nameof(Drawable), typeof(IDrawable), typeof(GraphicsView),
            propertyChanged: (b, o, n) => ((GraphicsView)b).Invalidate());

        int drawPending;

        public IDrawable Drawable { get => (IDrawable)GetValue(DrawableProperty); set => SetValue(DrawableProperty, value); }

        public event EventHandler<TouchEventArgs> StartInteraction;
        public event EventHandler<TouchEventArgs> DragInteraction;
        public event EventHandler<TouchEventArgs> EndInteraction;

        /// <summary>A touch on the view: pressed starts, moved drags, released ends an interaction.</summary>
        internal void SendInteraction(string kind, Point at)
        {
            // There is always one touch point here, and IsInsideBounds is always true, whereas
            // MAUI reports every touch and whether it lies inside the view.
            var e = new TouchEventArgs(new[] { new PointF((float)at.X, (float)at.Y) }, true);
            (kind == "pressed" ? StartInteraction : kind == "moved" ? DragInteraction : EndInteraction)?.Invoke(this, e);
        }

        public void Invalidate()
        {
            if (Interlocked.Exchange(ref drawPending, 1) == 0) UiLoop.Post(Draw);
        }

        void Draw()
        {
            drawPending = 0;
            if (Drawable is not { } drawable) return;
            var size = DrawSize;
            using var canvas = new PictureCanvas(0, 0, (float)size.Width, (float)size.Height);
            drawable.Draw(canvas, new RectF(0, 0, (float)size.Width, (float)size.Height));
        }
    }
}

namespace Microsoft.Maui.Controls.Shapes
{
    public abstract class Shape : View
    {
        /// <summary>
        /// Stroke and StrokeThickness are plain properties in this stub, so bindings and styles
        /// cannot set them as they can MAUI's bindable Shape properties.
        /// </summary>
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;
    }

    public sealed class RoundRectangle : Shape
    {
        public CornerRadius CornerRadius { get; set; }
    }

    public sealed class Ellipse : Shape { }
}
