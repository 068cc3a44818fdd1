// Stands in for MAUI (Microsoft.Maui.Controls): item views (one view per item from ItemTemplate) and data templates.
using Microsoft.Maui.StandIn;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Microsoft.Maui.Controls
{
    public class DataTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) => LoadTemplate = loadTemplate;
        public DataTemplate(Type type) : this(() =>
        {
            try { return Activator.CreateInstance(type); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Throw(e.InnerException); throw; }
        }) { }

        public Func<object> LoadTemplate { get; set; }

        public object CreateContent() => (LoadTemplate ?? throw new InvalidOperationException("LoadTemplate should not be null"))();
    }

    public enum ItemsLayoutOrientation { Vertical, Horizontal }

    public interface IItemsLayout { }

    public abstract class ItemsLayout : IItemsLayout
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) => Orientation = orientation;
        public ItemsLayoutOrientation Orientation { get; }
    }

    public class LinearItemsLayout : ItemsLayout
    {
        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public double ItemSpacing { get; set; }
    }

    public class GridItemsLayout : ItemsLayout
    {
        public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public double HorizontalItemSpacing { get; set; }
    }

    /// <summary>One item view per item of ItemsSource, made by ItemTemplate with the item as its BindingContext,
    /// kept in step with an INotifyCollectionChanged source.</summary>
    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView),
            propertyChanged: (b, o, n) => ((ItemsView)b).ItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView),
            propertyChanged: (b, o, n) => ((ItemsView)b).Rebuild());

        readonly List<BindableObject> itemViews = new();

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        internal override IEnumerable<Element> LogicalChildren => itemViews.OfType<Element>();

        void ItemsSourceChanged(IEnumerable old, IEnumerable now)
        {
            if (old is INotifyCollectionChanged o) o.CollectionChanged -= SourceChanged;
            if (now is INotifyCollectionChanged n) n.CollectionChanged += SourceChanged;
            Rebuild();
        }

        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!UiLoop.IsUiThread) { UiLoop.Post(Rebuild); return; }
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0 && e.NewStartingIndex <= itemViews.Count)
            {
                for (int i = 0; i < e.NewItems.Count; i++) itemViews.Insert(e.NewStartingIndex + i, Create(e.NewItems[i]));
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= itemViews.Count)
            {
                for (int i = 0; i < e.OldItems.Count; i++) { Release(itemViews[e.OldStartingIndex]); itemViews.RemoveAt(e.OldStartingIndex); }
            }
            else Rebuild();
        }

        /// <summary>
        /// Every item gets its view at once, and any template change re-creates them all, unlike
        /// MAUI's CollectionView, which creates item views only as they come into sight.
        /// </summary>
        void Rebuild()
        {
            foreach (var v in itemViews) Release(v);
            itemViews.Clear();
            if (ItemsSource != null)
                foreach (var item in ItemsSource) itemViews.Add(Create(item));
        }

        BindableObject Create(object item)
        {
            var view = ItemTemplate == null ? new Label { Text = item?.ToString() }
                : ItemTemplate.CreateContent() as BindableObject ?? throw new InvalidOperationException("An ItemTemplate must make a BindableObject");
            view.BindingContext = item;
            if (view is Element e) e.Parent = this;
            return view;
        }

        void Release(BindableObject view)
        {
            if (view is Element e && e.Parent == this) e.Parent = null;
        }
    }

    public class CollectionView : ItemsView
    {
        public IItemsLayout ItemsLayout { get; set; }
    }
}
